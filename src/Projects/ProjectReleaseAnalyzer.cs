/*
 * Analyzes one project release by loading its packages, licenses and vulnerabilities, building a
 * set of issue entries, storing them in the database and, on request, emailing the owners.
 * AnalyzeReleaseAsync builds the entries from the loaded rows. It checks per-feed settings through
 * the local hasFeedConfig, which loads and caches Feed objects via GetFeed. Packages with no feed
 * are resolved by a Maven artifact file lookup. The issue rows returned by the database, not the
 * local set, are grouped per release into message bodies by SendEmailAsync. Feeds cached during
 * analysis stay open until Dispose releases them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Privobex;
using Privobex.Data;
using Privobex.Diagnostics;
using static Privobex.AlreFen.Data.Domains;
using static Privobex.AlreFen.Data.Tables;
using static Privobex.AlreFen.Data.TableTypes;
using Privobex.AlreFen.Feeds;
using Privobex.Serialization;

namespace Privobex.AlreFen.Projects
{
    public sealed class ProjectReleaseAnalyzer : ILogSink, IDisposable
    {
        /// <summary>
        /// Feeds keyed by id, filled on demand by GetFeed and reused for every later lookup during
        /// the analyzer's lifetime.
        /// </summary>
        private readonly SortedList<int, Feed> feeds = new SortedList<int, Feed>();

        private bool disposed;

        public async Task AnalyzeReleaseAsync(int projectReleaseId, bool sendEmail = false, CancellationToken cancellationToken = default)
        {
            var (packages, managedLicenses, vulnerabilities) = await Data.DB.Projects_GetReleaseAnalyzerDataAsync(projectReleaseId);

            // A set of value-equal records, so identical entries found twice are stored once.
            var issues = new HashSet<PackageIssue>();
            // Maven packages without a feed; they become "M" entries only if no matching artifact
            // file is found later.
            var foreignMavenPackages = new HashSet<MavenPackage>();

            foreach (var p in packages)
            {
                if (p.Feed_Id == null)
                {
                    if (string.Equals(p.PackageType_Name, "maven", StringComparison.OrdinalIgnoreCase))
                        foreignMavenPackages.Add(new MavenPackage(p));
                    else
                        issues.Add(new PackageIssue("M", p.PackageVersion_Id));
                }

                // When the stored XML can't be deserialized, the deprecation check is skipped for
                // this package and nothing is reported for it.
                if (Persistence.TryDeserializeFromPersistedObjectXml(p.PackageData_Xml, out PackageData data, true))
                {
                    // A null Deprecation or Reasons makes the comparison false, so only a
                    // non-empty reasons array adds a "D" entry.
                    if (data.Deprecation?.Reasons?.Length > 0)
                        issues.Add(new PackageIssue("D", p.PackageVersion_Id));
                }

                // A package with no license row at all gets an "L" entry with no license id, which
                // stays distinct from the license-specific entries added below.
                if (!managedLicenses.Any(l => l.PackageVersion_Id == p.PackageVersion_Id))
                {
                    issues.Add(new PackageIssue("L", p.PackageVersion_Id));
                }
            }

            // add license problems
            foreach (var l in managedLicenses)
            {
                // only check license problems if it's not always allowed
                if (l.AlwaysAllowed_Indicator == YNIndicator.No)
                {
                    // only if licensing is enabled
                    if (hasFeedConfig(l.PackageVersion_Id, c => c.LicensesEnabled))
                    {
                        issues.Add(new PackageIssue("L", l.PackageVersion_Id, l.License_Id));
                    }
                }
            }

            // add vulnerability problems
            foreach (var v in vulnerabilities)
            {
                // only if enabled
                if (hasFeedConfig(v.PackageVersion_Id, c => c.VulnerabilitiesEnabled))
                {
                    // don't add if it's not blocked, it's assessed or unassessed is allowed, and it's not an Error/Warning
                    if (v.BlockDownload_Indicator != YNIndicator.Yes
                        && (v.AssessmentType_Id != null || AlreFenConfig.Feeds.AllowUnassessedVulnerabilityDownloads)
                        && v.Severity_Code is not "E" and not "W")
                    {
                        continue;
                    }

                    issues.Add(new PackageIssue("V", v.PackageVersion_Id, null, v.Vulnerability_Id));
                }
            }

            // All feedless Maven packages are looked up in one database call.
            if (foreignMavenPackages.Count > 0)
            {
                var mavenMatches = await Data.DB.MavenArtifacts_FindFilesAsync<MavenPackage>(foreignMavenPackages).ConfigureAwait(false);
                // Matches are wrapped as MavenPackage so ExceptWith compares them with Equals and
                // GetHashCode, which ignore PackageVersionId; what remains had no artifact file.
                foreignMavenPackages.ExceptWith(mavenMatches.Select(f => new MavenPackage(f)));
                foreach (var package in foreignMavenPackages)
                {
                    if (package.PackageVersionId != null)
                        issues.Add(new PackageIssue("M", package.PackageVersionId.GetValueOrDefault()));
                }
            }

            // The whole computed set is handed over at once, and the returned extended rows are
            // what the email step works with.
            var allIssues = await Data.DB.Projects_UpdateReleaseIssuesAsync(projectReleaseId, issues).ConfigureAwait(false);
            await Data.DB.Projects_SetReleaseLastAnalyzedAsync(projectReleaseId).ConfigureAwait(false);

            if (sendEmail && allIssues.Count > 0)
                await this.SendEmailAsync(allIssues, cancellationToken).ConfigureAwait(false);

            // True when any package row with this version id is in a feed whose config passes the
            // predicate. Rows without a feed are skipped, so feedless packages never get license
            // or vulnerability entries here. Each call scans all packages and may load a feed,
            // throwing if the feed id isn't found.
            bool hasFeedConfig(int packageId, Func<FeedConfig, bool> predicate)
            {
                foreach (var p in packages)
                {
                    if (p.PackageVersion_Id == packageId)
                    {
                        if (p.Feed_Id != null)
                        {
                            if (predicate(this.GetFeed(p.Feed_Id.GetValueOrDefault()).FeedConfig))
                                return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Sends one message per release, built from the unresolved rows that have an owner.
        /// </summary>
        private async Task SendEmailAsync(IEnumerable<ProjectReleaseIssues_Extended> newIssues, CancellationToken cancellationToken)
        {

            // Without SMTP configuration nothing is sent and no error is raised.
            if (!AlreFenConfig.Smtp.IsConfigured())
                return;

            StringBuilder sb = null;
            ProjectReleaseIssues_Extended current = null;

            // Sends the buffered body for current, then leaves an empty buffer for the next
            // release.
            async Task sendEmailAsync()
            {

                // On the first call both are null, so nothing is sent and only the buffer is
                // created.
                if (sb != null && current != null)
                {
                    try
                    {
                        using var client = AlreFenConfig.Smtp.CreateClient();
                        using var message = AlreFenConfig.Smtp.CreateMessage();
                        message.Subject = "Issues detected in " + current.Project_Name + " " + current.Version_Number;

                        // An SMTP-specific base URL takes precedence over the web one when given,
                        // and the trailing slash is trimmed before the path is appended.
                        var baseUrl = AH.CoalesceString(AlreFenConfig.Smtp.EmailBaseUrl, AlreFenConfig.Web.BaseUrl)?.TrimEnd('/');
                        if (!string.IsNullOrWhiteSpace(baseUrl))
                        {
                            sb.AppendLine();
                            sb.AppendLine($"To view issues, see {baseUrl}/projects/release/issues?projectReleaseId={current.ProjectRelease_Id}&resolved=Unresolved");
                        }

                        message.Body = sb.ToString();
                        message.To.Add(current.Project_Owner);

                        await client.SendMailAsync(message, cancellationToken).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged and swallowed, so later releases still get their
                        // messages.
                        this.LogError("Error sending email: " + ex.Message, ex);
                    }
                }

                if (sb == null)
                    sb = new StringBuilder();

                sb.Clear();
            }

            // Sorting by project name and version keeps each release's rows adjacent, so a change
            // of release id marks where one message ends.
            foreach (var issue in newIssues
                .Where(i => i.ResolvedOn_Date == null && !string.IsNullOrWhiteSpace(i.Project_Owner))
                .OrderBy(i => i.Project_Name)
                .ThenBy(i => i.Version_Number)
                .ThenBy(i => i.Issue_Sequence))
            {
                // current is null for the first row, so the first row always starts a new message.
                if (issue.ProjectRelease_Id != current?.ProjectRelease_Id)
                {
                    await sendEmailAsync().ConfigureAwait(false);
                    current = issue;
                    sb.AppendLine($"New issues were detected in Project {issue.Project_Name} Release {issue.Version_Number}:");
                    sb.AppendLine();
                }

                var packageName = issue.Package_Name;
                // For example, group "org.example" and name "lib" give "org.example/lib"; without
                // a group, only the name is shown.
                if (!string.IsNullOrWhiteSpace(issue.PackageGroup_Name))
                    packageName = issue.PackageGroup_Name + "/" + issue.Package_Name;

                sb.AppendLine($" * {IssueTypes.GetName(issue.IssueType_Code)}: {packageName} {issue.Issue_Sequence}");
            }

            // Flushes the last release, whose rows were never followed by a change of id.
            await sendEmailAsync().ConfigureAwait(false);
        }

        public void Dispose()
        {
            // The flag keeps a repeated Dispose from disposing the cached feeds twice.
            if (!this.disposed)
            {
                foreach (var feed in this.feeds.Values)
                    feed.Dispose();

                this.disposed = true;
            }
        }

        private Feed GetFeed(int feedId)
        {
            if (!this.feeds.TryGetValue(feedId, out var feed))
                this.feeds[feedId] = feed = Feed.GetFeed(feedId) ?? throw new ArgumentException($"Feed #{feedId} not found.");

            return feed;
        }

        public event EventHandler<LogMessageEventArgs> MessageLogged;
        /// <summary>
        /// Forwards each message as an event; with no subscribers the message is dropped.
        /// </summary>
        public void Log(IMessage message) => this.MessageLogged?.Invoke(this, new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData));

        /// <summary>
        /// Record equality compares all four values, which is what lets the HashSet drop repeated
        /// entries.
        /// </summary>
        private sealed record PackageIssue(string TypeCode, int PackageVersionId, int? LicenseId = null, int? VulnerabilityId = null) : IProjectReleaseIssueEntry
        {
            string IProjectReleaseIssueEntry.IssueType_Code => this.TypeCode;
            int IProjectReleaseIssueEntry.PackageVersion_Id => this.PackageVersionId;
            int? IProjectReleaseIssueEntry.License_Id => this.LicenseId;
            int? IProjectReleaseIssueEntry.Vulnerability_Id => this.VulnerabilityId;
        }

        /// <summary>
        /// Key for Maven artifact lookups; equality covers group, artifact, version and file type,
        /// case-insensitively.
        /// </summary>
        private sealed class MavenPackage : IEquatable<MavenPackage>, IMavenArtifactFileEntry
        {
            public MavenPackage(FeedProjectReleasePackages p)
            {
                // An empty group name is turned into null so it compares like a lookup result
                // without a group.
                this.GroupId = AH.NullIf(p.PackageGroup_Name, string.Empty);
                this.ArtifactId = p.Package_Name;
                this.Version = p.Package_Version;
                this.FileType = p.PackageType_Name;

                this.PackageVersionId = p.PackageVersion_Id;
            }
            /// <summary>
            /// Built from lookup results, so PackageVersionId stays null; such instances only serve
            /// for matching.
            /// </summary>
            public MavenPackage(MavenArtifactFiles_Names f)
            {
                this.GroupId = f.GroupId_Text;
                this.ArtifactId = f.ArtifactId_Text;
                this.Version = f.Version_Text;
                this.FileType = f.File_Type;
            }

            public string GroupId { get; }
            public string ArtifactId { get; }
            public string Version { get; }
            public string FileType { get; }
            public int? PackageVersionId { get; }

            string IMavenArtifactFileEntry.GroupId_Text => this.GroupId;
            string IMavenArtifactFileEntry.ArtifactId_Text => this.ArtifactId;
            string IMavenArtifactFileEntry.Version_Text => this.Version;

            /// <summary>
            /// The lookup gets the file type with a leading dot, e.g. "jar" becomes ".jar".
            /// </summary>
            string IMavenArtifactFileEntry.File_Type => "." + this.FileType;

            public bool Equals(MavenPackage other)
            {
                // No operator overload is declared, so this is a reference check and a shortcut
                // for the same instance.
                if (this == other)
                    return true;
                if (other == null)
                    return false;

                return string.Equals(this.GroupId, other.GroupId, StringComparison.OrdinalIgnoreCase) &&
                       string.Equals(this.ArtifactId, other.ArtifactId, StringComparison.OrdinalIgnoreCase) &&
                       string.Equals(this.Version, other.Version, StringComparison.OrdinalIgnoreCase) &&
                       string.Equals(this.FileType, other.FileType, StringComparison.OrdinalIgnoreCase);
            }

            public override bool Equals(object obj) => this.Equals(obj as MavenPackage);

            /// <summary>
            /// FileType is left out of the hash, which still keeps equal objects hashing alike;
            /// nulls become empty strings because the comparer's GetHashCode throws on null.
            /// </summary>
            public override int GetHashCode() => HashCode.Combine(System.StringComparer.OrdinalIgnoreCase.GetHashCode(this.GroupId ?? string.Empty), System.StringComparer.OrdinalIgnoreCase.GetHashCode(this.ArtifactId ?? string.Empty), System.StringComparer.OrdinalIgnoreCase.GetHashCode(this.Version ?? string.Empty));
        }
    }
}
