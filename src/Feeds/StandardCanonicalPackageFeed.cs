/*
 * Serves one package feed whose versions are stored as database rows, and merges them with the
 * packages its upstream connectors offer. Lookups and listings read local rows first through
 * GetPackageVersions and GetLocalPackage, then walk each connector in order, dropping duplicates
 * by package URL or by name group, so local entries win over connector ones. Downloads either open
 * the stored file or pull from the package's connector, optionally caching the bytes back into the
 * feed through AddPackageAsync and recording statistics. The ArchiveType setting drives reading
 * and listing files inside a package, CheckHealthAsync audits rows against storage, and nested
 * shim and browsable classes adapt packages to the base feed and browsing interfaces.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility.FileSystems;
using Privobex.IO;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.DB;
using static Privobex.AlreFen.Data.Domains;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds.HealthCheck;
using Privobex.AlreFen.Licenses;
using Privobex.AlreFen.Notifiers;
using Privobex.AlreFen.Policies;
using Privobex.Security;
using Privobex.Text;
using Privobex.Web;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Rows, versions, manifests, package metadata and connectors are all supplied by the type
/// parameters. The static members of TPackageVersionRow, TManifest and TConnector do the row
/// reading, manifest parsing and connector creation that this class only routes.
/// </summary>
public abstract class StandardCanonicalPackageFeed<TPackageVersionRow, TVersion, TManifest, TPackage, TConnector> : StandardPackageFeed<TPackageVersionRow, TVersion, TConnector>, IStandardCanonicalPackageFeed, IHealthCheckFeed
    where TPackageVersionRow : class, IPackageVersionTable<TPackageVersionRow>
    where TVersion : IPackageVersion<TVersion>, IParsable<TVersion>, IEquatable<TVersion>, IComparable<TVersion>
    where TManifest : IPackageManifest<TManifest>
    where TPackage : IStandardCanonicalPackageMetadata
    where TConnector : Connector, IStandardConnector<TPackage, TConnector>
{
    /// <summary>
    /// Being private protected, this constructor can only be reached by derived classes in the same
    /// assembly. Both arguments are handed to the base feed unchanged.
    /// </summary>
    private protected StandardCanonicalPackageFeed(Privobex.AlreFen.Data.Tables.Feeds f, Context? externalDbContext = null)
        : base(f, externalDbContext)
    {
    }

    /// <summary>
    /// Read by StandardBrowsablePackageInfo, which forwards it to the browsing view so that a
    /// package's title can be shown in place of its name.
    /// </summary>
    protected virtual bool ShowTitleInsteadOfName => false;

    /// <summary>
    /// Defaults to true exactly when the feed stores several files per package version;
    /// StandardMultifileBrowsablePackageInfo returns an empty file list when this is false.
    /// </summary>
    protected virtual bool ShowFileListInOverview => this.HasMultipleFilesPerPackage;

    /// <summary>
    /// Chooses the archive reader used by GetFileWithinPackageAsync and
    /// ListFilesWithinPackageAsync. The default Unspecified value maps to no handler, so both of
    /// those methods then return nothing.
    /// </summary>
    protected virtual PackageFileArchiveType ArchiveType => PackageFileArchiveType.Unspecified;

    /// <summary>
    /// Turns a stored row into this feed's package metadata type. Every local lookup, listing and
    /// search in this class goes through it.
    /// </summary>
    protected abstract TPackage GetLocalPackage(TPackageVersionRow row);

    // Rows, manifests and connectors come from the type parameters' static members.
    protected override IEnumerable<TPackageVersionRow> GetPackageVersions(PackageNameId? packageNameId = null, Context? db = null) => TPackageVersionRow.EnumerateRows(this.FeedId, packageNameId, null, db ?? this.Db);
    /// <summary>
    /// Falls back to the feed's own Db when no context is passed, as GetPackageVersions does, so
    /// callers such as CheckHealthAsync can read inside their own transaction.
    /// </summary>
    protected override TPackageVersionRow? GetPackageVersion(PackageVersionId packageVersionId, Context? db = null) => TPackageVersionRow.GetRow(this.FeedId, packageVersionId, db ?? this.Db);
    /// <summary>
    /// Sealed so that metadata produced during an install is always a PackageManifestShim.
    /// AfterPackageCopiedAsync and AfterPackageIndexedAsync cast to that type and would throw
    /// InvalidCastException on anything else.
    /// </summary>
    protected sealed override (IStandardPackageMetadata Metadata, byte[] ManifestBytes) ReadPackageMetadata(Stream packageStream, PackageInstallContext context)
    {
        var (manifest, bytes) = TManifest.ReadAndParseMetadataFromPackage(packageStream, context);
        return (new PackageManifestShim(manifest), bytes);
    }
    /// <summary>
    /// Connector creation is delegated to TConnector's static Create, so each feed type gets its
    /// own connector class.
    /// </summary>
    internal override Connector GetFeedConnector(Connectors c) => TConnector.Create(c);

    /// <summary>
    /// Returns package metadata by package URL.
    /// </summary>
    /// <param name="packageId">PackageURL of the package (type without pkg: prefix).</param>
    /// <param name="includeConnectors">Include connectors if true, otherwise only local packages.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Package metadata.</returns>
    public async Task<TPackage?> GetPackageAsync(PackageVersionId packageId, bool includeConnectors = true, CancellationToken cancellationToken = default)
    {
        // The order of lookup is the local row first, then each connector in turn; the first
        // non-null result wins, so a stored version always hides a connector copy of it.
        ArgumentNullException.ThrowIfNull(packageId);
        var package = this.GetPackageVersion(packageId);
        if (package != null)
            return this.GetLocalPackage(package);

        if (includeConnectors)
        {
            foreach (var c in this.Connectors)
            {
                // A connector is asked only when its include rules accept the readable name of the
                // package; others are skipped without a call.
                if (c.IsPackageIncluded(packageId.Name.ToReadableName()))
                {
                    // Any exception from one connector is swallowed and the loop moves on to the
                    // next connector, so a single failing upstream never makes the lookup fail; it
                    // only makes a result from that connector unavailable.
                    try
                    {
                        var rp = await c.GetPackageAsync(packageId, cancellationToken).ConfigureAwait(false);
                        if (rp != null)
                            return rp;
                    }
                    catch
                    {
                    }
                }
            }
        }

        // Reached when there is no local row and no connector returned the package, or when
        // includeConnectors is false and nothing is stored locally.
        return default;
    }

    /// <summary>
    /// Returns packages matching the specified name.
    /// </summary>
    /// <param name="nameId">Package name.</param>
    /// <param name="version">Package version.</param>
    /// <param name="includeConnectors">Include connectors if true, otherwise only local packages.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns></returns>
    /// <remarks>
    /// <para>
    ///   Package versions should be returned in the order or preference for download, i.e. local packages first
    ///   followed by connector packages.
    /// </para>
    /// </remarks>
    public IAsyncEnumerable<TPackage> GetPackagesAsync(PackageNameId nameId, string? version = null, bool includeConnectors = true, CancellationToken cancellationToken = default)
    {
        // Only the name is checked; a null or empty version means every stored version of the name
        // is returned.
        ArgumentNullException.ThrowIfNull(nameId);
        // The filter value q stays null for a null or empty version. Otherwise each stored version
        // string is parsed the same way and compared, so two spellings that parse to equal
        // versions both match.
        var q = !string.IsNullOrEmpty(version) ? PackageVersion<TVersion>.Parse(version) : null;

        var localPackages = this.GetPackageVersions(nameId)
            .Where(p => q == null || PackageVersion<TVersion>.Parse(p.Package_Version) == q)
            .Select(this.GetLocalPackage)
            .ToList();

        // Connectors are consulted when nothing local matched, when the feed stores several files
        // per version (other files of the same version may exist upstream), or when no version was
        // given. For example, asking for version 1.0.0 of a single-file feed that holds 1.0.0
        // locally returns only the local package.
        if (includeConnectors && (localPackages.Count == 0 || this.HasMultipleFilesPerPackage || q == null))
            return this.AggregateWithConnectors(localPackages, (c, t) => c.GetPackagesAsync(nameId, version, t), cancellationToken);
        else
            return localPackages.ToAsyncEnumerable();
    }

    /// <summary>
    /// Opens a package's content by name, version, and extension.
    /// </summary>
    /// <param name="packageVersionId">Package version identifier of the package.</param>
    /// <param name="options">Controls connector cache, local asset list for multi-file packages.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Package content stream.</returns>
    public Task<Stream> OpenLocalPackageAsync(PackageVersionId packageVersionId, OpenPackageOptions options = OpenPackageOptions.Default, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(packageVersionId);

        // The RandomAccess option selects the random-access hint; any other combination of options
        // opens with default hints.
        var hints = options.HasFlag(OpenPackageOptions.RandomAccess) ? FileAccessHints.RandomAccess : FileAccessHints.Default;
        // The storage path comes from the package version id alone; no row lookup happens here, so
        // a missing file only shows up as a failure from the file system.
        var path = this.GetStoragePath(packageVersionId);
        return this.FileSystem.OpenReadAsync(path, hints, cancellationToken);
    }

    /// <summary>
    /// Opens a package's content by name, version, and extension
    /// directly from the local server.
    /// </summary>
    /// <param name="package">Package metadata.</param>
    /// <param name="options">Controls connector cache, local asset list for multi-file packages.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Package content stream.</returns>
    public virtual Task<Stream> OpenLocalPackageAsync(TPackage package, OpenPackageOptions options = OpenPackageOptions.Default, CancellationToken cancellationToken = default)
    {
        // Unlike the overload taking an id, this one is virtual, so feeds can change where package
        // content is read from.
        ArgumentNullException.ThrowIfNull(package);

        var hints = options.HasFlag(OpenPackageOptions.RandomAccess) ? FileAccessHints.RandomAccess : FileAccessHints.Default;
        var path = this.GetStoragePath(package.PUrl);
        return this.FileSystem.OpenReadAsync(path, hints, cancellationToken);
    }
    Task<Stream> IStandardCanonicalPackageFeed.OpenLocalPackageAsync(IStandardCanonicalPackageMetadata package, OpenPackageOptions options, CancellationToken cancellationToken)
    {
        // These explicit interface members cast the non-generic metadata to TPackage; passing
        // metadata of another feed type throws InvalidCastException.
        return this.OpenLocalPackageAsync(((TPackage)package), options, cancellationToken);
    }
    Task IStandardCanonicalPackageFeed.PullPackageAsync(IStandardCanonicalPackageMetadata package, CancellationToken cancellationToken)
    {
        return this.PullPackageAsync((TPackage)package, cancellationToken);
    }
    /// <summary>
    /// The await converts Task of TPackage into a task of the interface type, which a Task cannot
    /// do by plain conversion.
    /// </summary>
    async Task<IStandardCanonicalPackageMetadata?> IStandardCanonicalPackageFeed.GetPackageAsync(PackageVersionId packageId, bool includeConnectors, CancellationToken cancellationToken)
    {
        return await this.GetPackageAsync(packageId, includeConnectors, cancellationToken).ConfigureAwait(false);
    }
    IAsyncEnumerable<IStandardCanonicalPackageMetadata> IStandardCanonicalPackageFeed.GetPackagesAsync(PackageNameId nameId, string? version, bool includeConnectors, CancellationToken cancellationToken)
    {
        // Casts each package to the interface as the caller enumerates, so the connector queries
        // run lazily in the same order as the generic method.
        return this.GetPackagesAsync(nameId, version, includeConnectors, cancellationToken).Select(p => (IStandardCanonicalPackageMetadata)p);
    }

    /// <summary>
    /// The lookup passes false for connectors, so a package that exists only upstream gives null
    /// here rather than being fetched.
    /// </summary>
    public sealed override async Task<PackageFileInfo?> GetFileWithinPackageAsync(PackageVersionId purl, string filePath, CancellationToken cancellationToken = default)
    {
        var package = await this.GetPackageAsync(purl, false, cancellationToken).ConfigureAwait(false);
        if (package == null)
            return null;

        return await this.GetFileWithinPackageAsync(package, filePath, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads one entry from the package's stored archive with the reader chosen by ArchiveType.
    /// </summary>
    public virtual async Task<PackageFileInfo?> GetFileWithinPackageAsync(TPackage package, string filePath, CancellationToken cancellationToken = default)
    {
        // Each archive type maps to its own entry reader; any other value leaves the handler null.
        Func<Stream, string, PackageFileInfo?>? openHandler = this.ArchiveType switch
        {
            PackageFileArchiveType.Zip => PackageFileInfo.OpenZipEntry,
            PackageFileArchiveType.Tar => PackageFileInfo.OpenTarEntry,
            PackageFileArchiveType.Tgz => PackageFileInfo.OpenTgzEntry,
            _ => null
        };
        // With no handler the feed does not support reading inside packages, so nothing is opened.
        if (openHandler == null)
            return null;

        // NoVirtual is passed when opening the archive; the overload that takes a package only
        // uses the RandomAccess flag to pick hints.
        var archive = await this.OpenLocalPackageAsync(package, OpenPackageOptions.NoVirtual, cancellationToken).ConfigureAwait(false);

        try
        {
            if (archive == null)
                return null;

            // When an entry is found the archive stream is not disposed here; it stays open for
            // the returned PackageFileInfo. It is disposed here only when no entry matched or when
            // reading threw.
            PackageFileInfo? file = openHandler(archive, filePath);
            if (file == null)
                archive.Dispose();

            return file;
        }
        catch
        {
            archive?.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Like the single-file lookup, this resolves the package without connectors, so a package
    /// known only upstream yields an empty sequence.
    /// </summary>
    public sealed override async IAsyncEnumerable<SlimFileSystemInfo>? ListFilesWithinPackageAsync(PackageVersionId purl, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var package = await this.GetPackageAsync(purl, false, cancellationToken).ConfigureAwait(false);
        if (package == null)
            yield break;

        await foreach (var f in this.ListFilesWithinPackageAsync(package, cancellationToken).ConfigureAwait(false))
            yield return f;
    }

    public virtual async IAsyncEnumerable<SlimFileSystemInfo>? ListFilesWithinPackageAsync(TPackage package, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The same ArchiveType switch as GetFileWithinPackageAsync, selecting the matching entry
        // lister.
        Func<Stream, IEnumerable<SlimFileSystemInfo>>? listHandler = this.ArchiveType switch
        {
            PackageFileArchiveType.Zip => PackageFileInfo.ListZipEntries,
            PackageFileArchiveType.Tar => PackageFileInfo.ListTarEntries,
            PackageFileArchiveType.Tgz => PackageFileInfo.ListTgzEntries,
            _ => null
        };
        if (listHandler == null)
            yield break;

        var archive = await this.OpenLocalPackageAsync(package, OpenPackageOptions.NoVirtual, cancellationToken).ConfigureAwait(false);

        // The using block keeps the archive open while entries are yielded lazily and disposes it
        // once enumeration ends or the caller stops early; a null stream is allowed by using and
        // skipped.
        using (archive)
        {
            if (archive == null)
                yield break;

            foreach (var entry in listHandler(archive))
                yield return entry;
        }
    }

    /// <summary>
    /// Downloads or opens the specified package's content directly from the server.
    /// </summary>
    /// <param name="package">Package metadata.</param>
    /// <param name="context">Download context data.</param>
    /// <param name="options">Controls connector cache, local/virtual inclusion.</param>
    /// <param name="installContext">Controls caching and recording of download.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Package content stream.</returns>
    public async Task<Stream?> DownloadPackageAsync(TPackage package, IPackageDownloadContext? context, OpenPackageOptions options = OpenPackageOptions.Default, PackageInstallContext? installContext = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(package);

        // The check runs before any stream is opened; a non-null reason is reported as an HTTP 400
        // error with that reason as its message.
        var blockReason = await this.GetDownloadBlockReasonAsync(this.GetStandardPackageMetadataShim(package), false, cancellationToken).ConfigureAwait(false);
        if (blockReason != null)
            throw new HttpException(400, blockReason);

        // Any state other than Remote, such as Local, Cached or Virtual, means the content is
        // served from this feed's storage, with the download recorded first unless the options say
        // not to.
        if (package.PackageState is not FeedPackageState.Remote)
        {
            if (!options.HasFlag(OpenPackageOptions.DoNotRecordDownload))
                await RecordDownloadAsync().ConfigureAwait(false);

            return await this.OpenLocalPackageAsync(package, options, cancellationToken).ConfigureAwait(false);
        }

        // need to download from connector
        if (!options.HasFlag(OpenPackageOptions.DoNotUseConnectors) && package.Connector != null && package.Connector.IsPackageIncluded(package.Name))
        {
            // With caching on and not disabled by the options, the connector's bytes are stored
            // into the feed as a cached package and the same bytes are returned to the caller.
            if (this.CacheConnectors && !options.HasFlag(OpenPackageOptions.DoNotCache))
            {
                // The connector stream is disposed when this branch exits, which is safe because
                // its bytes have already been copied into the temporary stream.
                using var stream = await ((TConnector)package.Connector).DownloadPackageAsync(package, cancellationToken).ConfigureAwait(false);
                if (stream == null)
                    return null;

                // Only FileName and PUrl that the caller did not set are filled from the package,
                // while OriginUrl is always replaced by the connector's URL.
                installContext ??= new PackageInstallContext();
                installContext.OriginUrl = package.Connector.ConnectorUrl;
                installContext.FileName ??= package.FileName;
                installContext.PUrl ??= package.PUrl;

                // The temporary stream is the one returned to the caller, who then owns it; it is
                // disposed here only when copying, adding or recording throws.
                var tempStream = new TemporaryStream();

                try
                {
                    await stream.CopyToAsync(tempStream, cancellationToken).ConfigureAwait(false);
                    // Rewinding before AddPackageAsync lets it read the package from the first
                    // byte.
                    tempStream.Position = 0;

                    await this.AddPackageAsync(tempStream, InstallPackageOptions.Cache, installContext, cancellationToken: cancellationToken).ConfigureAwait(false);

                    // AddPackageAsync has read the stream, so it is rewound again before being
                    // handed back to the caller.
                    tempStream.Position = 0;

                    if (!options.HasFlag(OpenPackageOptions.DoNotRecordDownload))
                        await RecordDownloadAsync().ConfigureAwait(false);

                    return tempStream;
                }
                catch
                {
                    tempStream.Dispose();
                    throw;
                }
            }

            // Without caching, the connector's stream is returned as is and no download is
            // recorded.
            return await ((TConnector)package.Connector).DownloadPackageAsync(package, cancellationToken).ConfigureAwait(false);
        }

        // Reached for a remote package when connectors are disabled by the options, when it has no
        // connector, or when the connector's include rules reject the name.
        return null;

        // The local function uses the outer package and context. It always counts the download,
        // writes a deployment record only when the feed enables them and the context yields
        // deployment data, and adds a statistics row only when statistics are enabled.
        async Task RecordDownloadAsync()
        {
            this.RecordDownload(package.PUrl);

            if (this.FeedConfig.DeploymentRecordsEnabled && context?.GetDeploymentData() is { } deployInfo)
            {
                await DB.Packages_RecordPackageDeploymentAsync(
                    this.FeedId,
                    package.Name,
                    null,
                    package.Version.ToString(),
                    deployInfo.Application,
                    deployInfo.Url,
                    deployInfo.Target,
                    deployInfo.Date.UtcDateTime,
                    deployInfo.UserName,
                    deployInfo.Description
                );

                // Deployment notifications are sent only together with a deployment record, never
                // for a plain download.
                await NotifierMan.SendPackageNotificationsAsync(this, this.GetStandardPackageMetadataShim(package), "PKGDPL");
            }

            if (this.FeedConfig.PackageStatisticsEnabled)
            {
                await DB.PackageDownloads_AddDownloadAsync(
                    Feed_Name: this.FeedName,
                    Package_Id: package.PUrl.Name.ToReadableName(),
                    Version_Text: package.Version.OriginalString,
                    User_Name: context?.UserName ?? "",
                    IP_Address: context?.ClientIPAddress.Truncate(15) ?? "",
                    UserAgent_Name: context?.UserAgent ?? ""
                );
            }
        }
    }

    /// <summary>
    /// Ensures that the specified package is present on the local AlreFen instance.
    /// </summary>
    /// <param name="package">Package metadata.</param>
    /// <param name="cancellationToken">Cancellation token for async operation.</param>
    /// <returns>Task that completes when the package is present.</returns>
    public async Task PullPackageAsync(TPackage package, CancellationToken cancellationToken = default)
    {
        // Only Cached packages and Remote packages that have a connector are acted on; for Local
        // packages, or Remote packages without a connector, the method returns without doing
        // anything.
        ArgumentNullException.ThrowIfNull(package);

        // A cached package already has its file, so pulling it only clears the cached flag on its
        // row and keeps its origin URL.
        if (package.PackageState == FeedPackageState.Cached)
        {
            // The database id is made sure to exist first, because the row update is keyed by the
            // numeric package version id.
            var purlId = (await package.PUrl.EnsureDatabaseIdAsync().ConfigureAwait(false)).Id!.Value;

            await DB.FeedPackageVersions_CreateOrUpdatePackageVersionAsync(
                Feed_Id: this.FeedId,
                PackageVersion_Id: purlId,
                Cached_Indicator: false,
                Origin_Url: package.OriginUrl
            );
        }
        else if (package.PackageState == FeedPackageState.Remote && package.Connector != null)
        {
            var packageStream = await ((TConnector)package.Connector).DownloadPackageAsync(package, cancellationToken).ConfigureAwait(false);
            // A connector that returns no stream makes the pull fail with InvalidPackageException
            // instead of completing silently.
            using var stream = packageStream ?? throw new InvalidPackageException("Package download failed.");
            // Default install options are used rather than Cache, so the added package is stored
            // as a regular local one, with origin and package URL taken from
            // GetPackageInstallContextForPackage.
            await this.AddPackageAsync(stream, default, this.GetPackageInstallContextForPackage(package), cancellationToken: cancellationToken).ConfigureAwait(false);
        }
    }
    /// <summary>
    /// Produces a shim implementation of <see cref="IStandardPackageMetadata"/>
    /// from a sample local package of this feed.
    /// </summary>
    /// <param name="package">Local package metadata from this feed.</param>
    /// <returns>Shim package metadata implement.</returns>
    public IStandardPackageMetadata GetStandardPackageMetadataShim(TPackage package)
    {
        return new PackageMetadataShim(package);
    }

    /// <summary>
    /// Connectors are included in this lookup by default, so the shim can wrap a package that is
    /// only available upstream.
    /// </summary>
    public sealed override async Task<IStandardPackageMetadata?> GetStandardPackageMetadataAsync(PackageVersionId packageId)
    {
        var package = await this.GetPackageAsync(packageId).ConfigureAwait(false);
        if (package == null)
            return null;

        return new PackageMetadataShim(package);
    }

    /// <summary>
    /// Returns a list of the latest versions of packages.
    /// </summary>
    /// <param name="includePrerelease">True if pre-release packages should be included; the default is true.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of packages.</returns>
    public async IAsyncEnumerable<TPackage> GetLatestPackageVersionsAsync(bool includePrerelease = true, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // include local packages
        var localPackages = this.GetPackageVersions(null)
            .Select(this.GetLocalPackage)
            .Where(p => includePrerelease || !p.Version.IsPrerelease)
            .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
            .SelectMany(g => g.MaxByGroup(p => p.Version!))
            .ToList();

        // Local packages are yielded before any connector is queried. They are kept as the latest
        // version per name, compared case-insensitively; MaxByGroup returns a sequence per name,
        // which SelectMany flattens.
        foreach (var p in localPackages)
            yield return p;

        // include connector packages
        foreach (var connector in this.Connectors)
        {
            // Cancellation is checked between connectors as well as being passed to each search.
            cancellationToken.ThrowIfCancellationRequested();
            // Errors from a connector's search go to HandleConnectorException, which logs them
            // unless they are cancellations or HTTP 404 responses.
            await foreach (var package in connector.SearchPackagesAsync(cancellationToken: cancellationToken)
                .WithExceptionHandling(ex => this.HandleConnectorException(ex)).ConfigureAwait(false))
            {
                // Packages that the connector's include rules reject are dropped even though the
                // connector returned them.
                if (!connector.IsPackageIncluded(package.Name))
                    continue;

                // A connector package that is also a local one (same package URL) is listed once.
                if (localPackages.Contains(package, PackageComparer.Instance))
                    continue;

                // A connector package is yielded as it arrives, so callers see results from each
                // connector in turn.
                yield return package;
            }
        }
    }

    /// <summary>
    /// Searches for packages that match the specified query.
    /// </summary>
    /// <param name="query">Text that must be part of the package name.</param>
    /// <param name="maxCount">Maximum number of results.</param>
    /// <param name="includePrerelease">True if pre-release packages should be included; the default is true.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of packages.</returns>
    public async Task<ResultSetWithErrors<IReadOnlyList<TPackage>>> SearchLatestPackagesAsync(string? query, int? maxCount, bool includePrerelease, CancellationToken cancellationToken = default)
    {
        // A query matches any name that contains it, ignoring case; a null or empty query matches
        // every name.
        var nameMatch = new Func<string, bool>(name => string.IsNullOrEmpty(query) || name.Contains(query, StringComparison.OrdinalIgnoreCase));

        // Local results are filtered by name and prerelease and cut down to the latest version per
        // name before connectors are merged.
        var localPackages = this.GetPackageVersions(null)
            .Select(this.GetLocalPackage)
            .Where(p => nameMatch(p.Name) && (includePrerelease || !p.Version!.IsPrerelease))
            .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
            .SelectMany(g => g.MaxByGroup(p => p.Version!))
            .ToList();

        // Connector results are filtered for prerelease in the same way. maxCount is passed both
        // to each connector search and to the merge, where it limits how many name groups are
        // kept; packages in one group count as equal when their package URLs are equal.
        return await this.AggregateConnectorResultsAsync(
            localResults: localPackages,
            packageNameComparer: StringComparer.OrdinalIgnoreCase,
            connectorResults: (c, t) => c.SearchPackagesAsync(query, maxCount, null, t).Where(p => includePrerelease || !p.Version!.IsPrerelease),
            maxCount: maxCount,
            packageComparer: (l, r) => l.PUrl == r.PUrl,
            cancellationToken: cancellationToken
        ).ConfigureAwait(false);
    }
    /// <summary>
    /// No cancellation token is passed on; each name group becomes one browsable entry, and
    /// connector errors are carried through unchanged.
    /// </summary>
    public sealed override async Task<ResultSetWithErrors<BrowsablePackageInfo>> SearchPackagesAsync(string query, int maxCount, bool includePrerelease)
    {
        var packages = await this.SearchLatestPackagesAsync(query, maxCount, includePrerelease).ConfigureAwait(false);
        return new ResultSetWithErrors<BrowsablePackageInfo>(packages.Results.Select(this.GetBrowsablePackageInfo), packages.Errors);
    }

    public sealed override async Task<BrowsablePackageInfo?> GetPackageDetailsAsync(BrowsablePackageId id)
    {
        // The version is passed on as text and connectors are included, so a version held only
        // upstream still has details; an empty result maps to null.
        var packages = await this.GetPackagesAsync(new PackageNameId(this.FeedType, id.Name, id.Group), id.Version.ToString()).ToListAsync().ConfigureAwait(false);
        if (packages.Count == 0)
            return null;

        return this.GetBrowsablePackageInfo(packages);
    }

    /// <summary>
    /// Local packages go into a set keyed by PackageComparer, so a connector package with the same
    /// id or package URL as one already present is not added twice.
    /// </summary>
    public sealed override async Task<IReadOnlyCollection<BrowsablePackageVersionInfo>> ListPackageVersionsAsync(BrowsablePackageId id)
    {
        var nameId = new PackageNameId(this.FeedType, id.Name, id.Group);
        var localPackages = this.GetPackageVersions(nameId)
            .Select(this.GetLocalPackage)
            .ToHashSet(PackageComparer.Instance);

        foreach (var connector in this.Connectors)
        {
            // A failing connector is skipped without logging and its packages are simply absent
            // from the list.
            try
            {
                await foreach (var p in connector.GetPackagesAsync(nameId).ConfigureAwait(false))
                    localPackages.Add(p);
            }
            catch
            {
            }
        }

        // Packages are grouped by version. Downloads are summed with nulls ignored, the source
        // reads connector only when every package of the version is Cached or Remote, a version is
        // unlisted only when all its packages are, and deprecated when any is; a version with one
        // Local and one Remote package therefore gets no source label.
        var versions = localPackages
            .GroupBy(p => p.Version!)
            .Select(g => new BrowsablePackageVersionInfo(
                g.Key,
                g.Sum(p => p.Downloads),
                g.All(p => p.PackageState is FeedPackageState.Cached or FeedPackageState.Remote) ? "connector" : null,
                g.All(p => !p.Listed),
                g.Any(p => p.Deprecated))
            )
            .OrderByDescending(v => v.Version)
            .ToList();

        // The list is sorted newest version first before being wrapped read-only.
        return versions.AsReadOnly();
    }

    /// <summary>
    /// Each category stops collecting once it holds 50 package ids, so the report stays bounded on
    /// large feeds while the scan of rows continues.
    /// </summary>
    public virtual async Task<FeedHealthInfo> CheckHealthAsync(CancellationToken cancellationToken = default)
    {
        using var md5 = System.Security.Cryptography.MD5.Create();
        using var sha1 = System.Security.Cryptography.SHA1.Create();
        using var sha256 = System.Security.Cryptography.SHA256.Create();
        using var sha512 = System.Security.Cryptography.SHA512.Create();
        // All four hashers are fed in one pass over each file by MultiHasher, and their Hash
        // values are read back afterwards.
        var hashes = new HashAlgorithm[] { md5, sha1, sha256, sha512 };

        var nonnormalizedVersions = new HashSet<PackageVersionId>();
        var missingFiles = new HashSet<PackageVersionId>();
        var missingHashes = new HashSet<PackageVersionId>();
        var incorrectHashes = new HashSet<PackageVersionId>();
        var incorrectNames = new HashSet<PackageVersionId>();
        var noncanonNames = new HashSet<PackageVersionId>();

        // A fresh context with a read-uncommitted transaction lets the scan read rows without
        // waiting on locks held by other writers.
        await using var db = new Context();
        await db.BeginTransactionAsync(System.Data.IsolationLevel.ReadUncommitted, cancellationToken);

        foreach (var row in this.GetPackageVersions(db: db))
        {
            var purl = row.GetPUrl();

            // A version counts as not normalized when parsing it and printing its normalized form
            // does not give back the stored text exactly.
            if (nonnormalizedVersions.Count < 50 && ParseVersion(row.Package_Version).ToNormalizedUniqueString() != row.Package_Version)
                nonnormalizedVersions.Add(purl);

            var path = this.GetStoragePath(row);
            if (missingFiles.Count < 50 && !await this.FileSystem.FileExistsAsync(path, cancellationToken))
                missingFiles.Add(purl);

            // Hashes count as missing only when all four hash columns are null; one stored hash is
            // enough to pass this check.
            if (missingHashes.Count < 50 && (row.Hash_MD5_Bytes ?? row.Hash_SHA1_Bytes ?? row.Hash_SHA256_Bytes ?? row.Hash_SHA512_Bytes) == null)
                missingHashes.Add(purl);

            // Once 50 hash mismatches are recorded, files are no longer opened and hashed, which
            // skips the most costly part of the scan.
            if (incorrectHashes.Count < 50)
            {
                // The file is opened only if it exists, for a sequential read, and the stream is
                // disposed at the end of this block.
                await using var stream = await this.FileSystem.FileExistsAsync(path, cancellationToken) ? await this.FileSystem.OpenReadAsync(path, FileAccessHints.SequentialScan, cancellationToken) : null;
                if (stream == null)
                {
                    // An unreadable file is logged and continue moves on to the next row, so the
                    // name check below does not run for that row.
                    this.LogError("Unable to open package file for " + purl);
                    continue;
                }
                else
                {
                    await MultiHasher.ComputeHashesAsync(stream, hashes, cancellationToken);

                    // Only hash columns that are stored are compared; a null stored value never
                    // counts as a mismatch, so a row with only a SHA-256 is judged by SHA-256
                    // alone.
                    if (Different(md5.Hash, row.Hash_MD5_Bytes!) || Different(sha1.Hash, row.Hash_SHA1_Bytes!) || Different(sha256.Hash, row.Hash_SHA256_Bytes!) || Different(sha512.Hash, row.Hash_SHA512_Bytes!))
                        incorrectHashes.Add(purl);
                }
            }

            if (incorrectNames.Count < 50 && !this.IsPackageNameValid(purl, out var idealId))
                incorrectNames.Add(purl);
        }

        // Non-canonical rows come from a database query rather than from the row scan, and the
        // loop stops after 50 of them.
        foreach (var nonCanonPackage in db.FeedPackageVersions_GetNoncanonical(this.FeedId))
        {
            if (noncanonNames.Count >= 50)
                break;

            // The id is rebuilt with both its numeric name and version ids, so its text form in
            // the report matches the stored row.
            var purl = new PackageVersionId(
                name: new PackageNameId(
                    type: nonCanonPackage.PackageType_Name,
                    name: nonCanonPackage.Package_Name,
                    group: nonCanonPackage.PackageGroup_Name,
                    id: nonCanonPackage.PackageName_Id
                ),
                version: nonCanonPackage.Package_Version,
                qualifier: nonCanonPackage.Qualifier_Text,
                id: nonCanonPackage.PackageVersion_Id
            );
            noncanonNames.Add(purl);
        }

        // Orphaned feed packages are reported by name only, with the first 50 that the query
        // returns.
        var orphanedPackages = db.FeedPackages_GetOrphaned(this.FeedId).Take(50).Select(r => new PackageNameId(name: r.Package_Name, group: r.PackageGroup_Name, type: r.PackageType_Name)).ToList();

        // Categories with nothing found become null rather than empty arrays, through ToStrings.
        return new FeedHealthInfo
        {
            NonnormalizedVersions = ToStrings(nonnormalizedVersions),
            MissingHashes = ToStrings(missingHashes),
            IncorrectHashes = ToStrings(incorrectHashes),
            MissingFiles = ToStrings(missingFiles),
            IncorrectNames = ToStrings(incorrectNames),
            NoncanonicalNames = ToStrings(noncanonNames),
            OrphanedFeedPackages = ToStrings(orphanedPackages),
        };

        // Returns false when either array is null, so an absent stored hash never flags a file;
        // otherwise the bytes are compared as spans.
        static bool Different(byte[] expected, byte[] actual) => actual != null && expected != null && !expected.AsSpan().SequenceEqual(actual);
        // Turns each id into its string form and gives null for an empty input, so a healthy
        // category is reported as null.
        static string[]? ToStrings<T>(IEnumerable<T> purls)
        {
            var array = purls.Select(p => p!.ToString()!).ToArray();
            if (array.Length == 0)
                return null;

            return array;
        }
    }

    /// <summary>
    /// Aggregates packages from connectors passed through along with the specified
    /// local packages and removes results that earlier in the aggregation.
    /// </summary>
    /// <param name="localPackages">Packages from local feed.</param>
    /// <param name="getConnectorPackages">Delegate that returns list of packages given a connector instance.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Stream of packages.</returns>
    protected async IAsyncEnumerable<TPackage> AggregateWithConnectors(IEnumerable<TPackage> localPackages, Func<TConnector, CancellationToken, IAsyncEnumerable<TPackage>> getConnectorPackages, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Building the set also removes duplicates among the local packages, and the same set
        // later acts as the seen-list for connector results.
        var localResults = localPackages.ToHashSet(PackageComparer.Instance);

        foreach (var p in localResults)
            yield return p;

        // Connectors are walked in their configured order, so when two connectors return the same
        // package only the first one's copy is yielded.
        foreach (var connector in this.Connectors)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await foreach (var package in getConnectorPackages(connector, cancellationToken)
                .WithExceptionHandling(ex => this.HandleConnectorException(ex)).ConfigureAwait(false))
            {
                if (!connector.IsPackageIncluded(package.Name))
                    continue;

                // Add returns false for a package equal under PackageComparer to one already seen,
                // whether local or from an earlier connector, and that package is skipped.
                if (!localResults.Add(package))
                    continue;

                yield return package;
            }
        }
    }

    /// <summary>
    /// Row-based metadata is wrapped in PackageMetadataShim, the same wrapper used for lookups, so
    /// the base feed sees one metadata type for rows.
    /// </summary>
    protected sealed override IStandardPackageMetadata ReadPackageMetadata(TPackageVersionRow row)
    {
        return new PackageMetadataShim(this.GetLocalPackage(row));
    }

    /// <summary>
    /// The cast recovers the manifest from the PackageManifestShim made by ReadPackageMetadata
    /// during install; other metadata types make it throw InvalidCastException.
    /// </summary>
    protected sealed override Task AfterPackageCopiedAsync(IStandardPackageMetadata package, PackageInstallContext context, CancellationToken cancellationToken)
    {
        return this.AfterPackageCopiedAsync(((PackageManifestShim)package).Manifest, context, cancellationToken);
    }
    protected sealed override Task AfterPackageIndexedAsync(Context db, int packageNameId, int packageVersionId, IStandardPackageMetadata package, PackageInstallContext context, CancellationToken cancellationToken)
    {
        return this.AfterPackageIndexedAsync(db, packageNameId, packageVersionId, ((PackageManifestShim)package).Manifest, context, cancellationToken);
    }

    /// <summary>
    /// Opens every package for one name and version, using the normalized version text so any
    /// stored spelling of that version matches.
    /// </summary>
    protected sealed override async IAsyncEnumerable<OpenPackage> OpenAllPackagesAsync(PackageNameId packageName, PackageVersion<TVersion> packageVersion, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(packageName);
        ArgumentNullException.ThrowIfNull(packageVersion);

        await foreach (var package in this.GetPackagesAsync(packageName, packageVersion.ToNormalizedUniqueString(), true, cancellationToken).ConfigureAwait(false))
        {
            Stream? stream;
            // Remote packages are downloaded from their connector and others are read from
            // storage; a remote package without a connector yields an OpenPackage with a null
            // stream.
            if (package.PackageState == FeedPackageState.Remote)
            {
                stream = package.Connector != null ? await ((TConnector)package.Connector).DownloadPackageAsync(package, cancellationToken).ConfigureAwait(false) : null;
            }
            else
            {
                stream = await this.OpenLocalPackageAsync(package, OpenPackageOptions.Default, cancellationToken).ConfigureAwait(false);
            }

            // The install context carries the package's origin URL and package URL, and its file
            // name falls back to the package's own file name.
            var context = this.GetPackageInstallContextForPackage(package);
            context.FileName = context.FileName ?? package.FileName;

            yield return new OpenPackage(stream, context);
        }
    }

    /// <summary>
    /// Hook run after an installed package's file has been stored; by default it does nothing, and
    /// only the sealed override above calls it.
    /// </summary>
    protected virtual Task AfterPackageCopiedAsync(TManifest manifest, PackageInstallContext context, CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
    /// <summary>
    /// Hook run after the package has been indexed in the database, receiving the numeric name and
    /// version ids; by default it does nothing.
    /// </summary>
    protected virtual Task AfterPackageIndexedAsync(Context db, int packageNameId, int packageVersionId, TManifest manifest, PackageInstallContext context, CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
    /// <summary>
    /// The context made here is used when pulling a remote package and when opening packages, so
    /// overrides can add fields the feed type needs.
    /// </summary>
    protected virtual PackageInstallContext GetPackageInstallContextForPackage(TPackage package)
    {
        return new PackageInstallContext
        {
            OriginUrl = package.OriginUrl,
            PUrl = package.PUrl,
        };
    }

    /// <summary>
    /// Groups the local packages and then each connector's packages by name (at most maxCount names, local
    /// names first); a connector package equal to one already in its group is left out. A failing connector
    /// adds an error and does not stop the others.
    /// </summary>
    private async Task<ResultSetWithErrors<IReadOnlyList<TPackage>>> AggregateConnectorResultsAsync(IEnumerable<TPackage> localResults, StringComparer packageNameComparer, Func<TConnector, CancellationToken, IAsyncEnumerable<TPackage>> connectorResults, int? maxCount, Func<TPackage, TPackage, bool> packageComparer, CancellationToken cancellationToken)
    {
        // Groups are keyed by name with the given comparer, and results keeps them in the order
        // they were first seen, which puts local names first.
        var groups = new Dictionary<string, List<TPackage>>(packageNameComparer);
        var results = new List<IReadOnlyList<TPackage>>();
        var errors = new List<string>();

        void Add(TPackage package)
        {
            if (!groups.TryGetValue(package.Name, out var group))
            {
                // maxCount limits the number of name groups, not packages: with maxCount 2 and
                // local names A and B, a connector's package C is dropped, while another version
                // of B is still added to B's group.
                if (maxCount.HasValue && results.Count >= maxCount.Value)
                    return;

                group = [];
                groups.Add(package.Name, group);
                results.Add(group);
            }

            // A new group starts empty and always takes its first package; later packages are kept
            // only when no package already in the group matches under packageComparer.
            if (!group.Any(p => packageComparer(p, package)))
                group.Add(package);
        }

        foreach (var package in localResults)
            Add(package);

        foreach (var connector in this.Connectors)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                await foreach (var package in connectorResults(connector, cancellationToken).ConfigureAwait(false))
                {
                    if (connector.IsPackageIncluded(package.Name))
                        Add(package);
                }
            }
            catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
            {
                this.HandleConnectorException(ex);
                errors.Add($"Connector {connector.ConnectorName}: {ex.Message}");
            }
        }

        return new ResultSetWithErrors<IReadOnlyList<TPackage>>(results, errors);
    }

    private bool HandleConnectorException(Exception ex)
    {
        // Cancellations and WebExceptions carrying an HTTP 404 response are not logged; every
        // other exception is logged with its message.
        if (ex is not OperationCanceledException && ex is not System.Net.WebException { Response: System.Net.HttpWebResponse { StatusCode: System.Net.HttpStatusCode.NotFound } })
        {
            this.LogError($"Connector error: {ex.Message}", ex);
        }

        // The method always returns false whether the error was logged or not.
        return false;
    }
    /// <summary>
    /// Multi-file feeds show every package of the group; otherwise only the first package is shown,
    /// so the list must not be empty. Both callers pass non-empty lists.
    /// </summary>
    private BrowsablePackageInfo GetBrowsablePackageInfo(IReadOnlyList<TPackage> packages)
    {
        if (this.HasMultipleFilesPerPackage)
            return new StandardMultifileBrowsablePackageInfo(this, packages);

        return new StandardBrowsablePackageInfo(this, packages[0]);
    }

    /// <summary>
    /// Represents a standard local/cached package.
    /// </summary>
    protected abstract class StandardLocalPackageMetadata
    {
        /// <summary>
        /// The manifest is read from the row and the version is parsed from the row's version text
        /// before the main constructor stores them.
        /// </summary>
        protected StandardLocalPackageMetadata(TPackageVersionRow row)
            : this(row, TManifest.ReadMetadataFromDataRow(row), PackageVersion<TVersion>.Parse(row.Package_Version))
        {
        }
        protected StandardLocalPackageMetadata(TPackageVersionRow row, TManifest manifest, PackageVersion version)
        {
            this.Row = row;
            this.Manifest = manifest;
            this.Version = version;
        }

        public string Name => this.PUrl.Name.ToReadableName();
        public PackageVersion Version { get; }
        public bool? AllowOverride => this.Row.Allow_Indicator;
        public long? Downloads => this.Row.Download_Count;
        public long? Size => this.Row.Package_Size;
        /// <summary>
        /// Row-backed packages are either Cached or Local; it is virtual so that derived metadata
        /// can report other states.
        /// </summary>
        public virtual FeedPackageState PackageState => this.Row.Cached_Indicator ? FeedPackageState.Cached : FeedPackageState.Local;
        public bool Listed => this.Row.Listed_Indicator;
        public DateTime? Published => this.Row.Published_Date;
        public string? PublishedBy => this.Row.PublishedBy_User_Name;
        /// <summary>
        /// The package URL is built from the row on each access, and Name, download URLs and
        /// comparisons all derive from it.
        /// </summary>
        public PackageVersionId PUrl => this.Row.GetPUrl();
        public byte[]? MD5 => this.Row.Hash_MD5_Bytes;
        public byte[]? SHA1 => this.Row.Hash_SHA1_Bytes;
        public byte[]? SHA256 => this.Row.Hash_SHA256_Bytes;
        public byte[]? SHA512 => this.Row.Hash_SHA512_Bytes;
        public TManifest Manifest { get; }
        public bool Deprecated => this.Row.Deprecated_Indicator ?? false;
        public string? DeprecationReason => this.Row.DeprecationReason_Text;

        public PackageLicenseDeclaration LicenseDeclaration => this.Manifest.LicenseDeclaration;
        public virtual string? Summary => null;
        public virtual string? IconUrl => null;
        public TPackageVersionRow Row { get; }
        public IPackageVersionTable LocalPackageInfo => this.Row;
        public string? OriginUrl => this.Row.Origin_Url;

        /// <summary>
        /// Property lookups go to the manifest, which decides which names it knows.
        /// </summary>
        public virtual bool TryGetProperty(string name, [MaybeNullWhen(false)] out object value) => this.Manifest.TryGetProperty(name, out value);
    }
    /// <summary>
    /// Browsing view for a feed that stores one file per version; it wraps a single package and
    /// forwards most values to it.
    /// </summary>
    private sealed class StandardBrowsablePackageInfo(StandardCanonicalPackageFeed<TPackageVersionRow, TVersion, TManifest, TPackage, TConnector> feed, TPackage package) : BrowsablePackageInfo(feed, new BrowsablePackageId(package.PUrl.Name.Group, package.PUrl.Name.Name, package.Version))
    {
        /// <summary>
        /// Hides the base Feed with a typed one so protected feed settings such as
        /// ShowTitleInsteadOfName can be read.
        /// </summary>
        public new StandardCanonicalPackageFeed<TPackageVersionRow, TVersion, TManifest, TPackage, TConnector> Feed => (StandardCanonicalPackageFeed<TPackageVersionRow, TVersion, TManifest, TPackage, TConnector>)base.Feed;

        public override FormattedText Summary => new(package.Summary ?? string.Empty, TextFormat.Text);
        /// <summary>
        /// IsLocal is true for every state except Remote, so Cached and Virtual packages also count
        /// as local.
        /// </summary>
        public override bool IsLocal => package.PackageState != FeedPackageState.Remote;
        public override bool IsCached => package.PackageState == FeedPackageState.Cached;
        public override bool IsVirtual => package.PackageState == FeedPackageState.Virtual;
        public override bool? AllowIndicator => package.AllowOverride;
        public override bool ShowFileBrowser => this.Feed.SupportsPackageFileAccess;
        public override bool Unlisted => !package.Listed;
        public override bool ShowVulnerabilities => this.Feed.SupportsVulnerabilities;
        public override IReadOnlyCollection<IStandardPackageMetadata> StandardPackages => new[] { new PackageMetadataShim(package) };
        public override IStandardCanonicalPackageMetadata StandardCanonicalPackage => package;
        public override IEnumerable<IStandardCanonicalPackageMetadata> StandardCanonicalPackages => new IStandardCanonicalPackageMetadata[] { package };
        public override bool Deprecated => package.Deprecated;
        public override string? DeprecationReason => package.DeprecationReason;
        public override string IconUrl => package.IconUrl!;
        /// <summary>
        /// The package's download path is relative to the feed's API URL, so the two are joined.
        /// </summary>
        public override string DownloadUrl => this.Feed.RelativeFeedApiUrl + package.DownloadUrl;
        public override bool ShowTitleInsteadOfName => this.Feed.ShowTitleInsteadOfName;
        /// <summary>
        /// A package without a title falls back to the base view's title.
        /// </summary>
        public override string Title => package.Title ?? base.Title;

        public override ValueTask<IReadOnlyCollection<RepackageHistory>> GetRepackageHistoryAsync() => package.GetRepackageHistoryAsync(default);
        public override ValueTask<IReadOnlyCollection<BrowsablePackageDependencyGroup>> GetDependenciesAsync() => ValueTask.FromResult(package.DependencyGroups);

        public override PackageLicenseDeclaration GetLicenseDeclaration() => package.LicenseDeclaration;

        public override async ValueTask<BrowsablePackageMetadata> GetMetadataAsync()
        {
            // A missing download count becomes 0, and a published date is turned into a
            // DateTimeOffset through its DateTime Kind.
            return new BrowsablePackageMetadata
            {
                Size = package.Size,
                Published = package.Published is { } p ? new DateTimeOffset(p) : null,
                PublishedBy = package.PublishedBy,
                OriginUrl = package.OriginUrl,
                Downloads = package.Downloads ?? 0,
                Description = await package.GetDescriptionAsync(default).ConfigureAwait(false),
                AdditionalProperties = package.DisplayProperties,
                AdditionalBlocks = package.DisplayBlocks
            };
        }

        public override async Task<(ComplianceAnalysisResult Result, string Detail)> GetComplianceAnalysisAsync(bool alwaysReanalyze, ILogSink log, CancellationToken cancellationToken = default)
        {
            // The analysis is run on a PackageMetadataShim, and its result code is mapped to a
            // compliance result with its detail text.
            var result = await this.Feed.GetPackageAnalysisAsync(new PackageMetadataShim(package), alwaysReanalyze, log, cancellationToken).ConfigureAwait(false);
            return (PackageAnalysisResults.ToComplianceResult(result.Result_Code), result.Detail_Text!);
        }
    }
    /// <summary>
    /// Browsing view for a feed with several files per version; the first package supplies the id,
    /// download URL, allow flag, dependencies and repackage history.
    /// </summary>
    private sealed class StandardMultifileBrowsablePackageInfo(StandardCanonicalPackageFeed<TPackageVersionRow, TVersion, TManifest, TPackage, TConnector> feed, IReadOnlyList<TPackage> packages) : BrowsablePackageInfo(feed, new BrowsablePackageId(packages[0].PUrl.Name.Group, packages[0].PUrl.Name.Name, packages[0].Version))
    {
        public new StandardCanonicalPackageFeed<TPackageVersionRow, TVersion, TManifest, TPackage, TConnector> Feed => (StandardCanonicalPackageFeed<TPackageVersionRow, TVersion, TManifest, TPackage, TConnector>)base.Feed;

        /// <summary>
        /// The summary is the first one that is not blank, in package order, or empty when none has
        /// text.
        /// </summary>
        public override FormattedText Summary => new(packages.Select(p => p.Summary).FirstOrDefault(s => !string.IsNullOrWhiteSpace(s)) ?? string.Empty, TextFormat.Text);
        public override bool IsLocal => packages.Any(p => p.PackageState != FeedPackageState.Remote);
        public override bool IsCached => packages.Any(p => p.PackageState == FeedPackageState.Cached);
        public override bool Deprecated => packages.Any(p => p.Deprecated);
        public override string? DeprecationReason => packages.FirstOrDefault(p => p.Deprecated && p.DeprecationReason != null)?.DeprecationReason;
        /// <summary>
        /// Only the first package's allow flag is shown, even when others differ.
        /// </summary>
        public override bool? AllowIndicator => packages[0].AllowOverride;
        public override bool ShowFileBrowser => false;
        /// <summary>
        /// The version shows as unlisted if any one of its files is unlisted.
        /// </summary>
        public override bool Unlisted => packages.Any(p => !p.Listed);
        public override bool ShowVulnerabilities => this.Feed.SupportsVulnerabilities;

        public override IReadOnlyCollection<IStandardPackageMetadata> StandardPackages
        {
            get
            {
                // A new list of shims is built on each read, one per package.
                List<IStandardPackageMetadata> shims = [..packages.Select(p => new PackageMetadataShim(p))];
                return shims;
            }
        }

        public override string DownloadUrl => this.Feed.RelativeFeedApiUrl + packages[0].DownloadUrl;
        public override IStandardCanonicalPackageMetadata StandardCanonicalPackage => packages[0];
        public override IEnumerable<IStandardCanonicalPackageMetadata> StandardCanonicalPackages => packages.Cast<IStandardCanonicalPackageMetadata>();

        public override ValueTask<IReadOnlyCollection<RepackageHistory>> GetRepackageHistoryAsync() => packages[0].GetRepackageHistoryAsync(default);

        public override ValueTask<IReadOnlyCollection<BrowsablePackageDependencyGroup>> GetDependenciesAsync() => ValueTask.FromResult(packages[0].DependencyGroups);

        public override PackageLicenseDeclaration GetLicenseDeclaration()
        {
            // The first license declaration other than None wins; with none found a new None
            // declaration is returned.
            return packages.Select(p => p.LicenseDeclaration).Where(d => d is not PackageLicenseDeclaration.None).FirstOrDefault() ?? new PackageLicenseDeclaration.None();
        }

        /// <summary>
        /// Values from all packages are merged into one metadata object, in package order.
        /// </summary>
        public override async ValueTask<BrowsablePackageMetadata> GetMetadataAsync()
        {
            var package = new BrowsablePackageMetadata();

            foreach (var p in packages)
            {
                // we're displaying size summed across all assets so sum up
                // constituent file sizes to get final size
                if (p.Size != null)
                    package.Size = (package.Size ?? 0) + (p.Size ?? 0);

                // The latest publish date wins and brings its publisher with it; a null date
                // compares as false and is ignored.
                if (p.Published > (package.Published?.UtcDateTime ?? DateTime.MinValue))
                {
                    package.Published = p.Published!.Value;
                    package.PublishedBy = p.PublishedBy;
                }

                package.OriginUrl ??= p.OriginUrl;

                package.Downloads += p.Downloads ?? 0;

                // The description is loaded from each package in turn until one with non-blank
                // text is found.
                if (string.IsNullOrWhiteSpace(package.Description?.Text))
                {
                    package.Description = await p.GetDescriptionAsync(default).ConfigureAwait(false);
                }

                package.AdditionalProperties ??= p.DisplayProperties;
                package.AdditionalBlocks ??= p.DisplayBlocks;
            }

            return package;
        }

        /// <summary>
        /// Each file entry links to the package's own download URL, uses its file name or else its
        /// package name, and carries the package itself.
        /// </summary>
        public override ValueTask<IReadOnlyCollection<BrowsablePackageFileInfo>> GetPackageFilesAsync()
        {
            IReadOnlyCollection<BrowsablePackageFileInfo> files;

            if (!this.Feed.ShowFileListInOverview)
            {
                files = [];
            }
            else
            {
                List<BrowsablePackageFileInfo> list = [..packages.Select(p => new BrowsablePackageFileInfo(p.FileName ?? p.Name, this.Feed.RelativeFeedApiUrl + p.DownloadUrl, p.Size, p.Published, p.PUrl.Id) { Package = p })];
                files = list;
            }

            return ValueTask.FromResult(files);
        }
    }

    /// <summary>
    /// Implements the <see cref="IStandardPackageMetadata"/> interface on a package manifest.
    /// </summary>
    /// <param name="m">Package manifest.</param>
    private sealed class PackageManifestShim(TManifest m) : IStandardPackageMetadata, IBasicPackageInfo
    {
        /// <summary>
        /// Wraps a freshly parsed manifest so install code can treat it as standard metadata before
        /// any row exists.
        /// </summary>
        public TManifest Manifest { get; } = m;
        public PackageVersionId PUrl => this.Manifest.PUrl;
        public bool? AllowDownloadOverride => null;
        public string Id => this.Manifest.PUrl.Name.ToReadableName();
        /// <summary>
        /// A package URL with no feed type gives the enum's default value.
        /// </summary>
        public FeedType Type => this.PUrl.Name.FeedType.GetValueOrDefault();
        public string? Group => this.Manifest.PUrl.Name.Group;
        public string Name => this.Manifest.PUrl.Name.Name;
        /// <summary>
        /// The version is parsed from the package URL text on each access.
        /// </summary>
        public PackageVersion Version => PackageVersion<TVersion>.Parse(this.Manifest.PUrl.Version);
        public PackageLicenseDeclaration GetLicenseDeclaration() => this.Manifest.LicenseDeclaration;
        /// <summary>
        /// A manifest being installed is always reported as stored locally and not from a
        /// connector.
        /// </summary>
        public bool FromConnector => false;
        public bool LocallyStored => true;
        public Task<object?> GetPropertyAsync(string name, CancellationToken cancellationToken) => Task.FromResult(this.Manifest.TryGetProperty(name, out var v) ? v : null);
        public bool MatchesRange(AffectedVersionRange range) => PackageVersion<TVersion>.Parse(this.PUrl.Version).IsInRange(range);
    }
    /// <summary>
    /// Adapts any canonical package, local or from a connector, to the standard metadata
    /// interfaces, deriving connector and storage flags from its state.
    /// </summary>
    private sealed class PackageMetadataShim(IStandardCanonicalPackageMetadata m) : IStandardPackageMetadata, IStandardServerPackageMetadata
    {
        public PackageVersionId PUrl => m.PUrl;
        public bool? AllowDownloadOverride => m.AllowOverride;
        public string Id => this.PUrl.Name.ToReadableName();
        public FeedType Type => this.PUrl.Name.FeedType.GetValueOrDefault();
        public string? Group => this.PUrl.Name.Group;
        public string Name => this.PUrl.Name.Name;
        public PackageVersion Version => m.Version!;
        public long? Downloads => m.Downloads;
        public bool Listed => m.Listed;
        public DateTime? Published => m.Published;
        public PackageLicenseDeclaration GetLicenseDeclaration() => m.LicenseDeclaration;
        /// <summary>
        /// Any state other than Local counts as from a connector, so Cached, Remote and Virtual
        /// packages all report true.
        /// </summary>
        public bool FromConnector => m.PackageState != FeedPackageState.Local;
        /// <summary>
        /// Only Remote packages report not stored locally.
        /// </summary>
        public bool LocallyStored => m.PackageState != FeedPackageState.Remote;
        public bool Deprecated => m.Deprecated;
        public string? DeprecationReason => m.DeprecationReason;
        public string? OriginUrl => m.OriginUrl;
        public IPackageVersionTable? LocalPackageInfo => m.LocalPackageInfo;
        public Task<object?> GetPropertyAsync(string name, CancellationToken cancellationToken) => Task.FromResult(m.TryGetProperty(name, out var v) ? v : null);

        /// <summary>
        /// Range checks use the already parsed version of the wrapped package.
        /// </summary>
        public bool MatchesRange(AffectedVersionRange range) => m.Version!.IsInRange(range);
    }
    /// <summary>
    /// Equality for packages by database id when both have one, else by package URL; used by the
    /// set-based merges and contains checks.
    /// </summary>
    protected sealed class PackageComparer : IEqualityComparer<TPackage>
    {
        public static readonly PackageComparer Instance = new();

        /// <summary>
        /// The reference check also covers both being null.
        /// </summary>
        public bool Equals(TPackage? x, TPackage? y)
        {
            if (ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            // PUrl might be type casted to PackageVersionId and lazy load from database.
            if (x.PUrl.Id is int lid && y.PUrl.Id is int rid)
                return lid == rid;

            // Used when either side has no database id, comparing full package URLs.
            return x.PUrl.Equals(y.PUrl);
        }

        /// <summary>
        /// The hash always comes from the whole package URL, since an id may not yet be loaded.
        /// </summary>
        public int GetHashCode([DisallowNull] TPackage obj)
        {
            return obj.PUrl.GetHashCode();
        }
    }
}
