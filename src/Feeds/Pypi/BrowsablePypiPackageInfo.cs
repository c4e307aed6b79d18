/*
 * Presents one PyPI package version to the browsing layer, answering license, tag, summary,
 * dependency, metadata and file queries. Its data comes from one of two sources. One is a light
 * listing entry held in package, with the full API response fetched from the feed the first time a
 * member needs it. The other is a full response supplied up front, in which case package stays
 * null. Members that read fullPackage trigger that fetch, so Summary and IsLocal avoid it only
 * when package is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.AlreFen.Feeds.Pypi
{
    public sealed class BrowsablePypiPackageInfo : BrowsablePackageInfo<PypiFeed>
    {
        /// <summary>
        /// Null when built from a full API response; members test it to choose between listing data
        /// and fullPackage.
        /// </summary>
        private readonly PypiPackageInfo package;
        /// <summary>
        /// Holds the full API response, read through Value in property getters and through
        /// ValueAsync in the async methods.
        /// </summary>
        private readonly LazyAsync<PypiPackageApiResponse> fullPackage;

        public BrowsablePypiPackageInfo(PypiFeed feed, PypiPackageInfo package) : base(
            feed, new BrowsablePackageId(package.Name, PypiVersion.Parse(package.Version)))
        {
            this.package = package;
            // The sync factory blocks on the same feed call the async one makes, so property
            // getters can force the fetch without awaiting.
            this.fullPackage = new(
                () => this.Feed.GetFullPackageInfoAsync(this.package.Name, this.package.Version).GetAwaiter().GetResult(),
                () => this.Feed.GetFullPackageInfoAsync(this.package.Name, this.package.Version)
            );
        }

        public BrowsablePypiPackageInfo(PypiFeed feed, PypiPackageApiResponse package) : base(
            feed, 
            new BrowsablePackageId(package.Info.Name, package.Info.Version)
        )
        {
            // The response is already in hand, so both factories return it directly and no feed
            // call is made; package is left null.
            this.fullPackage = new(() => package, () => Task.FromResult(package));
        }

        public override IReadOnlyCollection<DeclaredPackageLicense> Licenses
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.fullPackage.Value?.Info.License))
                    return [new(PackageLicenseType.SPDX, this.fullPackage.Value.Info.License)];

                return [];
            }
        }
        public override Task<IReadOnlyList<string>> GetTagsAsync()
        {
            // Keywords are split on spaces with empty pieces dropped, so "web  http api" gives
            // three tags; missing keywords give a null list, not an empty one.
            return Task.FromResult<IReadOnlyList<string>>(this.fullPackage?.Value?.Info?.Keywords?.Split([' '], StringSplitOptions.RemoveEmptyEntries));
        }
        /// <summary>
        /// Prefers the listing summary, so the full response is fetched here only when the instance
        /// was built from it.
        /// </summary>
        public override FormattedText Summary => new(this.package is not null ? this.package.Summary : this.fullPackage.Value.Info.Summary, TextFormat.Text);
        public override bool IsLocal
        {
            get
            {
                if (this.package is null)
                {
                    // Local unless every file is remote; with no files All returns true, so the
                    // result is false.
                    return !this.fullPackage.Value.Urls.All(f => f.IsRemote);
                }
                else
                {
                    return !this.package.FromConnector;
                }
            }
        }
        /// <summary>
        /// Always forces the full fetch; a version with no files counts as cached because All over
        /// an empty list is true.
        /// </summary>
        public override bool IsCached => this.fullPackage.Value.Urls.All(f => f.IsCached);
        public override bool ShowFileBrowser => false;
        public override bool? AllowIndicator => this.package?.Allow;

        public override async ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync()
        {
            var deps = new List<CommonPackageDependencyGroup>();

            var fullInfo = await this.fullPackage.ValueAsync.ConfigureAwait(false);

            // Without RequiresDist the result is an empty collection rather than a group with no
            // dependencies.
            if (fullInfo.Info.RequiresDist is not null)
            {
                // Each requirement string becomes one Dependency, all placed in a single group
                // named after the package.
                var depGroup = fullInfo.Info.RequiresDist.Select(d => new Dependency(d));
                deps.Add(new CommonPackageDependencyGroup(fullInfo.Info.Name, depGroup));
            }

            return deps;
        }
        public override async ValueTask<CommonPackageMetadata> GetMetadataAsync()
        {
            var fullInfo = await this.fullPackage.ValueAsync.ConfigureAwait(false);
            var info = fullInfo.Info;

            // Downloads sums the counts of this version's release files, skipping negatives, so
            // 10, -1 and 5 give 15. Published is the latest file upload time, or the default value
            // when there are no files or no file has a time. A content type containing text/plain
            // is shown as text; any other, including none, as Markdown.
            return new CommonPackageMetadata()
            {
                Downloads = (int)fullInfo.Releases[(PypiVersion)Version.RawVersion].Where(r => r.Downloads >= 0).Sum(r => r.Downloads),
                Published = fullInfo.Urls.Select(f => f.UploadTime).DefaultIfEmpty().Max().GetValueOrDefault(),
                PublishedBy = fullInfo.Info?.PublishedBy,
                Description = new FormattedText(
                    info.Description, 
                    (info.DescriptionContentType?.Contains("text/plain") ?? false) ? TextFormat.Text : TextFormat.Markdown
                ),
                AdditionalProperties = GetProperties(info)
            };
        }
        public override async ValueTask<IReadOnlyCollection<BrowsablePackageFileInfo>> GetPackageFilesAsync()
        {
            var fullInfo = await this.fullPackage.ValueAsync.ConfigureAwait(false);
            // One entry per file in Urls, with a missing upload time turned into the default
            // value.
            return fullInfo.Urls.Select(
                f => new BrowsablePackageFileInfo(
                    f.FileName, 
                    f.Url, 
                    f.Size, 
                    f.UploadTime.GetValueOrDefault(), 
                    f.PackageVersionId
                )
            ).ToList();
        }

        #region Helpers

        /// <summary>
        /// Lazily yields only the fields that have content. An http or https homepage is emitted as
        /// an HTML link, any other as plain text.
        /// </summary>
        private static IEnumerable<TitledItem<FormattedText>> GetProperties(FullPypiPackageInfo info)
        {
            if (!string.IsNullOrWhiteSpace(info.Author))
                yield return TitledText("Author", info.Author, TextFormat.Text);
            if (!string.IsNullOrWhiteSpace(info.Maintainer))
                yield return TitledText("Maintainer", info.Maintainer, TextFormat.Text);
            if (!string.IsNullOrWhiteSpace(info.Keywords))
                yield return TitledText("Keywords", info.Keywords, TextFormat.Text);
            if (!string.IsNullOrWhiteSpace(info.Homepage)
                && Uri.TryCreate(info.Homepage, UriKind.Absolute, out var homepageUri)
                && (homepageUri.Scheme == Uri.UriSchemeHttp || homepageUri.Scheme == Uri.UriSchemeHttps))
                yield return TitledText("Homepage", new A(info.Homepage, info.Homepage).ToString(), TextFormat.Html);
            else if (!string.IsNullOrWhiteSpace(info.Homepage))
                yield return TitledText("Homepage", info.Homepage, TextFormat.Text);
        }

        /// <summary>
        /// Turns one requirement string into a display name and version part.
        /// </summary>
        private sealed class Dependency : CommonPackageDependency
        {
            public Dependency(string s)
            {
                // Splits only at the first space, so "requests >=2.0, <3" gives name "requests"
                // and version ">=2.0, <3"; a bare name leaves DisplayVersion null.
                var array = s.Split([' '], 2, StringSplitOptions.RemoveEmptyEntries);
                
                this.DisplayName = array[0];

                if (array.Length == 2)
                    this.DisplayVersion = array[1];
            }

            public override string DisplayName { get; }
            public override string DisplayVersion { get; }
            public override BrowsablePackageId LinkedPackage
            {
                get
                {
                    // Links only when the version part names a single exact version (plain or
                    // pinned with "=="); a range or marker such as ">=2.0" gives no link.
                    if (CommonPypiPackageInfo.GetExactVersion(DisplayVersion) is not string v)
                        return null;
                    return new BrowsablePackageId(this.DisplayName, PypiVersion.Parse(v));
                }
            }
        }

        #endregion
    }
}
