/*
 * Fetches package and container usage from an Otter server's usage API and turns the JSON reply
 * into usage records for the scanner framework. ScanAsync checks both settings, DownloadUsageAsync
 * sends the API key and loads the reply as a JObject, and ParseUsageData walks each server entry,
 * mapping its "packages-" arrays and "containers" array to records. The sequences are built lazily
 * with Concat and Select, so records are only created when the results are enumerated. Each record
 * keeps its JSON object and reads most fields on access. A WebException is logged and gives a null
 * result instead of propagating.
 */
using System.ComponentModel;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility.PackageContainerScanners;
using Privobex.AlreFen.Feeds;
using Privobex.Serialization;
using Privobex.UPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.Extensions.PackageContainerScanners;

[DisplayName("Otter")]
[Description("Connects to an instance of Otter to discover packages and containers used by your infrastructure.")]
public sealed class OtterScanner : PackageContainerScanner
{
    [Persistent]
    [Required]
    [DisplayName("Otter base URL")]
    [PlaceholderText("ex: https://my.otter.server")]
    public string? OtterBaseUrl { get; set; }

    /// <summary>
    /// Stored encrypted and turned back into plain text only when the request header is added.
    /// </summary>
    [Persistent(Encrypted = true)]
    [DisplayName("Otter API key")]
    [Required]
    [Description("This API key must be configured in Otter to allow access to the Package/Container Usage API.")]
    public SecureString? ApiKey { get; set; }

    public override async Task<ScannerResults?> ScanAsync(CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(this.OtterBaseUrl))
        {
            throw new InvalidOperationException("Otter base URL has not been configured.");
        }

        if (this.ApiKey is null || this.ApiKey.Length == 0)
        {
            throw new InvalidOperationException("Otter API key has not been configured.");
        }

        // A null download has already been logged, so the scan just reports no results.
        if (await this.DownloadUsageAsync(cancellationToken) is not JObject rootData)
        {
            return null;
        }

