/*
 * Settings for one replication link: the local feeds taking part, the direction, the remote URL,
 * sync token and remote feed names, four separate switches for pulling and pushing content and
 * deletes, and a content filter.
 */
using System.Collections.Generic;

namespace Privobex.AlreFen.Data;

public interface IReplicationConfiguration
{
    IReadOnlyList<int> FeedIds { get; }
    ReplicationDirection Direction { get; }
    string RemoteUrl { get; }
    string SyncToken { get; }
    IReadOnlyList<string> RemoteFeedNames { get; }
    bool PullContent { get; }
    bool PullDeletes { get; }
    bool PushContent { get; }
    bool PushDeletes { get; }
    string ContentFilter { get; }
}
