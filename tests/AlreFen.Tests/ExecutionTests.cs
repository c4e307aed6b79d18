using System.Text;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Executions;
using Privobex.AlreFen.ScheduledTasks;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.Serialization;
using Xunit;

namespace AlreFen.Tests;

/// <summary>
/// The execution dispatcher and the scheduled-task scheduler (issue 9) against the test database: queued manual executions
/// run from their persisted configuration and end with the status of the highest level logged; cancellation; cron scheduling.
/// </summary>
[Collection("AlreFenCore")]
public class ExecutionTests
{
    private static readonly object initLock = new();
    private static bool initialized;

    private static void Init()
    {
        lock (initLock)
        {
            if (initialized)
                return;
            _ = TestDatabase.Installed;
            Environment.SetEnvironmentVariable("ASPNETCORE_URLS", "http://localhost:8624/;https://localhost:8625/");
            SharedConfig.Initialize(true);
            AlreFenConfig.Service.ExecutionDispatcherThrottle = 1;
            initialized = true;
        }
    }

    private static int Queue(TestExecution execution, string name)
        => DB.Executions_CreateExecution(DateTime.UtcNow, "O", null, name, Persistence.SerializeToPersistedObjectXml(execution)).Value;

    private static async Task<Tables.Executions_Extended> WaitForCompletionAsync(int executionId)
    {
        for (int i = 0; i < 200; i++)
        {
            var row = DB.Executions_GetExecution(executionId);
            if (row?.ExecutionRunState_Code == "C")
                return row;
            await Task.Delay(100);
        }
        throw new TimeoutException($"Execution #{executionId} did not complete.");
    }

    private static List<(int Level, string Text)> GetLog(int executionId)
        => DB.Executions_GetExecutionLogScopes(executionId)
            .SelectMany(s => DB.Executions_GetLogEntries(executionId, s.Scope_Sequence, null, true))
            .Select(e => ((int)e.LogEntry_Level, Encoding.UTF8.GetString(e.LogEntry_Text)))
            .ToList();

    [Fact]
    public async Task Dispatcher_RunsManualExecutions_StatusFollowsHighestLogLevel()
    {
        Init();
        var ok = Queue(new TestExecution { Mode = "ok" }, "test ok");
        var warn = Queue(new TestExecution { Mode = "warn" }, "test warn");
        var fail = Queue(new TestExecution { Mode = "fail" }, "test fail");
        var boom = Queue(new TestExecution { Mode = "boom" }, "test boom");
        var wait = Queue(new TestExecution { Mode = "wait" }, "test wait");

        using var cts = new CancellationTokenSource();
        var dispatcher = ExecutionDispatcher.RunAsync(cts.Token);
        try
        {
            Assert.Equal("S", (await WaitForCompletionAsync(ok)).ExecutionStatus_Code);
            Assert.Equal("W", (await WaitForCompletionAsync(warn)).ExecutionStatus_Code);
            Assert.Equal("E", (await WaitForCompletionAsync(fail)).ExecutionStatus_Code);
            Assert.Equal("E", (await WaitForCompletionAsync(boom)).ExecutionStatus_Code);

            Assert.Contains((10, "mode ok"), GetLog(ok));
            Assert.Contains((0, "in child scope"), GetLog(ok));
            Assert.Contains((30, "expected failure"), GetLog(fail));
            Assert.Contains((30, "Unhandled exception: unexpected"), GetLog(boom));

            // A running execution answers for its progress; a cancel request ends it.
            for (int i = 0; i < 100 && ExecutionDispatcher.GetExecutionStatus(wait) == null; i++)
                await Task.Delay(100);
            Assert.Equal(50, ExecutionDispatcher.GetExecutionStatus(wait)?.OverallPercentComplete);
            DB.Executions_CancelExecution(wait);
            var canceled = await WaitForCompletionAsync(wait);
            Assert.Equal("E", canceled.ExecutionStatus_Code);
            Assert.NotNull(canceled.CanceledOn_Date);
            Assert.Contains((30, "The execution was canceled."), GetLog(wait));
        }
        finally
        {
            cts.Cancel();
            await dispatcher;
        }
    }

    [Fact]
    public void Scheduler_QueuesDueTasksAsScheduledTaskExecutions()
    {
        Init();
        var taskId = DB.ScheduledTasks_CreateScheduledTask("ExecutionLogRetention", "0 3 * * *", true, null, null).Value;
        var inactiveId = DB.ScheduledTasks_CreateScheduledTask("ExecutionLogRetention", "0 3 * * *", false, null, null).Value;

        // Not due before 03:00 after the service started; due once that time has passed.
        ScheduledTaskScheduler.QueueDueExecutions(DateTime.UtcNow);
        Assert.Empty(DB.Executions_GetExecutions(null, taskId, null, null, null, null, null));
        ScheduledTaskScheduler.QueueDueExecutions(DateTime.UtcNow.AddDays(2));
        var queued = Assert.Single(DB.Executions_GetExecutions(null, taskId, null, null, null, null, null));
        Assert.Equal("T", queued.ExecutionMode_Code);
        Assert.Equal("P", queued.ExecutionRunState_Code);
        Assert.Equal("ExecutionLogRetention", queued.ScheduledTaskType_Code);
        Assert.Empty(DB.Executions_GetExecutions(null, inactiveId, null, null, null, null, null));

        // A pending execution is not queued twice.
        ScheduledTaskScheduler.QueueDueExecutions(DateTime.UtcNow.AddDays(2));
        Assert.Single(DB.Executions_GetExecutions(null, taskId, null, null, null, null, null));
    }

    [Fact]
    public void Scheduler_ReadsFiveAndSixFieldCronExpressions()
    {
        var after = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc);
        Assert.True(ScheduledTaskScheduler.GetNextOccurrence("*/5 * * * *", after) is { } n5 && n5 > after && n5 <= after.AddMinutes(5));
        Assert.True(ScheduledTaskScheduler.GetNextOccurrence("*/10 * * * * *", after) is { } n6 && n6 > after && n6 <= after.AddSeconds(10));
        Assert.ThrowsAny<Exception>(() => ScheduledTaskScheduler.GetNextOccurrence("not a cron", after));
    }
}

public sealed class TestExecution : ManualExecution
{
    [Persistent]
    public string Mode { get; set; }

    public override async Task ExecuteAsync(IManualExecutionContext context)
    {
        context.Log.LogInformation("mode " + this.Mode);
        using (var child = context.Log.CreateChildScope("child"))
            child.LogDebug("in child scope");
        switch (this.Mode)
        {
            case "warn":
                context.Log.LogWarning("a warning");
                break;
            case "fail":
                throw new ExecutionFailureException("expected failure");
            case "boom":
                throw new InvalidOperationException("unexpected");
            case "wait":
                await Task.Delay(Timeout.Infinite, context.CancellationToken);
                break;
        }
    }

    public override ActiveExecutionStatus GetProgress() => new("waiting", 50);
}
