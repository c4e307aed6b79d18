/*
 * Holds replication settings stored through Persistent attributes, with the sync token marked for
 * encrypted storage, and exposes them read-only through IReplicationConfiguration. GetMode maps
 * the four push and pull flags plus the content filter to a named mode. Validate checks the
 * settings in a fixed order and returns the first failure it meets.
 */
#nullable enable

using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.AlreFen.Data;

public sealed class ReplicationConfiguration : IReplicationConfiguration
{
    [Persistent]
    public int[]? FeedIds { get; set; }
    [Persistent]
    public ReplicationDirection Direction { get; set; }
    [Persistent]
    public string? RemoteUrl { get; set; }
    [Persistent(Encrypted = true)]
    public string? SyncToken { get; set; }
    [Persistent]
    public string[]? RemoteFeedNames { get; set; }
    [Persistent]
    public bool PullContent { get; set; }
    [Persistent]
    public bool PullDeletes { get; set; }
    [Persistent]
    public bool PushContent { get; set; }
    [Persistent]
    public bool PushDeletes { get; set; }
    [Persistent]
    public string? ContentFilter { get; set; }
    [Persistent]
    public bool ContentFilterExclude { get; set; }
    [Persistent]
    public bool UseNewDockerReplication {  get; set; } = true;

    /// <summary>
    /// Named modes need an exact flag pattern and a null filter. All four flags true with any
    /// filter, even an empty string, is Custom, and so is pulling content without pulling deletes.
    /// </summary>
    public ReplicationMode GetMode() => this switch
    {
        { PullContent: false, PullDeletes: false, PushContent: false, PushDeletes: false } => ReplicationMode.None,
        { PullContent: true, PullDeletes: true, PushContent: true, PushDeletes: true, ContentFilter: null } => ReplicationMode.MirrorContent,
        { PullContent: true, PullDeletes: true, PushContent: false, PushDeletes: false, ContentFilter: null } => ReplicationMode.PullContent,
        { PullContent: false, PullDeletes: false, PushContent: true, PushDeletes: true, ContentFilter: null } => ReplicationMode.PushContent,
        _ => ReplicationMode.Custom
    };

    /// <summary>
    /// The arrays are exposed as read-only lists by reference conversion, so callers see later
    /// changes made to the arrays.
    /// </summary>
    IReadOnlyList<int>? IReplicationConfiguration.FeedIds => this.FeedIds;
    IReadOnlyList<string>? IReplicationConfiguration.RemoteFeedNames => this.RemoteFeedNames;

    public ValidationResults Validate()
    {
        // Null and empty arrays both fail here, because "is not > 0" is also true for a null
        // length.
        if (this.FeedIds?.Length is not > 0)
            return new ValidationResults(false, "At least one or more feeds must be selected.");

        if (this.Direction == ReplicationDirection.None)
            return new ValidationResults(false, "Communication mode must be Incoming or Outgoing.");

        if (this.Direction == ReplicationDirection.Outgoing)
        {
            if (string.IsNullOrEmpty(this.RemoteUrl))
                return new ValidationResults(false, "Remote URL is required when replication direction is Outgoing.");

            if (!Uri.TryCreate(this.RemoteUrl, UriKind.Absolute, out var uri))
                return new ValidationResults(false, "Remote URL is invalid");

            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                return new ValidationResults(false, "Remote URL must be http:// or https://");

            // A URL with any path or query, even "/alrefen", is rejected; only the bare host root
            // passes.
            if (uri.PathAndQuery != "/")
                return new ValidationResults(false, "Remote URL must be a base URL (e.g. https://other-alrefen.corp.local/");
        }

        // Incoming configurations need neither a remote URL nor a sync token.
        if (this.Direction == ReplicationDirection.Outgoing && string.IsNullOrEmpty(this.SyncToken))
            return new ValidationResults(false, "Sync token is required when replication direction is Outgoing.");

        // When names are given they must pair one-to-one with feed IDs: three IDs with two names
        // fails, while null or empty names pass.
        if (this.RemoteFeedNames?.Length > 0 && this.RemoteFeedNames.Length != this.FeedIds?.Length)
            return new ValidationResults(false, "Must specify all remote feed names if specifying one.");

        var mode = this.GetMode();
        // This check runs last, so a configuration with no push or pull option still reports the
        // earlier errors first.
        if (mode == ReplicationMode.None)
            return new ValidationResults(false, "Replication mode is invalid (must select at least one pull or push option).");

        return true;
    }
}
