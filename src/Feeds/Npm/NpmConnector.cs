/*
 * Connects to an NPM registry: it fetches a package document by its readable name, deserializes it
 * with the source-generated NpmJsonContext, and wraps each version's JSON element in the private
 * RemotePackage2. RemotePackage2 reads the summary, description, hashes, tarball and published
 * date from that raw JSON each time they are asked for. Every outgoing request is built by
 * CreateWebRequestAsync, which may add a bearer token. That token is fetched once by a PUT to the
 * registry's user endpoint and kept in a field. Search builds a query URL. ProxyRequestAsync
 * forwards an incoming HTTP request and copies the upstream status and body back, including error
 * responses.
 */
using System.Collections.Immutable;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Privobex.IO;
using Privobex.AlreFen.Licenses;

namespace Privobex.AlreFen.Feeds.Npm;

/// <summary>
/// Represents an NPM registry.
/// </summary>
public sealed class NpmConnector : StandardCanonicalConnector<SemanticVersion2>, IStandardConnector<INpmPackage, NpmConnector>
{
    public const string NpmJsRegistryUrl = "https://registry.npmjs.org";

    /// <summary>
    /// Set on the first request that needs bearer auth and reused for every later request on this
    /// instance; nothing here clears it.
    /// </summary>
    private string? bearerToken;

    public NpmConnector(Data.Tables.Connectors data) : base(data)
    {
    }
    public NpmConnector(string url) : base(url, FeedType.Npm)
    {
    }

    /// <summary>
    /// Gets all tags for the specified package.
    /// </summary>
    /// <param name="packageName">Name of the package.</param>
    /// <param name="cancellationToken">The token to cancel the API action.</param>
    /// <returns>Async enumerable containing the package information.</returns>
    public async Task<IReadOnlyDictionary<string, PackageVersion<SemanticVersion2>>> GetPackageTagsAsync(PackageNameId packageName, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(packageName);

        // Unlike GetPackagesAsync, a 404 or any other web error is not caught here and reaches the
        // caller.
        using var response = await GetCachedResponseAsync(ResolveUrl(packageName.ToReadableName()), cancellationToken);
        using var responseStream = response.GetContentStream();

        var registryResponse = JsonSerializer.Deserialize<NpmPackageResponseTagsOnly>(responseStream, NpmJsonContext.Default.NpmPackageResponseTagsOnly);
        var result = new Dictionary<string, PackageVersion<SemanticVersion2>>();

        // A document without a tags object gives an empty dictionary rather than null.
        if (registryResponse?.Tags != null)
        {
            foreach (var t in registryResponse.Tags)
                result[t.Key] = PackageVersion<SemanticVersion2>.Parse(t.Value);
        }

        return result;
    }

    /// <summary>
    /// Gets all versions of a particular NPM package.
    /// </summary>
    /// <param name="name">Name of the package.</param>
    /// <param name="version">The package version to retrieve, or null to retrieve all versions.</param>
    /// <param name="cancellationToken">The token to cancel the API action.</param>
    /// <returns>Async enumerable containing the package information.</returns>
    public async IAsyncEnumerable<INpmPackage> GetPackagesAsync(PackageNameId name, string? version, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // A missing package comes back as null instead of an exception, so the sequence simply
        // ends empty.
        using var response = await GetCachedResponseWith404Async(ResolveUrl(name.ToReadableName()), cancellationToken);
        using var responseStream = response?.GetContentStream();

        if (response == null)
            yield break;

        var registryResponse = JsonSerializer.Deserialize<NpmPackageResponse>(responseStream!, NpmJsonContext.Default.NpmPackageResponse);
        if (registryResponse == null)
            yield break;

        // When a version is requested, each version key is parsed and compared with it, and the
        // loop stops after the first match.
        var dPackageVersion = version != null ? PackageVersion<SemanticVersion2>.Parse(version) : null;

        foreach (var v in registryResponse.Versions ?? [])
        {
            if (dPackageVersion != null && PackageVersion<SemanticVersion2>.Parse(v.Key) != dPackageVersion)
                continue;

            var json = v.Value;
            DateTime? published = null;

            if (registryResponse.Time != null)
            {
                // The time map is keyed by version string, and its value is either a timestamp
                // string or an object with a "time" string. A timestamp that is present but cannot
                // be parsed falls back to the current local time. When the key is absent,
                // published stays null and RemotePackage2 falls back to the version's own "date".
                if (registryResponse.Time.Value.TryGetProperty(v.Key, out var publishedNode))
                {
                    if (publishedNode.ValueKind == JsonValueKind.String)
                        published = publishedNode.TryGetDateTime(out var date) ? date : DateTime.Now;
                    else if (publishedNode.TryGetProperty("time", out var timeNode) && timeNode.ValueKind == JsonValueKind.String)
                        published = timeNode.TryGetDateTime(out var date) ? date : DateTime.Now;
                }
            }

            // The readme belongs to the whole document, so every version yielded from one response
            // carries the same readme.
            yield return new RemotePackage2(json, registryResponse.Readme, published, this);

            if (dPackageVersion != null)
                yield break;
        }
    }

