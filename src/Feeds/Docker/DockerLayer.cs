/*
 * Describes one content blob referenced by a manifest (media type, digest, optional size and URLs)
 * and builds it from a manifest JSON entry.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;

#nullable enable

namespace Privobex.AlreFen.Feeds.Docker
{
    [Serializable]
    public sealed class DockerLayer
    {
        public DockerLayer(string? mediaType, DockerDigest digest, long? size = null, params string[] urls)
        {
            this.MediaType = mediaType;
            this.Digest = digest;
            this.Size = size;
            // A null urls array becomes an empty collection, so Urls is never null.
            this.Urls = Array.AsReadOnly(urls ?? []);
        }

        public string? MediaType { get; }
        public DockerDigest Digest { get; }
        public long? Size { get; }
        public ReadOnlyCollection<string> Urls { get; }

        public static implicit operator DockerDigest(DockerLayer layer) => layer.Digest;

        /// <summary>
        /// Reads mediaType and digest as required properties, while an absent size or urls stays
        /// null; the constructor turns null urls into an empty collection.
        /// </summary>
        internal static DockerLayer Parse(JObject obj)
        {
            var mediaType = (string?)obj.Property("mediaType")!.Value;
            var digest = DockerDigest.Parse((string)obj.Property("digest")!.Value!);
            var size = (long?)obj.Property("size")?.Value;
            var urls = ((JArray?)(JContainer?)obj.Property("urls")?.Value)?.Values<string>().ToArray();

            return new DockerLayer(mediaType, digest, size!, urls!);
        }
    }
}
