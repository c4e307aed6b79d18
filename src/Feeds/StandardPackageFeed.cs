using System.Collections.Immutable;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Extensibility;
using Privobex.Extensibility.FileSystems;
using Privobex.IO;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using static Privobex.AlreFen.Data.TableTypes;
using Privobex.AlreFen.Extensions.FileSystems;
using Privobex.AlreFen.Feeds.Assets;
using Privobex.AlreFen.Licensing;
using Privobex.AlreFen.Licenses;
using Privobex.AlreFen.Notifiers;
using Privobex.AlreFen.Policies;
using Privobex.AlreFen.RMetadata;
using Privobex.AlreFen.Vulnerabilities;
using Privobex.Serialization;
using Privobex.Web;
namespace Privobex.AlreFen.Feeds;

#pragma warning disable IDE0060 // Remove unused parameter

/// <summary>
/// Base type for AlreFen feeds that have the concept of packages that consist of a single downloadable file.
/// </summary>
/// <typeparam name="TPackageVersionRow">The row type for a package version.</typeparam>
/// <typeparam name="TVersion">Strongly typed version of the package.</typeparam>
/// <typeparam name="TConnector">The connector type that the feed was instantiated with.</typeparam>
public abstract class StandardPackageFeed<TPackageVersionRow, TVersion, TConnector> : Feed<TConnector>, IStandardPackageFeed, IComplianceAnalyzerFeed, IBrowsablePackageFeed, IDropPathFeed, IPromotionFeed, IPackageReplicationFeed, IRetentionFeed<StandardRetentionPackage<TVersion>>, IPackageQueryableFeed
    where TPackageVersionRow : class, IPackageVersionTable
    where TVersion : IPackageVersion<TVersion>, IComparable<TVersion>, IEquatable<TVersion>, IParsable<TVersion>
    where TConnector : Connector
{
    private const int MaxRetryCount = 3;

    private protected StandardPackageFeed(Data.Tables.Feeds f, DB.Context? externalDbContext = null)
        : base(f, externalDbContext)
    {
    }

    /// <summary>
    /// Gets the file extensions supported by the feed.
    /// </summary>
    public abstract IEnumerable<string> PackageFileExtensions { get; }
    /// <summary>
    /// Gets the PURL type for the package type used in the feed.
    /// </summary>
    public abstract string PUrlPackageType { get; }
    /// <summary>
    /// Gets a value indicating whether the package needs to be downloaded before being accessed.
    /// </summary>
    public abstract bool SupportsPackageFileAccess { get; }
    /// <summary>
    /// Gets a value indicating whether the feed can possibly store multiple files for the same package version. Multiple files
    /// are controlled by the package version PURL's qualifier, typically.
    /// </summary>
    protected abstract bool HasMultipleFilesPerPackage { get; }

    /// <inheritdoc/>
    public virtual string ApiEndpointUrl => AlreFenBaseUrl;
    /// <inheritdoc/>
    public override bool SupportsVerification => true;
    /// <inheritdoc/>
    public virtual bool SupportsDeprecation => false;
    /// <inheritdoc/>
    public virtual bool SupportsUnlisting => false;
    /// <summary>
    /// Name casing in retention follows the file system's case sensitivity.
    /// </summary>
    bool IRetentionFeed.HasCaseSensitivePackageNames => this.RequiresCaseSensitiveFileSystem;

    /// <summary>
    /// Searches for packages in the feed.
    /// </summary>
    /// <param name="query">The search query.</param>
    /// <param name="maxCount">The maximum number of packages to return.</param>
    /// <param name="includePrerelease">Whether to include prerelease packages in the search results.</param>
    public abstract Task<ResultSetWithErrors<BrowsablePackageInfo>> SearchPackagesAsync(string query, int maxCount, bool includePrerelease);
    /// <summary>
    /// Gets details about a package by the PURL of its latest version.
    /// </summary>
    /// <param name="id">The PURL of the package.</param>
    /// <returns>Information about the package.</returns>
    public abstract Task<BrowsablePackageInfo?> GetPackageDetailsAsync(BrowsablePackageId id);
    /// <summary>
    /// Lists the version of a package.
    /// </summary>
    /// <param name="id">The PURL of the package.</param>
    /// <returns>Information about the versions of the package.</returns>
    public abstract Task<IReadOnlyCollection<BrowsablePackageVersionInfo>> ListPackageVersionsAsync(BrowsablePackageId id);

    /// <summary>
    /// Gets the internal storage path for the package with the specified package name and version.
    /// </summary>
    /// <param name="purl">Strongly typed version of the package.</param>
    /// <returns>String containing the storage path for the specified package and version.</returns>
    protected abstract string GetStoragePath(PackageVersionId purl);
    /// <summary>
    /// Reads the byte array representing the package metadata from the database and returns a <see cref="IStandardPackageMetadata"/>
    /// instance for it.
    /// </summary>
    /// <param name="row">The database row containing the manifest data.</param>
    /// <returns>An <see cref="IStandardPackageMetadata"/> instance.</returns>
    protected abstract IStandardPackageMetadata ReadPackageMetadata(TPackageVersionRow row);
    /// <summary>
    /// Reads a package stream and returns a <see cref="IStandardPackageMetadata"/> instance containing information about it.
    /// </summary>
    /// <param name="packageStream">The package stream to read.</param>
    /// <returns>An <see cref="IStandardPackageMetadata"/> instance.</returns>
    /// <param name="context">Context for installing the package.</param>
    protected abstract (IStandardPackageMetadata Metadata, byte[] ManifestBytes) ReadPackageMetadata(Stream packageStream, PackageInstallContext context);
    /// <summary>
    /// Gets all the packages from the database.
    /// </summary>
    /// <param name="packageNameId">Package name id or null to load all package versions for this feed.</param>
    /// <param name="db">Optional database context for executing queries.</param>
    protected abstract IEnumerable<TPackageVersionRow> GetPackageVersions(PackageNameId? packageNameId = null, DB.Context? db = null);
    /// <summary>
    /// Gets a single package from the database.
    /// </summary>
    /// <param name="packageVersionId">Strongly typed information about the package version to return.</param>
    /// <param name="db">Optional database context for executing queries.</param>
    protected abstract TPackageVersionRow? GetPackageVersion(PackageVersionId packageVersionId, DB.Context? db = null);
    /// <summary>
    /// Opens all files of the specified package version.
    /// </summary>
    /// <param name="packageName">Package name id.</param>
    /// <param name="packageVersion">Package version.</param>
    /// <param name="cancellationToken">Cancellation token indicating that the operation should be canceled.</param>
    protected abstract IAsyncEnumerable<OpenPackage> OpenAllPackagesAsync(PackageNameId packageName, PackageVersion<TVersion> packageVersion, CancellationToken cancellationToken = default);

    /// <inheritdoc/>
    public sealed override PackageVersion ParseVersion(string s) => PackageVersion<TVersion>.Parse(s);
    /// <inheritdoc/>
    public override async Task ClearCacheAsync()
    {
        // This is materialized before deleting so that the rows being iterated are not changed
        // mid-enumeration.
        var packages = this.GetPackageVersions().Where(p => p.Cached_Indicator).ToList();
        foreach (var package in packages)
            await this.DeletePackageAsync(package.GetPUrl()).ConfigureAwait(false);
    }
    /// <summary>
    /// Deletes the specified package and version from the feed.
    /// </summary>
    /// <param name="purl">Strongly typed information about the package version to delete.</param>
    /// <param name="purged">Indicates whether the package was purged from the feed.</param>
    /// <param name="db">Database context for executing queries.</param>
    /// <param name="cancellationToken">Cancellation token indicating that the operation should be canceled.</param>
    /// <returns>Task representing async operation.</returns>
    public virtual async Task DeletePackageAsync(PackageVersionId purl, bool purged = false, DB.Context? db = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(purl);

        var package = this.DeletePackageFromDatabase(purl, db);
        if (package != null)
        {
            // The row is deleted and committed before the file is removed. If deleting the file
            // fails, the file is left without a row.
            await this.FileSystem.DeleteFileAsync(this.GetStoragePath(package), cancellationToken).ConfigureAwait(false);

            // Cached copies are removed quietly. Only packages that were pushed or installed get a
            // delete or purge notification.
            if (!package.Cached_Indicator)
                await NotifierMan.SendPackageNotificationsAsync(this, this.ReadPackageMetadata(package), purged ? "PKGPGD" : "PKGDEL").ConfigureAwait(false);
        }
    }
    /// <summary>
    /// Gets the package status.
    /// </summary>
    /// <param name="packageId">Strongly typed information about the package version.</param>
    /// <returns>Package status object.</returns>
    public Task<PackageStatus> GetPackageStatusAsync(BrowsablePackageId packageId)
    {
        ArgumentNullException.ThrowIfNull(packageId);

        var version = packageId.Version;
        var package = this.GetPackageVersions(this.GetPackageNameId(packageId))
            .Where(r => PackageVersion<TVersion>.Parse(r.Package_Version).Equals(version))
            .FirstOrDefault();
        if (package == null)
            return Task.FromResult(new PackageStatus());

        return Task.FromResult(new PackageStatus
        {
            Allow = package.Allow_Indicator,
            Listed = package.Listed_Indicator,
            Deprecated = package.Deprecated_Indicator.GetValueOrDefault(),
            DeprecationReason = package.DeprecationReason_Text,
            DownloadCount = package.Download_Count,
            PublishedBy = package.PublishedBy_User_Name,
            PublishedDate = package.Published_Date,
            DownloadDate = package.LastDownloaded_Date
        });
    }
    /// <summary>
    /// Sets the package status.
    /// </summary>
    /// <param name="purl">Strongly typed information about the package version.</param>
    /// <param name="status">Package status object.</param>
    /// <param name="cancellationToken">Cancellation token indicating that the operation should be canceled.</param>
    /// <returns>Task representing async operation.</returns>
    public async Task SetPackageStatusAsync(PackageVersionId purl, PackageStatus status, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(purl);
        ArgumentNullException.ThrowIfNull(status);

        if (status.DoNothing) 
            return;

        using var db = new DB.Context();
        // The status change and the notification share one transaction. If the commit fails after
        // the notification has been sent, the notification reports a change that was rolled back.
        await db.BeginTransactionAsync(IsolationLevel.ReadCommitted, cancellationToken).ConfigureAwait(false);

        var package = this.GetPackageVersion(purl, db);
        if (package == null)
            return;

        await this.SetPackageStatusAsync(package, status, db).ConfigureAwait(false);
        var packageNew = this.GetPackageVersion(PackageVersionId.FromTable(package), db);

        await NotifierMan.SendPackageNotificationsAsync(this, this.ReadPackageMetadata(packageNew!), "PKGSTA").ConfigureAwait(false);

        await db.CommitTransactionAsync(cancellationToken).ConfigureAwait(false);
    }
    /// <summary>
    /// Sets the package status.
    /// </summary>
    /// <param name="packageId">Strongly typed information about the package version.</param>
    /// <param name="status">Package status object.</param>
    /// <param name="cancellationToken">Cancellation token indicating that the operation should be canceled.</param>
    /// <returns>Task representing async operation.</returns>
    public async Task SetPackageStatusAsync(BrowsablePackageId packageId, PackageStatus status, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(packageId);
        ArgumentNullException.ThrowIfNull(status);

        if (status.DoNothing)
            return;

        var version = packageId.Version;
        using var db = new DB.Context();
        await db.BeginTransactionAsync(IsolationLevel.ReadCommitted, cancellationToken).ConfigureAwait(false);

        // Every file of the matching version is updated, since a version with qualifiers can have
        // several rows.
        var packages = this.GetPackageVersions(this.GetPackageNameId(packageId), db)
            .Where(r => PackageVersion<TVersion>.Parse(r.Package_Version).Equals(version))
            .ToList();

        foreach (var package in packages)
        {
            await this.SetPackageStatusAsync(package, status, db).ConfigureAwait(false);
            var packageNew = this.GetPackageVersion(PackageVersionId.FromTable(package), db);
            await NotifierMan.SendPackageNotificationsAsync(this, this.ReadPackageMetadata(packageNew!), "PKGSTA").ConfigureAwait(false);
        }

        await db.CommitTransactionAsync(cancellationToken).ConfigureAwait(false);
    }
    /// <summary>
    /// Records a download of the specified package.
    /// </summary>
    /// <param name="purl">Strongly typed information about the package.</param>
    public void RecordDownload(PackageVersionId purl)
    {
        ArgumentNullException.ThrowIfNull(purl);

        FeedPackageDownloadUpdater.Instance.RecordDownload(this.FeedId, purl);
    }
    /// <summary>
    /// Adds the specified package to the feed.
    /// </summary>
    /// <param name="stream">Package stream to add.</param>
    /// <param name="options">Options for updating the feed.</param>
    /// <param name="context">Context for installing the package.</param>
    /// <param name="publishDate">Optional explicit publish date.</param>
    /// <param name="listed">Whether the package should be shown in the listed state.</param>
    /// <param name="cancellationToken">Cancellation token indicating that the operation should be canceled.</param>
    public virtual async Task<PackageVersionId> AddPackageAsync(Stream stream, InstallPackageOptions options = InstallPackageOptions.Default, PackageInstallContext? context = null, DateTime? publishDate = null, bool listed = true, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(stream);

        using var md5 = MD5.Create();
        using var sha1 = SHA1.Create();
        using var sha256 = SHA256.Create();
        using var sha512 = SHA512.Create();
        Stream? tempStream = null;

        // The finally block disposes only the temporary copy. The caller's stream stays open and
        // remains the caller's to dispose.
        try
        {
            // copy stream to a temporary file if the source stream can't seek
            if (!stream.CanSeek)
            {
                tempStream = new TemporaryStream();
                await stream.CopyToAsync(tempStream, cancellationToken).ConfigureAwait(false);
                tempStream.Position = 0;
                stream = tempStream;
            }

            context ??= new PackageInstallContext();
            var (manifest, manifestBytes) = this.ReadPackageMetadata(stream, context);

            await this.ValidateManifestBeforeAddAsync(manifest, context, options, cancellationToken).ConfigureAwait(false);

            var purl = manifest.PUrl;
            // Existing rows are looked up by the normalized version first. They fall back to the
            // version exactly as written in the manifest, so a package stored before normalization
            // is overwritten in place rather than duplicated.
            var canonicalPurl = this.NormalizeVersion(purl);

            var myPurl = canonicalPurl;
            var current = this.GetPackageVersion(canonicalPurl);
            if (current is null && purl != canonicalPurl)
            {
                current = this.GetPackageVersion(purl);
                if (current is not null)
                    myPurl = purl;
            }

            // CreateOnly rejects a re-push of any existing version. Without it, the file and the
            // row are overwritten.
            if (current != null && options.HasFlag(InstallPackageOptions.CreateOnly))
                throw new PackageAlreadyExistsException(manifest.Id ?? manifest.Name, manifest.Version.ToString());

            var storagePath = this.GetStoragePath(myPurl);

            // create the directory for the package if it doesn't exist
            var directory = PathEx.GetDirectoryName(storagePath);
            if (!string.IsNullOrEmpty(directory))
                await this.FileSystem.CreateDirectoryAsync(directory, cancellationToken).ConfigureAwait(false);

            // The file is written and hashed in a single pass. The hashes read below are valid
            // only after this copy has finished.
            using (var fileStream = await this.FileSystem.CreateFileAsync(storagePath, FileAccessHints.SequentialScan, cancellationToken).ConfigureAwait(false))
            {
                // ReadPackageMetadata has already moved the stream, so it is rewound before the
                // copy.
                stream.Position = 0;
                await MultiHasher.CopyAndComputeHashesAsync(stream, fileStream, reportProgress: null, algorithms: [md5, sha1, sha256, sha512], cancellationToken: cancellationToken).ConfigureAwait(false);
            }

            await this.AfterPackageCopiedAsync(manifest, context, cancellationToken).ConfigureAwait(false);

            // The file is already on disk before this transaction starts. If the database step
            // fails, the file is left in storage without a row.
            using (var db = new DB.Context())
            {
                await db.BeginTransactionAsync(IsolationLevel.ReadCommitted, cancellationToken).ConfigureAwait(false);

                var (versionId, nameId) = this.CreateOrUpdatePackage(
                    purl: myPurl,
                    db: db,
                    publishDate: publishDate ?? DateTime.UtcNow,
                    packageSize: stream.Length,
                    cached: options.HasFlag(InstallPackageOptions.Cache),
                    listed: listed,
                    manifest: manifestBytes,
                    md5: md5.Hash,
                    sha1: sha1.Hash,
                    sha256: sha256.Hash,
                    sha512: sha512.Hash,
                    fileName: context.FileName,
                    originUrl: context.OriginUrl
                );

                await this.AfterPackageIndexedAsync(db, nameId, versionId, manifest, context, cancellationToken).ConfigureAwait(false);

                await db.CommitTransactionAsync(cancellationToken).ConfigureAwait(false);

                // Cached installs send no notifications. A promotion is reported as PKGPMT even if
                // the version already existed; otherwise an existing row means the package was
                // modified.
                if (!options.HasFlag(InstallPackageOptions.Cache))
                {
                    var notificationEvent = options.HasFlag(InstallPackageOptions.Promotion)
                        ? "PKGPMT"
                        : current == null
                        ? "PKGADD"
                        : "PKGMDF";
                    await NotifierMan.SendPackageNotificationsAsync(this, manifest, notificationEvent).ConfigureAwait(false);
                }

                // Analysis runs after the commit and any error is swallowed, so a failed analysis
                // never fails an upload that has already been stored.
                if (!options.HasFlag(InstallPackageOptions.SkipAnalysis))
                {
                    // perform analysis of the new package
                    try
                    {
                        await this.GetPackageAnalysisAsync(manifest, true, cancellationToken).ConfigureAwait(false);
                    }
                    catch
                    {
                        // suppress errors
                    }
                }

                return new(new(myPurl.Name.Type, myPurl.Name.Name, myPurl.Name.Group, nameId), myPurl.Version, myPurl.Qualifier, versionId);
            }
        }
        finally
        {
            // dispose of the temporary file if one was used
            if (tempStream != null)
                await tempStream.DisposeAsync().ConfigureAwait(false);
        }
    }
    /// <summary>
    /// Imports the specified package from the specified source asset feed.
    /// </summary>
    /// <param name="assetFeed">The feed to import the package from.</param>
    /// <param name="asset">The asset containing the package.</param>
    /// <param name="options">Installation options.</param>
    /// <param name="deleteFromSource">Whether to delete the source file.</param>
    /// <param name="cancellationToken">Cancellation token indicating that the operation should be canceled.</param>
    /// <returns>Task representing the asynchronous operation.</returns>
    public async Task ImportPackageFromAssetAsync(AssetFeed assetFeed, AssetItem asset, InstallPackageOptions options = InstallPackageOptions.Default, bool deleteFromSource = true, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(assetFeed);
        ArgumentNullException.ThrowIfNull(asset);

        // this is an optimized version of whatever actions may be performed by the plugin
        // it is a performance improvement for certain backend types

        if (deleteFromSource
            && assetFeed.RawFileSystem is DirectoryFileSystem sourceDirectoryFileSystem
            && this.RawFileSystem is DirectoryFileSystem targetDirectoryFileSystem
            )
        {
            var rawSourcePath = PathEx.MakeCanonical(PathEx.Combine(sourceDirectoryFileSystem.RootDirectory, asset.FullName), Path.DirectorySeparatorChar);

            PackageInstallContext context = new();
            IStandardPackageMetadata manifest;
            byte[] manifestBytes;

            using (var sourceStream = File.OpenRead(rawSourcePath))
            {
                (manifest, manifestBytes) = this.ReadPackageMetadata(sourceStream, context);
            }

            // Unlike AddPackageAsync, this path always uses the normalized version and does not
            // look for a row stored under the raw version.
            var purl = this.NormalizeVersion(manifest.PUrl);
            var storagePath = this.GetStoragePath(purl);

            // create the directory for the package if it doesn't exist
            var directory = PathEx.GetDirectoryName(storagePath);
            if (!string.IsNullOrEmpty(directory))
                await this.FileSystem.CreateDirectoryAsync(directory, cancellationToken).ConfigureAwait(false);

            var rawDestinationPath = PathEx.MakeCanonical(PathEx.Combine(targetDirectoryFileSystem.RootDirectory, storagePath), Path.DirectorySeparatorChar);
            // Overwrite is allowed unless CreateOnly is set. With CreateOnly, an existing target
            // makes the move fail before any database change is made.
            FileEx.Move(rawSourcePath, rawDestinationPath, !options.HasFlag(InstallPackageOptions.CreateOnly));

            await this.AfterPackageCopiedAsync(manifest, context, cancellationToken).ConfigureAwait(false);

            using (var db = new DB.Context())
            {
                await db.BeginTransactionAsync(IsolationLevel.ReadCommitted, cancellationToken).ConfigureAwait(false);

                var (versionId, nameId) = this.CreateOrUpdatePackage(
                    purl: purl,
                    db: db,
                    publishDate: DateTime.UtcNow,
                    packageSize: asset.Size,
                    cached: options.HasFlag(InstallPackageOptions.Cache),
                    listed: true,
                    manifest: manifestBytes,
                    md5: asset.MD5.ToByteArray(),
                    sha1: asset.SHA1.ToByteArray(),
                    sha256: asset.SHA256.ToByteArray(),
                    sha512: asset.SHA512.ToByteArray(),
                    fileName: context.FileName
                );

                await this.AfterPackageIndexedAsync(db, nameId, versionId, manifest, context, cancellationToken).ConfigureAwait(false);

                await db.CommitTransactionAsync(cancellationToken).ConfigureAwait(false);

                await NotifierMan.SendPackageNotificationsAsync(this, manifest, "PKGADD").ConfigureAwait(false);

                if (!options.HasFlag(InstallPackageOptions.SkipAnalysis))
                {
                    // perform analysis of the new package
                    try
                    {
                        await this.GetPackageAnalysisAsync(manifest, true, cancellationToken).ConfigureAwait(false);
                    }
                    catch
                    {
                        // suppress errors
                    }
                }

                // delete the asset
                await DB.Assets_DeleteItemAsync(asset.Id, (YNIndicator)false).ConfigureAwait(false);
            }
        }
        else
        {
            using (var stream = await assetFeed.OpenFileAsync(asset.FullName, FileAccessHints.RandomAccess).ConfigureAwait(false))
            {
                // The slow path goes through AddPackageAsync, so notifications, CreateOnly checks
                // and hashing all behave as they do for an upload.
                await this.AddPackageAsync(stream, options, cancellationToken: cancellationToken).ConfigureAwait(false);
            }

            if (deleteFromSource)
                await assetFeed.DeleteFileAsync(asset.FullName).ConfigureAwait(false);
        }
    }
    /// <summary>
    /// Gets a name id row for this feed's package name and the specified browsable package.
    /// </summary>
    /// <param name="id">PURL identifying the package.</param>
    /// <returns>A package name id row.</returns>
    public PackageNameId GetPackageNameId(BrowsablePackageId id) => new(this.FeedType, id.Name, id.Group, null);

    /// <summary>
    /// Gets license detection results for this package.
    /// </summary>
    /// <param name="package">Package information.</param>
    /// <param name="alwaysReanalyze">If true, perform licensing and vulnerability detection even if some
    /// analysis has been performed.</param>
    /// <param name="cancellationToken">Cancellation token indicating that the operation should be canceled.</param>
    /// <returns>Package analysis information.</returns>
    public Task<FeedPackageVersionAnalyses> GetPackageAnalysisAsync(IStandardPackageMetadata package, bool alwaysReanalyze, CancellationToken cancellationToken = default)
        => this.GetPackageAnalysisAsync(package, alwaysReanalyze, LogSinkShim.Null, cancellationToken);
    /// <summary>
    /// Gets license detection results for this package.
    /// </summary>
    /// <param name="package">Package information.</param>
    /// <param name="alwaysReanalyze">If true, perform licensing and vulnerability detection even if some
    /// analysis has been performed.</param>
    /// <param name="log">ILogger instance to use for logging analysis.</param>
    /// <param name="cancellationToken">Cancellation token indicating that the operation should be canceled.</param>
    /// <returns>Package analysis information.</returns>
    public async Task<FeedPackageVersionAnalyses> GetPackageAnalysisAsync(IStandardPackageMetadata package, bool alwaysReanalyze, ILogSink log, CancellationToken cancellationToken = default)
    {
        // EnsureDatabaseId may create the version id. This means analysis can run for packages
        // that are not stored in this feed.
        var packageVersionId = package.PUrl.EnsureDatabaseId().Id!.Value;

        // A stored result is reused only if it is under 5 minutes old and newer than the last
        // policy change. For example, a result from 3 minutes ago is discarded if the policies
        // were edited 1 minute ago.
        if (package.LocallyStored && !alwaysReanalyze)
        {
            // if the package was just analyzed (within 5 minutes), we don't analyze it again, and we check the database for an existing analysis instead
            var now = DateTime.UtcNow;
            var existingAnalysis = DB.FeedPackageVersions_GetAnalysis(this.FeedId, packageVersionId);
            if (existingAnalysis != null && (existingAnalysis.Analysis_Date > now.AddMinutes(-5) && existingAnalysis.Analysis_Date > this.LastPolicyUpdateDate))
            {
                log.LogInformation($"Analysis skipped due to recent analysis ({existingAnalysis.Analysis_Date}).");
                return existingAnalysis;
            }
        }

        log.LogInformation($"Package \"{package.PUrl}\" will analyzed with {(package.LocallyStored ? "local data" : "remote metadata")}");

        // By default, the latest patch is taken from versions stored in this feed. This is
        // replaced by the remote-metadata lookup only when that metadata was reached.
        Func<PackageVersion?>? latestPatchVersionGetter = () => this.GetLatestPatchVersion(package);

        // add any remote metadata
        if (
            (package is IStandardServerPackageMetadata serverPackage && !string.IsNullOrWhiteSpace(serverPackage.OriginUrl))
            || (package is IStandardCanonicalPackageMetadata canonicalPackage && !string.IsNullOrWhiteSpace(canonicalPackage.OriginUrl))
            )
        {
            var hasRemoteMetadata = false;
            // update connector origin if applicable
            if (package is IStandardServerPackageMetadata serverPackage2 && serverPackage2.LocalPackageInfo is not null)
            {
                hasRemoteMetadata = await RMetadataMan.UpdateConnectorOriginPackageAsync(serverPackage2.LocalPackageInfo, log);
            }
            else if (package is IStandardCanonicalPackageMetadata canonicalPackage2 && canonicalPackage2.LocalPackageInfo is not null)
            {
                hasRemoteMetadata = await RMetadataMan.UpdateConnectorOriginPackageAsync(canonicalPackage2.LocalPackageInfo, log);
            }
            else
            {
                hasRemoteMetadata = await RMetadataMan.GetRMetadataAsync(package.PUrl, log) != null;
            }

            // no error connecting to metadata, so reconstitute the patch getter function by
            // searching both the local packages and the remote metadata
            if (hasRemoteMetadata)
                latestPatchVersionGetter = () => RMetadataMan.GetLatestPatchVersion(package.PUrl, log);
        }

        // analyze the licenses
        List<LicenseMan.FoundLicense>? foundLicenses;
        if (this.SupportsLicenses && this.FeedConfig.LicensesEnabled)
        {
            log.LogDebug($"Detecting licenses for \"{package.PUrl.WithoutQualifier()}\"...");
            foundLicenses = await LicenseMan.FindLicensesAsync(package, this.GetFileWithinPackageAsync, cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false);
            log.LogInformation($"Found {foundLicenses.Count} licenses: {string.Join(", ", foundLicenses.Select(l => l.Definition.Code))}");

            // Detected licenses are recorded even for packages that are not stored locally. Only
            // the analysis result further down is limited to stored packages.
            await DB.Packages_RecordPackageLicensesAsync(packageVersionId, foundLicenses).ConfigureAwait(false);
        }
        else
        {
            foundLicenses = null;
        }

        // analyze the vulnerabilities
        List<VulnerabilityMan.PackageVulnerability>? vulnerabilities;
        if (this.SupportsVulnerabilities && this.FeedConfig.VulnerabilitiesEnabled)
        {
            log.LogDebug($"Detecting vulnerabilities for \"{package.Name}\" version \"{package.Version}\"...");
            vulnerabilities = VulnerabilityMan.GetVulnerabilitiesForPackageVersion(package.PUrl).ToList();
            log.LogInformation($"Found {vulnerabilities.Count} vulnerabilities.");
        }
        else
        {
            vulnerabilities = null;
        }

        // analyze the policies
        log.LogDebug($"Searching policies associated with feed \"{this.FeedName}\"...");
        var policies = PolicyMan.GetFeedPolicies((FeedId)(int?)this.FeedId);
        var policyString = policies.Count == 1 ? "policy" : "policies";
        log.LogInformation($"Found {policies.Count} {policyString} to use for analysis.");

        var result = PolicyMan.AnalyzePackage(
            policies,
            package,
            foundLicenses,
            vulnerabilities,
            null,
            latestPatchVersionGetter,
            log
        );

        var analysisResultCode = result.AnalysisResultCode;
        var analysisResultDetail = AH.NullIf(string.Join("; ", result.GetNoncomplianceIssuesDescriptions()), "");

        // Results for remote packages are computed and returned but not saved, so the 5-minute
        // reuse above never applies to them.
        if (package.LocallyStored)
        {
            DB.FeedPackageVersions_SetAnalysis(
                this.FeedId,
                packageVersionId,
                analysisResultCode,
                analysisResultDetail
            );
        }

        return new()
        {
            Feed_Id = this.FeedId,
            PackageVersion_Id = packageVersionId,
            Analysis_Date = DateTime.UtcNow,
            Result_Code = analysisResultCode,
            Detail_Text = analysisResultDetail
        };
    }
    /// <summary>
    /// Deletes the specified package version, or all versions of the package.
    /// </summary>
    /// <param name="id">Package to delete.</param>
    /// <param name="deleteAllVersions">Whether all versions of the package should be deleted.</param>
    /// <returns>Task representing async operation.</returns>
    public virtual async Task DeletePackageAsync(BrowsablePackageId id, bool deleteAllVersions)
    {
        ArgumentNullException.ThrowIfNull(id);

        var packages = this.GetPackageVersions(this.GetPackageNameId(id));
        if (!deleteAllVersions)
        {
            var version = id.Version;
            packages = packages.Where(v => PackageVersion<TVersion>.Parse(v.Package_Version).Equals(version));
        }

        foreach (var package in packages.ToList())
            await this.DeletePackageAsync(package.GetPUrl());
    }
    /// <summary>
    /// Validates the specified PURL for this feed and returns its canonical form.
    /// </summary>
    /// <param name="purl">Strongly typed information about the package version.</param>
    /// <returns>The canonical PURL.</returns>
    public virtual PackageVersionId GetCanonicalPackageVersionId(PackageVersionId purl)
    {
        ArgumentNullException.ThrowIfNull(purl);

        if (purl.Name.Type != this.PUrlPackageType)
            throw new HttpException(400, $"Invalid purl: this feed only supports {this.PUrlPackageType} packages.");

        // A qualifier is accepted only by feeds that store several files per version.
        if (!this.HasMultipleFilesPerPackage && !purl.Qualifier.IsEmpty)
            throw new HttpException(400, "Invalid purl: this feed does not use package qualifiers.");

        return purl;
    }
    /// <summary>
    /// Gets a value indicating whether the specified package can be downloaded.
    /// </summary>
    /// <param name="package">Package.</param>
    /// <param name="cancellationToken">Cancellation token indicating that the operation should be canceled.</param>
    /// <returns>Reason for blocking, or null if not blocked.</returns>
    public async ValueTask<string?> GetDownloadBlockReasonAsync(IStandardPackageMetadata package, bool bypassFreeEditionCheck = false, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(package);

        // A per-package override always wins over analysis, in either direction, and skips
        // analysis entirely.
        if (package.AllowDownloadOverride != null)
            return package.AllowDownloadOverride.Value ? null : "Package is configured to be always blocked.";

        var analysis = await this.GetPackageAnalysisAsync(package, false, LogSinkShim.Null, cancellationToken).ConfigureAwait(false);

        // Blocking applies only when the edition is not free, edge or invalid, the feed (or the
        // global default) does not allow noncompliant downloads, and the result code is "N". The
        // bypassFreeEditionCheck argument is not consulted here.
        if (!LicensingInformation.IsFreeEditionEdgeNodeOrInvalid
            && !(this.Data.AllowNoncompliant_Indicator ?? AlreFenConfig.Feeds.AllowNoncompliantDownloads)
            && analysis.Result_Code == "N")
        {
            return analysis.Detail_Text;
        }

        return null;
    }

    /// <summary>
    /// Gets a file within the specified package.
    /// </summary>
    /// <param name="purl">Strongly typed informatio about the package.</param>
    /// <param name="filePath">Package path to the file.</param>
    /// <param name="cancellationToken">A cancellation token that may be used to cancel the operation.</param>
    /// <returns>Stream containing the contents of the file.</returns>
    public virtual Task<PackageFileInfo?> GetFileWithinPackageAsync(PackageVersionId purl, string filePath, CancellationToken cancellationToken = default) => Task.FromResult<PackageFileInfo?>(null);
    /// <summary>
    /// Enumerates the files in the specified package.
    /// </summary>
    /// <param name="purl">Strongly typed information about the package.</param>
    /// <param name="cancellationToken">A cancellation token that may be used to cancel the operation.</param>
    public virtual IAsyncEnumerable<SlimFileSystemInfo> ListFilesWithinPackageAsync(PackageVersionId purl, CancellationToken cancellationToken = default) => AsyncEnumerable.Empty<SlimFileSystemInfo>();
    /// <summary>
    /// Gets the latest available patch version for the specified package.
    /// </summary>
    /// <param name="package">Package information.</param>
    public PackageVersion? GetLatestPatchVersion(IStandardPackageMetadata package)
    {
        // Max over an empty sequence gives null here, since PackageVersion is a reference type.
        return
            this.GetPackageVersions(package.PUrl.Name)
            .Select(p => PackageVersion<TVersion>.Parse(p.Package_Version))
            .Where(package.Version.MajorMinorEquals)
            .Max();
    }
    /// <summary>
    /// Gets alternate file names for the specified package version as a fallback mechanism. This is used by the Verification process when a matching
    /// blob cannot be found exactly. For example, NuGet adds the ".nupkg" suffix to package files which may break server consistency checks.
    /// </summary>
    /// <param name="package">Package to get alternate file names for.</param>
    /// <returns>List containing any alternate file names to check.</returns>
    protected virtual IEnumerable<string> GetPotentialAlternateFileNames(TPackageVersionRow package) => [];
    /// <summary>
    /// Validates the package name for a given package entry within the specified feed.
    /// </summary>
    /// <param name="purl">Strongly typed information about the package.</param>
    /// <param name="correctedPurl">The valid PURL.</param>
    protected virtual bool IsPackageNameValid(PackageVersionId purl, [NotNullWhen(false)] out PackageVersionId? correctedPurl)
    {
        correctedPurl = null;
        return true;
    }
    /// <summary>
    /// Validation for modified packages.
    /// </summary>
    /// <param name="context">Feed verification context.</param>
    /// <param name="cancellationToken">Cancellation token signifying termination of the operation.</param>
    internal override async Task VerifyFeedAsync(IFeedVerificationContext context, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(context);

        // Rows are loaded once up front. Rows deleted or merged later in this method are still the
        // ones that were iterated.
        var packages = this.GetPackageVersions().ToList();
        context.ReportTotalPackageCount(packages.Count);

        using var md5 = MD5.Create();
        using var sha1 = SHA1.Create();
        using var sha256 = SHA256.Create();
        using var sha512 = SHA512.Create();
        var hashes = new HashAlgorithm[] { md5, sha1, sha256, sha512 };

        var entriesToNormalize = new Dictionary<PackageVersionId, List<TPackageVersionRow>>();
        var entriesWithIncorrectNames = new List<PackageVersionId>();

        int i = 0;
        bool fileFound;
        foreach (var package in packages)
        {
            var purl = package.GetPUrl();

            // report progress
            context.ReportCurrentPackage(i++, purl.ToString());

            // check if the name is correct for the feed type, e.g if PowerShell "name.version.nupkg", or "name.version"
            if (!this.IsPackageNameValid(purl, out var correctedPurl))
            {
                this.LogWarning($"Invalid name: {purl} (expected: {correctedPurl})");
                entriesWithIncorrectNames.Add(purl);
            }

            // check the database version against the storage version
            var normalizedVersion = this.ParseVersion(package.Package_Version).ToNormalizedUniqueString();
            // Non-normalized rows are grouped under their canonical id and merged after the scan,
            // so that the rows being iterated are not changed mid-loop.
            if (normalizedVersion != package.Package_Version)
            {
                var canonicalPurl = new PackageVersionId(purl.Name, normalizedVersion, purl.Qualifier);
                if (!entriesToNormalize.TryGetValue(canonicalPurl, out var rows))
                    entriesToNormalize.Add(canonicalPurl, rows = new());

                this.LogWarning($"Nonnormalized version detected in {purl} (expected: {canonicalPurl})");
                rows.Add(package);
            }

            var storagePath = this.GetStoragePath(package);
            using (var stream = await OpenFileOrProblemAsync(storagePath, true).ConfigureAwait(false))
            {
                if (stream != null)
                {
                    await MultiHasher.ComputeHashesAsync(stream, hashes, cancellationToken).ConfigureAwait(false);

                    FileHashCheck(package.Hash_MD5_Bytes, md5, storagePath, out var update);
                    FileHashCheck(package.Hash_SHA1_Bytes, sha1, storagePath, out var x);
                    update |= x;
                    FileHashCheck(package.Hash_SHA256_Bytes, sha256, storagePath, out x);
                    update |= x;
                    FileHashCheck(package.Hash_SHA512_Bytes, sha512, storagePath, out x);
                    update |= x;

                    // The stored hashes are replaced by the hashes computed from the file.
                    // Verification trusts the file on disk over the database.
                    if (update)
                    {
                        await this.Db.FeedPackageVersions_CreateOrUpdatePackageVersionAsync(
                            Feed_Id: package.Feed_Id,
                            PackageVersion_Id: package.PackageVersion_Id,
                            Hash_MD5_Bytes: md5.Hash,
                            Hash_SHA1_Bytes: sha1.Hash,
                            Hash_SHA256_Bytes: sha256.Hash,
                            Hash_SHA512_Bytes: sha512.Hash
                        ).ConfigureAwait(false);
                    }
                }
                else
                {
                    fileFound = false;
                    this.LogWarning($"Package file {storagePath} does not exist.");

                    // A missing file is replaced by the first alternate name whose SHA-1 matches
                    // the stored one. A row with no stored SHA-1 never matches.
                    foreach (var altName in this.GetPotentialAlternateFileNames(package))
                    {
                        using (var altStream = await OpenFileOrProblemAsync(altName, false))
                        {
                            if (altStream != null)
                            {
                                var altHash = await SHA1.HashDataAsync(altStream, cancellationToken).ConfigureAwait(false);
                                if (package.Hash_SHA1_Bytes.AsSpan().SequenceEqual(altHash))
                                    fileFound = true;
                            }
                        }

                        if (fileFound)
                        {
                            this.LogInformation($"Found package file at {altName}; attempting to rename...");
                            await this.FileSystem.MoveFileAsync(altName, storagePath, true, cancellationToken).ConfigureAwait(false);
                            this.LogInformation($"Package file renamed to {storagePath}");
                            break;
                        }
                    }

                    // A row with no file is deleted only when DeleteMissing is set, and in its own
                    // transaction.
                    if (!fileFound && context.DeleteMissing)
                    {
                        this.LogWarning($"Package file {storagePath} does not exist; removing database entry...");
                        this.DeletePackageFromDatabase(purl, null);
                    }
                }
            }
        }

        foreach (var merge in entriesToNormalize)
        {
            var canonicalPurl = await merge.Key.EnsureDatabaseIdAsync(null);
            var rows = merge.Value;

            this.LogInformation($"Normalizing versions to {canonicalPurl}...");
            foreach (var nonCanonical in rows)
            {
                this.LogInformation($"Merging {nonCanonical.GetPUrl()} into {canonicalPurl}...");

                var mergeResult = await this.Db.FeedPackageVersions_MergePackageVersionAsync(
                    Feed_Id: this.FeedId,
                    Source_PackageVersion_Id: nonCanonical.PackageVersion_Id,
                    Target_PackageVersion_Id: canonicalPurl.Id,
                    SourceAction_Code: null
                ).ConfigureAwait(false);

                // A merge result of "U" means the row was moved to the canonical id, so the file
                // follows it. "D" means the canonical row already has the same content, so this
                // copy is removed. Any other result leaves both rows in place.
                switch (mergeResult)
                {
                    case "U":
                        {
                            var oldStoragePath = this.GetStoragePath(nonCanonical);
                            var newStoragePath = this.GetStoragePath(canonicalPurl);

                            this.LogInformation($"Renaming {oldStoragePath} to {newStoragePath}...");
                            await this.FileSystem.MoveFileAsync(oldStoragePath, newStoragePath, true, cancellationToken).ConfigureAwait(false);
                            break;
                        }

                    case "D":
                        {
                            var duplicateStoragePath = this.GetStoragePath(nonCanonical);

                            this.LogInformation($"Removing redundant pakage file at {duplicateStoragePath}...");
                            await this.FileSystem.DeleteFileAsync(duplicateStoragePath, cancellationToken).ConfigureAwait(false);
                            break;
                        }

                    default:
                        this.LogError($"Could not merge {nonCanonical.GetPUrl()} into {canonicalPurl} because they have different content hashes.");
                        break;
                }
            }
        }

        foreach (var incorrectPurl in entriesWithIncorrectNames)
        {
            var row = this.GetPackageVersion(incorrectPurl);
            // The name is checked again because the earlier merges may already have removed or
            // fixed this row.
            if (row != null && !this.IsPackageNameValid(incorrectPurl, out var correctedPurl))
            {
                var correctedId = correctedPurl.EnsureDatabaseId().Id!.Value;
                if (this.Db.FeedPackageVersions_MergePackageVersion(this.FeedId, row.PackageVersion_Id, correctedId, null) == "U")
                    await this.FileSystem.MoveFileAsync(this.GetStoragePath(row), this.GetStoragePath(correctedPurl), true, cancellationToken);
            }
        }

        var noncanonical = await this.Db.FeedPackageVersions_GetNoncanonicalAsync(this.FeedId).ConfigureAwait(false);
        if (noncanonical.Count > 0)
        {
            // merge entries that differ only in the casing of the package name into their canonical entry
            this.LogDebug($"Found {noncanonical.Count} packages with duplicate improperly-cased entries.");

            foreach (var nc in noncanonical)
            {
                // get the canonical PURL
                this.LogInformation($"Fixing {new PackageVersionId(new PackageNameId(nc.PackageType_Name, nc.Package_Name, nc.PackageGroup_Name), nc.Package_Version, nc.Qualifier_Text)}...");
                var canonicalId = this.Db.PackageVersionIds_GetOrCreatePackageVersionId(nc.Canonical_PackageName_Id, nc.Package_Version, nc.Qualifier_Text, (YNIndicator)true).Value;

                this.Db.FeedPackageVersions_MergePackageVersion(this.FeedId, nc.PackageVersion_Id, canonicalId, null);
            }
        }

        this.LogDebug("Checking for orphaned FeedPackages...");
        var orphaned = await this.Db.FeedPackages_GetOrphanedAsync(this.FeedId).ConfigureAwait(false);
        if (orphaned.Count > 0)
        {
            this.LogDebug($"Found {orphaned.Count} orphaned name entries.");

            foreach (var package in orphaned)
            {
                this.LogInformation($"Removing orphaned FeedPackages entry for {new PackageNameId(package.PackageType_Name, package.Package_Name, package.PackageGroup_Name, package.PackageName_Id)}...");
                this.Db.FeedPackages_DeletePackage(this.FeedId, package.PackageName_Id);
            }
        }
        else
        {
            this.LogDebug("No orphaned FeedPackages found.");
        }

        this.LogDebug("Recalculating latest versions of packages...");
        // Latest versions are recalculated from the current rows, after all merges and deletions.
        // A package with only prerelease versions gets null as its latest stable version.
        foreach (var group in this.GetPackageVersions().GroupBy(v => v.PackageName_Id))
        {
            var versions = group.Select(v => this.ParseVersion(v.Package_Version)).ToList();
            var latestVersion = versions.Max();
            var latestStableVersion = versions.Where(v => !v.IsPrerelease).Max();

            this.Db.FeedPackages_SetLatestVersions(
                this.FeedId,
                group.Key,
                latestVersion?.ToNormalizedUniqueString(),
                latestStableVersion?.ToNormalizedUniqueString()
            );
        }

        this.LogDebug("Health check complete; recording results...");
        this.Db.Feeds_RecordHealth(
            this.FeedId,
            Persistence.SerializeToPersistedObjectXml(new HealthCheck.FeedHealthInfo()),
            (YNIndicator)false,
            (YNIndicator)false
        );

        return;

        // Open the file or report an error.
        async Task<Stream?> OpenFileOrProblemAsync(string fileName, bool logError)
        {
            try
            {
                return await this.FileSystem.OpenReadAsync(fileName, FileAccessHints.SequentialScan, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                if (logError)
                    this.LogError($"Could not open {fileName}: {ex.Message}", ex);

                // Any open failure, not just a missing file, is treated as the file being absent.
                return null; // indicate that the file doesn't exist
            }
        }

        void FileHashCheck(byte[]? dbHash, HashAlgorithm calculatedHash, string storagePath, out bool update, [CallerArgumentExpression(nameof(calculatedHash))] string? hashName = null)
        {
            update = false;
            // AH.Equals is assumed to compare the array contents. Any mismatch, including a hash
            // missing from the database, marks the row for a rewrite.
            if (!AH.Equals(dbHash, calculatedHash.Hash))
            {
                this.LogWarning($"{storagePath}: updating {hashName} hash...");
                update = true;
            }
        }
    }
    /// <summary>
    /// Gets the storage path for the specified package.
    /// </summary>
    /// <param name="row">The package row.</param>
    /// <returns>The storage path.</returns>
    protected virtual string GetStoragePath(TPackageVersionRow row) => this.GetStoragePath(row.GetPUrl());
    /// <summary>
    /// Creates or updates a package version in the database.
    /// </summary>
    /// <param name="purl">Strongly typed information about the package version.</param>
    /// <param name="db">Database context.</param>
    /// <param name="publishDate">Publish date.</param>
    /// <param name="publishedBy">Package publisher.</param>
    /// <param name="packageSize">Package size.</param>
    /// <param name="cached">Whether the package is cached.</param>
    /// <param name="listed">Whether the package is listed.</param>
    /// <param name="allow">Whether the package is allowed.</param>
    /// <param name="manifest">Package manifest.</param>
    /// <param name="md5">MD5 hash of the package.</param>
    /// <param name="sha1">SHA1 hash of the package.</param>
    /// <param name="sha256">SHA256 hash of the package.</param>
    /// <param name="sha512">SHA512 hash of the package.</param>
    /// <param name="fileName">User-provided filename to associate with the package.</param>
    /// <param name="originUrl">Origin URL of the package.</param>
    /// <returns>An ID value indicating the newly inserted or updated package version.</returns>
    protected (int VersionId, int NameId) CreateOrUpdatePackage(
        PackageVersionId purl,
        DB.Context db,
        DateTime? publishDate = null,
        string? publishedBy = null,
        long? packageSize = null,
        bool? cached = null,
        bool? listed = null,
        bool? allow = null,
        byte[]? manifest = null,
        byte[]? md5 = null,
        byte[]? sha1 = null,
        byte[]? sha256 = null,
        byte[]? sha512 = null,
        string? fileName = null,
        string? originUrl = null
    )
    {
        // The create flag is on, so unknown names and versions get new ids here.
        int nameId = db.PackageNameIds_GetOrCreatePackageNameId(purl.Name.Type, purl.Name.Group, purl.Name.Name, (YNIndicator)true).Value;
        int versionId = db.PackageVersionIds_GetOrCreatePackageVersionId(nameId, purl.Version, (string?)purl.Qualifier, (YNIndicator)true).Value;

        db.FeedPackageVersions_CreateOrUpdatePackageVersion(
            Feed_Id: this.FeedId,
            PackageVersion_Id: versionId,
            Published_Date: publishDate,
            PublishedBy_User_Name: publishedBy,
            Package_Size: packageSize,
            Cached_Indicator: (YNIndicator?)cached,
            Listed_Indicator: (YNIndicator?)listed,
            Allow_Indicator: (YNIndicator?)allow,
            Manifest_Bytes: (VarBinaryInput)manifest,
            Hash_MD5_Bytes: md5,
            Hash_SHA1_Bytes: sha1,
            Hash_SHA256_Bytes: sha256,
            Hash_SHA512_Bytes: sha512,
            FileName_Text: fileName,
            Origin_Url: originUrl
        );

        // The latest versions are recalculated from every row for the package, including the one
        // just written, inside the caller's transaction.
        this.SetLatestVersions(db, nameId, db.FeedPackageVersions_GetPackageVersions(this.FeedId, nameId));

        return (versionId, nameId);
    }

    /// <summary>
    /// Validates a package manifest before the package is added to the feed.
    /// </summary>
    protected virtual Task ValidateManifestBeforeAddAsync(IStandardPackageMetadata manifest, PackageInstallContext context, InstallPackageOptions options, CancellationToken cancellationToken) => Task.CompletedTask;
    /// <summary>
    /// Derived types can add a method to apply tasks after a package is copied to the file system but before it is indexed.
    /// </summary>
    /// <param name="manifest">Package information.</param>
    /// <param name="context">Context for installing the package.</param>
    /// <param name="cancellationToken">Cancellation token indicating that the operation should be canceled.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    protected virtual Task AfterPackageCopiedAsync(IStandardPackageMetadata manifest, PackageInstallContext context, CancellationToken cancellationToken) => Task.CompletedTask;
    /// <summary>
    /// Derived types can add a method to apply tasks after a package is indexed in the database.
    /// </summary>
    /// <param name="db">Database context.</param>
    /// <param name="packageNameId">Package name id.</param>
    /// <param name="packageVersionId">Package version id.</param>
    /// <param name="manifest">Package information.</param>
    /// <param name="context">Context for installing the package.</param>
    /// <param name="cancellationToken">Cancellation token indicating that the operation should be canceled.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    protected virtual Task AfterPackageIndexedAsync(DB.Context db, int packageNameId, int packageVersionId, IStandardPackageMetadata manifest, PackageInstallContext context, CancellationToken cancellationToken) => Task.CompletedTask;
    /// <summary>
    /// Translates column values for replication to a v22 feed.
    /// </summary>
    /// <param name="p">Replication package information.</param>
    /// <param name="versionRow">Information about the row in the database.</param>
    protected virtual void TranslateToAlreFen2022(Data.Tables.Packages_FeedSync p, TPackageVersionRow versionRow)
    {
    }
    /// <summary>
    /// Performs any necessary translations of the PURL received from a v22 feed.
    /// </summary>
    /// <param name="packageId">Replication PURL.</param>
    protected virtual ReplicationPackageId TranslateFromAlreFen2022(ReplicationPackageId packageId) => packageId;
    /// <summary>
    /// Gets a new insert manifest object for replication based on the specified replication package information.
    /// </summary>
    /// <param name="package">Package info received from another instance.</param>
    protected virtual PackageInstallContext GetInstallContextForReplication(FeedSyncPackageInfo package)
    {
        return new()
        {
            PUrl = new PackageVersionId(new PackageNameId(this.PUrlPackageType, package.PackageId.Name, package.PackageId.Group), package.PackageId.Version, package.PackageId.FileType)
        };
    }

    /// <summary>
    /// Base implementation of ImportLegacyPackageDataAsync for older feed types.
    /// </summary>
    private protected async Task ImportLegacyPackageDataAsync<TOldRow>(ImportLegacyPackageDataContext context, IEnumerable<TOldRow> oldRows, Func<TOldRow, Task<(int OldPackageNameId, PackageVersion<TVersion>, long Downloads)>> importAsync, CancellationToken cancellationToken)
    {
        // This is keyed by the old package name id. It collects the latest version, the latest
        // stable version and the summed downloads per package, which are written in one call after
        // every row has been read.
        var latestVersions = new SortedList<int, PackageImportData>();

        int rowCount = 0;
        foreach (var old in oldRows)
        {
            rowCount++;

            // Each row is tried up to MaxRetryCount (3) times. After the last failure the
            // exception is rethrown unless IgnoreFailedPackages is set, in which case the row is
            // skipped silently apart from the logged warning.
            for (int attempts = 1; attempts <= MaxRetryCount; attempts++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    await ReadRowAsync(old).ConfigureAwait(false);
                    break;
                }
                catch (Exception ex)
                {
                    this.LogWarning($"Error reading package: {ex.Message}");
                    if (attempts < MaxRetryCount)
                        this.LogDebug("Retrying...");
                    else if (!context.IgnoreFailedPackages)
                        throw;
                }
            }
        }

        if (context.VerboseLogging)
            this.LogDebug($"Read {rowCount} rows into {latestVersions.Count} packages.");

        await this.Db.FeedPackages_UpdatePackageDataAsync(
            this.FeedId,
            latestVersions.Select(p => new Data.TableTypes.FeedPackageEntry
            {
                PackageName_Id = p.Key,
                Latest_Package_Version = p.Value.LatestVersion?.ToNormalizedUniqueString(),
                LatestStable_Package_Version = p.Value.LatestStableVersion?.ToNormalizedUniqueString(),
                Total_Download_Count = p.Value.TotalDownloads
            }),
            (YNIndicator)false
        ).ConfigureAwait(false);

        return;

        async Task ReadRowAsync(TOldRow old)
        {
            if (context.VerboseLogging)
                this.LogDebug($"Reading package #{rowCount}...");

            var (oldPackageId, packageVersion, downloads) = await importAsync(old).ConfigureAwait(false);
            if (context.VerboseLogging)
                this.LogDebug($"Read as (NameId={oldPackageId},Ver={packageVersion}).");

            // Rows for the same package can come in any order, so the entry is created the first
            // time a package is seen and then folded with each later row.
            if (!latestVersions.TryGetValue(oldPackageId, out var latestVersion))
            {
                latestVersion = new PackageImportData();
                latestVersions[oldPackageId] = latestVersion;
            }

            // A retried row that failed after Update ran would be counted twice. Update is the
            // last step, so a failure inside importAsync adds nothing.
            latestVersion.Update(packageVersion, downloads);
        }
    }

    internal override async Task PurgeFeedAsync()
    {
        this.LogDebug("Fetching package list...");
        var packages = this.GetPackageVersions().ToList();
        this.LogDebug($"Feed contains {packages.Count} packages.");
        foreach (var package in packages)
        {
            var purl = package.GetPUrl();
            try
            {
                this.LogDebug($"Deleting {purl}...");
                // A failure on one package is logged and the purge moves on to the rest.
                await this.DeletePackageAsync(purl, purged: false).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                this.LogError($"Unable to delete {purl}: {ex.Message}");
            }
        }
    }

    private TPackageVersionRow? DeletePackageFromDatabase(PackageVersionId id, DB.Context? db)
    {
        bool commit;
        if (db == null)
        {
            db = new DB.Context();
            db.BeginTransaction();
            commit = true;
        }
        else
        {
            commit = false;
        }

        try
        {
            // When no context is passed, this method owns its own transaction and commits and
            // disposes it. A context passed in is left for the caller to commit.
            var packages = this.GetPackageVersions((PackageNameId)id, db).ToList();
            var package = packages.FirstOrDefault(v => (IPackageVersionId)v == id);
            if (package == null)
                return null;

            packages.Remove(package);

            // When the last version is removed, the latest versions are not reset. This matters
            // because SetLatestVersions cannot take an empty list.
            if (packages.Count > 0)
            {
                this.SetLatestVersions(db, package.PackageName_Id, packages);
            }

            db.FeedPackageVersions_DeletePackageVersion(this.FeedId, package.PackageVersion_Id);

            if (commit)
                db.CommitTransaction();

            return package;
        }
        finally
        {
            if (commit)
                db.Dispose();
        }
    }

    private void SetLatestVersions<T>(DB.Context db, int packageNameId, IEnumerable<T> packageVersions)
        where T : IPackageVersionTable
    {
        var versions = packageVersions.Select(v => PackageVersion<TVersion>.Parse(v.Package_Version)).ToList();
        // Max on an empty list gives null, so callers must pass at least one version.
        var latestVersion = versions.Max()!;
        var latestStableVersion = versions.Where(v => !v.IsPrerelease).ToList();
        var latestStable = latestStableVersion.Count > 0 ? latestStableVersion.Max()!.ToNormalizedUniqueString() : null;

        db.FeedPackages_SetLatestVersions(this.FeedId, packageNameId, latestVersion.ToNormalizedUniqueString(), latestStable);
    }

    private Task SetPackageStatusAsync(TPackageVersionRow row, PackageStatus status, DB.Context db)
    {
        return db.FeedPackageVersions_CreateOrUpdatePackageVersionAsync(
                Feed_Id: this.FeedId,
                PackageVersion_Id: row.PackageVersion_Id,
                Listed_Indicator: (YNIndicator?)status.Listed,
                Allow_Indicator: (YNIndicator?)status.Allow,
                Deprecated_Indicator: status.Deprecated ? YNIndicator.Yes : null,
                DeprecationReason_Text: status.DeprecationReason,
                ClearAllow_Indicator: (YNIndicator)status.ClearAllowed
            );
    }

    private PackageVersionId NormalizeVersion(PackageVersionId purl)
    {
        var normalizedVersion = this.ParseVersion(purl.Version).ToNormalizedUniqueString();
        // The same instance is returned when the version is already normalized, so reference and
        // equality checks on the result still match the input.
        return normalizedVersion == purl.Version ? purl : new(purl.Name, normalizedVersion, purl.Qualifier);
    }

    private sealed class PackageImportData
    {
        public PackageVersion<TVersion>? LatestVersion { get; private set; }
        public PackageVersion<TVersion>? LatestStableVersion { get; private set; }
        public long TotalDownloads { get; private set; }

        public void Update(PackageVersion<TVersion> version, long downloads)
        {
            // CompareTo is called with a null latest value on the first row. The first version is
            // taken only if it compares greater than null.
            if (version.CompareTo(this.LatestVersion) > 0)
                this.LatestVersion = version;

            if (!version.IsPrerelease && version.CompareTo(this.LatestStableVersion) > 0)
                this.LatestStableVersion = version;

            this.TotalDownloads += downloads;
        }
    }
    private readonly record struct PackageVersionKey(int PackageNameId, PackageVersion<TVersion> Version);
    private sealed class QueryApiPackage : IFeedQueryPackage
    {
        private readonly FeedPackageVersions_Extended p;
        public QueryApiPackage(FeedPackageVersions_Extended row) => this.p = row;

        public PackageVersionId PUrl => this.p.GetPUrl();
        public long TotalDownloads => this.p.Total_Download_Count;
        public long Downloads => this.p.Download_Count;
        public DateTime Published => this.p.Published_Date;
        public string? PublishedBy => this.p.PublishedBy_User_Name;
        public long Size => this.p.Package_Size;
        public bool Listed => this.p.Listed_Indicator;
        public byte[]? MD5 => this.p.Hash_MD5_Bytes;
        public byte[]? SHA1 => this.p.Hash_SHA1_Bytes;
        public byte[]? SHA256 => this.p.Hash_SHA256_Bytes;
        public byte[]? SHA512 => this.p.Hash_SHA512_Bytes;
        public bool? Allow => this.p.Allow_Indicator;
        public bool Deprecated => this.p.IsDeprecated;
        public string? DeprecationReason => this.p.DeprecationReason_Text;
    }
    /// <summary>
    /// A process-wide singleton that coalesces download counts so that a burst of downloads does
    /// not cause one database write each. All of its state is guarded by stateLock.
    /// </summary>
    private sealed class FeedPackageDownloadUpdater
    {
        private readonly object stateLock = new();
        private readonly Dictionary<PendingRecord, RecordUpdate> pendingRecords = [];
        private Task? updateTask;

        private FeedPackageDownloadUpdater()
        {
        }

        public static FeedPackageDownloadUpdater Instance { get; } = new();

        public Task WaitForPendingAsync()
        {
            // The task returned may already be complete. Downloads recorded after this call can
            // start a new task that this one does not cover.
            return this.updateTask ?? Task.CompletedTask;
        }
        public void RecordDownload(int feedId, PackageVersionId version)
        {
            lock (this.stateLock)
            {
                if (this.updateTask == null || this.updateTask.IsCompleted)
                {
                    // The first download after an idle period is written straight away; downloads
                    // that arrive while that write is running pile up in pendingRecords and are
                    // flushed as one batch by the continuation. Once the task completes, the next
                    // download starts a fresh cycle.
                    this.updateTask = CreateRecordDownloadAsync(feedId, version).ContinueWith(this.SubmitPendingBatchAsync);
                }
                else
                {
                    // Repeat downloads of the same feed and version while a write is in flight
                    // only bump the counter and refresh the date. For example, three downloads
                    // arriving during one write become a single entry with IncrementBy 3.
                    if (this.pendingRecords.TryGetValue(new PendingRecord(feedId, version), out var record))
                    {
                        record.Increment();
                    }
                    else
                    {
                        this.pendingRecords.Add(new PendingRecord(feedId, version), new());
                    }
                }
            }
        }

        private static async Task CreateRecordDownloadAsync(int feedId, PackageVersionId pver)
        {
            // The name and version ids are looked up with the create flag off, so a download for
            // an unknown package is dropped instead of creating ids.
            var nameId = pver.Name.Id
                ?? await DB.PackageNameIds_GetOrCreatePackageNameIdAsync(pver.Name.Type, pver.Name.Group, pver.Name.Name, (YNIndicator)false);

            if (nameId != null)
            {
                var verId = pver.Id;
                if (verId == null)
                    verId = await DB.PackageVersionIds_GetOrCreatePackageVersionIdAsync(nameId, pver.Version, (string?)pver.Qualifier, (YNIndicator)false);

                if (verId != null)
                    await DB.FeedPackageVersions_RecordDownloadAsync(feedId, verId, nameId);
            }
        }
        /// <summary>
        /// This runs as the continuation of the first write, whether that write succeeded or
        /// failed. It holds the lock while it builds the batch, so RecordDownload cannot add
        /// entries that would then be lost by the Clear below.
        /// </summary>
        private Task SubmitPendingBatchAsync(object a)
        {
            lock (this.stateLock)
            {
                List<PackageDownloadEntry> entries = new();

                foreach (var p in this.pendingRecords)
                {
                    var pver = p.Key.version;
                    // Unlike the single write, the batch path resolves ids synchronously because
                    // it runs inside a lock, and an await is not allowed there.
                    var nameId = pver.Name.Id ?? DB.PackageNameIds_GetOrCreatePackageNameId(pver.Name.Type, pver.Name.Group, pver.Name.Name, (YNIndicator)false);

                    if (nameId != null)
                    {
                        var verId = pver.Id ?? DB.PackageVersionIds_GetOrCreatePackageVersionId(nameId, pver.Version, (string?)pver.Qualifier, (YNIndicator)false);

                        if (verId != null)
                        {
                            entries.Add(new PackageDownloadEntry
                            {
                                Feed_Id = p.Key.FeedId,
                                PackageVersion_Id = verId.Value,
                                PackageName_Id = nameId.Value,
                                IncrementBy_Count = p.Value.IncrementBy,
                                LastDownloaded_Date = p.Value.DownloadDate,
                            });
                        }
                    }
                }

                // The dictionary is cleared before the bulk write completes. If that write fails,
                // those counts are not retried.
                this.pendingRecords.Clear();

                return DB.FeedPackageVersions_RecordDownloadBulkAsync(entries);
            }
        }

        private readonly record struct PendingRecord(int FeedId, PackageVersionId version);
        /// <summary>
        /// A new entry already counts one download, the one that created it, and is stamped with
        /// the current time.
        /// </summary>
        private sealed class RecordUpdate
        {
            public RecordUpdate()
            {
                this.IncrementBy = 1;
                this.DownloadDate = DateTime.UtcNow;
            }
            public int IncrementBy { get; private set; }
            public DateTime DownloadDate { get; private set; }
            public void Increment()
            {
                this.IncrementBy++;
                this.DownloadDate = DateTime.UtcNow;
            }
        }
    }

    #region IComplianceAnalyzerFeed Members

    async IAsyncEnumerable<ComplianceAnalyzerInfo> IComplianceAnalyzerFeed.GetComplianceAnalyzerInfos([EnumeratorCancellation] CancellationToken cancellationToken)
    {
        foreach (var package in this.GetPackageVersions())
        {
            var packageInfo = this.ReadPackageMetadata(package);
            var licenses = await LicenseMan.FindLicensesAsync(packageInfo, this.GetFileWithinPackageAsync, cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false);

            yield return new ComplianceAnalyzerInfo(packageInfo, licenses);
        }
    }

    #endregion

    #region IDropPathFeed Members
    Task IDropPathFeed.InstallPackageAsync(string fileName, Stream packageStream, InstallPackageOptions options)
    {
        ArgumentNullException.ThrowIfNull(fileName);
        ArgumentNullException.ThrowIfNull(packageStream);

        var context = new PackageInstallContext
        {
            FileName = fileName
        };

        return this.AddPackageAsync(packageStream, options, context);
    }
    #endregion

    #region IPromotionFeed Members

    async Task IPromotionFeed.PromotePackageAsync(PromotionOptions options, Feed toFeed, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(toFeed);

        options.ValidateArguments();

        // Promotion goes only to a feed with the same row, version and connector types.
        if (toFeed is not StandardPackageFeed<TPackageVersionRow, TVersion, TConnector> otherFeed)
            throw new ArgumentException("Target feed must be the same type as the source feed.");

        bool packagePromoted = false;

        // Every file of the version is copied, and the cancellation token is passed to each copy.
        // If even one file is added before a later one fails, no promotion is recorded.
        await foreach (var package in this.OpenAllPackagesAsync(this.GetPackageNameId(options.PackageId), (PackageVersion<TVersion>)options.PackageId.Version, cancellationToken).ConfigureAwait(false))
        using (package)
        {
            await otherFeed.AddPackageAsync(package.Stream, InstallPackageOptions.Promotion, package.InstallContext, cancellationToken: cancellationToken).ConfigureAwait(false);
            packagePromoted = true;
        }

        if (!packagePromoted)
            throw new ArgumentException("Package not found in source feed.");

        await DB.Packages_RecordPackagePromotionAsync(
            options.PackageId.Name,
            options.PackageId.Version.ToNormalizedUniqueString(),
            options.PackageId.Group,
            this.FeedName,
            toFeed.FeedName,
            options.PromotedBy,
            options.Comments
        ).ConfigureAwait(false);
    }

    #endregion

    #region IRetentionFeed Implementations
    async ValueTask<long> IRetentionFeed.GetFeedSizeAsync(CancellationToken cancellationToken)
        => await this.Db.FeedPackageVersions_GetTotalSizeAsync(this.FeedId).ConfigureAwait(false) ?? 0;

    IAsyncEnumerable<StandardRetentionPackage<TVersion>> IRetentionFeed<StandardRetentionPackage<TVersion>>.EnumerateItemsAsync(bool cachedOnly, bool prereleaseOnly, CancellationToken cancellationToken)
    {
        // When a version can have several files, its rows are grouped so that retention keeps or
        // deletes a version as a whole.
        return (this.HasMultipleFilesPerPackage ? EnumerateMultipleFilesPerPackage() : EnumerateSingleFilePackages()).ToAsyncEnumerable();

        IEnumerable<StandardRetentionPackage<TVersion>> EnumerateMultipleFilesPerPackage()
        {
            var items = new Dictionary<PackageVersionKey, StandardRetentionPackage<TVersion>>();
            foreach (var package in this.Db.FeedPackageVersions_GetRetentionPackages(this.FeedId, (YNIndicator)cachedOnly))
            {
                var version = PackageVersion<TVersion>.Parse(package.Package_Version);
                if (prereleaseOnly && !version.IsPrerelease)
                    continue;

                var key = new PackageVersionKey(package.PackageName_Id, version);

                if (items.TryGetValue(key, out var item))
                {
                    item.Add(package);
                }
                else
                {
                    // The key is the parsed version, so rows whose version text differs only in
                    // form fall into the same group.
                    items.Add(key, new(package, version));
                }
            }

            return items.Values;
        }

        IEnumerable<StandardRetentionPackage<TVersion>> EnumerateSingleFilePackages()
        {
            foreach (var package in this.Db.FeedPackageVersions_GetRetentionPackages(this.FeedId, (YNIndicator)cachedOnly))
            {
                var version = PackageVersion<TVersion>.Parse(package.Package_Version);
                if (prereleaseOnly && !version.IsPrerelease)
                    continue;

                yield return new(package, PackageVersion<TVersion>.Parse(package.Package_Version));
            }
        }
    }

    async Task IRetentionFeed<StandardRetentionPackage<TVersion>>.DeleteItemAsync(StandardRetentionPackage<TVersion> item, CancellationToken cancellationToken)
    {
        // Retention deletes are sent as purges, which raises the PKGPGD notification rather than
        // PKGDEL.
        foreach (var purl in item.PUrls)
            await this.DeletePackageAsync(purl, purged: true, cancellationToken: cancellationToken).ConfigureAwait(false);
    }
    #endregion

    #region IPackageReplicationFeed Members

    async Task<FeedSyncPackageInfo?> IPackageReplicationFeed.GetPackageAsync(ReplicationPackageId packageId, FeedSyncContext context, CancellationToken cancellationToken)
    {
        // get the canonical package name
        var canonicalId = packageId;
        if (context.IsRemoteVersion22OrLower)
        {
            canonicalId = this.TranslateFromAlreFen2022(packageId);
        }

        var package = await this.GetReplicationPackageAsync(canonicalId, context, cancellationToken).ConfigureAwait(false);
        // When no translation was needed, the package is returned as it is. Otherwise the id the
        // caller sent is restored on the result.
        if (package == null || canonicalId == packageId)
            return package;

        // convert to the original, non-canonical package name
        return package with { PackageId = packageId };
    }
    Task IPackageReplicationFeed.InstallPackageAsync(FeedSyncPackageInfo package, FeedSyncContext context, CancellationToken cancellationToken)
    {
        // convert from a non-canonical name, which can be sent by alrefen < 23
        if (context.IsRemoteVersion22OrLower)
        {
            package = package with { PackageId = this.TranslateFromAlreFen2022(package.PackageId) };
        }

        return this.InstallReplicationPackageAsync(package, context, cancellationToken);
    }
    Task IPackageReplicationFeed.DeletePackageAsync(ReplicationPackageId packageId, FeedSyncContext context, CancellationToken cancellationToken)
    {
        // convert from a non-canonical name, which can be sent by alrefen < 23
        if (context.IsRemoteVersion22OrLower)
        {
            packageId = this.TranslateFromAlreFen2022(packageId);
        }

        return this.DeleteReplicationPackageAsync(packageId, context, cancellationToken);
    }
    IAsyncEnumerable<Data.Tables.Packages_FeedSync> IPackageReplicationFeed.GetPackageDeletesAsync(FeedSyncContext context, CancellationToken cancellationToken)
    {
        return this.GetReplicationPackageDeletesAsync(context, cancellationToken)
            .OrderBy(p => p.Group_Name)
            .ThenBy(p => p.Package_Name);
    }
    IAsyncEnumerable<Data.Tables.Packages_FeedSync> IPackageReplicationFeed.GetPackagesAsync(FeedSyncContext context, CancellationToken cancellationToken)
    {
        return this.GetReplicationPackagesAsync(context, cancellationToken)
            .OrderBy(p => p.Group_Name)
            .ThenBy(p => p.Package_Name);
    }

    /// <summary>
    /// Derived types can override this method to provide a list of packages to remove from remote feeds for replication.
    /// </summary>
    /// <param name="context">Information about the sync process.</param>
    /// <param name="cancellationToken">Cancellation token signifying termination of the operation.</param>
    /// <returns>A collection of packages.</returns>
    protected virtual IAsyncEnumerable<Data.Tables.Packages_FeedSync> GetReplicationPackageDeletesAsync(FeedSyncContext context, CancellationToken cancellationToken)
    {
        if (context.IsRemoteVersion22OrLower)
            return GetPackageDeletesFallbackAsync();
        else
            return this.Db.Packages_GetDeletedPackages23(this.FeedId).ToAsyncEnumerable();

        IAsyncEnumerable<Data.Tables.Packages_FeedSync> GetPackageDeletesFallbackAsync()
        {
            return this.Db.Packages_GetDeletedPackages23(this.FeedId)
                .Select(p =>
                {
                    // No version row exists for deleted packages, so overrides of
                    // TranslateToAlreFen2022 must allow a null row on this path.
                    this.TranslateToAlreFen2022(p, null!);
                    return p;
                })
                .ToAsyncEnumerable();
        }
    }
    /// <summary>
    /// Derived types can override this method to provide a list of packages in remote feeds for replication.
    /// </summary>
    /// <param name="context">Information about the sync process.</param>
    /// <param name="cancellationToken">Cancellation token signifying termination of the operation.</param>
    /// <returns>A collection of packages.</returns>
    protected virtual IAsyncEnumerable<Data.Tables.Packages_FeedSync> GetReplicationPackagesAsync(FeedSyncContext context, CancellationToken cancellationToken)
    {
        var isClientAlreFen2022OrOlder = context.IsRemoteVersion22OrLower;
        return this.GetPackageVersions()
            .Where(p => !p.Cached_Indicator) // don't replicate cached packages
            .Select(p =>
            {
                var pfs = new Data.Tables.Packages_FeedSync
                {
                    Feed_Id = p.Feed_Id,
                    Package_Name = p.Package_Name,
                    Group_Name = p.PackageGroup_Name,
                    Version_Text = p.Package_Version,
                    File_Type = p.Qualifier_Text,
                    Updated_Date = p.Published_Date,
                    Package_Hash = p.Hash_SHA512_Bytes ?? p.Hash_SHA256_Bytes ?? p.Hash_SHA1_Bytes ?? p.Hash_MD5_Bytes,
                    MD5 = p.Hash_MD5_Bytes,
                    SHA1 = p.Hash_SHA1_Bytes,
                    SHA256 = p.Hash_SHA256_Bytes,
                    SHA512 = p.Hash_SHA512_Bytes
                };

                if (isClientAlreFen2022OrOlder)
                    this.TranslateToAlreFen2022(pfs, p);

                return pfs;
            })
            .ToAsyncEnumerable();
    }
    /// <summary>
    /// Derived types can override this method to implement a replication download.
    /// </summary>
    /// <param name="packageId">Information about the package to download.</param>
    /// <param name="context">Information about the sync process.</param>
    /// <param name="cancellationToken">Cancellation token signifying termination of the operation.</param>
    /// <returns>A package content stream, or null if the package doesn't exist.</returns>
    protected virtual async Task<FeedSyncPackageInfo?> GetReplicationPackageAsync(ReplicationPackageId packageId, FeedSyncContext context, CancellationToken cancellationToken)
    {
        PackageVersionId purl = new(new(this.FeedType, packageId.Name, packageId.Group), packageId.Version, packageId.FileType);
        var package = this.GetPackageVersion(purl);
        if (package == null)
            return null;

        var storagePath = this.GetStoragePath(package);

        try
        {
            var stream = await this.FileSystem.OpenReadAsync(storagePath, FileAccessHints.SequentialScan, cancellationToken).ConfigureAwait(false);
            if (stream == null)
                return null;

            return new FeedSyncPackageInfo(packageId, stream)
            {
                DownloadCount = package.Download_Count,
                PublishDate = package.Published_Date,
                Unlisted = !package.Listed_Indicator
            };
        }
        catch (FileNotFoundException)
        {
            return null;
        }
    }
    /// <summary>
    /// Derived types can override this method to implement a replication install.
    /// </summary>
    /// <param name="package">Information about the package to download.</param>
    /// <param name="context">Information about the sync process.</param>
    /// <param name="cancellationToken">Cancellation token signifying termination of the operation.</param>
    protected virtual Task InstallReplicationPackageAsync(FeedSyncPackageInfo package, FeedSyncContext context, CancellationToken cancellationToken)
    {
        return this.AddPackageAsync(package.PackageStream, InstallPackageOptions.Default, this.GetInstallContextForReplication(package), package.PublishDate, !package.Unlisted, cancellationToken);
    }
    /// <summary>
    /// Derived types can override this method to implement a replication delete.
    /// </summary>
    /// <param name="packageId">Information about the package to delete.</param>
    /// <param name="context">Information about the sync process.</param>
    /// <param name="cancellationToken">Cancellation token signifying termination of the operation.</param>
    protected virtual Task DeleteReplicationPackageAsync(ReplicationPackageId packageId, FeedSyncContext context, CancellationToken cancellationToken)
    {
        PackageVersionId purl = new(new(this.FeedType, packageId.Name, packageId.Group), packageId.Version, packageId.FileType);
        return this.DeletePackageAsync(purl, false, cancellationToken: cancellationToken);
    }
    #endregion

    #region IPackageQueryableFeed

    IAsyncEnumerable<FeedQueryLatestPackage> IPackageQueryableFeed.GetLatestPackagesAsync(string? group, string? name, bool stableOnly, CancellationToken cancellationToken)
    {
        return this.Db.FeedPackageVersions_GetPackageVersions(this.FeedId, null, this.PUrlPackageType, group, name)
            .Where(v => !stableOnly || !PackageVersion<TVersion>.Parse(v.Package_Version).IsPrerelease)
            .GroupBy(v => v.PackageName_Id)
            .Select(g =>
            {
                // The versions are sorted from newest to oldest so that the first row is the
                // latest. This relies on the group never being empty.
                var versions = g.OrderByDescending(v => PackageVersion<TVersion>.Parse(v.Package_Version)).ToList();
                return new FeedQueryLatestPackage(
                    new QueryApiPackage(versions[0]),
                    versions.Select(v => v.Package_Version).Distinct(StringComparer.OrdinalIgnoreCase).ToList()
                );
            })
            .ToAsyncEnumerable();
    }
    IAsyncEnumerable<IFeedQueryPackage> IPackageQueryableFeed.GetPackageVersionsAsync(string? group, string? name, string? version, CancellationToken cancellationToken)
    {
        // An empty version means all versions. Otherwise versions are compared after parsing, so
        // different spellings of the same version match.
        PackageVersion<TVersion>? pver = string.IsNullOrEmpty(version) ? null : PackageVersion<TVersion>.Parse(version);

        return this.Db.FeedPackageVersions_GetPackageVersions(this.FeedId, null, this.PUrlPackageType, group, name)
            .Where(v => string.IsNullOrEmpty(version) || PackageVersion<TVersion>.Parse(v.Package_Version).Equals(pver))
            .Select(v => (IFeedQueryPackage)new QueryApiPackage(v))
            .ToAsyncEnumerable();
    }

    async Task<FeedQueryOpenPackage?> IPackageQueryableFeed.OpenPackageAsync(PackageVersionId purl, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(purl);

        var row = this.GetPackageVersion(purl);
        if (row == null)
        {
            // A version that does not match a stored row falls back to the aliases "latest" or
            // "latest-stable", which both skip prereleases, and "latest-unstable", which includes
            // them. A qualifier must then match exactly.
            IEnumerable<TPackageVersionRow> rows = purl.Version switch
            {
                "latest" or "latest-stable" =>
                    this.GetPackageVersions(purl.Name)
                        .Where(p => !PackageVersion<TVersion>.Parse(p.Package_Version).IsPrerelease)
                        .MaxByGroup(p => PackageVersion<TVersion>.Parse(p.Package_Version)),

                "latest-unstable" =>
                    this.GetPackageVersions(purl.Name)
                        .MaxByGroup(p => PackageVersion<TVersion>.Parse(p.Package_Version)),

                _ => []
            };

            row = rows.FirstOrDefault(r => new PUrlQualifier(r.Qualifier_Text) == purl.Qualifier);

            if (row is null)
                return null;
        }

        var storagePath = this.GetStoragePath(row);

        var stream = await this.FileSystem.OpenReadAsync(storagePath, FileAccessHints.SequentialScan, cancellationToken).ConfigureAwait(false);
        if (stream == null)
            return null;

        return new FeedQueryOpenPackage(stream, row.Package_Size, PathEx.GetFileName(storagePath), null);

    }
    Task IPackageQueryableFeed.AddPackageAsync(Stream stream, InstallPackageOptions options, PackageInstallContext? context, CancellationToken cancellationToken)
    {
        return this.AddPackageAsync(stream, options, context, null, true, cancellationToken);
    }
    Task IPackageQueryableFeed.DeletePackageAsync(PackageVersionId purl, CancellationToken cancellationToken)
    {
        return this.DeletePackageAsync(purl, false, null, cancellationToken);
    }
    #endregion
}
