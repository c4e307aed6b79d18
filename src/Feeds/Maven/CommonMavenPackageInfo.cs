/*
 * Adapts a Maven artifact to the common package-info shape, built either from a summary artifact
 * or from full version info already loaded. The full info sits behind a LazyAsync. Summary,
 * locality and title prefer the summary artifact and fall back to the full info, while licenses,
 * dependencies, metadata and file listings always go through it. GetPackageFilesAsync builds
 * download paths from the feed name and the artifact coordinates. The nested Dependency class maps
 * each POM dependency for display and linking.
 */
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.AlreFen.Feeds.Maven;

public sealed class CommonMavenPackageInfo : CommonPackageInfo<MavenFeed>
{
    private readonly MavenArtifact artifact;
    private readonly LazyAsync<FullMavenArtifactVersionInfo> fullArtifact;

    public CommonMavenPackageInfo(MavenFeed feed, MavenArtifact artifact) : base(
        feed,
        new CommonPackageId(artifact.GroupId, artifact.ArtifactId, artifact.LatestVersion)
        )
    {
        this.artifact = artifact;

        // Fetches full info for the identifier's version through the feed; the synchronous path
        // blocks on the same async call. Group, Name and Version are already set, because the base
        // constructor received the identifier first.
        this.fullArtifact = new LazyAsync<FullMavenArtifactVersionInfo>(
            getValue: () => this.Feed.GetArtifactVersionAsync(this.Group, this.Name, this.Version.ToString()).GetAwaiter().GetResult(),
            getValueAsync: () => this.Feed.GetArtifactVersionAsync(this.Group, this.Name, this.Version.ToString())
        );
    }

    /// <summary>
    /// Used when full info is already in hand. The artifact field stays null, so every property
    /// falls back to the full info, and the lazy wrapper just returns the given object.
    /// </summary>
    public CommonMavenPackageInfo(MavenFeed feed, FullMavenArtifactVersionInfo fullArtifact) 
        : base(feed, new CommonPackageId(  fullArtifact.GroupId, fullArtifact.ArtifactId, fullArtifact.Version  ))
    {
        this.fullArtifact = new LazyAsync<FullMavenArtifactVersionInfo>(
            getValue: () => fullArtifact,
            getValueAsync: () => Task.FromResult(fullArtifact)
        );
    }

    /// <summary>
    /// Reading Licenses goes through the lazy Value, which may run the blocking fetch from the
    /// first constructor.
    /// </summary>
    public override IReadOnlyCollection<DeclaredPackageLicense> Licenses => this.fullArtifact.Value.Licenses
        .Select(l => new DeclaredPackageLicense(PackageLicenseType.SPDX, l.Name))
        .ToList();
    public override FormattedText? Summary => new(this.artifact?.Description ?? this.fullArtifact.Value.Description, TextFormat.Text);
    public override bool IsLocal => this.artifact?.IsLocal ?? this.fullArtifact.Value.IsLocal;
    public override bool IsCached => false;
    public override bool ShowFileBrowser => false;
    public override bool ShowVulnerabilities => false;
    public override string Title
    {
        get
        {
            if (this.artifact != null)
                return AH.CoalesceString(this.artifact.Name, this.artifact.ArtifactId) + " " + this.artifact.LatestVersion?.ToString();

            return AH.CoalesceString(this.fullArtifact.Value.Name, this.fullArtifact.Value.ArtifactId) + " " + this.fullArtifact.Value.Version?.ToString();
        }
    }

    public override async ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync()
    {
        var artifact = await this.fullArtifact.ValueAsync.ConfigureAwait(false);
        // Groups dependencies by scope, passing compile as the fallback key, and wraps each
        // group's entries in Dependency objects.
        return artifact.Dependencies
            .GroupBy(d => AH.CoalesceString(d.Scope, "compile") )
            .Select(scope => new CommonPackageDependencyGroup(scope.Key, scope.Select(d => new Dependency(d))))
            .ToList();
    }
    public override async ValueTask<CommonPackageMetadata> GetMetadataAsync()
    {
        var a = await this.fullArtifact.ValueAsync.ConfigureAwait(false);

        return new CommonPackageMetadata
        {
            Downloads = a.Packages.Any() ? a.Packages.Sum(p => p.Downloads.GetValueOrDefault()) : 0,
            Published = a.Packages.Any() ? a.Packages.Max(p => p.Updated) : DateTimeOffset.UtcNow,
            Description = new FormattedText(a.Description, TextFormat.Text),
            AdditionalProperties = GetProperties(a)
        };
    }
    public override async ValueTask<IReadOnlyCollection<CommonPackageFileInfo>?> GetPackageFilesAsync()
    {
        var artifact = await this.fullArtifact.ValueAsync.ConfigureAwait(false);

        return artifact?.Packages?.Select(package =>
        {
            // The group is escaped and its dots then become slashes, so org.example gives
            // org/example. The generic snapshot version is used when present. File name and type
            // are joined, as foo-1.0 plus .jar gives foo-1.0.jar.
            string url = $"/maven2/{Uri.EscapeUriString(this.Feed.FeedName)}/{Uri.EscapeUriString(artifact.GroupId).Replace('.', '/')}/{Uri.EscapeUriString(artifact.ArtifactId)}/{Uri.EscapeUriString((artifact.Version.GenericSnapshot ?? artifact.Version).ToString())}/{Uri.EscapeUriString(package.FileName ?? string.Empty)}{Uri.EscapeUriString(package.Type)}";
            return new CommonPackageFileInfo(package.FileName + package.Type, url, package.Size, package.Updated);
        }).ToList();
    }

    private static IEnumerable<TitledItem<FormattedText>> GetProperties(FullMavenArtifactVersionInfo a)
    {
        // The Organization row is skipped when the name is blank. With a URL, the value is built
        // from URL and name and marked as HTML; otherwise it is plain text.
        if (!string.IsNullOrWhiteSpace(a.OrganizationName))
        {
            if (!string.IsNullOrWhiteSpace(a.OrganizationUrl))
                yield return CommonPackageInfo.TitledText("Organization", new A(a.OrganizationUrl, a.OrganizationName).ToString(), TextFormat.Html);
            else
                yield return CommonPackageInfo.TitledText("Organization", a.OrganizationName, TextFormat.Text);
        }
        if (a.Developers.Count > 0)
            yield return CommonPackageInfo.TitledText("Developers", string.Join(", ", a.Developers.Select(d => d.Name)), TextFormat.Text);
        if (a.Contributors.Count > 0)
            yield return CommonPackageInfo.TitledText("Contributors", string.Join(", ", a.Contributors.Select(c => c.Name)), TextFormat.Text);
    }

    private sealed class Dependency : CommonPackageDependency
    {
        private readonly FullMavenArtifactVersionInfo.MavenDependencyInfo d;

        public Dependency(FullMavenArtifactVersionInfo.MavenDependencyInfo d) => this.d = d;

        public override string DisplayName => this.d.GroupId + ":" + this.d.ArtifactId;
        public override string? DisplayVersion => AH.CoalesceString(this.d.Version, "(not specified in pom)") + (this.d.Optional ? " (optional)" : string.Empty);
        /// <summary>
        /// No linked package exists when the version is null or empty; otherwise the version is
        /// parsed with MavenVersion.Parse.
        /// </summary>
        public override CommonPackageId? LinkedPackage => string.IsNullOrEmpty(this.d.Version) ? null : new(this.d.GroupId, this.d.ArtifactId, MavenVersion.Parse(this.d.Version));
    }
}
