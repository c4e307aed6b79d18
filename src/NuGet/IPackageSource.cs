using System;
using Privobex.NuGet.Packages;

namespace Privobex.AlreFen.NuGet
{
    /// <summary>
    /// Generalizes access repository-like services.
    /// </summary>
    /// <typeparam name="TPackage">The type of packages that are returned from the source.</typeparam>
    public interface IPackageSource<out TPackage> : IDisposable where TPackage : NuGetPackage
    {
        /// <summary>
        /// Queries the package source and returns a promise.
        /// </summary>
        /// <param name="options">Query options, such as sorting and filtering.</param>
        /// <returns>Queryable, sortable, pageable list of results.</returns>
        IPackageQueryResults<TPackage> Query(PackageQueryOptions options);

        /// <summary>
        /// Queries the package source and returns a promise.
        /// </summary>
        /// <param name="options">Query options, such as sorting and filtering.</param>
        /// <param name="searchTerm">Search term to filter on.</param>
        /// <param name="targetFramework">Target framework of assemblies that are in the package to search for.</param>
        /// <param name="includePrerelease">Whether to include prerelease packages.</param>
        /// <returns>Queryable, sortable, pageable list of results.</returns>
        IPackageQueryResults<TPackage> Search(PackageQueryOptions options, string searchTerm, string targetFramework, bool includePrerelease);

        /// <summary>
        /// Queries the package source and returns a promise.
        /// </summary>
        /// <param name="options">Query options, such as sorting and filtering.</param>
        /// <param name="packageIds">Comma-delimited list of package IDs.</param>
        /// <param name="versions">Comma-delimited list of package versions.</param>
        /// <param name="targetFrameworks">Target frameworks of assemblies that are in the packages.</param>
        /// <param name="includePrerelease">Whether to include prerelease packages.</param>
        /// <param name="includeAllVersions">Whether to include all versions.</param>
        /// <returns>Queryable, sortable, pageable list of results.</returns>
        IPackageQueryResults<TPackage> GetUpdates(PackageQueryOptions options, string packageIds, string versions, string targetFrameworks, bool includePrerelease, bool includeAllVersions, string versionConstraints);

        /// <summary>
        /// Queries the package source and returns a promise.
        /// </summary>
        /// <param name="options">Query options, such as sorting and filtering.</param>
        /// <param name="id">Identifier of the package to find.</param>
        /// <returns>Queryable, sortable, pageable list of results.</returns>
        IPackageQueryResults<TPackage> FindPackagesById(PackageQueryOptions options, string id);

        /// <summary>
        /// Count variants mirror the query methods. The remote implementation returns 0 on failure
        /// instead of throwing.
        /// </summary>
        int QueryCount(PackageQueryOptions options);

        int SearchCount(PackageQueryOptions options, string searchTerm, string targetFramework, bool includePrerelease);

        int GetUpdatesCount(PackageQueryOptions options, string packageIds, string versions, string targetFrameworks, bool includePrerelease, bool includeAllVersions, string versionConstraints);
    }
}
