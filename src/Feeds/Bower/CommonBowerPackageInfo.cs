/*
 * Presents a Bower package through the common package view. It reports no licenses, dependencies,
 * summary text, caching, file browser or vulnerability display, and builds metadata from the
 * package's hit count and repository link.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.AlreFen.Feeds.Bower;

public sealed class CommonBowerPackageInfo : CommonPackageInfo<BowerFeed>
{
    private readonly BowerPackage package;

    /// <summary>
    /// The common id is built from the name alone, with no version.
    /// </summary>
    public CommonBowerPackageInfo(BowerFeed feed, BowerPackage package)
        : base(feed, new CommonPackageId(package.Name))
    {
        this.package = package;
    }

    public override IReadOnlyCollection<DeclaredPackageLicense> Licenses => [];

    public override FormattedText Summary => new(string.Empty, TextFormat.Text);

    public override bool IsLocal => this.package.IsLocal;

    public override bool IsCached => false;

    public override bool ShowFileBrowser => false;

    public override bool ShowVulnerabilities => false;

    public override ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync()
        => new([]);

    public override ValueTask<CommonPackageMetadata> GetMetadataAsync()
    {
        var metadata = new CommonPackageMetadata();
        metadata.Downloads = this.package.Hits;
        // The publish time is the moment of each call, not a stored date.
        metadata.Published = DateTimeOffset.Now;
        // The repository URL serves as both the link target and its visible text.
        metadata.AdditionalProperties = [TitledText("Repository", new A(this.package.RepositoryUrl, this.package.RepositoryUrl).ToString(), TextFormat.Html)];
        return new(metadata);
    }
}
