/*
 * Extends FeedConfig with two [Persistent]-marked settings: a nullable AuditRequestProxyUrl and a
 * DisableAuditRequests flag.
 */
using Privobex.Serialization;

#nullable enable

namespace Privobex.AlreFen.Feeds.Npm;

public sealed class NpmFeedConfig : FeedConfig
{
    [Persistent]
    public string? AuditRequestProxyUrl { get; set; }
    [Persistent]
    public bool DisableAuditRequests { get; set; }
}
