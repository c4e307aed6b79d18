/*
 * Runs manual executions and scheduled tasks end to end against the test database and checks how
 * each one ends. An execution object is serialized into a queued row. A dispatcher started by
 * ExecutionDispatcher.RunAsync then picks it up, either started directly or through the RunAsync
 * and RunQueuedAsync helpers. Each test reads back the finished row's status and run-state codes
 * together with its log as (level, text) pairs. Because dispatchers and the scheduler see rows
 * left by every test, the shared collection keeps these tests from running in parallel, and tests
 * that start their own dispatcher stop and await it in finally.
 */
using System.Text;
using Privobex;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Executions;
using Privobex.AlreFen.Executions.Security;
using Privobex.AlreFen.Extensions.FileSystems;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Assets;
using Privobex.AlreFen.Feeds.Universal;
using Privobex.AlreFen.ScheduledTasks;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.Serialization;
using Xunit;

namespace AlreFen.Tests;

/// <summary>
/// The execution dispatcher and the scheduled-task scheduler against the test database: queued manual executions
/// run from their persisted configuration and end with the status of the highest level logged; cancellation; cron scheduling;
/// then one test for each manual execution and scheduled task that needs no remote server.
/// </summary>
[Collection("AlreFenCore")]
public class ExecutionTests
{
    /// <summary>
    /// Called first by every test that touches the database; the one cron test below never calls
    /// it.
    /// </summary>
    private static void Init() => TestDatabase.InitCore();

    /// <summary>
    /// Stores the execution's XML as a new row with mode "O" and no scheduled task. Nothing runs
    /// until a dispatcher is started, and the returned id is what WaitForCompletionAsync and GetLog
    /// poll.
    /// </summary>
    private static int Queue(TestExecution execution, string name)
        => DB.Executions_CreateExecution(DateTime.UtcNow, "O", null, name, Persistence.SerializeToPersistedObjectXml(execution)).Value;

    /// <summary>A ScheduledTasks row of the task (for the feed, if given), and its execution queued as the scheduler queues it.</summary>
    internal static int QueueScheduledTask(string code, int? feedId = null)
    {
        // The false flag is the one Scheduler_QueuesDueTasksAsScheduledTaskExecutions shows to
        // keep a task from being queued by QueueDueExecutions. So this task runs only through the
        // explicit QueueExecution below.
        var taskId = DB.ScheduledTasks_CreateScheduledTask(code, "0 3 * * *", false, feedId, null).Value;
        // QueueExecution takes the stored task row, not an id, so the row is read back. Single
        // throws if the task is not in the list for feedId, which is why the same feedId is used
        // for creation and lookup.
        return ScheduledTaskScheduler.QueueExecution(DB.ScheduledTasks_GetScheduledTasks(feedId).Single(t => t.ScheduledTask_Id == taskId));
    }

    /// <summary>
    /// Only the new feed's id is returned. With active false the feed is marked inactive after
    /// creation, which DeleteFeedExecution requires before it will delete.
    /// </summary>
    private static int NewFeed(string type, bool active = true)
    {
        var feedId = NewFeed<Feed>(type).FeedId;
        if (!active)
            DB.Feeds_SetFeedProperty(feedId, Active_Indicator: false);
        return feedId;
    }

    [Fact]
    public async Task DeleteFeedExecution_RefusesAnActiveFeed_DeletesAnInactiveOne()
    {
        Init();
        var active = NewFeed("Universal");
        // The active feed is refused: the run ends "E", logs a level-30 message and leaves the
        // feed row in place.
        var (refused, log) = await RunAsync(new DeleteFeedExecution { FeedId = active });
        Assert.Equal("E", refused.ExecutionStatus_Code);
        Assert.Contains(log, l => l.Level == 30 && l.Text.Contains("must be marked as inactive"));
        Assert.NotNull(DB.Feeds_GetFeed(active));

        var inactive = NewFeed("Universal", active: false);
        // Once inactive, the same execution deletes the row. The test also expects it to set
        // TriggerHelmChartMetadataRebuild in the configuration.
        var (deleted, _) = await RunAsync(new DeleteFeedExecution { FeedId = inactive, DeleteFromPackageStore = true });
        Assert.Equal("S", deleted.ExecutionStatus_Code);
        Assert.Null(DB.Feeds_GetFeed(inactive));
        Assert.True(AlreFenConfig.Feeds.TriggerHelmChartMetadataRebuild);
    }

