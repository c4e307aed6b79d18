/*
 * Connects service messages to the dispatcher. Each handler either answers a status query from the
 * running dictionary that ExecutionDispatcher.cs fills and empties, or triggers a service action
 * such as a restart, a license or configuration refresh, or an extension reload. RunExecuter
 * queues scheduled-task executions and then calls Wake, so the dispatcher loop picks them up
 * without waiting for its next throttle interval. Log forwarding to the messenger is switched on
 * once per process and is never switched off.
 */
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Licensing;
using Privobex.AlreFen.Messaging;
using Privobex.AlreFen.ScheduledTasks;
using Privobex.ServiceMessaging;

namespace Privobex.AlreFen.Executions;

partial class ExecutionDispatcher
{
    /// <summary>
    /// 0 until the first EnableServiceLoggingMessage, then 1; it is only changed through
    /// Interlocked.Exchange.
    /// </summary>
    private static int serviceLogging;

    /// <summary>
    /// Adds a handler for each message of src/Messaging that the service answers.
    /// </summary>
    public static void RegisterHandlers(ServiceMessenger messenger)
    {
        messenger.AddHandler<GetExecutionStatusMessage>(m => GetExecutionStatus(m.ExecutionId));
        messenger.AddHandler<GetExecuterStatusMessage>(m => GetExecuterStatus());
        messenger.AddHandler<GetFeedCleanupStatusMessage>(m => GetFeedCleanupStatus(m.FeedId));
        messenger.AddHandler<RunExecuterMessage>(m => RunExecuter(m.ExecuterName, m.Arguments));
        messenger.AddHandler<RestartDispatcherMessage>(m => Wake());
        messenger.AddHandler<RestartServiceMessage>(m => RestartMan.RestartProcess());
        messenger.AddHandler<ReloadExtensionsMessage>(m => ExtensionsManager.Reload());
        messenger.AddHandler<RefreshLicenseMessage>(m => LicensingInformation.FlushCache());
        // The cached configuration is dropped before the proxy settings are applied, so
        // EnsureConfigured reads the freshly loaded values.
        messenger.AddHandler<ReapplyConfigurationMessage>(m =>
        {
            AlreFenConfig.InvalidateCache();
            AlreFenConfig.Proxy.EnsureConfigured();
        });
        messenger.AddHandler<HeartbeatMessage>(m => { });
        messenger.AddHandler<EnableServiceLoggingMessage>(m =>
        {
            // Exchange returns the previous value, so only the first message sees 0 and
            // subscribes; later messages would otherwise add duplicate handlers and send each log
            // line several times.
            if (Interlocked.Exchange(ref serviceLogging, 1) == 0)
                Logger.MessageLogged += (s, e) => messenger.SendMessage(new ServiceLogMessage(e.Level, e.Message));
        });
    }

    public static ActiveExecutionStatus GetExecutionStatus(int executionId)
    {
        // An id that never ran, already finished or is unknown all give null.
        if (!running.TryGetValue(executionId, out var run))
            return null;
        // Job stays null until ExecuteAsync has created the job, so an execution that has only
        // just been dispatched also falls to the null case.
        return run.Job switch
        {
            ManualExecution m => m.GetProgress(),
            ScheduledTaskBase t => new ActiveExecutionStatus(t.StatusMessage, t.PercentComplete),
            _ => null
        };
    }

    public static ExecutionStatus GetExecuterStatus()
    {
        // Sorted so the text is stable: running ids 12 and 7 give "Running executions #7, #12".
        var ids = running.Keys.Order().ToList();
        return new ExecutionStatus(null, ids.Count == 0 ? "Idle" : "Running executions " + string.Join(", ", ids.Select(i => "#" + i)));
    }

    public static ExecutionStatus GetFeedCleanupStatus(int feedId)
    {
        // Picks the first running execution for this feed whose task type code is FeedCleanup
        // (case ignored) and whose job has already been created as a ScheduledTaskBase.
        var task = running.Values.Where(r => r.Row.Feed_Id == feedId && string.Equals(r.Row.ScheduledTaskType_Code, "FeedCleanup", StringComparison.OrdinalIgnoreCase)).Select(r => r.Job).OfType<ScheduledTaskBase>().FirstOrDefault();
        // Percent first, then message; GetExecuterStatus passes null for the first argument and
        // the text as the second.
        return task == null ? null : new ExecutionStatus(task.PercentComplete, task.StatusMessage);
    }

    /// <summary>
    /// Queues an execution for every scheduled task of the named type (only the task whose id is
    /// given, when the argument is an id) and checks for executions at once.
    /// </summary>
    public static void RunExecuter(string name, object arguments)
    {
        foreach (var task in DB.ScheduledTasks_GetScheduledTasks().Where(t => string.Equals(t.ScheduledTaskType_Code, name, StringComparison.OrdinalIgnoreCase)))
        {
            // A non-int argument (including null) queues every task of the type. An int restricts
            // it: with arguments 5, only the task whose id is 5 is queued, and it is none if no
            // task of that type has that id.
            if (arguments is not int id || id == task.ScheduledTask_Id)
                ScheduledTaskScheduler.QueueExecution(task);
        }

        // Called even when nothing matched; the dispatcher then just runs an extra pass.
        Wake();
    }
}
