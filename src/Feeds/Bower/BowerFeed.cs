using System.Linq;
using System.Threading.Tasks;
using Privobex.AlreFen.Data;

namespace Privobex.AlreFen.Feeds.Bower;

/// <summary>
/// Bower feed.
/// </summary>
public sealed class BowerFeed : Feed<BowerConnector>, IBrowsablePackageFeed
{
    /// <summary>Creates a Bower feed.</summary>
    public BowerFeed(Data.Tables.Feeds feed)
        : base(feed, null)
    {
    }

    /// <summary>Bower feeds do not support package verification.</summary>
    public override bool SupportsVerification => false;
    /// <summary>Bower feeds do not support package usage.</summary>
    public override bool SupportsUsage => false;
    /// <summary>Bower feeds do not support vulnerability scans.</summary>
    public override bool SupportsVulnerabilities => false;
    /// <summary>Bower feeds are development feeds.</summary>
    public override bool IsDevFeedType => true;

    /// <summary>
    /// The default "root" directory for the storage of all the Bower feeds.
    /// </summary>
    public override string DefaultRootStoragePath => Path.Combine(AlreFenConfig.Storage.PackagesRootPath, ".bower");
    /// <summary>
    /// Browsing clients are pointed at the feed's base URL.
    /// </summary>
    string IBrowsablePackageFeed.ApiEndpointUrl => this.AlreFenBaseUrl;

    /// <summary>
    /// Gets the Bower feed with the specified ID.
    /// </summary>
    public static BowerFeed? GetBowerFeed(int feedId)
    {
        var tblFeed = DB.Feeds_GetFeed(feedId, null);
        if (tblFeed == null)
            return null;
        return new BowerFeed(tblFeed);
    }
    /// <summary>
    /// Gets the Bower feed with the specified name.
    /// </summary>
    public static BowerFeed? GetBowerFeed(string feedName)
    {
        var tblFeed = DB.Feeds_GetFeed(null, feedName);
        if (tblFeed == null)
            return null;
        return new BowerFeed(tblFeed);
    }

