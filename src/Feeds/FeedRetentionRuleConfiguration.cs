/*
 * Holds persisted settings for a feed's retention rules. Boolean flags choose what to delete.
 * Nullable counts, day spans and the size trigger stay null when they are not set. Package IDs and
 * versions to delete or keep are stored as strings, in a format this class does not parse.
 */
#nullable disable
using static Privobex.AlreFen.Data.DB;
using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds;

public sealed class FeedRetentionRuleConfiguration
{
    [Persistent]
    public bool DeletePrereleaseVersions { get; set; }
    [Persistent]
    public bool DeleteCached { get; set; }
    [Persistent]
    public int? KeepVersionCount { get; set; }
    [Persistent]
    public int? KeepUsedWithinDays { get; set; }
    [Persistent]
    public string DeletePackageIds { get; set; }
    [Persistent]
    public string KeepPackageIds { get; set; }
    [Persistent]
    public long? SizeTrigger { get; set; }
    [Persistent]
    public bool SizeExclusive { get; set; }
    [Persistent]
    public int? TriggerDownloadCount { get; set; }
    [Persistent]
    public string DeleteVersions { get; set; }
    [Persistent]
    public string KeepVersions { get; set; }
    [Persistent]
    public int? KeepPackageUsageRemovedDays { get; set; }
    [Persistent]
    public bool KeepIfActivelyConsumed { get; set; }
    [Persistent]
    public int? KeepConsumedWithinDays { get; set; }
}
