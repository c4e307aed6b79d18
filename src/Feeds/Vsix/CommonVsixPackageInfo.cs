/*
 * Adapts a Visual Studio extension record to the common package view for a VsixFeed, reading every
 * field straight from the record so each async method returns an already completed value. It has
 * no licenses or dependencies, shows its title in place of its name, and takes its preview, icon
 * and download URLs from the feed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Privobex.AlreFen.Feeds.Vsix
{
    public sealed class CommonVsixPackageInfo : CommonPackageInfo<VsixFeed>
    {
        private readonly VisualStudioExtensionInfo package;

        public CommonVsixPackageInfo(VsixFeed feed, VisualStudioExtensionInfo package)
            : base(feed, new CommonPackageId(package.Name, package.Version)) => this.package = package;

        public override IReadOnlyCollection<DeclaredPackageLicense> Licenses => new DeclaredPackageLicense[0];
        public override FormattedText Summary => new FormattedText(this.package.Summary, TextFormat.Text);
        public override bool IsLocal => this.package.IsLocal;
        public override bool IsCached => this.package.IsCached;
        /// <summary>
        /// The record's icon path is used first; otherwise the feed's preview image URL, then its
        /// icon URL.
        /// </summary>
        public override string IconUrl => AH.NullIf(this.package.IconPath, "") ?? this.Feed.GetPackagePreviewImageUrl(this.package) ?? this.Feed.GetPackageIconUrl(this.package);
        public override string Title => this.package.Title;
        public override bool ShowTitleInsteadOfName => true;
        public string DownloadUrl => this.Feed.GetPackageDownloadUrl(this.package);

        public override ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync()
            => new ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>>(new CommonPackageDependencyGroup[0]);

        /// <summary>
        /// Description repeats the summary as plain text.
        /// </summary>
        public override ValueTask<CommonPackageMetadata> GetMetadataAsync() => new ValueTask<CommonPackageMetadata>(
            new CommonPackageMetadata
            {
                Downloads = this.package.DownloadCount,
                Published = this.package.Published,
                Description = new FormattedText(this.package.Summary, TextFormat.Text),
                Size = this.package.Size
            }
        );
    }
}
