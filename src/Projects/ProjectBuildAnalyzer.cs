/*
 * Checks each package of a project build against the project's policies, stores one result per
 * package, and rolls these up into a build-level result and a distinct vulnerability count.
 * Package metadata comes from one of three sources: the feed the package was found in, remote
 * metadata looked up by package URL, or the package URL alone. Licenses and matching
 * vulnerabilities are added from the build info, which is loaded once per build. Feeds are opened
 * on demand and cached for the life of the instance, so the analyzer must be disposed after use.
 * Log output from this class, and from the helpers it passes itself to, is raised through
 * MessageLogged.
 */
#nullable enable

using System.Runtime.CompilerServices;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Packaging;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Domains;
using static Privobex.AlreFen.Data.TableTypes;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Licenses;
using Privobex.AlreFen.Licensing;
using Privobex.AlreFen.Notifiers;
using Privobex.AlreFen.Policies;
using Privobex.AlreFen.RMetadata;
using Privobex.AlreFen.Vulnerabilities;
using Privobex.Serialization;
using Privobex.Web;
using static Privobex.AlreFen.Licenses.LicenseMan;
using static Privobex.AlreFen.Policies.PolicyMan;
using static Privobex.AlreFen.Vulnerabilities.VulnerabilityMan;
using PgvdAssessments = Privobex.AlreFen.Data.Tables.PgvdAssessments_Extended;
using PgvdVulnerabilities = Privobex.AlreFen.Data.Tables.PgvdVulnerabilities_Extended;
using PgvdPackageNames = Privobex.AlreFen.Data.Tables.PgvdPackageNames_Extended;
using ProjectBuildPackages = Privobex.AlreFen.Data.Tables.ProjectBuildPackages_Extended;
using ProjectBuilds = Privobex.AlreFen.Data.Tables.ProjectBuilds_Extended;

namespace Privobex.AlreFen.Projects;

public sealed class ProjectBuildAnalyzer : ILogSink, IDisposable
{
    /// <summary>
    /// Guards Dispose so the cached feeds are disposed only once.
    /// </summary>
    private bool disposed;
    /// <summary>
    /// Cache of feeds opened by GetFeed, keyed by feed id, so packages from the same feed share one
    /// instance; Dispose is the only place these are released.
    /// </summary>
    private readonly SortedList<int, Feed> feeds = new();

    /// <summary>
    /// Receives every message routed through Log, including messages from the policy and remote
    /// metadata helpers that are handed this instance; with no subscriber, messages are dropped.
    /// </summary>
    public event EventHandler<LogMessageEventArgs>? MessageLogged;

