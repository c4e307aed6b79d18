/*
 * Cleanup task for an RPM feed. Packages are reported to the base class as "architecture/name"
 * with their full version text, and deletion splits that id apart again. Both size and enumeration
 * load every package and version in the feed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Privobex.AlreFen.Data.DB;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds.Rpm;

namespace Privobex.AlreFen.ScheduledTasks.Feed;

internal sealed class RpmFeedCleanupTask(RpmFeed feed) : FeedCleanupTaskBase<RpmFeed>(feed)
{
    protected override int CompareVersions(string version1, string version2) => FullRpmVersion.Compare(FullRpmVersion.Parse(version1), FullRpmVersion.Parse(version2));
    protected override long GetFeedSize()
    {
        var packages = Context.Default.RpmPackages_GetAllPackages(this.Feed.FeedId);
        return packages.RpmPackageVersions.Sum(v => v.Package_Size);
    }
    protected override Task DeletePackageAsync(string id, string version)
    {
        // Splits at the first '/' only, so a name that contains more slashes keeps them after the
        // architecture.
        var parts = id.Split(['/'], 2);
        var architecture = parts[0];
        var packageName = parts[1];
        return this.Feed.DeletePackageAsync(architecture, packageName, version, true);
    }
    protected override IEnumerable<TinyPackageInfo> EnumeratePackages(bool cachedOnly, bool prereleaseOnly)
    {
        var packages = Context.Default.RpmPackages_GetAllPackages(this.Feed.FeedId);
        // Package rows are keyed by id so that each version row can find its architecture and
        // name.
        var packageData = packages.RpmPackages.ToSortedList(p => p.RpmPackage_Id);
        foreach (var package in packages.RpmPackageVersions)
        {
            var meta = packageData[package.RpmPackage_Id];
            var usages = this.Feed.GetPackageUsage(meta.Architecture_Name, meta.Package_Name, package.FullVersion_Text);
            // A version counts as used when any usage record has a status code other than "R"; the
            // latest Removed_Date among the records is passed as the dependent last-used date, and
            // cached and prerelease are always false.
            var isUsed =  usages.Any(u => u.PackageStatus_Code != "R");
            yield return new TinyPackageInfo(
                id: meta.Architecture_Name + "/" + meta.Package_Name,
                version: package.FullVersion_Text,
                lastUsed: package.LastDownloaded_Date ?? package.Published_Date,
                size: package.Package_Size,
                cached: false,
                prerelease: false,
                downloads: package.Download_Count,
                null,

                usages.Count == 0 ? null : usages.Max(u => u.Removed_Date),
                isUsed
            );
        }
    }
}
