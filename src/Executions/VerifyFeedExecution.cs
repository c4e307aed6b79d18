/*
 * Verifies a single feed while keeping it deactivated, and switches it back on afterwards if it
 * was active before. The class also acts as the verification context: the feed's VerifyFeedAsync
 * reports the package count and the current package through the two Report methods. GetProgress
 * turns those values into a percentage and a status line.
 */
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using static Privobex.AlreFen.Data.DB;
using Privobex.AlreFen.Feeds;
using Privobex.Serialization;

namespace Privobex.AlreFen.Executions;

public sealed class VerifyFeedExecution : ManualExecution, IFeedVerificationContext
{
    private volatile int currentPackageIndex;
    private volatile string? currentPackageName;
    private volatile int totalPackages;

    [Persistent]
    public int FeedId { get; set; }

    [Persistent]
    public bool DeleteMissing { get; set; }

    public override ActiveExecutionStatus? GetProgress()
    {
        int total = this.totalPackages;
        if (total > 0)
        {
            // For example, package 5 of 20 gives 25 percent, using integer division.
            int progress = (100 * this.currentPackageIndex) / total;
            return new ActiveExecutionStatus(new OperationStatus(this.currentPackageName, null), progress);
        }

        // Shown until the feed reports a package count above zero.
        return new ActiveExecutionStatus("Beginning verification...", null);
    }

    public override async Task ExecuteAsync(IManualExecutionContext context)
    {
        var dbfeed = await Feeds_GetFeedAsync(this.FeedId).ConfigureAwait(false);
        using var feed = Feed.GetFeed(dbfeed);
        feed.SetLogger(context.Log);
        context.Log.LogInformation($"Performing verification for {feed.FeedType} feed {feed.FeedId}: {feed.FeedName}");

        // Only a feed that was active gets re-activated, so an inactive feed stays inactive after
        // the run.
        bool wasActive = feed.IsActive;
        if (wasActive)
        {
            context.Log.LogInformation("Deactivating feed.");
            await Feeds_SetFeedPropertyAsync(this.FeedId, null, null, Active_Indicator: false).ConfigureAwait(false);
        }

        try
        {
            await feed.VerifyFeedAsync(this, context.CancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // Re-activation sits in the finally block, so it also runs when verification throws or
            // is cancelled.
            if (wasActive)
            {
                context.Log.LogInformation("Re-activating feed.");
                await Feeds_SetFeedPropertyAsync(this.FeedId, null, null, Active_Indicator: true).ConfigureAwait(false);
            }
        }
    }

    public void ReportTotalPackageCount(int packageCount)
    {
        // Called by the feed during verification; any value above zero switches GetProgress to
        // percentage mode.
        this.totalPackages = packageCount;
    }
    public void ReportCurrentPackage(int packageIndex, string? packageName)
    {
        // The index and name are stored as two separate writes, so a progress read can pair them
        // from different calls.
        this.currentPackageIndex = packageIndex;
        this.currentPackageName = packageName;
    }
}
