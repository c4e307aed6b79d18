/*
 * Evaluates a package version against the configured compliance policies and collects the outcome
 * in a ComplianceReport. Policies are loaded once from the database into a lazily cached list and
 * selected per feed or per project. The three public Analyze entry points differ only in which
 * metadata they pass to the shared Analyze routine. That routine merges exceptions, license rules,
 * vulnerability assessments, deprecation, unlisted and latest-patch rules across the ordered
 * policies, and feeds each verdict into the report. The report keeps the worst result seen and the
 * reasons behind it.
 */
using System.Data;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Domains;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Licenses;
using Privobex.AlreFen.Licensing;
using Privobex.AlreFen.RMetadata;
using Privobex.AlreFen.Vulnerabilities;
using Privobex.Serialization;

namespace Privobex.AlreFen.Policies;

/// <summary>
/// Static entry point for policy lookup and analysis; all state lives in the cached policy list,
/// which InvalidateCache drops so the next read reloads from the database.
/// </summary>
public static class PolicyMan
{
    /// <summary>
    /// Reading this triggers LoadPolicies on first use, or after InvalidateCache, and returns the
    /// cached list afterwards.
    /// </summary>
    public static IReadOnlyList<Policy> AllPolicies => policies.Value;

    /// <summary>
    /// A policy applies to a feed if it is Global, is named after the feed (case-insensitive), or
    /// is linked to it. Results are sorted by ascending evaluation priority and then by name.
    /// Analyze uses the same order, so later entries override earlier ones.
    /// </summary>
    public static IReadOnlyList<Policy> GetFeedPolicies(FeedId feedId) => AllPolicies
        .Where(p => p.IsGlobal() || string.Equals(feedId.Name, p.Name, StringComparison.OrdinalIgnoreCase) || p.Feeds.Any(f => f.Feed_Id == feedId))
        .OrderBy(p => p.GetEvaluationPriority())
        .ThenBy(p => p.Name)
        .ToList();

    /// <summary>
    /// A policy applies to a project when it is Global or lists the project id. The ordering
    /// matches GetFeedPolicies.
    /// </summary>
    public static IReadOnlyList<Policy> GetProjectPolicies(int projectId) => AllPolicies
        .Where(p => p.IsGlobal() || p.ProjectIds.Contains(projectId))
        .OrderBy(p => p.GetEvaluationPriority())
        .ThenBy(p => p.Name)
        .ToList();

    /// <summary>
    /// Only marks the cache stale. The next AllPolicies read reloads every policy, including feed
    /// and license lookups.
    /// </summary>
    public static void InvalidateCache() => policies.Invalidate();

    /// <summary>
    /// Uses the package's own PUrl and metadata. Because package is non-null here, the report is
    /// not flagged as missing AlreFen data.
    /// </summary>
    public static ComplianceReport AnalyzePackage(
        IEnumerable<Policy> policies,
        IStandardPackageMetadata package,
        IEnumerable<LicenseMan.FoundLicense>? foundLicenses,
        IEnumerable<VulnerabilityMan.PackageVulnerability>? vulns,
        int? projectId = null,
        Func<PackageVersion?>? getLatestPatchHandler = null,
        ILogSink? log = null
    ) => Analyze(policies, package, package.PUrl, null, foundLicenses, vulns, projectId, getLatestPatchHandler, log);

    /// <summary>
    /// Passes no package and no remote metadata. The report is therefore created with its
    /// not-in-AlreFen flag set, and deprecated/unlisted status comes out as known and clean (see
    /// the status lookups in Analyze).
    /// </summary>
    public static ComplianceReport AnalyzePurl(
        IEnumerable<Policy> policies,
        PackageVersionId purl,
        IEnumerable<LicenseMan.FoundLicense>? foundLicenses,
        IEnumerable<VulnerabilityMan.PackageVulnerability>? vulns,
        int? projectId = null,
        Func<PackageVersion?>? getLatestPatchHandler = null,
        ILogSink? log = null
    ) => Analyze(policies, null, purl, null, foundLicenses, vulns, projectId, getLatestPatchHandler, log);

    /// <summary>
    /// Remote metadata supplies the deprecated and listed flags when no local package exists. The
    /// report is not flagged as missing AlreFen data.
    /// </summary>
    public static ComplianceReport AnalyzeRemoteMetadata(
        IEnumerable<Policy> policies,
        PackageVersionId purl,
        RemotePackageMetadata remoteMetadata,
        IEnumerable<LicenseMan.FoundLicense>? foundLicenses,
        IEnumerable<VulnerabilityMan.PackageVulnerability>? vulns,
        int? projectId,
        Func<PackageVersion?>? getLatestPatchHandler,
        ILogSink? log
    ) => Analyze(policies, null, purl, remoteMetadata, foundLicenses, vulns, projectId, getLatestPatchHandler, log);

