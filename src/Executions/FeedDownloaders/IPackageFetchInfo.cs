/*
 * Minimal description of a package to fetch, exposing only its name.
 */
namespace Privobex.AlreFen.Executions.FeedDownloaders;

public interface IPackageFetchInfo
{
    string Name { get; }
}
