/*
 * Gives the cleanup base a Bower feed whose size is reported as zero and whose versions all
 * compare as equal.
 */
using static Privobex.AlreFen.Data.DB;
using Privobex.AlreFen.Feeds.Bower;
using Privobex.AlreFen.ScheduledTasks;

namespace Privobex.AlreFen.ScheduledTasks.Feed;

internal sealed partial class BowerFeedCleanupTask : FeedCleanupTaskBase<BowerFeed>
{
    public BowerFeedCleanupTask( BowerFeed feed ) : base( feed )
    {
    }

    protected override long GetFeedSize()
    {
        return 0;
    }

    protected override int CompareVersions( string version1, string version2 )
    {
        return 0;
    }
}
