/*
 * Cache policies for served assets: each policy gives a display string and sets the caching
 * headers on a response. The custom policy turns a raw Cache-Control string into a cacheability
 * setting, extra directives and an expiry.
 */
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.AlreFen.Feeds.Assets;
public abstract class CacheConfiguration
{
    public abstract string GetDisplayString();
    public abstract void SetHeaders(AhHttpResponse response);
}

public sealed class CustomCacheConfiguration : CacheConfiguration
{
    [Persistent]
    public string CacheControl { get; set; }

    public override string GetDisplayString()
    {
        return "Use Custom Caching: \"Cache-Control: " + this.CacheControl + "\"";
    }
    public override void SetHeaders(AhHttpResponse response)
    {
        string? cacheExtensions = string.Empty;

        // The leading directive picks the cacheability by a case-insensitive prefix match. The
        // matched keyword is cut off and leading commas are dropped, so "public, max-age=3600"
        // gives Public and, after trimming, the extension max-age=3600.
        if (this.CacheControl.StartsWith("public", StringComparison.CurrentCultureIgnoreCase))
        {
            response.Cache.SetCacheability(HttpCacheability.Public);
            cacheExtensions = this.CacheControl?.Substring(6)?.TrimStart(',') ?? string.Empty;
        }
        else if (this.CacheControl.StartsWith("private", StringComparison.CurrentCultureIgnoreCase))
        {
            response.Cache.SetCacheability(HttpCacheability.Private);
            cacheExtensions = this.CacheControl?.Substring(7)?.TrimStart(',') ?? string.Empty;
        }
        else if (this.CacheControl.StartsWith("no-cache", StringComparison.CurrentCultureIgnoreCase))
        {
            response.Cache.SetCacheability(HttpCacheability.NoCache);
            cacheExtensions = this.CacheControl?.Substring(8)?.TrimStart(',') ?? string.Empty;
        }
        else if (this.CacheControl.StartsWith("no-store", StringComparison.CurrentCultureIgnoreCase))
        {
            // no-store is sent with NoCache cacheability, the same as no-cache.
            response.Cache.SetCacheability(HttpCacheability.NoCache);
            cacheExtensions = this.CacheControl?.Substring(8)?.TrimStart(',') ?? string.Empty;
        }
        else
        {
            response.Cache.SetCacheability(HttpCacheability.Private);
            // Any other string keeps Private cacheability and passes the whole value through as
            // extensions.
            cacheExtensions = this.CacheControl;
        }

        if (!string.IsNullOrWhiteSpace(cacheExtensions))
        {
            response.Cache.AppendCacheExtension(cacheExtensions.Trim());
        }

        // In the same example, the max-age entry parses to 3600 and Expires gets 3600 / 60 = 60.
        // Integer division means any max-age under 60 gives 0.
        if (this.CacheControl?.ToLower().IndexOf("max-age=") > -1)
        {
            var maxAge = this.CacheControl.ToLower().Split(',')
             .Where(s => s.Contains("max-age="))
             .Select(s => s.Trim())
             .FirstOrDefault();

            if (maxAge != null)
            {
                var maxAgeSplit = maxAge.Split('=');

                if (maxAgeSplit.Length == 2 && int.TryParse(maxAgeSplit[1], out int maxAgeMinSeconds))
                {
                    response.Expires = maxAgeMinSeconds / 60;
                }
            }
        }
    }
}
