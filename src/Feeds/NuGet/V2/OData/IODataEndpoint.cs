using System.Threading.Tasks;

namespace Privobex.AlreFen.Feeds.NuGet.V2.OData;

/// <summary>
/// NuGet V2 OData operations returning combined results. Unlike IV2PackageSource, these take no
/// options object. GetUpdates also orders its arguments differently, putting targetFrameworks after
/// includeAllVersions rather than after versions, so map calls between the two by name.
/// </summary>
public interface IODataEndpoint
{
    Task<ICombinedQueryResults<AlreFenFeedPackageV2>> Packages();
    Task<ICombinedQueryResults<AlreFenFeedPackageV2>> Search(string searchTerm, string targetFramework, bool includePrerelease);
    Task<ICombinedQueryResults<AlreFenFeedPackageV2>> FindPackagesById(string id);
    Task<ICombinedQueryResults<AlreFenFeedPackageV2>> GetUpdates(string packageIds, string versions, bool includePrerelease, bool includeAllVersions, string targetFrameworks, string versionConstraints);
}
