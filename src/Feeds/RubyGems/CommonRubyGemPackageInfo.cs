/*
 * Adapts a RubyGems gem, optionally with one version record, to the common package view for a
 * RubyGemsFeed. When the version record is given, it supplies the id and its local, cached and
 * yanked flags win over the gem's; otherwise the gem's values are used. Metadata asks the feed for
 * a version only when none was supplied.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#nullable enable

namespace Privobex.AlreFen.Feeds.RubyGems
{
    public sealed class CommonRubyGemPackageInfo : CommonPackageInfo<RubyGemsFeed>
    {
        private readonly ISlimRubyGemInfo gem;
        private readonly ISlimRubyGemVersionInfo? gemVersion;

        public CommonRubyGemPackageInfo(RubyGemsFeed feed, ISlimRubyGemInfo gem, ISlimRubyGemVersionInfo? gemVersion = null)
            : base(feed, gemVersion == null ? new CommonPackageId(gem.Platform, gem.Name, gem.Version) : new CommonPackageId(gemVersion.Platform, gemVersion.Name, gemVersion.Version))
        {
            this.gem = gem;
            this.gemVersion = gemVersion;
        }

        /// <summary>
        /// Unless the group is "ruby", it is appended after name and version; e.g. group java gives
        /// "name version java", while group ruby gives just "name version".
        /// </summary>
        public override string Title => this.Name + " " + this.Version + ((this.Group != "ruby") ? " " + this.Group : string.Empty);
        public override IReadOnlyCollection<DeclaredPackageLicense> Licenses => this.gem.Licenses?.Select(l => new DeclaredPackageLicense(PackageLicenseType.SPDX, l)).ToList() ?? (IReadOnlyCollection<DeclaredPackageLicense>)PrivobexLib.EmptyArray<DeclaredPackageLicense>();
        public override FormattedText Summary => new FormattedText(this.gem.Info, TextFormat.Text); //some ruby people use text, some HTML, so don't default to Markdown
        public override bool IsLocal => this.gemVersion?.IsLocal ?? this.gem.IsLocal;
        public override bool IsCached => this.gemVersion?.IsCached ?? this.gem.IsCached;
        public override string GroupAndName => base.Name;
        /// <summary>
        /// Uses the base Title, not the override above, so the group is never appended here.
        /// </summary>
        public override string GroupAndTitle => base.Title;
        /// <summary>
        /// Built from the version record's feed-relative gem URL, prefixed with the feed API path.
        /// </summary>
        public string DownloadUrl => this.Feed.RelativeFeedApiUrl + this.gemVersion.FeedRelativeGemUrl();
        public bool Yanked => this.gemVersion?.IsYanked == true;

        /// <summary>
        /// Two groups in fixed order, development then runtime, both read from the gem rather than
        /// the version record.
        /// </summary>
        public override ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync() => new ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>>(
           new[]
           {
               new CommonPackageDependencyGroup("Development Dependencies", this.gem.DevelopmentDependencies.Select(d => new Dependency(d))),
               new CommonPackageDependencyGroup("Runtime Dependencies", this.gem.RuntimeDependencies.Select(d => new Dependency(d)))
           }
       );

        public override async ValueTask<CommonPackageMetadata> GetMetadataAsync()
        {
            // Queries the feed by name, version and platform only when no version record was
            // given; the result is not kept, so each such call queries again.
            var version = this.gemVersion ?? await this.Feed.TryGetGemVersionAsync(this.gem.Name, this.gem.Version, this.gem.Platform).ConfigureAwait(false);
            // A failed lookup leaves downloads, date, description and size unset.
            if (version == null)
                return new CommonPackageMetadata { AdditionalProperties = this.GetProperties() };
            // Size is only filled for a LocalRubyGemVersionInfo; other version records leave it
            // null.
            return new CommonPackageMetadata
            {
                Downloads = version.DownloadCount,
                Published = version.CreatedAt,
                Description = new FormattedText(version.Description, TextFormat.Markdown),
                AdditionalProperties = this.GetProperties(),
                Size = (version as LocalRubyGemVersionInfo)?.Size
            };
        }

        /// <summary>
        /// Each property is yielded in a fixed order only when its value is non-blank, except
        /// Authors, which is skipped only when null or empty.
        /// </summary>
        private IEnumerable<TitledItem<FormattedText>> GetProperties()
        {
            var g = this.gem;
            if (!string.IsNullOrEmpty(g.Authors))
                yield return TitledText("Authors", g.Authors);
            if (!string.IsNullOrWhiteSpace(g.ProjectUrl))
                yield return TitledUrl("Project", g.ProjectUrl);
            if (!string.IsNullOrWhiteSpace(g.HomepageUrl))
                yield return TitledUrl("Homepage", g.HomepageUrl);
            if (!string.IsNullOrWhiteSpace(g.BugTrackerUrl))
                yield return TitledUrl("Bug tracker", g.BugTrackerUrl);
            if (!string.IsNullOrWhiteSpace(g.DocumentationUrl))
                yield return TitledUrl("Documentation", g.DocumentationUrl);
            if (!string.IsNullOrWhiteSpace(g.SourceCodeUrl))
                yield return TitledUrl("Source code", g.SourceCodeUrl);
            if (!string.IsNullOrWhiteSpace(g.MailingListUrl))
                yield return TitledUrl("Mailing list", g.MailingListUrl);
            if (!string.IsNullOrWhiteSpace(g.WikiUrl))
                yield return TitledUrl("Wiki", g.WikiUrl);
        }

        private sealed class Dependency : CommonPackageDependency
        {
            private readonly SlimRubyGemDependency d;

            public Dependency(SlimRubyGemDependency d) => this.d = d;

            public override string DisplayName => this.d.Name;
            public override string? DisplayVersion => this.d.Requirements;
        }
    }
}
