/*
 * Recognises an HTTP protocol error whose response body is an OData error with the code
 * "NuGet.V2.Deprecated". It turns that error into this exception, carrying the server's message
 * and the request URL. In every other case ThrowIfApplicable returns normally, including when the
 * body is unreadable, is not XML, or has a blank message.
 */
#nullable enable
using System.Diagnostics;
using System.Net;
using System.Xml.Linq;

namespace Privobex.AlreFen.Feeds.NuGet.V2;

public sealed class NuGetV2ConnectorApiDeprecatedException : Exception
{
    private const string DataServicesMetadata = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";

    private NuGetV2ConnectorApiDeprecatedException(string url, string message, WebException innerException) : base(message, innerException)
    {
        this.RequestUrl = url;
    }

    public string RequestUrl { get; }

    [StackTraceHidden]
    public static void ThrowIfApplicable(string url, WebException innerException)
    {
        // Only protocol errors carry a server response whose body can be inspected.
        if (innerException.Status == WebExceptionStatus.ProtocolError)
        {
            try
            {
                var doc = XDocument.Load(innerException.Response!.GetResponseStream());
                if (IsNuGetDeprecation(doc))
                {
                    var message = doc.Root!.Element(XName.Get("message", DataServicesMetadata))?.Value?.Trim();
                    if (!string.IsNullOrWhiteSpace(message))
                        throw new NuGetV2ConnectorApiDeprecatedException(url, message, innerException);
                }
            }
            catch (Exception ex) when (ex is not NuGetV2ConnectorApiDeprecatedException) { }
        }
    }

    private static bool IsNuGetDeprecation(XDocument? responseBody)
    {
        try
        {
            // A document without a root, or without a code element, is treated as not deprecated
            // instead of throwing.
            if (responseBody != null
                && responseBody.Root!.Element(XName.Get("code", DataServicesMetadata))?.Value?.Trim().Equals("NuGet.V2.Deprecated", StringComparison.OrdinalIgnoreCase) == true
            )
            {
                return true;
            }
        }
        catch
        {
        }

        return false;
    }
}
#nullable disable
