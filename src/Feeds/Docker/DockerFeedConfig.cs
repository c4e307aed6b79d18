/*
 * Holds the persisted settings of a Docker feed: five switches and a list of permitted
 * informational tags, each marked for persistence by its attribute.
 */
using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds.Docker
{
    public sealed class DockerFeedConfig : FeedConfig
    {
        [Persistent]
        public bool UseCommonBlobStorage { get; set; }

        [Persistent]
        public bool EnableStrictVersioning { get; set; }

        [Persistent]
        public string[] PermittedInformationalTags { get; set; }

        [Persistent]
        public bool BlockExternalLayers { get; set; }

        [Persistent]
        public bool EnableLayerScanning { get; set; }
    }
}
