/*
 * Carries the fields of a Docker image's JSON description for Json.NET, mapping each JSON key to a
 * typed property and keeping the config section as raw JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#nullable enable

namespace Privobex.AlreFen.Feeds.Docker
{
    public sealed class DockerImageDetails
    {
        [JsonProperty("id")]
        public HexString Id { get; set; }
        [JsonProperty("parent")]
        public HexString Parent { get; set; }
        [JsonProperty("created")]
        public DateTimeOffset Created { get; set; }
        [JsonProperty("author")]
        public string? Author { get; set; }
        [JsonProperty("architecture")]
        public string? Architecture { get; set; }
        [JsonProperty("os")]
        public string? OS { get; set; }
        /// <summary>
        /// The JSON key here is Size with a capital S, unlike the lowercase keys of the other
        /// properties.
        /// </summary>
        [JsonProperty("Size")]
        public long Size { get; set; }
        [JsonProperty("config")]
        public JObject? Config { get; set; }
    }
}
