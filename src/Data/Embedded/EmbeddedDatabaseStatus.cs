/*
 * Reports whether the embedded database is OK, Stopped or in Error, with OK as the zero default.
 */
namespace Privobex.AlreFen.Data.Embedded;

public enum EmbeddedDatabaseStatus
{
    OK = 0,
    Stopped = 1,
    Error = 2
}
