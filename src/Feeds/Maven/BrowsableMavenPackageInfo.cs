/*
 * Presents one Maven artifact version for browsing. It is built either from a summary artifact,
 * which covers its latest version, or from an already loaded full version info. Title, summary,
 * locality and license are fixed at construction. Compliance, dependencies, metadata and file
 * listings all await getFullArtifactAsync, so both constructors feed the same full-info code path.
 * With the summary constructor, that delegate asks the feed for the full version info. With the
 * full-info constructor, it returns the instance it was given.
 */
using Privobex.Diagnostics;
using Privobex.AlreFen.Licenses;
using Privobex.AlreFen.Policies;
using Privobex.Web.Controls.SimpleHtml;

#nullable disable

namespace Privobex.AlreFen.Feeds.Maven;

public sealed class BrowsableMavenPackageInfo : BrowsablePackageInfo<MavenFeed>
{
    private readonly string title;
    private readonly bool isLocal;
    private readonly FormattedText summary;
    private readonly PackageLicenseDeclaration licenseDeclaration;
    /// <summary>
    /// Source of the full version info; every async member reads through it rather than holding the
    /// info directly.
    /// </summary>
    private readonly Func<Task<FullMavenArtifactVersionInfo>> getFullArtifactAsync;

    public BrowsableMavenPackageInfo(MavenFeed feed, MavenArtifact artifact)
        : base(feed, new BrowsablePackageId(artifact.GroupId, artifact.ArtifactId, new PackageVersion<MavenVersion>(artifact.LatestVersion)))
    {
        // The synchronous getter throws, so the full info can only be reached through ValueAsync.
        // The request uses Group and Name from the base package id and the artifact's
        // LatestVersion as a string.
        var fullArtifact = new LazyAsync<FullMavenArtifactVersionInfo>(
            getValue: () => throw new NotSupportedException(),
            getValueAsync: () => this.Feed.GetArtifactVersionAsync(this.Group, this.Name, artifact.LatestVersion.ToString())
        );
        this.getFullArtifactAsync = () => fullArtifact.ValueAsync;

        // Title is the coalesced display name, a space, then the version, so it matches the
        // version given to the base id.
        this.title = AH.CoalesceString(artifact.Name, artifact.ArtifactId) + " " + artifact.LatestVersion;
        this.isLocal = artifact.IsLocal;
        this.summary = new FormattedText(artifact.Description, TextFormat.Text);
        // No license is derived from a summary artifact, so GetLicenseDeclaration returns a None
        // declaration for instances built this way.
        this.licenseDeclaration = new PackageLicenseDeclaration.None();
    }
    public BrowsableMavenPackageInfo(MavenFeed feed, FullMavenArtifactVersionInfo fullArtifact)
        : base(feed, new BrowsablePackageId(fullArtifact.GroupId, fullArtifact.ArtifactId, new PackageVersion<MavenVersion>(fullArtifact.Version)))
    {
        // The loaded info is wrapped in a completed task, so callers await it exactly as they
        // would a fetch from the feed.
        this.getFullArtifactAsync = () => Task.FromResult(fullArtifact);

        this.title = AH.CoalesceString(fullArtifact.Name, fullArtifact.ArtifactId) + " " + fullArtifact.Version;
        this.isLocal = fullArtifact.IsLocal;
        this.summary = new FormattedText(fullArtifact.Description, TextFormat.Text);
        this.licenseDeclaration = fullArtifact.GetLicenseDeclaration();
    }

    public override IEnumerable<IStandardPackageMetadata> StandardPackages => [];

    /// <summary>
    /// Analysis runs on the full version info, which may first have to be requested from the feed.
    /// </summary>
    public override async Task<(ComplianceAnalysisResult Result, string? Detail)> GetComplianceAnalysisAsync(bool alwaysReanalyze, ILogSink log, CancellationToken cancellationToken = default)
    {
        var value = await this.getFullArtifactAsync().ConfigureAwait(false);
        return await this.Feed.GetComplianceAnalysisAsync(value, log, cancellationToken);
    }

    public override PackageLicenseDeclaration GetLicenseDeclaration() => this.licenseDeclaration;

    public override FormattedText Summary => this.summary;
    public override bool IsLocal => this.isLocal;
    /// <summary>
    /// These flags are constant for Maven entries, whatever artifact was supplied.
    /// </summary>
    public override bool IsCached => false;
    public override bool ShowFileBrowser => false;
    public override bool ShowVulnerabilities => false;
    public override string Title => this.title;

