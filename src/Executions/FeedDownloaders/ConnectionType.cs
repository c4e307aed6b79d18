/*
 * Kind of remote a feed downloader connects to, with Other (3) as the catch-all.
 */
namespace Privobex.AlreFen.Executions.FeedDownloaders;

public enum ConnectionType
{
    Artifactory = 0,
    AzureDevOps = 1,
    AlreFen = 2,
    Other = 3
}
