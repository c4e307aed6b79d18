/*
 * Merges several FeedPackageVersions_Retention rows for one package version into a single
 * IRetentionItem. The constructor seeds every value from the first row, and each Add folds in
 * another row. Size and Downloads are summed, and LastUsed keeps the latest date. Cached stays
 * true only while every row is cached. The usage and release flags turn true once any row sets
 * them.
 */
using Privobex.AC;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds;

internal sealed class StandardRetentionPackage<TVersion> : IRetentionItem where TVersion : IPackageVersion<TVersion>, IComparable<TVersion>, IEquatable<TVersion>, IParsable<TVersion>
{
    /// <summary>
    /// Holds one package URL per merged row. The constructor adds the first entry, which Name
    /// reads, so the list is never empty.
    /// </summary>
    private readonly List<PackageVersionId> purls = [];

    public StandardRetentionPackage(FeedPackageVersions_Retention item, PackageVersion<TVersion> version)
    {
        this.purls.Add(item.GetPUrl());

        this.Version = version;
        this.Size = item.Package_Size;
        this.Downloads = item.Download_Count;
        this.LastUsed = item.LastUsed_Date;
        this.Cached = item.Cached_Indicator;
        this.UsageRemovedDate = item.Usage_LatestRemoved_Date;
        this.HasActiveUsage = item.HasUsageData_Indicator;
        // A null UsedByActiveBuild_Indicator counts as false, both here and in Add.
        this.HasActiveReleases = item.UsedByActiveBuild_Indicator ?? false;
        this.MostRecentReleaseDate = item.LastAnalyzed_Date;
    }

    public string Name
    {
        get
        {
            var n = this.purls[0].Name;
            // For example, group "acme" and name "lib" give "acme/lib", while a null or empty
            // group gives just "lib".
            return string.IsNullOrEmpty(n.Group) ? n.Name : $"{n.Group}/{n.Name}";
        }
    }
    public PackageVersion<TVersion> Version { get; }
    public long Size { get; private set; }
    public long Downloads { get; private set; }
    public DateTime LastUsed { get; private set; }
    public bool Cached { get; private set; }
    public DateTime? UsageRemovedDate { get; private set; }
    public bool HasActiveUsage { get; private set; }
    public bool HasActiveReleases { get; private set; }
    public DateTime? MostRecentReleaseDate { get; private set; }
    public IEnumerable<PackageVersionId> PUrls => this.purls;
    PackageVersion IRetentionItem.Version => this.Version;

    public void Add(FeedPackageVersions_Retention item)
    {
        this.purls.Add(item.GetPUrl());

        this.Size += item.Package_Size;
        this.Downloads += item.Download_Count;

        if (item.LastUsed_Date > this.LastUsed)
            this.LastUsed = item.LastUsed_Date;
        // One uncached row makes the whole item uncached, and later cached rows cannot set Cached
        // back to true.
        if (!item.Cached_Indicator)
            this.Cached = false;
        // Comparisons on nullable dates are false when either side is null, so a date is replaced
        // only by a greater non-null value.
        if (item.Usage_LatestRemoved_Date > this.UsageRemovedDate)
            this.UsageRemovedDate = item.Usage_LatestRemoved_Date;
        if (item.HasUsageData_Indicator)
            this.HasActiveUsage = true;
        if (item.UsedByActiveBuild_Indicator ?? false)
            this.HasActiveReleases = true;
        if (item.LastAnalyzed_Date > this.MostRecentReleaseDate)
            this.MostRecentReleaseDate = item.LastAnalyzed_Date;
    }
}
