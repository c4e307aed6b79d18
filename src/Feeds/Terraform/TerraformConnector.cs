/*
 * Connects a Terraform module registry as a remote package source and turns each module version
 * into a universal package. Module names take the form "module.provider" under a namespace group,
 * and every registry path is resolved through ResolveModuleUrlAsync, which finds the modules API
 * base through service discovery and caches it per connector URL. Lookups and listings read JSON
 * from the registry and wrap it in RegistryModule. Downloads follow the X-Terraform-Get header to
 * a zip archive, which is repacked into a universal package with registry metadata. Paged listings
 * follow meta.next_url through EnumerateResults.
 */
using System.IO.Compression;
using System.Runtime.Caching;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Privobex.IO;
using static Privobex.AlreFen.Data.Tables;
using Privobex.Serialization;
using Privobex.UPack;
using Privobex.UPack.Packaging;

#nullable enable

namespace Privobex.AlreFen.Feeds.Terraform;

/// <summary>
/// Builds on the canonical connector with SemanticVersion2 versions and exposes its registry
/// operations only through explicit IStandardConnector implementations, which all send their paths
/// through ResolveModuleUrlAsync.
/// </summary>
public sealed class TerraformConnector : StandardCanonicalConnector<SemanticVersion2>, IStandardConnector<ITerraformModule, TerraformConnector>
{
    public TerraformConnector(Connectors data) : base(data) { }

    public const string HashiCorpRegistryUrl = "https://registry.terraform.io/";

    public TerraformConnector(string url) : base(url, FeedType.Terraform) { }

    public override bool IsPublicRepository => this.ConnectorUrl.AsSpan().StartsWith(HashiCorpRegistryUrl.AsSpan().TrimEnd('/'), StringComparison.OrdinalIgnoreCase);

    static TerraformConnector IStandardConnector<ITerraformModule, TerraformConnector>.Create(string url, FeedType feedType)
    {
        return new TerraformConnector(url);
    }

    static TerraformConnector IStandardConnector<ITerraformModule, TerraformConnector>.Create(Connectors data)
    {
        return new TerraformConnector(data);
    }

    /// <summary>
    /// Absolute http or https URLs are returned as given, so next_url values from EnumerateResults
    /// skip the base prefix; any other input is a path appended to the discovered base.
    /// </summary>
    private async ValueTask<string> ResolveModuleUrlAsync(string url, CancellationToken cancellationToken)
    {
        if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            return url;

        var baseUrl = await GetBaseUrlAsync().ConfigureAwait(false);
        return $"{baseUrl.TrimEnd('/')}{url}";

        async ValueTask<string> GetBaseUrlAsync()
        {
            // The discovery cache is static, so every connector with the same URL shares one
            // result until it goes unused for five minutes.
            var cached = cachedDiscovery.Get(this.ConnectorUrl);
            if (cached is not null)
                return cached.ToString()!;

            // Discovery runs only when the connector URL is a bare host with path "/"; a URL with
            // a longer path is used directly as the module API base.
            if (!Uri.TryCreate(this.ConnectorUrl, UriKind.RelativeOrAbsolute, out var connectorUri) || connectorUri.AbsolutePath != "/")
                return this.ConnectorUrl;

            // Reads the service discovery document; without a "modules.v1" entry the connector URL
            // itself becomes the base, and that fallback is not cached.
            var response = await this.GetDirectResponseAsync(new Uri(connectorUri, "/.well-known/terraform.json").ToString(), cancellationToken).ConfigureAwait(false);
            var doc = await JsonDocument.ParseAsync(response.GetContentStream(), cancellationToken: cancellationToken).ConfigureAwait(false);
            if (doc is null || !doc.RootElement.TryGetProperty("modules.v1", out var modulesPathEl))
                return this.ConnectorUrl;

            // A relative "modules.v1" value such as "/v1/modules/" is resolved against the
            // connector host, while an absolute value replaces it.
            var moduleRegistryUrl = new Uri(connectorUri, modulesPathEl.ToString()).ToString();
            cachedDiscovery.Add(this.ConnectorUrl, moduleRegistryUrl, new CacheItemPolicy { SlidingExpiration = TimeSpan.FromMinutes(5) });
            return moduleRegistryUrl;
        }
    }

