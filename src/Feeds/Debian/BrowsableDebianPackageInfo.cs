/*
 * Adapts one DebianPackage to the browsing model. The base id uses the component as group and
 * "name:architecture" as name, and the text and metadata members read straight from the package.
 */
using Privobex.Web;

namespace Privobex.AlreFen.Feeds.Debian;

/// <summary>
/// Describes one Debian package for browsing; the component serves as the group and the architecture is folded
/// into the name, e.g. name "curl" on "amd64" becomes "curl:amd64".
/// </summary>
public sealed class BrowsableDebianPackageInfo : BrowsablePackageInfo<DebianFeed>
{
    private readonly DebianPackage package;

    public BrowsableDebianPackageInfo(DebianFeed feed, DebianPackage package)
        : base(feed, new BrowsablePackageId(package.Component, package.Name + ":" + package.Architecture, package.DebianVersion))
    {
        this.package = package;
    }

    public override IEnumerable<IStandardPackageMetadata> StandardPackages => [this.package];
    public override string Title => $"{this.package.Name}:{this.package.Architecture} ({this.package.Component}) {this.package.Version}";
    public override string GroupAndName => $"{this.package.Name}:{this.package.Architecture} ({this.package.Component})";
    public override string GroupAndTitle => this.Title;
    public override FormattedText? Summary => new(this.package.Description, TextFormat.Text);
    /// <summary>
    /// A package with raw data counts as local and one with a connector counts as cached; the two
    /// are tested independently, so both can hold.
    /// </summary>
    public override bool IsLocal => this.package.RawData != null;
    public override bool IsCached => this.package.Connector != null;
    public override bool ShowFileBrowser => false;

    /// <summary>
    /// No dependency groups are offered; the result is an already completed empty array.
    /// </summary>
    public override ValueTask<IReadOnlyCollection<BrowsablePackageDependencyGroup>> GetDependenciesAsync() => new(Array.Empty<BrowsablePackageDependencyGroup>());
    /// <summary>
    /// Downloads fall back to 0 when the package has no raw data.
    /// </summary>
    public override ValueTask<BrowsablePackageMetadata> GetMetadataAsync() => new(new BrowsablePackageMetadata
    {
        Downloads = this.package.RawData?.Download_Count ?? 0,
        Description = new(this.package.Description, TextFormat.Text),
        Published = this.package.PublishDate,
        PublishedBy = this.package.PublishedBy,
        Size = this.package.Size
    });
}
