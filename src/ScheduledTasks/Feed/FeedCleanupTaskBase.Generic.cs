/*
 * Narrows the non-generic cleanup base to one feed type: the constructor passes the typed feed to
 * the base, and Feed casts it back.
 */
using Privobex.Agents;
using Privobex.Diagnostics;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.NuGet;

namespace Privobex.AlreFen.ScheduledTasks.Feed
{
    internal abstract class FeedCleanupTaskBase<TFeed> : FeedCleanupTaskBase
        where TFeed : Privobex.AlreFen.Feeds.Feed
    {
        protected FeedCleanupTaskBase(TFeed feed)
            : base(feed)
        {
        }

        protected new TFeed Feed => (TFeed)base.Feed;
    }
}
