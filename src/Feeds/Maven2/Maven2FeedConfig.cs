/*
 * Adds three nullable, persisted boolean settings for Maven feeds on top of the shared feed
 * configuration.
 */
using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds.Maven2;

public sealed class Maven2FeedConfig : FeedConfig
{
    [Persistent]
    public bool? UseClientManagedReleaseVersion { get; set; }

    [Persistent]
    public bool? AllowNonStandardFiles { get; set; }

    [Persistent]
    public bool? AllowInvalidVersions { get; set; }
}
