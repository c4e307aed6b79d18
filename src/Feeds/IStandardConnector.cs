/*
 * Typed connector contract: a feed connector that works with one concrete package metadata type
 * and can be built from a URL or from stored connector data through static factory members.
 */
using System.IO;
using System.Threading;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds;

public interface IStandardConnector<TPackage,TSelf> : IStandardConnector
    where TPackage : IStandardCanonicalPackageMetadata 
    where TSelf : IStandardConnector<TPackage, TSelf>
{
    /// <summary>
    /// Bridges the untyped base call to the typed overload; a package of any other metadata type
    /// fails the cast with an InvalidCastException.
    /// </summary>
    Task<Stream> IStandardConnector.DownloadPackageAsync(IStandardCanonicalPackageMetadata package, CancellationToken cancellationToken)
        => DownloadPackageAsync((TPackage)package, cancellationToken);

    new Task<TPackage> GetPackageAsync(PackageVersionId purl, CancellationToken cancellationToken = default);
    IAsyncEnumerable<TPackage> GetPackagesAsync(PackageNameId name, string? version = null, CancellationToken cancellationToken = default);
    Task<Stream> DownloadPackageAsync(TPackage package, CancellationToken cancellationToken = default);
    IAsyncEnumerable<TPackage> SearchPackagesAsync(string? query = null, int? maxCount = null, int? skip = null, CancellationToken cancellationToken = default);

    static abstract TSelf Create(string url, FeedType feedType);
    static abstract TSelf Create(Connectors data);
}