    public override async ValueTask<IReadOnlyCollection<BrowsablePackageDependencyGroup>> GetDependenciesAsync()
    {
        var artifact = await this.getFullArtifactAsync().ConfigureAwait(false);
        // Builds one group per distinct scope key, where the key is Scope coalesced with
        // "compile". Each member is wrapped in the Dependency adapter below.
        var list = artifact.Dependencies
            .GroupBy(d => AH.CoalesceString(d.Scope, "compile"))
            .Select(scope => new BrowsablePackageDependencyGroup(scope.Key, scope.Select(d => new Dependency(d))))
            .ToList();

        return list;
    }
    public override async ValueTask<BrowsablePackageMetadata> GetMetadataAsync()
    {
        var artifact = await this.getFullArtifactAsync().ConfigureAwait(false);

        // Downloads sums per-package counts, with a null count taken as 0. Published is the latest
        // Updated value, or the current UTC time when there are no packages, because Max on an
        // empty sequence throws.
        return new BrowsablePackageMetadata
        {
            Downloads = artifact.Packages.Count == 0 ? 0 : artifact.Packages.Sum(p => p.Downloads ?? 0),
            Published = artifact.Packages.Count == 0 ? DateTimeOffset.UtcNow : artifact.Packages.Max(p => p.Updated),
            Description = new(artifact.Description, TextFormat.Text),
            AdditionalProperties = GetProperties(artifact)
        };
    }
    public override async ValueTask<IReadOnlyCollection<BrowsablePackageFileInfo>> GetPackageFilesAsync()
    {
        var artifact = await this.getFullArtifactAsync().ConfigureAwait(false);

        // The download path is /maven2/{feed}/{group}/{artifact}/{version}/{file name + type}, and
        // every segment is URI-escaped. Dots in the group become slashes, so "org.example" turns
        // into "org/example". GenericSnapshot replaces the version when it is set, and a null file
        // name leaves only the type.
        return artifact.Packages
            .Select(package => new
            {
                package,
                downloadUrl = $"/maven2/{Uri.EscapeUriString(this.Feed.FeedName)}/{Uri.EscapeUriString(artifact.GroupId).Replace('.', '/')}/{Uri.EscapeUriString(artifact.ArtifactId)}/{Uri.EscapeUriString((artifact.Version.GenericSnapshot ?? artifact.Version).ToString())}/{Uri.EscapeUriString(package.FileName ?? string.Empty)}{Uri.EscapeUriString(package.Type)}"
            })
            .Select(a => new BrowsablePackageFileInfo(a.package.FileName + a.package.Type, a.downloadUrl, a.package.Size, a.package.Updated))
            .ToList();
    }

    /// <summary>
    /// Yields entries lazily. Organization appears only when its name is not blank: as HTML built
    /// from the URL and name when a URL is present, otherwise as plain text. Developer and
    /// contributor names are comma-joined, and each entry appears only when its list is non-empty.
    /// </summary>
    private static IEnumerable<TitledItem<FormattedText>> GetProperties(FullMavenArtifactVersionInfo a)
    {
        if (!string.IsNullOrWhiteSpace(a.OrganizationName))
        {
            if (!string.IsNullOrWhiteSpace(a.OrganizationUrl))
                yield return BrowsablePackageInfo.TitledText("Organization", new A(a.OrganizationUrl, a.OrganizationName).ToString(), TextFormat.Html);
            else
                yield return BrowsablePackageInfo.TitledText("Organization", a.OrganizationName, TextFormat.Text);
        }

        if (a.Developers.Count > 0)
            yield return BrowsablePackageInfo.TitledText("Developers", string.Join(", ", a.Developers.Select(d => d.Name)), TextFormat.Text);
        if (a.Contributors.Count > 0)
            yield return BrowsablePackageInfo.TitledText("Contributors", string.Join(", ", a.Contributors.Select(c => c.Name)), TextFormat.Text);
    }

    /// <summary>
    /// Adapts a parsed dependency for display and for linking to its own browse page.
    /// </summary>
    private sealed class Dependency : BrowsablePackageDependency
    {
        private readonly FullMavenArtifactVersionInfo.MavenDependencyInfo d;

        public Dependency(FullMavenArtifactVersionInfo.MavenDependencyInfo d) => this.d = d;

        public override string DisplayName => this.d.GroupId + ":" + this.d.ArtifactId;
        /// <summary>
        /// For example, an optional dependency with no version displays as "(not specified in pom)
        /// (optional)".
        /// </summary>
        public override string DisplayVersion => AH.CoalesceString(this.d.Version, "(not specified in pom)") + (this.d.Optional ? " (optional)" : string.Empty);
        public override BrowsablePackageId LinkedPackage
        {
            get
            {
                // A link needs a concrete version, so a dependency without one returns null. A
                // version string that Parse cannot read throws here.
                if (!string.IsNullOrEmpty(this.d.Version))
                    return new BrowsablePackageId(this.d.GroupId, this.d.ArtifactId, PackageVersion<MavenVersion>.Parse(this.d.Version));

                return null;
            }
        }
    }
}
