/*
 * Adapts one npm package version to the common package-info model shared by the feeds. The base
 * call adds a leading "@" to a non-blank scope that lacks one, so "types" becomes "@types", while
 * "@types" and a blank scope stay as they are. The constructor also sets up a lazy list of all
 * versions, taken from the caller's sequence or fetched from the feed on first use. Most
 * properties read the wrapped package directly, and the group-qualified names and tarball URL
 * rebuild the "@scope/name" form from the group and name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.AlreFen.Feeds.Npm;
using Privobex.AlreFen.Feeds.Npm.Descriptors;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.AlreFen.Feeds.Npm
{
    /// <summary>
    /// Represents metadata about an npm package.
    /// </summary>
    public sealed class CommonNpmPackageInfo : CommonPackageInfo<NpmFeed>
    {
        /// <summary>
        /// Source of every per-version value exposed by this class; set once in the constructor.
        /// </summary>
        private readonly NpmPackage package;
        /// <summary>
        /// Holds every version of the package: either the sequence passed to the constructor or the
        /// result of GetAllVersionsAsync.
        /// </summary>
        private readonly LazyAsync<IReadOnlyCollection<NpmPackage>> allVersionsLazy;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonNpmPackageInfo"/> class.
        /// </summary>
        /// <param name="feed">The feed.</param>
        /// <param name="package">The package.</param>
        /// <param name="allVersions">Enumerable of all versions.</param>
        public CommonNpmPackageInfo(NpmFeed feed, NpmPackage package, IEnumerable<NpmPackage> allVersions = null)
            : base(feed, new CommonPackageId(
                (!string.IsNullOrWhiteSpace(package.Scope) && !package.Scope.StartsWith("@") ? "@" + package.Scope : package.Scope),
                package.Name,
                new CommonPackageVersion(package.Version))
            )
        {
            this.package = package;

            // With no list supplied, both factories call GetAllVersionsAsync, and the synchronous
            // one blocks on its task.
            if (allVersions == null)
            {
                this.allVersionsLazy = new LazyAsync<IReadOnlyCollection<NpmPackage>>(
                    () => GetAllVersionsAsync().GetAwaiter().GetResult(),
                    GetAllVersionsAsync
                );
            }
            else
            {
                // Materialized once, so the caller's sequence is enumerated a single time and both
                // factories return the same list.
                var versionsList = allVersions.ToList();
                this.allVersionsLazy = new LazyAsync<IReadOnlyCollection<NpmPackage>>(
                    () => versionsList,
                    () => Task.FromResult<IReadOnlyCollection<NpmPackage>>(versionsList)
                );
            }
        }

        /// <summary>
        /// Gets the declared/embedded licenses for the package, if any.
        /// </summary>
        public override IReadOnlyCollection<DeclaredPackageLicense> Licenses => this.package.Licenses?.Count > 0 ? this.package.Licenses.Select(l => new DeclaredPackageLicense(PackageLicenseType.SPDX, l)).ToList() : [];
        public override string GroupAndName => (string.IsNullOrWhiteSpace(this.Group) ? string.Empty : (this.Group.StartsWith("@") ? this.Group + "/" : $"@{this.Group}/")) + this.Name;
        /// <summary>
        /// Same prefixing rule as GroupAndName, applied to the title instead of the name.
        /// </summary>
        public override string GroupAndTitle => (string.IsNullOrWhiteSpace(this.Group) ? string.Empty : (this.Group.StartsWith("@") ? this.Group + "/" : $"@{this.Group}/")) + this.Title;
        public override FormattedText Summary => new(this.package.Description, TextFormat.Text);
        public override bool IsLocal => this.package.IsLocal;
        public override bool IsCached => this.package.IsCached;
        public override PackageFilterStatus FilterStatus => this.package.FilterStatus;
        /// <summary>
        /// Built relative to the feed's API URL, with each segment URL-escaped and the version in
        /// its normalized unique form.
        /// </summary>
        public string TarballUrl
        {
            get
            {
                string baseUrl = this.Feed.RelativeFeedApiUrl;

                if (string.IsNullOrEmpty(this.Group))
                {
                    // Unscoped form: name "lodash" at version "4.17.21" appends
                    // "lodash/-/lodash-4.17.21.tgz".
                    baseUrl += string.Format("{0}/-/{0}-{1}.tgz", Uri.EscapeDataString(this.Name), Uri.EscapeDataString(this.Version.ToNormalizedUniqueString()));
                }
                else
                {
                    // Scoped form puts "@" before the escaped group, with any leading "@" of the
                    // group removed first so it appears only once.
                    baseUrl += string.Format("@{0}/{1}/-/{1}-{2}.tgz", Uri.EscapeDataString(this.Group.TrimStart('@')), Uri.EscapeDataString(this.Name), Uri.EscapeDataString(this.Version.ToNormalizedUniqueString()));
                }

                return baseUrl;
            }
        }

        /// <summary>
        /// Wraps one entry of the package's dependency map, using the key as the name and the value
        /// as the version text exactly as given.
        /// </summary>
        private sealed class NpmDependency(KeyValuePair<string, string> d) : CommonPackageDependency
        {
            public override string DisplayName { get; } = d.Key;
            public override string DisplayVersion { get; } = d.Value;
        }

        /// <summary>
        /// Gets the package version's dependency chain.
        /// </summary>
        /// <returns>Collection of dependency groups.</returns>
        public override ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync()
        {
            // All dependencies go into a single group named "Dependencies", in the map's
            // enumeration order.
            var depsGroup = new CommonPackageDependencyGroup("Dependencies", this.package.Dependencies.Select(d => new NpmDependency(d)));
            // Completes synchronously because everything comes from the in-memory package.
            return new([depsGroup]);
        }
        /// <summary>
        /// Gets metadata about the package.
        /// </summary>
        /// <returns>Metadata object.</returns>
        public override ValueTask<CommonPackageMetadata> GetMetadataAsync()
        {
            // A missing download count becomes 0, and the description is treated as plain text.
            return new(new CommonPackageMetadata
            {
                Downloads = this.package.DownloadCount.GetValueOrDefault(),
                Description = new FormattedText(this.package.Description, TextFormat.Text),
                Published = this.package.Published,
                AdditionalProperties = GetProperties(),
                AdditionalBlocks = GetBlocks(),
                Size = this.package.Size
            });
        }

        /// <summary>
        /// Iterator that yields nothing when the homepage is blank; otherwise it yields one HTML
        /// link whose text is the URL itself.
        /// </summary>
        private IEnumerable<TitledItem<FormattedText>> GetProperties()
        {
            if (!string.IsNullOrWhiteSpace(this.package.Homepage))
                yield return TitledText("Homepage", new A(this.package.Homepage, this.package.Homepage).ToString(), TextFormat.Html);
        }

        /// <summary>
        /// Yields the readme as Markdown only when it is non-blank.
        /// </summary>
        private IEnumerable<TitledItem<FormattedText>> GetBlocks()
        {
            if (!string.IsNullOrWhiteSpace(this.package.Readme))
                yield return TitledText("Readme", this.package.Readme, TextFormat.Markdown);
        }

        /// <summary>
        /// Looks the package up by name and group and keeps only the entries that are NpmPackage
        /// instances.
        /// </summary>
        private async Task<IReadOnlyCollection<NpmPackage>> GetAllVersionsAsync()
        {
            var detail = await this.Feed.TryGetPackageAsync(new NpmPackageId(this.Name, this.Group), true).ConfigureAwait(false);
            return detail.AllVersions.OfType<NpmPackage>().ToList();
        }
    }
}
