/*
 * Holds a Debian feed's key bytes as persistent settings, with the secret keys marked for
 * encrypted storage.
 */
using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds.Debian;

[PersistFrom("Privobex.AlreFen.Feeds.Debian.DebianFeedData,AlreFenCoreEx")]
public sealed class DebianFeedConfig : FeedConfig
{
    [Persistent]
    public byte[]? TrustedKeys { get; set; }
    [Persistent(Encrypted = true)]
    public byte[]? SecretKeys { get; set; }
}