    /// <summary>
    /// Runs the rule stages in a fixed order: Basic-edition trimming, exceptions, licenses,
    /// vulnerabilities, deprecation, unlisted, and latest patch. Every stage except vulnerabilities
    /// can be switched off by an exemption flag gathered in the exceptions stage. Within a stage,
    /// policies are visited in priority order and the last one that defines a rule wins. Feed
    /// policies (priority 7) therefore override Global ones (priority 3).
    /// </summary>
    private static ComplianceReport Analyze(
        IEnumerable<Policy> policies,
        IStandardPackageMetadata? package,
        PackageVersionId purl,
        RemotePackageMetadata? remoteMetadata,
        IEnumerable<LicenseMan.FoundLicense>? foundLicenses,
        IEnumerable<VulnerabilityMan.PackageVulnerability>? vulns,
        int? projectId,
        Func<PackageVersion?>? getLatestPatchHandler,
        ILogSink? log
    )
    {
        // Read once so every edition check below sees the same value.
        var isBasicEdition = !LicensingInformation.IsEnterpriseEdition;

        // Re-sorts the caller's policies so the last-wins loops below depend on priority and not
        // on input order. The copy is a List so the Basic trimming can remove entries from it.
        var appliedPolicies = policies.OrderBy(p => p.GetEvaluationPriority()).ThenBy(p => p.Name).ToList();

        // if Basic edition, confirm there is only one shared policy being used and remove the rest
        if (isBasicEdition)
        {
            // Only shared policies are limited. Global and feed-named policies always stay. The
            // one kept is the first by priority and then name; for example, shared policies with
            // priorities 2 and 5 keep the priority-2 one.
            if (appliedPolicies.Where(i => i.IsShared()).Count() > 1)
            {
                var toRemove = appliedPolicies.Where(i => i.IsShared()).Skip(1).ToList();
                log.LogWarning("AlreFen Basic only supports one shared policy, ignoring policies: " + string.Join(", ", toRemove.Select(p => p.Name)));

                foreach (var badPolicy in toRemove)
                    appliedPolicies.Remove(badPolicy);
            }
        }

        // The order is only logged when it can matter, that is, with two or more policies.
        if (appliedPolicies.Count > 1)
        {
            log.LogDebug("Policies rules will be applied in following order: " + string.Join(", ", appliedPolicies.Select(p => p.Name)));
        }

        // A report built from only a purl has no package status to go on. It marks itself as not
        // in AlreFen, which turns Noncompliant status results into Inconclusive.
        var report = new ComplianceReport(package == null && remoteMetadata == null);

        // Flags are OR-ed together from every matching exception across all policies. Once set, a
        // flag skips its stage no matter which policy granted it.
        var exemptions = PolicyRuleExemptions.None;

        // check for exceptions
        if (appliedPolicies.SelectMany(p => p.Exceptions).Any())
        {
            log.LogDebug("Checking exemptions...");

            foreach (var appliedPolicy in appliedPolicies)
            {
                // if Basic edition, only 3 exceptions are supported per policy
                var maxExcceptions = isBasicEdition ? 3 : int.MaxValue;
                // The counter is reset for each policy and decremented before any match test. In
                // Basic, a policy's fourth and later exceptions are ignored even if earlier ones
                // did not match: the counter goes 3, 2, 1, 0 and then -1 on the fourth.
                foreach (var exception in appliedPolicy.Exceptions)
                {
                    if (--maxExcceptions < 0)
                    {
                        log.LogWarning($"AlreFen Basic only supports three exceptions per policy; ignoring: {exception.PackageNameFilter}");
                        continue;
                    }

                    // Matching uses the purl name and group. The version and expiry tests below
                    // are only reached for name matches.
                    if (!exception.MatchesName(purl.Name.Name, purl.Name.Group))
                        continue;

                    log.LogDebug($"Exception on \"{appliedPolicy.Name}\" policy has matching name: {exception.PackageNameFilter}");

                    if (!string.IsNullOrEmpty(exception.VersionFilter))
                    {
                        // A version filter needs a parsed version. If the purl version cannot be
                        // parsed, the exception is skipped instead of being applied.
                        if (purl.ToVersion() is not PackageVersion version)
                        {
                            log.LogDebug($"The version \"{purl.Version}\" cannot be parsed to determine if it matches the filter: {exception.VersionFilter}");
                            continue;
                        }

                        if (!exception.MatchesVersion(version))
                        {
                            log.LogDebug($"Package version {version} does not match range expression: {exception.VersionFilter}");
                            continue;
                        }

                        log.LogDebug($"Version {purl.Version} matches range expression: {exception.VersionFilter}");
                    }

                    // Expiry is compared against UTC now. An exception expiring exactly now
                    // already counts as expired.
                    if (exception.ExpirationDate is DateTime exceptionExpires && exceptionExpires <= DateTime.UtcNow)
                    {
                        log.LogDebug($"However, it expired on {exception.ExpirationDate.Value.ToShortDateString()} and will not be used.");
                        continue;
                    }

                    // A matching exception with null exemptions contributes nothing but is not an
                    // error.
                    exemptions |= exception.Exemptions ?? PolicyRuleExemptions.None;
                }
            }

            if (exemptions != PolicyRuleExemptions.None)
                log.LogInformation($"Package has an exception, which will skip evaluation of: {exemptions}");
        }

        // check for license rule
        if (!exemptions.HasFlag(PolicyRuleExemptions.Licenses) && foundLicenses != null)
        {
            log.LogDebug("Beginning license rule analysis...");

            // Built-in defaults apply when no policy sets these: a package with no detected
            // license warns, and a license that no policy mentions is compliant.
            var defaultUndetectableLicense = PolicyRule.Warn;
            var defaultUnspecifiedLicense = PolicyRule.Compliant;

            // Last wins: the highest-priority policy that sets a default replaces the values from
            // earlier ones.
            foreach (var policy in appliedPolicies)
            {
                if (policy.OtherRules.UndectableLicense is PolicyRule undetectableLicense)
                {
                    defaultUndetectableLicense = undetectableLicense;
                    log.LogDebug($"Policy \"{policy.Name}\" specified undectableLicense={defaultUndetectableLicense}");
                }

                if (policy.OtherRules.UnspecifiedLicense is PolicyRule unspecifiedLicense)
                {
                    defaultUnspecifiedLicense = unspecifiedLicense;
                    log.LogDebug($"Policy \"{policy.Name}\" specified unspecifiedLicense={defaultUnspecifiedLicense}");
                }
            }

            log.LogDebug($"Default rules: undectableLicense={defaultUndetectableLicense}, unspecifiedLicense={defaultUnspecifiedLicense}");

            // With no licenses found, the undetectable rule is applied. The per-license loop below
            // then produces an empty result list.
            if (!foundLicenses.Any())
            {
                if (package == null && purl.Name.FeedType != FeedType.Maven)
                    log.LogWarning("The package is not cached or local to any feed; without package metadata, license detection is limited.");

                log.LogDebug($"No licenses detected on package; applying undectableLicense rule ({defaultUndetectableLicense})");

                // Only Warn and worse are recorded. A Compliant undetectable rule leaves the
                // report untouched.
                if (defaultUndetectableLicense > PolicyRule.Compliant)
                    report.SetUndetectableLicense(defaultUndetectableLicense);
            }

            // Each found license gets one merged rule, kept with the license so the report can
            // list it.
            var results = new List<(PolicyRule rule, LicenseMan.FoundLicense lic)>();

            foreach (var lic in foundLicenses)
            {
                PolicyRule? overallLicenseResult = null;

                log.LogDebug("Checking " + lic.Definition.Code + " against rules...");

                // The last policy that names this license decides. For example, Global
                // Noncompliant followed by a feed policy Compliant gives Compliant.
                foreach (var policy in appliedPolicies)
                {
                    var licenseRule = policy.LicenseRules.FirstOrDefault(l => l.License.Id == lic.Definition.Id);
                    if (licenseRule != null)
                    {
                        log.LogDebug($"Policy \"{policy.Name}\" considers license {licenseRule.Rule}");
                        overallLicenseResult = licenseRule.Rule;
                    }
                }

                // No policy named the license, so the merged unspecified-license default applies.
                if (overallLicenseResult == null)
                {
                    log.LogDebug($"No matching license rules; applying unspecifiedLicense rule ({defaultUnspecifiedLicense})");
                    overallLicenseResult = defaultUnspecifiedLicense;
                }

                results.Add((overallLicenseResult.Value, lic));
            } // end of each found license

            // A license problem is reported only when every found license is worse than Compliant.
            // For example, MIT Compliant plus GPL Noncompliant records nothing, because one
            // acceptable license is enough. An empty list passes All, but the loop then adds
            // nothing.
            if (results.All(l => l.rule > PolicyRule.Compliant))
            {
                foreach (var res in results)
                    report.SetUnacceptableLicense(res.rule, res.lic);
            }

            log.LogDebug("License rule analysis complete.");
        } // end of license rule analysis

        // check for vulnerabilities
        if (vulns != null && vulns.Any())
        {
            log.LogDebug($"Package has {vulns.Count()} vulnerabilities.");
            log.LogDebug("Beginning vulnerability rule analysis...");
            // Unlike licenses, each vulnerability is judged and reported on its own. One bad
            // vulnerability is enough to raise the report.
            foreach (var foundVuln in vulns)
            {
                PolicyRule? overallVulnResult = null;

                log.LogDebug("Checking " + foundVuln.VulnerabilityInfo.PgvdId_Text + " against rules...");

                // An assessment made for the current project takes precedence over policy-scoped
                // and unscoped assessments for every policy below.
                PgvdAssessments_Extended? projAssessmentInfo = projectId != null ? foundVuln.AssessmentsInfos.FirstOrDefault(a => projectId == a.Project_Id) : null;
                // An expired project assessment is dropped so that policy-level or unscoped
                // assessments are considered instead.
                if (projAssessmentInfo?.Expiry_Date is DateTime projectAssessmentExpired && projectAssessmentExpired <= DateTime.UtcNow)
                {
                    log.LogDebug($"The project-level {projAssessmentInfo.AssessmentType_Name} assessment expired on {projAssessmentInfo.Expiry_Date} and will be ignored.");
                    projAssessmentInfo = null;
                }

                // Last wins across policies, as with licenses. A later policy's unassessed or
                // assessment-type rule replaces the earlier result.
                foreach (var policy in appliedPolicies)
                {
                    // When no project assessment is pinned, expired assessments are filtered out.
                    // Descending Policy_Id puts nulls last, so an assessment tied to this policy
                    // is chosen over an unscoped one (no policy, no project). Assessments for
                    // other policies or projects never match.
                    var scopedAssessmentInfo = projAssessmentInfo
                        ?? foundVuln.AssessmentsInfos
                        .Where(ass =>
                        {
                            if (ass.Expiry_Date != null && ass.Expiry_Date <= DateTime.UtcNow)
                            {
                                log.LogDebug($"The {ass.AssessmentType_Name} assessment expired on {ass.Expiry_Date} and will be ignored.");
                                return false;
                            }

                            return true;
                        })
                        .OrderByDescending(a => a.Policy_Id)
                        .FirstOrDefault(a =>
                            ((a.Policy_Id != null && a.Policy_Id == policy.Id) ||
                            (a.Policy_Id == null && a.Project_Id == null))
                        );

                    // An unassessed vulnerability takes the policy's UnassessedVulnerability rule
                    // when one is defined. Otherwise it falls through to the assessment-type
                    // lookup and possibly the severity default.
                    if (scopedAssessmentInfo?.AssessmentType_Id == null)
                    {
                        if (policy.OtherRules.UnassessedVulnerability is PolicyRule unassessedPolicyRule)
                        {
                            overallVulnResult = policy.OtherRules.UnassessedVulnerability;
                            log.LogDebug($"Policy \"{policy.Name}\" considers Unassessed {overallVulnResult}");
                            continue;
                        }
                    }

                    // Looks up the policy's rule for the chosen assessment's type.
                    var securityRule = policy.AssessmentTypeRules.FirstOrDefault(a => a.AssessmentType.AssessmentType_Id == scopedAssessmentInfo?.AssessmentType_Id);
                    if (securityRule != null)
                    {
                        log.LogDebug($"Policy \"{policy.Name}\" considers {securityRule.AssessmentType.AssessmentType_Name} {securityRule.Rule}");
                        overallVulnResult = securityRule.Rule;
                        // Once a policy's rule matches, that assessment is pinned. Later policies
                        // reuse it instead of searching for their own scoped one, and the
                        // critical-severity default below reads its block-download flag.
                        projAssessmentInfo = scopedAssessmentInfo;
                    }
                }

                // No policy had an applicable rule, so the result falls back to a severity-based
                // default.
                if (overallVulnResult == null)
                {
                    // The mapping is taken directly from the switch. "C" is Noncompliant only when
                    // the pinned assessment, or failing that the vulnerability itself, says to
                    // block downloads; otherwise it is Warn. Unknown codes are Compliant.
                    var defaultPolicyResult = foundVuln.VulnerabilityInfo.Severity_Code switch
                    {
                        "N" => PolicyRule.Compliant,
                        "W" => PolicyRule.Warn,
                        "E" => PolicyRule.Noncompliant,
                        "C" when (projAssessmentInfo?.BlockDownload_Indicator ?? foundVuln.VulnerabilityInfo.BlockDownload_Indicator) == YNIndicator.Yes => PolicyRule.Noncompliant,
                        "C" => PolicyRule.Warn,
                        _ => PolicyRule.Compliant
                    };

                    log.LogDebug($"No vulnerability rule specified; applying default rule ({defaultPolicyResult}) for severity.");

                    overallVulnResult = defaultPolicyResult;
                }

                // Compliant vulnerabilities are not stored, so the report lists only
                // vulnerabilities that raised it.
                if (overallVulnResult > PolicyRule.Compliant)
                {
                    report.SetVulnerability(overallVulnResult.Value, foundVuln);
                }
            }

            log.LogDebug("Vulnerability assessment rule analysis complete.");
        } // end of vulnerabilities rule analysis

        // check for other rules - Deprecation, Unlisted, and Overconsumption
        bool? deprecated = package is IStandardServerPackageMetadata serverPackage ? serverPackage.Deprecated : remoteMetadata?.Deprecated == true;
        // Server metadata supplies both flags directly. Without it, remote metadata is used. When
        // remote metadata is absent, deprecated becomes false and listed becomes true, so null can
        // only come from the server package's own value.
        bool? listed = package is IStandardServerPackageMetadata listedPackage ? listedPackage.Listed : remoteMetadata?.Listed != false;

        // check deprecated rule
        if (!exemptions.HasFlag(PolicyRuleExemptions.Deprecation))
        {
            // An unknown status (null) is evaluated as if deprecated. The report then turns a
            // Noncompliant result into Inconclusive when the package is not in AlreFen.
            if (deprecated == true || deprecated == null)
            {
                // The Maven check only changes logging here. The rule is still merged, and the
                // Maven guard further down is what keeps it out of the report.
                if (purl.Name.FeedType == FeedType.Maven)
                {
                    log.LogDebug("Maven feeds do not support deprecation, so this rule will be ignored.");
                }
                else
                {
                    if (deprecated == null)
                        log.LogWarning("The package is not cached or local to any feed; cannot determine if Deprecated.");
                    else
                        log.LogDebug("Package is deprecated.");
                }

                // get the Active rule of all the policies
                PolicyRule? overallDeprecationResult = null;
                // Last defined Deprecated rule wins, in priority order.
                foreach (var policy in appliedPolicies)
                {
                    if (policy.OtherRules.Deprecated != null)
                    {
                        overallDeprecationResult = policy.OtherRules.Deprecated;
                        log.LogDebug($"Policy \"{policy.Name}\" considers deprecation {overallDeprecationResult}");
                    }
                }

                // Without any policy rule, a deprecated or unknown-status package warns.
                if (overallDeprecationResult == null)
                {
                    log.LogDebug($"No policies define a deprecation rule, so default {PolicyRule.Warn} will be used.");
                    overallDeprecationResult = PolicyRule.Warn;
                }

                // Maven packages never get a deprecation result, whatever the policies say.
                if (overallDeprecationResult > PolicyRule.Compliant)
                {
                    if (purl.Name.FeedType != FeedType.Maven)
                        report.SetDeprecated(overallDeprecationResult.Value);
                }
            }
        }

        // check unlisted rule
        if (!exemptions.HasFlag(PolicyRuleExemptions.Unlisted))
        {
            // !listed == true is true only when listed is false, since !null is null. The explicit
            // null test adds the unknown case, so unlisted and unknown are both evaluated.
            if (!listed == true || listed == null)
            {
                if (purl.Name.FeedType == FeedType.Maven)
                {
                    log.LogDebug("Maven feeds do not support Unlisted, so this rule will be ignored.");
                }
                else
                {
                    if (listed == null)
                        log.LogWarning("The package is not cached or local to any feed; cannot determine if Unlisted.");
                    else
                        log.LogDebug("Package is Unlisted.");
                }

                // get the Active rule of all the policies
                PolicyRule? overallUnlistedResult = null;
                // Last defined Unlisted rule wins, in priority order.
                foreach (var policy in appliedPolicies)
                {
                    if (policy.OtherRules.Unlisted != null)
                    {
                        overallUnlistedResult = policy.OtherRules.Unlisted;
                        log.LogDebug($"Policy \"{policy.Name}\" considers unlisted {overallUnlistedResult}");
                    }
                }

                if (overallUnlistedResult == null)
                {
                    log.LogDebug($"No policies define an unlisted rule, so default {PolicyRule.Warn} will be used.");
                    overallUnlistedResult = PolicyRule.Warn;
                }

                // As with deprecation, Maven packages are excluded from the report here.
                if (overallUnlistedResult > PolicyRule.Compliant)
                {
                    if (purl.Name.FeedType != FeedType.Maven)
                        report.SetUnlisted(overallUnlistedResult.Value);
                }
            }
        }

        // check overconsuming rule
        if (getLatestPatchHandler != null)
        {
            // The handler may be costly, so it is only invoked after the exemption and rule checks
            // show a result is possible.
            if (!exemptions.HasFlag(PolicyRuleExemptions.LatestPatch))
            {
                PolicyRule? overallRule = null;
                // Last defined LatestPatch rule wins. If no policy defines one, the check is
                // skipped entirely.
                foreach (var policy in appliedPolicies)
                {
                    if (policy.OtherRules.LatestPatch != null)
                    {
                        overallRule = policy.OtherRules.LatestPatch;
                        log.LogDebug($"Policy \"{policy.Name}\" considers LatestPatch {overallRule}");
                    }
                }

                if (overallRule == null)
                {
                    log.LogDebug($"No policies define a latest patch, so latest patch will not be checked.");
                }
                else
                {
                    log.LogDebug("Checking if Latest Patch Version...");

                    // Basic still performs the lookup and logs the outcome but never changes the
                    // report.
                    if (isBasicEdition)
                        log.LogWarning("AlreFen Basic does not support the Latest Patch Version rule. Instead of setting a compliance result, it will just be logged here.");

                    var latestPatch = getLatestPatchHandler();
                    // The purl version is parsed with the latest patch's own parser so both sides
                    // compare in the same scheme. A null handler result counts as already being
                    // the latest.
                    if (latestPatch != null && latestPatch > latestPatch.ParseOther(purl.Version))
                    {
                        log.LogWarning($"A new patch version ({latestPatch}) is available.");

                        if (!isBasicEdition)
                            report.SetLatestPatch(overallRule.Value, latestPatch);
                    }
                    else
                    {
                        log.LogDebug("Version " + purl.Version + " is the latest available patch.");
                    }

                }
            }
        }

        return report;
    }

