/*
 * Adapts a universal package to the common package view for a UniversalFeed, built either from one
 * version record or from a package summary whose latest version is shown. Version-level data sits
 * behind a LazyAsync: with a version record it just returns that record, while with a summary it
 * asks the feed for that version, blocking for synchronous property reads and awaiting in the
 * async methods. Summary fields are read first where a summary exists, falling back to the version
 * data otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.AlreFen.Feeds.Universal;
using Privobex.UPack;

namespace Privobex.AlreFen.Feeds.Universal
{
    public sealed class CommonUniversalPackageInfo : CommonPackageInfo<UniversalFeed>
    {
        private readonly Privobex.LazyAsync<UniversalPackageVersionInfo> packageVersionLazy;
        private readonly UniversalPackageInfo packageInfo;

        public CommonUniversalPackageInfo(UniversalFeed feed, UniversalPackageVersionInfo package)
            : base(feed, new CommonPackageId(package.Group, package.Name, package.Version))
        {
            // Both factories hand back the given record, so no feed call happens; packageInfo
            // stays null, which sends Summary to the empty-description case and the flag
            // properties to the version.
            this.packageVersionLazy = new Privobex.LazyAsync<UniversalPackageVersionInfo>(() => package, () => Task.FromResult(package));
        }
        public CommonUniversalPackageInfo(UniversalFeed feed, UniversalPackageInfo package)
            : base(feed, new CommonPackageId(package.Group, package.Name, package.LatestVersion))
        {
            this.packageInfo = package;

            // Synchronous reads block on the feed lookup; the id's version is the summary's latest
            // version and is cast back to UniversalPackageVersion, so it must wrap that type.
            this.packageVersionLazy = new Privobex.LazyAsync<UniversalPackageVersionInfo>(() => this.Feed.TryGetPackageVersionAsync(this.Group, this.Name, (UniversalPackageVersion)this.Version.RawVersion, true).GetAwaiter().GetResult(), () => this.Feed.TryGetPackageVersionAsync(this.Group, this.Name, (UniversalPackageVersion)this.Version.RawVersion, true));
        }

        public override IReadOnlyCollection<DeclaredPackageLicense> Licenses => PrivobexLib.EmptyArray<DeclaredPackageLicense>();
        public override FormattedText Summary
        {
            get
            {
                // A non-null short description wins as plain text; otherwise the full description
                // is shown as Markdown, or empty text when there is no summary.
                if (this.packageInfo?.ShortDescription != null)
                    return new FormattedText(this.packageInfo.ShortDescription, TextFormat.Text); //this usually summaries better, but ShortDescription seems longer sometimes

                return new FormattedText(this.packageInfo?.Description ?? string.Empty, TextFormat.Markdown);
            }
        }

        public override string PackageTitle => this.packageInfo?.Title ?? this.packageVersionLazy.Value.Title;
        public override bool IsLocal => this.packageInfo?.IsLocal ?? this.packageVersionLazy.Value.IsLocal;
        public override bool IsCached => this.packageInfo?.IsCached ?? this.packageVersionLazy.Value.IsCached;
        public override bool IsVirtual => this.packageInfo?.IsVirtual ?? this.packageVersionLazy.Value.IsVirtual;
        /// <summary>
        /// The full name is escaped as a URI so its slash stays a path separator, while the
        /// normalized version is data-escaped; e.g. group g and name n give "icons/g/n/" followed
        /// by the escaped version.
        /// </summary>
        public override string IconUrl => this.Feed.RelativeFeedApiUrl + "icons/" + Uri.EscapeUriString(this.FullName) + "/" + Uri.EscapeDataString(this.Version.ToNormalizedUniqueString());
        public bool IsListed => this.packageVersionLazy.Value.IsListed;

        /// <summary>
        /// A null or empty group gives just the name, with no leading slash.
        /// </summary>
        private string FullName => string.IsNullOrEmpty(this.Group) ? this.Name : (this.Group + "/" + this.Name);

        public override async ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync()
        {
            var version = await this.packageVersionLazy.ValueAsync.ConfigureAwait(false);
            return new[]
            {
                new CommonPackageDependencyGroup(
                    "Dependencies",
                    version.Dependencies.Select(d => new Dependency(d))
                )
            };
        }

        public override async ValueTask<CommonPackageMetadata> GetMetadataAsync()
        {
            var version = await this.packageVersionLazy.ValueAsync.ConfigureAwait(false);
            var metadata = new CommonPackageMetadata
            {
                Downloads = version.DownloadCount,
                Published = version.PublishedDate,
                Description = new FormattedText(version.Description, TextFormat.Markdown),
                Size = version.Size,
                AdditionalProperties = version.GetCustomMetadata().Select(m => new TitledItem<FormattedText>(m.Key, new FormattedText(m.Value, TextFormat.Text)))
            };

            // When a hash is present, a SHA1 entry is placed in front of the custom metadata
            // properties.
            if (version.Hash != null)
            {
                metadata.AdditionalProperties = new[]
                {
                    new TitledItem<FormattedText>("SHA1", new FormattedText(AH.FormatHex(version.Hash), TextFormat.Text))
                }.Concat(metadata.AdditionalProperties);
            }

            return metadata;
        }

        private sealed class Dependency : CommonPackageDependency
        {
            private readonly UniversalPackageDependency d;

            public Dependency(UniversalPackageDependency d) => this.d = d;

            public override string DisplayName => this.d.Name;
            public override string DisplayVersion => this.d.VersionRange.ToString();
            /// <summary>
            /// Links to the range's upper bound, or to the lower bound when there is none; a range
            /// with neither bound yields no link.
            /// </summary>
            public override CommonPackageId LinkedPackage
            {
                get
                {
                    var version = this.d.VersionRange;
                    var v = version.UpperBound ?? version.LowerBound;
                    return v != null
                        ? new CommonPackageId(this.d.Group, this.d.Name, new CommonPackageVersion((UniversalPackageVersion)v))
                        : null;
                }
            }
        }

        public override async ValueTask<IReadOnlyCollection<RepackageHistory>> GetRepackageHistoryAsync()
        {
            var version = await this.packageVersionLazy.ValueAsync.ConfigureAwait(false);
            return version.RepackageHistory;
        }
    }
}
