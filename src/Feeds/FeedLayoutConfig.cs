/*
 * Holds persisted display options for a feed's layout: whether tiles are used, a package count, a
 * list-view toggle, and group and package filters.
 */
using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds;

public class FeedLayoutConfig
{
    [Persistent]
    public bool UseTileLayout { get; set; }
    [Persistent]
    public int? PackageCount { get; set; }
    [Persistent]
    public bool ShowViewAsList { get; set; }
    [Persistent]
    public string[]? GroupFilter { get; set; }
    [Persistent]
    public string[]? PackageFilter { get; set; }
}
