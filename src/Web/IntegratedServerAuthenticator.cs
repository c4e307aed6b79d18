/*
 * Picks the HttpListener authentication scheme for each request. Paths under listed prefixes are
 * always anonymous, and other paths use integrated Windows authentication only when the
 * configuration enables it.
 */
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using Privobex.IO;
using Privobex.AlreFen.Web.Security;

namespace Privobex.AlreFen.Web;

/// <summary>
/// Selects the authentication scheme for a given IntegratedServer HTTP request.
/// </summary>
public static class IntegratedServerAuthenticator
{
    private static readonly string[] SkipUrls = ["/resources/", "/log-in", "/pages/", "/controls/", "/npm/"];

    public static AuthenticationSchemes AlreFenAuthenticationSchemeSelector(HttpListenerRequest httpRequest)
    {
        // these URLs need to be available with no auth
        foreach (var flag in SkipUrls)
        {
            // The match is a case-insensitive prefix test on the raw URL, so "/Resources/site.css"
            // is anonymous; "/log-in" has no trailing slash, so any path starting with it also
            // matches.
            if (httpRequest.RawUrl.StartsWith(flag, StringComparison.OrdinalIgnoreCase))
            {
                return AuthenticationSchemes.Anonymous;
            }
        }

        try
        {
            var isWindowsAuthEnabled = AlreFenConfig.Web.IntegratedAuthenticationEnabled;

            return isWindowsAuthEnabled ? AuthenticationSchemes.IntegratedWindowsAuthentication : AuthenticationSchemes.Anonymous;
        }
        catch
        {
            // Any failure reading the configuration results in anonymous access.
            return AuthenticationSchemes.Anonymous;
        }
    }
}