    [Fact]
    public async Task VerifyFeedExecution_VerifiesAndReactivatesTheFeed()
    {
        Init();
        var feedId = NewFeed("Universal");
        // The feed is created active, so the assertion checks the indicator's final value
        // alongside the logged re-activation line.
        var (row, log) = await RunAsync(new VerifyFeedExecution { FeedId = feedId });
        Assert.Equal("S", row.ExecutionStatus_Code);
        Assert.Contains(log, l => l.Text == "Re-activating feed.");
        Assert.True(DB.Feeds_GetFeed(feedId)!.Active_Indicator);
    }

    [Fact]
    public async Task RunRetentionRulesExecution_RunsOnARetentionFeed_FailsForAMissingFeed()
    {
        Init();
        // A fresh Universal feed with DryRun set must end "S"; its log is not checked.
        var (ok, _) = await RunAsync(new RunRetentionRulesExecution { FeedId = NewFeed("Universal"), DryRun = true });
        Assert.Equal("S", ok.ExecutionStatus_Code);

        // Id -1 matches no feed, so the run ends "E" with the not-found line at level 30, compared
        // as an exact (level, text) pair.
        var (missing, log) = await RunAsync(new RunRetentionRulesExecution { FeedId = -1 });
        Assert.Equal("E", missing.ExecutionStatus_Code);
        Assert.Contains((30, "Feed (id=-1) not found."), log);
    }

    [Fact]
    public async Task RebuildExecutions_RunOverEveryFeedOfTheirType()
    {
        Init();
        // They scan every Docker/Helm/APK feed, including what other tests left behind (possibly under another
        // packages root), so each is checked for completing and for handling its own errors.
        foreach (ManualExecution execution in new ManualExecution[] { new RebuildDockerMetadataExecution(), new RebuildHelmChartMetadataExecution(), new GenerateApkChecksumsExecution() })
        {
            var (row, log) = await RunAsync(execution);
            // Only run state "C" is required, not a status, because feeds left by other tests may
            // make these runs log warnings or errors.
            Assert.Equal("C", row.ExecutionRunState_Code);
            Assert.DoesNotContain(log, l => l.Text.StartsWith("Unhandled exception"));
            // The Helm rebuild logs a level-20 notice when Web.BaseUrl is empty, so this check
            // applies only in that configuration.
            if (execution is RebuildHelmChartMetadataExecution && string.IsNullOrEmpty(AlreFenConfig.Web.BaseUrl))
                Assert.Contains((20, "Web.BaseUrl not configured. Container images will not be scanned and linked."), log);
        }
    }

    [Fact]
    public async Task ImportUsersAndGroupsExecution_DryRunChangesNothing_RealRunCreatesUsersAndGroups()
    {
        Init();
        // The first eight hex digits of a new Guid keep the names unique, so a rerun against the
        // same database never finds the user or group already present.
        var user = "imported" + Guid.NewGuid().ToString("N")[..8];
        var group = "importedgroup" + Guid.NewGuid().ToString("N")[..8];
        // With $$ on the raw string, only {{...}} interpolates and single braces stay literal
        // JSON. The result is one group and one user who belongs to it.
        var json = Encoding.UTF8.GetBytes($$"""{"Groups":["{{group}}"],"Users":[{"UserName":"{{user}}","DisplayName":"Imported User","EmailAddress":"u@example.test","Groups":["{{group}}"],"Password":"Secret123!"}]}""");

        // A dry run ends "W", logs the dry-run notice at level 20 and creates no user.
        var (dry, dryLog) = await RunAsync(new ImportUsersAndGroupsExecution { UsersJson = json, DryRun = true });
        Assert.Equal("W", dry.ExecutionStatus_Code);
        Assert.Contains(dryLog, l => l.Level == 20 && l.Text.StartsWith("Dry run mode is enabled"));
        Assert.Empty(DB.Users_GetUsers(user));

        // The same bytes without DryRun create the user with its display name and the group.
        var (real, _) = await RunAsync(new ImportUsersAndGroupsExecution { UsersJson = json });
        Assert.Equal("S", real.ExecutionStatus_Code);
        Assert.Equal("Imported User", Assert.Single(DB.Users_GetUsers(user)).Display_Name);
        Assert.Contains(DB.Users_GetGroups(), g => g.Group_Name == group);

        // Two group names, "a" and "A", in one import fail validation, and the run ends "E".
        var (invalid, invalidLog) = await RunAsync(new ImportUsersAndGroupsExecution { UsersJson = Encoding.UTF8.GetBytes("""{"Groups":["a","A"],"Users":[]}""") });
        Assert.Equal("E", invalid.ExecutionStatus_Code);
        Assert.Contains(invalidLog, l => l.Text.StartsWith("Imported configuration failed validation"));
    }

