/*
 * Asset feed settings, adding persisted switches for case-sensitive mode and versioning.
 */
using Privobex.AlreFen.Feeds;
using Privobex.Serialization;
namespace Privobex.AlreFen.Feeds.Assets;
public sealed class AssetFeedConfig : FeedConfig
{
    [Persistent]
    public bool CaseSensitiveMode { get; set; }
    [Persistent]
    public bool VersioningEnabled { get; set; }
}
