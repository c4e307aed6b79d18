using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using static Privobex.AlreFen.Data.Domains;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Licenses;
using Privobex.AlreFen.Policies;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using static Privobex.AlreFen.Licenses.LicenseMan;

#nullable enable

namespace Privobex.AlreFen.Feeds
{
    public abstract class BrowsablePackageInfo : IBasicPackageInfo
    {
        protected static TitledItem<FormattedText> TitledText(string title, string text, TextFormat format = TextFormat.Text)
        {
            return new TitledItem<FormattedText>(title, new FormattedText(text, format));
        }
        protected static TitledItem<FormattedText> TitledUrl(string title, string url)
        {
            // The URL is used as both link target and text, and the result is marked as HTML so it
            // renders as a link instead of escaped text.
            return new TitledItem<FormattedText>(title, new FormattedText(new A(url, url).ToString(), TextFormat.Html));
        }

        /// <summary>
        /// Null until the first analysis completes; holds the last result returned by
        /// GetComplianceAnalysisAsync.
        /// </summary>
        private (ComplianceAnalysisResult Result, string? Detail)? cachedResult;

        protected BrowsablePackageInfo(Feed feed, BrowsablePackageId id)
        {
            this.Feed = feed;
            // Id is required because Name, Group, Version and the titles all read from it; a null
            // feed is not rejected here.
            this.Id = id ?? throw new ArgumentNullException(nameof(id));
        }

        /// <summary>
        /// Gets the unique ID of the package.
        /// </summary>
        public BrowsablePackageId Id { get; }