    [Fact]
    public async Task ImportPrivilegesExecution_CreatesTheRoleAndItsPrivilege()
    {
        Init();
        var role = "importedrole" + Guid.NewGuid().ToString("N")[..8];
        // One role with two attributes, granted to the Everyone group without restriction.
        var json = Encoding.UTF8.GetBytes($$"""{"Tasks":[{"Name":"{{role}}","Description":"Imported role","Attributes":["Feeds_Read","Feeds_DownloadPackage"],"Permissions":[{"PrincipalName":"Everyone","IsUser":false,"Restrict":false}]}]}""");

        var (dry, _) = await RunAsync(new ImportPrivilegesExecution { PrivilegesJson = json, DryRun = true });
        Assert.Equal("W", dry.ExecutionStatus_Code);
        Assert.DoesNotContain(DB.Security_GetPrivileges(), p => p.Role_Name == role);

        var (real, log) = await RunAsync(new ImportPrivilegesExecution { PrivilegesJson = json });
        // The joined log text is the assertion message, so a failing import shows its own reason.
        Assert.True(real.ExecutionStatus_Code == "S", string.Join(" | ", log.Select(l => l.Text)));
        Assert.Contains(DB.Security_GetPrivileges(), p => p.Role_Name == role && p.Principal_Name == "Everyone");

        // A mirrored re-import leaves the privilege once.
        Assert.Equal("S", (await RunAsync(new ImportPrivilegesExecution { PrivilegesJson = json, Mirror = true })).Row.ExecutionStatus_Code);
        // Single with a predicate fails on zero or on two matching privileges, so a duplicate left
        // by the mirrored run would be caught.
        Assert.Single(DB.Security_GetPrivileges(), p => p.Role_Name == role);
    }

    [Fact]
    public async Task DockerAndMigrationExecutions_CompleteWithNothingToDo()
    {
        Init();
        // A new Docker feed has no blobs, so the scan has nothing to do and ends "S".
        Assert.Equal("S", (await RunAsync(new ScanDockerBlobsExecution { FeedId = NewFeed("Docker") })).Row.ExecutionStatus_Code);

        // This inactive feed is not in the migration list and must stay inactive afterwards.
        var inactive = NewFeed("Universal", active: false);
        var (migration, _) = await RunAsync(new MigrateFeedsForAlreFen23Execution { FeedsToMigrate = [] });
        Assert.Equal("S", migration.ExecutionStatus_Code);
        // The state string is "S" followed by the run's own id; for example, execution 42 leaves
        // "S42".
        Assert.Equal("S" + migration.Execution_Id, AlreFenConfig.Feeds.AlreFen23FeedMigrationState);
        Assert.False(DB.Feeds_GetFeed(inactive)!.Active_Indicator);
    }

