/*
 * Adapts one RpmPackageInfo to the common package view for an RpmFeed, building its id from
 * architecture, name and full version compared ordinally. Every property and metadata call reads
 * the wrapped package directly, so nothing is fetched from the feed and the async methods return
 * already completed values. Dependencies come from the package's Requires and Provides lists, and
 * metadata adds a Url property and a change log block when present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.Web.Controls.SimpleHtml;

#nullable enable

namespace Privobex.AlreFen.Feeds.Rpm
{
    public sealed class CommonRpmPackageInfo : CommonPackageInfo<RpmFeed>
    {
        private readonly RpmPackageInfo package;

        /// <summary>
        /// The architecture is part of the id, so the same name and version built for two
        /// architectures gives two distinct ids.
        /// </summary>
        public CommonRpmPackageInfo(RpmFeed feed, RpmPackageInfo package)
            : base(feed, new CommonPackageId(package.Architecture, package.Name, package.FullVersion, StringComparer.Ordinal))
        {
            this.package = package;
        }

        public override IReadOnlyCollection<DeclaredPackageLicense> Licenses => new DeclaredPackageLicense[0];
        public override FormattedText Summary => new FormattedText(this.package.Summary, TextFormat.Text);

        public override string Title => $"{this.package.Name} ({this.package.Architecture}) {this.package.FullVersion}";
        public override string GroupAndTitle => this.Title;
        public override string GroupAndName => this.package.Name + " (" + this.package.Architecture + ")";

        public override bool IsLocal => true;
        public override bool IsCached => false;
        public override bool ShowFileBrowser => false; // RPM files are 'streaming' and will not all be here, so, don't let 'em browse them

        /// <summary>
        /// Relative URL under the feed's API path; e.g. a LocalFileName of x.rpm gives
        /// RelativeFeedApiUrl followed by "packages/x.rpm".
        /// </summary>
        public string DownloadUrl => this.Feed.RelativeFeedApiUrl + "packages/" + this.package.LocalFileName;

        public override ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync()
            => new ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>>(new CommonPackageDependencyGroup[]
            {
                new (
                    "Requires",
                    this.package.FullMetadata.Requires.Select(r => new Dependency(r))
                ),
                new (
                    "Provides",
                    this.package.FullMetadata.Provides.Select(p => new Dependency(p))
                )
            });

        /// <summary>
        /// Built synchronously from the wrapped package; AdditionalProperties and AdditionalBlocks
        /// are lazy iterators that run only when enumerated.
        /// </summary>
        public override ValueTask<CommonPackageMetadata> GetMetadataAsync()
            => new ValueTask<CommonPackageMetadata>(
                new CommonPackageMetadata
                {
                    Downloads = this.package.DownloadCount,
                    Published = this.package.Published,
                    Description = new FormattedText(AH.CoalesceString(this.package.FullMetadata.Description, this.package.Summary), TextFormat.Text),
                    AdditionalProperties = this.GetProperties(),
                    AdditionalBlocks = this.GetBlocks(),
                    Size = this.package.Size
                }
        );

        private IEnumerable<TitledItem<FormattedText>> GetProperties()
        {
            // A null, empty or whitespace Url yields no property, leaving the sequence empty.
            if (!string.IsNullOrWhiteSpace(this.package.FullMetadata.Url))
                yield return TitledText("Url", new A(this.package.FullMetadata.Url, this.package.FullMetadata.Url).ToString(), TextFormat.Html);
        }

        private IEnumerable<TitledItem<FormattedText>> GetBlocks()
        {
            // Change log entries are joined newest first, one per line, and shown as Markdown; an
            // empty or all-blank log yields no block.
            var changeLog = string.Join(Environment.NewLine, this.package.FullMetadata.ChangeLog.OrderByDescending(c => c.Timestamp).Select(c => c.Text));
            if (!string.IsNullOrWhiteSpace(changeLog))
                yield return TitledText("Change Log", changeLog, TextFormat.Markdown);
        }

        /// <summary>
        /// Shows one RPM requires or provides item by its name and its possibly null version.
        /// </summary>
        private sealed class Dependency : CommonPackageDependency
        {
            private readonly RpmItemInfo item;

            public Dependency(RpmItemInfo item) => this.item = item;

            public override string DisplayName => this.item.Name;
            public override string? DisplayVersion => this.item.Version;
        }
    }
}
