/*
 * Deletes the feed chosen by FeedId, but only when it exists and is inactive. It optionally purges
 * the feed's package store content through Feed, and then removes the indexed database rows.
 * Finally it flags a Helm chart metadata rebuild and invalidates the configuration cache.
 */
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.IO;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds;
using Privobex.Serialization;

namespace Privobex.AlreFen.Executions;

/// <summary>
/// Manual execution that fully deletes an inactive feed and its packages.
/// </summary>
public sealed class DeleteFeedExecution : ManualExecution
{
    /// <summary>
    /// Gets or sets id to delete.
    /// </summary>
    [Persistent]
    public int FeedId { get; set; }

    /// <summary>
    /// Gets or sets whether to delete feed from package store.
    /// </summary>
    [Persistent]
    public bool DeleteFromPackageStore { get; set; }

    public override async Task ExecuteAsync(IManualExecutionContext context)
    {
        var feedInfo = await DB.Feeds_GetFeedAsync(FeedId);
        // Failures here are logged rather than thrown, so the execution ends without changing
        // anything.
        if (feedInfo == null)
        {
            context.Log.LogError($"Invalid feed (id={FeedId}).");
            return;
        }

        if (feedInfo.Active_Indicator)
        {
            context.Log.LogError($"Cannot delete {feedInfo.Feed_Name} feed: the feed must be marked as inactive.");
            return;
        }

        context.Log.LogInformation($"Deleting \"{feedInfo.Feed_Name}\" (id={feedInfo.Feed_Id}) feed...");

        if (DeleteFromPackageStore)
        {
            context.Log.LogDebug($"Deleting feed package store data...");
            using (var feed = Feed.GetFeed(FeedId))
            {
                // The logger is set before purging so that purge messages go to this execution's
                // log; the Feed is disposed as soon as the purge finishes.
                feed.SetLogger(context.Log);
                await feed.PurgeFeedAsync();
            }
            context.Log.LogDebug("Feed package store deleted.");
        }
        else
        {
            context.Log.LogInformation($"Deleting \"{feedInfo.Feed_Name}\" (id={feedInfo.Feed_Id}) feed (indexed metadata only)...");
        }

        context.Log.LogDebug("Deleting indexed feed metadata...");
        // Timeout is in seconds, so one hour gives 3600, which allows a long delete to run on
        // large feeds.
        using (var db = new DB.Context { Timeout = (int)TimeSpan.FromHours(1).TotalSeconds })
        {
            await db.Feeds_DeleteFeedAsync(this.FeedId);
        }

        // The flag is stored as the string produced by bool.ToString(), which is "True".
        await DB.Configuration_SetValueAsync("Feeds.TriggerHelmChartMetadataRebuild", true.ToString());

        AlreFenConfig.InvalidateCache();

        context.Log.LogInformation($"Feed \"{feedInfo.Feed_Name}\" (id={feedInfo.Feed_Id}) deleted.");
    }
}