    [Fact]
    public async Task MigrateFeedsForAlreFen23Execution_ImportsLegacyUniversalPackagesWithTheirVersions()
    {
        Init();
        // The feed object is disposed at the end of the test through using var, and its FeedId
        // anchors the legacy rows inserted below.
        using var feed = NewFeed<UPackFeed>("Universal");
        // Next's upper bound is exclusive, so the first id lies in [1, int.MaxValue/2) and the
        // second in [int.MaxValue/2, int.MaxValue). The two can never collide with each other, and
        // colliding with earlier runs' rows is unlikely.
        var ids = new[] { Random.Shared.Next(1, int.MaxValue / 2), Random.Shared.Next(int.MaxValue / 2, int.MaxValue) };
        // The rows go straight into the AlreFenPackages and AlreFenPackageVersions tables with
        // Npgsql, giving the migration legacy data to read.
        using (var conn = new Npgsql.NpgsqlConnection(SharedConfig.PostgresConnectionString))
        {
            conn.Open();
            // hello has two versions and world one: three version rows across two packages, the
            // counts in the log line checked below.
            foreach (var (id, name, versions) in new[] { (ids[0], "hello", new[] { "1.0.0", "2.0.0" }), (ids[1], "world", new[] { "0.1.0" }) })
            {
                using var pkg = new Npgsql.NpgsqlCommand("INSERT INTO \"AlreFenPackages\" (\"AlreFenPackage_Id\", \"Feed_Id\", \"Group_Name\", \"Package_Name\", \"LatestVersion_Text\", \"Listed_Indicator\", \"Download_Count\") VALUES (@id, @feed, 'acme', @name, @latest, TRUE, 0)", conn);
                pkg.Parameters.AddWithValue("id", id);
                pkg.Parameters.AddWithValue("feed", feed.FeedId);
                pkg.Parameters.AddWithValue("name", name);
                // versions[^1] is the last element, so hello's latest version is 2.0.0 and world's
                // is 0.1.0.
                pkg.Parameters.AddWithValue("latest", versions[^1]);
                pkg.ExecuteNonQuery();
                foreach (var version in versions)
                {
                    using var ver = new Npgsql.NpgsqlCommand("INSERT INTO \"AlreFenPackageVersions\" (\"AlreFenPackage_Id\", \"Version_Text\", \"Published_Date\", \"Package_Size\", \"PackageHash_Bytes\", \"PackageMetadata_Bytes\", \"Download_Count\", \"Cached_Indicator\", \"Listed_Indicator\", \"Virtual_Indicator\") VALUES (@id, @version, now(), 10, @hash, @manifest, 1, FALSE, TRUE, FALSE)", conn);
                    ver.Parameters.AddWithValue("id", id);
                    ver.Parameters.AddWithValue("version", version);
                    ver.Parameters.AddWithValue("hash", new byte[20]);
                    // The metadata is a JSON manifest whose group, name and version match the
                    // package row it belongs to.
                    ver.Parameters.AddWithValue("manifest", Encoding.UTF8.GetBytes($$"""{"group":"acme","name":"{{name}}","version":"{{version}}"}"""));
                    ver.ExecuteNonQuery();
                }
            }
        }

        // With VerboseLogging set, the log must hold the level-0 summary of three rows read into
        // two packages.
        var (_, log) = await RunAsync(new MigrateFeedsForAlreFen23Execution { FeedsToMigrate = [feed.FeedName], VerboseLogging = true });
        Assert.Contains((0, "Read 3 rows into 2 packages."), log);
        // Versions come back newest first: hello yields 2.0.0 then 1.0.0.
        Assert.Equal(["2.0.0", "1.0.0"], (await ToListAsync(feed.GetVersionsAsync("acme", "hello", default))).Select(p => p.PUrl.Version));
        Assert.Equal(["0.1.0"], (await ToListAsync(feed.GetVersionsAsync("acme", "world", default))).Select(p => p.PUrl.Version));
    }

    [Fact]
    public async Task FeedCleanupAndDockerGarbageCollectionTasks_RunForTheirFeed()
    {
        Init();
        // Each feed-bound task type is paired with the feed type it works on.
        foreach (var (code, type) in new[] { ("FeedCleanup", "Universal"), ("DockerGarbageCollection", "Docker") })
        {
            var feedId = NewFeed(type);
            var (row, log) = await RunQueuedAsync(QueueScheduledTask(code, feedId));
            // Either "S" or "W" passes. The message carries the task code, the status and the log,
            // so a failure can be diagnosed.
            Assert.True(row.ExecutionStatus_Code is "S" or "W", $"{code}: {row.ExecutionStatus_Code} {string.Join(" | ", log.Select(l => l.Text))}");
            // The finished row keeps the feed id and the task type code given when the task was
            // queued.
            Assert.Equal(feedId, row.Feed_Id);
            Assert.Equal(code, row.ScheduledTaskType_Code);
        }
    }

