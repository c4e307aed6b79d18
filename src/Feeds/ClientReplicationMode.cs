/*
 * Client-side replication mode: Disabled (0), PullOnly, PushOnly or Mirror (3).
 */
namespace Privobex.AlreFen.Feeds;

public enum ClientReplicationMode
{
    Disabled = 0,
    PullOnly = 1,
    PushOnly = 2,
    Mirror = 3
}
