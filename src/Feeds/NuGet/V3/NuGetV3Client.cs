using System.Net;
using System.Runtime.Caching;
using System.Text.Json;
using Privobex.Diagnostics;
using Privobex.IO;
using Privobex.Web;

namespace Privobex.AlreFen.Feeds.NuGet.V3;

internal sealed class NuGetV3Client
{
    private readonly NuGetConnector connector;
    private readonly string indexUrl;
    private ServiceUrls? urls;
    private bool connected;

    public NuGetV3Client(string indexUrl, NuGetConnector connector)
    {
        this.connector = connector;
        this.indexUrl = indexUrl;
    }

    public string? V2ApiUrl => this.urls?.V2ApiUrl;

    /// <summary>
    /// Attempts to connect to the NuGet feed by reading the service index.
    /// </summary>
    public async ValueTask ConnectAsync()
    {
        if (this.connected)
            return;

        // fast path; don't download service index if we know the services URLs
        if (TryGetServicesFromCache(this.indexUrl, out var services))
        {
            this.urls = services;
            return;
        }

        using var serviceIndex = await this.GetJsonDocumentResponseAsync(this.indexUrl).ConfigureAwait(false);

        // The service index must declare a version with major 3. Anything else is rejected before
        // any resource lookup.
        if (!serviceIndex!.RootElement.TryGetProperty("version", out var versionProp))
            throw new InvalidDataException("Unsupported API: missing \"version\" property in service index.");

        var v = SemanticVersion2.Parse(versionProp.ToString());
        if (v.Major != 3)
            throw new InvalidDataException("Unsupported API: expected major version 3.");

        // Resource types are tried from the unversioned name to older pre-release names, and the
        // first match wins.
        var searchUrl = getServiceUrl("SearchQueryService")
            ?? getServiceUrl("SearchQueryService/3.0.0-rc")
            ?? getServiceUrl("SearchQueryService/3.0.0-beta")
            ?? throw new InvalidDataException("Unsupported API: missing \"SearchQueryService\" resource in service index.");

        // The newest registration resource is preferred: 3.6.0 first, then 3.4.0, then the plain
        // name.
        var registrationsUrl = getServiceUrl("RegistrationsBaseUrl/3.6.0")
            ?? getServiceUrl("RegistrationsBaseUrl/3.4.0")
            ?? getServiceUrl("RegistrationsBaseUrl")
            ?? throw new InvalidDataException("Unsupported API: missing \"RegistrationsBaseUrl\" resource in service index.");

        var packageBaseAddressUrl = getServiceUrl("PackageBaseAddress/3.0.0")
            ?? throw new InvalidDataException("Unsupported API: missing \"PackageBaseAddress\" resource in service index.");

        // Both of these are optional. If they are missing the URLs stay null, and the V2 API URL
        // and the autocomplete methods get no usable URL.
        var v2ApiUrl = getServiceUrl("LegacyGallery")
            ?? getServiceUrl("LegacyGallery/2.0.0");

        var autoCompleteUrl = getServiceUrl("SearchAutocompleteService")
            ?? getServiceUrl("SearchAutocompleteService/3.0.0-rc")
            ?? getServiceUrl("SearchAutocompleteService/3.0.0-beta");

        this.urls = new ServiceUrls(searchUrl, packageBaseAddressUrl, autoCompleteUrl, registrationsUrl, v2ApiUrl);
        this.connected = true;
        // IMO cache for 4 hours
        _ = MemoryCache.Default.Add("NuGetV3-svc-" + this.indexUrl, this.urls, DateTimeOffset.UtcNow.AddHours(4), null);

        // Returns the "@id" of the first resource whose "@type" matches exactly, or null if none
        // does. A matching resource without "@id" throws.
        string? getServiceUrl(string serviceName)
        {
            if (serviceIndex!.RootElement.TryGetProperty("resources", out var arr) && arr.ValueKind == JsonValueKind.Array)
            {
                foreach (var resource in arr.EnumerateArray())
                {
                    if (resource.ValueKind == JsonValueKind.Object && resource.TryGetProperty("@type", out var t) && t.ValueEquals(serviceName))
                    {
                        return resource.GetProperty("@id").GetString();
                    }
                }
            }
            return null;
        }
    }
    private sealed class ServiceUrls
    {
        public ServiceUrls(string? searchUrl, string? packageBaseAddressUrl, string? autoCompleteUrl, string? registrationsUrl, string? v2ApiUrl)
        {
            this.SearchUrl = searchUrl;
            this.PackageBaseAddressUrl = packageBaseAddressUrl?.TrimEnd('/');
            this.AutoCompleteUrl = autoCompleteUrl;
            this.RegistrationsUrl = registrationsUrl?.TrimEnd('/');
            this.V2ApiUrl = v2ApiUrl;
        }
        public string? SearchUrl { get; }
        public string? PackageBaseAddressUrl { get; }
        public string? AutoCompleteUrl { get; }
        public string? RegistrationsUrl { get; }
        public string? V2ApiUrl { get; }
    }

