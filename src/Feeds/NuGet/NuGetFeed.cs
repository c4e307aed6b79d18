using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Executions.FeedDownloaders;
using Privobex.AlreFen.Feeds.NuGet.V3;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds.NuGet;

/// <summary>
/// A NuGet feed (also used for Chocolatey and PowerShell feeds): .nupkg packages stored as "id/id.version.nupkg",
/// indexed from their .nuspec manifest, with NuGet connectors (V3 or V2 API).
/// </summary>
public sealed class NuGetFeed : StandardCanonicalPackageFeed<NuGetFeedPackageVersions_Extended, NuGetVersion, NuGetPackageMetadata, ICanonicalNuGetPackage, NuGetConnector>
{
    public NuGetFeed(Data.Tables.Feeds f, DB.Context? externalDbContext = null) : base(f, externalDbContext)
    {
    }

    public override IEnumerable<string> PackageFileExtensions => [".nupkg"];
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

    protected override ICanonicalNuGetPackage GetLocalPackage(NuGetFeedPackageVersions_Extended row) => new LocalPackage(row, this);
    /// <summary>
    /// "Id/Id.1.0.0.nupkg": the version part is the normalized version, so "1.0" and "1.0.0" share one file.
    /// </summary>
    protected override string GetStoragePath(PackageVersionId purl)
    {
        var version = PackageVersion<NuGetVersion>.Parse(purl.Version).ToNormalizedUniqueString();
        return $"{purl.Name.Name}/{purl.Name.Name}.{version}.nupkg";
    }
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
