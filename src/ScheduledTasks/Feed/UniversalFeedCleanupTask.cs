/*
 * Cleanup task for a universal package feed. Package ids are "group:name", or just the name when
 * there is no group, and deletion splits them back apart. Enumeration first maps package ids to
 * full names and then walks every version, and package URLs are built by parsing the id again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Data;
using static Privobex.AlreFen.Data.DB;
using Privobex.AlreFen.Feeds.Universal;
using UniversalPackageId = Privobex.UPack.UniversalPackageId;

namespace Privobex.AlreFen.ScheduledTasks.Feed;

internal sealed class UniversalFeedCleanupTask(UniversalFeed feed) : FeedCleanupTaskBase<UniversalFeed>(feed)
{
    protected override int CompareVersions(string version1, string version2) => UniversalPackageVersion.Compare(UniversalPackageVersion.Parse(version1), UniversalPackageVersion.Parse(version2));
    protected override Task DeletePackageAsync(string id, string version)
    {
        // Splits at the first colon: "tools:app" gives group "tools" and name "app", while "app"
        // keeps a null group and the whole id as name.
        var split = id.Split([':'], 2);
        string group = null;
        string name = id;
        if (split.Length == 2)
        {
            group = split[0];
            name = split[1];
        }
        
        return this.Feed.DeletePackageAsync(
            group,
            name,
            UniversalPackageVersion.Parse(version),
            true
        );
    }
    protected override IEnumerable<TinyPackageInfo> EnumeratePackages(bool cachedOnly, bool prereleaseOnly)
    {
        // SortedList.Add throws on a duplicate key, so each package id can appear only once in
        // this query.
        var packages = new SortedList<int, string>();
        foreach (var package in Context.Default.AlreFenPackages_GetPackages(this.Feed.FeedId, null, null, null))
        {
            var fullName = package.Package_Name;
            if (!string.IsNullOrEmpty(package.Group_Name))
                fullName = package.Group_Name + ":" + fullName;
            
            packages.Add(package.AlreFenPackage_Id, fullName);
        }

        foreach (var package in Context.Default.AlreFenPackages_GetPackageVersions(this.Feed.FeedId, null, null, null, null))
        {
            var usages = this.Feed.GetPackageUsage(package.Group_Name, package.Package_Name, package.Version_Text);
            var packageId = packages[package.AlreFenPackage_Id];
            // A version is a prerelease when its parsed prerelease label is non-empty, as in
            // "1.0.0-beta"; lastUsed here is always the publish date.
            var isPrerelease = !string.IsNullOrEmpty(UniversalPackageVersion.Parse(package.Version_Text).Prerelease);
            yield return new TinyPackageInfo(
                id: packageId,
                version: package.Version_Text,
                lastUsed: package.Published_Date,
                size: package.Package_Size,
                cached: package.Cached_Indicator,
                prerelease: isPrerelease,
                downloads: package.Download_Count,
                null,

                // package usage
                usages.Count == 0 ? null : usages.Max(u => u.Removed_Date),
                usages.Any(u => u.PackageStatus_Code != "R")
            );
        }
    }

    protected override long GetFeedSize()
    {
        return Context.Default.AlreFenPackages_GetPackageVersions(this.Feed.FeedId, null, null, null, null)
            .Sum(p => p.Package_Size);
    }

    protected override IReadOnlyCollection<PUrl> GetPUrls(TinyPackageInfo package)
    {
        // The id built during enumeration is parsed back into group and name to form a "upack"
        // package URL.
        var upackId = UniversalPackageId.Parse(package.Id);
        return [
            new PUrl("upack", upackId.Name, package.Version, upackId.Group)
        ];
    }
}
