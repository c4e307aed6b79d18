/*
 * A cache policy that marks responses as not cacheable and shows as "Do Not Cache".
 */
using Privobex.Web;

namespace Privobex.AlreFen.Feeds.Assets;
public sealed class DoNotCacheCacheConfiguration : CacheConfiguration
{
    public override string GetDisplayString()
    {
        return "Do Not Cache";
    }
    public override void SetHeaders(AhHttpResponse response)
    {
        response.AddCacheResponseHeaders(HttpCacheability.NoCache);
    }
}
