using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds.Debian2;

/// <summary>
/// Configuration for a Debian2 feed.
/// </summary>
public sealed class DebianFeedConfig : FeedConfig
{
    /// <summary>
    /// Gets or sets the feed's signing keys (encoded secret key rings, see PgpKeyCollection.Encode).
    /// </summary>
    [Persistent(Encrypted = true)]
    public byte[]? FeedSigningKeyRing { get; set; }
}
