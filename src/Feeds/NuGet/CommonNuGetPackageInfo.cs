/*
 * Adapts one NuGet V3 package version to the common package-info model. Most properties map
 * directly from the wrapped package. The icon URL chooses between the feed's own icon endpoint and
 * the package's original icon URL. Dependencies are grouped per target framework, and each one
 * links to a version taken from its range. Metadata combines the package's own fields with
 * extended info fetched from the feed. Repackage history is read from a JSON entry inside the
 * stored package archive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.AlreFen.AspNetCore;
using Privobex.AlreFen.Extensibility.Filters;
using Privobex.AlreFen.Feeds.NuGet.V3;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.AlreFen.Feeds.NuGet
{
    /// <summary>
    /// Represents metadata about a NuGet package.
    /// </summary>
    public sealed class CommonNuGetPackageInfo : CommonPackageInfo<NuGetFeed>
    {
        /// <summary>
        /// Source of every value exposed here; set once in the constructor.
        /// </summary>
        private readonly NuGetPackageV3 package;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonNuGetPackageInfo"/> class.
        /// </summary>
        /// <param name="feed">The feed.</param>
        /// <param name="package">The package.</param>
        public CommonNuGetPackageInfo(NuGetFeed feed, NuGetPackageV3 package)
            : base(feed, new CommonPackageId(package.Id, new CommonPackageVersion(package.Version)))
        {
            this.package = package;
        }

        /// <summary>
        /// Gets the declared/embedded licenses for the package, if any.
        /// </summary>
        public override IReadOnlyCollection<DeclaredPackageLicense> Licenses
        {
            get
            {
                // Casts to the interface to reach its License member. A license of type Unknown
                // yields an empty collection instead of a one-item one.
                var l = ((INuGetPackage)this.package).License;
                return l.Type == PackageLicenseType.Unknown ? [] : new[] { l };
            }
        }
        public override FormattedText Summary => new(AH.CoalesceString(this.package.Summary, this.package.Description), TextFormat.Text);
        /// <summary>
        /// Local is the inverse of the package's Remote flag.
        /// </summary>
        public override bool IsLocal => !package.Remote;
        public override bool IsCached => package.Cached;
        public bool IsListed => this.package.Listed;
        public override string IconUrl
        {
            get
            {
                // True only for a remote package that has not been cached.
                var proxy = !this.package.Cached && this.package.Remote;
                // The feed's icon endpoint is used when the feed proxies all icons, or when the
                // package is local or cached and has an embedded icon. For example, with
                // ProxyIcons off, a remote uncached package falls through to its own IconUrl.
                if (this.Feed.ProxyIcons || (!proxy && !string.IsNullOrEmpty(this.package.Icon)))
                    return $"{this.Feed.RelativeFeedApiUrl}icon/{Uri.EscapeUriString(this.package.Id)}/{Uri.EscapeUriString(this.package.Version.UniquePart)}";

                return this.package.IconUrl;
            }
        }
        public override PackageFilterStatus FilterStatus => this.package.FilterStatus;

        /// <summary>
        /// Gets the package version's dependency chain.
        /// </summary>
        /// <returns>Collection of dependency groups.</returns>
        public override ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync() => new(this.ReadDependencies());
        /// <summary>
        /// Shows the dependency id and its range text, and links to a concrete version chosen from
        /// the range.
        /// </summary>
        private sealed class NuGetDependency(NuGetPackageDependencyV3 d) : CommonPackageDependency
        {
            public override string DisplayName => d.Id;
            public override string DisplayVersion => d.Range.ToString();

            /// <summary>
            /// Links to the range's minimum version, or to its maximum when no minimum is set. A
            /// range with neither bound gives no link.
            /// </summary>
            public override CommonPackageId LinkedPackage
            {
                get
                {
                    string s = null;
                    if (!string.IsNullOrEmpty(d.Range.MinVersion))
                    {
                        s = d.Range.MinVersion;
                    }
                    else if (!string.IsNullOrEmpty(d.Range.MaxVersion))
                    {
                        s = d.Range.MaxVersion;
                    }
                    return s == null ? null : new CommonPackageId(d.Id, new CommonPackageVersion(NuGetVersion.Parse(s)));
                }
            }
        }

        /// <summary>
        /// Gets metadata about the package.
        /// </summary>
        /// <returns>Metadata object.</returns>
        public override async ValueTask<CommonPackageMetadata> GetMetadataAsync()
        {
            // Chocolatey feeds render the description as Markdown and other feed types as plain
            // text. Missing downloads become 0, and a missing publish date becomes the default
            // DateTimeOffset.
            var metadata = new CommonPackageMetadata
            {
                Description = new FormattedText(this.package.Description, this.Feed.FeedType == AlreFenFeedType.Chocolatey ? TextFormat.Markdown : TextFormat.Text),
                Downloads = this.package.Downloads ?? 0,
                Published = ((DateTimeOffset?)this.package.Published) ?? default,
                AdditionalProperties = GetProperties(),
                Size = this.package.Size
            };

            // Extended info is requested on every call. When it is null, AdditionalBlocks is left
            // unset.
            var extraData = await this.Feed.GetExtendedPackageInfoAsync(this.package.Id, this.package.Version);
            if (extraData != null)
                metadata.AdditionalBlocks = GetBlocks(extraData);

            return metadata;
        }

        public override Task<IReadOnlyList<string>> GetTagsAsync() => Task.FromResult<IReadOnlyList<string>>(this.package.Tags);

        public override async ValueTask<IReadOnlyCollection<RepackageHistory>> GetRepackageHistoryAsync()
        {
            // Only local or cached packages are opened; any other package returns null.
            if (!this.IsLocal && !this.IsCached)
                return null;

            // A null stream returns an empty list, while a stream whose archive has no history
            // entry returns null.
            using var stream = await this.Feed.OpenLocalPackageAsync(this.Name, (NuGetVersion)this.Version.RawVersion).ConfigureAwait(false);
            if (stream == null)
                return [];

            // The third argument leaves the stream open, and the stream's own using statement
            // disposes it.
            using var archive = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Read, true);
            // The null-conditional Open yields null when the archive has no such entry.
            using var historyFile = archive.GetEntry(".alrefenRepackageHistory.json")?.Open();
            if (historyFile == null)
                return null;

            // Materialized here so the JSON is fully read before the entry, archive and stream are
            // disposed at method exit.
            return RepackageHistory.ReadFromJson(historyFile).ToList();
        }

        private IEnumerable<TitledItem<FormattedText>> GetProperties()
        {
            // Authors are joined with ", " and the property is omitted when the list is empty.
            if (this.package.Authors.Count > 0)
                yield return TitledText("Authors", string.Join(", ", this.package.Authors), TextFormat.Text);
        }

        /// <summary>
        /// Static, so it depends only on the extended info. The repository block holds a row for
        /// each non-empty field and is emitted only if at least one row was added. Release notes
        /// keep their line breaks.
        /// </summary>
        private static IEnumerable<TitledItem<FormattedText>> GetBlocks(ExtendedNuGetPackageInfo extraData)
        {
            if (extraData?.Repository != null)
            {
                var table = new StyledTable();
                if (!string.IsNullOrEmpty(extraData.Repository.Type))
                    table.Rows.Add(new StyledTableRow(new B("Type"), extraData.Repository.Type));

                if (!string.IsNullOrEmpty(extraData.Repository.Url))
                    table.Rows.Add(IsWebUrl(extraData.Repository.Url) ? new StyledTableRow(new B("URL"), new A(extraData.Repository.Url, extraData.Repository.Url)) : new StyledTableRow(new B("URL"), extraData.Repository.Url));

                if (!string.IsNullOrEmpty(extraData.Repository.Branch))
                    table.Rows.Add(new StyledTableRow(new B("Branch"), extraData.Repository.Branch));

                if (!string.IsNullOrEmpty(extraData.Repository.Commit))
                    table.Rows.Add(new StyledTableRow(new B("Commit"), extraData.Repository.Commit));

                if (table.Rows.Count > 0)
                    yield return TitledText("Repository Information", table.ToString(), TextFormat.Html);
            }

            if (!string.IsNullOrWhiteSpace(extraData?.ReleaseNotes))
                yield return TitledText("Release Notes", extraData.ReleaseNotes, TextFormat.PreserveLinebreaks);
        }

        /// <summary>
        /// Accepts only absolute URIs whose scheme is http or https; relative or other-scheme
        /// strings fail.
        /// </summary>
        private static bool IsWebUrl(string url) =>
            Uri.TryCreate(url, UriKind.Absolute, out var u) && (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps);

        /// <summary>
        /// One group per target framework, in DependencyGroups order, materialized to a list.
        /// </summary>
        private IReadOnlyCollection<CommonPackageDependencyGroup> ReadDependencies()
        {
            return
                this.package.DependencyGroups
                .Select(
                    g => new CommonPackageDependencyGroup(
                        g.TargetFramework,
                        g.Dependencies.Select(d => new NuGetDependency(d))
                    )
                )
                .ToList();
        }
    }
}
