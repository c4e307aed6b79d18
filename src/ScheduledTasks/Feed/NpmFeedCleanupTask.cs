/*
 * Feeds npm package versions into the shared cleanup base. Enumeration builds scoped or unscoped
 * ids, and deletion and package URLs parse those ids back with NpmPackageId. Versions are parsed
 * with NpmVersion for comparison, prerelease detection and deletion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Feeds.Npm;
using Privobex.AlreFen.Feeds.NuGet;

namespace Privobex.AlreFen.ScheduledTasks.Feed
{
    internal sealed class NpmFeedCleanupTask : FeedCleanupTaskBase<Privobex.AlreFen.Feeds.Npm.NpmFeed>
    {
        public NpmFeedCleanupTask(Privobex.AlreFen.Feeds.Npm.NpmFeed feed)
            : base(feed)
        {
        }

        protected override long GetFeedSize()
        {
            // A version with no recorded size adds 0 to the total.
            return (from p in DB.Context.Default.NpmFeeds_GetAllPackageVersions(this.Feed.FeedId)
                    select p.Package_Size ?? 0).Sum();
        }
        protected override IEnumerable<TinyPackageInfo> EnumeratePackages(bool cachedOnly, bool prereleaseOnly)
        {
            foreach (var package in DB.Context.Default.NpmFeeds_GetAllPackageVersions(this.Feed.FeedId))
            {
                // A scoped package gets an id such as "@acme/util" from scope "acme" and name
                // "util"; unscoped packages use the bare name. inUse stays null when the consumer
                // indicator is absent.
                yield return new TinyPackageInfo(
                    id: string.IsNullOrEmpty(package.Scope_Name) ? package.Package_Name : "@" + package.Scope_Name + "/" + package.Package_Name,
                    version: package.Version_Text,
                    lastAccessed: package.LastDownloaded_Date ?? package.Published_Date,
                    size: package.Package_Size ?? 0L,
                    cached: package.Cached_Indicator,
                    prerelease: !string.IsNullOrEmpty(NpmVersion.Parse(package.Version_Text).Prerelease),
                    downloads: package.Download_Count,
                    lastConsumed: package.LastConsumed_Date,
                    inUse: package.ActiveFeedConsumer_Indicator.HasValue ? package.ActiveFeedConsumer_Indicator.Value : null
                );
            }
        }
        protected override int CompareVersions(string version1, string version2) => NpmVersion.Compare(NpmVersion.Parse(version1), NpmVersion.Parse(version2));
        /// <summary>
        /// Parses the id back into its scope and name form before deleting.
        /// </summary>
        protected override Task DeletePackageAsync(string id, string version) => this.Feed.DeletePackageAsync(NpmPackageId.Parse(id), NpmVersion.Parse(version), true);
        /// <summary>
        /// Returns a single npm package URL whose namespace is "@" plus the scope, or null for an
        /// unscoped package.
        /// </summary>
        protected override IReadOnlyCollection<PUrl> GetPUrls(TinyPackageInfo package)
        {
            var id = NpmPackageId.Parse(package.Id);
            return new[] { new PUrl("npm", id.Name, package.Version, !string.IsNullOrEmpty(id.Scope) ? "@" + id.Scope : null) };
        }
    }
}
