/*
 * Runs a feed's scheduled cleanup in this order: orphaned multipart upload chunks, old replication
 * deletion records, retention rules, the feed's own post-retention step, and an optional health
 * check whose result is stored. ExecuteAsync drives these steps on one feed instance. That
 * instance is disposed in the finally block, even when the feed type has no retention support and
 * the method returns early. DeleteMultipartUploadTempFilesAsync applies only to asset feeds stored
 * on a plain directory, and it compares chunk file names against the upload ids recorded in the
 * database.
 */
using System.IO.Compression;
using System.Text.RegularExpressions;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.IO;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Extensions.FileSystems;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Assets;
using Privobex.AlreFen.Feeds.HealthCheck;
using Privobex.Serialization;

namespace Privobex.AlreFen.ScheduledTasks.Feed
{
    [ScheduledTaskProperties("FeedCleanup", "Runs retention rules configured for the feed.")]
    public sealed class FeedCleanupScheduledTask : ScheduledTaskBase
    {
        /// <summary>
        /// Matches chunk names of the form &lt;upload id&gt;.&lt;part number&gt;.part, ignoring
        /// case; for "U7.3.part" group 1 is "U7" and group 2 is "3".
        /// </summary>
        private static readonly LazyRegex UploadPartFileRegex = new("^(?<1>.+)\\.(?<2>[0-9]+)\\.part$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public override async Task ExecuteAsync(ScheduledTaskContext context)
        {
            ArgumentNullException.ThrowIfNull(context);

            if (context.FeedId == null)
                throw new ArgumentException("FeedId required in context.");

            var feed = Feeds.Feed.GetFeed(context.FeedId.Value) ?? throw new ArgumentException("Invalid feed ID.");
            try
            {
                if (feed is not IRetentionFeed retentionFeed)
                {
                    this.LogDebug($"No cleanup tasks are defined for the \"{feed.FeedType}\" feed type.");
                    return;
                }

                this.LogDebug($"Beginning cleanup for {feed.FeedName} ({feed.FeedType}) feed.");

                // Routes the feed's own log output to this task before any cleanup step runs.
                feed.SetLogger(this);

                await this.DeleteMultipartUploadTempFilesAsync(feed);

                // The pattern is false for a null period, so deletion records are purged only with
                // active replication and a period of at least one day; a period of 30 purges
                // records older than 30 days before now (UTC).
                if (feed.HasActiveReplicationConfiguration && feed.FeedConfig.DeletionRecordRetentionPeriod is >= 1)
                {
                    var retentionDate = DateTime.UtcNow.Subtract(TimeSpan.FromDays(feed.FeedConfig.DeletionRecordRetentionPeriod.GetValueOrDefault()));
                    this.LogInformation($"Purging replication deletion records created before {retentionDate}...");
                    // The last argument is Y when the feed is not an IStandardPackageFeed.
                    await DB.Packages_PurgeDeleteRecordsAsync(feed.FeedId, retentionDate, (YNIndicator)(feed is not IStandardPackageFeed));
                }

                // Retention runs as a dry run when the global dry-run setting is on or when the
                // feed has retention rules disabled.
                bool dryRun = AlreFenConfig.Feeds.RetentionDryRun || !feed.FeedConfig.RetentionRulesEnabled;

                this.LogInformation("Starting feed retention check...");

                var runner = new RetentionRunner(retentionFeed, this, context.ExecutionId);
                // Mirrors the runner's status text onto the task while retention is in progress.
                runner.StatusMessageChanged += (s, e) =>
                {
                    this.StatusMessage = runner.StatusMessage;
                };
                await runner.PerformRetentionAsync(dryRun, context.CancellationToken);

                this.LogDebug("Feed retention check completed.");

                // Runs after retention whether or not that pass was a dry run.
                await retentionFeed.AfterRetentionCleanupAsync(context.CancellationToken);

                this.LogDebug("Cleanup complete.");

                if (feed is IHealthCheckFeed healthCheckFeed && AlreFenConfig.Feeds.RunHealthChecks)
                {
                    this.LogDebug("Performing feed health check...");

                    var healthInfo = await healthCheckFeed.CheckHealthAsync(context.CancellationToken);

                    this.LogDebug("Feed health check complete; recording results...");

                    await DB.Feeds_RecordHealthAsync(feed.FeedId, Persistence.SerializeToPersistedObjectXml(healthInfo), (YNIndicator)healthInfo.ErrorsDetected, (YNIndicator)healthInfo.WarningsDetected);
                }
            }
            finally
            {
                feed?.Dispose();
            }
        }

        private async Task DeleteMultipartUploadTempFilesAsync(Feeds.Feed feed)
        {
            if (feed is not AssetFeed)
                return;

            if (feed.RawFileSystem is not DirectoryFileSystem dirFS)
                return;

            var partPath = Path.Combine(dirFS.RootDirectory, ".alrefen-multipart-uploads");
            if (!Directory.Exists(partPath))
                return;

            var uploadPartFiles = Directory.EnumerateFiles(partPath, "*.part", SearchOption.TopDirectoryOnly)
                .Select(f => new { f, m = UploadPartFileRegex.Match(Path.GetFileName(f)) })
                .Where(a => a.m.Success)
                .Select(a => (f: a.f, id: a.m.Groups[1].Value, part: int.Parse(a.m.Groups[2].Value)))
                .ToList();
            if (uploadPartFiles.Count == 0)
                return;

            this.LogInformation("Cleaning up unreferenced upload chunks...");
            // Upload ids are compared ignoring case, which matches the case-insensitive file name
            // pattern.
            var uploadIds = (await DB.ChunkedUploads_GetUploadsAsync(feed.FeedId).ConfigureAwait(false)).Select(p => p.Upload_Id).ToHashSet(StringComparer.OrdinalIgnoreCase);

            // A chunk is deleted when its upload id has no database record; the part number is not
            // used, and a failed delete is logged without stopping the loop.
            foreach (var (path, id, _) in uploadPartFiles)
            {
                if (!uploadIds.Contains(id))
                {
                    this.LogInformation("Deleting unreferenced partial download file " + Path.GetFileName(path) + "...");
                    try
                    {
                        File.Delete(path);
                    }
                    catch (Exception ex)
                    {
                        this.LogError("Unable to delete: " + ex.Message);
                    }
                }
            }

            this.LogInformation("Completed cleaning up unreferenced upload chunks.");
        }
    }
}
