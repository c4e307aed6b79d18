using Privobex.NuGet.Packages;
using Privobex.AlreFen.Packages;

namespace Privobex.AlreFen.OData
{
    /// <summary>
    /// Represents an OData v2 endpoint that can be queried based on criteria in the specification.
    /// </summary>
    /// <typeparam name="TItem">The type of package to query.</typeparam>
    public interface IODataEndpoint<out TItem>
        where TItem : NuGetPackage
    {
        /// <summary>
        /// Returns all packages in the endpoint.
        /// </summary>
        ICombinedQueryResults<TItem> Packages();
        ICombinedQueryResults<TItem> Search(string searchTerm, string targetFramework, bool includePrerelease);
        ICombinedQueryResults<TItem> FindPackagesById(string id);
        /// <summary>
        /// Ids, versions, frameworks and constraints arrive as delimited strings that the
        /// implementation must split.
        /// </summary>
        ICombinedQueryResults<TItem> GetUpdates(string packageIds, string versions, bool includePrerelease, bool includeAllVersions, string targetFrameworks, string versionConstraints);
    }
}
