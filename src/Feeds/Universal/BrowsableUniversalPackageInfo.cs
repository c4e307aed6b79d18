/*
 * Wraps a universal package for browsing, backed either by a single version record or by a package
 * summary that points at its latest version. Both constructors build a LazyAsync over the version
 * record. The first returns the record it was given. The second fetches the record from the feed
 * on first use, blocking on the sync path and awaiting on the async one. Listing properties read
 * the summary when there is one and otherwise fall back to the version record. Dependencies,
 * metadata, repackage history and IsListed always go through the lazy record.
 */
using Privobex.UPack;

namespace Privobex.AlreFen.Feeds.Universal
{
    public sealed class BrowsableUniversalPackageInfo : BrowsablePackageInfo<UniversalFeed>
    {
        private readonly UniversalPackageInfo? packageInfo;
        private readonly LazyAsync<UniversalPackageVersionInfo?> packageVersionLazy;

        public BrowsableUniversalPackageInfo(UniversalFeed feed, UniversalPackageVersionInfo package)
            : base(feed, new BrowsablePackageId(package.Group, package.Name, package.Version))
        {
            // Both factories return the supplied record, so instances built this way never query
            // the feed, and packageInfo stays null.
            this.packageVersionLazy = new LazyAsync<UniversalPackageVersionInfo?>(() => package, () => Task.FromResult<UniversalPackageVersionInfo?>(package));
        }
        public BrowsableUniversalPackageInfo(UniversalFeed feed, UniversalPackageInfo package)
            : base(feed, new BrowsablePackageId(package.Group, package.Name, package.LatestVersion))
        {
            this.packageInfo = package;
            // The lookup targets the package's LatestVersion, which base() stored as this.Version.
            // The sync factory blocks on the same call that the async factory awaits.
            this.packageVersionLazy = new LazyAsync<UniversalPackageVersionInfo?>
            (
                () => this.Feed.TryGetPackageVersionAsync(this.Group, this.Name, (UniversalPackageVersion)this.Version.RawVersion!, suppressRedactions: true).GetAwaiter().GetResult(),
                () => this.Feed.TryGetPackageVersionAsync(this.Group, this.Name, (UniversalPackageVersion)this.Version.RawVersion!, suppressRedactions: true)
            );
        }

        public override IReadOnlyCollection<DeclaredPackageLicense> Licenses => PrivobexLib.EmptyArray<DeclaredPackageLicense>();
        /// <summary>
        /// A ShortDescription wins and is treated as plain text; otherwise the full Description is
        /// treated as Markdown. When the instance is built from a version record, packageInfo is
        /// null, so this yields empty Markdown text.
        /// </summary>
        public override FormattedText Summary => this.packageInfo?.ShortDescription != null ? new FormattedText(this.packageInfo.ShortDescription, TextFormat.Text) : new FormattedText(this.packageInfo?.Description ?? string.Empty, TextFormat.Markdown);
        public override string? PackageTitle => this.packageInfo?.Title ?? this.packageVersionLazy.Value!.Title;
        public override bool IsLocal => this.packageInfo?.IsLocal ?? this.packageVersionLazy.Value!.IsLocal;
        public override bool IsCached => this.packageInfo?.IsCached ?? this.packageVersionLazy.Value!.IsCached;
        public override bool IsVirtual => this.packageInfo?.IsVirtual ?? this.packageVersionLazy.Value!.IsVirtual;
        /// <summary>
        /// Group and name are joined with a slash, and EscapeUriString keeps that slash. Group g
        /// and name n give icons/g/n/ followed by the escaped normalized version.
        /// </summary>
        public override string? IconUrl => this.Feed.RelativeFeedApiUrl + "icons/" + Uri.EscapeUriString(this.FullName) + "/" + Uri.EscapeDataString(this.Version.ToNormalizedUniqueString());
        /// <summary>
        /// This relies on the version lookup having found the version, since the lazy value is
        /// dereferenced directly.
        /// </summary>
        public bool IsListed => this.packageVersionLazy.Value!.IsListed;

        private string FullName => string.IsNullOrEmpty(this.Group) ? this.Name : this.Group + "/" + this.Name;

        public override async ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync()
        {
            var versionInfo = await this.packageVersionLazy.ValueAsync.ConfigureAwait(false);
            var group = new CommonPackageDependencyGroup("Dependencies", versionInfo!.Dependencies.Select(d => new Dependency(d)));
            return [group];
        }
        public override async ValueTask<CommonPackageMetadata?> GetMetadataAsync()
        {
            var versionInfo = await this.packageVersionLazy.ValueAsync.ConfigureAwait(false);
            var meta = new CommonPackageMetadata
            {
                Downloads = versionInfo!.DownloadCount,
                Published = versionInfo.PublishedDate,
                PublishedBy = versionInfo.PublishedBy,
                Description = new FormattedText(versionInfo.Description, TextFormat.Markdown),
                Size = versionInfo.Size,
                AdditionalProperties = versionInfo.GetCustomMetadata().Select(m => new TitledItem<FormattedText>(m.Key, new FormattedText(m.Value, TextFormat.Text)))
            };
            if (versionInfo.Hash != null)
                meta.AdditionalProperties = [new TitledItem<FormattedText>("SHA1", new FormattedText(versionInfo.Hash.FormatHex(false), TextFormat.Text)), .. meta.AdditionalProperties];
            return meta;
        }
        public override async ValueTask<IReadOnlyCollection<RepackageHistory>> GetRepackageHistoryAsync()
        {
            var package = await this.packageVersionLazy.ValueAsync.ConfigureAwait(false);
            return package!.RepackageHistory;
        }

        private sealed class Dependency(UniversalPackageDependency d) : CommonPackageDependency
        {
            public override string DisplayName => d.Name;
            public override string DisplayVersion => d.VersionRange.ToString();
            public override BrowsablePackageId? LinkedPackage
            {
                get
                {
                    var range = d.VersionRange;
                    // Links to the range's upper bound when it has one, else to its lower bound.
                    // Bounds 1.0 and 2.0 link to 2.0, a range with only a lower bound of 1.0 links
                    // to 1.0, and a range with neither bound links nowhere.
                    var v = range.UpperBound ?? range.LowerBound;
                    if (v != null)
                        return new BrowsablePackageId(d.Group, d.Name, new BrowsablePackageVersion((UniversalPackageVersion)v));
                    else
                        return null;
                }
            }
        }
    }
}
