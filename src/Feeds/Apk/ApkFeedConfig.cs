using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds.Apk;

/// <summary>
/// Configuration for an APK feed
/// </summary>
public sealed class ApkFeedConfig : FeedConfig
{
    /// <summary>
    /// Gets or sets a signing key used for feed packages
    /// </summary>
    [Persistent(Encrypted = true)]
    public byte[]? FeedSigningRsaKey { get; set; }
    /// <summary>
    /// Gets or sets the name of the feed signing key
    /// </summary>
    [Persistent]
    public string? FeedSigningRsaKeyName { get; set; }
}