    /// <summary>
    /// Loads the build, analyzes each package in turn, then rewrites the build record with the
    /// highest-ranked package result and the distinct vulnerability count. Only the analysis step
    /// of each package is wrapped in try/catch. A failure while opening a feed, reading metadata or
    /// finding licenses leaves the method before the build record is updated.
    /// </summary>
    public async Task AnalyzeBuildAsync(int buildId, bool dispatchNotifications = false, bool createIssues = false, CancellationToken cancellationToken = default)
    {
        var buildInfo = DB.Projects_GetBuildInfo(buildId);
        if (buildInfo.ProjectBuilds_Extended == null)
            throw new ArgumentException("Invalid build id.");

        // In editions other than Enterprise, any non-global policies are dropped with a warning,
        // so only global policies are applied.
        var policies = PolicyMan.GetProjectPolicies(buildInfo.ProjectBuilds_Extended.Project_Id);
        if (!LicensingInformation.IsEnterpriseEdition)
        {
            if (policies.Any(p => !p.IsGlobal()))
            {
                this.LogWarning("Only the Global policy is used for projects in AlreFen Basic edition");
                policies = policies.Where(p => p.IsGlobal()).ToList();
            }
        }

        // Starting value for the roll-up; each package result replaces it only when
        // PackageAnalysisResults.Comparer ranks the new result higher.
        var buildResults = "C";
        // Collects vulnerability ids across all packages, with repeats; the count stored on the
        // build is taken after Distinct.
        List<int> buildVulns = [];

        foreach (var packageInfo in buildInfo.ProjectBuildPackages_Extended)
        {
            var packageVersionId = packageInfo.GetPUrl();
            Feed? feed = null;
            IReadOnlyList<FoundLicense>? licenses = null;
            IStandardPackageMetadata? package = null;
            RemotePackageMetadata? remoteMetadata = null;
            // Stays true when the package has no feed, so packages known only by their URL are
            // always matched against vulnerabilities.
            bool vulnsEnabled = true;

            // Uses only the first feed row with a non-null feed id for this package version; a
            // package with no such row goes down the remote-metadata branch.
            var packageFeed = buildInfo.ProjectBuildPackages_Feeds.FirstOrDefault(f => f.PackageVersion_Id == packageInfo.PackageVersion_Id && f.Feed_Id != null);

            if (packageFeed != null)
            {
                // GetFeed throws rather than returning null when the id is unknown, so a missing
                // feed ends the whole build analysis.
                feed = this.GetFeed(packageFeed.Feed_Id.Value);
                // don't bother with vulnerabilities if disabled on feed
                vulnsEnabled = feed?.SupportsVulnerabilities == true && feed.FeedConfig.VulnerabilitiesEnabled;
                
                // Get actual package metadata from feed - this will determine exact version properties
                IStandardPackageFeed.GetFileWithinPackageHandler? getFileHandler = null;
                // A file reader is passed only for standard feeds; for other feed types license
                // discovery gets a null handler.
                if (feed is IStandardPackageFeed standardFeed)
                    getFileHandler = standardFeed.GetFileWithinPackageAsync;
                package = await feed!.GetStandardPackageMetadataAsync(packageVersionId).ConfigureAwait(false);

                // Find licenses in discovered package
                if (feed?.SupportsLicenses != true || !feed.FeedConfig.LicensesEnabled)
                    licenses = null;
                else if (package != null)
                {
                    // Licenses are listed only when the feed supports them, has them enabled and
                    // returned package metadata; with no metadata, the package URL is tried
                    // instead.
                    licenses = await LicenseMan.FindLicensesAsync(package, getFileHandler, cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false);
                    this.LogDebug($"Found {licenses.Count} licenses on {package.PUrl}: {string.Join(",", licenses.Select(l => l.Definition.Code))}");
                    
                }
                else
                {
                    // this indicates the package (e.g. a .deb package) doesn't have a method to extract license information
                    // however, we have the code in the pURL, so that should still work as long as we did not find a matching
                    // license code in the purl metadata
                    licenses = GetLicensesFromPURLIfNeeded(packageVersionId);
                }

            }
            else
            {
                // Reached only when no feed row exists for the package; a null result falls back
                // to licenses taken from the package URL.
                remoteMetadata = await RMetadataMan.GetRMetadataAsync(packageVersionId, this);
                if (remoteMetadata is not null)
                {
                    licenses = await LicenseMan.FindLicensesAsync(packageVersionId, remoteMetadata.License, null, cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false);
                    // Licenses from remote metadata are written to the database before the edition
                    // check, so they are recorded even when the Basic edition then discards them.
                    await DB.Packages_RecordPackageLicensesAsync(packageInfo.PackageVersion_Id, licenses).ConfigureAwait(false);
                    // Outside Enterprise, the remote data is logged and then cleared, so the
                    // analysis below takes the package-URL path with package-URL licenses.
                    if (!LicensingInformation.IsEnterpriseEdition)
                    {
                        this.LogDebug("Remote Metadata was successfully retrieved for this package");
                        if (remoteMetadata.Deprecated == true)
                            this.LogDebug(" * Package is deprecated: " + remoteMetadata.DeprecatedReason);
                        if (remoteMetadata.Listed == false)
                            this.LogDebug(" * Package is unlisted");
                        if (licenses.Count > 0)
                            this.LogDebug(" * Licenses: " + string.Join(',', licenses.Select(l => l.Definition.Code)));
                        this.LogInformation("However, AlreFen Basic edition does not support remote metadata, so this will not be used during analysis.");
                        remoteMetadata = null;
                        licenses = GetLicensesFromPURLIfNeeded(packageVersionId);
                    }
                }
                else
                {
                    // this indicates the package (e.g. a .deb package) doesn't have a method to extract license information
                    // however, we have the code in the pURL, so that should still work as long as we did not find a matching
                    // license code in the purl metadata
                    licenses = GetLicensesFromPURLIfNeeded(packageVersionId);
                }
            }

            // Find vulnerabilities for discovered package
            List<PackageVulnerability>? vulns = null;
            // Stays null when skipped, which is distinct from an empty list of matches.
            if (vulnsEnabled)
            {
                // Joins package-name rows to vulnerabilities, keeps those whose affected range
                // holds this version, then left-joins assessments. For example, two matching
                // entries, one with two assessments and one with none, give two
                // PackageVulnerability objects with two and zero assessments; DefaultIfEmpty makes
                // the null row that the final Where removes. A version that cannot be parsed
                // matches nothing.
                vulns = buildInfo.PgvdPackageNames_Extended
                    .Join(
                        buildInfo.PgvdVulnerabilities_Extended,
                        vulnPackage => vulnPackage.Pgvd_Id,
                        vuln => vuln.Pgvd_Id,
                        (vulnPackage, vuln) => new { vulnPackage, vuln }
                    )
                    .Where(a => a.vulnPackage.PackageName_Id == packageVersionId.Name.Id && (packageVersionId.ToVersion()?.IsInRange(a.vulnPackage.AffectedVersions) ?? false))
                    .GroupJoin(
                        buildInfo.PgvdAssessments_Extended,
                        a => a.vuln.Pgvd_Id,
                        assessment => assessment.Pgvd_Id,
                        (a, assessmentsGroup) => new { a.vuln, a.vulnPackage, assessmentsGroup }
                    )
                    .SelectMany(a => a.assessmentsGroup.DefaultIfEmpty(), (a, assessment) => new { a.vuln, a.vulnPackage, assessment })
                    .GroupBy(a => new { a.vuln, a.vulnPackage })
                    .Select(
                        vulnGroup => new PackageVulnerability(
                            vulnGroup.Key.vuln,
                            vulnGroup.Key.vulnPackage,
                            vulnGroup.Where(v => v.assessment != null).Select(v => v.assessment).ToList()
                        )
                    )
                    .ToList();
                
                // The same vulnerability in several packages is added once per package here.
                buildVulns.AddRange(vulns.Select(v => v.VulnerabilityInfo.Pgvd_Id));
            }
            
            // Stays null for packages with neither feed metadata nor remote metadata; it is passed
            // to the policy check as it is.
            Func<PackageVersion> getLatestPatchVersion = null!;
            if (package != null && feed is IStandardPackageFeed sFeed)
            {
                // For packages whose origin URL is one of the two gallery addresses, compared
                // case-insensitively, the latest patch version is looked up remotely instead of
                // from the local feed.
                if (package is IStandardServerPackageMetadata serverPM &&
                    (string.Equals(serverPM.OriginUrl, "https://api.nuget.org/v3/index.json", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(serverPM.OriginUrl, "https://registry.npmjs.org", StringComparison.OrdinalIgnoreCase)))
                {
                    this.LogDebug("Package originates from package gallery (" + serverPM.OriginUrl + "); remote metadata will be used to determine latest patch version instead of local feed.");
                    getLatestPatchVersion = () => RMetadataMan.GetLatestPatchVersion(packageVersionId, this);
                }
                else
                {
                    getLatestPatchVersion = () => sFeed.GetLatestPatchVersion(package);    
                }
            }
            else if (remoteMetadata != null) // for packages found by their PURL only
            {
                getLatestPatchVersion = () => RMetadataMan.GetLatestPatchVersion(packageVersionId, this);
            }

            // Analyze compliance
            this.LogDebug($"Analyzing compliance for {packageVersionId.Name.ToReadableName()} {packageVersionId.Version}...");
            try
            {
                // Feed metadata takes precedence over remote metadata, and the package URL alone
                // is used only when neither is present.
                var report = package != null ? PolicyMan.AnalyzePackage(policies, package, licenses, vulns, buildInfo.ProjectBuilds_Extended.Project_Id, getLatestPatchVersion, this)
                    : remoteMetadata != null ? PolicyMan.AnalyzeRemoteMetadata(policies, packageVersionId, remoteMetadata, licenses, vulns, buildInfo.ProjectBuilds_Extended.Project_Id, getLatestPatchVersion, this)
                    : PolicyMan.AnalyzePurl(policies, packageVersionId, licenses, vulns, buildInfo.ProjectBuilds_Extended.Project_Id, getLatestPatchVersion, this);
                var result = report.AnalysisResultCode;
                var detail = report.GetComplianceIssuesDescription().LongDescription?.ToString();
                this.LogInformation($"{packageVersionId.Name.ToReadableName()} {packageVersionId.Version} is {PackageAnalysisResults.GetName(result)} {detail}");
                DB.Projects_SetPackageAnalysis(buildInfo.ProjectBuilds_Extended.ProjectBuild_Id, packageInfo.PackageVersion_Id, result, detail);
                // The comparer ranks result codes, so the build keeps the most severe code seen
                // across all packages.
                if (PackageAnalysisResults.Comparer.Compare(result, buildResults) > 0)
                    buildResults = result;
            }
            catch (Exception ex)
            {
                // Records the "E" code with the exception message for this package and sets the
                // build result to "E" outright; later packages can still replace it through the
                // comparer.
                this.LogError("Error during analysis: " + ex.Message);
                DB.Projects_SetPackageAnalysis(buildInfo.ProjectBuilds_Extended.ProjectBuild_Id, packageInfo.PackageVersion_Id, "E", ex.Message);
                buildResults = "E";
            }
        }

        var build = buildInfo.ProjectBuilds_Extended;
        // Writes the build back with its existing fields and this run's time and roll-up. For
        // example, ids [5, 5, 9] from two packages give a stored count of 2.
        DB.Projects_CreateOrUpdateBuild(
            build.Project_Id,
            build.Release_Number,
            build.Build_Number,
            build.ProjectBuildStage_Name,
            build.BuildStatus_Code,
            build.ProjectBuild_Configuration,
            DateTime.UtcNow,
            buildResults,
            buildVulns.Distinct().Count()
            , build.ProjectBuild_Id
        );

        // Issues are created only after every package result and the build summary have been
        // written.
        if (createIssues)
        {
            this.LogDebug("Creating issues for build...");
            // Issue creation is skipped with a warning for the free edition, for edge nodes and
            // for an invalid license; notifications are then skipped too.
            if (LicensingInformation.IsFreeEditionEdgeNodeOrInvalid)
            {
                this.LogWarning("Issues are not supported in AlreFen Free Edition");
            } 
            else 
            {
                IList<Privobex.AlreFen.Data.Tables.ProjectIssues_Extended> issues = DB.Projects_UpdateIssuesForBuild(build.ProjectBuild_Id);
                this.LogDebug($"{issues.Count} issues found.");

                // Notifications need both the flag and at least one issue.
                if (dispatchNotifications && issues.Count > 0)
                {
                    this.LogDebug("Dispatching notification...");
                    await NotifierMan.DispatchNotificationsAsync(new BuildActivity(build, issues)).ConfigureAwait(false);
                }
            }
        }
    }

    /// <summary>
    /// Marks every package and the build with "I" and the fixed message without running any
    /// analysis. The vulnerability count is copied from the existing build record instead of being
    /// recomputed.
    /// </summary>
    public void SetInconclusiveDueToLicenses(int buildId)
    {
        var buildInfo = DB.Projects_GetBuildInfo(buildId);
        if (buildInfo.ProjectBuilds_Extended == null)
            throw new ArgumentException("Invalid build id.");

        foreach (var packageInfo in buildInfo.ProjectBuildPackages_Extended)
        {
            DB.Projects_SetPackageAnalysis(buildInfo.ProjectBuilds_Extended.ProjectBuild_Id, packageInfo.PackageVersion_Id, "I", "AlreFen Basic supports only up to 1000 active builds");
        }

        var build = buildInfo.ProjectBuilds_Extended;
        DB.Projects_CreateOrUpdateBuild(
            build.Project_Id,
            build.Release_Number,
            build.Build_Number,
            build.ProjectBuildStage_Name,
            build.BuildStatus_Code,
            build.ProjectBuild_Configuration,
            DateTime.UtcNow,
            "I",
            build.Vulnerability_Count,
            build.ProjectBuild_Id
        );
    }

    /// <summary>
    /// Safe to call more than once; the flag is set only after every cached feed has been disposed.
    /// </summary>
    public void Dispose()
    {
        if (!this.disposed)
        {
            foreach (var feed in this.feeds.Values)
                feed.Dispose();

            this.disposed = true;
        }
    }

    /// <summary>
    /// Loads a feed on first use and caches it. Unknown ids throw ArgumentException and are not
    /// cached, so a repeat call looks them up again.
    /// </summary>
    private Feed GetFeed(int feedId)
    {
        if (!this.feeds.TryGetValue(feedId, out var feed))
        {
            feed = Feed.GetFeed(feedId) ?? throw new ArgumentException($"Feed #{feedId} not found.");
            this.feeds[feedId] = feed;
        }

        return feed;
    }
    /// <summary>
    /// Copies each message field into new event args so that subscribers receive them as one logged
    /// event.
    /// </summary>
    public void Log(IMessage message) => this.MessageLogged?.Invoke(this, new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData));

