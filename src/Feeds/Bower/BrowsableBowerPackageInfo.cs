/*
 * Adapts a BowerPackage to the browsable-package view of a BowerFeed, exposing only what the
 * package itself carries. Most panels are switched off or empty: no summary, standard packages,
 * dependencies, file browser, vulnerabilities or cache flag. Metadata reports the hit count as
 * downloads, plus a repository link.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privobex.Web;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.AlreFen.Feeds.Bower;

public sealed class BrowsableBowerPackageInfo : BrowsablePackageInfo<BowerFeed> 
{
    private readonly BowerPackage package;

    /// <summary>
    /// The version is read through the IBasicPackageInfo view of the package to build the browsable
    /// identifier.
    /// </summary>
    public BrowsableBowerPackageInfo(BowerFeed feed, BowerPackage package)
        : base(feed, new BrowsablePackageId(package.Name, ((IBasicPackageInfo)package).Version)) => this.package = package;

    public override IEnumerable<IStandardPackageMetadata> StandardPackages => [];
    public override FormattedText Summary => new(string.Empty);
    public override bool IsLocal => this.package.IsLocal;
    public override bool IsCached => false;
    public override bool ShowFileBrowser => false;
    public override bool ShowVulnerabilities => false;

    public override ValueTask<IReadOnlyCollection<BrowsablePackageDependencyGroup>> GetDependenciesAsync() 
        => new(Array.Empty<BrowsablePackageDependencyGroup>());

    public override ValueTask<BrowsablePackageMetadata> GetMetadataAsync() 
        => new(
            new BrowsablePackageMetadata() 
            { 
                Downloads = this.package.Hits, 
                AdditionalProperties = 
                [
                    BrowsablePackageInfo.TitledText("Repository", new A(this.package.RepositoryUrl, this.package.RepositoryUrl).ToString(), TextFormat.Html)
                ]
            }
        );
}
