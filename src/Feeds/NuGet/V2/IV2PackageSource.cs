using System;
using System.Threading.Tasks;

namespace Privobex.AlreFen.Feeds.NuGet.V2;

/// <summary>
/// Disposable NuGet V2 package source. Each call takes NuGetQueryOptions plus its own arguments and
/// returns AlreFenFeedPackageV2 results. GetUpdatesAsync takes ids, versions and target frameworks
/// each as one string, plus prerelease, all-versions and constraint settings.
/// </summary>
public interface IV2PackageSource : IDisposable
{
    Task<IPackageQueryResults<AlreFenFeedPackageV2>> QueryAsync(NuGetQueryOptions options);
    Task<IPackageQueryResults<AlreFenFeedPackageV2>> SearchAsync(NuGetQueryOptions options, string searchTerm, string targetFramework, bool includePrerelease);
    Task<IPackageQueryResults<AlreFenFeedPackageV2>> GetUpdatesAsync(NuGetQueryOptions options, string packageIds, string versions, string targetFrameworks, bool includePrerelease, bool includeAllVersions, string versionConstraints);
    Task<IPackageQueryResults<AlreFenFeedPackageV2>> FindPackagesByIdAsync(NuGetQueryOptions options, string id);
}
