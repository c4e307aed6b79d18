/*
 * Deletes old execution records and then trims the global log messages table, with limits taken
 * from the retention settings in AlreFenConfig. One database context serves every query and
 * delete. For each scheduled task, and then for each feed returned by
 * Feeds_GetFeedsAsync(YNIndicator.Yes), it loads the IDs returned when keepCount is passed, then
 * loads every execution. It deletes those that started before the cutoff and are not among the
 * kept IDs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.Diagnostics;
using static Privobex.AlreFen.Data.DB;
using Privobex.AlreFen.Extensibility;

namespace Privobex.AlreFen.ScheduledTasks.General;

[ScheduledTaskProperties("ExecutionLogRetention", "Purges old execution logs.")]
public sealed class ExecutionLogRetentionScheduledTask : ScheduledTaskBase
{
    public override async Task ExecuteAsync(ScheduledTaskContext context)
    {
        var keepCount = AlreFenConfig.Retention.KeepLatestExecutionCount;
        // The cutoff is in UTC, because Start_Date is compared against it. For example, a
        // KeepExecutionPeriod of 30 sets the cutoff to 30 days before now.
        var startingDate = DateTime.UtcNow.AddDays(-AlreFenConfig.Retention.KeepExecutionPeriod);

        this.LogDebug($"Purging executions from before {startingDate.ToLocalTime()}, but always retain latest {keepCount} executions.");

        using (var db = new Context())
        {
            var tasks = await db.ScheduledTasks_GetScheduledTasksAsync();

            foreach (var scheduledTask in tasks)
            {
                // The IDs returned here are exempt from deletion even when they are older than the
                // cutoff.
                var recentExecutions = (await db.Executions_GetExecutionsAsync(keepCount, scheduledTask.ScheduledTask_Id, null, null, null))
                    .Select(e => e.Execution_Id)
                    .ToSortedSet();

                var entriesToPurge = (await db.Executions_GetExecutionsAsync(null, scheduledTask.ScheduledTask_Id, null, null, null))
                    .Where(t => t.Start_Date < startingDate && !recentExecutions.Contains(t.Execution_Id))
                    .Select(t => t.Execution_Id)
                    .ToList();

                // Deletions run in ascending execution ID order.
                entriesToPurge.Sort();

                this.LogDebug($"Found {entriesToPurge.Count} executions to purge for task #{scheduledTask.ScheduledTask_Id}.");

                foreach (var execution_Id in entriesToPurge)
                {
                    this.LogDebug($"Deleting execution #{execution_Id}...");
                    await db.Executions_DeleteExecutionAsync(execution_Id);
                }
            }

            // delete feed replication execution logs
            var feeds = await db.Feeds_GetFeedsAsync(YNIndicator.Yes);
            foreach (var feed in feeds)
            {
                // This repeats the task loop, but filters executions by "S" and the feed ID
                // instead of a task ID.
                var recentExecutions = (await db.Executions_GetExecutionsAsync(keepCount, null, null, null, "S", null, feed.Feed_Id))
                            .Select(e => e.Execution_Id)
                            .ToSortedSet();

                var entriesToPurge = (await db.Executions_GetExecutionsAsync(null, null, null, null, "S", null, feed.Feed_Id))
                    .Where(t => t.Start_Date < startingDate && !recentExecutions.Contains(t.Execution_Id))
                    .Select(t => t.Execution_Id)
                    .ToList();

                entriesToPurge.Sort();

                this.LogDebug($"Found {entriesToPurge.Count} feed replication executions to purge for feed {feed.Feed_Name}.");

                foreach (var execution_Id in entriesToPurge)
                {
                    this.LogDebug($"Deleting execution #{execution_Id}...");
                    await db.Executions_DeleteExecutionAsync(execution_Id);
                }
            }

            this.LogDebug("Purging entries from the global log messages table...");
            // Log messages are trimmed by KeepLogMessageCount, not by the date cutoff.
            await db.LogMessages_PurgeOldMessagesAsync(AlreFenConfig.Retention.KeepLogMessageCount);
        }
    }
}