    public async Task ProxyRequestAsync(Privobex.Web.AhHttpContext context, string relativeUrl)
    {
        var req = await CreateWebRequestAsync(ResolveUrl(relativeUrl)).ConfigureAwait(false);
        req.Method = context.Request.HttpMethod;
        req.ContentType = context.Request.ContentType;
        req.UserAgent = context.Request.UserAgent;
        req.Referer = context.Request.Headers["Referer"];
        req.Accept = context.Request.Headers["Accept"];
        req.Headers["Accept-Encoding"] = context.Request.Headers["Accept-Encoding"];
        // Responses are decompressed by HttpWebRequest before CopyResponseAsync streams them to
        // the client.
        req.AutomaticDecompression = DecompressionMethods.All;
        req.Headers["Content-Encoding"] = context.Request.Headers["Content-Encoding"];

        // Every header whose name starts with "npm-", in any letter case, is forwarded unchanged
        // in addition to the fixed headers copied above.
        foreach (var key in context.Request.Headers.AllKeys)
        {
            if (key != null && key.StartsWith("npm-", StringComparison.OrdinalIgnoreCase))
                req.Headers[key] = context.Request.Headers[key];
        }

        if (context.Request.HttpMethod == "POST" || context.Request.HttpMethod == "PUT")
        {
            // The POST or PUT body must be written before GetResponseAsync. Other methods are forwarded
            // without a body.
            using var requestOutputStream = await req.GetRequestStreamAsync();
            using var requestInputStream = context.Request.GetBufferlessInputStream();
            await requestInputStream.CopyToAsync(requestOutputStream).ConfigureAwait(false);
        }

        // HttpWebRequest throws WebException for non-success statuses. The catch copies the
        // upstream error status and body to the client, so a registry 404 reaches it as a 404. A
        // WebException with no response, such as a connection failure, still propagates.
        try
        {
            using var response = (HttpWebResponse)await req.GetResponseAsync();
            await CopyResponseAsync(response).ConfigureAwait(false);
            return;
        }
        catch (WebException webex) when (webex.Response is HttpWebResponse response)
        {
            using (response)
                await CopyResponseAsync(response).ConfigureAwait(false);
        }

        // Only the status code, status description, content type and body are copied back; other
        // upstream response headers are not.
        async Task CopyResponseAsync(HttpWebResponse response)
        {
            context.Response.StatusCode = (int)response.StatusCode;
            context.Response.StatusDescription = response.StatusDescription;
            context.Response.ContentType = response.ContentType;

            using var stream = response.GetResponseStream();
            await stream.CopyToAsync(context.Response.OutputStream);
        }
    }

    /// <summary>
    /// Searches for packages that match the specified query.
    /// </summary>
    /// <param name="query">Test to search for.</param>
    /// <param name="maxCount">Maximum number of results to return.</param>
    /// <param name="skip">Number of results to skip before returning data.</param>
    /// <param name="cancellationToken">The token to cancel the API action.</param>
    /// <returns>Async enumerable containing the search results.</returns>
    public async IAsyncEnumerable<INpmPackage> SearchPackagesAsync(string? query, int? maxCount, int? skip, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // "not:unstable" is always part of the search text. For example, the query "react" becomes
        // "not:unstable react", which is escaped to "not%3Aunstable%20react".
        var text = "not:unstable";
        if (!string.IsNullOrWhiteSpace(query))
            text += " " + query;

        // The quality, popularity and maintenance weights put all ranking weight on popularity.
        // size and from are added only when given, so otherwise the registry's defaults apply.
        var url = ResolveUrl("-/v1/search") + "?text=" + Uri.EscapeDataString(text) + "&quality=0&popularity=1&maintenance=0";
        if (maxCount.HasValue)
            url += $"&size={maxCount}";
        if (skip.HasValue)
            url += $"&from={skip}";

        using var response = await GetCachedResponseAsync(url, cancellationToken).ConfigureAwait(false);
        using var responseStream = response.GetContentStream();

        var result = await JsonSerializer.DeserializeAsync(responseStream, NpmJsonContext.Default.NpmSearchResponse, cancellationToken).ConfigureAwait(false);
        if (result == null)
            yield break;

        // Search results carry no readme or publish time, so Description falls back to the readme
        // or description inside the result JSON.
        foreach (var p in result.Objects)
            yield return new RemotePackage2(p.Package, null, null, this);
    }

