/*
 * Adapts a stored RPM package version to the generic browsable-package model used for display.
 * Identity, title, summary, dependencies and a metadata block are all derived on demand from the
 * wrapped RpmPackageInfo, whose parsed header supplies the summary, description, URL, change log
 * and dependency lists. The feed supplies the API base for the download link. Only the package id
 * is built at construction, so each property read goes back to the package.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.AlreFen.Feeds.Rpm.Metadata;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.AlreFen.Feeds.Rpm
{
    public sealed class BrowsableRpmPackageInfo : BrowsablePackageInfo<RpmFeed>
    {
        private readonly RpmPackageInfo package;

        public BrowsableRpmPackageInfo(RpmFeed feed, RpmPackageInfo package)
            : base(feed, new BrowsablePackageId(package.Architecture, package.Name, package.FullVersion, StringComparer.Ordinal))
        {
            this.package = package;
        }

        public override IReadOnlyCollection<DeclaredPackageLicense> Licenses => [];
        public override FormattedText Summary => new(this.package.Summary, TextFormat.Text);
        public override string Title => $"{package.Name} ({package.Architecture}) {package.FullVersion}";
        public override string GroupAndTitle => this.Title;
        /// <summary>
        /// For name "bash" and architecture "x86_64" this yields "bash (x86_64)"; unlike Title it
        /// omits the version.
        /// </summary>
        public override string GroupAndName => this.package.Name + " (" + this.package.Architecture + ")";
        public override bool IsLocal => true;
        public override bool IsCached => false;
        public override bool ShowFileBrowser => false;
        /// <summary>
        /// This is the same packages/ relative path that PrimaryWriter writes as the location href,
        /// resolved here against the feed's API URL.
        /// </summary>
        public string DownloadUrl => this.Feed.RelativeFeedApiUrl + "packages/" + this.package.LocalFileName;
        public override bool? AllowIndicator => this.package.AllowDownloadOverride;

        /// <summary>
        /// Produces exactly two groups, Requires then Provides, each entry wrapping an RpmItemInfo
        /// so that only its name and version are shown.
        /// </summary>
        public override ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync()
        {
            return ValueTask.FromResult<IReadOnlyCollection<CommonPackageDependencyGroup>>(
            [
                new("Requires", this.package.FullMetadata.Requires.Select(r => new Dependency(r))),
                new("Provides", this.package.FullMetadata.Provides.Select(p => new Dependency(p)))
            ]);
        }

        public override ValueTask<CommonPackageMetadata> GetMetadataAsync()
        {
            return ValueTask.FromResult(new CommonPackageMetadata
            {
                Downloads = this.package.DownloadCount,
                Published = this.package.Published,
                PublishedBy = this.package.PublishedBy,
                Description = new(AH.CoalesceString(this.package.FullMetadata.Description, this.package.Summary), TextFormat.Text),
                AdditionalProperties = this.GetProperties(),
                AdditionalBlocks = this.GetBlocks(),
                Size = this.package.Size
            });
        }

        private IEnumerable<TitledItem<FormattedText>> GetProperties()
        {
            // The Url property is yielded only when the header URL is non-blank, and that URL is
            // passed as both arguments to A.
            if (!string.IsNullOrWhiteSpace(this.package.FullMetadata.Url))
                yield return TitledText("Url", new A(this.package.FullMetadata.Url, this.package.FullMetadata.Url).ToString() ?? "", TextFormat.Html);
        }

        private IEnumerable<TitledItem<FormattedText>> GetBlocks()
        {
            // Change log entries are ordered newest first and joined with newlines into one
            // Markdown block; when there are no entries or every text is blank, the result is
            // whitespace and no block is yielded.
            var changeLogString = string.Join(
                Environment.NewLine,
                this.package.FullMetadata.ChangeLog
                    .OrderByDescending(c => c.Timestamp)
                    .Select(c => c.Text)
            );

            if (!string.IsNullOrWhiteSpace(changeLogString))
                yield return TitledText("Change Log", changeLogString, TextFormat.Markdown);
        }

        private sealed class Dependency : CommonPackageDependency
        {
            private readonly RpmItemInfo item;

            public Dependency(RpmItemInfo item) => this.item = item;

            public override string DisplayName => item.Name;
            public override string DisplayVersion => item.Version;
        }
    }
}
