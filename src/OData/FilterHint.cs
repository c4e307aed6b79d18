/*
 * Names the filter hints: none, latest stable version, or latest version.
 */
namespace Privobex.AlreFen.OData
{
    internal enum FilterHint
    {
        None,
        LatestStableVersion,
        LatestVersion
    }
}
