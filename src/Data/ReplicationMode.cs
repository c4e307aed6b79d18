/*
 * Replication mode: none, mirror, pull only, push only or custom, numbered 0 to 4.
 */
namespace Privobex.AlreFen.Data;

public enum ReplicationMode
{
    None = 0,
    MirrorContent = 1,
    PullContent = 2,
    PushContent = 3,
    Custom = 4
}