    // ye olde wrapper class to avoid reworking existing code
    private sealed class BuildActivity(ProjectBuilds build, IList<Privobex.AlreFen.Data.Tables.ProjectIssues_Extended> issues) : IBuildActivity
    {
        /// <summary>
        /// Exposes the build and its issues to the notifier; FeedId is always null because a build
        /// activity is not tied to a feed.
        /// </summary>
        ProjectBuilds IBuildActivity.Build => build;
        IList<Privobex.AlreFen.Data.Tables.ProjectIssues_Extended> IBuildActivity.Issues => issues;
        FeedId? IActivity.FeedId => null;
    }

    // Will attempt to extract a license code from the PURL and build a minimal license list to be passed to the license analyzer (single license or none).
    // This only works where the package type in the PURL uses SPDX license codes. For example, a ipk file from openwrt will contain a code in the format
    // GPL-2.0-only, which also supports the + extension such as GPL-2.0-or-later+, all of which are valid SPDX codes. We will not run into issues with
    // codes that do not exist in the DB, as their respective analysis method will not be called.
    internal static IReadOnlyList<FoundLicense> GetLicensesFromPURLIfNeeded(PackageVersionId purl)
    {
        // Never returns null: it returns either one license found from the package URL or an empty
        // array. The callers therefore always pass a list to the policy check.
        var foundLicense = LicenseMan.FindLicenseFromPurl(purl);
        if (foundLicense != null)
            return new FoundLicense[] { foundLicense };
        else
            return Array.Empty<FoundLicense>();
    }