    /// <summary>
    /// Gives a license's verdict across all cached policies, with no feed or project context.
    /// "Always" means a single Global policy decides it unconditionally; otherwise the verdict is
    /// "Conditionally" the worst-looking non-compliant value found.
    /// </summary>
    public static (PolicyRule compliance, string description) AnalyzeLicense(int licenseId)
    {
        // get all policies
        var appliedPolicies = AllPolicies.Select(p => p).OrderBy(p => p.GetEvaluationPriority()).ThenBy(p => p.Name).ToList();

        var overallResult = Privobex.AlreFen.Policies.PolicyRule.Compliant;

        // Fast path: when the only policy is Global, its explicit rule, then its unspecified
        // default, then Compliant decides.
        if (appliedPolicies.Count == 1)
        {
            Policy onlyPolicy = appliedPolicies[0];
            if (onlyPolicy.IsGlobal())
            {
                var globalLicenseRule = onlyPolicy.LicenseRules.FirstOrDefault(r => r.License.Id == licenseId);
                overallResult = globalLicenseRule?.Rule ?? onlyPolicy.OtherRules.UnspecifiedLicense ?? PolicyRule.Compliant;
                return (overallResult, "Always " + overallResult);
            }
        }

        // found license will either be a specific or unspecified rule
        foreach (var policy in appliedPolicies)
        {
            // Each policy's fallback for a license it does not name. Unlike Analyze, the value is
            // not merged across policies.
            var defaultPolicyResult = policy.OtherRules.UnspecifiedLicense ?? PolicyRule.Compliant;

            var licenseRule = policy.LicenseRules.FirstOrDefault(l => l.License.Id == licenseId);
            var policyResultForLicense = licenseRule?.Rule;

            // An explicit Compliant rule never lowers a result that an earlier policy raised. Only
            // non-Compliant rules replace it, so the overall value only moves among non-Compliant
            // outcomes once raised.
            if (policyResultForLicense != null)
            {
                if (policyResultForLicense != PolicyRule.Compliant && overallResult != policyResultForLicense)
                {
                    overallResult = policyResultForLicense.Value;
                }
            }
            else if (defaultPolicyResult != PolicyRule.Compliant)
            {
                // A policy without an explicit rule still contributes its non-Compliant
                // unspecified default. For example, Global with no rule and a default of Warn
                // gives Warn.
                overallResult = defaultPolicyResult;
            }

            // Noncompliant is final, so later policies are not visited.
            if (overallResult == PolicyRule.Noncompliant)
                break;
        }

        return (overallResult, "Conditionally " + overallResult);
    }

