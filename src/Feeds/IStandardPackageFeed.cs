/*
 * Main contract for a standard feed. It combines the compliance, browsing, drop path, promotion
 * and replication interfaces with disposal. It adds install, delete, status, download recording,
 * analysis, file access inside a package and a latest patch lookup, keyed by PackageVersionId,
 * BrowsablePackageId or package metadata.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.IO;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds;

public interface IStandardPackageFeed : IComplianceAnalyzerFeed, IBrowsablePackageFeed, IDropPathFeed, IPromotionFeed, IPackageReplicationFeed, IDisposable
{
    string PUrlPackageType { get; }
    bool SupportsDeprecation { get; }
    bool SupportsUnlisting { get; }
    /// <summary>
    /// Every parameter after the stream has a default: Default options, no context, no publish
    /// date, and listed set to true. The result is the id of the stored version.
    /// </summary>
    Task<PackageVersionId> AddPackageAsync(Stream stream, InstallPackageOptions options = InstallPackageOptions.Default, PackageInstallContext context = null, DateTime? publishDate = null, bool listed = true, CancellationToken cancellationToken = default);
    /// <summary>
    /// purged defaults to false and db defaults to null.
    /// </summary>
    Task DeletePackageAsync(PackageVersionId purl, bool purged = false, DB.Context db = null, CancellationToken cancellationToken = default);
    Task<PackageStatus> GetPackageStatusAsync(BrowsablePackageId packageId);
    /// <summary>
    /// Status can be set by exact version or by browsable id, but GetPackageStatusAsync takes only
    /// the browsable id and no cancellation token.
    /// </summary>
    Task SetPackageStatusAsync(PackageVersionId purl, PackageStatus status, CancellationToken cancellationToken = default);
    Task SetPackageStatusAsync(BrowsablePackageId packageId, PackageStatus status, CancellationToken cancellationToken = default);
    void RecordDownload(PackageVersionId purl);
    Task<FeedPackageVersionAnalyses> GetPackageAnalysisAsync(IStandardPackageMetadata package, bool alwaysReanalyze, ILogSink log, CancellationToken cancellationToken = default);
    /// <summary>
    /// Tells whether the two file access methods below apply to this feed.
    /// </summary>
    bool SupportsPackageFileAccess { get; }
    Task<PackageFileInfo> GetFileWithinPackageAsync(PackageVersionId packageId, string filePath, CancellationToken cancellationToken = default);
    IAsyncEnumerable<SlimFileSystemInfo> ListFilesWithinPackageAsync(PackageVersionId packageId, CancellationToken cancellationToken = default);
    PackageVersion GetLatestPatchVersion(IStandardPackageMetadata package);

    /// <summary>
    /// Has the same signature as GetFileWithinPackageAsync, so that method can be passed wherever
    /// this handler is expected.
    /// </summary>
    public delegate Task<PackageFileInfo> GetFileWithinPackageHandler(PackageVersionId packageId, string filePath, CancellationToken cancellationToken = default);
}
