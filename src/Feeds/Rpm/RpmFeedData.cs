/*
 * Persisted RPM feed settings: the manual key flag and encrypted secret keys.
 */
using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds.Rpm;

public sealed class RpmFeedData : FeedConfig
{
    [Persistent]
    public bool ManualKeyManagement { get; set; }

    [Persistent(Encrypted = true)]
    public byte[]? SecretKeys { get; set; }
}