    /// <summary>
    /// Builds every Policy from a single bulk query, joining child rows to their policy in memory
    /// by Policy_Id.
    /// </summary>
    private static IReadOnlyList<Policy> LoadPolicies()
    {
        var allData = DB.Policies_GetAllPolicyData();

        // Feeds missing from FeedCache, licenses unknown to LicenseMan, and assessment types not
        // in the lookup are silently dropped. Their rules therefore disappear instead of failing
        // the load.
        return (from p in allData.Policies
                let assTypes = DB.AssessmentTypes_GetAssessmentTypes().ToDictionary(k => k.AssessmentType_Id)
                let feeds = from fp in allData.FeedPolicies
                            where fp.Policy_Id == p.Policy_Id
                            let feed = FeedCache.GetFeed(fp.Feed_Id)
                            where feed != null
                            select feed
                let projectIds = from proj in allData.ProjectPolicies
                                 where proj.Policy_Id == p.Policy_Id
                                 select proj.Project_Id
                let licenseRules = from l in allData.PolicyLicenseRules
                                   where l.Policy_Id == p.Policy_Id
                                   let lic = LicenseMan.GetLicenseDefinition(l.License_Id)
                                   where lic != null
                                   select new LicenseRule(lic, PolicyRules.ToPolicyRule(l.Rule_Code))
                let assTypeRules = from a in allData.PolicyAssessmentTypeRules
                                   where a.Policy_Id == p.Policy_Id
                                   where assTypes.ContainsKey(a.AssessmentType_Id)
                                   select new AssessmentTypeRule(assTypes[a.AssessmentType_Id], PolicyRules.ToPolicyRule(a.Rule_Code))
                let exceptions = from e in allData.PolicyExceptions
                                 where e.Policy_Id == p.Policy_Id
                                 select e
                let otherRules = (p.OtherRules_Configuration == null) ? new PolicyOtherRules() : Persistence.DeserializeFromPersistedObjectXml<PolicyOtherRules>(p.OtherRules_Configuration, true)
                select new Policy
                {
                    // Lists are materialized here so the cached policies do not re-run the queries
                    // or lookups on each access.
                    Id = p.Policy_Id,
                    Name = p.Policy_Name,
                    PriorityOverrideCode = p.PriorityOverride_Code,
                    LicenseRules = licenseRules.ToList(),
                    AssessmentTypeRules = assTypeRules.ToList(),
                    OtherRules = otherRules,
                    Feeds = feeds.ToList(),
                    ProjectIds = projectIds.ToList(),
                    Exceptions = exceptions.Select(e => new PolicyException(e)).ToList()
                }).ToList();
    }

