/*
 * Presents an asset as a retention item with its name, size, downloads and last use, and gives
 * fixed empty answers for the version, cache, usage and release members.
 */
using System;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds.Assets;
internal sealed class AssetRetentionItem : IRetentionItem
{
    public string Name { get; init; }
    public long Size { get; init; }
    public long Downloads { get; init; }
    public DateTime LastUsed { get; init; }


    PackageVersion IRetentionItem.Version => null!;
    bool IRetentionItem.Cached => false;
    DateTime? IRetentionItem.UsageRemovedDate => null;
    bool IRetentionItem.HasActiveUsage => false;
    bool IRetentionItem.HasActiveReleases => false;
    DateTime? IRetentionItem.MostRecentReleaseDate => null;
}
