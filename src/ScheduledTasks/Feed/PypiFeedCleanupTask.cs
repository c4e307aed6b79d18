/*
 * Cleanup task for a PyPI feed that gives the shared base its feed size, version ordering,
 * deletion, package enumeration and package URLs. A PyPI version can have several stored files, so
 * enumeration first merges all file rows into one record per name and version, then filters the
 * records and reports each. Both size and enumeration read the whole package list from the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Privobex.AlreFen.Data.DB;
using Privobex.AlreFen.Feeds.Pypi;

namespace Privobex.AlreFen.ScheduledTasks.Feed;

internal sealed class PypiFeedCleanupTask(PypiFeed feed) : FeedCleanupTaskBase<PypiFeed>(feed)
{
    protected override long GetFeedSize()
    {
        // Sums over every stored file row, so a version with several files counts each file's
        // size.
        return Context.Default.PypiPackages_GetPackages(this.Feed.FeedId, null, null, null).Sum(p => p.Package_Size);
    }
    /// <summary>
    /// Both strings are parsed on every call, and ordering follows PypiVersion rules rather than
    /// text order.
    /// </summary>
    protected override int CompareVersions(string version1, string version2) => PypiVersion.Compare(PypiVersion.Parse(version1), PypiVersion.Parse(version2));
    protected override Task DeletePackageAsync(string id, string version)
    {
        // The version string is parsed back into a PypiVersion before it is handed to the feed.
        return this.Feed.DeletePackageAsync(id, PypiVersion.Parse(version), true);
    }
    protected override IEnumerable<TinyPackageInfo> EnumeratePackages(bool cachedOnly, bool prereleaseOnly)
    {
        // pypi sometimes has multiple files for one package version
        var packageData = new Dictionary<PackageKey, PackageData>();
        foreach (var item in Context.Default.PypiPackages_GetPackages(this.Feed.FeedId, null, null, null))
        {
            // Keys ignore case, so rows "Foo"/"1.0" and "foo"/"1.0" merge into one entry.
            var key = new PackageKey(item.Package_Name, item.Version_Text);
            if (!packageData.TryGetValue(key, out var data))
            {
                 data = new PackageData();
                 packageData.Add(key, data);
            }
            
            // Each file row adds to the count, size and downloads, and cached rows also add to
            // Cached; with three files of which two are cached, Count is 3 and Cached is 2, so the
            // version is not reported as cached.
            data.AddCount();
            if (item.Cached_Indicator)
                data.AddCached();
            data.AddSize(item.Package_Size);
            data.AddDownloads(item.Download_Count);
            data.SetLastUsedIfLater(item.LastDownloaded_Date);
            data.SetPublishedIfLater(item.Published_Date);
        }

        // cachedOnly keeps a version only when every one of its files is cached, and
        // prereleaseOnly keeps a version only when it does not parse as stable.
        foreach (var package in packageData.Where(p => (!cachedOnly || p.Value.Cached == p.Value.Count) && (!prereleaseOnly || !PypiVersion.Parse(p.Key.Version).IsStable)))
        {
            // Dependents are looked up per name and version; the latest Created_Date among them
            // becomes dependentLastUsed, and any dependent with a feed id marks external use.
            // lastUsed falls back to the latest publish date when no file has a download date.
            var consumers = this.Feed.GetPackageDependents(null, package.Key.Name, package.Key.Version);
            yield return new TinyPackageInfo(
                id: package.Key.Name,
                version: package.Key.Version,
                lastUsed: package.Value.LastUsed ?? package.Value.Published,
                size: package.Value.Size,
                cached: package.Value.Cached == package.Value.Count,
                prerelease: !PypiVersion.Parse(package.Key.Version).IsStable,
                downloads: package.Value.Downloads,
                // dependent usage
                dependentLastUsed: consumers.Count == 0 ? null : consumers.Max(c => c.Created_Date),
                dependentIncludesExternal: consumers.Any(c => c.Dependent_Feed_Id != null)
            );
        }
    }

    protected override IReadOnlyCollection<PUrl> GetPUrls(TinyPackageInfo package)
    {
        // The name and version are used as they are, with no namespace.
        return [
            new PUrl("pypi", package.Id, package.Version, null)
        ];
    }

    /// <summary>
    /// pypi may have multiple files for the same package version.
    /// </summary>
    private sealed class PackageData()
    {
        public int Count { get; private set; }
        public int Cached { get; private set; }
        public long Size { get; private set; }
        public DateTime? LastUsed { get; private set; }
        public DateTime Published { get; private set; }
        public int Downloads { get; private set; }

        public void AddCount() => Count++;
        public void AddCached() => Cached++;
        public void AddSize(long size) => Size += size;
        public void AddDownloads(int downloads) => Downloads += downloads;

        /// <summary>
        /// Null dates are ignored, so LastUsed stays null only when no file of the version has a
        /// download date.
        /// </summary>
        public void SetLastUsedIfLater(DateTime? dateTime)
        {
            if (dateTime != null)
            {
                var utc = dateTime.Value.SetKind(DateTimeKind.Utc);
                if (LastUsed == null || LastUsed.Value < utc)
                    LastUsed = utc;
            }
        }

        /// <summary>
        /// Published starts at DateTime's default value and ends as the latest publish date among
        /// the version's files.
        /// </summary>
        public void SetPublishedIfLater(DateTime dateTime)
        {
            var utc = dateTime.SetKind(DateTimeKind.Utc);
            if (Published < utc)
                Published = utc;
        }
    }
    /// <summary>
    /// The hash uses the same case-insensitive comparer as Equals, so keys that are equal also hash
    /// equally in the dictionary.
    /// </summary>
    private readonly struct PackageKey(string name, string version) : IEquatable<PackageKey>
    {
        public string Name { get; } = name;
        public string Version { get; } = version;

        public bool Equals(PackageKey other) => 
            string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(this.Version, other.Version, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => obj is PackageKey other && this.Equals(other);

        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(this.Name, StringComparer.OrdinalIgnoreCase);
            hash.Add(this.Version, StringComparer.OrdinalIgnoreCase);

            return hash.ToHashCode();
        }
    }
}