    /// <summary>
    /// Gets a sorted list of the most popular Bower packages on the feed (locally and through connectors)
    /// </summary>
    /// <param name="maxResults">The maximum number of results to return, or null for all possible results.</param>
    public IEnumerable<BowerPackage> GetPopularPackages(int? maxResults)
    {
        // Local packages are ranked by hits and flagged local, so they win over connector copies
        // with the same name.
        var localResults = DB.BowerPackages_GetPackages(this.FeedId)
            .OrderByDescending(p => p.Hit_Count)
            .Select(p => new BowerPackage(p.Package_Name, p.Repository_Url, p.Hit_Count, true));

        if (maxResults != null)
            localResults = localResults.Take(maxResults.GetValueOrDefault());

        var results = localResults.ToList();
        // If the local packages alone fill maxResults, connectors are never queried. With no
        // limit, comparing with null is false, so connectors are always consulted.
        if (results.Count == maxResults)
            return results;

        // Up to four connectors are enumerated at once. The parallel query is unordered, so items
        // arrive in no fixed order.
        var connectorResults = this.Connectors.AsParallel()
            .WithDegreeOfParallelism(4)
            .SelectMany(c => c.EnumerateAllPackages());

        // Names are grouped with the default case-sensitive comparer. A local entry beats
        // connector entries, but which connector entry survives is not fixed, and neither is the
        // order of equal hit counts.
        var sortedResults = connectorResults.AsSequential()
            .Concat(results)
            .GroupBy(p => p.Name)
            .Select(g => g.OrderByDescending(p => p.IsLocal).First())
            .OrderByDescending(p => p.IsLocal)
            .ThenByDescending(p => p.Hits)
            .AsEnumerable();

        if (maxResults != null)
            sortedResults = sortedResults.Take(maxResults.GetValueOrDefault());

        // This sequence is deferred, so each enumeration queries the connectors again.
        return sortedResults;
    }
    /// <summary>
    /// Searches the feed (locally and through connectors) for packages which contain the specified string anywhere in their data.
    /// </summary>
    /// <param name="searchText">The text to search for.</param>
    /// <param name="maxResults">The maximum number of results to return, or null for all possible results.</param>
    public IEnumerable<BowerPackage> Search(string searchText, int? maxResults)
    {
        // Locally, only the package name is matched, as a case-insensitive substring. Connectors
        // apply their own search.
        var localResults = DB.BowerPackages_GetPackages(this.FeedId)
            .Where(p => p.Package_Name.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
            .OrderByDescending(p => p.Hit_Count)
            .Select(p => new BowerPackage(p.Package_Name, p.Repository_Url, p.Hit_Count, true));

        if (maxResults != null)
            localResults = localResults.Take(maxResults.GetValueOrDefault());

        var results = localResults.ToList();
        // A full page of local matches skips the connectors.
        if (results.Count == maxResults)
            return results;

        var connectorResults = this.Connectors.AsParallel()
            .WithDegreeOfParallelism(4)
            .SelectMany(c => c.Search(searchText));

        var sortedResults = connectorResults.AsSequential()
            .Concat(results)
            .GroupBy(p => p.Name)
            .Select(g => g.OrderByDescending(p => p.IsLocal).First())
            .OrderByDescending(p => p.IsLocal)
            .ThenByDescending(p => p.Hits)
            .AsEnumerable();

        if (maxResults != null)
            sortedResults = sortedResults.Take(maxResults.GetValueOrDefault());

        return sortedResults;
    }
    /// <summary>
    /// Retrieves the specified Bower feed package with the specified name.
    /// </summary>
    /// <param name="packageName">Name of the package to search for.</param>
    public BowerPackage? TryGetPackage(string packageName)
    {
        // A local package hides any connector copy, and the connectors are not queried in that
        // case.
        var localPackage = DB.BowerPackages_GetPackage(this.FeedId, packageName);
        if (localPackage != null)
            return new BowerPackage(localPackage.Package_Name, localPackage.Repository_Url, localPackage.Hit_Count, true);

        // The first connector to answer with a package is used, so several matches can give
        // different results. Returns null when no connector has it.
        return this.Connectors.AsParallel().WithDegreeOfParallelism(4).Select(c => c.TryGetPackage(packageName)).Where(p => p != null).FirstOrDefault();
    }

    /// <summary>
    /// Parses the version for this feed type.
    /// </summary>
    /// <param name="s">String version of the package.</param>
    public override PackageVersion ParseVersion(string s) => throw new NotSupportedException();
    public PackageNameId GetPackageNameId(BrowsablePackageId id) => new(FeedType.Bower, id.Name);

    internal override Connector GetFeedConnector(Data.Tables.Connectors c) => new BowerConnector(c);
    internal override Task PurgeFeedAsync() => Task.CompletedTask;
    /// <summary>
    /// Cache clearing is not supported in Bower feeds (for now at least).
    /// </summary>
    public override Task ClearCacheAsync() => throw new NotSupportedException();

    /// <summary>
    /// A blank query lists popular packages. ToList runs the whole query, connectors included,
    /// before the completed task is returned. includePrerelease has no effect.
    /// </summary>
    Task<ResultSetWithErrors<BrowsablePackageInfo>> IBrowsablePackageFeed.SearchPackagesAsync(string? query, int maxCount, bool includePrerelease)
=>
        Task.FromResult(
            new ResultSetWithErrors<BrowsablePackageInfo>(
                (string.IsNullOrWhiteSpace(query) ? this.GetPopularPackages(maxCount) : this.Search(query,maxCount))
                .Select(p => new BrowsableBowerPackageInfo(this, p))
                .ToList()
            )
        );

    Task<BrowsablePackageInfo?> IBrowsablePackageFeed.GetPackageDetailsAsync(BrowsablePackageId id) => Task.FromResult<BrowsablePackageInfo?>(this.TryGetPackage(id.Name) is { } p ? new BrowsableBowerPackageInfo(this, p) : null);
    Task<IReadOnlyCollection<BrowsablePackageVersionInfo>> IBrowsablePackageFeed.ListPackageVersionsAsync(BrowsablePackageId id) => Task.FromResult<IReadOnlyCollection<BrowsablePackageVersionInfo>>([]);
    /// <summary>
    /// Removes the package by name. deleteAllVersions has no effect because Bower packages carry no
    /// versions.
    /// </summary>
    Task IBrowsablePackageFeed.DeletePackageAsync(BrowsablePackageId id, bool deleteAllVersions) => DB.BowerPackages_DeletePackageAsync(this.FeedId, id.Name);
}
