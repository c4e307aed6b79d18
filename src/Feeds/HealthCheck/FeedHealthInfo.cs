#nullable enable

using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds.HealthCheck;

/// <summary>
/// Contains information about errors and warnings detected during an integrity check.
/// </summary>
public sealed class FeedHealthInfo
{
    /// <summary>
    /// List of files that were missing and must be replicated from another server.
    /// </summary>
    [Persistent]
    public string[]? MissingFiles { get; set; }
    /// <summary>
    /// List of files where the hash in AlreFen is missing. Cannot detect if the file is corrupt.
    /// </summary>
    [Persistent]
    public string[]? MissingHashes { get; set; }
    /// <summary>
    /// List of files where the actual file content or size does not match the hash in AlreFen; the file is corrupt.
    /// </summary>
    [Persistent]
    public string[]? IncorrectHashes { get; set; }
    /// <summary>
    /// List of packages that have errors in their version strings. These will not display properly in AlreFen or otherwise cause version sorting issues.
    /// </summary>
    [Persistent]
    public string[]? NonnormalizedVersions { get; set; }
    /// <summary>
    /// List of packages that have errors in their index data, such as NuGet.
    /// </summary>
    [Persistent]
    public string[]? IncorrectNames { get; set; }
    /// <summary>
    /// List of packages that are not properly canonicalized.
    /// </summary>
    [Persistent]
    public string[]? NoncanonicalNames { get; set; }
    /// <summary>
    /// List of packages that are in AlreFen's database, but have no associated file in the feed.
    /// </summary>
    [Persistent]
    public string[]? OrphanedFeedPackages { get; set; }
    /// <summary>
    /// List of Docker images that are missing layers.
    /// </summary>
    [Persistent]
    public string[]? ImagesWithMissingLayers { get; set; }
    /// <summary>
    /// List of Docker images that have incorrect hashes (IDs).
    /// </summary>
    [Persistent]
    public string[]? ImagesWithIncorrectLayers { get; set; }

    /// <summary>
    /// Gets a value indicating whether errors were detected in this instance.
    /// </summary>
    public bool ErrorsDetected => new[] { this.MissingFiles,
        this.IncorrectHashes,
        this.NonnormalizedVersions,
        this.IncorrectNames,
        this.NoncanonicalNames,
        this.OrphanedFeedPackages,
        this.ImagesWithMissingLayers,
        this.ImagesWithIncorrectLayers }.Any(a => a?.Length > 0);
    /// <summary>
    /// Gets a value indicating whether warnings were detected in this instance.
    /// </summary>
    public bool WarningsDetected => (this.MissingHashes)?.Length > 0;
}