    [Fact]
    public async Task DummyTask_RunsUntilCanceled()
    {
        Init();
        var id = QueueScheduledTask("Dummy");
        using var cts = new CancellationTokenSource();
        // The dispatcher runs on its own token, which the finally block cancels.
        var dispatcher = ExecutionDispatcher.RunAsync(cts.Token);
        try
        {
            // A cancel that comes before the task has begun its work skips it; this one comes once the task has logged.
            for (int i = 0; i < 300 && GetLog(id).Count == 0; i++)
                await Task.Delay(100);
            // The cancel is a database change, and Wake follows it so the dispatcher picks up the
            // request.
            DB.Executions_CancelExecution(id);
            ExecutionDispatcher.Wake();
            Assert.Equal("E", (await WaitForCompletionAsync(id)).ExecutionStatus_Code);
            // The log holds exactly these two lines in this order: the task's level-0 line, then
            // the level-30 cancel notice.
            Assert.Equal([(0, "Testing..."), (30, "The execution was canceled.")], GetLog(id));
        }
        finally
        {
            // Canceling the token ends the dispatcher loop. Awaiting it makes any exception from
            // the loop fail the test.
            cts.Cancel();
            await dispatcher;
        }
    }

    [Fact]
    public async Task ImportCloudAssetsExecution_CopiesADirectoryTreeIntoAnAssetFeed()
    {
        Init();
        // One file at the root and one in sub, so the import has to walk into subfolders; "Import
        // complete" counts both.
        var source = Directory.CreateTempSubdirectory("alrefen-assets-src-").FullName;
        File.WriteAllText(Path.Combine(source, "readme.txt"), "hello");
        Directory.CreateDirectory(Path.Combine(source, "sub"));
        File.WriteAllText(Path.Combine(source, "sub", "data.bin"), "0123456789");
        var feedId = NewFeed("Asset");

        // DirectoryFileSystem exposes the local folder as the import source, and files land under
        // "imported" in the asset feed.
        var (row, log) = await RunAsync(new ImportCloudAssetsExecution { FeedId = feedId, Source = new DirectoryFileSystem(source), TargetRoot = "imported" });
        Assert.True(row.ExecutionStatus_Code == "S", string.Join(" | ", log.Select(l => l.Text)));
        Assert.Contains((10, "Import complete: 2 files imported."), log);

        // The feed is opened again by id to list what was written; the sub folder keeps its name
        // under TargetRoot.
        using var feed = AssetFeed.GetAssetFeed(feedId);
        Assert.Contains(await feed.ListItemsAsync("imported"), i => i.Name == "readme.txt");
        Assert.Contains(await feed.ListItemsAsync("imported/sub"), i => i.Name == "data.bin");
    }

    [Fact]
    public async Task PackageAnalyzerTask_RunsOverEveryFeed()
    {
        Init();
        // Feeds that other tests left behind are analyzed too, so only completion is checked.
        var (row, log) = await RunQueuedAsync(QueueScheduledTask("PackageAnalyzer"));
        // The analyzer scans feeds left by other tests, so only run state "C" and the absence of
        // an unhandled exception are required.
        Assert.Equal("C", row.ExecutionRunState_Code);
        Assert.DoesNotContain(log, l => l.Text.StartsWith("Unhandled exception"));
    }

