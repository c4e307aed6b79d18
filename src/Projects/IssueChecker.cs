/*
 * Finds problems with packages in project releases, stores them as issues, and later resolves the
 * ones that no longer apply. CreateIssuesAsync checks one package at a time: first whether it is
 * missing, which stops all other checks, then whether it is deprecated, then its licenses, then
 * its vulnerabilities. Each check creates issues through CreateIssuesInDatabaseAsync and adds the
 * returned rows to newIssues. ResolveIssuesAsync then goes through the constructor's issues plus
 * newIssues, and SendEmailAsync reports only newIssues, so both rely on CreateIssuesAsync having
 * run first. Subclasses supply license lookup and may override the missing and deprecated checks
 * and issue creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.DB;
using static Privobex.AlreFen.Data.Tables;
using static Privobex.AlreFen.Data.Domains;

namespace Privobex.AlreFen.Projects
{
    public abstract class IssueChecker : ILogSink
    {
        private static readonly IMessage LogTemplate = Logger.CreateTemplate("Issue Checker");

        /// <summary>
        /// Existing issues, materialized once into a list; ResolveIssuesAsync sets ResolvedOn_Date
        /// on these objects in place.
        /// </summary>
        private readonly List<ProjectReleaseIssues_Extended> issues;
        /// <summary>
        /// Issue rows returned by CreateIssuesInDatabaseAsync during this run; the only source
        /// SendEmailAsync reports from.
        /// </summary>
        private readonly List<ProjectReleaseIssues_Extended> newIssues = new List<ProjectReleaseIssues_Extended>();
        /// <summary>
        /// Pairs of release id and package version id, loaded on the first vulnerability issue that
        /// reaches the membership check in ResolveIssuesAsync and reused afterwards.
        /// </summary>
        private readonly Lazy<HashSet<ReleasePackage>> releasePackages;

        protected IssueChecker(IEnumerable<ProjectReleaseIssues_Extended> issues)
        {
            this.issues = issues.ToList();
            // The loader reads every release package that Projects_GetReleasePackages returns, not
            // only the releases of this checker's issues.
            this.releasePackages = new Lazy<HashSet<ReleasePackage>>(() =>
            {
                var set = new HashSet<ReleasePackage>();
                foreach (var package in DB.Context.Default.Projects_GetReleasePackages())
                    set.Add(new ReleasePackage(package.ProjectRelease_Id, package.PackageVersion_Id));
                return set;
            });
        }

        public async Task CreateIssuesAsync(IPUrlTable23 package, IEnumerable<ILicenses> licenses, IEnumerable<PackageVulnerabilities_Extended> vulnerabilities)
        {
            // A missing package gets only a missing issue; deprecated, license and vulnerability
            // checks are skipped for it.
            if (!await this.CheckMissingAsync(package).ConfigureAwait(false))
                return;

            await this.CheckDeprecatedAsync(package).ConfigureAwait(false);

            await this.CheckLicensesAsync(package, licenses).ConfigureAwait(false);

            await this.CheckVulnerabilitiesAsync(package, vulnerabilities).ConfigureAwait(false);
        }
        /// <summary>
        /// Both lookups are keyed by package version id, and an id with no entry yields an empty
        /// sequence. So a license issue for such a package resolves, because nothing is blocked,
        /// and a vulnerability issue resolves, because no match is found.
        /// </summary>
        public async Task ResolveIssuesAsync(ILookup<int, ILicenses> licenses, ILookup<int, PackageVulnerabilities_Extended> vulnerabilities)
        {
            var resolvedIssues = new List<ProjectReleaseIssues_Extended>();

            foreach (var issue in this.issues.Concat(this.newIssues))
            {
                if (!issue.ResolvedOn_Date.HasValue)
                {
                    var resolved = false;

                    // Codes are compared case-insensitively. A missing issue resolves only when
                    // IsPackageMissing returns false; the base null leaves it open. Codes other
                    // than M, L and V, such as D, are never resolved here.
                    if (issue.IssueType_Code.Equals("M", StringComparison.OrdinalIgnoreCase))
                    {
                        resolved = this.IsPackageMissing(issue.GetPUrl()) == false;
                    }
                    else if (issue.IssueType_Code.Equals("L", StringComparison.OrdinalIgnoreCase))
                    {
                        // Resolves when none of the package's current licenses is always-blocked.
                        // This also closes issues raised for no license or an unknown license,
                        // since unknown licenses do not count as blocked.
                        resolved = !await HasUnacceptableLicenseAsync(licenses[issue.PackageVersion_Id]).ConfigureAwait(false);
                    }
                    else if (issue.IssueType_Code.Equals("V", StringComparison.OrdinalIgnoreCase))
                    {
                        // Looks for the issue's own vulnerability among the package's current
                        // vulnerabilities; other vulnerabilities of the same package play no part.
                        var vuln = vulnerabilities[issue.PackageVersion_Id].FirstOrDefault(v => v.Vulnerability_Id == issue.Vulnerability_Id);
                        if (vuln == null)
                        {
                            resolved = true;
                        }
                        else if (!this.releasePackages.Value.Contains(new ReleasePackage(issue.ProjectRelease_Id, issue.PackageVersion_Id)))
                        {
                            resolved = true;
                        }
                        else
                        {
                            // Still present, so it is judged again by the current assessment and
                            // severity rules.
                            resolved = !IssueChecker.IsVulnerabilityAnIssue(vuln);
                        }
                    }

                    if (resolved)
                    {
                        // Set in memory as well so that SendEmailAsync skips this issue if it came
                        // from newIssues.
                        issue.ResolvedOn_Date = DateTime.UtcNow;
                        await DB.Projects_ResolveReleaseIssueAsync(issue.ProjectRelease_Id, issue.Issue_Sequence, "SYSTEM").ConfigureAwait(false);
                        resolvedIssues.Add(issue);
                    }
                }
            }

            // Groups sequence numbers by release. For example, release 7 with resolved sequences 3
            // and 5 gets the comment "...analysis: #3, #5".
            var releaseIdGroups = resolvedIssues.ToLookup(i => i.ProjectRelease_Id, i => i.Issue_Sequence);
            foreach (var group in releaseIdGroups)
            {
                await DB.Projects_CreateOrUpdateReleaseCommentAsync(
                    group.Key,
                    "Automatically resolved issues during analysis: " + string.Join(", ", group.Select(seq => $"#{seq}"))
                ).ConfigureAwait(false);
            }
        }
        public async Task SendEmailAsync(CancellationToken cancellationToken = default)
        {
            // Without SMTP configuration nothing is sent and no issue is touched.
            if (!AlreFenConfig.Smtp.IsConfigured())
                return;

            // Only unresolved new issues whose project has an owner are reported. Sorting by
            // project and version keeps each release's issues adjacent, which the release-change
            // test below depends on.
            var issuesByProjectRelease = this.newIssues
                .Where(i => !i.ResolvedOn_Date.HasValue && !string.IsNullOrWhiteSpace(i.Project_Owner))
                .OrderBy(i => i.Project_Name)
                .ThenBy(i => i.Version_Number)
                .ThenBy(i => i.Issue_Sequence);

            StringBuilder? sb = null;
            ProjectReleaseIssues_Extended? current = null;

            // Sends the mail for the current release if there is one, then gives back an empty
            // buffer. The first call only creates the buffer. Send errors are logged and not
            // thrown, so the remaining releases still get their mail.
            async Task sendMessageAsync()
            {
                if (sb != null && current != null)
                {
                    try
                    {
                        using var client = AlreFenConfig.Smtp.CreateClient();
                        using var message = AlreFenConfig.Smtp.CreateMessage();

                        message.Subject = "Issues detected in " + current.Project_Name + " " + current.Version_Number;
                        // The link is added only when a base URL is available; trailing slashes
                        // are trimmed so the appended path starts with a single slash.
                        var baseUrl = AH.CoalesceString(AlreFenConfig.Smtp.EmailBaseUrl, AlreFenConfig.Web.BaseUrl)?.TrimEnd('/');
                        if (!string.IsNullOrWhiteSpace(baseUrl))
                        {
                            sb.AppendLine();
                            sb.AppendLine($"To view issues, see {baseUrl}/projects/release/issues?projectReleaseId={current.ProjectRelease_Id}&resolved=Unresolved");
                        }

                        message.Body = sb.ToString();
                        // Non-null because the query above drops issues without an owner.
                        message.To.Add(current.Project_Owner!);

                        await client.SendMailAsync(message, cancellationToken).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        this.LogError("Error sending email: " + ex.Message, ex);
                    }
                }

                sb ??= new StringBuilder();
                sb.Clear();
            }

            foreach (var issue in issuesByProjectRelease)
            {
                // A different release id starts a new message. Because current is null on the
                // first pass, the first issue always starts one.
                if (current?.ProjectRelease_Id != issue.ProjectRelease_Id)
                {
                    await sendMessageAsync().ConfigureAwait(false);
                    current = issue;
                    // sb is non-null here because sendMessageAsync always assigns it before
                    // returning.
                    sb!.AppendLine($"New issues were detected in Project {issue.Project_Name} Release {issue.Version_Number}:");
                    sb.AppendLine();
                }

                var name = issue.Package_Name;
                if (!string.IsNullOrWhiteSpace(issue.PackageGroup_Name))
                    name = issue.PackageGroup_Name + "/" + issue.Package_Name;

                sb!.AppendLine($" * {IssueTypes.GetName(issue.IssueType_Code)}: {name} {issue.Issue_Sequence}");
            }

            // Sends the message for the last release, which no release change inside the loop
            // would trigger.
            await sendMessageAsync().ConfigureAwait(false);
        }

        public virtual void Log(IMessage message)
        {
            Logger.Log(message, LogTemplate);
        }
        /// <summary>
        /// Null means unknown. CheckMissingAsync treats only true as missing and ResolveIssuesAsync
        /// treats only false as resolved, so by default missing issues are neither created nor
        /// resolved.
        /// </summary>
        protected virtual bool? IsPackageMissing(PackageVersionId purl)
        {
            return null;
        }
        /// <summary>
        /// Null means unknown; only true creates a deprecated issue.
        /// </summary>
        protected virtual bool? IsPackageDeprecated(PackageVersionId purl)
        {
            return null;
        }
        /// <summary>
        /// Null means the license id is unknown. The license check then raises a license issue, and
        /// the resolve step treats it as not blocked.
        /// </summary>
        protected abstract ValueTask<ILicenses?> GetLicenseAsync(int licenseId);
        /// <summary>
        /// Returns the created issue rows; callers add them to newIssues, which drives resolution
        /// and email.
        /// </summary>
        protected virtual Task<IList<ProjectReleaseIssues_Extended>> CreateIssuesInDatabaseAsync(int? PackageVersion_Id, string IssueType_Code, int? Vulnerability_Id = null, int? MostRecent_PackageVersion_Id = null, int? License_Id = null)
        {
            return DB.Projects_CreateIssuesInActiveReleasesAsync(PackageVersion_Id, IssueType_Code, Vulnerability_Id, MostRecent_PackageVersion_Id, License_Id);
        }

        /// <summary>
        /// Returns true at the first always-blocked license; licenses that resolve to null are
        /// ignored.
        /// </summary>
        private async ValueTask<bool> HasUnacceptableLicenseAsync(IEnumerable<ILicenses> licenses)
        {
            foreach (ILicenses license in licenses)
            {
                if ((await this.GetLicenseAsync(license.License_Id).ConfigureAwait(false))?.AlwaysBlocked_Indicator == true)
                    return true;
            }

            return false;
        }
        private async ValueTask<bool> CheckMissingAsync(IPUrlTable23 package)
        {
            if (this.IsPackageMissing(package.GetPUrl()) == true)
            {
                var issues = await this.CreateIssuesInDatabaseAsync(package.PackageVersion_Id, "M");
                this.newIssues.AddRange(issues);
                return false;
            }

            return true;
        }
        private async Task CheckDeprecatedAsync(IPUrlTable23 package)
        {
            if (this.IsPackageDeprecated(package.GetPUrl()) == true)
            {
                this.newIssues.AddRange(await this.CreateIssuesInDatabaseAsync(package.PackageVersion_Id, "D").ConfigureAwait(false));
            }
        }
        /// <summary>
        /// For example, licenses A (known, allowed), B (unknown) and C (always-blocked) give one
        /// license issue without a license id and one with C's id. An empty sequence gives only the
        /// first kind. With several blocked licenses, the last one's id is used.
        /// </summary>
        private async Task CheckLicensesAsync(IPUrlTable23 package, IEnumerable<ILicenses> licenses)
        {
            var noLicense = true;
            var unknownLicense = false;
            int? unacceptableLicenseId = null;

            foreach (var license in licenses)
            {
                noLicense = false;

                var resolvedLicense = await this.GetLicenseAsync(license.License_Id).ConfigureAwait(false);
                if (resolvedLicense == null)
                {
                    unknownLicense = true;
                }
                else
                {
                    if (resolvedLicense.AlwaysBlocked_Indicator == true)
                        unacceptableLicenseId = license.License_Id;
                }
            }

            if (noLicense || unknownLicense)
                this.newIssues.AddRange(await this.CreateIssuesInDatabaseAsync(package.PackageVersion_Id, "L").ConfigureAwait(false));

            if (unacceptableLicenseId != null)
                this.newIssues.AddRange(await this.CreateIssuesInDatabaseAsync(package.PackageVersion_Id, "L", License_Id: unacceptableLicenseId).ConfigureAwait(false));
        }
        private async Task CheckVulnerabilitiesAsync(IPUrlTable23 package, IEnumerable<PackageVulnerabilities_Extended> vulnerabilities)
        {
            // Only the first vulnerability that qualifies produces an issue, so one call creates
            // at most one vulnerability issue per package.
            if (GetApplicableVulnerability(vulnerabilities) is int vulnId)
            {
                var issues = await CreateIssuesInDatabaseAsync(package.PackageVersion_Id, "V", vulnId).ConfigureAwait(false);
                this.newIssues.AddRange(issues);
            }
        }

        private static int? GetApplicableVulnerability(IEnumerable<PackageVulnerabilities_Extended> vulnerabilities)
        {
            foreach (var vuln in vulnerabilities)
            {
                if (IsVulnerabilityAnIssue(vuln))
                    return vuln.Vulnerability_Id;
            }

            return null;
        }
        /// <summary>
        /// An unassessed vulnerability is an issue unless configuration allows unassessed
        /// downloads. An assessed one counts for C only when its block flag is set, always for E
        /// and W, and never for any other code.
        /// </summary>
        private static bool IsVulnerabilityAnIssue(PackageVulnerabilities_Extended v)
        {
            if (!v.AssessmentType_Id.HasValue)
                return !AlreFenConfig.Feeds.AllowUnassessedVulnerabilityDownloads;

            switch (v.Severity_Code)
            {
                case "C":
                    return v.BlockDownload_Indicator == true;

                case "E":
                case "W":
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Value equality lets the HashSet match a newly built pair against the loaded ones.
        /// </summary>
        private readonly record struct ReleasePackage(int ProjectReleaseId, int PackageVersionId);
    }
}
