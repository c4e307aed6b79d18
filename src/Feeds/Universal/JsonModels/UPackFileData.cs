namespace Privobex.AlreFen.Feeds.Universal.JsonModels;

/// <summary>
/// Represents one entry of the file list of a package version (returned with <c>includeFileList</c>).
/// </summary>
public sealed record UPackFileData
{
    /// <summary>
    /// Gets the path of the entry within the package.
    /// </summary>
    public required string Name { get; init; }
    /// <summary>
    /// Gets the uncompressed size in bytes of the entry, or null for a directory.
    /// </summary>
    public long? Size { get; init; }
    /// <summary>
    /// Gets the last modified date of the entry.
    /// </summary>
    [System.Text.Json.Serialization.JsonConverter(typeof(UPackDateTimeConverter))]
    public DateTime? Date { get; init; }
}