    /// <summary>
    /// The loader is passed as a delegate, so no database work happens until AllPolicies is first
    /// read.
    /// </summary>
    private static readonly LazyCached<IReadOnlyList<Policy>> policies = new(LoadPolicies);

    /// <summary>
    /// Immutable snapshot of one policy row and its rules. Its kind (Global, feed, or shared) is
    /// derived from the name, not stored.
    /// </summary>
    public sealed class Policy
    {
        public required int Id { get; init; }
        public required string Name { get; init; }
        public required string PriorityOverrideCode { get; init; }
        public required IReadOnlyList<LicenseRule> LicenseRules { get; init; }
        public required IReadOnlyList<AssessmentTypeRule> AssessmentTypeRules { get; init; }
        public required PolicyOtherRules OtherRules { get; init; }
        public required IReadOnlyList<Data.Tables.Feeds> Feeds { get; init; }
        public required IReadOnlyList<int> ProjectIds { get; init; }
        public required IReadOnlyList<PolicyException> Exceptions { get; init; }

        /// <summary>
        /// Global is recognized only by its name, case-insensitive.
        /// </summary>
        public bool IsGlobal() => string.Equals(this.Name, "Global", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// A policy counts as a feed policy when a cached feed has the same name. This is checked
        /// against FeedCache on every call.
        /// </summary>
        public bool IsFeed() => FeedCache.GetFeed(new FeedId(Name)) != null;

        /// <summary>
        /// Shared means any policy that is neither Global nor named after a feed. Only these are
        /// limited in Basic edition.
        /// </summary>
        public bool IsShared() => !IsGlobal() && !IsFeed();

        /// <summary>
        /// True when the policy has no rules of any kind and no exceptions.
        /// </summary>
        public bool IsEmpty() => this.AssessmentTypeRules.Count == 0 && this.Exceptions.Count == 0 && this.LicenseRules.Count == 0 && this.OtherRules.AllNull;

        /// <summary>
        /// Lower numbers are evaluated first and so lose in last-wins merges. Global is fixed at 3
        /// and feed policies at 7, which override shared ones. Shared policies use a numeric
        /// override code or 5, so an override of 8 beats a feed policy.
        /// </summary>
        public int GetEvaluationPriority()
        {
            if (IsGlobal())
                return 3;

            if (IsFeed())
                return 7;

            if (int.TryParse(this.PriorityOverrideCode, out int priority))
                return priority;
            else
                return 5;
        }
    }

