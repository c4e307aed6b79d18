using Privobex.Diagnostics;
using Privobex.Extensibility.FileSystems;
using Privobex.IO;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Executions.FeedDownloaders;
using Privobex.AlreFen.Feeds.NuGet.V3;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds.NuGet;

/// <summary>
/// A NuGet feed (also used for Chocolatey and PowerShell feeds): .nupkg packages stored as "id/id.version.nupkg",
/// indexed from their .nuspec manifest, with NuGet connectors (V3 or V2 API).
/// </summary>
public sealed class NuGetFeed : StandardCanonicalPackageFeed<NuGetFeedPackageVersions_Extended, NuGetVersion, NuGetPackageMetadata, ICanonicalNuGetPackage, NuGetConnector>, IDropPathFeed
{
    public NuGetFeed(Data.Tables.Feeds f, DB.Context? externalDbContext = null) : base(f, externalDbContext)
    {
    }

    public override IEnumerable<string> PackageFileExtensions => this.FeedConfig.SymbolServerSupport.HasFlag(SymbolServerSupport.Snupkg) ? [".nupkg", ".snupkg"] : [".nupkg"];
    public override string PUrlPackageType => "nuget";
    public override bool SupportsPackageFileAccess => true;
    public override string DefaultRootStoragePath => AlreFenConfig.Storage.NuGetPackagesLibrary;
    public override bool SupportsDeprecation => true;
    public override bool SupportsUnlisting => true;
    public override bool IsDevFeedType => true;
    public override Type FeedDownloadExecutionType => typeof(NuGetFeedDownloadExecution);

    public NuGetFeedConfig FeedConfig => (NuGetFeedConfig)base.FeedConfig;

    protected override PackageFileArchiveType ArchiveType => PackageFileArchiveType.Zip;
    protected override bool HasMultipleFilesPerPackage => false;

    /// <summary>
    /// Release notes and repository of a package version: from the stored manifest when the feed has the package,
    /// otherwise from the first connector that knows it; null when none does.
    /// </summary>
    public async Task<ExtendedNuGetPackageInfo?> GetExtendedPackageInfoAsync(string id, PackageVersion<NuGetVersion> version)
    {
        ArgumentException.ThrowIfNullOrEmpty(id);
        ArgumentNullException.ThrowIfNull(version);

        var row = NuGetFeedPackageVersions_Extended.GetRow(this.FeedId, new PackageVersionId(new PackageNameId(this.PUrlPackageType, id), version.ToNormalizedUniqueString()), this.Db);
        if (row?.Manifest_Bytes is { Length: > 0 })
        {
            var manifest = new NuGetPackageMetadata(row.Manifest_Bytes);
            return new ExtendedNuGetPackageInfo(manifest.ReleaseNotes, manifest.Repository);
        }

        foreach (var connector in this.Connectors)
        {
            try
            {
                var info = await connector.GetExtendedPackageInfoAsync(id, version).ConfigureAwait(false);
                if (info is not null)
                    return info;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                this.LogWarning($"Failed to get package details of {id} {version} from {connector.ConnectorName}: {ex.Message}");
            }
        }

        return null;
    }

