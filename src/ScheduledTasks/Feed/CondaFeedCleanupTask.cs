/*
 * Adapts a Conda feed to the cleanup base by treating each name-and-version pair as one package,
 * even though a pair can span several builds, subdirectories and archive types. Enumeration groups
 * the database rows by that pair and combines their values. Deletion and package URL lookup fetch
 * the rows for the pair again and act on each one. Versions are ordered with the Python version
 * parser.
 */
using static Privobex.AlreFen.Data.DB;
using Privobex.AlreFen.Feeds.Conda;
using Privobex.AlreFen.Feeds.Pypi;
using Privobex.AlreFen.ScheduledTasks;

namespace Privobex.AlreFen.ScheduledTasks.Feed;

internal sealed class CondaFeedCleanupTask : FeedCleanupTaskBase<CondaFeed>
{
    public CondaFeedCleanupTask( CondaFeed feed ) : base( feed )
    {
    }

    protected override int CompareVersions( string version1, string version2 )
    {
        return PypiVersion.Parse( version1 ).CompareTo( PypiVersion.Parse( version2 ) );
    }

    protected override async Task DeletePackageAsync( string id, string version )
    {
        // Every build matching the name and version is deleted, whatever its subdirectory or
        // archive type.
        var packages = await CondaPackages_GetPackagesAsync( this.Feed.FeedId, id, null, version, null, null ).ConfigureAwait( false );
        foreach ( var package in packages )
        {
            await this.Feed.DeletePackageAsync( package.Subdir_Name, package.Package_Name, package.Version_Text, package.Build_Text, package.ArchiveType_Code, true ).ConfigureAwait( false );
        }
    }

    protected override IEnumerable<TinyPackageInfo> EnumeratePackages( bool cachedOnly, bool prereleaseOnly )
    {
        var packages = Context.Default.CondaPackages_GetPackages( this.Feed.FeedId );

        var grouped = packages.GroupBy( p => ( p.Package_Name, p.Version_Text ) );

        foreach ( var items in grouped )
        {
            var (id, version) = items.Key;

            if ( cachedOnly )
            {
                // A version counts as cached only if all of its builds are cached, so a single
                // uncached build removes it from the cached-only list.
                if ( !items.All( p => p.Cached_Indicator ) )
                    continue;
            }

            // Last use is the latest per-row download date, falling back to the publish date, and
            // sizes and download counts are summed. For example, builds of 3 MB and 5 MB report 8
            // MB.
            yield return new TinyPackageInfo(
                id,
                version,
                items.Max( p => p.LastDownloaded_Date ?? p.Published_Date ),
                items.Sum( p => p.Package_Size ),
                items.All( p => p.Cached_Indicator ),
                false,
                items.Sum( p => p.Download_Count )
            );
        }
    }

    protected override long GetFeedSize()
    {
        return Context.Default.CondaPackages_GetPackages( this.Feed.FeedId ).Sum( p => p.Package_Size );
    }

    protected override IReadOnlyCollection<PUrl> GetPUrls( TinyPackageInfo package )
    {
        // Each backing build produces one package URL.
        var backingPackages = CondaPackages_GetPackages( this.Feed.FeedId, package.Id, null, package.Version );
        var urls = new PUrl[backingPackages.Count];
        for ( int i = 0; i < urls.Length; i++ )
        {
            var metadata = CondaPackageMetadata.ReadFromDatabase( backingPackages[i] );
            urls[i] = CondaFeed.GetPUrl( metadata );
        }

        return urls;
    }

    private readonly struct PackageKey( string name, string version )
    {
        public string Name { get; } = name;
        public string Version { get; } = version;
    }
}
