using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Privobex.AlreFen.Feeds.NuGet.OData;

namespace Privobex.AlreFen.Feeds.NuGet
{
    internal sealed class CombinedQueryResults : ICombinedQueryResults<AlreFenFeedPackage>
    {
        private List<IPackageQueryResults<AlreFenFeedPackage>> results;
        private int? top;
        private string orderBy;
        private string filter;
        private bool legacyVersioning;

        internal CombinedQueryResults(IEnumerable<IPackageQueryResults<AlreFenFeedPackage>> results, int? top, string filter, string orderBy, bool legacyVersioning)
        {
            this.results = results.ToList();
            this.top = top;
            this.filter = filter;
            this.orderBy = orderBy;
            this.legacyVersioning = legacyVersioning;
        }

        public bool Success => results.All(r => r.Success);
        public IEnumerable<Exception> Errors => results.Where( r => r.Error != null ).Select(r => r.Error);
        /// <summary>
        /// Sources with no count contribute zero, so this is never null even though the type allows
        /// it.
        /// </summary>
        public int? TotalCount => results.Sum(r => r.TotalCount ?? 0);

        public IEnumerator<AlreFenFeedPackage> GetEnumerator()
        {
            // Distinct keeps the first element of each Id/Version pair, so the preceding sort
            // decides which copy survives: local before cached, then by connector, then hosted
            // first.
            var paged = results.SelectMany(r => r)
                .OrderByDescending(p => p.IsLocalPackage) // ensure that local packages come before cached packages in the list so that user sees locals first
                .ThenBy(p => p.GetPropertyValueOrDefault<int?>("AlreFenConnectorId")) // sort by connector ID so that results of the same package are grouped together
                .ThenByDescending(p => p.IsAlreFenHosted)
                .Distinct<NuGetPackage>(NuGetPackageComparer.IdVersion) // exclude duplicates of the same package from other AlreFen-hosted feeds
                .Cast<AlreFenFeedPackage>()
                .ToList();

            foreach (var item in paged)
            {
                // The lambdas capture the whole deduplicated list, not the filtered or truncated
                // one, so latest-version flags reflect every merged source even when the filter or
                // $top drops the newer version.
                item.QueryIsLatestVersion = p => IsLatestVersionInFeed(p, paged);
                item.QueryIsAbsoluteLatestVersion = p => IsAbsoluteLatestVersionInFeed(p, paged);
            }

            // Local and hosted packages that are not cached are pushed ahead before the query's
            // own order is applied on top.
            var filtered = paged
                .ApplyODataFilter(this.filter, this.legacyVersioning) // filter first to exclude items from the hosting feed and upstreams
                .OrderByDescending(p => p.IsLocalPackage && !p.IsCached)
                .ThenByDescending(p => p.IsAlreFenHosted && !p.IsCached)
                .ThenApplyODataOrderBy(this.orderBy); // order after the filter and before rank to handle this case: $top = 20 and $order = "Downloads"

            // A null top returns every filtered result; Take runs after ordering, so $top keeps
            // the best-ranked items.
            return (this.top != null ? filtered.Take(this.top.Value) : filtered).GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Listed prerelease versions are ignored when finding the maximum, so a prerelease never
        /// outranks a stable version here.
        /// </summary>
        private bool IsLatestVersionInFeed(AlreFenFeedPackage p, List<AlreFenFeedPackage> items)
        {
            if (p.Version.IsPrerelease)
                return false;

            if (!p.IsLatestVersionInFeed)
                return false;

            // If no listed stable version of this Id exists, the Max result depends on the version
            // type's comparison against a missing value.
            var max = items
                .Where(i => i.Id == p.Id && !i.Version.IsPrerelease && i.Listed)
                .Max(i => i.Version);

            return p.Version >= max;
        }
        private bool IsAbsoluteLatestVersionInFeed(AlreFenFeedPackage p, List<AlreFenFeedPackage> items)
        {
            if (!p.IsAbsoluteLatestVersionInFeed)
                return false;

            var max = items
                .Where(i => i.Id == p.Id && i.Listed)
                .Max(i => i.Version);

            return p.Version >= max;
        }
    }
}