        /// <summary>
        /// Gets the task that represents the full details of the package.
        /// </summary>
        public abstract ValueTask<BrowsablePackageMetadata> GetMetadataAsync();
        /// <summary>
        /// Gets a Task that represents the dependencies of the package.
        /// </summary>
        public abstract ValueTask<IReadOnlyCollection<BrowsablePackageDependencyGroup>> GetDependenciesAsync();
        /// <summary>
        /// Gets a Task that represents the list of packages files within the package.
        /// </summary>
        /// <returns>The task that will return the list of package files.</returns>
        public virtual ValueTask<IReadOnlyCollection<BrowsablePackageFileInfo>> GetPackageFilesAsync() => ValueTask.FromResult<IReadOnlyCollection<BrowsablePackageFileInfo>>(null!);
        /// <summary>
        /// Summary from the package info, containing a very brief
        /// overview of what the package does.
        /// </summary>
        public abstract FormattedText? Summary { get; }
        /// <summary>
        /// Gets a Task that returns an array of strings that represents the list of tags associated with the package.
        /// </summary>
        public virtual Task<IReadOnlyList<string>> GetTagsAsync() => Task.FromResult<IReadOnlyList<string>>(null!);
        /// <summary>
        /// Gets the list of internal packages that depend on this one,
        /// typically including the Universal Packages that reference this one.
        /// </summary>
        public virtual Task<IReadOnlyCollection<PackageUsage>> GetUsageAsync() => Task.FromResult<IReadOnlyCollection<PackageUsage>>(null!);
        /// <summary>
        /// Gets a Task that returns a list of repacks, if this package has been created (modified) from an existing package.
        /// </summary>
        /// <returns>The task that will return the list of repacks.</returns>
        public virtual ValueTask<IReadOnlyCollection<RepackageHistory>?> GetRepackageHistoryAsync() => default;
        /// <summary>
        /// Gets the package type.
        /// </summary>
        FeedType IBasicPackageInfo.Type => this.Feed.FeedType;
        /// <summary>
        /// Returns the package group.
        /// </summary>
        public string? Group => this.Id.Group;
        /// <summary>
        /// Returns the package name.
        /// </summary>
        public string Name => this.Id.Name;
        /// <summary>
        /// Returns the package group and name, separated by a /
        /// </summary>
        public virtual string GroupAndName => this.Id.FullName;
        /// <summary>
        /// Returns the package version.
        /// </summary>
        public PackageVersion? Version => this.Id.Version;
        /// <summary>
        /// Returns the package license.
        /// </summary>
        public virtual PackageLicenseDeclaration GetLicenseDeclaration() => this.StandardPackages.FirstOrDefault()?.GetLicenseDeclaration() ?? new PackageLicenseDeclaration.None();
        /// <summary>
        /// Reads the structured format for the Standard Package data (only supported for Standard Feeds).
        /// </summary>
        public abstract IEnumerable<IStandardPackageMetadata> StandardPackages { get; }
        /// <summary>
        /// Gets a value indicating whether the package is a virtual package.
        /// </summary>
        public virtual bool IsVirtual => false;
        /// <summary>
        /// Gets The URL to the package icon.
        /// </summary>
        public virtual string? IconUrl => null;
        /// <summary>
        /// Gets the title of the package.
        /// </summary>
        public virtual string Title => Name + " " + DisplayVersion;
        /// <summary>
        /// Gets the group and title, separated by a /
        /// </summary>
        public virtual string GroupAndTitle => (string.IsNullOrWhiteSpace(Id.Group) ? string.Empty : Id.Group + "/") + Title;
        /// <summary>
        /// Gets a value indicating whether the package supports having vulnerabilities evaluated for it.
        /// </summary>
        public virtual bool ShowVulnerabilities => true;
        /// <summary>
        /// Gets a value indicating whether the package supports being browsed for the files within it.
        /// </summary>
        public virtual bool ShowFileBrowser => true;
        /// <summary>
        /// Gets a value indicating whether the UI should show the full Title where it would otherwise show the package ID.
        /// </summary>
        public virtual bool ShowTitleInsteadOfName => false;
        /// <summary>
        /// Gets the "Package Title" specified for the package, if it's supported by the package type (e.g. Nuspec or Python)
        /// </summary>
        public virtual string? PackageTitle => null;
        /// <summary>
        /// Gets the string version of the package number.
        /// </summary>
        public virtual string DisplayVersion => Version?.ToString() ?? string.Empty;
        /// <summary>
        /// Gets a value indicating whether the package is "unlisted," which 
        /// only applies to NuGet packages.
        /// </summary>
        public virtual bool Unlisted => false;
        /// <summary>
        /// Gets a value indicating whether the package has been marked as deprecated.
        /// </summary>
        public virtual bool Deprecated => false;
        /// <summary>
        /// Gets a value indicating why a package has been deprecated, if supported by the package type.
        /// </summary>
        public virtual string? DeprecationReason => null;
        /// <summary>
        /// Gets a value indicating whether the package has been allow-listed.
        /// </summary>
        public virtual bool? AllowIndicator => null;
        /// <summary>
        /// Returns the package content URL, if supported by the feed type.
        /// </summary>
        public virtual string? DownloadUrl => null;
        /// <summary>
        /// Gets a value indicating whether the item is stored in the local feed.
        /// </summary>
        public abstract bool IsLocal { get; }
        /// <summary>
        /// Gets a value indicating whether the item is cached (on a caching feed).
        /// </summary>
        public abstract bool IsCached { get; }
        /// <summary>
        /// Gets the parent feed.
        /// </summary>
        public Feed Feed { get; }
        /// <summary>
        /// Returns the package version.
        /// </summary>
        PackageVersion? IBasicPackageInfo.Version => this.Version;
        /// <summary>
        /// Gets a value indicating whether the item is on a remote connected feed.
        /// </summary>
        bool IBasicPackageInfo.FromConnector => !this.IsLocal || this.IsCached;
        /// <summary>
        /// Gets a value indicating whether the item is either on the local feed or was cached from a connector.
        /// </summary>
        bool IBasicPackageInfo.LocallyStored => this.IsLocal || this.IsCached;

        /// <summary>
        /// Returns a valid PackageUrl for the current BrowsablePackageInfo object
        /// </summary>
        public PackageVersionId PUrl => new(new PackageNameId(Feed.FeedType, this.Name, this.Group), this.Version!.OriginalString);

        /// <summary>
        /// Base types throw here; only single-file standard canonical feeds are expected to
        /// override this.
        /// </summary>
        public virtual IStandardCanonicalPackageMetadata StandardCanonicalPackage => throw new NotImplementedException("Only Implemented in Single-file StandardCanonicalFeeds");
        /// <summary>
        /// Base types throw here; only multi-file standard canonical feeds are expected to override
        /// this.
        /// </summary>
        public virtual IEnumerable<IStandardCanonicalPackageMetadata> StandardCanonicalPackages => throw new NotImplementedException("Only Implemented in Multi-file StandardCanonicalFeeds");

