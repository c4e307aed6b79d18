/*
 * Queries a Docker registry through its v1 HTTP API, one blocking request per call. Each public
 * method builds a URL from the base address fixed in the constructor, asks for JSON, and reads the
 * body with Json.NET into image ids, tag maps or image metadata; the layer method instead returns
 * the raw response stream. The methods share no state beyond the base address, so a caller can,
 * for example, resolve a tag to an id, walk that image's ancestry, then fetch each layer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.Feeds.Docker
{
    public sealed class DockerRegistryClient
    {
        public DockerRegistryClient(string registryUrl)
        {
            // Whitespace-only input is rejected too, with the same ArgumentNullException.
            if (string.IsNullOrWhiteSpace(registryUrl))
                throw new ArgumentNullException("registryUrl");

            this.RegistryUrl = registryUrl.TrimEnd('/');
        }

        public string RegistryUrl { get; private set; }

        /// <summary>
        /// The caller owns the returned stream and must dispose it. The layer body is not buffered
        /// here, so large layers can be streamed straight to their destination.
        /// </summary>
        public Stream GetImageLayer(DockerImageId imageId)
        {
            if (imageId == null)
                throw new ArgumentNullException("imageId");

            var request = (HttpWebRequest)WebRequest.Create(this.RegistryUrl + "/v1/images/" + imageId.ToString() + "/layer");
            request.Accept = "application/json";
            request.ContentType = "application/json";

            // GetResponse throws a WebException for error status codes, so a missing image
            // surfaces as an exception, not as an empty stream.
            return ((HttpWebResponse)request.GetResponse()).GetResponseStream();
        }
        public DockerImage GetImageLayerMetadata(DockerImageId imageId)
        {
            if (imageId == null)
                throw new ArgumentNullException("imageId");

            var request = (HttpWebRequest)WebRequest.Create(this.RegistryUrl + "/v1/images/" + imageId.ToString() + "/json");
            request.Accept = "application/json";
            request.ContentType = "application/json";

            using (var response = (HttpWebResponse)request.GetResponse())
            using (var rs = response.GetResponseStream())
            using (var sr = new StreamReader(rs, Encoding.UTF8))
            using (var json = new Newtonsoft.Json.JsonTextReader(sr))
            {
                // The body becomes the image JSON, and the size comes separately from the
                // X-Docker-Size header. A missing or non-numeric header gives a null size rather
                // than an error.
                return new DockerImage(JObject.Load(json), TryParseInt64(response.Headers["X-Docker-Size"]));
            }
        }
        public System.Collections.ObjectModel.ReadOnlyCollection<DockerImageId> GetImageAncestry(DockerImageId imageId)
        {
            if (imageId == null)
                throw new ArgumentNullException("imageId");

            var request = (HttpWebRequest)WebRequest.Create(this.RegistryUrl + "/v1/images/" + imageId.ToString() + "/ancestry");
            request.Accept = "application/json";
            request.ContentType = "application/json";

            using (var response = (HttpWebResponse)request.GetResponse())
            using (var rs = response.GetResponseStream())
            using (var sr = new StreamReader(rs, Encoding.UTF8))
            using (var json = new Newtonsoft.Json.JsonTextReader(sr))
            {
                // The response is a JSON array of id strings. Each one is parsed in response order
                // and returned as a read-only list.
                return JArray.Load(json).Select(o => DockerImageId.Parse((string)o)).ToList().AsReadOnly();
            }
        }

        public IDictionary<string, DockerImageId> GetRepositoryTags(string repositoryNamespace, string repositoryName)
        {
            if (string.IsNullOrWhiteSpace(repositoryName))
                throw new ArgumentNullException("repositoryName");

            string url = this.RegistryUrl + "/v1/repositories/";
            // The namespace is optional. When it is blank, the URL is just
            // /v1/repositories/{name}/tags with no namespace segment.
            if (!string.IsNullOrWhiteSpace(repositoryNamespace))
                url += Uri.EscapeUriString(repositoryNamespace) + "/";
            url += Uri.EscapeUriString(repositoryName) + "/tags";

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Accept = "application/json";
            request.ContentType = "application/json";

            using (var response = (HttpWebResponse)request.GetResponse())
            using (var rs = response.GetResponseStream())
            using (var sr = new StreamReader(rs, Encoding.UTF8))
            using (var json = new Newtonsoft.Json.JsonTextReader(sr))
			{
                // Each property of the returned object maps a tag name to its image id string,
                // which is parsed into the dictionary value.
                return JObject.Load(json).Properties().ToDictionary(p => p.Name, p => DockerImageId.Parse((string)p));
            }
        }
        public DockerImageId GetImageIdForTag(string repositoryNamespace, string repositoryName, string tag)
        {
            if (string.IsNullOrWhiteSpace(repositoryName))
                throw new ArgumentNullException("repositoryName");
            if (string.IsNullOrWhiteSpace(tag))
                throw new ArgumentNullException("tag");

            string url = this.RegistryUrl + "/v1/repositories/";
            if (!string.IsNullOrWhiteSpace(repositoryNamespace))
                url += Uri.EscapeUriString(repositoryNamespace) + "/";
            url += Uri.EscapeUriString(repositoryName) + "/tags/" + Uri.EscapeUriString(tag);

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Accept = "application/json";
            request.ContentType = "application/json";

            using (var response = (HttpWebResponse)request.GetResponse())
            using (var rs = response.GetResponseStream())
            using (var sr = new StreamReader(rs, Encoding.UTF8))
            using (var json = new Newtonsoft.Json.JsonTextReader(sr))
            {
                // Here the body is a single JSON string holding the image id, not an object.
                return DockerImageId.Parse((string)JToken.Load(json));
            }
        }

        /// <summary>
        /// Returns null for blank or unparsable text instead of throwing. For example, "1024" gives
        /// 1024, and "abc" or "" gives null.
        /// </summary>
        private static long? TryParseInt64(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return null;

            long i;
            if (long.TryParse(s, out i))
                return i;

            return null;
        }
    }
}
