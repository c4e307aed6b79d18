/*
 * Hint a filter can carry: none, latest stable version or latest version.
 */
namespace Privobex.AlreFen.Feeds.NuGet.V2.OData;

internal enum FilterHint
{
    None = 0,
    LatestStableVersion = 1,
    LatestVersion = 2
}