        /// <summary>
        /// Returns compliance result and hints for the current package based on the current feed.
        /// </summary>
        public Task<(ComplianceAnalysisResult Result, string? Detail)> GetComplianceAnalysisAsync(bool alwaysReanalyze, CancellationToken cancellationToken = default)
            => GetComplianceAnalysisAsync(alwaysReanalyze, LogSinkShim.Null, cancellationToken);
        /// <summary>
        /// Returns compliance result and hints for the current package based on the current feed.
        /// </summary>
        public virtual async Task<(ComplianceAnalysisResult Result, string? Detail)> GetComplianceAnalysisAsync(bool alwaysReanalyze, ILogSink log, CancellationToken cancellationToken = default)
        {
            // A cached result is reused unless alwaysReanalyze is set; the cache lives for the
            // lifetime of this object and is never cleared, so a long-lived instance keeps
            // returning the first outcome.
            if (cachedResult != null && !alwaysReanalyze)
                return cachedResult.Value;

            // Error outcomes (nonstandard feed, no metadata) are cached too, so they are not
            // recomputed on later calls without alwaysReanalyze.
            cachedResult = await analyzeAsync();
            return cachedResult.Value;

            // Local function so the caching above wraps every return path, including the early
            // error returns.
            async Task<(ComplianceAnalysisResult Result, string? Detail)> analyzeAsync()
            {
                // Only standard feeds can produce package analyses; any other feed type yields an
                // Error result instead of throwing.
                if (this.Feed is not IStandardPackageFeed standardFeed)
                    return (ComplianceAnalysisResult.Error, "Nonstandard package type and cannot be analyzed");

                var analyses = new List<FeedPackageVersionAnalyses>();
                // Each metadata entry is analyzed in turn, not in parallel; alwaysReanalyze is
                // passed through so the feed can skip its own stored analysis as well.
                foreach (var m in this.StandardPackages)
                    analyses.Add(await standardFeed.GetPackageAnalysisAsync(m, alwaysReanalyze, log, cancellationToken).ConfigureAwait(false));

                // An empty StandardPackages sequence would make First() below throw, so it is
                // reported as Error here.
                if (analyses.Count == 0)
                    return (ComplianceAnalysisResult.Error, "No standard package metadata found");

                // The entry ranked highest by PackageAnalysisResults.Comparer is reported, so a
                // package with several metadata entries shows the result that sorts first under
                // that comparer, with its detail text.
                var analysis = analyses.OrderByDescending(a => a.Result_Code, PackageAnalysisResults.Comparer).First();

                return (PackageAnalysisResults.ToComplianceResult(analysis.Result_Code), analysis.Detail_Text);
            }
        }

        /// <summary>
        /// Yields each license found for the package, at most once per license code.
        /// </summary>
        public virtual async IAsyncEnumerable<FoundLicense> GetFoundLicensesAsync([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // Maven feeds are handled separately and never reach the per-file scan below; at most
            // one license is yielded for them.
            if (this.Feed is Maven.MavenFeed)
            {
                var purl = new PackageVersionId(new PackageNameId("maven", this.Name, this.Group), this.DisplayVersion!);
                if (this.GetLicenseDeclaration() is PackageLicenseDeclaration.Spdx spdx && TryGetLicenseDefinition(spdx.SpdxCodes.FirstOrDefault() ?? "", out var spdxDefinition))
                {
                    yield return new FoundLicense(purl, "S", spdxDefinition, null, null);
                }
                else if (FindLicenseFromPurl(purl) is FoundLicense poms)
                {
                    yield return poms;
                }
                // Stops here even when neither lookup found a license, leaving the sequence empty.
                yield break;
            }

            // Non-standard feeds expose no files to scan, so they yield nothing.
            if (this.Feed is not IStandardPackageFeed standardFeed)
                yield break;

            // Tracks license codes already yielded so the same license found in several metadata
            // entries or files appears once; codes are compared case-insensitively, so "MIT" and
            // "mit" count as one.
            var codes = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var metadata in this.StandardPackages)
            {
                await foreach (var license in LicenseMan.FindLicensesAsync(metadata, standardFeed.GetFileWithinPackageAsync, cancellationToken).ConfigureAwait(false))
                {
                    // HashSet.Add returns false for a code already seen, which skips the duplicate
                    // while keeping the first occurrence in order.
                    if (!codes.Add(license.Definition.Code))
                        continue;

                    yield return license;
                }
            }
        }
    }
}
