using Cronos;
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Executions;
using Privobex.Serialization;

namespace Privobex.AlreFen.ScheduledTasks;

/// <summary>
/// Queues an execution of mode "T" for each active scheduled task whose cron expression is due,
/// and a manual execution for each one-shot rebuild trigger that is set; the execution dispatcher runs them.
/// </summary>
public static partial class ScheduledTaskScheduler
{
    /// <summary>
    /// A task that never ran is first due at its first occurrence after the service started.
    /// </summary>
    private static readonly DateTime started = DateTime.UtcNow;

    public static async Task RunAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // Nothing new is queued while the API and jobs are disabled.
                if (!AlreFenConfig.Service.DisableApiAndJobs && QueueDueExecutions(DateTime.UtcNow))
                    ExecutionDispatcher.Wake();

                await Task.Delay(TimeSpan.FromSeconds(Math.Max(1, AlreFenConfig.Service.ExecutionDispatcherThrottle)), cancellationToken);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                Logger.Log(MessageLevel.Error, "Scheduled task scheduler error: " + ex.Message, "Service", ex.ToString(), ex);
                await Task.Delay(1000, CancellationToken.None);
            }
        }
    }

    /// <summary>
    /// Returns true when anything was queued.
    /// </summary>
    public static bool QueueDueExecutions(DateTime nowUtc)
    {
        bool queued = false;

        QueueTriggeredExecutions(ref queued);

        foreach (var task in DB.ScheduledTasks_GetScheduledTasks())
        {
            if (!task.Active_Indicator || task.LastExecution_RunState_Code is "P" or "X")
                continue;

            try
            {
                var last = task.LastExecution_Start_Date is DateTime d ? DateTime.SpecifyKind(d, DateTimeKind.Utc) : started;
                var next = GetNextOccurrence(task.CronExpression_Text, last);
                if (next <= nowUtc)
                {
                    QueueExecution(task);
                    queued = true;
                }
            }
            catch (CronFormatException ex)
            {
                Logger.Log(MessageLevel.Warning, $"Scheduled task #{task.ScheduledTask_Id} has an invalid cron expression: {ex.Message}", "Service");
            }
        }

        return queued;
    }

    /// <summary>
    /// The next time after <paramref name="afterUtc"/> that the expression names, in the server's time zone;
    /// five fields (minute first), or six when seconds come first.
    /// </summary>
    public static DateTime? GetNextOccurrence(string cronExpression, DateTime afterUtc)
    {
        var text = cronExpression.Trim();
        var format = text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length == 6 ? CronFormat.IncludeSeconds : CronFormat.Standard;
        return CronExpression.Parse(text, format).GetNextOccurrence(afterUtc, TimeZoneInfo.Local);
    }

    /// <summary>
    /// Creates a pending execution of mode "T" for the task row.
    /// </summary>
    public static int QueueExecution(ScheduledTasks_Extended task)
    {
        var target = task.Feed_Name ?? task.Connector_Name;
        var name = target == null ? task.ScheduledTaskType_Code : $"{task.ScheduledTaskType_Code} ({target})";
        return DB.Executions_CreateExecution(
            DateTime.UtcNow,
            "T",
            null,
            name.Length > 50 ? name[..50] : name,
            null,
            task.ScheduledTask_Id,
            task.Feed_Id,
            task.Connector_Id
        ).Value;
    }

    /// <summary>
    /// Queues the manual executions whose one-shot triggers are set (ScheduledTaskScheduler.Triggers.cs).
    /// </summary>
    static partial void QueueTriggeredExecutions(ref bool queued);
}
