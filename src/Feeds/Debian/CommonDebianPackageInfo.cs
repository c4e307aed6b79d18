/*
 * Adapts one Debian package record to the common package-info shape shared across feeds. The
 * constructor derives the common identifier from the record. Every property and the metadata then
 * read straight from the wrapped package, and dependencies and licenses are reported as empty.
 */
namespace Privobex.AlreFen.Feeds.Debian;

public sealed class CommonDebianPackageInfo : CommonPackageInfo<DebianFeed>
{
    private readonly DebianPackage package;

    /// <summary>
    /// The identifier uses the component as group and joins name and architecture, so curl built
    /// for amd64 gets the name curl:amd64. Its version part is DebianVersion, while Title shows
    /// package.Version instead.
    /// </summary>
    public CommonDebianPackageInfo(DebianFeed feed, DebianPackage package) 
        : base(feed, new CommonPackageId(package.Component, package.Name + ":" + package.Architecture, package.DebianVersion))
    {
        this.package = package;
    }

    public string Architecture => this.package.Architecture;
    public string Component => this.package.Component;
    public string RawName => this.package.Name;
    public override string Title => $"{this.package.Name}:{this.package.Architecture} ({this.package.Component}) {this.package.Version}";
    public override string GroupAndName => $"{this.package.Name}:{this.package.Architecture} ({this.package.Component})";
    public override string GroupAndTitle => this.Title;
    public override IReadOnlyCollection<DeclaredPackageLicense> Licenses => Array.Empty<DeclaredPackageLicense>();
    public override FormattedText? Summary => new(this.package.Description, TextFormat.Text);
    /// <summary>
    /// Local means raw feed data is present, and cached means a connector is attached; the two
    /// checks are independent.
    /// </summary>
    public override bool IsLocal => this.package.RawData != null;
    public override bool IsCached => this.package.Connector != null;
    public override bool ShowFileBrowser => false;

    public override ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync() => new(Array.Empty<CommonPackageDependencyGroup>());
    /// <summary>
    /// Without raw data Downloads falls back to 0, and a missing publish date becomes the default
    /// value of its type.
    /// </summary>
    public override ValueTask<CommonPackageMetadata> GetMetadataAsync() => new(new CommonPackageMetadata
    {
        Downloads = this.package.RawData?.Download_Count ?? 0,
        Description = new(this.package.Description, TextFormat.Text),
        Published = this.package.PublishDate.GetValueOrDefault(),
        Size = this.package.Size
    });
}
