using Newtonsoft.Json;

namespace Privobex.AlreFen.Feeds.Pypi
{
    /// <summary>
    /// One file of a release in a project's JSON API document ("releases" and "urls" entries).
    /// </summary>
    [JsonObject]
    public sealed class FullPypiPackageRelease
    {
        /// <summary>
        /// Download count of the file; the index reports -1 when it does not count downloads.
        /// </summary>
        [JsonProperty("downloads")]
        public long Downloads { get; set; }
        [JsonProperty("filename")]
        public string FileName { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("size")]
        public long Size { get; set; }
        [JsonProperty("upload_time")]
        public DateTime? UploadTime { get; set; }
        /// <summary>
        /// True for a file that only a connector has; not part of the index's document.
        /// </summary>
        [JsonIgnore]
        public bool IsRemote { get; set; }
        /// <summary>
        /// True for a file the feed has cached from a connector; not part of the index's document.
        /// </summary>
        [JsonIgnore]
        public bool IsCached { get; set; }
        /// <summary>
        /// The feed's id of the stored file's package version, when the feed has it.
        /// </summary>
        [JsonIgnore]
        public int? PackageVersionId { get; set; }
    }
}
