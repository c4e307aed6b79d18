using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Privobex.NuGet.Packages;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.NuGet
{
    /// <summary>
    /// Per-feed view that combines the feed's local packages with each configured connector.
    /// Instances are cached by feed name and built once from the database on first use.
    /// </summary>
    public sealed class PackageContext
    {
        private static readonly object contextLock = new object();
        /// <summary>
        /// Keyed by feed name with the default ordinal comparer, so names differing only in case
        /// get separate contexts.
        /// </summary>
        private static readonly ConcurrentDictionary<string, PackageContext> feeds = new ConcurrentDictionary<string, PackageContext>();
        /// <summary>
        /// Cached delegate so GetOrAdd does not allocate a new one per call. Under a race, GetOrAdd
        /// may run the factory more than once for a name, but only one result is stored.
        /// </summary>
        private static readonly Func<string, PackageContext> FeedFactory = InitializeFromDatabase;

        private List<IPackageSource<AlreFenFeedPackage>> galleries;

        private PackageContext()
        {
        }

        public static PackageContext GetFeedPackageContext(string feedName)
        {
            if (string.IsNullOrEmpty(feedName))
                throw new ArgumentNullException("feedName");

            // A feed name with no database row throws from the factory on every call and is never
            // cached.
            return feeds.GetOrAdd(feedName, FeedFactory);
        }

        public int FeedId { get; private set; }

        public IEnumerable<IPackageSource<AlreFenFeedPackage>> Galleries
        {
            // Read-only wrapper, so callers cannot add or remove sources after the context is
            // built.
            get { return galleries.AsReadOnly(); }
        }

        /// <summary>
        /// Queries all package sources and returns a combined result.
        /// </summary>
        /// <param name="options">Query options, such as sorting and filtering.</param>
        /// <returns>
        /// Queryable, sortable, pageable list of results from all package sources.
        /// </returns>
        public ICombinedQueryResults<AlreFenFeedPackage> Query(PackageQueryOptions options)
        {
            // Each gallery runs its own query. Remote failures come back as error results inside
            // the sequence rather than as exceptions, so one bad connector does not sink the
            // combined result.
            return new CombinedQueryResults(
                galleries.Select(g => g.Query(options)),
                options.Top,
                options.Filter,
                options.OrderBy,
                false
                );
        }

        /// <summary>
        /// Queries all package sources and returns a combined result.
        /// </summary>
        /// <param name="options">Query options, such as sorting and filtering.</param>
        /// <param name="searchTerm">Search term to filter on.</param>
        /// <param name="targetFramework">Target framework of assemblies that are in the package to search for.</param>
        /// <param name="includePrerelease">Whether to include prerelease packages.</param>
        /// <returns>
        /// Queryable, sortable, pageable list of results from all package sources.
        /// </returns>
        public ICombinedQueryResults<AlreFenFeedPackage> Search(PackageQueryOptions options, string searchTerm, string targetFramework, bool includePrerelease)
        {
            return new CombinedQueryResults(
                galleries.Select(g => g.Search(options, searchTerm, targetFramework, includePrerelease)),
                options.Top,
                options.Filter,
                options.OrderBy,
                false
                );
        }

        /// <summary>
        /// Queries all package sources and returns a combined result.
        /// </summary>
        /// <param name="options">Query options, such as sorting and filtering.</param>
        /// <param name="packageIds">Comma-delimited list of package identifiers.</param>
        /// <param name="versions">Comma-delimited list of package versions.</param>
        /// <param name="targetFrameworks">Target frameworks of assemblies that are in the packages.</param>
        /// <param name="includePrerelease">Whether to include prerelease packages.</param>
        /// <param name="includeAllVersions">Whether to include all versions.</param>
        /// <param name="versionConstraints">Comma-delimited list of semantic version constraints.</param>
        /// <returns>
        /// Queryable, sortable, pageable list of results from all package sources.
        /// </returns>
        public ICombinedQueryResults<AlreFenFeedPackage> GetUpdates(PackageQueryOptions options, string packageIds, string versions, string targetFrameworks, bool includePrerelease, bool includeAllVersions, string versionConstraints)
        {
            return new CombinedQueryResults(
                galleries.Select(g => g.GetUpdates(options, packageIds, versions, targetFrameworks, includePrerelease, includeAllVersions, versionConstraints)),
                options.Top,
                options.Filter,
                options.OrderBy,
                false
                );
        }

        /// <summary>
        /// Queries all package sources and returns a combined result.
        /// </summary>
        /// <param name="options">Query options, such as sorting and filtering.</param>
        /// <param name="id">Identifier of the package to find.</param>
        /// <returns>
        /// Queryable, sortable, pageable list of results from all package sources.
        /// </returns>
        public ICombinedQueryResults<AlreFenFeedPackage> FindPackagesById(PackageQueryOptions options, string id)
        {
            return new CombinedQueryResults(
                galleries.Select(g => g.FindPackagesById(options, id)),
                options.Top,
                options.Filter,
                options.OrderBy,
                false
                );
        }

        /// <summary>
        /// Drops the cached context so the next lookup reloads connectors and license filters from
        /// the database. Unknown names are ignored.
        /// </summary>
        public static void Invalidate(string feedName)
        {
            if (string.IsNullOrEmpty(feedName))
                throw new ArgumentNullException("feedName");

            PackageContext context;
            feeds.TryRemove(feedName, out context);
        }

        /// <summary>
        /// Drops every cached context. Callers holding a context keep using their old copy.
        /// </summary>
        public static void Invalidate()
        {
            feeds.Clear();
        }

        private static PackageContext InitializeFromDatabase(string feedName)
        {
            // Passes null for the first argument and looks the feed up by name only.
            var feedSet = StoredProcs.Feeds_GetNuGetFeed(null, feedName).Execute();
            var feed = feedSet.NuGetFeeds_Extended.FirstOrDefault();
            if (feed == null)
                throw new ArgumentException("Invalid feed name.");

            var connectors = feedSet.FeedConnectors_Extended.ToList();

            // Sized for the local source plus one entry per connector.
            var allSources = new List<IPackageSource<AlreFenFeedPackage>>(connectors.Count + 1);
            // The local source is always first, ahead of the remote connectors.
            allSources.Add(new LocalPackageSource(feed, feedSet.FeedLicenseUrls));
            // Every connector shares the same allowed-license list, so license filtering applies
            // uniformly across remote sources.
            allSources.AddRange(connectors.Select(c => new RemotePackageSource(c, feedSet.FeedLicenseUrls)));

            var context = new PackageContext
            {
                galleries = allSources,
                FeedId = feed.Feed_Id
            };

            return context;
        }
    }
}
