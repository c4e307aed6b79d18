/*
 * Merges several package query results into one sequence. Success needs every result to succeed,
 * Errors gathers each stored exception, and TotalCount adds the counts. Enumeration flattens all
 * packages, ranks them, and keeps one copy of each id and version. It then attaches latest-version
 * checks that look across the whole merged set. Last, it applies the OData filter and order and
 * limits the output to top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Privobex.AlreFen.Feeds.NuGet.V2.OData;

namespace Privobex.AlreFen.Feeds.NuGet.V2
{
    /// <remarks>
    /// If any result is not successful, do not iterate through the collection, as only
    /// packages from successful results are included. Check the Success property
    /// first
    /// </remarks>
    internal sealed class CombinedQueryResults : ICombinedQueryResults<AlreFenFeedPackageV2>
    {
        private readonly List<IPackageQueryResults<AlreFenFeedPackageV2>> results;
        private readonly int? top;
        private readonly string orderBy;
        private readonly string filter;
        private readonly NuGetFeed feed;

        internal CombinedQueryResults(IEnumerable<IPackageQueryResults<AlreFenFeedPackageV2>> results, int? top, string filter, string orderBy, NuGetFeed feed)
        {
            this.results = [.. results];
            this.top = top;
            this.filter = filter;
            this.orderBy = orderBy;
            this.feed = feed;
        }

        public bool Success => this.results.All(r => r.Success);
        public IEnumerable<Exception> Errors => this.results.Where(r => r.Error != null).Select(r => r.Error);
        /// <summary>
        /// A missing count counts as zero, so counts 5, null and 3 give 8, and the sum is never
        /// null.
        /// </summary>
        public int? TotalCount => this.results.Sum(r => r.TotalCount.GetValueOrDefault());

        public IEnumerator<AlreFenFeedPackageV2> GetEnumerator()
        {
            // The ordering before Distinct decides which copy of a duplicate id and version
            // survives. Local copies come first, then lower connector ids with null first, then
            // hosted copies.
            var items = this.results
                .SelectMany(r => r)
                .OrderByDescending(p => p.IsLocalPackage)
                .ThenBy(p => p.GetPropertyValueOrDefault<int?>("AlreFenConnectorId"))
                .ThenByDescending(p => p.IsAlreFenHosted)
                .Distinct(NuGetPackageComparer.IdVersion)
                .Cast<AlreFenFeedPackageV2>()
                .ToList();

            foreach (var i in items)
            {
                // The lambda closes over the full merged list, not the filtered output, so
                // "latest" is judged across every feed. If feed A marks listed 1.2 as latest but
                // feed B has listed 1.3, then 1.3 is at least the maximum and 1.2 is not, so 1.2
                // returns false.
                i.QueryIsLatestVersion = p =>
                {
                    if (p.Version.IsPrerelease)
                        return false;

                    if (!p.IsLatestVersionInFeed)
                        return false;

                    var globalMax = items
                        .Where(i => i.Id == p.Id && !i.Version.IsPrerelease && i.Listed)
                        .Max(i => i.Version);

                    return p.Version >= globalMax;
                };
                // Works like the stable check, but prerelease versions count toward the maximum.
                i.QueryIsAbsoluteLatestVersion = p =>
                {
                    if (!p.IsAbsoluteLatestVersionInFeed)
                        return false;

                    var globalMax = items
                        .Where(i => i.Id == p.Id && i.Listed)
                        .Max(i => i.Version);

                    return p.Version >= globalMax;
                };
            }

            // Filtering happens after de-duplication. Non-cached local packages sort first and
            // non-cached hosted ones next, followed by the requested order.
            var filteredItems = items
                .ApplyODataFilter(this.filter)
                .OrderByDescending(p => p.IsLocalPackage && !p.IsCached)
                .ThenByDescending(p => p.IsAlreFenHosted && !p.IsCached)
                .ThenApplyODataOrderBy(this.orderBy);
            
            // Take runs after filtering and sorting, so top limits the packages actually returned.
            return this.top.HasValue ? filteredItems.Take(this.top.Value).GetEnumerator() : filteredItems.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
