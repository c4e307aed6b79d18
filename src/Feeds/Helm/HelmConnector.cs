/*
 * Connects a feed to Helm charts, either through the ArtifactHub API (when the connector URL
 * starts with its API base) or through a plain chart repository that serves index.yaml. Lookups,
 * listings and searches branch on UseArtifactHubApi. The API path deserializes JSON into
 * ArtifactHubChart objects, while the repository path parses index.yaml in ParseIndexYamlAsync and
 * wraps each version mapping in IndexYamlChart. DownloadChartAsync first turns any chart into a
 * download URL, then fetches it over HTTP(S) or through the OCI registry protocol: ping, bearer
 * token, manifest, first layer blob. The explicit interface members let generic connector code
 * create and call this type through IStandardConnector.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Privobex.Diagnostics;
using Privobex.Extensibility;
using Privobex.IO;
using Privobex.AlreFen.Licenses;
using Privobex.Web;
using YamlDotNet.RepresentationModel;

namespace Privobex.AlreFen.Feeds.Helm;

/// <summary>
/// Helm feed connector whose versions use SemanticVersion2; it keeps no fields of its own and reads
/// ConnectorUrl from the base connector.
/// </summary>
public sealed class HelmConnector : StandardCanonicalConnector<SemanticVersion2>, IStandardConnector<IHelmChart, HelmConnector>
{
    /// <summary>
    /// Within this class the constant is only used for the IsPublicRepository prefix test; API
    /// paths are resolved against the connector URL instead.
    /// </summary>
    public const string ArtifactHubUrl = "https://artifacthub.io/api/v1/";

    /// <summary>
    /// Builds the connector from a stored connector row by passing it to the base constructor.
    /// </summary>
    public HelmConnector(Data.Tables.Connectors data) : base(data)
    {

    }

    /// <summary>
    /// Builds a Helm-typed connector for a URL; the static interface Create member below uses this
    /// constructor.
    /// </summary>
    public HelmConnector(string url) : base(url, FeedType.Helm)
    {
    }

    /// <summary>
    /// The trailing slash is trimmed from the constant before the case-insensitive prefix test, so
    /// the API base written without its final slash still counts as public.
    /// </summary>
    public override bool IsPublicRepository => this.ConnectorUrl.AsSpan().StartsWith(ArtifactHubUrl.AsSpan().TrimEnd('/'), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Every method below checks this switch to choose between the ArtifactHub JSON API and parsing
    /// index.yaml.
    /// </summary>
    public bool UseArtifactHubApi => this.IsPublicRepository;

    /// <summary>
    /// Finds an ArtifactHub repository whose name matches case-insensitively and yields every chart
    /// version from that repository's own index.yaml; yields nothing when the connector is not on
    /// ArtifactHub.
    /// </summary>
    public async IAsyncEnumerable<IHelmChart> GetChartsInRepositoryAsync(string repositoryName, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        if (!this.UseArtifactHubApi)
            yield break;

        using var response = await this.GetCachedResponseAsync(this.ResolveUrl("repositories/search?kind=0&name=" + repositoryName), cancellationToken).ConfigureAwait(false);
        // The search result is a JSON array, which is streamed and deserialized item by item
        // below.
        using var stream = response.GetContentStream();

        await foreach (var repository in JsonSerializer.DeserializeAsyncEnumerable(stream, HelmJsonContext.Default.ArtifactHubRepository, cancellationToken).ConfigureAwait(false))
        {
            // An entry without a name or URL can be neither matched nor fetched, so it is skipped.
            if (repository.Name is null || repository.Url is null)
                continue;

            // Only the entry whose name equals repositoryName is used; any other returned entry is
            // skipped.
            if (!string.Equals(repositoryName, repository.Name, StringComparison.OrdinalIgnoreCase))
                continue;

            // The index is read from the repository URL with its trailing slash trimmed, e.g. a
            // URL ending in '/charts/' becomes '.../charts/index.yaml'; each version is re-tagged
            // with repositoryName as its group.
            foreach (var (name, versionNode) in await ParseIndexYamlAsync(this, repository.Url.TrimEnd('/') + "/index.yaml", cancellationToken).ConfigureAwait(false))
                yield return new IndexYamlChartFromArtifactHub(this, versionNode, repositoryName);

            // Stops after the first matching repository, so later entries with the same name are
            // never read.
            yield break;
        }
    }
    /// <summary>
    /// Lists every version mapping from the connector's own index.yaml; returns an empty sequence
    /// for ArtifactHub connectors.
    /// </summary>
    public async Task<IEnumerable<IHelmChart>> GetChartsFromIndexYamlAsync(CancellationToken cancellationToken)
    {
        if (this.UseArtifactHubApi)
            return [];

        // The entry key is dropped here; only the version mapping node is passed to
        // IndexYamlChart.
        return from n in await ParseIndexYamlAsync(this, this.ConnectorUrl.TrimEnd('/') + "/index.yaml", cancellationToken).ConfigureAwait(false) select new IndexYamlChart(this, n.Node);
    }

    /// <summary>
    /// Resolves a download URL for the chart and returns the open content stream. Null means not
    /// found, either a 404 or no usable URL in index.yaml; other failures throw.
    /// </summary>
    public async Task<Stream?> DownloadChartAsync(IHelmChart chart, CancellationToken cancellationToken)
    {
        string downloadUrl;
        // ArtifactHub charts carry only a repository URL, so the location of the file has to be
        // derived from it.
        if (chart is ArtifactHubChart artifactChart)
        {
            if (artifactChart.RepositoryUrl.StartsWith("oci://", StringComparison.OrdinalIgnoreCase))
            {
                downloadUrl = artifactChart.RepositoryUrl + ":" + artifactChart.PUrl.Version;
            }
            else
            {
                try
                {
                    // First guess: the chart file sits directly under the repository URL. A HEAD
                    // request checks this without downloading the file.
                    var myMaybeDownloadUrl = artifactChart.RepositoryUrl.TrimEnd('/') + '/' + chart.FileName;
                    var request = await this.CreateWebRequestAsync(myMaybeDownloadUrl).ConfigureAwait(false);
                    request.Method = "HEAD";

                    using var response = await request.GetResponseAsync(cancellationToken).ConfigureAwait(false);

                    // Any successful response keeps the guessed URL; only a 404 falls through to
                    // the index.yaml lookup, and other errors propagate.
                    downloadUrl = myMaybeDownloadUrl;
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
                {
                    IndexYamlChart? indexChart = null;
                    // Fallback: search the repository's index.yaml for the entry with the chart's
                    // name and the same version.
                    var indexYamlUrl = artifactChart.RepositoryUrl.TrimEnd('/') + '/' + "index.yaml";
                    foreach (var (name, node) in await ParseIndexYamlAsync(this, indexYamlUrl, cancellationToken).ConfigureAwait(false))
                    {
                        // The name comparison is ordinal and case-sensitive, unlike the
                        // repository-name match in GetChartsInRepositoryAsync.
                        if (string.Equals(chart.PUrl.Name.Name, name))
                        {
                            var c = new IndexYamlChart(this, node);
                            // The version is compared in parsed form, not as text.
                            if (SemanticVersion2.Parse(artifactChart.PUrl.Version) == c.Version.ParsedVersion)
                            {
                                indexChart = c;
                                break;
                            }
                        }
                    }

                    // No matching entry, or an entry without urls, leaves nothing to download.
                    if (indexChart?.Urls == null || indexChart.Urls.Count == 0)
                        return null;

                    // Only the first listed URL is used; CombineUrls keeps it if it is an absolute
                    // http(s) URL, otherwise it joins it to the repository URL.
                    downloadUrl = CombineUrls(artifactChart.RepositoryUrl, indexChart.Urls[0]);
                }
            }
        }
        else if (chart is IndexYamlChart indexYamlChart && indexYamlChart.Urls?.Count > 0)
        {
            // Charts read from index.yaml use their first listed URL, which may be relative; the
            // relative case is resolved below.
            downloadUrl = indexYamlChart.Urls[0];
        }
        else
        {
            // Any other chart supplies its own DownloadUrl, including an IndexYamlChart whose Urls
            // is null or empty.
            downloadUrl = chart.DownloadUrl;
        }

        // RelativeOrAbsolute lets relative urls from index.yaml through; they are resolved against
        // the connector URL here, as a relative Uri has no Scheme for the checks below.
        if (!Uri.TryCreate(downloadUrl, UriKind.RelativeOrAbsolute, out var downloadUri))
            throw new InvalidPackageException($"Chart {chart.PUrl} has an invalid download uri: {downloadUrl}");
        if (!downloadUri.IsAbsoluteUri)
            downloadUri = new Uri(this.ResolveUrl(downloadUrl));

        // Plain HTTP(S) download: buffering and automatic decompression are turned off, so the
        // caller receives the archive bytes as the server sends them.
        if (downloadUri.Scheme.Equals("http", StringComparison.OrdinalIgnoreCase) || downloadUri.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase))
        {
            // The string URL is passed through ResolveUrl again because the request is created
            // from a string, not from downloadUri.
            var request = await this.CreateWebRequestAsync(this.ResolveUrl(downloadUrl)).ConfigureAwait(false);
            request.AllowReadStreamBuffering = false;
            request.AutomaticDecompression = DecompressionMethods.None;

            try
            {
                // The response is not disposed here, because its stream is handed to the caller,
                // who owns it from then on.
                var response = await request.GetResponseAsync(cancellationToken).ConfigureAwait(false);
                return response.GetResponseStream();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
            {
                // A 404 yields null, the same not-found result as a missing index.yaml entry.
                return null;
            }
        }

        // OCI download over the registry's /v2/ HTTP API: ping, get a bearer token if challenged,
        // read the manifest, then stream the first layer blob.
        if (downloadUri.Scheme.Equals("oci", StringComparison.OrdinalIgnoreCase))
        {
            // The path holds the repository and the tag, e.g. /charts/app:1.2.3 has its colon at
            // index 11, giving repository charts/app and tag 1.2.3. The first colon is used, so
            // the tag is everything after it.
            var colonPos = downloadUri.AbsolutePath.IndexOf(':');
            if (colonPos == -1)
                throw new InvalidOperationException("Invalid OCI Url " + downloadUrl);
            var repositoryName = downloadUri.AbsolutePath[1..colonPos];
            var tag = downloadUri.AbsolutePath[(colonPos + 1)..];
            // The registry is always contacted over HTTPS, on port 443 unless the URL names a
            // port.
            var port = downloadUri.IsDefaultPort ? 443 : downloadUri.Port;

            string? authenticateUrl = null;
            string? service = null;

            try
            {
                // The ping only matters when it fails with 401. On success no token is requested,
                // and other errors propagate.
                var ping = await this.CreateWebRequestAsync($"https://{downloadUri.Host}:{port}/v2/").ConfigureAwait(false);
                using var _ = await ping.GetResponseAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.Unauthorized } hwr)
            {
                // The challenge is expected to hold realm="R" and service="S"; both quoted values
                // are cut out. A missing header throws.
                var authenticate = hwr.GetResponseHeader("www-authenticate") ?? throw new InvalidOperationException("www-authenticate header missing from " + downloadUrl);

                const int realLength = 7;
                // IndexOf returns -1 for a missing key, so the start becomes 6 and fails the check
                // against 7. A missing closing quote makes the end -1, which also fails.
                int realStart = authenticate.IndexOf("realm=\"") + realLength, realEnd = authenticate.IndexOf('"', realStart);
                if (realStart < realLength || realEnd < realLength)
                    throw new InvalidOperationException("Invalid www-authenticate header: " + authenticate);

                authenticateUrl = authenticate[realStart..realEnd];
                const int serviceLength = 9;
                // The same extraction is done for service, whose key including the opening quote
                // is 9 characters long.
                int serviceStart = authenticate.IndexOf("service=\"") + serviceLength, serviceEnd = authenticate.IndexOf('"', serviceStart);
                if (serviceStart < serviceLength || serviceEnd < serviceLength)
                    throw new InvalidOperationException("Invalid www-authenticate header: " + authenticate);

                service = authenticate[serviceStart..serviceEnd];
            }

            string? token = null;
            // A token is requested only when the ping returned a challenge that set the realm.
            if (!string.IsNullOrEmpty(authenticateUrl))
            {
                try
                {
                    // Asks the realm for a token scoped to pulling this repository; the service
                    // value is appended exactly as it was received.
                    var auth = await this.CreateWebRequestAsync($"{authenticateUrl}?service={service}&scope=repository:{repositoryName}:pull").ConfigureAwait(false);
                    using var response = await auth.GetResponseAsync(cancellationToken).ConfigureAwait(false);
                    using var json = JsonDocument.Parse(response.GetResponseStream());
                    var jsonRoot = json.RootElement;
                    // The token comes from the JSON 'token' property. Any failure, including a
                    // missing property, is rethrown with the realm URL in the message.
                    token = jsonRoot.GetProperty("token").GetString();
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Error getting auth token from " + authenticateUrl + " - " + ex.Message, ex);
                }
            }

            string digest;
            try
            {
                // The manifest is requested by tag. The Accept header lists the OCI and Docker v2
                // manifest types, and the code reads a 'layers' array from the response.
                var manifest = await this.CreateWebRequestAsync($"https://{downloadUri.Host}:{port}/v2/{repositoryName}/manifests/{tag}").ConfigureAwait(false);
                if (!string.IsNullOrEmpty(token))
                    manifest.Headers.Add("Authorization", "Bearer " + token);
                manifest.Accept = "application/vnd.oci.image.manifest.v1+json,application/vnd.docker.distribution.manifest.v2+json";

                using var mresponse = await manifest.GetResponseAsync(cancellationToken).ConfigureAwait(false);
                using var mjson = JsonDocument.Parse(mresponse.GetResponseStream());

                var root = mjson.RootElement;
                // The first layer is taken as the chart archive; an empty layers array makes First
                // throw, which is reported by the catch below.
                var layers = root.GetProperty("layers").EnumerateArray().First();
                digest = layers.GetProperty("digest").GetString()!;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error getting digest from {downloadUri} - {ex.Message}", ex);
            }

            try
            {
                // The blob is fetched by digest with the same token and, as for HTTP, with
                // buffering and decompression off.
                var blob = await this.CreateWebRequestAsync($"https://{downloadUri.Host}:{port}/v2/{repositoryName}/blobs/{digest}").ConfigureAwait(false);
                if (!string.IsNullOrEmpty(token))
                    blob.Headers.Add("Authorization", "Bearer " + token);
                blob.Accept = "application/vnd.oci.image.manifest.v1+json,application/vnd.docker.distribution.manifest.v2+json";

                blob.AllowReadStreamBuffering = false;
                blob.AutomaticDecompression = DecompressionMethods.None;

                var response = await blob.GetResponseAsync(cancellationToken).ConfigureAwait(false);
                // When the registry reports a length, PositionStream is given it; otherwise it is
                // built from the stream alone.
                if (response.ContentLength > 0)
                    return new PositionStream(response.GetResponseStream(), response.ContentLength);
                else
                    return new PositionStream(response.GetResponseStream());
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error getting blob from {downloadUri} - {ex.Message}", ex);
            }

        }

        // Any scheme other than http, https or oci is rejected.
        throw new InvalidOperationException($"Unexpected download uri: {downloadUri}");
    }

    /// <summary>
    /// Fetches one chart version. On ArtifactHub it makes one API call that uses the group as the
    /// repository name; otherwise it scans the whole index.yaml for an equal PUrl. Returns null
    /// when nothing is found.
    /// </summary>
    public async Task<IHelmChart?> GetChartAsync(PackageVersionId purl, CancellationToken cancellationToken)
    {
        if (this.UseArtifactHubApi)
        {
            // The ArtifactHub package path needs the repository name, which is carried in the
            // group, so an ungrouped id cannot be looked up.
            if (purl.Name.Group == null)
                return null;

            // e.g. group stable, name app and version 1.0.0 give packages/helm/stable/app/1.0.0.
            var uri = $"packages/helm/{purl.Name.Group}/{purl.Name.Name}/{purl.Version}";

            using var response = await this.GetCachedResponseAsync(this.ResolveUrl(uri), cancellationToken).ConfigureAwait(false);
            using var stream = response.GetContentStream()!;

            var package = await JsonSerializer.DeserializeAsync(stream, HelmJsonContext.Default.ArtifactHubChart2, cancellationToken).ConfigureAwait(false);
            // A JSON null body counts as not found.
            if (package == null)
                return null;

            return new ArtifactHubChart(this, package);
        }

        // Without the API, the whole index is parsed on each call and the first chart whose PUrl
        // equals the id is returned.
        var charts = await this.GetChartsFromIndexYamlAsync(cancellationToken).ConfigureAwait(false);
        return charts.FirstOrDefault(c => c.PUrl == purl);
    }

    /// <summary>
    /// The static factory members let generic connector code construct this type through the
    /// interface.
    /// </summary>
    static HelmConnector IStandardConnector<IHelmChart, HelmConnector>.Create(string url, FeedType feedType) => new(url);
    static HelmConnector IStandardConnector<IHelmChart, HelmConnector>.Create(Data.Tables.Connectors data) => new(data);
    /// <summary>
    /// The interface download and lookup members forward to the public Helm-specific methods.
    /// </summary>
    Task<Stream?> IStandardConnector<IHelmChart, HelmConnector>.DownloadPackageAsync(IHelmChart package, CancellationToken cancellationToken) => this.DownloadChartAsync(package, cancellationToken);
    Task<IHelmChart?> IStandardConnector<IHelmChart, HelmConnector>.GetPackageAsync(PackageVersionId purl, CancellationToken cancellationToken) => this.GetChartAsync(purl, cancellationToken);

    /// <summary>
    /// Lists versions of one package in one of three ways: a single version via GetChartAsync, all
    /// versions from ArtifactHub's package endpoint, or matching entries from index.yaml.
    /// </summary>
    async IAsyncEnumerable<IHelmChart> IStandardConnector<IHelmChart, HelmConnector>.GetPackagesAsync(PackageNameId name, string? version, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Names excluded by the connector's include rules produce no results.
        if (!this.IsPackageIncluded(name.Name))
            yield break;

        if (version != null)
        {
            if (await this.GetChartAsync(new(name, version), cancellationToken).ConfigureAwait(false) is { } c)
                yield return c;
        }
        else if (this.UseArtifactHubApi && name.Group != null)
        {
            // Without a version, the package endpoint is queried; its available_versions list
            // yields one chart per version, each sharing the package-level metadata.
            var uri = "packages/helm/" + name.Group + "/" + name.Name;

            // Unlike GetChartAsync, this call joins the path to the connector URL with CombineUrls
            // rather than ResolveUrl.
            using var response = await this.GetCachedResponseAsync(CombineUrls(this.ConnectorUrl, uri), cancellationToken).ConfigureAwait(false);
            using var stream = response.GetContentStream()!;

            var package = await JsonSerializer.DeserializeAsync(stream, HelmJsonContext.Default.ArtifactHubChart2, cancellationToken).ConfigureAwait(false);
            // A missing versions list throws instead of yielding nothing.
            if (package?.AvailableVersions == null)
                throw new InvalidDataException("ArtifactHub API returned expected data; expected 'available_versions' array as root property.");

            foreach (var v in package.AvailableVersions)
                yield return new ArtifactHubChart(this, package, v);
        }
        else
        {
            // This branch also receives ArtifactHub ids without a group, for which
            // GetChartsFromIndexYamlAsync returns an empty list.
            var charts = await this.GetChartsFromIndexYamlAsync(cancellationToken).ConfigureAwait(false);

            // technically name is the YamlNode Key, not the contents of the "name:" entry within the chart.
            foreach (var c in charts)
            {
                // The name match is ordinal and case-sensitive.
                if (string.Equals(name.Name, c.Name))
                    yield return c;
            }
        }
    }
    /// <summary>
    /// Searches charts. On ArtifactHub, skip and maxCount go to the API as offset and limit. For
    /// index.yaml the query is an exact name filter, skip is not applied, and maxCount counts
    /// distinct chart names.
    /// </summary>
    async IAsyncEnumerable<IHelmChart> IStandardConnector<IHelmChart, HelmConnector>.SearchPackagesAsync(string? query, int? maxCount, int? skip, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Counts the distinct chart names seen; only the index.yaml branch uses it.
        int resultCount = 0;

        if (this.UseArtifactHubApi)
        {
            // The query is URL-encoded; a null skip or maxCount is written as an empty parameter
            // value.
            var uri = $"packages/search?offset={skip}&limit={maxCount}&facets=false&kind=0&sort=relevance&ts_query_web={System.Web.HttpUtility.UrlEncode(query)}";
            using var response = await this.GetCachedResponseAsync(CombineUrls(this.ConnectorUrl, uri), cancellationToken).ConfigureAwait(false);
            using var stream = response.GetContentStream()!;

            var packages = await JsonSerializer.DeserializeAsync(stream, HelmJsonContext.Default.ArtifactHubPackagesResponse, cancellationToken).ConfigureAwait(false)
                ?? throw new InvalidDataException("ArtifactHub API returned expected data; expected 'packages' array as root property.");

            // The returned page is yielded as is, with no further filtering.
            foreach (var p in packages.Packages)
                yield return new ArtifactHubChart(this, p);
        }
        else
        {
            // The set exists only when a limit is given, which is why the null-forgiving use below
            // is reached only then.
            var names = maxCount != null ? new HashSet<string>(StringComparer.OrdinalIgnoreCase) : null;

            var chart = await this.GetChartsFromIndexYamlAsync(cancellationToken).ConfigureAwait(false);

            // technically name is the YamlNode Key, not the contents of the "name:" entry within the chart.
            foreach (var c in chart)
            {
                // query, when given (not null or empty), must equal the chart name exactly and
                // case-sensitively; it is not a substring search.
                if (!string.IsNullOrEmpty(query) && !string.Equals(query, c.Name))
                    continue;

                // The counter advances only for a name not seen before, so further versions of a
                // counted chart still pass. Because the increment is postfix, maxCount 2 lets
                // three names through (0, 1 and 2 are not greater than 2), and the fourth new name
                // breaks.
                if (maxCount != null && names!.Add(c.Name) && resultCount++ > maxCount)
                    break;

                yield return c;
            }
        }
    }

    private static string CombineUrls(string url1, string url2)
    {
        if (url2.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url2.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            return url2;

        return $"{url1.AsSpan().TrimEnd('/')}/{url2.AsSpan().TrimStart('/')}";
    }

    /// <summary>
    /// Reads index.yaml through the connector's cached text reader and flattens each document's
    /// entries mapping into (chart key, version mapping) pairs. Documents whose root or entries
    /// value is not a mapping, and entries not holding a sequence, are skipped. Load reads the
    /// whole text up front, so the lazy query still works after the reader is disposed.
    /// </summary>
    private static async Task<IEnumerable<(string Name, YamlMappingNode Node)>> ParseIndexYamlAsync(Connector connector, string yamlUrl, CancellationToken cancellationToken)
    {
        using var reader = await connector.GetCachedTextReaderAsync(yamlUrl, true, cancellationToken).ConfigureAwait(false);
        
        var yaml = new YamlStream();
        yaml.Load(reader);

        return from doc in yaml.Documents
               where doc.RootNode is YamlMappingNode
               let root = doc.RootNode as YamlMappingNode
               let entries = root[new YamlScalarNode("entries")] as YamlMappingNode
               where entries is not null
               from entry in entries
               let entryNode = entry.Value as YamlSequenceNode
               where entryNode is not null
               let chartName = entry.Key.ToString()!
               from c in entryNode.Children.OfType<YamlMappingNode>()
               select (chartName, c);
    }

    /// <summary>
    /// One chart version from an index.yaml entry. The base reads chart metadata from the node, and
    /// this class adds the created time, sha256 digest and download urls. It serves as its own
    /// manifest and gives fixed values for metadata that index.yaml does not carry.
    /// </summary>
    private class IndexYamlChart : ChartYamlMetadata, IHelmChart
    {
        public IndexYamlChart(Connector connector, YamlMappingNode node):base(node)
        {
            this.Connector = connector;

            // An unparsable created value leaves Published null instead of failing.
            if (TryReadString(node, "created", out var created) && DateTimeOffset.TryParse(created, out var offset))
                this.Published = offset.UtcDateTime;

            // A 'sha256:' prefix is stripped before hex parsing, e.g. 'sha256:ab12' parses 'ab12';
            // a value without the prefix is parsed whole.
            if (TryReadString(node, "digest", out var digest))
                this.Digest = HexString.Parse(digest[(digest.StartsWith("sha256:") ? "sha256:".Length : 0)..]);

            // When the key is absent, Urls stays null: DownloadChartAsync then falls back to
            // DownloadUrl, or returns null in the ArtifactHub index.yaml lookup.
            if (TryReadStringList(node, "urls", out var urls))
                this.Urls = urls;
        }

        public IReadOnlyList<string>? Urls { get; }
        public HexString? Digest { get; }

        ChartYamlMetadata IHelmChart.Manifest => this;

        public Connector Connector { get; }
        public DateTime? Published { get; }

        bool? IStandardCanonicalPackageMetadata.AllowOverride => null;

        bool IStandardCanonicalPackageMetadata.Deprecated => false;
        string? IStandardCanonicalPackageMetadata.DeprecationReason => null;

        long? IStandardCanonicalPackageMetadata.Downloads => null;
        long? IStandardCanonicalPackageMetadata.Size => null;

        FeedPackageState IStandardCanonicalPackageMetadata.PackageState => FeedPackageState.Remote;

        PackageLicenseDeclaration IStandardCanonicalPackageMetadata.LicenseDeclaration => new PackageLicenseDeclaration.None();
        bool IStandardCanonicalPackageMetadata.Listed => true;
        /// <summary>
        /// OriginUrl is the connector URL for every chart.
        /// </summary>
        string IStandardCanonicalPackageMetadata.OriginUrl => this.Connector?.ConnectorUrl!;
        string? IStandardCanonicalPackageMetadata.PublishedBy => null;

        byte[]? IStandardCanonicalPackageMetadata.MD5 => null;
        byte[]? IStandardCanonicalPackageMetadata.SHA1 => null;
        /// <summary>
        /// SHA256 is the only hash reported, taken from the index digest.
        /// </summary>
        byte[]? IStandardCanonicalPackageMetadata.SHA256 => this.Digest?.ToByteArray();
        byte[]? IStandardCanonicalPackageMetadata.SHA512 => null;
        string? IStandardCanonicalPackageMetadata.IconUrl => null;
        Data.IPackageVersionTable? IStandardCanonicalPackageMetadata.LocalPackageInfo => null;
    }

    /// <summary>
    /// Chart read from an ArtifactHub repository's index.yaml. Its PUrl is rebuilt with the
    /// ArtifactHub repository name as group and keeps the name and version that the base parsed.
    /// </summary>
    private class IndexYamlChartFromArtifactHub : IndexYamlChart
    {
        public IndexYamlChartFromArtifactHub(Connector connector, YamlMappingNode node, string repositoryName) : base(connector, node)
        {
            this.PUrl = new PackageVersionId(new PackageNameId(FeedType.Helm, base.PUrl.Name.Name, repositoryName), base.PUrl.Version);
        }

        /// <summary>
        /// This overrides the base PUrl, which the constructor reads before replacing it.
        /// </summary>
        public override PackageVersionId PUrl { get; }
    }

    /// <summary>
    /// Chart built from ArtifactHub API JSON, combining package metadata with one version's number
    /// and timestamp; it has no manifest and reports no hashes.
    /// </summary>
    private sealed class ArtifactHubChart : IHelmChart
    {
        public ArtifactHubChart(Connector connector, ArtifactHubChart2 packageObj, ArtifactHubChartVersion? versionObj = null)
        {
            this.Connector = connector;
            // Without a separate version object, the version and publish time come from the package itself.
            versionObj ??= packageObj;

            // Repository name and URL are required because they become the group and the base for
            // downloads.
            if (packageObj.Repository.Name == null || packageObj.Repository.Url == null)
                throw new InvalidPackageException("ArtifactHub package missing required repository name and url properties.");

            // The purl version and the publish time come from versionObj.
            this.PUrl = new PackageVersionId(new PackageNameId(FeedType.Helm, packageObj.Name, packageObj.Repository.Name), versionObj.Version);
            // DownloadChartAsync derives the file URL or OCI URL from this value.
            this.RepositoryUrl = packageObj.Repository.Url;

            // The Markdown readme is preferred over the plain-text description; with neither,
            // Description stays null.
            if (packageObj.Readme != null)
            {
                this.Description = new FormattedText(packageObj.Readme, TextFormat.Markdown);
            }
            else if (packageObj.Description != null)
            {
                this.Description = new FormattedText(packageObj.Description, TextFormat.Text);
            }

            if (packageObj.License is not null)
                this.LicenseDeclaration = new PackageLicenseDeclaration.Spdx(packageObj.License);
            else
                this.LicenseDeclaration = new PackageLicenseDeclaration.None();
            this.Deprecated = packageObj.Deprecated;

            // ts is in Unix seconds and is converted to UTC; without it, Published stays null.
            if (versionObj.Ts is { } ts)
                this.Published = DateTimeOffset.FromUnixTimeSeconds(ts).UtcDateTime;

            // The icon URL is built from the logo image id on ArtifactHub's image path.
            if (packageObj.LogoImageId != null)
                this.IconUrl = "https://artifacthub.io/image/" + packageObj.LogoImageId;
        }
        public string RepositoryUrl { get; }

        /// <summary>
        /// The API gives no Chart.yaml metadata here, so Manifest is null.
        /// </summary>
        ChartYamlMetadata? IHelmChart.Manifest => null;

        public Connector Connector { get; }

        public bool Deprecated { get; }

        public FormattedText? Description { get; }

        public PackageLicenseDeclaration LicenseDeclaration { get; }

        public DateTime? Published { get; }

        public PackageVersionId PUrl { get; }

        public string? IconUrl { get; }

        bool? IStandardCanonicalPackageMetadata.AllowOverride => null;
        string? IStandardCanonicalPackageMetadata.DeprecationReason => null;
        long? IStandardCanonicalPackageMetadata.Downloads => null;
        long? IStandardCanonicalPackageMetadata.Size => null;
        FeedPackageState IStandardCanonicalPackageMetadata.PackageState => FeedPackageState.Remote;
        bool IStandardCanonicalPackageMetadata.Listed => true;
        string? IStandardCanonicalPackageMetadata.OriginUrl => this.Connector?.ConnectorUrl;
        string? IStandardCanonicalPackageMetadata.PublishedBy => null;

        byte[]? IStandardCanonicalPackageMetadata.MD5 => null;
        byte[]? IStandardCanonicalPackageMetadata.SHA1 => null;
        /// <summary>
        /// No hashes are reported for API charts, whereas index.yaml charts expose SHA256.
        /// </summary>
        byte[]? IStandardCanonicalPackageMetadata.SHA256 => null;
        byte[]? IStandardCanonicalPackageMetadata.SHA512 => null;
        Data.IPackageVersionTable? IStandardCanonicalPackageMetadata.LocalPackageInfo => null;
    }
}
