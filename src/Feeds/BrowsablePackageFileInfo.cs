using System;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Size and Published are nullable; pass null when the value is unknown rather than zero.
/// </summary>
public sealed record BrowsablePackageFileInfo(
    string Name,
    string DownloadUrl,
    long? Size,
    DateTimeOffset? Published,
    int? PackageVersionId = null
)
{
    /// <summary>
    /// Gets the package information for the file.
    /// </summary>
    public IStandardCanonicalPackageMetadata? Package { get; init; }
}