        return this.ParseUsageData(rootData);
    }
    public override RichDescription GetDescription() => new("Otter at ", new Hilite(this.OtterBaseUrl));

    private ScannerResults ParseUsageData(JObject rootData)
    {
        // Start empty so servers with no usable arrays still produce an empty ScannerResults
        // rather than null.
        var packageData = Enumerable.Empty<PackageUsageData>();
        var containerData = Enumerable.Empty<ContainerUsageData>();
        foreach (var serverProperty in rootData.Properties())
        {
            var serverName = serverProperty.Name;
            // Each top-level property is one server keyed by its name; non-object values carry no
            // usage data and are skipped.
            if (serverProperty.Value is not JObject serverValue)
            {
                continue;
            }

            foreach (var prop in serverValue.Properties())
            {
                if (prop.Name.StartsWith("packages-"))
                {
                    // For example "packages-NuGet" yields "NuGet", which Enum.TryParse matches
                    // case-sensitively against FeedType.
                    var feedTypeName = prop.Name["packages-".Length..];

                    if (!Enum.TryParse(feedTypeName, out FeedType fp))
                    {
                        // Names FeedType doesn't hold fall back to two aliases compared ignoring
                        // case: "UPack" maps to Universal and "DSC Module" to PowerShell; any
                        // other type drops the whole property.
                        if (string.Equals(feedTypeName, "UPack", StringComparison.OrdinalIgnoreCase))
                        {
                            fp = FeedType.Universal;
                        }
                        else if (string.Equals(feedTypeName, "DSC Module", StringComparison.OrdinalIgnoreCase))
                        {
                            fp = FeedType.PowerShell;
                        }
                        else
                        {
                            continue;
                        }
                    }

                    if (prop.Value is JArray packagesArray)
                    {
                        packageData = packageData.Concat(this.ReadPackages(serverName, fp, packagesArray));
                    }
                }
                else if (prop.Name == "containers" && prop.Value is JArray containersArray)
                {
                    containerData = containerData.Concat(this.ReadContainers(serverName, containersArray));
                }
            }
        }

        return new ScannerResults(packageData, containerData);
    }

    private async Task<JObject?> DownloadUsageAsync(CancellationToken cancellationToken)
    {
        // All trailing slashes are trimmed so the API path is joined with exactly one slash,
        // whether or not the base URL ends in "/".
        var url = this.OtterBaseUrl!.TrimEnd('/') + "/api/package-container-usage";
        this.LogDebug($"Connecting to Otter Package/Container Usage API at {url}...");

        try
        {
            var webRequest = WebRequest.CreateHttp(url);
            webRequest.UserAgent = $"AlreFen/{SDK.ProductVersion}";
            webRequest.Headers.Add("X-ApiKey", AH.Unprotect(this.ApiKey));

            using var response = await webRequest.GetResponseAsync(cancellationToken);

            using var reader = new JsonTextReader(new StreamReader(response.GetResponseStream(), PrivobexLib.UTF8Encoding));

            this.LogDebug("Package/container data received from Otter.");

            return await JObject.LoadAsync(reader, cancellationToken);
        }
        catch (WebException ex)
        {
            // No response object means no HTTP reply was received, so only the exception message
            // can be logged.
            if (ex.Response is not HttpWebResponse errorResponse)
            {
                this.LogError($"Could not connect to Otter: {ex.Message}");
                return null;
            }

            // Plain-text error bodies are added to the log, capped at 1000 characters;
            // ReadBlockAsync returns the count actually read, so a shorter body is logged exactly.
            if (errorResponse.ContentType == "text/plain")
            {
                using var reader = new StreamReader(errorResponse.GetResponseStream(), PrivobexLib.UTF8Encoding);

                var block = new char[1000];

                var len = await reader.ReadBlockAsync(block, 0, block.Length);

                this.LogError($"Otter replied with {(int)errorResponse.StatusCode} {errorResponse.StatusDescription}: {new string(block, 0, len)}");
            }
            else
            {
                this.LogError($"Otter replied with {(int)errorResponse.StatusCode} {errorResponse.StatusDescription}");
            }

            return null;
        }
    }

    /// <summary>
    /// OfType drops array entries that are not JSON objects; the projection is deferred until
    /// enumeration.
    /// </summary>
    private IEnumerable<PackageUsageData> ReadPackages(string serverName, FeedType type, JArray packagesArray)
        => packagesArray.OfType<JObject>().Select(p => new OtterPackageData(serverName, type, p));

    private IEnumerable<ContainerUsageData> ReadContainers(string serverName, JArray containersArray) 
        => containersArray.OfType<JObject>().Select(c => new OtterContainerData(serverName, c));

    private sealed class OtterPackageData : PackageUsageData
    {
        private readonly JObject obj;

        public OtterPackageData(string server, FeedType type, JObject obj)
        {
            this.Server = server;
            this.Type = type;
            this.obj = obj;

            // The "name" value is parsed as a universal package id and split into Name and GroupId
            // here, so this runs as each record is created.
            var upackId = UniversalPackageId.Parse((string)this.obj.Property("name")!);
            this.Name = upackId.Name;
            this.GroupId = upackId.Group;
        }

        public override string Server { get; }
        public override string Name { get; }
        public override string? GroupId { get; }
        /// <summary>
        /// Read from the JSON object on each access, not cached.
        /// </summary>
        public override string Version => (string)this.obj.Property("version")!;
        public override FeedType Type { get; }
        /// <summary>
        /// The usage data carries no install time, so this is null.
        /// </summary>
        public override DateTimeOffset? Installed => null;
    }

    private sealed class OtterContainerData : ContainerUsageData
    {
        private readonly JObject obj;

        public OtterContainerData(string server, JObject obj)
        {
            this.Server = server;
            this.obj = obj;
        }

        public override string Server { get; }
        public override string Name => (string)this.obj.Property("name")!;
        public override string? ImageId => (string)this.obj.Property("imageId")!;
        /// <summary>
        /// State is parsed ignoring case; a value that isn't a ContainerState name gives null.
        /// </summary>
        public override ContainerState? State => Enum.TryParse<ContainerState>((string)this.obj.Property("state")!, true, out var state) ? state : null;
        /// <summary>
        /// Newtonsoft's nullable conversion gives null when the "created" property is missing.
        /// </summary>
        public override DateTimeOffset? Created => (DateTimeOffset?)this.obj.Property("created");
    }
}