    /// <summary>
    /// Pairs a license definition with the verdict a policy assigns to it.
    /// </summary>
    public sealed record LicenseRule(LicenseMan.LicenseDefinition License, PolicyRule Rule);

    /// <summary>
    /// Pairs an assessment type with the verdict a policy assigns to vulnerabilities assessed as
    /// that type.
    /// </summary>
    public sealed record AssessmentTypeRule(AssessmentTypes AssessmentType, PolicyRule Rule);

    /// <summary>
    /// Accumulates all AlreFen Noncompliance rules triggered as package analysis proceeds.
    /// </summary>
    public sealed class ComplianceReport(bool packageNotInAlreFen)
    {
        /// <summary>
        /// Warn and Noncompliant items are kept apart so the getters can return the ones matching
        /// the final overall result.
        /// </summary>
        private readonly List<Vulnerabilities.VulnerabilityMan.Vulnerability> warnVulnerabilities = [];
        private readonly List<Vulnerabilities.VulnerabilityMan.Vulnerability> nonVulnerabilities = [];
        private readonly List<LicenseMan.FoundLicense> warnLicenses = [];
        private readonly List<LicenseMan.FoundLicense> nonLicenses = [];

        /// <summary>
        /// Set when only a purl was analyzed. It turns Noncompliant status verdicts into
        /// Inconclusive and merges the status reasons into one.
        /// </summary>
        private bool packageNotInAlreFen = packageNotInAlreFen;
        /// <summary>
        /// Each result only ever rises. PolicyRule values are cast to ComplianceAnalysisResult by
        /// number, so both enums must keep matching values.
        /// </summary>
        private ComplianceAnalysisResult overallResult;
        private ComplianceAnalysisResult deprecated;
        private ComplianceAnalysisResult unlisted;
        private ComplianceAnalysisResult undetectableLicense;
        private ComplianceAnalysisResult latestPatch;
        private PackageVersion? newerPatchVersion;

