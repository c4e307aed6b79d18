/*
 * Defines a disposable source of packages whose query methods each return a subset with a success
 * flag and an error. Count methods take the same filters as Query, Search and GetUpdates, but
 * FindPackagesById has no count counterpart.
 */
using Privobex.NuGet.Packages;
using System;

namespace Privobex.AlreFen.Packages
{
    public interface IPackageSource<out TPackage> : IDisposable
        where TPackage : NuGetPackage
    {
        IPackageQueryResults<TPackage> Query(PackageQueryOptions options);
        IPackageQueryResults<TPackage> Search(PackageQueryOptions options, string searchTerm, string targetFramework, bool includePrerelease);
        /// <summary>
        /// The parameter order differs from IODataEndpoint.GetUpdates: targetFrameworks comes
        /// before includePrerelease and includeAllVersions, so callers mapping between the two must
        /// match arguments by name.
        /// </summary>
        IPackageQueryResults<TPackage> GetUpdates(PackageQueryOptions options, string packageIds, string versions, string targetFrameworks, bool includePrerelease, bool includeAllVersions, string versionConstraints);
        IPackageQueryResults<TPackage> FindPackagesById(PackageQueryOptions options, string id);

        int QueryCount(PackageQueryOptions options);
        int SearchCount(PackageQueryOptions options, string searchTerm, string targetFramework, bool includePrerelease);
        int GetUpdatesCount(PackageQueryOptions options, string packageIds, string versions, string targetFrameworks, bool includePrerelease, bool includeAllVersions, string versionConstraints);
    }
}