    /// <summary>
    /// A symbol package (package type SymbolsPackage, a .snupkg) is stored beside its package as "Id/Id.version.snupkg"
    /// and its symbol files recorded, where the feed's symbol server takes .snupkg files; its package must be in the
    /// feed. Any other package is installed as usual.
    /// </summary>
    public override async Task<PackageVersionId> AddPackageAsync(Stream stream, InstallPackageOptions options = InstallPackageOptions.Default, PackageInstallContext? context = null, DateTime? publishDate = null, bool listed = true, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(stream);

        await using var buffer = stream.CanSeek ? null : new TemporaryStream();
        if (buffer is not null)
        {
            await stream.CopyToAsync(buffer, cancellationToken).ConfigureAwait(false);
            stream = buffer;
        }

        var package = ParsedNuGetPackage.Read(stream);
        stream.Position = 0;
        if (!package.Package.PackageTypes.Contains("SymbolsPackage", StringComparer.OrdinalIgnoreCase))
            return await base.AddPackageAsync(stream, options, context, publishDate, listed, cancellationToken).ConfigureAwait(false);

        if (!this.FeedConfig.SymbolServerSupport.HasFlag(SymbolServerSupport.Snupkg))
            throw new InvalidPackageException($"Feed {this.FeedName} does not accept symbol packages (.snupkg).");

        var purl = ((IPackageManifest)package.Package).PUrl;
        var row = this.GetPackageVersion(purl) ?? throw new InvalidPackageException($"Package {purl.Name.Name} {purl.Version} of this symbol package is not in feed {this.FeedName}.");
        using (var file = await this.FileSystem.CreateFileAsync(GetSymbolPackagePath(this.GetStoragePath(purl)), FileAccessHints.SequentialScan, cancellationToken).ConfigureAwait(false))
            await stream.CopyToAsync(file, cancellationToken).ConfigureAwait(false);

        await this.Db.NuGet_CreateOrUpdateSymbolPackageAsync(this.FeedId, row.PackageVersion_Id, publishDate ?? DateTime.UtcNow, stream.Length, ParsedNuGetPackage.GetSymbolEntries(package.GetSymbolsXml())).ConfigureAwait(false);
        return row.GetPUrl();
    }
    /// <summary>
    /// A drop path's symbol packages are imported after the packages they belong to.
    /// </summary>
    IEnumerable<string> IDropPathFeed.SortBeforeImport(IEnumerable<string> fileNames) => fileNames.OrderBy(f => f.EndsWith(".snupkg", StringComparison.OrdinalIgnoreCase));
    /// <summary>
    /// Deletes the package version, then its symbol package.
    /// </summary>
    public override async Task DeletePackageAsync(PackageVersionId purl, bool purged = false, DB.Context? db = null, CancellationToken cancellationToken = default)
    {
        await base.DeletePackageAsync(purl, purged, db, cancellationToken).ConfigureAwait(false);

        await (db ?? this.Db).NuGet_DeleteSymbolPackageAsync(this.FeedId, purl.Name.Name, PackageVersion<NuGetVersion>.Parse(purl.Version).ToNormalizedUniqueString()).ConfigureAwait(false);
        await this.FileSystem.DeleteFileAsync(GetSymbolPackagePath(this.GetStoragePath(purl)), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Records the target frameworks and source files of an installed package, and its symbol files (.pdb files in the
    /// .nupkg) where the feed's symbol server takes legacy symbols; without those the symbols already recorded stay.
    /// </summary>
    protected override async Task AfterPackageIndexedAsync(DB.Context db, int packageNameId, int packageVersionId, NuGetPackageMetadata manifest, PackageInstallContext context, CancellationToken cancellationToken)
    {
        ParsedNuGetPackage package;
        using (var stream = await this.FileSystem.OpenReadAsync(this.GetStoragePath(((IPackageManifest)manifest).PUrl), cancellationToken: cancellationToken).ConfigureAwait(false))
            package = ParsedNuGetPackage.Read(stream);

        var symbols = this.FeedConfig.SymbolServerSupport.HasFlag(SymbolServerSupport.Legacy) ? package.GetSymbolsXml() : null;
        await db.NuGet_CreateOrUpdatePackageVersionAsync(this.FeedId, packageVersionId, symbols != null, package.HasSourceFiles, package.TargetFrameworks, ParsedNuGetPackage.GetSymbolEntries(symbols)).ConfigureAwait(false);
    }
    protected override ICanonicalNuGetPackage GetLocalPackage(NuGetFeedPackageVersions_Extended row) => new LocalPackage(row, this);
    /// <summary>
    /// "Id/Id.1.0.0.nupkg": the version part is the normalized version, so "1.0" and "1.0.0" share one file.
    /// </summary>
    protected override string GetStoragePath(PackageVersionId purl)
    {
        var version = PackageVersion<NuGetVersion>.Parse(purl.Version).ToNormalizedUniqueString();
        return $"{purl.Name.Name}/{purl.Name.Name}.{version}.nupkg";
    }
    private static string GetSymbolPackagePath(string packagePath) => Path.ChangeExtension(packagePath, ".snupkg");
    private protected override FeedConfig CreateFeedConfig(Data.Tables.Feeds f) => base.CreateFeedConfig(f).EnsureType<NuGetFeedConfig>();

    private sealed class LocalPackage : StandardLocalPackageMetadata, ICanonicalNuGetPackage
    {
        private readonly Lazy<NuGetPackageV3> package;

        public LocalPackage(NuGetFeedPackageVersions_Extended row, NuGetFeed feed) : base(row)
        {
            this.Feed = feed;
            this.package = new Lazy<NuGetPackageV3>(() => new NuGetPackageV3CatalogEntry(row, feed));
        }

        public NuGetFeed Feed { get; }
        public NuGetPackageV3 NuGetPackage => this.package.Value;
        public override string? Summary => this.Manifest.Summary;
        public override string? IconUrl => this.Manifest.IconUrl;
        string? IStandardCanonicalPackageMetadata.Title => this.Manifest.Title;

        /// <summary>
        /// Chocolatey descriptions are Markdown; NuGet and PowerShell descriptions are plain text.
        /// </summary>
        public FormattedText Description => new(this.Manifest.Description ?? string.Empty, this.Feed.FeedType == FeedType.Chocolatey ? TextFormat.Markdown : TextFormat.Text);
    }
}
