/*
 * Tests the data layer against the PostgreSQL database prepared by TestDatabase.InitCore at the
 * start of each test. The tests use names from Unique so that rows left by other runs don't match
 * their lookups.
 */
using Privobex.AlreFen.Data;
using Privobex.Data;
using Xunit;

namespace AlreFen.Tests;

/// <summary>
/// The data layer's rules on PostgreSQL, through the real DB.Context and the SDK's DatabaseContext stand-in:
/// a procedure returning nothing runs as CALL, everything else as SELECT * FROM a function; INOUT parameters come back
/// from the first row; table-valued parameters travel as jsonb; override batches give several result sets; transactions
/// and kept connections hold.
/// </summary>
[Collection("AlreFenCore")]
public class DataLayerTests
{
    private static void Init() => TestDatabase.InitCore();

    [Fact]
    public async Task Feed_IsCreatedReadAndDeleted_ThroughFunctionsAndProcedures()
    {
        Init();
        var name = Unique("data");
        // The feed id comes back from the create call and is then used for every lookup.
        int? id = DB.Feeds_CreateFeed(name, "NuGet", "<FeedConfig />");
        Assert.True(id > 0);

        // Named arguments choose the lookup by id or by name; both must return the same row.
        var byId = DB.Feeds_GetFeed(Feed_Id: id);
        var byName = await DB.Feeds_GetFeedAsync(Feed_Name: name);
        Assert.Equal(name, byId.Feed_Name);
        Assert.Equal(id, byName.Feed_Id);
        Assert.Equal("NuGet", byName.FeedType_Name);
        Assert.Equal(YNIndicator.Yes, byName.Active_Indicator);
        Assert.Contains(DB.Feeds_GetFeeds(YNIndicator.Yes), f => f.Feed_Id == id);

        await DB.Feeds_DeleteFeedAsync(id);
        // Reading a deleted feed returns null rather than throwing.
        Assert.Null(DB.Feeds_GetFeed(Feed_Id: id));
    }

    [Fact]
    public async Task ApiKeyTasks_TravelAsJsonb_AndComeBackInTheSecondResultSet()
    {
        Init();
        var text = Unique("key");
        // One entry sets only Feed_Id and the other only FeedGroup_Id, so the test shows that
        // unset members come back as null.
        var tasks = new List<TableTypes.ApiKeyTaskEntry> { new() { Feed_Id = 1, Task_Id = 3 }, new() { FeedGroup_Id = 2, Task_Id = 4 } };
        int? keyId = await DB.ApiKeys_CreateOrUpdateApiKeyAsync(text, "test key", "<ApiKey />", text, tasks, null, null, null);
        Assert.True(keyId > 0);
        try
        {
            var all = DB.ApiKeys_GetApiKeys();
            Assert.Contains(all.ApiKeys, k => k.ApiKey_Id == keyId && k.ApiKey_Text == text);
            var mine = all.ApiKeyTasks.Where(t => t.ApiKey_Id == keyId).OrderBy(t => t.Task_Id).ToList();
            Assert.Equal(2, mine.Count);
            Assert.Equal((1, (int?)null, 3), (mine[0].Feed_Id.GetValueOrDefault(), mine[0].FeedGroup_Id, mine[0].Task_Id));
            Assert.Equal((2, 4), (mine[1].FeedGroup_Id.GetValueOrDefault(), mine[1].Task_Id));
        }
        finally
        {
            DB.ApiKeys_DeleteApiKey(keyId); // its configuration is no persisted API key, which the API-key tests would trip over
        }
    }

    [Fact]
    public void Dates_ComeBackAsTheUtcInstantWritten()
    {
        Init();
        var start = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc);
        int? id = DB.Executions_CreateExecution(start, "O", "C", Unique("dates"));
        var row = DB.Executions_GetExecution(id);
        Assert.Equal(start, row.Start_Date);
        // Both the instant and its Kind must survive, so a value returned as local or unspecified
        // time would fail here even with equal ticks.
        Assert.Equal(DateTimeKind.Utc, row.Start_Date.Kind);
    }

    [Fact]
    public async Task Transaction_RollsBackAndCommits()
    {
        Init();
        var rolledBack = Unique("rb");
        var committed = Unique("cm");
        using (var db = new DB.Context())
        {
            db.BeginTransaction();
            db.Feeds_CreateFeed(rolledBack, "NuGet", "<FeedConfig />");
            Assert.NotNull(db.Feeds_GetFeed(Feed_Name: rolledBack));
            db.RollbackTransaction();
            // The row was visible inside the transaction and is gone after rollback on the same
            // context.
            Assert.Null(db.Feeds_GetFeed(Feed_Name: rolledBack));

            await db.BeginTransactionAsync(System.Data.IsolationLevel.ReadCommitted, CancellationToken.None);
            await db.Feeds_CreateFeedAsync(committed, "NuGet", "<FeedConfig />");
            // The static call runs outside the open transaction, so the uncommitted row must not
            // be visible to it yet.
            Assert.Null(DB.Feeds_GetFeed(Feed_Name: committed));
            await db.CommitTransactionAsync(CancellationToken.None);
        }
        Assert.NotNull(DB.Feeds_GetFeed(Feed_Name: committed));
    }

    [Fact]
    public void KeptConnection_ServesSeveralCalls_AndAMissingProcedureFails()
    {
        Init();
        // The true argument makes the context keep its connection across the calls below.
        using var db = new DB.Context(true) { Timeout = 30 };
        var key = Unique("Data.Kept.");
        db.Configuration_SetValue(key, "first");
        // A second write to the same key replaces the first value.
        db.Configuration_SetValue(key, "v");
        Assert.Equal("v", db.Configuration_GetValue(key).Value_Text);
        Assert.Equal("v", db.Configuration_GetValue(key).Value_Text);
        Assert.Null(db.Configuration_GetValue(Unique("Data.Missing.")));
        // Calling a procedure that doesn't exist raises a PostgresException, whose SqlState the
        // next line checks.
        var ex = Assert.ThrowsAny<Npgsql.PostgresException>(() => db.ExecuteNonQuery("Data_NoSuchProcedure", []));
        Assert.Equal("42883", ex.SqlState);
    }
}
