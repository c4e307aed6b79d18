/*
 * Holds the hashes listed for a package file and formats the strongest one present as a URL
 * fragment.
 */
using Newtonsoft.Json;

namespace Privobex.AlreFen.Feeds.Pypi
{
    [JsonObject]
    public sealed class PypiPackageDigests
    {
        [JsonProperty("md5")]
        public HexString MD5 { get; set; }

        [JsonProperty("sha256")]
        public HexString SHA256 { get; set; }
        [JsonProperty("sha512")]
        public HexString SHA512 { get; set; }
        [JsonProperty("sha1")]
        public HexString SHA1 { get; set; }

        /// <summary>
        /// Picks the first hash present in the order sha256, sha512, sha1, md5. For example, a file
        /// with only md5 and sha1 gives "#sha1=" plus its hex, and a file with none gives an empty
        /// string.
        /// </summary>
        [JsonIgnore]
        public string BestHash
        {
            get
            {
                if (this.SHA256 != null)
                    return "#sha256=" + this.SHA256.ToString();

                if (this.SHA512 != null)
                    return "#sha512=" + this.SHA512.ToString();

                if (this.SHA1 != null)
                    return "#sha1=" + this.SHA1.ToString();

                if (this.MD5 != null)
                    return "#md5=" + this.MD5.ToString();

                return string.Empty;
            }
        }
    }
}
