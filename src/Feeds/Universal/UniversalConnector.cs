/*
 * Talks to a remote universal package feed over HTTP on behalf of a connector, turning its JSON
 * endpoints into package and version objects. Each query builds a relative URL with escaped group,
 * name and version parameters. GetResponseAsync joins that URL to ConnectorUrl and reads it
 * through the base class's cached text reader, and the JSON is parsed with isLocal removed.
 * Results are screened through IsPackageIncluded so the connector's allow and deny filters apply,
 * and single lookups are screened before any request is made. A 404 yields null or an empty list,
 * while downloads and the package count use CreateRequest directly.
 */
using System.Net;
using System.Text;
using static Privobex.AlreFen.Data.Tables;
using Privobex.UPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.Feeds.Universal
{
    public sealed class UniversalConnector : Connector
    {
        public UniversalConnector(string connectorUrl)
            : base(connectorUrl, AlreFenFeedType.Universal)
        {
        }
        public UniversalConnector(Data.Tables.Connectors connector)
            : base(connector)
        {
        }

        public async Task<UniversalPackageInfo?> TryGetPackageAsync(string groupName, string packageName)
        {
            // Filtered-out packages are answered without a request, exactly as if they did not
            // exist.
            if (!this.IsPackageIncluded(groupName, packageName))
                return null;

            // With group g and name n the URL is packages?group=g&name=n; with no group it is just
            // packages?name=n.
            var url = new StringBuilder("packages?");
            if (!string.IsNullOrEmpty(groupName))
            {
                url.Append("group=");
                url.Append(Uri.EscapeDataString(groupName));
                url.Append('&');
            }
            url.Append("name=");
            url.Append(Uri.EscapeDataString(packageName));

            try
            {
                using var response = await this.GetResponseAsync(url.ToString()).ConfigureAwait(false);
                var json = JObject.Load(new JsonTextReader(response));
                // The remote package's isLocal flag is dropped before the object is built, as in
                // the list queries below.
                json.Remove("isLocal");

                return new UniversalPackageInfo.Remote(json);
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }
        public async Task<UniversalPackageVersionInfo?> TryGetPackageVersionAsync(string groupName, string packageName, UniversalPackageVersion packageVersion)
        {
            if (!this.IsPackageIncluded(groupName, packageName))
                return null;

            var url = new StringBuilder("versions?");
            if (!string.IsNullOrEmpty(groupName))
            {
                url.Append("group=");
                url.Append(Uri.EscapeDataString(groupName));
                url.Append('&');
            }
            url.Append("name=");
            url.Append(Uri.EscapeDataString(packageName));
            url.Append("&version=");
            // The version is sent in its unique string form, escaped as a single data value.
            url.Append(Uri.EscapeDataString(packageVersion.ToUniqueString()));

            try
            {
                using var response = await this.GetResponseAsync(url.ToString()).ConfigureAwait(false);
                var json = JObject.Load(new JsonTextReader(response));
                json.Remove("isLocal");

                return new UniversalPackageVersionInfo(json, this, false, false, true, null);
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }
        public async Task<IList<UniversalPackageVersionInfo>> TryGetPackageVersionsAsync(string groupName, string? packageName)
        {
            // The filter is checked up front only when a name is given. With no name, the request
            // lists every version of the group, or of the whole feed, and each result is filtered
            // below.
            if (!string.IsNullOrEmpty(packageName) && !this.IsPackageIncluded(groupName, packageName))
                return Array.Empty<UniversalPackageVersionInfo>();

            var url = new StringBuilder("versions");
            // delim switches to & after the first parameter. Group g alone gives versions?group=g,
            // group g with name n gives versions?group=g&name=n, and neither gives plain versions.
            char delim = '?';

            if (!string.IsNullOrEmpty(groupName))
            {
                url.Append(delim);
                url.Append("group=");
                url.Append(Uri.EscapeDataString(groupName));
                delim = '&';
            }

            if (!string.IsNullOrEmpty(packageName))
            {
                url.Append(delim);
                url.Append("name=");
                url.Append(Uri.EscapeDataString(packageName));
            }

            try
            {
                using var response = await this.GetResponseAsync(url.ToString()).ConfigureAwait(false);
                var json = JArray.Load(new JsonTextReader(response));

                var versions = new List<UniversalPackageVersionInfo>(json.Count);
                foreach (JObject pkgJson in json)
                {
                    pkgJson.Remove("isLocal");
                    var version = new UniversalPackageVersionInfo(pkgJson, this, false, false, true, null);
                    // Each result is screened by its own group and name, because a group-wide or
                    // feed-wide listing can return packages the filters exclude.
                    if (this.IsPackageIncluded(version.Group, version.Name))
                        versions.Add(version);
                }

                return versions;
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                return Array.Empty<UniversalPackageVersionInfo>();
            }
        }

        public async Task<IList<UniversalPackageInfo>> SearchAsync(string searchTerm)
        {
            // Blank or whitespace-only terms return no results without contacting the feed.
            if (string.IsNullOrWhiteSpace(searchTerm))
                return Array.Empty<UniversalPackageInfo>();

            var url = "search?term=" + Uri.EscapeDataString(searchTerm);

            try
            {
                using var response = await this.GetResponseAsync(url.ToString()).ConfigureAwait(false);
                var json = JArray.Load(new JsonTextReader(response));

                var results = new List<UniversalPackageInfo>(json.Count);
                foreach (JObject pkgJson in json)
                {
                    // remove query-specific isLocal because it's confusing
                    pkgJson.Remove("isLocal");
                    var package = new UniversalPackageInfo.Remote(pkgJson);
                    if (this.IsPackageIncluded(package.Group, package.Name))
                        results.Add(package);
                }

                return results;
            }
            catch
            {
                return Array.Empty<UniversalPackageInfo>();
            }
        }

        public async Task<IList<UniversalPackageInfo>> GetPopularPackagesAsync(int? count)
        {
            var url = new StringBuilder("packages");

            // A null count sends plain packages with no query string; a count of 20 sends
            // packages?count=20.
            if (count != null)
            {
                url.Append("?count=");
                url.Append(count.ToString());
            }
            try
            {
                using var response = await this.GetResponseAsync(url.ToString()).ConfigureAwait(false);
                var json = JArray.Load(new JsonTextReader(response));

                var results = new List<UniversalPackageInfo>(json.Count);
                foreach (JObject pkgJson in json)
                {
                    // remove query-specific isLocal because it's confusing
                    pkgJson.Remove("isLocal");
                    var package = new UniversalPackageInfo.Remote(pkgJson);
                    if (this.IsPackageIncluded(package.Group, package.Name))
                        results.Add(package);
                }

                return results;
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                return Array.Empty<UniversalPackageInfo>();
            }
        }

        public async Task<IList<UniversalPackageInfo>> GetPackagesByGroupAsync(string groupName, int? count)
        {
            // The group is always sent, escaped, so group g with count 5 gives
            // packages?group=g&count=5.
            var url = new StringBuilder("packages?group=" + Uri.EscapeDataString(groupName));

            if (count != null)
            {
                url.Append("&count=");
                url.Append(count.ToString());
            }
            try
            {
                using var response = await this.GetResponseAsync(url.ToString()).ConfigureAwait(false);
                var json = JArray.Load(new JsonTextReader(response));

                var results = new List<UniversalPackageInfo>(json.Count);
                foreach (JObject pkgJson in json)
                {
                    // remove query-specific isLocal because it's confusing
                    pkgJson.Remove("isLocal");
                    var package = new UniversalPackageInfo.Remote(pkgJson);
                    if (this.IsPackageIncluded(package.Group, package.Name))
                        results.Add(package);
                }

                return results;
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                return Array.Empty<UniversalPackageInfo>();
            }
        }

        public async Task<Stream?> OpenPackageAsync(string groupName, string packageName, UniversalPackageVersion packageVersion)
        {
            // The download path puts each part in its own segment: download/g/n/version, or
            // download/n/version when the group is empty.
            var uri = new StringBuilder("download/");
            if (!string.IsNullOrEmpty(groupName))
            {
                uri.Append(Uri.EscapeUriString(groupName));
                uri.Append('/');
            }
            uri.Append(Uri.EscapeDataString(packageName));
            uri.Append('/');
            uri.Append(Uri.EscapeDataString(packageVersion.ToUniqueString()));

            try
            {
                // The body is read as bytes through a direct request rather than through the
                // cached text reader.
                using var response = await CreateRequest(uri.ToString()).GetResponseAsync().ConfigureAwait(false);
                using var stream = response.GetResponseStream();
                // The temporary stream is sized from Content-Length when the server reports a
                // positive length. A missing length (-1) or a zero length falls back to 1024 *
                // 1024 = 1,048,576 bytes.
                var tempStream = Privobex.IO.TemporaryStream.Create(response.ContentLength > 0 ? response.ContentLength : 1024 * 1024);
                await stream.CopyToAsync(tempStream).ConfigureAwait(false);
                // The stream is rewound so the caller reads from the start. The caller owns and
                // disposes the returned stream, while the response and network stream are disposed
                // here.
                tempStream.Position = 0;
                return tempStream;
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        public override async Task<long?> GetPackageCountAsync()
        {
            // There is no 404 handling here, so any request or parse failure propagates. The count
            // is read from the packageCount property of the info document.
            using var response = await CreateRequest("info").GetResponseAsync().ConfigureAwait(false);
            using var stream = response.GetResponseStream();
            using var reader = new StreamReader(stream, PrivobexLib.UTF8Encoding);
            var json = JObject.Load(new JsonTextReader(reader));
            return (long?)json.Property("packageCount");
        }

        private Task<TextReader> GetResponseAsync(string relativeUrl)
        {
            // The base URL gets exactly one trailing slash and the relative part loses its leading
            // slashes, so base a/b and /packages join as a/b/packages.
            var url = this.ConnectorUrl;
            if (!url.EndsWith("/"))
                url += "/";

            url += relativeUrl.TrimStart('/');

            return this.GetCachedTextReaderAsync(url);
        }
        private HttpWebRequest CreateRequest(string relativeUrl)
        {
            var url = this.ConnectorUrl;
            if (!url.EndsWith("/"))
                url += "/";

            url += relativeUrl.TrimStart('/');
            var request = WebRequest.CreateHttp(url);
            request.UserAgent = $"AlreFen/{typeof(AlreFenConfig).Assembly.GetName().Version} ({Environment.OSVersion})";
            // Basic authentication is sent only when a user name is set and the password is
            // non-null; otherwise the process's default credentials are used.
            if (!string.IsNullOrEmpty(this.UserName) && this.Password != null)
                request.Headers.Add(HttpRequestHeader.Authorization, "Basic " + this.GetBasicAuthToken());
            else
                request.UseDefaultCredentials = true;

            // Timeout is converted to whole milliseconds, and gzip responses are decompressed
            // automatically.
            request.Timeout = (int)this.Timeout.TotalMilliseconds;
            request.AutomaticDecompression = DecompressionMethods.GZip;

            return request;
        }

        /// <summary>
        /// Filters are matched against the bare name unless some allow or deny filter contains a
        /// slash; in that case grouped packages are matched as group/name. Group tools with name
        /// zip is tested as zip normally, but as tools/zip once any filter has a slash. Packages
        /// without a group always test the bare name.
        /// </summary>
        public bool IsPackageIncluded(string? group, string name)
        {
            if (string.IsNullOrEmpty(group))
                return this.IsPackageIncluded(name);

            if (this.AllowFilters.Any(f => f.Contains('/')) || this.DenyFilters.Any(f => f.Contains('/')))
                return this.IsPackageIncluded(group + '/' + name);
            else
                return this.IsPackageIncluded(name);
        }
    }
}