        /// <summary>
        /// The overall result considering license, vulnerabilities, deprecation, ect... rules.
        /// </summary>
        public ComplianceAnalysisResult AnalysisResult => this.overallResult;

        /// <summary>
        /// Returns <see cref="AnalysisResult"/> as a PackageAnalysisResults code.
        /// </summary>
        [Obsolete("DO NOT USE: This is only needed during the transition of the Complaince rules logic.", false)]
        public string AnalysisResultCode => PackageAnalysisResults.GetValue(this.overallResult);

        /// <summary>
        /// Gets the licenses currently determined to be <see cref="AnalysisResult"/> condition.
        /// </summary>
        public IReadOnlyList<LicenseMan.FoundLicense> GetUnacceptableLicenses()
        {
            // Returns only the list matching the overall result. If the overall result is
            // Noncompliant because of deprecation, licenses that only warned are not returned.
            return this.overallResult switch
            {
                ComplianceAnalysisResult.Warn => this.warnLicenses,
                ComplianceAnalysisResult.Noncompliant => this.nonLicenses,
                _ => []
            };
        }

        /// <summary>
        /// Same selection rule as GetUnacceptableLicenses. An Inconclusive or Compliant result
        /// yields an empty list.
        /// </summary>
        public IReadOnlyList<Vulnerabilities.VulnerabilityMan.Vulnerability> GetVulnerabilities() => this.overallResult switch
        {
            ComplianceAnalysisResult.Warn => this.warnVulnerabilities,
            ComplianceAnalysisResult.Noncompliant => this.nonVulnerabilities,
            _ => [],
        };

        /// <summary>
        /// One plain-text string per reason. A compliant report yields nothing.
        /// </summary>
        public IEnumerable<string> GetNoncomplianceIssuesDescriptions()
        {
            if (this.overallResult == ComplianceAnalysisResult.Compliant)
                yield break;

            // Each reason is an array of text and highlight parts that RichDescription appends in
            // sequence.
            foreach (object[] d in getReasons())
            {
                var description = new RichDescription();
                description.AppendContent(d);
                yield return description.ToString();
            }
        }

        /// <summary>
        /// The summary always names the overall result. The details join every reason with commas
        /// after "because of" and end with a period even when no reason was recorded.
        /// </summary>
        public ExtendedRichDescription GetComplianceIssuesDescription()
        {
            var summaryDescription = new RichDescription("This package analysis resulted in a ", new Hilite(this.overallResult.ToString()), " result");

            if (this.overallResult == ComplianceAnalysisResult.Compliant)
                return new ExtendedRichDescription(summaryDescription);

            var descriptionDetails = new RichDescription();
            // Materialized because the count and the indexed loop need a list.
            var cause = getReasons().ToList();
            if (cause.Count > 0)
            {
                descriptionDetails.AppendContent(" because of ");
                for (int i = 0; i < cause.Count; i++)
                {
                    if (i > 0)
                        descriptionDetails.AppendContent(", ");
                    descriptionDetails.AppendContent(cause[i]);
                }
            }
            descriptionDetails.AppendContent(".");

            return new ExtendedRichDescription(summaryDescription, descriptionDetails);
        }

