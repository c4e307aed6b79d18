/*
 * Supplies Helm chart data to the shared cleanup base. Feed size sums chart sizes, and enumeration
 * turns each chart row into a TinyPackageInfo, with reference and removal fields taken from that
 * chart's usage records. Version comparison and deletion both parse the stored version text with
 * SemanticVersion2.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Helm;
using Privobex.AlreFen.Feeds.NuGet;

namespace Privobex.AlreFen.ScheduledTasks.Feed
{
    internal sealed class HelmFeedCleanupTask : FeedCleanupTaskBase<HelmFeed>
    {
        public HelmFeedCleanupTask(HelmFeed feed)
            : base(feed)
        {
        }

        protected override long GetFeedSize()
        {
            // Sums the size of every chart row the query returns for this feed; an empty feed
            // gives 0.
            return (from p in DB.Context.Default.HelmCharts_GetCharts(this.Feed.FeedId, null, null)
                    select p.Chart_Size).Sum();
        }
        protected override int CompareVersions(string version1, string version2) => SemanticVersion2.Compare(SemanticVersion2.Parse(version1), SemanticVersion2.Parse(version2));
        protected override Task DeletePackageAsync(string id, string version) => this.Feed.DeletePackageAsync(id, SemanticVersion2.Parse(version), true);
        /// <summary>
        /// Yields lazily, one entry per chart row, and makes one usage lookup per chart as each
        /// entry is produced.
        /// </summary>
        protected override IEnumerable<TinyPackageInfo> EnumeratePackages(bool cachedOnly, bool prereleaseOnly)
        {
            foreach (var package in DB.Context.Default.HelmCharts_GetCharts(this.Feed.FeedId, null, null))
            {
                // Parsed only to set the prerelease flag, which is true when Prerelease is
                // non-null.
                var semver = SemanticVersion2.Parse(package.Version_Text);
                var packageUsages = this.Feed.GetPackageUsage(null, package.Chart_Name, package.Version_Text);
                // The chart is marked only when no usage has a status code other than "R"; this
                // flag is passed as isUnreferenced.
                var usageIndicator = !packageUsages.Any(u => u.PackageStatus_Code != "R");

                // Last access falls back to the publish date when the chart was never downloaded;
                // lastRemoved is the latest Removed_Date among the usages, or null when there are
                // none.
                yield return new TinyPackageInfo(
                    id: package.Chart_Name,
                    version: package.Version_Text,
                    lastAccessed: package.LastDownloaded_Date ?? package.Published_Date,
                    size: package.Chart_Size,
                    cached: package.Cached_Indicator,
                    prerelease: semver.Prerelease != null,
                    downloads: package.Download_Count,
                    lastRemoved: (packageUsages.Count > 0) ? packageUsages.Max(u => u.Removed_Date) : null,
                    isUnreferenced: usageIndicator);
            }
        }
    }
}
