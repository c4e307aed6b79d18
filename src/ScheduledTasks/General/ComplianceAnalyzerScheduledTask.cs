/*
 * Runs a scheduled compliance pass in two phases: first each feed's package versions are checked
 * against that feed's policies and the result is stored, then project builds are analyzed. Feeds
 * that do not implement IComplianceAnalyzerFeed are skipped. A failure in one package or feed is
 * logged and the loop moves on, but cancellation is left to propagate. A notification is sent only
 * when a package newly becomes noncompliant. Build analysis is gated and capped by license
 * edition, and ErrorLogSync reduces the logging of feeds and helpers to errors only.
 */
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Licenses;
using Privobex.AlreFen.Licensing;
using Privobex.AlreFen.Policies;
using Privobex.AlreFen.Projects;
using Privobex.AlreFen.RMetadata;
using Privobex.AlreFen.Vulnerabilities;
using static Privobex.SDK;
using Privobex.Web;

namespace Privobex.AlreFen.ScheduledTasks.General;

[ScheduledTaskProperties("PackageAnalyzer", "Scans packages and builds for compliance against policy rules.")]
public sealed class ComplianceAnalyzerScheduledTask : ScheduledTaskBase
{
    public override async Task ExecuteAsync(ScheduledTaskContext context)
    {
        var feeds = await DB.Feeds_GetFeedsAsync(false);

        foreach (var f in feeds)
        {
            // Only the per-feed check is here; inside a feed the enumerator receives the token,
            // and both catch filters exclude OperationCanceledException, so cancellation ends the
            // whole task instead of being logged.
            context.CancellationToken.ThrowIfCancellationRequested();

            // The feed is disposed at the end of each iteration, including after the continue
            // below.
            using var feed = Feeds.Feed.GetFeed(f);

            try
            {
                if (feed is not IComplianceAnalyzerFeed analyzerFeed)
                {
                    this.LogDebug($"Skipping {feed.FeedName} feed because it does not implement {nameof(IComplianceAnalyzerFeed)}.");
                    continue;
                }

                this.LogInformation($"Beginning analysis of {feed.FeedName} feed...");
                feed.SetLogger(new ErrorLogSync(this));

                var packageCounter = 0;

                // Policies are loaded once per feed and reused for every package in it.
                var policies = PolicyMan.GetFeedPolicies(feed.FeedId);

                await using var enumerator = analyzerFeed.GetComplianceAnalyzerInfos(context.CancellationToken).GetAsyncEnumerator();
                while (await enumerator.MoveNextAsync())
                {
                    var info = enumerator.Current;

                    // Origin metadata is refreshed before the database id is resolved, and only
                    // for packages that have local package info.
                    if (info.Package is IStandardServerPackageMetadata sp && sp.LocalPackageInfo != null)
                    {
                        await RMetadataMan.UpdateConnectorOriginPackageAsync(sp.LocalPackageInfo, new ErrorLogSync(this));
                    }

                    // This call is outside the inner try, so a failure here falls to the per-feed
                    // catch and abandons the rest of that feed.
                    var packageId = await info.Package.PUrl.EnsureDatabaseIdAsync();

                    try
                    {
                        // When licenses are not both supported and enabled, they are neither
                        // recorded nor passed to the analyzer, which receives null.
                        var licenses = feed.SupportsLicenses && feed.FeedConfig.LicensesEnabled ? info.Licenses : null;
                        if (licenses != null)
                            await DB.Packages_RecordPackageLicensesAsync(packageId.Id, licenses);

                        var vulnerabilities = feed.SupportsVulnerabilities && feed.FeedConfig.VulnerabilitiesEnabled ? VulnerabilityMan.GetVulnerabilitiesForPackageVersion(packageId) : null;

                        // This stays null for feeds that are not IStandardPackageFeed; it is
                        // passed as a delegate, so the lookup runs only if AnalyzePackage invokes
                        // it.
                        Func<PackageVersion> getPatchVersion = null;
                        if (feed is IStandardPackageFeed sfeed)
                        {
                            // The URL match ignores case but is otherwise exact, so the same
                            // registry URL with a trailing slash falls through to the feed's own
                            // lookup.
                            if (info.Package is IStandardServerPackageMetadata spm
                                && (string.Equals(spm.OriginUrl, "https://api.nuget.org/v3/index.json", StringComparison.OrdinalIgnoreCase) || string.Equals(spm.OriginUrl, "https://registry.npmjs.org", StringComparison.OrdinalIgnoreCase)))
                            {
                                getPatchVersion = () => RMetadataMan.GetLatestPatchVersion(info.Package.PUrl, this);
                            }
                            else
                            {
                                getPatchVersion = () => sfeed.GetLatestPatchVersion(info.Package);
                            }
                        }

                        var result = PolicyMan.AnalyzePackage(policies, info.Package, licenses, vulnerabilities, getLatestPatchHandler: getPatchVersion, log: new ErrorLogSync(this));

                        var resultCode = result.AnalysisResultCode;
                        // An empty join becomes null, so a package with no issues stores null
                        // rather than an empty string.
                        var complianceIssues = AH.NullIf(string.Join("; ", result.GetNoncomplianceIssuesDescriptions()), "");
                        // The previous analysis is read before it is overwritten so the
                        // notification check below can compare against it.
                        var analysis = await DB.FeedPackageVersions_GetAnalysisAsync(feed.FeedId, packageId.Id);
                        await DB.FeedPackageVersions_SetAnalysisAsync(feed.FeedId, packageId.Id, resultCode, complianceIssues);

                        if (resultCode == "N" && feed is IStandardPackageFeed currentFeed)
                        {
                            // Notifies only on a change into "N": a previous "N" sends nothing,
                            // while a missing analysis (null) or a previous result other than "N"
                            // sends a notification.
                            if (analysis?.Result_Code != resultCode)
                            {
                                await Notifiers.NotifierMan.SendNoncompliantPackageNotificationsAsync(currentFeed, info.Package, Domains.PackageAnalysisResults.GetName(resultCode), complianceIssues);
                            }
                        }
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        this.LogError($"Unhandled exception analyzing {packageId.Name} {packageId} in {feed.FeedName} feed: {ex.Message}", ex);
                    }

                    // Counts every package, including those whose analysis failed; progress is
                    // logged every 1000.
                    packageCounter++;
                    if(packageCounter % 1000 == 0)
                    {
                        this.LogDebug($"{packageCounter} packages analyzed...");
                    }
                }

                this.LogInformation($"Recorded data for {packageCounter} packages in {feed.FeedName} feed.");
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                this.LogError($"Unhandled exception analyzing packages in {feed.FeedName} feed: {ex.Message}", ex);
            }
        }


        // Reached after all feeds; in this case build analysis is skipped entirely.
        if (LicensingInformation.IsFreeEditionEdgeNodeOrInvalid)
        {
            this.LogInformation($"Automatic Project Build Analysis is not supported in AlreFen Free edition, skipping.");
            return;
        }

        using var analyzer = new ProjectBuildAnalyzer();
        analyzer.MessageLogged += (s, e) =>
        {
            if (e.Level == MessageLevel.Error)
                this.Log(e);
        };

        var builds = DB.Projects_GetBuilds();

        var stages = BuildMan.GetStages();

        var isBasic = !LicensingInformation.IsEnterpriseEdition;

        this.LogDebug($"Analyzing {builds.Count} active builds...");

        var counter = 0;
        // Any edition other than enterprise analyzes only the first 1000 builds, in the order the
        // query returned them.
        foreach (var build in isBasic ? builds.Take(1000) : builds)
        {
            var stage = stages.FirstOrDefault(s => s.ProjectBuildStage_Name.Equals(build.ProjectBuildStage_Name, StringComparison.OrdinalIgnoreCase));
            // Issues are created only when a stage matches the build's stage name
            // case-insensitively and its configuration sets CreateIssues; otherwise the build is
            // analyzed without creating issues.
            await analyzer.AnalyzeBuildAsync(build.ProjectBuild_Id, createIssues: stage?.Configuration?.CreateIssues == true, cancellationToken: context.CancellationToken);

            counter++;
            // 00 is zero, so progress is logged every 100 builds.
            if (counter % 100 == 00)
            {
                this.LogDebug($"{counter} builds analyzed...");
            }
        }

        // For example, 1500 builds outside enterprise edition means 1000 are analyzed and the
        // remaining 500 are marked inconclusive.
        if (isBasic && builds.Count > 1000)
        {
            this.LogWarning($"AlreFen Basic only supports 1000 active builds. Marking remaining as inconclusive.");
            foreach (var build in builds.Skip(1000))
            {
                analyzer.SetInconclusiveDueToLicenses(build.ProjectBuild_Id);
            }
        }

        this.LogInformation("Build analysis complete.");
    }

    /// <summary>
    /// Applies the same error-only filter as the handler attached to the analyzer above.
    /// </summary>
    private void LogAsErrors(object s, LogMessageEventArgs e)
    {
        if (e.Level == MessageLevel.Error)
        {
            this.Log(e);
        }
    }

    /// <summary>
    /// Wraps another sink and forwards only error-level messages to it, silently dropping all
    /// others.
    /// </summary>
    private class ErrorLogSync : ILogSink
    {
        private ILogSink log;
        public ErrorLogSync(ILogSink log)
        {
            this.log = log;
        }
        void ILogSink.Log(IMessage message)
        {
            if (message.Level == MessageLevel.Error)
                this.log.Log(message);
        }
    }
}
