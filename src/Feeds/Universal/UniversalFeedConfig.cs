/*
 * Feed settings with one persisted flag for caching constructed virtual packages.
 */
using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds.Universal;

public sealed class UniversalFeedConfig : FeedConfig
{
    [Persistent]
    public bool CacheConstructedVirtualPackages { get; set; }
}
