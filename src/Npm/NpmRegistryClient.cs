/*
 * Fetches JSON documents over HTTP from an npm-style registry. OpenText sends a GET that accepts
 * JSON, allows gzip, and sets a user agent carrying the assembly version. It returns a reader that
 * owns the response. DownloadJson parses that reader into a JObject and then disposes it. The
 * DownloadPackageMetadata overloads build the package URL and all lead into DownloadJson.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Privobex.AlreFen.Feeds.Npm;

namespace Privobex.AlreFen.Npm
{
    public static class NpmRegistryClient
    {
        public static TextReader OpenText(string url)
        {
            // Both null and empty URLs throw ArgumentNullException.
            if (string.IsNullOrEmpty(url))
                throw new ArgumentNullException("url");

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.AutomaticDecompression = DecompressionMethods.GZip;
            request.UserAgent = "alrefen/" + typeof(AlreFenConfig).Assembly.GetName().Version.ToString();
            request.Accept = "application/json";

            // The caller owns the returned reader and must dispose it, which also disposes the
            // response.
            var response = (HttpWebResponse)request.GetResponse();
            return new ResponseStreamReader(response);
        }
        public static JObject DownloadJson(string url)
        {
            using (var reader = OpenText(url))
            using (var json = new JsonTextReader(reader))
                return JObject.Load(json);
        }

        public static JObject DownloadPackageMetadata(string registryUrl, string packageName, string packageVersion)
        {
            if (string.IsNullOrEmpty(registryUrl))
                throw new ArgumentNullException("registryUrl");
            if (string.IsNullOrEmpty(packageName))
                throw new ArgumentNullException("packageName");

            // A slash is added only when missing. For example, "reg" with package "a" gives
            // "reg/a", and with version "1.0.0" gives "reg/a/1.0.0".
            string url = registryUrl;
            if (!url.EndsWith("/"))
                url += "/";

            url += Uri.EscapeUriString(packageName);
            // A null or empty version leaves out the version segment.
            if (!string.IsNullOrEmpty(packageVersion))
                url += "/" + Uri.EscapeUriString(packageVersion);

            return DownloadJson(url);
        }
        public static JObject DownloadPackageMetadata(string registryUrl, string packageName, NpmVersion packageVersion)
        {
            // A null NpmVersion becomes null, so no version segment is added.
            return DownloadPackageMetadata(registryUrl, packageName, packageVersion != null ? packageVersion.ToString() : null);
        }
        public static JObject DownloadPackageMetadata(string registryUrl, string packageName)
        {
            // The cast selects the string overload, since a bare null would match both the string
            // and NpmVersion overloads.
            return DownloadPackageMetadata(registryUrl, packageName, (string)null);
        }

        /// <summary>
        /// Disposing this reader also disposes the HTTP response it was built from.
        /// </summary>
        private sealed class ResponseStreamReader : StreamReader
        {
            private HttpWebResponse response;

            public ResponseStreamReader(HttpWebResponse response)
                : base(response.GetResponseStream(), System.Text.Encoding.UTF8)
            {
                this.response = response;
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);

                // The response is disposed only after the base reader has closed its stream.
                if (disposing && this.response != null)
                    ((IDisposable)this.response).Dispose();
            }
        }
    }
}
