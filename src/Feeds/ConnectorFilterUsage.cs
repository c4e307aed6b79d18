/*
 * Where a connector filter is being checked: browse page, details page, API request or download
 * API request.
 */
namespace Privobex.AlreFen.Feeds;

public enum ConnectorFilterUsage
{
    BrowseFeedPage = 0,
    PackageDetailsPage = 1,
    ApiRequest = 2,
    DownloadApiRequest = 3
}