        /// <summary>
        /// Reasons are listed in a fixed order: vulnerabilities, licenses, status, latest patch,
        /// and undetectable license. Vulnerabilities and licenses are filtered to the overall
        /// level; the other reasons appear at any raised level.
        /// </summary>
        private IEnumerable<object[]> getReasons()
        {
            foreach (Vulnerabilities.VulnerabilityMan.Vulnerability a in GetVulnerabilities())
                yield return ["Vulnerability (", new Hilite(a.PgvdId), ")"];

            foreach (var l in GetUnacceptableLicenses())
                yield return ["Unacceptable License (", new Hilite(l.Definition.Code), ")"];

            if (this.packageNotInAlreFen)
            {
                // Without AlreFen metadata, unlisted and deprecated are not reported separately.
                // Either one yields a single unknown-status reason.
                if ((int)this.unlisted > 0 || (int)this.deprecated > 0)
                    yield return ["Package Status (Unlisted, Deprecated) is unknown"];
            }
            else
            {
                // With AlreFen metadata, each status gets its own reason.
                if ((int)this.unlisted > 0)
                    yield return ["Package Status is Unlisted"];
                if ((int)this.deprecated > 0)
                    yield return ["Package Status is Deprecated"];
            }

            // newerPatchVersion is set together with latestPatch, so the message has a version
            // whenever this reason appears.
            if ((int)this.latestPatch > 0)
                yield return [$"Newer patch version ({this.newerPatchVersion}) is Available"];

            if ((int)this.undetectableLicense > 0)
                yield return ["No license detected"];
        }

        /// <summary>
        /// Raises only the overall result, without a per-rule field, and never downgrades to
        /// Inconclusive. A Compliant value is neither recorded nor listed.
        /// </summary>
        internal void SetUnacceptableLicense(PolicyRule value, LicenseMan.FoundLicense lic)
        {
            SetValue(ref this.overallResult, value);

            if (value == PolicyRule.Noncompliant)
            {
                this.nonLicenses.Add(lic);
            }
            else if (value == PolicyRule.Warn)
            {
                this.warnLicenses.Add(lic);
            }
        }

        /// <summary>
        /// Same pattern as licenses: the overall result is raised and the vulnerability is stored
        /// under its own level.
        /// </summary>
        internal void SetVulnerability(PolicyRule value, Vulnerabilities.VulnerabilityMan.Vulnerability vuln)
        {
            SetValue(ref this.overallResult, value);

            if (value == PolicyRule.Noncompliant)
            {
                this.nonVulnerabilities.Add(vuln);
            }
            else if (value == PolicyRule.Warn)
            {
                this.warnVulnerabilities.Add(vuln);
            }
        }

        internal void SetUndetectableLicense(PolicyRule value)
        {
            // A Noncompliant verdict that rests on metadata AlreFen does not have is downgraded to
            // Inconclusive. Warn passes through unchanged.
            if (this.packageNotInAlreFen && value == PolicyRule.Noncompliant)
            {
                SetValueAndOverallResults(ref this.undetectableLicense, ComplianceAnalysisResult.Inconclusive);
            }
            else
            {
                SetValueAndOverallResults(ref this.undetectableLicense, value);
            }
        }

        /// <summary>
        /// Applies the same Inconclusive downgrade as SetUndetectableLicense to the unlisted
        /// status.
        /// </summary>
        internal void SetUnlisted(PolicyRule value)
        {
            if (this.packageNotInAlreFen && value == PolicyRule.Noncompliant)
            {
                SetValueAndOverallResults(ref this.unlisted, ComplianceAnalysisResult.Inconclusive);
            }
            else
            {
                SetValueAndOverallResults(ref this.unlisted, value);
            }
        }

        /// <summary>
        /// Applies the same Inconclusive downgrade to the deprecated status.
        /// </summary>
        internal void SetDeprecated(PolicyRule value)
        {
            if (this.packageNotInAlreFen && value == PolicyRule.Noncompliant)
            {
                SetValueAndOverallResults(ref this.deprecated, ComplianceAnalysisResult.Inconclusive);
            }
            else
            {
                SetValueAndOverallResults(ref this.deprecated, value);
            }
        }

        /// <summary>
        /// Records the newer version so getReasons can name it. A later call overwrites the version
        /// even when the level does not rise.
        /// </summary>
        internal void SetLatestPatch(PolicyRule value, PackageVersion otherVersion)
        {
            SetValueAndOverallResults(ref this.latestPatch, value);
            this.newerPatchVersion = otherVersion;
        }

        /// <summary>
        /// Converts by underlying number before raising the per-rule and overall results.
        /// </summary>
        private void SetValueAndOverallResults(ref ComplianceAnalysisResult result, PolicyRule value)
            => SetValueAndOverallResults(ref result, (ComplianceAnalysisResult)value);
        /// <summary>
        /// Raises the given per-rule field and the overall result independently. Each keeps its own
        /// maximum, so a lower later value changes neither.
        /// </summary>
        private void SetValueAndOverallResults(ref ComplianceAnalysisResult result, ComplianceAnalysisResult value)
        {
            if (result < value)
            {
                result = value;
            }

            if (this.overallResult < value)
            {
                overallResult = value;
            }
        }
        /// <summary>
        /// Raises only the referenced field. It is used directly on overallResult for licenses and
        /// vulnerabilities, whose details live in lists.
        /// </summary>
        private static void SetValue(ref ComplianceAnalysisResult result, PolicyRule value)
            => SetValue(ref result, (ComplianceAnalysisResult)value);
        private static void SetValue(ref ComplianceAnalysisResult result, ComplianceAnalysisResult value)
        {
            if (result < value)
            {
                result = value;
            }
        }
    }
}
