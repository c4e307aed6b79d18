/*
 * How strongly a connector filter applies, from FullyExcluded (0) to PreventDownloadsOnly (2).
 */
namespace Privobex.AlreFen.Feeds;

public enum ConnectorFilterMode
{
    FullyExcluded = 0,
    ExcludedFromLists = 1,
    PreventDownloadsOnly = 2
}