    protected override async Task<HttpWebRequest> CreateWebRequestAsync(string url)
    {
        var request = await base.CreateWebRequestAsync(url).ConfigureAwait(false);

        // An explicit UseBearerAuth setting wins. Otherwise bearer auth is used only when a
        // password is set and the user name is empty or contains '@'. A plain user name with a
        // password adds no Authorization header here.
        if (UseBearerAuth ?? (Password != null && (string.IsNullOrEmpty(this.UserName) || this.UserName!.Contains('@'))))
        {
            this.bearerToken ??= await this.RequestBearerAuthTokenAsync().ConfigureAwait(false);
            request.Headers.Set(HttpRequestHeader.Authorization, "Bearer " + this.bearerToken);
        }

        return request;
    }

    private async Task<Connector.Response?> GetCachedResponseWith404Async(string url, CancellationToken cancellationToken)
    {
        try
        {
            // Only a 404 is turned into null; every other failure is rethrown.
            return await GetCachedResponseAsync(url, cancellationToken).ConfigureAwait(false);
        }
        catch (WebException wex) when (wex.Response is HttpWebResponse webResponse && webResponse.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
    }
    private async Task<string> RequestBearerAuthTokenAsync()
    {
        // With no user name, the configured password itself is used as the token.
        if (string.IsNullOrEmpty(this.UserName))
            return this.Password!;

        // This goes through base.CreateWebRequestAsync directly, so the login request does not
        // recurse into the bearer logic above. The user name is used both as the name and as the
        // email in the body.
        var request = await base.CreateWebRequestAsync(this.ResolveUrl("-/user/org.couchdb.user:" + Uri.EscapeDataString(this.UserName))).ConfigureAwait(false);
        request.Accept = "application/json";
        request.ContentType = "application/json";
        request.Method = "PUT";

        // The writer is disposed at the end of this block, which flushes the JSON body before
        // GetResponseAsync sends the request.
        using(var requestStream = await request.GetRequestStreamAsync().ConfigureAwait(false))
        using (var writer = new Utf8JsonWriter(requestStream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
        {
            writer.WriteStartObject();
            writer.WriteString("id", "org.couchdb.user:" + UserName);
            writer.WriteString("name", UserName);
            writer.WriteString("password", Password);
            writer.WriteString("email", UserName);
            writer.WriteString("type", "user");
            writer.WriteStartArray("roles");
            writer.WriteEndArray();
            writer.WriteString("date", DateTimeOffset.UtcNow);
            writer.WriteEndObject();
        }

        using var response = await request.GetResponseAsync().ConfigureAwait(false);
        using var responseStream = response.GetResponseStream();
        using var responseJson = await JsonDocument.ParseAsync(responseStream).ConfigureAwait(false);
        // GetProperty throws if the response has no "token" property, so a login reply without one
        // fails the request that needed the token.
        var token = responseJson.RootElement.GetProperty("token");
        return token.ToString();
    }

    async Task<Stream?> IStandardConnector<INpmPackage, NpmConnector>.DownloadPackageAsync(INpmPackage package, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(package);

        // Packages not created by this connector, or without a tarball URL, yield null instead of
        // a download.
        if (package is not RemotePackage2 remote || string.IsNullOrEmpty(remote.Tarball))
            return null;

        var response = await GetDirectResponseAsync(remote.Tarball!, cancellationToken).ConfigureAwait(false);
        // The response is not disposed here; it is passed to DisposingStream together with its
        // content stream.
        return new DisposingStream(response.GetContentStream(), response);
    }
    Task<INpmPackage?> IStandardConnector<INpmPackage, NpmConnector>.GetPackageAsync(PackageVersionId purl, CancellationToken cancellationToken)
        => GetPackagesAsync(purl.Name, purl.Version, cancellationToken).FirstOrDefaultAsync(cancellationToken).AsTask();
    static NpmConnector IStandardConnector<INpmPackage, NpmConnector>.Create(string url, FeedType feedType) => new NpmConnector(url);
    static NpmConnector IStandardConnector<INpmPackage, NpmConnector>.Create(Data.Tables.Connectors data) => new NpmConnector(data);

    /// <summary>
    /// Holds one version's JSON element, plus the document-level readme and the publish time
    /// already resolved for that version.
    /// </summary>
    private sealed class RemotePackage2(JsonElement package, string? readme, DateTime? published, NpmConnector connector) : StandardRemotePackage(connector), INpmPackage, IStandardCanonicalPackageMetadata
    {
        private readonly string? readme = readme;
        private readonly DateTime? publishedDate = published;
        /// <summary>
        /// Computed once at construction, so a JSON element with no name or version throws while
        /// the wrapper is being built.
        /// </summary>
        public override PackageVersionId PUrl { get; } = GetPUrl(package);
        public override string? Summary => RawJson.TryGetProperty("description", out var descriptionNode) ? descriptionNode.ToString() : null;
        public override FormattedText? Description
        {
            get
            {
                // The order of preference is the document readme, then the version's own readme,
                // then the summary as plain text.
                if (!string.IsNullOrWhiteSpace(this.readme))
                    return new(this.readme!, TextFormat.Markdown);
                if (RawJson.TryGetProperty("readme", out var readme))
                    return new(readme.ToString()!, TextFormat.Markdown);
                if(!string.IsNullOrWhiteSpace(this.Summary))
                    return new(this.Summary!, TextFormat.Text);
                return null;
            }
        }
        /// <summary>
        /// shasum is hex text, so a 40-character digest becomes 20 bytes. FromHexString throws on
        /// text that is not valid hex.
        /// </summary>
        public override byte[]? SHA1 => RawJson.TryGetProperty("dist", out var dist) && dist.ValueKind == JsonValueKind.Object && dist.TryGetProperty("shasum", out var shasum) && shasum.ValueKind == JsonValueKind.String ? Convert.FromHexString(shasum.GetString()!) : null;
        public override byte[]? SHA512
        {
            get
            {
                // integrity is expected as "sha512-" followed by base64. A 64-byte digest is 88
                // base64 characters. Any other algorithm prefix, or a decoded length other than
                // 64, gives null.
                if (RawJson.TryGetProperty("dist", out var dist) && dist.ValueKind == JsonValueKind.Object && dist.TryGetProperty("integrity", out var integrity) && integrity.ValueKind == JsonValueKind.String)
                {
                    const string prefix = "sha512-";
                    var i = integrity.GetString()!;
                    if (i.StartsWith(prefix))
                    {
                        var data = new byte[64];
                        // The 64-byte buffer holds exactly one SHA-512 digest, so longer input
                        // makes the decode fail and return null.
                        if (Convert.TryFromBase64Chars(i.AsSpan(prefix.Length), data, out var length))
                        {
                            if (length == 64)
                                return data;
                        }
                    }
                }

                return null;
            }
        }
        public string? Tarball => RawJson.TryGetProperty("dist", out var dist) && dist.ValueKind == JsonValueKind.Object && dist.TryGetProperty("tarball", out var tarball) ? tarball.ToString() : null;
        public JsonElement RawJson { get; } = package;
        /// <summary>
        /// Package size is not read from the registry metadata, so it is always unknown.
        /// </summary>
        long? IStandardCanonicalPackageMetadata.Size => null;
        PackageLicenseDeclaration? IStandardCanonicalPackageMetadata.LicenseDeclaration => INpmPackage.GetLicenseDeclaration(this.RawJson);
        DateTime? IStandardCanonicalPackageMetadata.Published
        {
            get
            {
                // The time from the document's time map wins over the version's own "date"
                // property.
                if (this.publishedDate != null)
                    return this.publishedDate;
                if (RawJson.TryGetProperty("date", out var dateEl) && dateEl.TryGetDateTime(out var dt))
                    return dt;

                return null;
            }
        }

        private static PackageVersionId GetPUrl(JsonElement package)
        {
            // The name is split into scope and name, and the version is stored in its normalized
            // unique string form, so equal versions written differently give the same PUrl.
            var packageName = NpmPackageId.Parse(package.GetProperty("name").GetString()!);
            var pkgVersion = PackageVersion<SemanticVersion2>.Parse(package.GetProperty("version").GetString()!);
            return new(new PackageNameId(FeedType.Npm, packageName.Name, packageName.Scope), pkgVersion.ToNormalizedUniqueString());
        }

        /// <summary>
        /// Property lookups go through the shared INpmPackage helper over the raw version JSON.
        /// </summary>
        bool IStandardCanonicalPackageMetadata.TryGetProperty(string name, [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out object value) => INpmPackage.TryGetProperty(this.RawJson, name, out value);
    }
}
