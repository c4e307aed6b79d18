/*
 * Exposes a feed's connectors as a specific connector type. A derived feed fixes TConnector, and
 * every read of the typed connector list converts the base list to that type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Privobex.Data;
using static Privobex.AlreFen.Data.DB;
using static Privobex.AlreFen.Data.Tables;
using Privobex.Serialization;

#nullable enable

namespace Privobex.AlreFen.Feeds
{
    public abstract class Feed<TConnector> : Feed
        where TConnector : Connector
    {
        internal Feed(Data.Tables.Feeds f, Context? externalDbContext = null)
            : base(f, externalDbContext)
        {
        }

        /// <summary>
        /// Every access casts each base connector to TConnector and copies the result into a new
        /// read-only array. If any connector is of another type, the cast throws
        /// InvalidCastException.
        /// </summary>
        public new ReadOnlyCollection<TConnector> Connectors => Array.AsReadOnly(base.Connectors.Cast<TConnector>().ToArray());
    }
}
