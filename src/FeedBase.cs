using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Privobex.Data;

namespace Privobex.AlreFen
{
    /// <summary>
    /// Represents an abstract implementation of a feed for a typed connector.
    /// </summary>
    /// <typeparam name="TConnector">The type of the connector.</typeparam>
    public abstract class FeedBase<TConnector> where TConnector : ConnectorBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FeedBase{TConnector}"/> class.
        /// </summary>
        /// <param name="feed">Feed metadata.</param>
        /// <param name="connectors">A sequence of connectors for this feed.</param>
        protected FeedBase(Data.Tables.Feeds feed, IEnumerable<TConnector> connectors)
        {
            // Both arguments are required. A null feed or connector sequence fails at
            // construction.
            if (feed == null)
                throw new ArgumentNullException("feed");
            if (connectors == null)
                throw new ArgumentNullException("connectors");

            FeedId = feed.Feed_Id;
            FeedName = feed.Feed_Name;
            FeedDescription = feed.Feed_Description;
            // The indicator columns are converted through YNIndicator to get the boolean flags.
            CacheConnectors = (bool)(YNIndicator)feed.Cache_Connectors_Indicator;
            IsActive = (bool)(YNIndicator)feed.Active_Indicator;
            DropPath = feed.DropPath_Text;

            // The connectors are copied into an array once, so later changes to the caller's
            // sequence do not show here. The sequence is also enumerated only this one time.
            Connectors = Array.AsReadOnly(connectors.ToArray());
        }

        /// <summary>
        /// Gets the feed id.
        /// </summary>
        public int FeedId { get; private set; }

        /// <summary>
        /// Gets the feed name.
        /// </summary>
        public string FeedName { get; private set; }

        /// <summary>
        /// Gets the feed description.
        /// </summary>
        public string FeedDescription { get; private set; }

        /// <summary>
        /// Indicates whether connector search results should be cached.
        /// </summary>
        public bool CacheConnectors { get; private set; }

        /// <summary>
        /// Indicates whether the feed is active.
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// Gets the path that packages are stored in.
        /// </summary>
        public string DropPath { get; private set; }

        /// <summary>
        /// Gets the sequence of connectors for this feed.
        /// </summary>
        public ReadOnlyCollection<TConnector> Connectors { get; private set; }
    }
}
