using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Disposable feed contract over canonical package metadata. Packages are looked up one at a time
/// or streamed by name and version, with includeConnectors choosing whether connector results
/// count. A package found this way can be pulled into the feed or opened as a local stream under
/// OpenPackageOptions. FeedType, PackageTypeName and PackageFileExtensions describe the format.
/// </summary>
public interface IStandardCanonicalPackageFeed : IDisposable
{
    FeedType FeedType { get; }
    string PackageTypeName { get; }
    IEnumerable<string> PackageFileExtensions { get; }
    Task PullPackageAsync(IStandardCanonicalPackageMetadata package, CancellationToken cancellationToken);
    Task<IStandardCanonicalPackageMetadata> GetPackageAsync(PackageVersionId packageId, bool includeConnectors, CancellationToken cancellationToken);
    IAsyncEnumerable<IStandardCanonicalPackageMetadata> GetPackagesAsync(PackageNameId nameId, string version, bool includeConnectors, CancellationToken cancellationToken);
    Task<Stream> OpenLocalPackageAsync(IStandardCanonicalPackageMetadata package, OpenPackageOptions options, CancellationToken cancellationToken);
}
