/*
 * Supplies NuGet package versions to the shared cleanup base. Enumeration reads rows through its
 * own database context and reports consumer fields only for dev feed types. Comparison, deletion
 * and package URLs all work from the plain id and NuGetVersion parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.NuGet;

namespace Privobex.AlreFen.ScheduledTasks.Feed
{
    internal sealed class NuGetFeedCleanupTask : FeedCleanupTaskBase<NuGetFeed>
    {
        public NuGetFeedCleanupTask(NuGetFeed feed)
            : base(feed)
        {
        }

        protected override long GetFeedSize()
        {
            // Totals Package_Size over every version row the query returns for this feed.
            return (from p in DB.Context.Default.NuGetPackagesV2_GetPackages(this.Feed.FeedId, null) select p.Package_Size).Sum();
        }
        protected override IEnumerable<TinyPackageInfo> EnumeratePackages(bool cachedOnly, bool prereleaseOnly)
        {
            // Because this method is an iterator, the context stays open while the caller consumes
            // results and is disposed when enumeration ends or the enumerator is disposed.
            using (var context = new DB.Context { Timeout = 1000 })
            {
                foreach (var package in context.NuGetPackagesV2_GetPackages(this.Feed.FeedId, null))
                {
                    // lastConsumed and inUse are filled only for dev feed types; every other feed
                    // gets null for both.
                    yield return new TinyPackageInfo(
                        id: package.Package_Id,
                        version: package.Version_Text,
                        lastAccessed: GetLastUsed(package),
                        size: package.Package_Size,
                        cached: package.Cached_Indicator,
                        prerelease: NuGetVersion.Parse(package.Version_Text).IsPrerelease,
                        downloads: package.Download_Count,
                        lastConsumed: this.Feed.IsDevFeedType ? package.LastConsumed_Date : null,
                        inUse: (this.Feed.IsDevFeedType && package.ActiveFeedConsumer_Indicator.HasValue) ? package.ActiveFeedConsumer_Indicator.Value : null
                    );    
                }
            }
        }
        protected override int CompareVersions(string version1, string version2) => NuGetVersion.Compare(NuGetVersion.Parse(version1), NuGetVersion.Parse(version2));
        protected override Task DeletePackageAsync(string id, string version) => this.Feed.DeletePackageAsync(id, NuGetVersion.Parse(version), false);
        /// <summary>
        /// Builds a single package URL from the id and version, with no namespace.
        /// </summary>
        protected override IReadOnlyCollection<PUrl> GetPUrls(TinyPackageInfo package) => new[] { new PUrl("nuget", package.Id, package.Version) };
        /// <summary>
        /// Keeps the stored ticks unchanged and only marks the result as UTC, so the database value
        /// is taken as already being UTC rather than converted.
        /// </summary>
        private static DateTime GetLastUsed(NuGetPackageVersionsV2_Extended package) => new DateTime((package.LastDownloaded_Date ?? package.Published_Date).Ticks, DateTimeKind.Utc);
    }
}
