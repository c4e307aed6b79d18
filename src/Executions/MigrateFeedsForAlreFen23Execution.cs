/*
 * Runs the legacy-data import on every feed that supports it. It records the result in each feed's
 * configuration and in a global migration-state string. The state is "P" plus the execution id
 * while running. In the finally block it becomes "E" or "S" plus the id, depending on whether any
 * feed failed or was left unmigrated. A non-empty FeedsToMigrate list restricts which feeds are
 * imported; the others are flagged as skipped. Each imported feed gets its own child log scope,
 * and it is optionally deactivated during the import and reactivated afterwards if it was active
 * before.
 */
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Feeds;
using Privobex.Serialization;

namespace Privobex.AlreFen.Executions;

public sealed class MigrateFeedsForAlreFen23Execution : ManualExecution
{
    [Persistent]
    public string[] FeedsToMigrate { get; set; }

    [Persistent]
    public bool DeactivateFeeds { get; set; } = true;
    [Persistent]
    public bool IgnoreFailedPackages { get; set; }
    [Persistent]
    public bool VerboseLogging { get; set; }

    public override async Task ExecuteAsync(IManualExecutionContext context)
    {
        bool anyErrors = false;
        try
        {
            // Set before any feed is touched. The finally block below always replaces it, even
            // when an exception escapes the loop.
            AlreFenConfig.Feeds.AlreFen23FeedMigrationState = $"P{context.ExecutionId}";

            var feeds = await DB.Feeds_GetFeedsAsync(true);
            foreach (var feedData in feeds)
            {
                // Each feed gets its own database context, disposed together with the feed at the
                // end of the iteration.
                using var db = new DB.Context { Timeout = 1000 };
                using var feed = Feed.GetFeed(feedData,db);
                if (feed is not ILegacyImportableFeed importable)
                {
                    context.Log.LogDebug("Feed " + feed.FeedName + " has no legacy data to import; skipping...");
                    continue;
                }

                // A null or empty list means every importable feed is migrated. Names are matched
                // ignoring case, for example "Main" matches "main".
                if (this.FeedsToMigrate?.Length > 0 && !this.FeedsToMigrate.Contains(feedData.Feed_Name, StringComparer.OrdinalIgnoreCase))
                {
                    context.Log.LogDebug("Skipping feed " + feedData.Feed_Name + "...");
                    // The skipped flag is saved even for feeds already migrated. Only feeds
                    // without MigratedTo23 set count as an error, which turns the final state into
                    // "E".
                    feed.FeedConfig.Migration23Skipped = true;
                    if (feed.FeedConfig.MigratedTo23 != true)
                    {
                        context.Log.LogError("Feed " + feedData.Feed_Name + " must be migrated later.");
                        anyErrors = true;
                    }
                    await db.Feeds_SetFeedPropertyAsync(feed.FeedId, FeedConfiguration_Xml: feed.FeedConfig.SerializeToPersistedObjectXml());
                    continue;
                }

                using var log = context.Log.CreateChildScope(feed.FeedName + " Feed");

                try
                {
                    if (feed.FeedConfig.MigratedTo23 == true)
                    {
                        context.Log.LogInformation("Feed has already been migrated to AlreFen 2023. Remigrating...");
                        // The flag is cleared and saved before the import starts. A remigration
                        // that throws therefore leaves the feed marked as not migrated.
                        feed.FeedConfig.MigratedTo23 = false;
                        await db.Feeds_SetFeedPropertyAsync(feed.FeedId, FeedConfiguration_Xml: feed.FeedConfig.SerializeToPersistedObjectXml());
                    }

                    if (this.DeactivateFeeds)
                    {
                        log.LogDebug("Deactivating feed...");
                        await db.Feeds_SetFeedPropertyAsync(feed.FeedId, Active_Indicator: false);
                    }

                    log.LogInformation($"Importing legacy data for {feed.FeedName} ({feed.FeedType}) feed...");

                    // Feed logging is pointed at this feed's child scope, so the importer's
                    // messages appear under the feed's scope.
                    feed.SetLogger(log); // hack; allow feed importer to write to sink

                    // IgnoreFailedPackages and VerboseLogging are passed straight to the importer
                    // through its context object.
                    await importable.ImportLegacyPackageDataAsync(new ImportLegacyPackageDataContext(this.IgnoreFailedPackages, this.VerboseLogging), context.CancellationToken);

                    // If the import throws, this is skipped and the feed stays deactivated; a feed that
                    // was inactive before stays inactive.
                    if (this.DeactivateFeeds && feedData.Active_Indicator)
                    {
                        log.LogDebug("Reactivating feed...");
                        await db.Feeds_SetFeedPropertyAsync(feed.FeedId, Active_Indicator: true);
                    }

                    log.LogInformation("Import complete for " + feed.FeedName + " feed.");

                    // Both flags are saved together only after a successful import, which clears
                    // any earlier skipped mark.
                    feed.FeedConfig.MigratedTo23 = true;
                    feed.FeedConfig.Migration23Skipped = false;
                    await db.Feeds_SetFeedPropertyAsync(feed.FeedId, FeedConfiguration_Xml: feed.FeedConfig.SerializeToPersistedObjectXml());
                }
                catch (Exception ex)
                {
                    // Any exception from this feed is logged and flagged, and the loop continues
                    // with the next feed.
                    anyErrors = true;
                    log.LogError($"Error importing data: {ex}", ex);
                }
            }
        }
        finally
        {
            AlreFenConfig.Feeds.AlreFen23FeedMigrationState = $"{(anyErrors ? "E" : "S")}{context.ExecutionId}";
        }
    }
}
