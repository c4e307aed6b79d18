/*
 * Adapts a VisualStudioExtensionInfo for browsing in a VSIX feed: identity comes from its name and
 * version, most properties read straight through, and URLs come from the feed. It reports no
 * licenses and no dependencies, and builds a new metadata object on each call, reusing the summary
 * as the description.
 */
namespace Privobex.AlreFen.Feeds.Vsix;

public sealed class BrowsableVsixPackageInfo : BrowsablePackageInfo<VsixFeed>
{
    private readonly VisualStudioExtensionInfo package;

    public BrowsableVsixPackageInfo(VsixFeed feed, VisualStudioExtensionInfo package)
        : base(feed, new BrowsablePackageId(package.Name, package.Version))
    {
        this.package = package;
    }

    public override IReadOnlyCollection<DeclaredPackageLicense> Licenses => [];
    public override FormattedText? Summary => new FormattedText(this.package.Summary, TextFormat.Text);
    public override bool IsLocal => this.package.IsLocal;
    public override bool IsCached => this.package.IsCached;
    /// <summary>
    /// The preview image URL is preferred; the icon URL is used only when the feed returns null for
    /// the preview.
    /// </summary>
    public override string? IconUrl => this.Feed.GetPackagePreviewImageUrl(this.package) ?? this.Feed.GetPackageIconUrl(this.package);
    public override string Title => this.package.Title;
    public override bool ShowTitleInsteadOfName => true;
    public string DownloadUrl => this.Feed.GetPackageDownloadUrl(this.package);
    
    /// <summary>
    /// Comes from AllowDownloadOverride, which only the row-based constructor sets; entries read
    /// from an Atom feed give null.
    /// </summary>
    public override bool? AllowIndicator => this.package.AllowDownloadOverride;

    public override ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync() => new(Array.Empty<CommonPackageDependencyGroup>());
    public override ValueTask<CommonPackageMetadata> GetMetadataAsync() => new(new CommonPackageMetadata
    {
        Downloads = this.package.DownloadCount,
        Published = this.package.Published,
        PublishedBy = this.package.PublishedBy,
        Description = new FormattedText(this.package.Summary, TextFormat.Text),
        Size = this.package.Size
    });
}
