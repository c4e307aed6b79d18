/*
 * Maps a JSON object of recent download counts for a package, split into last day, week and month.
 */
using Newtonsoft.Json;

namespace Privobex.AlreFen.Feeds.Pypi
{
    [JsonObject]
    public sealed class PypiPackageDownloads
    {
        [JsonProperty("last_day")]
        public long LastDay { get; set; }

        [JsonProperty("last_month")]
        public long LastMonth { get; set; }

        [JsonProperty("last_week")]
        public long LastWeek { get; set; }
    }
}
