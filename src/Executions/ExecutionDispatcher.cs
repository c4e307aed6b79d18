/*
 * Runs a polling loop that reads the pending executions from the database, starts each one on the
 * thread pool and tracks it in a dictionary keyed by execution id, which the status handlers in
 * ExecutionDispatcher.Messages.cs also read. Wake releases a semaphore that the loop waits on
 * between passes, so the next pass happens early. Each execution is marked as begun, gets a log
 * scope, runs either a scheduled task or a deserialized manual execution, and is completed with a
 * status taken from the highest log level it recorded. Cancellation recorded in the database
 * reaches the job through each run's token source, checked on every pass.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.ScheduledTasks;
using Privobex.Serialization;

namespace Privobex.AlreFen.Executions;

/// <summary>
/// Runs queued executions side by side: manual ones ("O") from their persisted configuration,
/// scheduled-task ones ("T") through the task class whose code matches the row's task type.
/// </summary>
public static partial class ExecutionDispatcher
{
    /// <summary>
    /// Entries are added by DispatchAsync before the work starts and removed only in ExecuteAsync's
    /// finally. The ContainsKey and TryAdd checks therefore keep a row from being started twice.
    /// </summary>
    private static readonly ConcurrentDictionary<int, RunningExecution> running = new();
    /// <summary>
    /// Starts at zero; Wake releases only when the count is zero, so wakes that arrive while one is
    /// already pending add nothing.
    /// </summary>
    private static readonly SemaphoreSlim wakeUp = new(0);
    /// <summary>
    /// Built on first use from the non-abstract ScheduledTaskBase subclasses in that class's own
    /// assembly that carry the properties attribute, keyed by its Code with case ignored. A
    /// duplicate code makes ToDictionary throw, and Lazy caches that exception.
    /// </summary>
    private static readonly Lazy<Dictionary<string, Type>> taskTypes = new(() => GetLoadableTypes(typeof(ScheduledTaskBase).Assembly)
        .Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(ScheduledTaskBase)) && t.GetCustomAttribute<ScheduledTaskPropertiesAttribute>() != null)
        .ToDictionary(t => t.GetCustomAttribute<ScheduledTaskPropertiesAttribute>().Code, StringComparer.OrdinalIgnoreCase));

    /// <summary>
    /// Checks for new executions and cancellation requests every Service.ExecutionDispatcherThrottle
    /// seconds, or at once after <see cref="Wake"/>, until the token is canceled.
    /// </summary>
    public static async Task RunAsync(CancellationToken cancellationToken)
    {
        // Only used to wait for these executions at shutdown; finished entries are pruned each
        // time a new one is added.
        var started = new List<RunningExecution>();
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                await DispatchAsync(started);
                // The throttle has a floor of one second, so a setting of 0 or less still waits 1
                // s. A timeout and a Wake both lead to the next pass.
                await wakeUp.WaitAsync(TimeSpan.FromSeconds(Math.Max(1, AlreFenConfig.Service.ExecutionDispatcherThrottle)), cancellationToken);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                // Any other failure, such as a database error, is logged and followed by a
                // one-second pause so the loop does not spin. The pause uses
                // CancellationToken.None, so shutdown does not cut it short.
                Logger.Log(MessageLevel.Error, "Execution dispatcher error: " + ex.Message, "Service", ex.ToString(), ex);
                await Task.Delay(1000, CancellationToken.None);
            }
        }

        // Give the executions this loop started a moment to record how they ended.
        foreach (var run in started)
            run.Cancellation.Cancel();
        // Waits until all started executions end or 10 seconds pass, whichever comes first, so
        // shutdown is never held longer than that.
        await Task.WhenAny(Task.WhenAll(started.Select(r => r.Task)), Task.Delay(10000));
    }

    /// <summary>
    /// Makes the dispatcher check for new executions and cancellation requests now.
    /// </summary>
    public static void Wake()
    {
        // Checking CurrentCount first keeps the semaphore from building up a backlog of releases
        // that would trigger several passes in a row.
        if (wakeUp.CurrentCount == 0)
            wakeUp.Release();
    }

    private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
    {
        try
        {
            // GetTypes throws if any type fails to load; the exception's Types array then holds
            // null in place of each failed type.
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            // A type whose dependencies cannot be loaded is no reason to lose the others.
            return ex.Types.Where(t => t != null);
        }
    }

    /// <summary>
    /// A null code returns null, because Dictionary.TryGetValue throws on a null key.
    /// </summary>
    internal static Type GetScheduledTaskType(string code) => code != null && taskTypes.Value.TryGetValue(code, out var type) ? type : null;

    private static async Task DispatchAsync(List<RunningExecution> started)
    {
        // Cancellation is checked first, with one database read per running execution on each
        // pass.
        foreach (var run in running.Values)
        {
            if ((await DB.Executions_GetExecutionAsync(run.Row.Execution_Id))?.CanceledOn_Date != null)
                run.Cancellation.Cancel();
        }

        // Pending rows keep being run while Service.DisableApiAndJobs is set (the scheduler queues
        // nothing new then), so whoever set it can wait for the queue to drain.
        foreach (var row in await DB.Executions_GetExecutionsForDispatcherAsync())
        {
            // Only pending ("P") rows that are not in mode "S" and not already running get
            // started.
            if (row.ExecutionRunState_Code != "P" || row.ExecutionMode_Code == "S" || running.ContainsKey(row.Execution_Id))
                continue;

            var run = new RunningExecution(row, new CancellationTokenSource());
            // A failed TryAdd means the id is already tracked, so no second task is started for
            // it.
            if (!running.TryAdd(row.Execution_Id, run))
                continue;
            // Pruning here keeps the shutdown list from growing over the life of the service.
            started.RemoveAll(r => r.Task.IsCompleted);
            started.Add(run);
            // Task.Run keeps the job's synchronous start and its database calls off the dispatch
            // loop. Until this assignment, Task is still Task.CompletedTask.
            run.Task = Task.Run(() => ExecuteAsync(run));
        }
    }

    private static async Task ExecuteAsync(RunningExecution run)
    {
        int executionId = run.Row.Execution_Id;
        var token = run.Cancellation.Token;
        try
        {
            // Marked as begun before the log scope exists; a failure here skips to the outer catch
            // and completes the execution with "E".
            await DB.Executions_BeginExecutionAsync(executionId);
            // The scope name falls back from the execution type name to the task type code and
            // then to "Execution".
            var name = run.Row.ExecutionType_Name ?? run.Row.ScheduledTaskType_Code ?? "Execution";
            var log = new ManualExecutionLogScope(executionId, (await DB.Executions_CreateLogScopeAsync(executionId, PrivobexLib.UTF8Encoding.GetBytes(name), null, DateTime.UtcNow)).Value);
            try
            {
                // Row holds the values read when the execution was dispatched. If it was already
                // canceled then, the token is canceled so the throw below ends it through the
                // canceled branch, which logs the cancellation.
                if (run.Row.CanceledOn_Date != null)
                    run.Cancellation.Cancel();
                token.ThrowIfCancellationRequested();

                Task work;
                // "T" rows run a scheduled task; every other mode that reaches here ("S" was
                // filtered out) is treated as a manual execution stored as persisted XML.
                if (run.Row.ExecutionMode_Code == "T")
                {
                    // An unknown type code is an ExecutionFailureException, so only its message is
                    // logged as an error and the execution completes with "E".
                    var type = GetScheduledTaskType(run.Row.ScheduledTaskType_Code) ?? throw new ExecutionFailureException($"There is no scheduled task of type \"{run.Row.ScheduledTaskType_Code}\".");
                    var task = (ScheduledTaskBase)Activator.CreateInstance(type);
                    task.ExecutionLog = log;
                    // Set before the job starts so status queries can report progress while it
                    // runs.
                    run.Job = task;
                    work = task.ExecuteAsync(new ScheduledTaskContext { ExecutionId = executionId, FeedId = run.Row.Feed_Id, ConnectorId = run.Row.Connector_Id, CancellationToken = token });
                }
                else
                {
                    // A configuration that is not a ManualExecution fails the same way as an
                    // unknown task type.
                    var execution = Persistence.DeserializeFromPersistedObjectXml(run.Row.Execution_Configuration) as ManualExecution ?? throw new ExecutionFailureException("The execution's configuration is not a manual execution.");
                    run.Job = execution;
                    // Context hands the job its id, the token that DispatchAsync cancels and the
                    // log scope.
                    work = execution.ExecuteAsync(new Context(executionId, token, log));
                }

                // A canceled execution ends when its job stops, so nothing it does afterwards goes unlogged.
                await work;
            }
            catch (ExecutionFailureException ex)
            {
                // Expected failures log only their message, with no exception attached.
                log.LogError(ex.Message);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Only cancellation from this run's own token counts as canceled; an
                // OperationCanceledException from anywhere else falls to the unhandled branch.
                log.LogError("The execution was canceled.");
            }
            catch (Exception ex)
            {
                log.LogError("Unhandled exception: " + ex.Message, ex);
            }
            finally
            {
                ((IDisposable)log).Dispose();
            }

            // The status comes from the highest level across all of the execution's log scopes. A
            // highest level of Warning gives "W", Error or above gives "E", and anything lower
            // gives "S". An exception here goes to the outer catch, which completes with "E".
            var highest = (await DB.Executions_GetExecutionLogScopesAsync(executionId)).Max(s => s.HighestLogEntry_Level);
            var status = highest >= (int)MessageLevel.Error ? "E" : highest >= (int)MessageLevel.Warning ? "W" : "S";
            await DB.Executions_CompleteExecutionAsync(executionId, status);
        }
        catch (Exception ex)
        {
            // This catch handles failures outside the job itself: beginning the execution,
            // creating the scope, computing the status or completing it.
            Logger.Log(MessageLevel.Error, $"Execution #{executionId} could not be run: " + ex.Message, "Service", ex.ToString(), ex);
            try
            {
                // A second failure here is swallowed so the finally still removes the entry.
                await DB.Executions_CompleteExecutionAsync(executionId, "E");
            }
            catch
            {
            }
        }
        finally
        {
            // Removal comes last, so status queries still see the execution until its outcome has
            // been written.
            running.TryRemove(executionId, out _);
        }
    }

    /// <summary>
    /// Links a dispatched row to its cancellation source, its task and the job object the status
    /// queries read.
    /// </summary>
    private sealed class RunningExecution(Executions_Extended row, CancellationTokenSource cancellation)
    {
        public Executions_Extended Row { get; } = row;
        public CancellationTokenSource Cancellation { get; } = cancellation;
        /// <summary>
        /// Defaults to a completed task, so shutdown waiting and pruning work even before Task.Run
        /// has assigned the real one.
        /// </summary>
        public Task Task { get; set; } = Task.CompletedTask;
        /// <summary>
        /// Null until ExecuteAsync creates the job, then either a ScheduledTaskBase or a
        /// ManualExecution.
        /// </summary>
        public object Job { get; set; }
    }

    /// <summary>
    /// The context passed to ManualExecution.ExecuteAsync; it carries the same token and log scope
    /// that ExecuteAsync uses.
    /// </summary>
    private sealed class Context(int executionId, CancellationToken cancellationToken, ManualExecutionLogScope log) : IManualExecutionContext
    {
        public int ExecutionId { get; } = executionId;
        public CancellationToken CancellationToken { get; } = cancellationToken;
        public ManualExecutionLogScope Log { get; } = log;
    }
}