    public async Task<IReadOnlyCollection<NuGetPackageV3>> GetPackageMetadataAsync(string id)
    {
        await this.ConnectAsync().ConfigureAwait(false);

        // Registration paths use the lowercased ID. For example, "My.Pkg" maps to
        // ".../my.pkg/index.json".
        var url = this.urls!.RegistrationsUrl + "/" + Uri.EscapeDataString(id.ToLowerInvariant()) + "/index.json";
        using var indexObj = await this.GetJsonDocumentResponseAsync(url).ConfigureAwait(false);

        // Leaves without an object "catalogEntry" become null in ParseLeaf and are dropped here.
        return await ReadMetadataPagesAsync(indexObj!.RootElement)
            .Select(this.ParseLeaf)
            .Where(p => p is not null)
            .ToListAsync()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Gets versions of the specified package.
    /// </summary>
    /// <param name="id">Package ID to query.</param>
    /// <returns>Sequence of versions, sorted from lowest to highest.</returns>
    public async IAsyncEnumerable<PackageVersion<NuGetVersion>> GetPackageVersionsAsync(string id)
    {
        await this.ConnectAsync().ConfigureAwait(false);
        // The ID is lowercased to match the flat-container layout, which is keyed by lowercase ID.
        id = Uri.EscapeUriString(id.ToLowerInvariant());
        var url = $"{this.urls!.PackageBaseAddressUrl}/{id}/index.json";
        // A 404 means the package is unknown. It produces an empty sequence instead of an
        // exception.
        using var json = await this.GetJsonDocumentResponseAsync(url, returnNullOn404: true).ConfigureAwait(false);
        if (json is not null && json.RootElement.TryGetProperty("versions", out var versions) && versions.ValueKind == JsonValueKind.Array)
        {
            foreach (var version in versions.EnumerateArray())
            {
                // Versions are yielded in the order the server returns them, without re-sorting.
                yield return PackageVersion<NuGetVersion>.Parse(version.ToString(), null);
            }
        }
    }

    /// <summary>
    /// Queries the feed for packages.
    /// </summary>
    /// <param name="query">Search string.</param>
    /// <param name="skip">Number of search results to skip.</param>
    /// <param name="take">Number of items to take.</param>
    /// <param name="prerelease">Include prerelease results.</param>
    /// <returns>Result set.</returns>
    public async Task<ISequenceSubset<NuGetPackageV3SearchResult>> SearchAsync(string query, int skip, int? take, bool prerelease)
    {
        await this.ConnectAsync().ConfigureAwait(false);

        var args = new List<string>(5);
        // An empty query leaves out "q" so the whole feed is listed.
        if (!string.IsNullOrEmpty(query))
            args.Add("q=" + Uri.EscapeDataString(query));
        if (skip > 0)
            args.Add($"skip={skip}");
        if (take != null)
            args.Add($"take={take}");
        if (prerelease)
            args.Add("prerelease=true");
        // This asks the server to include packages with SemVer 2.0.0 versions, which are excluded
        // by default.
        args.Add("semVerLevel=2.0.0");

        var requestUrl = this.urls!.SearchUrl + "?" + string.Join('&', args);

        using var result = await this.GetJsonDocumentResponseAsync(requestUrl).ConfigureAwait(false);
        var totalHits = result!.RootElement.GetInt32OrNull("totalHits");
        if (result.RootElement.TryGetProperty("data", out var data) && data.ValueKind == JsonValueKind.Array)
        {
            return new SimpleResultSet<NuGetPackageV3SearchResult>(
                data.EnumerateArray()
                .Select(o => new NuGetPackageV3SearchResult(o, this.connector, this.GetContentUrl(o)))
                .ToList(),
                totalHits
            );
        }

        // An absent or non-array "data" gives an empty result, while any "totalHits" the server
        // reported is kept.
        return new SimpleResultSet<NuGetPackageV3SearchResult>([], totalHits);
    }
    /// <summary>
    /// Returns an input stream that can be used to read the bytes of the specified package.
    /// </summary>
    /// <param name="id">Package ID.</param>
    /// <param name="version">Package version.</param>
    /// <returns>Input stream containing the package.</returns>
    public async Task<Stream> DownloadPackageAsync(string id, PackageVersion<NuGetVersion> version)
    {
        await this.ConnectAsync().ConfigureAwait(false);

        // The path is {id}/{version}/{id}.{version}.nupkg, with a lowercased ID and a normalized
        // version. For example, "Foo" 1.0 becomes "foo/1.0.0/foo.1.0.0.nupkg".
        var url = $"{this.urls!.PackageBaseAddressUrl}/{id.ToLowerInvariant()}/{version.ToNormalizedUniqueString()}/{id.ToLowerInvariant()}.{version.ToNormalizedUniqueString()}.nupkg";
        // This bypasses the cached response path used for JSON and manifests.
        var response = await this.connector.GetDirectResponseAsync(url).ConfigureAwait(false);
        // The wrapper disposes the response together with the stream, so the caller owns both.
        return new DisposingStream(response.GetContentStream(), response);
    }

    /// <summary>
    /// Returns the manifest associated with the specified package on the remote feed.
    /// </summary>
    /// <param name="id">Package ID.</param>
    /// <param name="version">Package version.</param>
    /// <returns>Package manifest if it could be fetched; otherwise null.</returns>
    public async Task<NuGetPackageMetadata?> DownloadPackageManifestAsync(string id, PackageVersion<NuGetVersion> version)
    {
        await this.ConnectAsync().ConfigureAwait(false);

        // Any failure, such as an HTTP error or a malformed nuspec, returns null instead of
        // throwing.
        try
        {
            var url = $"{this.urls!.PackageBaseAddressUrl}/{id.ToLowerInvariant()}/{version.ToNormalizedUniqueString()}/{id.ToLowerInvariant()}.{version.ToNormalizedUniqueString()}.nuspec";
            using var stream = await this.GetResponseStreamAsync(url).ConfigureAwait(false);
            return NuGetPackageMetadata.ReadFromNuspecFile(stream);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Gets a list of package IDs that match the specified query.
    /// </summary>
    /// <param name="query">Search query.</param>
    /// <param name="skip">Number of results to skip.</param>
    /// <param name="take">Number of results to take.</param>
    /// <param name="prerelease">Whether to include prerelease results.</param>
    /// <returns>Sequence of results.</returns>
    public async Task<ISequenceSubset<string>> GetPackageIdAutocompleteResultsAsync(string query, int skip, int? take, bool prerelease)
    {
        await this.ConnectAsync().ConfigureAwait(false);

        // The query is always sent, even when it is empty, unlike in SearchAsync.
        var args = new List<string>(5) { "q=" + Uri.EscapeDataString(query) };
        if (skip > 0)
            args.Add($"skip={skip}");
        if (take != null)
            args.Add($"take={take}");
        if (prerelease)
            args.Add("prerelease=true");
        args.Add("semVerLevel=2.0.0");

        var requestUrl = this.urls!.AutoCompleteUrl + "?" + string.Join('&', args);

        using var result = await this.GetJsonDocumentResponseAsync(requestUrl).ConfigureAwait(false);
        var totalHits = result!.RootElement.GetInt32OrNull("totalHits");
        if (result.RootElement.TryGetProperty("data", out var data) && data.ValueKind == JsonValueKind.Array)
        {
            return new SimpleResultSet<string>(data.EnumerateArray().Select(i => i.ToString()).ToList(), totalHits);
        }

        return new SimpleResultSet<string>([], totalHits);
    }
    /// <summary>
    /// Gets versions of the specified package.
    /// </summary>
    /// <param name="id">Package ID to query.</param>
    /// <param name="prerelease">Whether to include prerelease versions.</param>
    /// <returns>Sequence of versions, sorted from lowest to highest.</returns>
    public async IAsyncEnumerable<PackageVersion<NuGetVersion>> GetPackageVersionsAutocompleteResultsAsync(string id, bool prerelease)
    {
        await this.ConnectAsync().ConfigureAwait(false);
        var args = new List<string>(3) { "id=" + Uri.EscapeDataString(id.ToLowerInvariant()) };
        if (prerelease)
            args.Add("prerelease=true");
        args.Add("semVerLevel=2.0.0");
        var url = $"{this.urls!.AutoCompleteUrl}?{string.Join('&', args)}";
        using var json = await this.GetJsonDocumentResponseAsync(url).ConfigureAwait(false);

        if (json!.RootElement.ValueKind == JsonValueKind.Object && json.RootElement.TryGetProperty("data", out var versions) && versions.ValueKind == JsonValueKind.Array)
        {
            foreach (var version in versions.EnumerateArray())
            {
                yield return PackageVersion<NuGetVersion>.Parse(version.ToString(), null);
            }
        }
    }

    /// <summary>
    /// Gets detailed information about a package version.
    /// </summary>
    /// <param name="id">Package ID.</param>
    /// <param name="version">Package version.</param>
    /// <returns>Catalog entry, or null if the metadata cannot be retrieved.</returns>
    public async Task<NuGetPackageV3CatalogEntry?> GetCatalogEntryAsync(string id, PackageVersion<NuGetVersion> version)
    {
        var pkgs = await this.GetPackageMetadataAsync(id).ConfigureAwait(false);
        // This takes the first registration leaf whose version equals the requested one.
        var package = pkgs.FirstOrDefault(p => p.Version == version);
        // A package without a catalog entry URL cannot be expanded, so null is returned.
        if (package is null || string.IsNullOrWhiteSpace(package.ExternalCatalogEntryUrl))
            return null;

        using var doc = await this.GetJsonDocumentResponseAsync(package.ExternalCatalogEntryUrl).ConfigureAwait(false);
        if (doc!.RootElement.ValueKind != JsonValueKind.Object)
            return null;

        // The package content URL is passed along so the entry can still locate the package file.
        return new NuGetPackageV3CatalogEntry(doc.RootElement, this.connector, package.RemoteContentUrl);
    }

    private async IAsyncEnumerable<JsonElement> ReadMetadataPagesAsync(JsonElement indexObj)
    {
        // This records page URLs already fetched, ignoring case, so the same page is never
        // requested twice.
        var requestedUrls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        async IAsyncEnumerable<JsonElement> readAsync(string url)
        {
            // Any fragment is stripped first, so "page1.json#x" and "page1.json" count as the same
            // request.
            var i = url.IndexOf('#');
            var uriPart = i < 0 ? url : url[..i];
            if (string.IsNullOrEmpty(uriPart))
                yield break;

            if (!requestedUrls.Add(uriPart))
                yield break;

            var json = await this.GetJsonDocumentResponseAsync(uriPart).ConfigureAwait(false);

            // A fetched page with no "items" property contributes nothing.
            if (!json!.RootElement.TryGetProperty("items", out var items))
                yield break;

            // EnumerateArray throws if "items" is not an array.
            foreach (var item in items.EnumerateArray())
            {
                yield return item;
            }
        }

        if (indexObj.ValueKind != JsonValueKind.Object)
            yield break;

        if (!indexObj.TryGetProperty("items", out var pages) || pages.ValueKind != JsonValueKind.Array)
            yield break;

        foreach (var page in pages.EnumerateArray())
        {
            // Pages that inline "items" are used as they are and need no extra request.
            if (page.TryGetProperty("items", out var leaves))
            {
                foreach (var leaf in leaves.EnumerateArray())
                {
                    yield return leaf;
                }
            }
            else
            {
                // A page with neither "items" nor "@id" throws here.
                var url = page.GetProperty("@id").GetString();
                // Page URLs containing '#' are skipped instead of fetched.
                if (string.IsNullOrEmpty(url) || url.Contains('#'))
                    continue;

                await foreach (var leaf in readAsync(url).ConfigureAwait(false))
                {
                    yield return leaf;
                }
            }
        }
    }

    /// <summary>
    /// A search result names no content URL, so it is built the way <see cref="DownloadPackageAsync"/> builds it.
    /// </summary>
    private string GetContentUrl(JsonElement result)
    {
        var id = result.GetProperty("id").GetString()!.ToLowerInvariant();
        var version = PackageVersion<NuGetVersion>.Parse(result.GetProperty("version").GetString()!).ToNormalizedUniqueString();
        return $"{this.urls!.PackageBaseAddressUrl}/{id}/{version}/{id}.{version}.nupkg";
    }
    private NuGetPackageV3? ParseLeaf(JsonElement leafObj)
    {
        if (leafObj.TryGetProperty("catalogEntry", out var catalogEntry) && catalogEntry.ValueKind == JsonValueKind.Object)
        {
            // Both "packageContent" and "@id" are required on a leaf that has a catalog entry. If
            // either is missing, GetProperty throws.
            return new NuGetPackageV3(catalogEntry, this.connector, leafObj.GetProperty("packageContent").GetString()!, null, leafObj.GetProperty("@id").GetString());
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Gets a readable stream for the specified URL using the NuGet connector.
    /// </summary>
    /// <param name="url">URL to open a stream for.</param>
    /// <returns>Readable stream.</returns>
    private async ValueTask<Stream> GetResponseStreamAsync(string url)
    {
        var response = await this.connector.GetCachedResponseAsync(url).ConfigureAwait(false);
        // The connector response is disposed with the stream. The 64 KB buffer smooths the small
        // reads a nuspec parser makes.
        return new BufferedStream(new DisposingStream(response.GetContentStream(), response), 64 * 1024);
    }

    /// <summary>
    /// Gets a JSON document for the specified URL using the connector.
    /// </summary>
    /// <param name="url">URL to open a stream for.</param>
    /// <param name="returnNullOn404">Indicates whether to return null if the response is a 404 Not Found error.</param>
    /// <returns>Contents of the HTTP response body.</returns>
    private async Task<JsonDocument?> GetJsonDocumentResponseAsync(string url, bool returnNullOn404 = false)
    {
        try
        {
            using var response = await this.connector.GetCachedResponseAsync(url).ConfigureAwait(false);
            using var stream = response.GetContentStream();
            // The document is fully parsed before the response is disposed, so the returned
            // document does not depend on the response.
            return await JsonDocument.ParseAsync(stream).ConfigureAwait(false);
        }
        catch (WebException ex) when (returnNullOn404 && ((HttpWebResponse)ex.Response!).StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
    }

    /// <summary>
    /// Attempts to get the ServiceUrls from the cache
    /// </summary>
    private static bool TryGetServicesFromCache(string url, out ServiceUrls? serviceUrls)
    {
        // The key must match the one used when the URLs are stored in ConnectAsync: the
        // "NuGetV3-svc-" prefix plus the index URL.
        var entry = MemoryCache.Default.Get("NuGetV3-svc-" + url) as ServiceUrls;
        if (entry is not null)
        {
            serviceUrls = entry;
            return true;
        }
        else
        {
            serviceUrls = null;
            return false;
        }
    }
}
