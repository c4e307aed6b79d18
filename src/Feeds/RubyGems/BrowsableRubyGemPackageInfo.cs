/*
 * Presents a gem for browsing in a feed, optionally narrowed to one stored version and the builds
 * of that version for each platform. Most flags read the version when one is held and fall back to
 * the gem otherwise, while licenses, summary, dependencies and project links always come from the
 * gem. Package files are built here only when a version has several platform builds, and the base
 * class handles the rest. Metadata needs a version: the held one is used, or else the feed is
 * asked for the one matching the gem's name, version and platform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Feeds;
using Privobex.Web;

#nullable enable

namespace Privobex.AlreFen.Feeds.RubyGems;

public sealed class BrowsableRubyGemPackageInfo : BrowsablePackageInfo<RubyGemsFeed>
{
    private readonly ISlimRubyGemInfo gem;
    private readonly ISlimRubyGemVersionInfo? gemVersion;
    /// <summary>
    /// Builds of the same version, one per platform; only a count above one changes how package
    /// files are listed.
    /// </summary>
    private readonly IReadOnlyList<ISlimRubyGemVersionInfo> gemPlatforms;

    /// <summary>
    /// Licenses always come from the gem, even when a version is held.
    /// </summary>
    public override IReadOnlyCollection<DeclaredPackageLicense> Licenses => DeclaredPackageLicense.GetSpdxLicenses(this.gem.Licenses);
    public override FormattedText? Summary => new FormattedText(this.gem.Info, TextFormat.Text);
    /// <summary>
    /// A held version's flag takes precedence; the gem's flag is used only when no version is held.
    /// </summary>
    public override bool IsLocal => this.gemVersion?.IsLocal ?? this.gem.IsLocal;
    public override bool IsCached => this.gemVersion?.IsCached ?? this.gem.IsCached;
    public string DownloadUrl => this.Feed.RelativeFeedApiUrl + this.gemVersion!.FeedRelativeGemUrl();
    /// <summary>
    /// With no version held the package is reported as not yanked.
    /// </summary>
    public bool Yanked => this.gemVersion?.IsYanked ?? false;

    /// <summary>
    /// The cast reaches the interface member, and the result is null when no version is held.
    /// </summary>
    public override bool? AllowIndicator => ((IStandardPackageMetadata?)this.gemVersion)?.AllowDownloadOverride;

    public override ValueTask<IReadOnlyCollection<BrowsablePackageFileInfo>> GetPackageFilesAsync()
    {
        // With zero or one build, the base class builds the file list.
        if (this.gemPlatforms.Count > 1)
        {
            var files = new List<BrowsablePackageFileInfo>();

            foreach (var v in this.gemPlatforms)
            {
                // Null, empty or "ruby" in any case adds no suffix, so "foo" 1.0 on "x86_64-linux"
                // gives "foo-1.0-x86_64-linux.gem", while the ruby build gives "foo-1.0.gem".
                var platformSuffix = string.IsNullOrEmpty(v.Platform) || v.Platform.Equals("ruby", StringComparison.OrdinalIgnoreCase) ? string.Empty : "-" + v.Platform;

                var fileName = $"{v.Name}-{v.Version}{platformSuffix}.gem";

                // The file's time is the modified time, or the creation time when that is null.
                files.Add(new BrowsablePackageFileInfo(fileName, this.Feed.RelativeFeedApiUrl + v.FeedRelativeGemUrl(), null, ((IExtendedPackageIdentifier)v).Modified ?? v.CreatedAt, v.PackageVersionId));
            }

            return ValueTask.FromResult<IReadOnlyCollection<BrowsablePackageFileInfo>>(files);
        }

        return base.GetPackageFilesAsync();
    }
    /// <summary>
    /// Always two groups, development first and runtime second, and either can be empty; both come
    /// from the gem, not the held version.
    /// </summary>
    public override ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync()
    {
        return new ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>>(
            new[]
            {
                new CommonPackageDependencyGroup(
                    "Development Dependencies",
                    this.gem.DevelopmentDependencies.Select(d => new Dependency(d))
                ),
                new CommonPackageDependencyGroup(
                    "Runtime Dependencies",
                    this.gem.RuntimeDependencies.Select(d => new Dependency(d))
                )
            }
        );
    }
    public override async ValueTask<CommonPackageMetadata> GetMetadataAsync()
    {
        // Without a given version, the one matching the gem's name, version and platform is
        // looked up; when none is found only the gem's own properties are shown.
        var version = this.gemVersion ?? await this.Feed.TryGetGemVersionAsync(this.gem.Name, this.gem.Version, this.gem.Platform).ConfigureAwait(false);
        // The gem's link and author entries are still returned when no version is found.
        if (version == null)
            return new CommonPackageMetadata { AdditionalProperties = GetProperties() };

        return new CommonPackageMetadata
        {
            Downloads = version.DownloadCount,
            Published = version.CreatedAt,
            PublishedBy = version.PublishedBy,
            Description = new FormattedText(version.Description, TextFormat.Markdown),
            Size = version is LocalRubyGemVersionInfo l ? l.Size : null,
            AdditionalProperties = GetProperties()
        };
    }

    /// <summary>
    /// Yields entries lazily in a fixed order and skips blank values. Authors is skipped only when
    /// null or empty, but each URL is also skipped when it is only whitespace.
    /// </summary>
    private IEnumerable<TitledItem<FormattedText>> GetProperties()
    {
        var gem = this.gem;

        if (!string.IsNullOrEmpty(gem.Authors))
            yield return TitledText("Authors", gem.Authors, TextFormat.Text);

        if (!string.IsNullOrWhiteSpace(gem.ProjectUrl))
            yield return TitledUrl("Project", gem.ProjectUrl);

        if (!string.IsNullOrWhiteSpace(gem.HomepageUrl))
            yield return TitledUrl("Homepage", gem.HomepageUrl);

        if (!string.IsNullOrWhiteSpace(gem.BugTrackerUrl))
            yield return TitledUrl("Bug tracker", gem.BugTrackerUrl);

        if (!string.IsNullOrWhiteSpace(gem.DocumentationUrl))
            yield return TitledUrl("Documentation", gem.DocumentationUrl);

        if (!string.IsNullOrWhiteSpace(gem.SourceCodeUrl))
            yield return TitledUrl("Source code", gem.SourceCodeUrl);

        if (!string.IsNullOrWhiteSpace(gem.MailingListUrl))
            yield return TitledUrl("Mailing list", gem.MailingListUrl);

        if (!string.IsNullOrWhiteSpace(gem.WikiUrl))
            yield return TitledUrl("Wiki", gem.WikiUrl);
    }

    /// <summary>
    /// Shows a dependency by its gem name, with its requirement text in the version column.
    /// </summary>
    private sealed class Dependency : CommonPackageDependency
    {
        private readonly SlimRubyGemDependency d;

        public Dependency(SlimRubyGemDependency d) => this.d = d;

        public override string DisplayName => this.d.Name;
        public override string? DisplayVersion => this.d.Requirements;
    }
}
