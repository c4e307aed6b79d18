/*
 * Exposes the inherited Feed as the concrete feed type TFeed, so subclasses can use their typed
 * feed without casting it themselves.
 */
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds
{
    public abstract class BrowsablePackageInfo<TFeed> : BrowsablePackageInfo where TFeed : Feed
    {
        /// <summary>
        /// The cast in Feed relies on this constructor handing a TFeed to the base class.
        /// </summary>
        protected BrowsablePackageInfo(TFeed feed, BrowsablePackageId id)
            : base(feed, id)
        {
        }

        /// <summary>
        /// Gets the parent feed.
        /// </summary>
        public new TFeed Feed => (TFeed)base.Feed;
    }
}