    [Fact]
    public async Task ExecutionLogRetentionTask_PurgesOldExecutionsButKeepsTheLatest()
    {
        Init();
        // Worked case: four old runs dated 100, 99, 98 and 97 days ago, plus the new run. The
        // latest two are the new run and old[3]. The other three are past 30 days, so three are
        // purged.
        AlreFenConfig.Retention.KeepLatestExecutionCount = 2;
        AlreFenConfig.Retention.KeepExecutionPeriod = 30;
        var taskId = DB.ScheduledTasks_CreateScheduledTask("ExecutionLogRetention", "0 3 * * *", false, null, null).Value;
        // Mode "T" and run state "C" make these look like finished runs of the task created on the
        // line above.
        var old = Enumerable.Range(0, 4).Select(i => DB.Executions_CreateExecution(DateTime.UtcNow.AddDays(-100 + i), "T", "C", "old run", null, taskId, null, null).Value).ToList();

        // The task row is read back and queued the way the scheduler queues it, then run to
        // completion.
        var id = ScheduledTaskScheduler.QueueExecution(DB.ScheduledTasks_GetScheduledTasks().Single(t => t.ScheduledTask_Id == taskId));
        Assert.Equal("S", (await RunQueuedAsync(id)).Row.ExecutionStatus_Code);

        // The run itself and the newest old one are the latest two; the three before them were older than 30 days.
        var left = DB.Executions_GetExecutions(null, taskId, null, null, null, null, null).Select(e => e.Execution_Id).Order().ToList();
        Assert.Equal([old[3], id], left);
        // The count 3 is the four old runs minus old[3], which survives as one of the latest two.
        Assert.Contains((0, $"Found 3 executions to purge for task #{taskId}."), GetLog(id));
    }

    [Fact]
    public async Task Dispatcher_RunsManualExecutions_StatusFollowsHighestLogLevel()
    {
        Init();
        // Five executions are queued before the dispatcher starts, one per mode of TestExecution
        // below.
        var ok = Queue(new TestExecution { Mode = "ok" }, "test ok");
        var warn = Queue(new TestExecution { Mode = "warn" }, "test warn");
        var fail = Queue(new TestExecution { Mode = "fail" }, "test fail");
        var boom = Queue(new TestExecution { Mode = "boom" }, "test boom");
        var wait = Queue(new TestExecution { Mode = "wait" }, "test wait");

        using var cts = new CancellationTokenSource();
        var dispatcher = ExecutionDispatcher.RunAsync(cts.Token);
        try
        {
            // ok ends "S" and warn ends "W". Both a thrown ExecutionFailureException and any other
            // exception end "E".
            Assert.Equal("S", (await WaitForCompletionAsync(ok)).ExecutionStatus_Code);
            Assert.Equal("W", (await WaitForCompletionAsync(warn)).ExecutionStatus_Code);
            Assert.Equal("E", (await WaitForCompletionAsync(fail)).ExecutionStatus_Code);
            Assert.Equal("E", (await WaitForCompletionAsync(boom)).ExecutionStatus_Code);

            // LogInformation lines appear at level 10 and the child scope's LogDebug line at level
            // 0, all in the same execution's log.
            Assert.Contains((10, "mode ok"), GetLog(ok));
            Assert.Contains((0, "in child scope"), GetLog(ok));
            Assert.Contains((30, "expected failure"), GetLog(fail));
            // An exception other than ExecutionFailureException is logged with the "Unhandled
            // exception: " prefix before its message.
            Assert.Contains((30, "Unhandled exception: unexpected"), GetLog(boom));

            // A running execution answers for its progress; a cancel request ends it.
            for (int i = 0; i < 100 && ExecutionDispatcher.GetExecutionStatus(wait) == null; i++)
                await Task.Delay(100);
            // GetExecutionStatus stays null until the job is running. After that it reports
            // TestExecution.GetProgress, which is fixed at 50.
            Assert.Equal(50, ExecutionDispatcher.GetExecutionStatus(wait)?.OverallPercentComplete);
            // The cancel cancels the context token. The TestExecution finally block still waits
            // and logs "stopped", and the row then records the cancel date and status "E".
            DB.Executions_CancelExecution(wait);
            var canceled = await WaitForCompletionAsync(wait);
            Assert.Equal("E", canceled.ExecutionStatus_Code);
            Assert.NotNull(canceled.CanceledOn_Date);
            Assert.Contains((30, "The execution was canceled."), GetLog(wait));
            Assert.Contains((10, "stopped"), GetLog(wait));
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
        // Same task type and cron on both tasks; only the flag differs, and only the true one is
        // ever queued.
        var taskId = DB.ScheduledTasks_CreateScheduledTask("ExecutionLogRetention", "0 3 * * *", true, null, null).Value;
        var inactiveId = DB.ScheduledTasks_CreateScheduledTask("ExecutionLogRetention", "0 3 * * *", false, null, null).Value;

        // Not due before 03:00 after the service started; due once that time has passed.
        ScheduledTaskScheduler.QueueDueExecutions(DateTime.UtcNow);
        Assert.Empty(DB.Executions_GetExecutions(null, taskId, null, null, null, null, null));
        // Two days ahead, at least one 03:00 has passed whatever the current time is, so the task
        // is due.
        ScheduledTaskScheduler.QueueDueExecutions(DateTime.UtcNow.AddDays(2));
        // Two days span two 03:00 occurrences, yet Single requires exactly one queued execution
        // for the task.
        var queued = Assert.Single(DB.Executions_GetExecutions(null, taskId, null, null, null, null, null));
        // A scheduler-queued run carries mode "T", run state "P" and the task's type code.
        Assert.Equal("T", queued.ExecutionMode_Code);
        Assert.Equal("P", queued.ExecutionRunState_Code);
        Assert.Equal("ExecutionLogRetention", queued.ScheduledTaskType_Code);
        Assert.Empty(DB.Executions_GetExecutions(null, inactiveId, null, null, null, null, null));

        // A pending execution is not queued twice.
        ScheduledTaskScheduler.QueueDueExecutions(DateTime.UtcNow.AddDays(2));
        Assert.Single(DB.Executions_GetExecutions(null, taskId, null, null, null, null, null));

        // Leave nothing for the other tests' dispatchers to pick up.
        DB.ScheduledTasks_UpdateScheduledTask(taskId, null, false);
        DB.Executions_DeleteExecution(queued.Execution_Id);
    }

    [Fact]
    public void Scheduler_ReadsFiveAndSixFieldCronExpressions()
    {
        // A fixed UTC instant keeps the window checks the same on every run.
        var after = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc);
        Assert.True(ScheduledTaskScheduler.GetNextOccurrence("*/5 * * * *", after) is { } n5 && n5 > after && n5 <= after.AddMinutes(5));
        Assert.True(ScheduledTaskScheduler.GetNextOccurrence("*/10 * * * * *", after) is { } n6 && n6 > after && n6 <= after.AddSeconds(10));
        Assert.ThrowsAny<Exception>(() => ScheduledTaskScheduler.GetNextOccurrence("not a cron", after));
    }
}

