/*
 * Asset-feed connector adding nothing to Connector; it builds from stored Connectors data or from
 * a URL and feed type.
 */
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds.Assets;

public sealed class AssetConnector 
    : Connector
{
    public AssetConnector(Connectors data) : base(data) { }
    public AssetConnector(string url, FeedType feedType) : base(url, feedType) { }
}
