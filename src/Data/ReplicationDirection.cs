/*
 * Direction of replication: None (0), Incoming (1) or Outgoing (2).
 */
namespace Privobex.AlreFen.Data;

public enum ReplicationDirection
{
    None = 0,
    Incoming = 1,
    Outgoing = 2
}