/// <summary>
/// An execution whose Mode selects its behaviour in the dispatcher tests. Mode is marked
/// [Persistent] so it is part of the XML that Queue stores and the dispatcher reads back.
/// </summary>
public sealed class TestExecution : ManualExecution
{
    [Persistent]
    public string Mode { get; set; }

    /// <summary>
    /// Every mode first logs "mode X" and a debug line in a child scope, then branches. A mode with
    /// no case, such as "ok", simply returns.
    /// </summary>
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
                // The controlled failure path: its message is logged at level 30 as given, with no
                // "Unhandled exception" prefix.
                throw new ExecutionFailureException("expected failure");
            case "boom":
                throw new InvalidOperationException("unexpected");
            case "wait":
                try
                {
                    // An infinite delay ends only when the context token is canceled, and it then
                    // throws TaskCanceledException through the finally below.
                    await Task.Delay(Timeout.Infinite, context.CancellationToken);
                }
                finally
                {
                    // Still logged: a canceled execution ends only when its job has stopped.
                    await Task.Delay(300);
                    // This line still appears in the log because the execution is recorded as
                    // finished only after the job has stopped.
                    context.Log.LogInformation("stopped");
                }
                break;
        }
    }

    /// <summary>
    /// The fixed 50 is the OverallPercentComplete the dispatcher test reads back through
    /// GetExecutionStatus.
    /// </summary>
    public override ActiveExecutionStatus GetProgress() => new("waiting", 50);
}
