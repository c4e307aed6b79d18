/*
 * Analyzes one project release: loads its packages, licenses, vulnerabilities and existing issues
 * in one query, runs the creation checks for each package, resolves outdated issues, optionally
 * emails, and records when it was last analyzed. Issue creation here writes only to this release
 * and returns an empty list. Issues created during the run therefore never enter newIssues, so
 * ResolveIssuesAsync sees only the issues loaded up front.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using static Privobex.AlreFen.Data.DB;
using static Privobex.AlreFen.Data.Tables;
using Privobex.Data;
using System.Linq;
using static Privobex.AlreFen.Data.DB.Outputs;

namespace Privobex.AlreFen.Projects;

public sealed class SingleReleaseIssueChecker : IssueChecker
{
    /// <summary>
    /// Licenses of the release, one per id with the first row kept; IsPackageMissing and
    /// IsPackageDeprecated are not overridden, so missing and deprecated checks never fire.
    /// </summary>
    private readonly SortedList<int, PackageLicenses_Extended> licenses;
    private readonly int projectReleaseId;

    public SingleReleaseIssueChecker(int projectReleaseId, Projects_GetReleasePackagesWithDetails releaseDetails)
        : base(releaseDetails.ProjectReleaseIssues_Extended)
    {
        this.projectReleaseId = projectReleaseId;
        this.licenses = releaseDetails.PackageLicenses_Extended
            .GroupBy(l => l.License_Id)
            .Select(l => l.First())
            .ToSortedList(l => l.License_Id);
    }

    /// <summary>
    /// Answered from the release's own license rows. An id absent from them yields null and is
    /// counted as an unknown license.
    /// </summary>
    protected override ValueTask<ILicenses?> GetLicenseAsync(int licenseId)
    {
        if (this.licenses.TryGetValue(licenseId, out var license))
            return ValueTask.FromResult((ILicenses?)license);
        else
            return ValueTask.FromResult<ILicenses?>(null);
    }
    protected override async Task<IList<ProjectReleaseIssues_Extended>> CreateIssuesInDatabaseAsync(int? PackageVersion_Id, string IssueType_Code, int? Vulnerability_Id = null, int? MostRecent_PackageVersion_Id = null, int? License_Id = null)
    {
        await DB.Projects_CreateReleaseIssueAsync(this.projectReleaseId, IssueType_Code, PackageVersion_Id, Vulnerability_Id, MostRecent_PackageVersion_Id, License_Id).ConfigureAwait(false);
        return new List<ProjectReleaseIssues_Extended>();
    }

    public static async Task AnalyzeReleaseAsync(int projectReleaseId, bool sendEmail)
    {
        var releaseDetails = await DB.Projects_GetReleasePackagesWithDetailsAsync(projectReleaseId);

        // Both lookups are keyed by package version id; a package with no rows gets empty
        // sequences.
        var licensesByPackage = releaseDetails.PackageLicenses_Extended.ToLookup(l => l.PackageVersion_Id, l => (ILicenses)l);
        var vulnerabilitiesByPackage = releaseDetails.PackageVulnerabilities_Extended.ToLookup(l => l.PackageVersion_Id);

        var checker = new SingleReleaseIssueChecker(projectReleaseId, releaseDetails);

        foreach (var package in releaseDetails.ProjectReleasePackages_Extended)
        {
            await checker.CreateIssuesAsync(package, licensesByPackage[package.PackageVersion_Id], vulnerabilitiesByPackage[package.PackageVersion_Id]).ConfigureAwait(false);
        }

        await checker.ResolveIssuesAsync(licensesByPackage, vulnerabilitiesByPackage).ConfigureAwait(false);

        if (sendEmail)
        {
            await checker.SendEmailAsync().ConfigureAwait(false);
        }

        // Reached only after all earlier steps complete; an exception before it leaves the
        // timestamp unchanged.
        await DB.Projects_SetReleaseLastAnalyzedAsync(projectReleaseId).ConfigureAwait(false);
    }
}
