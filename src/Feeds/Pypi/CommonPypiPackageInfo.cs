/*
 * Adapts one PyPI package version to the common model, built from either a light PypiPackageInfo
 * record or a full API response. The full response sits behind a lazy value. The light constructor
 * fetches it from the feed by name and version when first needed, and the full constructor wraps
 * the response it is given. Summary and IsLocal prefer the light record when one exists. Licenses,
 * tags, caching, dependencies, metadata and files always read the full response, so touching them
 * can trigger the feed request.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.AlreFen.Feeds.Pypi;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.AlreFen.Feeds.Pypi
{
    /// <summary>
    /// Represents metadata about a Pypi package.
    /// </summary>
    public sealed class CommonPypiPackageInfo : CommonPackageInfo<PypiFeed>
    {
        /// <summary>
        /// Null when the instance is built from a full API response.
        /// </summary>
        private readonly PypiPackageInfo package;
        private readonly LazyAsync<PypiPackageApiResponse> fullPackage;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonPypiPackageInfo"/> class.
        /// </summary>
        /// <param name="feed">The feed.</param>
        /// <param name="package">The package.</param>
        public CommonPypiPackageInfo(PypiFeed feed, PypiPackageInfo package)
            : base(feed, new CommonPackageId(package.Name, PypiVersion.Parse(package.Version)))
        {
            this.package = package;
            // Both factories ask the feed for the same name and version, and the synchronous one
            // blocks on the task.
            this.fullPackage = new LazyAsync<PypiPackageApiResponse>(
                () => this.Feed.GetFullPackageInfoAsync(this.package.Name, this.package.Version).GetAwaiter().GetResult(),
                () => this.Feed.GetFullPackageInfoAsync(this.package.Name, this.package.Version)
            );
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonPypiPackageInfo"/> class.
        /// </summary>
        /// <param name="feed">The feed.</param>
        /// <param name="package">The package.</param>
        public CommonPypiPackageInfo(PypiFeed feed, PypiPackageApiResponse package)
            : base(feed, new CommonPackageId(package.Info.Name, package.Info.Version))
        {
            // Wraps a response that is already complete, so both factories return it without a
            // feed call.
            this.fullPackage = new LazyAsync<PypiPackageApiResponse>(() => package, () => Task.FromResult(package));
        }

        /// <summary>
        /// Gets the declared/embedded licenses for the package, if any.
        /// </summary>
        public override IReadOnlyCollection<DeclaredPackageLicense> Licenses
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(fullPackage.Value?.Info.License))
                {
                    return new[] { new DeclaredPackageLicense(PackageLicenseType.SPDX, fullPackage.Value.Info.License) };
                }
                return [];
            }
        }
        /// <summary>
        /// Gets package tags if available, or <see langword="null"/> if not.
        /// </summary>
        /// <returns>A tag collection.</returns>
        public override Task<IReadOnlyList<string>> GetTagsAsync()
        {
            // Keywords are split on spaces with empty entries dropped, so "web  http" gives "web"
            // and "http". Absent keywords give null instead of an empty list.
            return Task.FromResult<IReadOnlyList<string>>(fullPackage?.Value?.Info?.Keywords?.Split([' '], System.StringSplitOptions.RemoveEmptyEntries));
        }
        public override FormattedText Summary => new(this.package != null ? this.package.Summary : this.fullPackage.Value.Info.Summary, TextFormat.Text);
        /// <summary>
        /// Without the light record, a package is local if at least one file is not remote. With
        /// the light record, it is local if it did not come from a connector.
        /// </summary>
        public override bool IsLocal => this.package == null
            ? !this.fullPackage.Value.Urls.All(f => f.IsRemote)
            : !this.package.FromConnector;
        /// <summary>
        /// Cached only when every file is cached; a response with no files counts as cached because
        /// All is true on an empty sequence.
        /// </summary>
        public override bool IsCached => this.fullPackage.Value.Urls.All(f => f.IsCached);
        public override bool ShowFileBrowser => false;

        /// <summary>
        /// A null RequiresDist yields an empty list, not an empty group. Otherwise there is one
        /// group named after the package.
        /// </summary>
        public override async ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync()
        {
            var result = new List<CommonPackageDependencyGroup>();

            var fullData = await this.fullPackage.ValueAsync.ConfigureAwait(false);
            if (fullData.Info.RequiresDist != null)
            {
                var deps = fullData.Info.RequiresDist.Select(d => new Dependency(d));
                result.Add(new CommonPackageDependencyGroup(fullData.Info.Name, deps));
            }

            return result;
        }
        private sealed class Dependency : CommonPackageDependency
        {
            public Dependency(string s)
            {
                // Splits at the first run of spaces, so "requests (>=2.0)" gives name "requests"
                // and version "(>=2.0)", while "six" leaves DisplayVersion null.
                var parts = s.Split([' '], 2, System.StringSplitOptions.RemoveEmptyEntries);
                this.DisplayName = parts[0];
                if (parts.Length == 2)
                    this.DisplayVersion = parts[1];
            }

            public override string DisplayName { get; }
            public override string DisplayVersion { get; }
            /// <summary>
            /// Links only when the version part names a single exact version (plain or pinned with
            /// "=="); a range or marker gives no link.
            /// </summary>
            public override CommonPackageId LinkedPackage => GetExactVersion(this.DisplayVersion) is not string v ? null : new CommonPackageId(this.DisplayName, PypiVersion.Parse(v));
        }

        /// <summary>
        /// For example, "(==1.2.3)" is trimmed to "==1.2.3" and then stripped to "1.2.3".
        /// "&gt;=2.0" fails the leading-digit check, and "1.0; extra" is rejected by the ';'.
        /// "==1.*" becomes "1.*" and is rejected by the '*'.
        /// </summary>
        internal static string GetExactVersion(string spec)
        {
            if (spec == null)
                return null;
            var v = spec.Trim().TrimStart('(').TrimEnd(')').Trim();
            if (v.StartsWith("=="))
                v = v.Substring(2).Trim();
            else if (v.Length == 0 || !char.IsDigit(v[0]))
                return null;
            if (v.Length == 0 || v.IndexOfAny([',', ';', ' ', '*', '<', '>', '=', '!', '~', '[']) >= 0)
                return null;
            return v;
        }
        /// <summary>
        /// Gets metadata about the package.
        /// </summary>
        /// <returns>Metadata object.</returns>
        public override async ValueTask<CommonPackageMetadata> GetMetadataAsync()
        {
            var full = await fullPackage.ValueAsync.ConfigureAwait(false);
            var info = full.Info;

            // Downloads sums the non-negative per-file counts in this version's release entry and
            // casts the total to int. Published is the latest file upload time, or the default
            // when there are no upload times. The description is plain text only when its content
            // type mentions text/plain; otherwise it is Markdown.
            return new CommonPackageMetadata
            {
                Downloads = (int)(full.Releases[(PypiVersion)this.Version.RawVersion].Where(r => r.Downloads >= 0).Sum(r => r.Downloads)),
                Published = full.Urls.Select(f => f.UploadTime).DefaultIfEmpty().Max().GetValueOrDefault(),
                Description = new FormattedText(info.Description, info.DescriptionContentType?.Contains("text/plain") == true ? TextFormat.Text : TextFormat.Markdown),
                AdditionalProperties = GetProperties(info)
            };
        }

        /// <summary>
        /// Returns one entry per file listed in the response, with a missing upload time replaced
        /// by the default value.
        /// </summary>
        public override async ValueTask<IReadOnlyCollection<CommonPackageFileInfo>> GetPackageFilesAsync()
        {
            var full = await fullPackage.ValueAsync.ConfigureAwait(false);
            return full.Urls
                .Select(f => new CommonPackageFileInfo(f.FileName, f.Url, f.Size, f.UploadTime.GetValueOrDefault()))
                .ToList();
        }

        /// <summary>
        /// Yields Author, Maintainer, Keywords and Homepage in that order, each only when
        /// non-blank; the homepage is rendered as an HTML link.
        /// </summary>
        private static IEnumerable<TitledItem<FormattedText>> GetProperties(FullPypiPackageInfo info)
        {
            if (!string.IsNullOrWhiteSpace(info.Author))
                yield return TitledText("Author", info.Author, TextFormat.Text);

            if (!string.IsNullOrWhiteSpace(info.Maintainer))
                yield return TitledText("Maintainer", info.Maintainer, TextFormat.Text);

            if (!string.IsNullOrWhiteSpace(info.Keywords))
                yield return TitledText("Keywords", info.Keywords, TextFormat.Text);

            if (!string.IsNullOrWhiteSpace(info.Homepage))
                yield return TitledText("Homepage", new A(info.Homepage, info.Homepage).ToString(), TextFormat.Html);
        }
    }
}
