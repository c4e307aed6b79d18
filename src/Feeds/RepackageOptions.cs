using System;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Options for the repackage operation.
/// </summary>
public sealed class RepackageOptions
{
    /// <summary>
    /// Gets the new group.
    /// </summary>
    /// <remarks>
    /// If not set, the current group is reused. To remove the group from a group npm packages, use <see langword="&quot;&quot;"/>.
    /// </remarks>
    public string? Group { get; init; }
    /// <summary>
    /// Gets the new name.
    /// </summary>
    /// <remarks>
    /// If not set, the current name is reused.
    /// </remarks>
    public string? Name { get; init; }
    /// <summary>
    /// Gets the original version being repackaged.
    /// </summary>
    /// <remarks>
    /// Provide the version of the package being feed into the repackage process.
    /// </remarks>
    public string? OriginalVersion { get; init; }
    /// <summary>
    /// Gets the new version.
    /// </summary>
    /// <remarks>
    /// Specify the new version for the package being output from the repackage process.
    /// </remarks>
    public string? NewVersion { get; init; }

    /// <summary>
    /// Gets the comments for .alrefenRepackageHistory.json entry.
    /// </summary>
    public string? Comments { get; init; }
    /// <summary>
    /// Gets the name of the user repackaging the package.
    /// </summary>
    public string? RepackagedBy { get; init; }

    /// <summary>
    /// Name, OriginalVersion and NewVersion must be non-null and non-empty, or an ArgumentException
    /// is thrown. Whitespace-only values pass. Group, Comments and RepackagedBy are optional, and
    /// Group keeps null ("reuse") distinct from an empty string.
    /// </summary>
    internal void ValidateArguments()
    {
        if (string.IsNullOrEmpty(this.Name))
            throw new ArgumentException($"Missing required Name property on RepackageOptions.");
        if (string.IsNullOrEmpty(this.OriginalVersion))
            throw new ArgumentException($"Missing required OriginalVersion property on RepackageOptions.");
        if (string.IsNullOrEmpty(this.NewVersion))
            throw new ArgumentException($"Missing required NewVersion property on RepackageOptions.");
    }
}
