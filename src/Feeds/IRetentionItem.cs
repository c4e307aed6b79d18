using System;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// One candidate for retention: name, version, size, downloads, last use, cache state, and usage
/// and release status. UsageRemovedDate and MostRecentReleaseDate are nullable, unlike LastUsed.
/// </summary>
public interface IRetentionItem
{
    string Name { get; }
    PackageVersion Version { get; }
    long Size { get; }
    long Downloads { get; }
    DateTime LastUsed { get; }
    bool Cached { get; }
    DateTime? UsageRemovedDate { get; }
    bool HasActiveUsage { get; }
    bool HasActiveReleases { get; }
    DateTime? MostRecentReleaseDate { get; }
}
