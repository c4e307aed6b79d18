/*
 * Reads a Composer package registry over HTTP and exposes its packages through the connector
 * interfaces; the Packagist address is kept as a constant. Each operation first loads the
 * registry's packages.json to learn its metadata, list and search URL templates, then fetches and
 * parses JSON from the URL built from them. GetManifestsAsync rebuilds full version entries,
 * including the minified composer/2.0 form, and yields them filtered by version. The interface
 * members wrap those manifests, or search hits, in package objects. Downloading finds a manifest's
 * dist URL and returns a stream that carries its response along with it.
 */
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Privobex.Diagnostics;
using Privobex.AlreFen.Licenses;

#nullable enable

namespace Privobex.AlreFen.Feeds.Composer;

public sealed class ComposerConnector : StandardCanonicalConnector<ComposerVersion>, IStandardConnector<IComposerPackage, ComposerConnector>
{
    public const string PackagistUrl = "https://packagist.org";

    public ComposerConnector(Data.Tables.Connectors data) : base(data)
    {
    }

    public ComposerConnector(string url) : base(url, FeedType.Composer) { }

    public static ComposerConnector Create(string url, FeedType feedType) => new ComposerConnector(url);
    public static ComposerConnector Create(Data.Tables.Connectors data) => new ComposerConnector(data);

