/*
 * Fetches JSON from an npm registry over HTTP with gzip decompression. OpenTextAsync and
 * DownloadJsonAsync handle arbitrary URLs with optional basic credentials. The
 * DownloadPackageMetadataAsync overloads split a package name into scope and name and hand off to
 * GetRemotePackageMetadataAsync. That method builds one of two URL shapes depending on whether a
 * scope is present, and turns a request or parse failure into a null result instead of an
 * exception.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Privobex.Documentation;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.Feeds.Npm
{
    public static class NpmRegistryClient
    {
        public static async Task<TextReader> OpenTextAsync(string url, Connectors connector = null)
        {
            if (string.IsNullOrEmpty(url))
                throw new ArgumentNullException(nameof(url));

            var request = WebRequest.CreateHttp(url);
            request.AutomaticDecompression = DecompressionMethods.GZip;
            // User agent carries the running AlreFen assembly version.
            request.UserAgent = "alrefen/" + typeof(AlreFenConfig).Assembly.GetName().Version.ToString();
            request.Accept = "application/json";
            
            if (connector != null)
            {
                // Password bytes are stored bitwise-inverted, and each one is flipped back,
                // writing into the same array the connector returned, before being read as UTF-8.
                // An empty or missing password sends no credentials.
                var password = connector.Password_Bytes ?? new byte[0];
                for (int i = 0; i < password.Length; i++)
                    password[i] = (byte)~password[i];

                if (password.Length != 0)
                    request.Credentials = new NetworkCredential(connector.User_Name, Encoding.UTF8.GetString(password));
            }

            var response = await request.GetResponseAsync().ConfigureAwait(false);

            // The returned reader owns the response and disposes it along with itself, so callers
            // must dispose the reader to release the connection.
            return new ResponseStreamReader((HttpWebResponse)response);
        }
        public static async Task<JObject> DownloadJsonAsync(string url, Connectors connector = null)
        {
            // Disposing the JSON reader and the text reader here closes the HTTP response through
            // ResponseStreamReader.
            using (var stream = await OpenTextAsync(url, connector).ConfigureAwait(false))
            using (var reader = new JsonTextReader(stream))
                return JObject.Load(reader);
        }
        public static Task<JObject> DownloadPackageMetadataAsync(string registryUrl, string packageName, string packageVersion)
        {
            if (string.IsNullOrEmpty(registryUrl))
                throw new ArgumentNullException(nameof(registryUrl));
            if (string.IsNullOrEmpty(packageName))
                throw new ArgumentNullException(nameof(packageName));

            // This method is not async, so any exception from parsing the name is not caught and
            // reaches the caller directly.
            var id = NpmPackageId.Parse(packageName);
            return GetRemotePackageMetadataAsync(registryUrl, id.Scope, id.Name, packageVersion);
        }
        public static Task<JObject> DownloadPackageMetadataAsync(string registryUrl, string packageName, NpmVersion packageVersion)
        {
            return DownloadPackageMetadataAsync(registryUrl, packageName, packageVersion?.ToString());
        }
        public static Task<JObject> DownloadPackageMetadataAsync(string registryUrl, string packageName)
        {
            return DownloadPackageMetadataAsync(registryUrl, packageName, (string)null);
        }

        private async static Task<JObject> GetRemotePackageMetadataAsync(string registryUrl, string packageScope, string packageName, string packageVersion)
        {
            // Unscoped packages fetch registry/name or registry/name/version and return the whole
            // document; the version goes into the URL rather than being matched locally.
            if (string.IsNullOrEmpty(packageScope))
            {
                var withoutScopeUrl = registryUrl;
                if (!withoutScopeUrl.EndsWith("/"))
                    withoutScopeUrl += "/";
                withoutScopeUrl += Uri.EscapeUriString(packageName);
                if (packageVersion != null)
                    withoutScopeUrl += "/" + Uri.EscapeUriString(packageVersion);

                try
                {
                    var request = WebRequest.CreateHttp(withoutScopeUrl);
                    request.AutomaticDecompression = DecompressionMethods.GZip;
                    var response = await request.GetResponseAsync().ConfigureAwait(false);
                    using (var responseStream = (HttpWebResponse)response)
                    using (var stream = responseStream.GetResponseStream())
                    using (var reader = new StreamReader(stream, PrivobexLib.UTF8Encoding))
                    using (var jsonReader = new Newtonsoft.Json.JsonTextReader(reader))
                    {
                        return JObject.Load(jsonReader);
                    }
                }
                catch
                {
                    // Any failure, including an HTTP error status or invalid JSON, yields null.
                    return null;
                }
            }

            var url = registryUrl;
            if (!url.EndsWith("/"))
                url += "/";
            if (!string.IsNullOrEmpty(packageScope))
                url += "@" + Uri.EscapeDataString(packageScope + '/');
            url += Uri.EscapeUriString(packageName);
            try
            {
                var request = WebRequest.CreateHttp(url);
                request.AutomaticDecompression = DecompressionMethods.GZip;
                var response = await request.GetResponseAsync().ConfigureAwait(false);
                using (var responseStream = (HttpWebResponse)response)
                using (var stream = responseStream.GetResponseStream())
                using (var reader = new StreamReader(stream, PrivobexLib.UTF8Encoding))
                using (var jsonReader = new Newtonsoft.Json.JsonTextReader(reader))
                {
                    // Scoped packages fetch the full document and pick the entry under "versions"
                    // whose key parses to a version equal to the requested one. The requested
                    // version is parsed inside the try, so a parse failure also ends in null.
                    var json = JObject.Load(jsonReader);
                    var versions = json.Property("versions");
                    if (versions != null)
                    {
                        var versionsObject = versions.Value as JObject;
                        if (versionsObject != null)
                        {
                            var parsedPackageVersion = NpmVersion.Parse(packageVersion);
                            foreach (var pv in versionsObject.Properties())
                            {
                                var version = NpmVersion.TryParse(pv.Name);
                                if (version == parsedPackageVersion)
                                    return (JObject)pv.Value;
                            }
                        }
                    }
                }
            }
            catch
            {
                return null;
            }

            // Reached when "versions" is missing, is not an object, or has no matching key.
            return null;
        }

        /// <summary>
        /// A StreamReader over an HTTP response body that also disposes the response after the base
        /// reader is disposed.
        /// </summary>
        private sealed class ResponseStreamReader : StreamReader
        {
            HttpWebResponse response;

            public ResponseStreamReader(HttpWebResponse response) 
                : base(response.GetResponseStream(), PrivobexLib.UTF8Encoding)
            {
                this.response = response;
            }
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing && response != null)
                    response.Dispose();
            }
        }
    }
}