    private async Task<ITerraformModule?> GetModuleAsync(PackageVersionId purl, CancellationToken cancellationToken)
    {
        // A name such as "vpc.aws" splits into module "vpc" and provider "aws"; a name with no dot
        // or more than one dot gives null rather than a request.
        var n = purl.Name.Name.Split('.');
        if (n.Length != 2)
            return null;

        var url = await this.ResolveModuleUrlAsync($"/{purl.Name.Group}/{n[0]}/{n[1]}/{purl.Version}", cancellationToken).ConfigureAwait(false);
        using var contentStream = (await this.GetCachedResponseAsync(this.ResolveUrl(url), cancellationToken).ConfigureAwait(false)).GetContentStream();
        // The constructor that reads JSON throws InvalidPackageException when name, provider,
        // namespace or version is missing from the response.
        return new RegistryModule(this, JsonDocument.Parse(contentStream).RootElement);
    }

    /// <summary>
    /// Returns null when the registry gives no usable download location; otherwise returns a
    /// rewound temporary stream holding the built universal package.
    /// </summary>
    async Task<Stream?> IStandardConnector<ITerraformModule, TerraformConnector>.DownloadPackageAsync(ITerraformModule packageMetadata, CancellationToken cancellationToken)
    {
        using var contentStream = new TemporaryStream();
        if (!await DownloadContentAsync().ConfigureAwait(false))
            return null;

        // The archive was just written into contentStream, so it must be rewound before ZipArchive
        // can read it.
        contentStream.Position = 0;

        var packageStream = new TemporaryStream();
        await CreateUPackAsync().ConfigureAwait(false);

        packageStream.Position = 0;
        return packageStream;

        async Task<bool> DownloadContentAsync()
        {
            var url = await this.ResolveModuleUrlAsync($"/{packageMetadata.Namespace}/{packageMetadata.ModuleName}/{packageMetadata.Provider}/{packageMetadata.Version}/download", cancellationToken).ConfigureAwait(false);
            var response = await this.GetDirectResponseAsync(url, cancellationToken).ConfigureAwait(false);
            // The registry's download endpoint answers with the real source location in this
            // header and not in the body.
            var xGet = response.HttpResponse.Headers["X-Terraform-Get"];
            if (string.IsNullOrEmpty(xGet))
                return false;

            string? downloadUrl = null;
            if (xGet.StartsWith("git::https://github.com/"))
            {
                downloadUrl = xGet.Substring("git::".Length)
                                    .Replace("?ref=", "/archive/") + ".zip";
            }
            else if (xGet.StartsWith("http://") || xGet.StartsWith("https://"))
            {
                downloadUrl = xGet;
            }

            // Any other source form, such as a non-GitHub git URL, is not supported, so the
            // package is reported as unavailable.
            if (downloadUrl is null)
                return false;

            response.Dispose();
            response = await this.GetDirectResponseAsync(downloadUrl, cancellationToken).ConfigureAwait(false);

            using var responseStream = response.GetContentStream();
            await responseStream.CopyToAsync(contentStream, cancellationToken).ConfigureAwait(false);

            return true;
        }
        async Task CreateUPackAsync()
        {
            using var packageBuilder = new UniversalPackageBuilder(packageStream, GetPackageMetadata(), leaveOpen: true);
            using var zip = new ZipArchive(contentStream, ZipArchiveMode.Read);

            // The first loop finds a single top-level folder wrapping every entry so it can be
            // stripped; the folder name is set from the first entry and cleared as soon as a
            // root-level file or a different top folder appears.
            var filelessRoot = (string?)null;

            foreach (var entry in zip.Entries)
            {
                var dir = entry.FullName.IndexOfAny(['/', '\\']);
                if (dir == -1)
                {
                    // there are files at the root of the zip archive
                    filelessRoot = null;
                    break;
                }

                if (filelessRoot is null)
                {
                    filelessRoot = entry.FullName[..dir];
                }
                else if (!entry.FullName.StartsWith(filelessRoot, StringComparison.OrdinalIgnoreCase))
                {
                    // archive has multiple root folders
                    filelessRoot = null;
                    break;
                }
            }


            foreach (var entry in zip.Entries)
            {
                // Example: with root "repo-1.2.0", entry "repo-1.2.0/main.tf" is stored as
                // "main.tf", and the folder entry "repo-1.2.0/" becomes empty and is skipped
                // below.
                var path = (filelessRoot is not null)
                    ? entry.FullName[(filelessRoot.Length + 1)..]
                    : entry.FullName;

                if (!string.IsNullOrEmpty(path))
                {
                    if (entry.IsDirectory())
                    {
                        packageBuilder.AddEmptyDirectory(path);
                    }
                    else
                    {
                        using var entryStream = entry.Open();
                        await packageBuilder.AddFileAsync(entryStream, path, entry.LastWriteTime, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
        }

        UniversalPackageMetadata GetPackageMetadata()
        {
            // Version is parsed from the original string, so a value UniversalPackageVersion
            // rejects makes the download fail here.
            var metadata = new UniversalPackageMetadata
            {
                Group = packageMetadata.Namespace,
                Name = packageMetadata.ModuleName + "." + packageMetadata.Provider,
                Version = UniversalPackageVersion.Parse(packageMetadata.Version.OriginalString)
            };

            var modulePackaging = new JsonObject
            {
                ["packagedDate"] = DateTime.UtcNow,
                ["using"] = $"AlreFen/{SDK.ProductVersion:3}"
            };

            // The registry source is recorded only when the module has a connector, and the raw
            // registry JSON only exists for modules built from a JSON element.
            if (packageMetadata.Connector is not null)
                modulePackaging["registry"] = this.ConnectorUrl;

            if (packageMetadata.ConnectorRegistryInfo is not null)
                modulePackaging["registryMetadata"] = JsonObject.Create(packageMetadata.ConnectorRegistryInfo.Value);

            metadata["modulePackaging"] = modulePackaging;
            return metadata;
        }
    }

    Task<ITerraformModule?> IStandardConnector<ITerraformModule, TerraformConnector>.GetPackageAsync(PackageVersionId purl, CancellationToken cancellationToken)
    {
        return this.GetModuleAsync(purl, cancellationToken);
    }

    async IAsyncEnumerable<ITerraformModule> IStandardConnector<ITerraformModule, TerraformConnector>.GetPackagesAsync(PackageNameId name, string? version, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Rejects names without exactly one dot before any request, the same rule GetModuleAsync
        // applies.
        var n = name.Name.Split('.');
        if (n.Length != 2)
            yield break;

        // With a version given, one direct lookup replaces enumerating the whole version list.
        if (version is not null)
        {
            var module = await this.GetModuleAsync(new PackageVersionId(name, version), cancellationToken).ConfigureAwait(false);
            if (module is not null)
                yield return module;

            yield break;
        }

        await foreach (var registryModule in this.EnumerateResults($"/{name.Group}/{n[0]}/{n[1]}/versions", cancellationToken))
        {
            // The versions endpoint lists versions under modules[0].versions; pages without that
            // shape are skipped instead of ending the listing.
            if (!registryModule.TryGetProperty("modules", out var modulesEl) || modulesEl.ValueKind != JsonValueKind.Array || modulesEl.GetArrayLength() == 0)
                continue;

            var moduleEl = modulesEl[0];
            if (!moduleEl.TryGetProperty("versions", out var versionsEl) || versionsEl.ValueKind != JsonValueKind.Array)
                continue;

            foreach (var versionObj in versionsEl.EnumerateArray())
            {
                if (!versionObj.TryGetProperty("version", out var versionEl) || versionEl.ValueKind != JsonValueKind.String)
                    continue;

                // Modules built here carry only identity and version, so summary, downloads,
                // publish date, readme and registry JSON stay null.
                yield return new RegistryModule(this, name.Group, n[0], n[1], versionEl.ToString());
            }
        }
    }

    IAsyncEnumerable<ITerraformModule> IStandardConnector<ITerraformModule, TerraformConnector>.SearchPackagesAsync(string? query, int? maxCount, int? skip, CancellationToken cancellationToken)
    {
        // "https://registry.terraform.io/v1/modules/search?q={query}"
        var url = string.IsNullOrEmpty(query) ? "?limit=100" : $"/search?q={Uri.EscapeDataString(query)}&limit=100";
        if (skip is not null)
            url += $"&offset={skip}";

        var enumerator = this.EnumerateModules(url, cancellationToken);
        // Take stops enumeration after maxCount modules, so later pages are not requested once the
        // count is reached.
        if (maxCount is not null)
            enumerator = enumerator.Take(maxCount.Value);

        return enumerator;
    }

    private static readonly MemoryCache cachedDiscovery = new("TerraformConnector_ServiceDiscovery");

    private async IAsyncEnumerable<ITerraformModule> EnumerateModules(string? url, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await foreach (var element in this.EnumerateResults(url, cancellationToken))
        {
            // A page without a "modules" array ends the whole enumeration, not just that page.
            if (!element.TryGetProperty("modules", out var m))
                yield break;

            foreach (var mi in m.EnumerateArray())
                yield return new RegistryModule(this, mi);
        }
    }
    private async IAsyncEnumerable<JsonElement> EnumerateResults(string? url, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Caps paging at 100 requests so a registry that keeps returning next_url values cannot
        // loop forever.
        const int maxIter = 100;
        for (int i = 0; i < maxIter; i++)
        {
            var resolvedUrl = await this.ResolveModuleUrlAsync(url!, cancellationToken).ConfigureAwait(false);

            using var response = await this.GetCachedResponseAsync(resolvedUrl, cancellationToken).ConfigureAwait(false);
            using var contentStream = response.GetContentStream();
            using var doc = await JsonDocument.ParseAsync(contentStream, cancellationToken: cancellationToken).ConfigureAwait(false);
            // The element is cloned because the document is disposed when the loop continues,
            // which would invalidate elements the caller still holds.
            var element = doc.RootElement.Clone();

            yield return element;

            if (!doc.RootElement.TryGetProperty("meta", out var metaEl)
                || !metaEl.TryGetProperty("next_url", out var nextUrlEl))
                break;

            var nextUrlStr = nextUrlEl.GetString();
            if (string.IsNullOrEmpty(nextUrlStr) || !Uri.TryCreate(new Uri(resolvedUrl), nextUrlStr, out var nextUri) || !nextUri.AbsoluteUri.StartsWith(this.ConnectorUrl))
                break;

            // Paging only follows next_url values under the connector URL; relative values are
            // resolved against the current page URL and passed on as absolute URLs.
            url = nextUri.AbsoluteUri;
        }
    }

    private sealed class RegistryModule : StandardRemotePackage, ITerraformModule
    {
        /// <summary>
        /// Used for version listings, where only the name parts and version string are known.
        /// </summary>
        public RegistryModule(Connector connector, string @namespace, string moduleName, string provider, string version) : base(connector)
        {
            this.ModuleName = moduleName;
            this.Provider = provider;
            this.PUrl = new PackageVersionId(new PackageNameId(FeedType.Terraform, moduleName + "." + provider, @namespace), version);
        }
        /// <summary>
        /// Used for full registry responses; the element is kept whole as ConnectorRegistryInfo and
        /// later written into the package metadata.
        /// </summary>
        public RegistryModule(Connector connector, JsonElement el) : base(connector)
        {
            string req(string name)
            {
                // A missing required property throws InvalidPackageException naming it, so a
                // malformed registry response fails the whole lookup.
                if (!el.TryGetProperty(name, out var val))
                    throw new InvalidPackageException($"Missing required \"{name}\" property");

                return AH.CoalesceString(val.GetString(), string.Empty) ?? throw new InvalidPackageException($"Property \"{name}\" is null or empty");
            }

            this.ConnectorRegistryInfo = el;
            this.ModuleName = req("name");
            this.Provider = req("provider");
            this.PUrl = new PackageVersionId(new PackageNameId(FeedType.Terraform, this.ModuleName + "." + this.Provider, req("namespace")), req("version"));

            // Optional fields are set only when present and parseable, so a bad date or download
            // count leaves that property null instead of failing.
            if (el.TryGetProperty("published_at", out var publishedProp) && DateTime.TryParse(publishedProp.ToString(), out var published))
                this.Published = published;
            if (el.TryGetProperty("description", out var summaryProp) && !string.IsNullOrEmpty(summaryProp.ToString()))
                this.Summary = summaryProp.ToString();
            if (el.TryGetProperty("downloads", out var downloadsProp) && long.TryParse(downloadsProp.ToString(), out var downloads))
                this.Downloads = downloads;
            // The readme is taken from the "root" object and treated as Markdown.
            if (el.TryGetProperty("root", out var rootProp) && rootProp.TryGetProperty("readme", out var readme) && readme.ToString() is not null)
                this.Readme = new FormattedText(readme.ToString(), TextFormat.Markdown);
        }

        public JsonElement? ConnectorRegistryInfo { get; }
        public FormattedText? Readme { get; }
        public override PackageVersionId PUrl { get; }
        public string Provider { get; }
        public string ModuleName { get; }
        public DateTime? Published { get; }
        public override long? Downloads { get; }
        public override string? Summary { get; }
    }
}
