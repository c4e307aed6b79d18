// Stand-in for the maker's SDK: Privobex.SDK, the static class (written from its callers in src/: Licensing/*, Licenses/LicenseImporter.cs,
// Den/*, FeedImporters/*, Vulnerabilities/OsvDownloader.cs, Feeds/RepackMan.cs, Feeds/Universal/*). Callers use it as a type
// (Privobex.SDK.CreateHttpClient(), typeof(Privobex.SDK)), so there is no namespace Privobex.SDK; its answers come from the
// product's PrivobexSdkConfig (Root/PrivobexSdkConfig.cs).
namespace Privobex;

public static class SDK
{
    public static string ProductName => Config?.ProductName ?? PrivobexLib.ApplicationName;

    public static Version ProductVersion => Config?.ProductVersion ?? typeof(SDK).Assembly.GetName().Version ?? new Version(0, 0, 0);

    /// <summary>An HTTP client made by the product's factory (with its User-Agent), or a plain one before the SDK is configured.</summary>
    public static HttpClient CreateHttpClient() => Config?.CreateHttpClient() ?? new HttpClient();

    /// <summary>The product's configuration, or null before PrivobexSdkConfig.Initialize.</summary>
    private static PrivobexSdkConfig? Config
    {
        get
        {
            try
            {
                return PrivobexSdkConfig.Current;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}
