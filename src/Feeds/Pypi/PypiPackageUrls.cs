/*
 * Maps a JSON object giving a package's download and homepage links.
 */
using Newtonsoft.Json;

namespace Privobex.AlreFen.Feeds.Pypi
{
    [JsonObject]
    public sealed class PypiPackageUrls
    {
        [JsonProperty("download")]
        public string Download { get; set; }
        [JsonProperty("homepage")]
        public string Homepage { get; set; }
    }
}
