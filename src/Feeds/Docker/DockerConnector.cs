/*
 * Reads repository names, tags, manifests and blobs from a remote Docker registry over its v2 HTTP
 * API. The constructor splits the connector URL into a registry root and a repository prefix, and
 * GetPath uses both to build each request path. Catalog, tag and manifest reads go through the
 * base class's cached text reader, while blob reads use GetDirectResponseAsync and are streamed.
 * That method also handles bearer-token challenges: on a 401 it fetches a token from the
 * advertised realm and retries once. Registry error bodies are turned into DockerException through
 * DockerException.TryThrow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using static Privobex.AlreFen.Data.Tables;
using Privobex.Web;
using Newtonsoft.Json;
using Privobex.AlreFen.Feeds;

namespace Privobex.AlreFen.Feeds.Docker
{
    /// <summary>
    /// Connects to an external or proxied Docker registry.
    /// </summary>
    public sealed class DockerConnector : Connector
    {
        /// <summary>
        /// Both constructors split the URL up front, so BaseUrl and RepositoryPrefix are fixed for
        /// the life of the connector.
        /// </summary>
        internal DockerConnector(Connectors data)
            : base(data)
        {
            (this.BaseUrl, this.RepositoryPrefix) = SplitConnectorUrl(this.ConnectorUrl);
        }
        internal DockerConnector(string url)
            :base(url, Privobex.AlreFen.Feeds.FeedType.Docker)
        {
            (this.BaseUrl, this.RepositoryPrefix) = SplitConnectorUrl(this.ConnectorUrl);
        }

        /// <summary>
        /// Gets a value indicating whether this registry connector is docker hub.
        /// </summary>
        public bool IsDockerHub => this.ConnectorUrl == "https://registry.hub.docker.com";
        /// <summary>
        /// Gets a value indicating whether the external registry allows repository listing (i.e. /v2/_catalog).
        /// </summary>
        public bool AllowDockerRepositoryListing => this.Config.AllowDockerRepositoryListing ?? false;
        /// <summary>
        /// Gets a value indicating whether the external registry expects "library/" to be the namespace of non-namespaced repositories.
        /// </summary>
        public bool NoLibraryPrefix => this.Config.NoLibraryPrefix ?? false;

        /// <summary>
        /// Registry root ending in "/v2/", without any path from the connector URL; every request
        /// URL starts with it.
        /// </summary>
        internal string BaseUrl { get; }
        /// <summary>
        /// Path part of the connector URL with a trailing slash (for example "a/b/"), or empty;
        /// GetPath prepends it to names and GetCatalogAsync strips it from catalog entries.
        /// </summary>
        internal string RepositoryPrefix { get; }

        /// <summary>
        /// Gets the repository names.
        /// </summary>
        /// <param name="searchTerm">The search term.</param>
        /// <returns>Repository names.</returns>
        public async Task<IList<DockerRepositoryName>> GetRepositoriesAsync(string searchTerm = null)
        {
            try
            {
                // The catalog is tried when listing is enabled, or when no web base URL is
                // configured and the connector URL starts with the base URL worked out from the
                // current request.
                if (this.AllowDockerRepositoryListing 
                    || (string.IsNullOrWhiteSpace(AlreFenConfig.Web.BaseUrl) && this.ConnectorUrl.ToLower().StartsWith(GetAlreFenBaseUrl()))
                )
                {
                    // Search is a case-insensitive substring match; a null or empty term keeps
                    // every catalog entry.
                    var catalog = (await this.GetCatalogAsync().ConfigureAwait(false)).Where(s => string.IsNullOrEmpty(searchTerm) || s.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) != -1);
                    return catalog.Select(DockerRepositoryName.Parse).ToList();
                }
            }
            catch
            {
            }

            // Reached when the catalog path is skipped or any part of it throws, since the catch
            // above discards the error.
            var repos = new List<DockerRepositoryName>();

            if (string.IsNullOrEmpty(searchTerm))
            {
                // Without a catalog there is nothing to enumerate, so an empty term yields an
                // empty list.
                return repos;
            }

            try
            {
                // The term is treated as an exact repository name and is returned only if the
                // registry reports at least one tag for it; any failure leaves the list empty.
                if ((await this.GetTagsAsync(DockerRepositoryName.Parse(searchTerm)))?.Count > 0)
                {
                    repos.Add(DockerRepositoryName.Parse(searchTerm));
                }
            }
            catch
            {
            }

            return repos;
        }
        /// <summary>
        /// Gets the tags of the named repository.
        /// </summary>
        /// <param name="repositoryName">Repository name.</param>
        /// <returns>Tag names.</returns>
        public async Task<IList<string>> GetTagsAsync(DockerRepositoryName repositoryName)
        {
            using (var reader = await this.GetCachedTextReaderAsync(this.BaseUrl + this.GetPath(repositoryName) + "/tags/list").ConfigureAwait(false))
            {
                // A missing "tags" field becomes an empty array, so callers never get null.
                return (JsonConvert.DeserializeObject<TagsListResponse>(await reader.ReadToEndAsync().ConfigureAwait(false))).Tags ?? Array.Empty<string>();
            }
        }
        /// <summary>
        /// Gets the named image manifest for the specified digest.
        /// </summary>
        /// <param name="repositoryName">Repository name.</param>
        /// <param name="digest">Repository digest (i.e. sha256:40e7f7b0...).</param>
        /// <returns>Docker manifest.</returns>
        public Task<DockerManifest> GetManifestAsync(DockerRepositoryName repositoryName, DockerDigest digest)
        {
            // The digest is formatted as "algorithm:hex" and then treated like a tag by the string
            // overload.
            return this.GetManifestAsync(repositoryName, digest.ToString());
        }

        /// <summary>
        /// Gets the named image manifest for the specified tag.
        /// </summary>
        /// <param name="repositoryName">Repository name.</param>
        /// <param name="tag">Tag, which can include digest.</param>
        /// <returns>Docker manifest.</returns>
        public async Task<DockerManifest> GetManifestAsync(DockerRepositoryName repositoryName, string tag)
        {
            // Digest references such as "sha256:..." are sent as they are so the colon survives,
            // while ordinary tags are URL-escaped.
            using (var reader = await this.GetCachedTextReaderAsync(this.BaseUrl + this.GetPath(repositoryName) + "/manifests/" + (tag.StartsWith("sha256:", StringComparison.OrdinalIgnoreCase) ? tag : Uri.EscapeDataString(tag))))
            {
                return DockerManifest.Load(reader);
            }
        }

        /// <summary>
        /// Gets the blob for the specified repository digest.
        /// </summary>
        /// <param name="repositoryName">Repository name.</param>
        /// <param name="digest">Repository digest (i.e. sha256:40e7f7b0...).</param>
        /// <returns>Blob stream.</returns>
        public async Task<Stream> GetBlobAsync(DockerRepositoryName repositoryName, DockerDigest digest)
        {
            // The media type is dropped; the caller owns the returned stream.
            var (stream, _) = await this.GetBlobAndMediaTypeAsync(repositoryName, digest).ConfigureAwait(false);
            return stream;
        }
        /// <summary>
        /// Gets the blob for the specified repository digest, and the media type from the remote server.
        /// </summary>
        /// <param name="repositoryName">Repository name.</param>
        /// <param name="digest">Repository digest (i.e. sha256:40e7f7b0...).</param>
        /// <returns>Blob stream and media type.</returns>
        public async Task<(Stream, string)> GetBlobAndMediaTypeAsync(DockerRepositoryName repositoryName, DockerDigest digest)
        {
            // Blobs skip the text cache and go through GetDirectResponseAsync, so they also get
            // the bearer-token retry.
            var response = await this.GetDirectResponseAsync(this.BaseUrl + this.GetPath(repositoryName) + "/blobs/" + Uri.EscapeUriString(digest.ToString()));
            // PositionStream is given the response's content length, and the response is handed to
            // DisposingStream together with the stream.
            return (new Privobex.IO.DisposingStream(new Privobex.IO.PositionStream(response.GetContentStream(), response.ContentLength), response), response.ContentType);
        }
        /// <summary>
        /// Every request from this connector, including the token request, goes through here.
        /// </summary>
        protected override async Task<HttpWebRequest> CreateWebRequestAsync(string url)
        {
            var req = await base.CreateWebRequestAsync(url).ConfigureAwait(false);
            // Lists every manifest format this connector accepts (manifest lists, signed v1, v2,
            // and OCI manifests and indexes), so the registry can answer with any of them instead
            // of a default format.
            req.Accept = string.Join(", ",
                "application/vnd.docker.distribution.manifest.list.v2+json",
                "application/vnd.docker.distribution.manifest.v1+prettyjws",
                "application/json",
                "application/vnd.oci.image.manifest.v1+json",
                "application/vnd.oci.image.index.v1+json",
                "application/vnd.docker.distribution.manifest.v2+json");
            // Turns off read buffering so large blob bodies are streamed rather than held in
            // memory.
            req.AllowReadStreamBuffering = false;
            return req;
        }
        protected async internal override Task<DirectResponse> GetDirectResponseAsync(string url, System.Threading.CancellationToken cancellationToken = default)
        {
            HttpWebResponse response = null;
            var req = await this.CreateWebRequestAsync(url).ConfigureAwait(false);
            try
            {
                // The common path: the first attempt succeeds and needs no authentication.
                return new DirectResponse((HttpWebResponse)await req.GetResponseAsync().ConfigureAwait(false));
            }
            catch (WebException wex) when ((response = wex.Response as HttpWebResponse) != null)
            {
                try
                {
                    // Only a 401 with a Bearer challenge gets a token retry; any other status goes
                    // straight to reading the error body.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        var authHeader = response.Headers[HttpResponseHeader.WwwAuthenticate];
                        if (authHeader?.StartsWith("Bearer realm=\"") == true)
                        {
                            // The header looks like Bearer realm="R",service="S",scope="P"; this
                            // strips the prefix so the text starts at R.
                            authHeader = authHeader.Substring("Bearer realm=\"".Length);
                            int end = authHeader.IndexOf('"');
                            if (end == -1) throw new InvalidOperationException("Invalid WWW-Authenticate header");

                            // The realm becomes the token URL; isFirst decides whether the first
                            // extra parameter starts with "?" or, when R already has a query, "&".
                            var authUrl = new StringBuilder(authHeader.Substring(0, end));
                            bool isFirst = !authUrl.ToString().Contains("?");
                            // Skips the realm and its closing quote, leaving
                            // ,service="S",scope="P".
                            authHeader = authHeader.Substring(authUrl.Length + 1);
                            while (authHeader.Length > 0)
                            {
                                // Each remaining parameter must start with a comma; otherwise the
                                // header is rejected and the InvalidOperationException escapes
                                // this method.
                                if (authHeader[0] != ',') throw new InvalidOperationException("Invalid WWW-Authenticate header");
                                authUrl.Append(isFirst ? "?" : "&");
                                isFirst = false;
                                int equals = authHeader.IndexOf('=');
                                if (authHeader[equals + 1] != '"') throw new InvalidOperationException("Invalid WWW-Authenticate header");
                                end = authHeader.IndexOf('"', equals + 2);
                                if (end == -1) throw new InvalidOperationException("Invalid WWW-Authenticate header");
                                // The name runs from after the comma to the "=", and the value
                                // sits between the quotes; both are escaped, so the example yields
                                // R?service=S&scope=P.
                                authUrl.Append(Uri.EscapeDataString(authHeader.Substring(1, equals - 1)));
                                authUrl.Append("=");
                                authUrl.Append(Uri.EscapeDataString(authHeader.Substring(equals + 2, end - equals - 2)));
                                // Moves past the closing quote, leaving the next ",name=\"value\""
                                // pair or an empty string that ends the loop.
                                authHeader = authHeader.Substring(end + 1);
                            }

                            string bearerToken;
                            // The token request is built by CreateWebRequestAsync like any other,
                            // and its JSON body is read to get the token.
                            using (var authResponse = await (await this.CreateWebRequestAsync(authUrl.ToString()).ConfigureAwait(false)).GetResponseAsync().ConfigureAwait(false))
                            {
                                bearerToken = JsonConvert.DeserializeObject<AccessTokenResponse>(
                                    await new StreamReader(authResponse.GetResponseStream()).ReadToEndAsync().ConfigureAwait(false)
                                    ).AccessToken;
                            }

                            // The retry is a fresh request to the same URL, with default
                            // credentials turned off and the token in the Authorization header.
                            var req2 = await this.CreateWebRequestAsync(url).ConfigureAwait(false);
                            req2.UseDefaultCredentials = false;
                            req2.Headers[HttpRequestHeader.Authorization] = "Bearer " + bearerToken;

                            // If the retry also fails, the catch below handles it; no second token
                            // is requested.
                            return new DirectResponse((HttpWebResponse)await req2.GetResponseAsync().ConfigureAwait(false));
                        }
                    }
                }
                catch (WebException wex2) when ((response = wex2.Response as HttpWebResponse) != null)
                {
                    // A web error from the token request or the retry replaces wex and response,
                    // so the status and body read below come from that later failure.
                    wex = wex2;
                }

                string body = null;
                try
                {
                    // Reading the error body is best-effort; if it fails, body stays null and no
                    // DockerException is attempted.
                    body = await new StreamReader(response.GetResponseStream()).ReadToEndAsync().ConfigureAwait(false);
                }
                catch { }

                // When the body holds a registry error list, TryThrow throws DockerException or
                // AggregateException; otherwise control falls through.
                if (!string.IsNullOrEmpty(body)) DockerException.TryThrow(wex, (int)response.StatusCode, body);

                // throw; rethrows the WebException caught first, not the reassigned wex.
                throw;
            }
        }

        private static (string BaseUrl, string RepositoryPrefix) SplitConnectorUrl(string url)
        {
            // A URL that is not absolute is used as it is, with "/v2/" appended and no prefix.
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return (url.TrimEnd('/') + "/v2/", string.Empty);

            var path = uri?.AbsolutePath?.Trim('/');
            if (!string.IsNullOrWhiteSpace(path))
                path += "/";

            return (uri.GetLeftPart(UriPartial.Authority) + "/v2/", path);
        }
        /// <summary>
        /// Returns the configured web base URL, or one built from the current request, without a
        /// trailing slash; with neither available the result is an empty string.
        /// </summary>
        private static string GetAlreFenBaseUrl()
        {
            var baseUrl = AlreFenConfig.Web.BaseUrl;
            if (string.IsNullOrEmpty(baseUrl))
            {
                var context = AhHttpContext.Current;
                var request = context?.Request;
                if (request != null)
                {
                    var url = request.Url;

                    // Forwarded headers take precedence over the request URL, so a proxy's public
                    // host, port and scheme are used when present.
                    var hostname = request.Headers["X-Forwarded-Host"];
                    var port = AH.ParseInt(request.Headers["X-Forwarded-Port"]);
                    var scheme = request.Headers["X-Forwarded-Proto"];

                    // Without a forwarded port, the request's port is kept only when no forwarded
                    // host is given and the port is not the scheme's default; -1 leaves the port
                    // out.
                    var uri = new UriBuilder(AH.CoalesceString(scheme, url.Scheme), AH.CoalesceString(hostname, url.Host), port ?? (string.IsNullOrEmpty(hostname) && !url.IsDefaultPort ? url.Port : -1));
                    if (uri.Uri.IsDefaultPort) uri.Port = -1;
                    baseUrl = uri.ToString();

                    if (!baseUrl.EndsWith("/"))
                        baseUrl += "/";
                }
                else
                    baseUrl = "/";
            }
            else
            {
                baseUrl = baseUrl.TrimEnd('/') + '/';
            }
            return baseUrl.TrimEnd('/');
        }

        private async Task<string[]> GetCatalogAsync()
        {
            using (var reader = await this.GetCachedTextReaderAsync(this.BaseUrl + "_catalog").ConfigureAwait(false))
            {
                // Only entries under RepositoryPrefix are kept, with the prefix removed; an empty
                // prefix keeps every entry unchanged.
                return ((JsonConvert.DeserializeObject<CatalogResponse>(await reader.ReadToEndAsync().ConfigureAwait(false))).Repositories ?? Array.Empty<string>())
                    .Where(r => r.StartsWith(this.RepositoryPrefix))
                    .Select(r => r.Substring(this.RepositoryPrefix.Length))
                    .ToArray();
            }
        }
        /// <summary>
        /// Builds the "namespace/repository" segment placed after BaseUrl in every request path.
        /// </summary>
        private string GetPath(DockerRepositoryName repositoryName)
        {
            if (!string.IsNullOrEmpty(this.RepositoryPrefix))
            {
                // With prefix "a/b/", nginx becomes namespace "a/b" and x/nginx becomes namespace
                // "a/b/x".
                repositoryName = string.IsNullOrEmpty(repositoryName.Namespace)
                    ? new DockerRepositoryName(this.RepositoryPrefix.TrimEnd('/'), repositoryName.Repository)
                    : new DockerRepositoryName(this.RepositoryPrefix + repositoryName.Namespace, repositoryName.Repository);
            }

            // Normally an empty namespace becomes "library", so nginx maps to library/nginx; the
            // NoLibraryPrefix setting turns this off.
            if (this.NoLibraryPrefix && string.IsNullOrEmpty(repositoryName.Namespace))
            {
                if (string.IsNullOrEmpty(this.RepositoryPrefix))
                    return Uri.EscapeUriString(repositoryName.Repository);
                else
                    return this.RepositoryPrefix.TrimEnd('/') + repositoryName.Repository;
            }
            else
            {
                return Uri.EscapeUriString(AH.CoalesceString(repositoryName.Namespace, "library")) + "/" + Uri.EscapeUriString(repositoryName.Repository);
            }
        }

        /// <summary>
        /// Token endpoints may return the token under "access_token" or under "token"; the first is
        /// preferred.
        /// </summary>
        private sealed class AccessTokenResponse
        {
            [JsonIgnore]
            public string AccessToken => this.Access_Token ?? this.Token ?? throw new InvalidOperationException("Response from authentication endpoint did not contain a token.");
            [JsonProperty("access_token")]
            public string Access_Token { get; set; }
            [JsonProperty("token")]
            public string Token { get; set; }
        }
        private sealed class CatalogResponse
        {
            [JsonProperty("repositories")]
            public string[] Repositories { get; set; }
        }
        private sealed class TagsListResponse
        {
            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("tags")]
            public string[] Tags { get; set; }
        }
    }
}
