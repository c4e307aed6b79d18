/*
 * Feed operations keyed by package URL identity: canonicalize an id, list latest or all versions
 * of a group and name, open, add and delete. GetCanonicalPackageVersionId is synchronous. Every
 * other call is asynchronous, and only DeletePackageAsync makes its cancellation token optional.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Privobex.AlreFen.Feeds;

public interface IPackageQueryableFeed
{
    string PUrlPackageType { get; }
    PackageVersionId GetCanonicalPackageVersionId(PackageVersionId purl);
    IAsyncEnumerable<FeedQueryLatestPackage> GetLatestPackagesAsync(string group, string name, bool stableOnly, CancellationToken cancellationToken);
    IAsyncEnumerable<IFeedQueryPackage> GetPackageVersionsAsync(string group, string name, string version, CancellationToken cancellationToken);
    Task<FeedQueryOpenPackage> OpenPackageAsync(PackageVersionId purl, CancellationToken cancellationToken);
    Task AddPackageAsync(Stream stream, InstallPackageOptions options, PackageInstallContext context, CancellationToken cancellationToken);
    Task DeletePackageAsync(PackageVersionId purl, CancellationToken cancellationToken = default);
}
