/*
 * Copies every package version from each listed source Debian feed into one target Debian2 feed.
 * For each source, the version list is read from the database and each package is opened for
 * import. Each package is then added to the target, with the source feed's name as the
 * distribution and its package group as the component. Publish date and listed flag are carried
 * over. A null source list or a feed that can't be found stops the run. A failure on a single
 * package is logged, and the loop moves on.
 */
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Debian;
using Privobex.AlreFen.Feeds.Debian2;
using Privobex.Serialization;

namespace Privobex.AlreFen.Executions;

public sealed class MigrateDebianFeedExecution : ManualExecution
{
    /// <summary>
    /// Persisted settings that must be set before ExecuteAsync runs. FromFeedIds lists source feed
    /// ids, processed in array order.
    /// </summary>
    [Persistent]
    public int[] FromFeedIds { get; set; }
    [Persistent]
    public int ToFeedId { get; set; }

    public override async Task ExecuteAsync(IManualExecutionContext context)
    {
        if (this.FromFeedIds == null)
            throw new ExecutionFailureException("No source Feeds specified.");

        // The target feed stays open for the whole run and is disposed after the last source is
        // done. A missing target fails before any source is read.
        using var toFeed = Debian2Feed.GetDebianFeed(this.ToFeedId) ?? throw new ExecutionFailureException($"Feed (id={this.ToFeedId}) not found.");

        foreach (int fromFeedId in this.FromFeedIds)
        {
            // Each source feed is disposed at the end of its own iteration. A missing id throws
            // and stops the run, so later source ids are not processed.
            using var fromFeed = DebianFeed.GetDebianFeed(fromFeedId) ?? throw new ExecutionFailureException($"Feed (id={fromFeedId}) not found.");

            context.Log.LogInformation($"Importing from {fromFeed.FeedName} to {toFeed.FeedName}...");

            int count = 0;

            var packageVersions = await DB.FeedPackageVersions_GetPackageVersionsAsync(fromFeed.FeedId);

            foreach (var srcPackage in packageVersions)
            {
                context.Log.LogDebug($"Importing {srcPackage.GetPUrl()}...");
                try
                {
                    // The import stream is disposed at the end of each package iteration, whether
                    // the add succeeds or throws.
                    using var stream = await fromFeed.OpenForImportAsync(srcPackage, context.CancellationToken);
                    if (stream == null)
                    {
                        context.Log.LogWarning($"Package {srcPackage.GetPUrl()} could not be opened; skipping...");
                        continue;
                    }
                    await toFeed.AddPackageAsync(
                        stream,
                        InstallPackageOptions.Default,
                        new PackageInstallContext
                        {
                            Distribution = fromFeed.FeedName,
                            Component = srcPackage.PackageGroup_Name
                        },
                        publishDate: srcPackage.Published_Date,
                        listed: srcPackage.Listed_Indicator,
                        cancellationToken: context.CancellationToken
                    );
                }
                catch (Exception ex)
                {
                    context.Log.LogError($"Failed to import {srcPackage.GetPUrl()}: {ex}");
                }
                // Reached for every package whose stream opened, whether or not AddPackageAsync
                // succeeded. Packages skipped for a null stream leave the loop earlier and are not
                // counted.
                count++;
            }

            context.Log.LogInformation($"Import completed ({count} packages imported).");
        }
    }
}