    /// <summary>
    /// Identifies an issue by type code and package version, with optional license and
    /// vulnerability ids; as a record it compares by value.
    /// </summary>
    private sealed record PackageIssue(string TypeCode, int PackageVersionId, int? LicenseId = null, int? VulnerabilityId = null);

    /// <summary>
    /// Holds Maven coordinates from either a package version or an artifact file row, and exposes
    /// them as an artifact file entry. Equality ignores case in all four coordinates.
    /// </summary>
    private sealed class MavenPackage : IEquatable<MavenPackage>, IMavenArtifactFileEntry, ITableValuedInput
    {
        public MavenPackage(IPackageVersionId p)
        {
            // An empty group name becomes null here; the artifact-file constructor copies the
            // group text as given.
            this.GroupId = AH.NullIf(p.PackageGroup_Name, string.Empty);
            this.ArtifactId = p.Package_Name;
            this.Version = p.Package_Version;
            this.FileType = p.PackageType_Name;
            this.PackageVersionId = p.PackageVersion_Id;
        }
        /// <summary>
        /// PackageVersionId stays null for objects built from artifact file rows.
        /// </summary>
        public MavenPackage(Privobex.AlreFen.Data.Tables.MavenArtifactFiles_Names f)
        {
            this.GroupId = f.GroupId_Text;
            this.ArtifactId = f.ArtifactId_Text;
            this.Version = f.Version_Text;
            this.FileType = f.File_Type;
        }

