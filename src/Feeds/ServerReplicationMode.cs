/*
 * Server-side replication mode: Disabled, ReadOnly, WriteOnly or ReadWrite (3).
 */
namespace Privobex.AlreFen.Feeds;

public enum ServerReplicationMode
{
    Disabled = 0,
    ReadOnly = 1,
    WriteOnly = 2,
    ReadWrite = 3
}
