/*
 * Serves Terraform modules from a feed whose packages are single zip files, read through
 * TerraformUPackManifest. A module is addressed by namespace, module name and provider. These map
 * to a package whose group is the namespace and whose name is moduleName.provider, and lookups
 * then go through the base feed's package queries. Stored rows are wrapped as LocalPackage, so
 * module fields come from the parsed manifest.
 */
namespace Privobex.AlreFen.Feeds.Terraform;

public sealed class TerraformFeed(Data.Tables.Feeds f, Data.DB.Context? externalDbContext = null) : StandardCanonicalPackageFeed<Data.Tables.FeedPackageVersions_Extended, SemanticVersion2, TerraformUPackManifest, ITerraformModule, TerraformConnector>(f, externalDbContext)
{
    public override IEnumerable<string> PackageFileExtensions { get; } = [".zip"];
    public override string PUrlPackageType => "terraform";
    public override bool SupportsPackageFileAccess => true;
    public override bool SupportsUsage => false;
    public override bool SupportsLicenses => false;
    public override bool SupportsVulnerabilities => false;

    public override string DefaultRootStoragePath => AlreFenConfig.Storage.TerraformPackagesLibrary;
    protected override bool HasMultipleFilesPerPackage => false;
    protected override PackageFileArchiveType ArchiveType => PackageFileArchiveType.Zip;

    public override string RelativeFeedApiUrl => "/terraform/" + Uri.EscapeDataString(this.FeedName) + "__";
    public override string ApiEndpointTitle => "Module prefix";
    /// <summary>
    /// Builds the module prefix from the host of AlreFenBaseUrl and the feed name, adding the port
    /// only when it is not the scheme's default. For example, port 8443 and feed F give
    /// host:8443/F__, and a base URL that cannot be parsed gives UNKNOWN/F__.
    /// </summary>
    public override string ApiEndpointUrl
    {
        get
        {
            string authority;
            if (Uri.TryCreate(this.AlreFenBaseUrl, UriKind.Absolute, out var downloadUri))
                authority = downloadUri.IsDefaultPort ? downloadUri.Host : $"{downloadUri.Host}:{downloadUri.Port}";
            else
                authority = "UNKNOWN";

            return authority + "/" + this.FeedName + "__";
        }
    }

    /// <summary>
    /// Module name and provider are joined with a dot to form the package name, matching how the
    /// manifest splits its name.
    /// </summary>
    public IAsyncEnumerable<ITerraformModule> GetModuleVersionsAsync(string @namespace, string moduleName, string provider, CancellationToken cancellationToken = default)
    {
        return this.GetPackagesAsync(
            new PackageNameId(this.PUrlPackageType, $"{moduleName}.{provider}", @namespace),
            null,
            true,
            cancellationToken
        );
    }

    public Task<ITerraformModule?> GetModuleAsync(string @namespace, string moduleName, string provider, string version, CancellationToken cancellationToken = default)
    {
        return this.GetPackageAsync(
            new PackageVersionId(
                new PackageNameId(this.PUrlPackageType, $"{moduleName}.{provider}", @namespace),
                version,
                new PUrlQualifier(),
                id: null
            ),
            includeConnectors: true,
            cancellationToken
        );
    }

    protected override ITerraformModule GetLocalPackage(Data.Tables.FeedPackageVersions_Extended row) => new LocalPackage(row);

    /// <summary>
    /// E.g. group infra, name mod.prov and version 1.2.0 are stored at
    /// infra/mod.prov/mod.prov-1.2.0.upack.
    /// </summary>
    protected override string GetStoragePath(PackageVersionId purl) => $"{purl.Name.Group}/{purl.Name.Name}/{purl.Name.Name}-{purl.Version}.upack";

    private sealed class LocalPackage(Data.Tables.FeedPackageVersions_Extended row) : StandardLocalPackageMetadata(row), ITerraformModule
    {
        string ITerraformModule.Provider => this.Manifest.Provider;
        string ITerraformModule.ModuleName => this.Manifest.ModuleName;
        string? IStandardCanonicalPackageMetadata.Summary => this.Manifest.Summary;
        /// <summary>
        /// Only the summary is shown; no description is offered.
        /// </summary>
        FormattedText? IStandardCanonicalPackageMetadata.Description => null;
        /// <summary>
        /// Wraps the readme as Markdown, or gives null when the manifest holds no readme.
        /// </summary>
        FormattedText? ITerraformModule.Readme => this.Manifest.Readme is null ? null : new FormattedText(this.Manifest.Readme, TextFormat.Markdown);
    }
}
