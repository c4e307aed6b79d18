/*
 * Maps the PyPI JSON API response for one package. It holds the package metadata, the files of
 * every release keyed by parsed version, and the files listed under urls.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Privobex.AlreFen.Feeds.Pypi
{
    [JsonObject]
    public sealed class PypiPackageApiResponse
    {
        [JsonProperty("info")]
        public FullPypiPackageInfo Info { get; set; }

        [JsonIgnore]
        public Dictionary<PypiVersion, FullPypiPackageRelease[]> Releases { get; set; }

        /// <summary>
        /// JSON-only view of Releases: reading turns keys back into their original strings, and
        /// writing parses each key into a PypiVersion.
        /// </summary>
        [JsonProperty("releases")]
        public Dictionary<string, FullPypiPackageRelease[]> JsonReleases
        {
            get => this.Releases?.ToDictionary(p => p.Key.OriginalString, p => p.Value);
            set => this.Releases = value?.ToDictionary(p => PypiVersion.Parse(p.Key), p => p.Value, PypiVersion.IdentityComparer.Instance);
        }

        [JsonProperty("last_serial")]
        public long LastSerial { get; set; }

        [JsonProperty("urls")]
        public FullPypiPackageRelease[] Urls { get; set; }
    }
}
