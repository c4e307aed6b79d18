using Newtonsoft.Json;

namespace Privobex.AlreFen.Feeds.Pypi
{
    /// <summary>
    /// The "info" object of a project's JSON API document (/pypi/&lt;project&gt;/json).
    /// </summary>
    [JsonObject]
    public sealed class FullPypiPackageInfo
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }
        [JsonProperty("summary")]
        public string Summary { get; set; }
        [JsonProperty("author")]
        public string Author { get; set; }
        [JsonProperty("maintainer")]
        public string Maintainer { get; set; }
        [JsonProperty("keywords")]
        public string Keywords { get; set; }
        [JsonProperty("home_page")]
        public string Homepage { get; set; }
        [JsonProperty("license")]
        public string License { get; set; }
        [JsonProperty("requires_dist")]
        public string[] RequiresDist { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("description_content_type")]
        public string DescriptionContentType { get; set; }
        /// <summary>
        /// The user who published the package to this feed; not part of the index's document.
        /// </summary>
        [JsonIgnore]
        public string PublishedBy { get; set; }
    }
}
