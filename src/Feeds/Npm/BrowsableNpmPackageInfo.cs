/*
 * Adapts one npm package version to the feed browser's common package view. The constructor adds a
 * leading "@" to the scope before passing the identity to the base class. Most members read
 * through to the wrapped NpmPackage and its JSON metadata. The list of all versions is either a
 * snapshot of a caller-supplied sequence or fetched from the feed on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Web.Controls.SimpleHtml;

#nullable enable

namespace Privobex.AlreFen.Feeds.Npm;

public sealed class BrowsableNpmPackageInfo : BrowsablePackageInfo<NpmFeed>
{
    private readonly NpmPackage package;
    /// <summary>
    /// Deferred source for every version of this package, resolved from the constructor's list when
    /// one is given and otherwise by querying the feed.
    /// </summary>
    private readonly LazyAsync<IReadOnlyCollection<NpmPackage>> allVersionsLazy;

    public override IReadOnlyCollection<DeclaredPackageLicense> Licenses => DeclaredPackageLicense.GetSpdxLicenses(this.package.Licenses);

    public override string GroupAndName => (string.IsNullOrWhiteSpace(this.Group) ? string.Empty : (this.Group.StartsWith("@") ? this.Group + "/" : "@" + this.Group + "/")) + this.Name;

    public override string GroupAndTitle => (string.IsNullOrWhiteSpace(this.Group) ? string.Empty : (this.Group.StartsWith("@") ? this.Group + "/" : "@" + this.Group + "/")) + this.Title;

    public override FormattedText Summary => new FormattedText(this.package.Description, TextFormat.Text);

    public override bool IsLocal => this.package.IsLocal;

    public override bool IsCached => this.package.IsCached;

    public override PackageFilterStatus FilterStatus => this.package.FilterStatus;

    public override bool? AllowIndicator => this.package.AllowDownloadOverride;

    public string TarballUrl
    {
      get
      {
        string str = this.Feed.RelativeFeedApiUrl;
        if (string.IsNullOrEmpty(this.Group))
          str += string.Format("{0}/-/{0}-{1}.tgz", (object) Uri.EscapeDataString(this.Name), (object) Uri.EscapeDataString(this.Version.ToNormalizedUniqueString()));
        else
          str += string.Format("{0}/{1}/-/{1}-{2}.tgz", (object) Uri.EscapeDataString(this.Group), (object) Uri.EscapeDataString(this.Name), (object) Uri.EscapeDataString(this.Version.ToNormalizedUniqueString()));
        return str;
      }
    }

    public BrowsableNpmPackageInfo(
      NpmFeed feed,
      NpmPackage package,
      IEnumerable<NpmPackage>? allVersions = null)
      : base(feed, new BrowsablePackageId(!string.IsNullOrWhiteSpace(package.Scope) && !package.Scope.StartsWith("@") ? "@" + package.Scope : package.Scope, package.Name, new BrowsablePackageVersion(package.Version)))
    {
      this.package = package;
      if (allVersions == null)
      {
        // With no versions supplied, the synchronous accessor blocks on the same feed query that
        // the asynchronous accessor awaits.
        this.allVersionsLazy = new LazyAsync<IReadOnlyCollection<NpmPackage>>((Func<IReadOnlyCollection<NpmPackage>>) (() => this.GetAllVersionsAsync().GetAwaiter().GetResult()), new Func<Task<IReadOnlyCollection<NpmPackage>>>(this.GetAllVersionsAsync));
      }
      else
      {
        // Copies the caller's sequence once, so a lazy query behind it is not re-run on each
        // access.
        List<NpmPackage> versionsList = allVersions.ToList<NpmPackage>();
        this.allVersionsLazy = new LazyAsync<IReadOnlyCollection<NpmPackage>>((Func<IReadOnlyCollection<NpmPackage>>) (() => (IReadOnlyCollection<NpmPackage>) versionsList), (Func<Task<IReadOnlyCollection<NpmPackage>>>) (() => Task.FromResult<IReadOnlyCollection<NpmPackage>>((IReadOnlyCollection<NpmPackage>) versionsList)));
      }
    }

    /// <summary>
    /// Returns one group named "Dependencies" whose items are an unevaluated mapping over the
    /// metadata's dependency entries.
    /// </summary>
    public override ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync() => new ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>>((IReadOnlyCollection<CommonPackageDependencyGroup>) new CommonPackageDependencyGroup[1]
    {
      new CommonPackageDependencyGroup("Dependencies", this.package.Dependencies.Select<KeyValuePair<string, string>, BrowsableNpmPackageInfo.NpmDependency>((Func<KeyValuePair<string, string>, BrowsableNpmPackageInfo.NpmDependency>) (d => new BrowsableNpmPackageInfo.NpmDependency(d))))
    });

    /// <summary>
    /// A missing download count is reported as 0. Published is converted implicitly from DateTime,
    /// so its Kind decides the offset.
    /// </summary>
    public override ValueTask<CommonPackageMetadata> GetMetadataAsync() => new ValueTask<CommonPackageMetadata>(new CommonPackageMetadata()
    {
      Downloads = this.package.DownloadCount.GetValueOrDefault(),
      Description = new FormattedText(this.package.Description, TextFormat.Text),
      Published = (DateTimeOffset) this.package.Published,
      PublishedBy = this.package.PublishedBy,
      AdditionalProperties = this.GetProperties(),
      AdditionalBlocks = this.GetBlocks(),
      Size = this.package.Size
    });

    private IEnumerable<TitledItem<FormattedText>> GetProperties()
    {
      // Passes the homepage as both arguments of A and marks the result as HTML; a blank homepage
      // yields nothing.
      if (!string.IsNullOrWhiteSpace(this.package.Homepage))
        yield return BrowsablePackageInfo.TitledText("Homepage", new A(this.package.Homepage, this.package.Homepage).ToString(), TextFormat.Html);
    }

    private IEnumerable<TitledItem<FormattedText>> GetBlocks()
    {
      if (!string.IsNullOrWhiteSpace(this.package.Readme))
        yield return BrowsablePackageInfo.TitledText("Readme", this.package.Readme, TextFormat.Markdown);
    }

    private async Task<IReadOnlyCollection<NpmPackage>> GetAllVersionsAsync()
    {
      // Looks the package up by name and group and keeps only the NpmPackage entries of its
      // AllVersions.
      return (await this.Feed.TryGetPackageAsync(new NpmPackageId(this.Name, this.Group), true).ConfigureAwait(false)).AllVersions.OfType<NpmPackage>().ToList<NpmPackage>();
    }

    /// <summary>
    /// Maps one dependency entry, taking the key as its name and the value as its version text.
    /// </summary>
    private sealed class NpmDependency : CommonPackageDependency
    {
      public NpmDependency(KeyValuePair<string, string> d)
      {
        this.DisplayName = d.Key;
        this.DisplayVersion = d.Value;
      }

      public override string DisplayName { get; }

      public override string DisplayVersion { get; }
    }
}