    public async IAsyncEnumerable<ComposerManifest> GetManifestsAsync(
        PackageNameId nameId,
        string? version,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Builds the "group/name" form, e.g. group "monolog" and name "monolog" give
        // "monolog/monolog". It fills the %package% placeholder in the metadata URL template and
        // is the key looked up under "packages".
        string packageName = nameId.Group + "/" + nameId.Name;

        var registry = await GetRegistryConfigAsync(cancellationToken).ConfigureAwait(false);
        var url = ResolveUrl(registry.MetadataUrl.Replace("%package%", packageName));

        Connector.Response? response = null;
        try
        {
            response = await GetCachedResponseAsync(url, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // A 404 means the package does not exist, so it is not logged; any other failure is
            // logged. In both cases the sequence ends empty rather than throwing to the caller.
            if (ex is not WebException { Response: HttpWebResponse { StatusCode: HttpStatusCode.NotFound } })
                this.LogError(ex.Message, ex);

            response?.Dispose();
            yield break;
        }

        // Disposes the response once enumeration finishes or the caller stops early, since the
        // JSON below is read from its stream.
        using var responseScope = response;

        using var packageData = await JsonDocument.ParseAsync(response.GetContentStream(), default, cancellationToken).ConfigureAwait(false);

        if (!packageData.RootElement.TryGetProperty("packages", out var packages) || packages.ValueKind != JsonValueKind.Object)
            throw new InvalidDataException($"Expected \"packages\" property on from {url}");

        if (!packages.TryGetProperty(packageName, out var specificPackages) || specificPackages.ValueKind != JsonValueKind.Array)
            throw new InvalidDataException($"Expected \"packages::{packageName}\" property on from {url}");


        // A null or blank version yields every version; otherwise only entries whose parsed
        // version equals this one are yielded.
        var parsedVersion = string.IsNullOrWhiteSpace(version) ? null : PackageVersion<ComposerVersion>.Parse(version, null);

        // In the minified composer/2.0 format, each array entry lists only what changed from the
        // entry before it. The dictionary therefore lives across loop iterations and accumulates
        // the current full set of fields. In the plain format it stays null and every entry is
        // copied as-is.
        var isMinified = packageData.RootElement.TryGetProperty("minified", out var mp) && mp.ValueEquals("composer/2.0");
        var properties = isMinified ? new Dictionary<string, JsonElement>() : null;
        foreach (var property in from p in specificPackages.EnumerateArray()
                                 where p.ValueKind == JsonValueKind.Object
                                 select p)
        {
            // Entries without a non-empty string version are skipped before merging, so in
            // minified mode they add nothing to the accumulated fields.
            if (!property.TryGetProperty("version", out var vp) || vp.ValueKind != JsonValueKind.String || string.IsNullOrEmpty(vp.GetString()))
                continue;

            JsonObject expanded;
            if (properties != null)
            {
                // Entries must be merged in array order. A field overwrites the inherited value,
                // and the string "__unset" drops it. Example: entry one has version "2.0.0" and
                // license ["MIT"], and entry two has only version "1.9.0", so entry two expands
                // with license ["MIT"]. Had entry two carried license "__unset", its expansion
                // would have no license.
                foreach (var p in property.EnumerateObject())
                {
                    if (p.Value.ValueKind == JsonValueKind.String && p.Value.ValueEquals("__unset"))
                        properties.Remove(p.Name);
                    else
                        properties[p.Name] = p.Value;
                }

                // Every accumulated value is reparsed from raw text into new nodes. This way each
                // expanded object owns its own nodes rather than sharing them with earlier
                // expansions.
                expanded = new JsonObject(properties.ToDictionary(k => k.Key, v => JsonNode.Parse(v.Value.GetRawText())));
            }
            else
            {
                expanded = (JsonObject)JsonNode.Parse(property.GetRawText())!;
            }

            // The version filter runs after merging so that skipped entries still feed later
            // expansions in minified mode. A leading 'v' is trimmed before parsing, so "v1.2.3"
            // matches a request for "1.2.3".
            if (parsedVersion != null && parsedVersion != PackageVersion<ComposerVersion>.Parse(vp.GetString()!.TrimStart('v'), null))
                continue;

            // Clone detaches the element from this document, which is disposed when the iteration
            // advances.
            using var doc = JsonDocument.Parse(expanded.ToJsonString());

            yield return new ComposerManifest(doc.RootElement.Clone(), vp.GetString()!);
        }
    }
    public async IAsyncEnumerable<string> GetPackageListAsync(string? filter, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var registry = await GetRegistryConfigAsync(cancellationToken).ConfigureAwait(false);
        // A registry without a "list" entry does not support listing, so the sequence is empty.
        if (registry.List == null)
            yield break; 

        var filterQuery = filter == null ? string.Empty : "?filter=" + filter;
        var url = ResolveUrl((registry.List ?? "list.json") + filterQuery);

        using var response = await GetCachedResponseAsync(url, cancellationToken).ConfigureAwait(false);

        using var responseData = await JsonDocument.ParseAsync(response.GetContentStream(), default, cancellationToken).ConfigureAwait(false);

        // Anything other than an object with a "packageNames" array is rejected. Non-string array
        // items are silently skipped.
        if (responseData.RootElement.ValueKind != JsonValueKind.Object
            || !responseData.RootElement.TryGetProperty("packageNames", out var prop)
            || prop.ValueKind != JsonValueKind.Array)
            throw new InvalidDataException("Expected root packageNames array");

        foreach (var v in from v in prop.EnumerateArray()
                          where v.ValueKind == JsonValueKind.String
                          select v)
        {
            yield return v.GetString()!;
        }
    }

    /// <summary>
    /// Every public operation calls this first, so each one issues a request for /packages.json
    /// through the cached-response path.
    /// </summary>
    private async Task<ComposerRegistryConfig> GetRegistryConfigAsync(CancellationToken cancellationToken)
    {
        var url = this.ResolveUrl("/packages.json");

        using var response = await this.GetCachedResponseAsync(url, cancellationToken).ConfigureAwait(false);
        // A null deserialization result throws here. A missing "metadata-url" fails inside the
        // serializer because the property is marked required.
        return await JsonSerializer.DeserializeAsync<ComposerRegistryConfig>(response.GetContentStream(), cancellationToken: cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidOperationException("Unable to parse registry configuration at " + url);
    }

    async Task<Stream?> IStandardConnector<IComposerPackage, ComposerConnector>.DownloadPackageAsync(IComposerPackage package, CancellationToken cancellationToken)
    {
        // Search results carry no manifest, so the manifest is looked up by name and version, and
        // only the first match is used.
        var manifest = package.Manifest
            ?? await this.GetManifestsAsync(package.PUrl.Name, package.PUrl.Version, cancellationToken).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

        // With no manifest or no dist URL there is nothing to download, so null is returned.
        if (manifest is not { DistUrl: not null })
            return null;

        var url = this.ResolveUrl(manifest.DistUrl);
        // Uses a direct rather than cached response because the archive is streamed back to the
        // caller. The wrapper receives the response so it can be disposed along with the stream.
        var response = await this.GetDirectResponseAsync(url, cancellationToken).ConfigureAwait(false);
        
        return new Privobex.IO.DisposingStream(response.GetContentStream(), response);
    }

    async Task<IComposerPackage?> IStandardConnector<IComposerPackage, ComposerConnector>.GetPackageAsync(PackageVersionId purl, CancellationToken cancellationToken)
    {
        // Takes the first manifest matching the name and version, or returns null when none
        // matches.
        return await this.GetManifestsAsync(purl.Name, purl.Version, cancellationToken).Select(p => new RemotePackage(this, p)).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
    }
    IAsyncEnumerable<IComposerPackage> IStandardConnector<IComposerPackage, ComposerConnector>.GetPackagesAsync(PackageNameId name, string? version, CancellationToken cancellationToken)
    {
        return this.GetManifestsAsync(name, version, cancellationToken).Select(p => new RemotePackage(this, p));
    }
    async IAsyncEnumerable<IComposerPackage> IStandardConnector<IComposerPackage, ComposerConnector>.SearchPackagesAsync(
        string? query,
        int? maxCount,
        int? skip,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var registry = await this.GetRegistryConfigAsync(cancellationToken).ConfigureAwait(false);
        if (registry.Search == null)
            yield break; // not supported

        // A null query becomes "*", so the search endpoint is still called.
        query ??= "*";

        // If the template has %query%, the escaped query is substituted there. Otherwise it is
        // appended as a q parameter, joined with '&' when the URL already has a query string.
        // Example: "search.json" with "foo bar" becomes "search.json?q=foo%20bar", and
        // "search.json?type=x" becomes "search.json?type=x&q=foo%20bar".
        var url = this.ResolveUrl(registry.Search.Contains("%query%")
            ? registry.Search.Replace("%query%", Uri.EscapeDataString(query))
            : registry.Search + (registry.Search.Contains('?') ? '&' : '?') + "q=" + Uri.EscapeDataString(query));

        using var response = await this.GetCachedResponseAsync(url.ToString(), cancellationToken).ConfigureAwait(false);
        using var responseData = await JsonDocument.ParseAsync(response.GetContentStream(), default, cancellationToken).ConfigureAwait(false);

        if (responseData.RootElement.ValueKind != JsonValueKind.Object
            || !responseData.RootElement.TryGetProperty("results", out var results) || results.ValueKind != JsonValueKind.Array)
            throw new InvalidDataException("Expected \"results\" array property on " + url + ".");

        foreach (var r in results.EnumerateArray())
        {
            // Each result must have name, description and downloads, or GetProperty throws. The
            // name is split at its first slash, so "vendor/pkg" gives group "vendor" and name
            // "pkg".
            var name = r.GetProperty("name").GetString()!;
            var description = r.GetProperty("description").GetString()!;
            var downloads = r.GetProperty("downloads").GetInt64();
            var slash = name.IndexOf('/');

            yield return new RemoteSearchPackage(this, name[..slash], name[(slash + 1)..], description, downloads);
        }
    }

    /// <summary>
    /// Maps the fields of packages.json that this connector reads. Search and List are optional,
    /// and each feature is unavailable when its field is null.
    /// </summary>
    private sealed class ComposerRegistryConfig
    {
        [JsonPropertyName("metadata-url")]
        public required string MetadataUrl { get; init; }

        [JsonPropertyName("search")]
        public string? Search { get; init; }

        [JsonPropertyName("list")]
        public string? List { get; init; }
    }

    /// <summary>
    /// A package built from a search hit. It has only name, group, description and download count,
    /// so its version is "unspecified" and it declares no license.
    /// </summary>
    private class RemoteSearchPackage : StandardRemotePackage, IComposerPackage
    {
        private readonly string group;
        private readonly string name;
        private readonly string description;
        private readonly long downloads;

        public RemoteSearchPackage(ComposerConnector connector, string group, string name, string description, long downloads)
            : base(connector)
        {
            this.group = group;
            this.name = name;
            this.description = description;
            this.downloads = downloads;
        }

        public ComposerManifest? Manifest => null; // not fetched from search API
        public override string Summary => this.description;
        public override FormattedText? Description => new FormattedText(this.description); 

        /// <summary>
        /// PackageNameId takes the name before the group, matching the split done in the search
        /// loop.
        /// </summary>
        public override PackageVersionId PUrl => new PackageVersionId(new PackageNameId(FeedType.Composer, this.name, this.group), "unspecified");

        public long? Size => null;
        public PackageLicenseDeclaration LicenseDeclaration => new PackageLicenseDeclaration.None();
        public DateTime? Published => null;

        public override long? Downloads => this.downloads;

        /// <summary>
        /// No extra metadata properties are exposed; every lookup reports not found.
        /// </summary>
        bool IStandardCanonicalPackageMetadata.TryGetProperty(string name, out object? value)
        {
            value = null;
            return false;
        }
    }

    /// <summary>
    /// A package backed by a full manifest from GetManifestsAsync. Its identity, version, license
    /// and publish date all come from that manifest.
    /// </summary>
    private class RemotePackage : StandardRemotePackage, IComposerPackage
    {
        public RemotePackage(ComposerConnector connector, ComposerManifest manifest) : base(connector)
        {
            this.Manifest = manifest;
        }

        public ComposerManifest Manifest { get; }
        public override string Summary => this.Manifest.Description;
        public override FormattedText? Description => new FormattedText(this.Manifest.Description);

        public override PackageVersionId PUrl => new PackageVersionId(new PackageNameId(FeedType.Composer, this.Manifest.Name, this.Manifest.Group), this.Manifest.Version.ToString());

        public long? Size => null; // not available from the API
        public PackageLicenseDeclaration LicenseDeclaration => this.Manifest.LicenseDeclaration;
        public DateTime? Published => this.Manifest.Published;

        bool IStandardCanonicalPackageMetadata.TryGetProperty(string name, out object? value)
        {
            value = null;
            return false;
        }
    }
}
