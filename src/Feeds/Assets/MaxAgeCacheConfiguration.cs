/*
 * A cache policy that sends public caching headers with a max age given in seconds.
 */
using System.ComponentModel;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.AlreFen.Feeds.Assets;
public sealed class MaxAgeCacheConfiguration : CacheConfiguration
{
    [Persistent]
    [Description("Timeout to cache file.  Stored in seconds.")]
    public int MaxAge { get; set; }

    public override string GetDisplayString()
    {
        string display = "custom (" + this.MaxAge + " seconds)";
        // Named presets: 1800 seconds is short, 1209600 is medium and 31536000 (365 days) is
        // large, while any other value is shown with its count of seconds.
        if (this.MaxAge == 30 * 60)
            display = "short (30 minutes)";
        else if (this.MaxAge == 2 * 7 * 24 * 60 * 60)
            display = "medium (2 weeks)";
        else if (this.MaxAge == 31536000)
            display = "large (1 year)";

        return "Cached for a " + display + " period.";
    }
    public override void SetHeaders(AhHttpResponse response)
    {
        response.AddCacheResponseHeaders(HttpCacheability.Public, this.MaxAge);
    }
}
