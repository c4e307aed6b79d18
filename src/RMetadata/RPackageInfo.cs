using Privobex.Serialization;

namespace Privobex.AlreFen.RMetadata;

/// <summary>
/// Describes additional metadata for an R package.
/// </summary>
public class RPackageInfo
{
    /// <summary>
    /// When true, indicates that the package only has version information and should be hidden in the web interface.
    /// </summary>
    [Persistent]
    public bool? VersionOnly { get; set; }

    /// <summary>
    /// When false, indicates to hide this package from the web interface.
    /// </summary>
    [Persistent]
    public bool? Listed { get; set; }

    /// <summary>
    /// When present and true, indicates that the package should not be used.
    /// </summary>
    [Persistent]
    public bool? Deprecated { get; set; }

    /// <summary>
    /// When present, describes the reason for deprecation.
    /// </summary>
    [Persistent]
    public string? DeprecatedReason { get; set; }

    /// <summary>
    /// Licenses for the package.
    /// </summary>
    [Persistent]
    public string[]? Licenses { get; set; }
}
