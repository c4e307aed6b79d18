/*
 * Supplies the generic feed cleanup base with an asset feed's contents: the total size is the sum
 * of stored item sizes, and the package list holds every non-directory asset, named by its
 * slash-joined path. Paths are rebuilt by walking parent ids through a lookup keyed by item id,
 * which is filled completely before any path is built. Deleting uses that path as the file id.
 * Version strings are empty, so every version comparison returns equal.
 */
using System.Diagnostics.CodeAnalysis;
using Privobex.Data;
using static Privobex.AlreFen.Data.DB;
using Privobex.AlreFen.Feeds.Assets;
using Privobex.AlreFen.ScheduledTasks;

namespace Privobex.AlreFen.ScheduledTasks.Feed;

internal sealed partial class AssetFeedCleanupTask : FeedCleanupTaskBase<AssetFeed>
{
    public AssetFeedCleanupTask( AssetFeed feed ) : base( feed )
    {
    }

    protected override long GetFeedSize()
    {
        // Items with no recorded size add zero to the total.
        return Context.Default.Assets_GetItems( this.Feed.FeedId, null, true )
            .Sum( a => a.AssetItem_Size ?? 0 );
    }

    [SuppressMessage( "Style", "IDE0028:Simplify collection initialization", Justification = "Conflicting with CA1861" )]
    protected override IEnumerable<TinyPackageInfo> EnumeratePackages( bool cachedOnly, bool prereleaseOnly )
    {
        // These filtered requests always return an empty list.
        if ( cachedOnly || prereleaseOnly )
            return [ ];

        var pathLookup = new SortedList<int, SmallAsset>();

        string getFullName( SmallAsset a )
        {
            // A parent id of -1 marks a top-level item, whose name is already its full path.
            if ( a.ParentId == -1 )
                return a.Name;

            var parts = new List<string>( 10 ) { a.Name };
            var current = a;
            // The walk ends at the first parent id missing from the lookup. For example, "b.txt"
            // under "docs" (parent -1) gives parts [b.txt, docs], reversed to "docs/b.txt".
            while ( pathLookup.TryGetValue( current.ParentId, out current ) )
            {
                parts.Add( current.Name );
            }
            parts.Reverse();

            return string.Join( "/", parts );
        }

        foreach ( var item in Context.Default.Assets_GetItems( this.Feed.FeedId, null, true ) )
        {
            // Add throws if two items share an id.
            pathLookup.Add( item.AssetItem_Id, new SmallAsset( item ) );
        }

        var packages = new List<TinyPackageInfo>( pathLookup.Count );

        foreach ( var asset in pathLookup.Values )
        {
            // Directories appear only as path segments, never as packages.
            if ( !asset.IsDirectory )
            {
                packages.Add(
                    new TinyPackageInfo( getFullName( asset ), string.Empty, asset.LastUsed, asset.Size, false, false, asset.Downloads )
                );
            }
        }

        return packages;
    }

    protected override async Task DeletePackageAsync( string id, string version )
    {
        // The version is ignored because the id is the asset's full path.
        await this.Feed.DeleteFileAsync( id, true );
    }
    protected override int CompareVersions( string version1, string version2 )
    {
        return 0;
    }

    private readonly partial struct SmallAsset
    {
        /// <summary>
        /// A negative stored size marks a directory, and Size clamps it to zero.
        /// </summary>
        private readonly long size;

        public int ParentId { get; }
        public int Downloads { get; }
        public string Name { get; }
        public DateTime LastUsed { get; }
        public long Size => Math.Max( this.size, 0 );
        public bool IsDirectory => this.size < 0;
    }
}