        public string? GroupId { get; }
        public string ArtifactId { get; }
        public string Version { get; }
        public string FileType { get; }
        public int? PackageVersionId { get; }

        string? IMavenArtifactFileEntry.GroupId_Text => this.GroupId;
        string IMavenArtifactFileEntry.ArtifactId_Text => this.ArtifactId;
        string IMavenArtifactFileEntry.Version_Text => this.Version;
        /// <summary>
        /// Adds a leading dot for the entry interface, so a stored type of "jar" is exposed as
        /// ".jar".
        /// </summary>
        string IMavenArtifactFileEntry.File_Type => "." + this.FileType;

        public bool Equals(MavenPackage? other)
        {
            if (ReferenceEquals(this, other))
                return true;
            if (other is null)
                return false;

            return string.Equals(this.GroupId, other.GroupId, StringComparison.OrdinalIgnoreCase)
                && string.Equals(this.ArtifactId, other.ArtifactId, StringComparison.OrdinalIgnoreCase)
                && string.Equals(this.Version, other.Version, StringComparison.OrdinalIgnoreCase)
                && string.Equals(this.FileType, other.FileType, StringComparison.OrdinalIgnoreCase);
        }
        public override bool Equals(object? obj) => this.Equals(obj as MavenPackage);
        /// <summary>
        /// Hashes three coordinates, leaving out FileType. Objects equal under Equals still hash
        /// alike, and one that differs only by file type shares a hash code. Null parts hash as
        /// empty strings.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(
                StringComparer.OrdinalIgnoreCase.GetHashCode(this.GroupId ?? string.Empty),
                StringComparer.OrdinalIgnoreCase.GetHashCode(this.ArtifactId ?? string.Empty),
                StringComparer.OrdinalIgnoreCase.GetHashCode(this.Version ?? string.Empty)
            );
        }
    }
}
