using System.Diagnostics;
using Npgsql;
using Privobex.AlreFen.Data.Embedded;
using Xunit;

namespace AlreFen.Tests;

// In the core tests' collection: the started program's dispatcher would otherwise take the rows that they queue.
[Collection("AlreFenCore")]
public class ProgramStartTests
{
    /// <summary>
    /// The fixed port is safe because tests in one xUnit collection never run in parallel.
    /// </summary>
    private static Dictionary<string, string> Env(string connectionString) => new()
    {
        ["ALREFEN_POSTGRES_CONNECTION_STRING"] = connectionString,
        ["ASPNETCORE_URLS"] = "http://localhost:8624/",
    };

    private static long CountSchemaObjects(string cs)
    {
        using var conn = new NpgsqlConnection(cs);
        conn.Open();
        using var cmd = new NpgsqlCommand("SELECT (SELECT count(*) FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace WHERE n.nspname = 'public') + (SELECT count(*) FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE n.nspname = 'public')", conn);
        // count(*) is bigint, so the sum of functions and relations in the public schema comes
        // back as long.
        return (long)cmd.ExecuteScalar()!;
    }

    [Fact]
    public void InedosqlUpdate_InstallsSchemaOnce()
    {
        var cs = TestDatabase.CreateEmpty();
        var args = new[] { "inedosql", "update", TestDatabase.ScriptsPath, "--platform=pgsql", "--connection-string=" + cs };

        var first = TestDatabase.RunProgram(null, args);
        Assert.True(first.ExitCode == 0, first.Output);
        var installed = CountSchemaObjects(cs);
        Assert.True(installed > 100, $"only {installed} schema objects");

        var second = TestDatabase.RunProgram(null, args);
        Assert.True(second.ExitCode == 0, second.Output);
        // An unchanged count shows that the second update installed nothing.
        Assert.Equal(installed, CountSchemaObjects(cs));
    }

    [Fact]
    public async Task Run_StartsAgainstDatabase_AndStopsOnCtrlC()
    {
        await RunUntilReadyAsync(TestDatabase.Installed);
    }

    [Fact]
    public async Task Run_WithWrongConnectionString_ReportsDatabaseError()
    {
        // Only the password differs from the server's connection string, so the expected failure
        // is authentication.
        var wrong = new NpgsqlConnectionStringBuilder(TestDatabase.ServerConnectionString) { Password = "wrong-password" }.ToString();
        using var p = TestDatabase.StartProgram(Env(wrong), "run");
        var error = await ReadUntilAsync(p, "Database error", TimeSpan.FromSeconds(90));
        // Killed before asserting, so a missing message does not leave the program running.
        p.Kill(true);
        Assert.True(error.Found, error.Output);
        Assert.Contains("password authentication failed", error.Output);
    }

    [Fact]
    public async Task Run_InitializesStartsAndUpdatesTheEmbeddedDatabase()
    {
        // Needs root and the layout the README describes (gosu, /usr/lib/postgresql/17); CI arranges both. An existing
        // embedded cluster or connection file is left alone.
        if (Environment.UserName != "root" || !File.Exists("/usr/sbin/gosu") || !File.Exists("/usr/lib/postgresql/17/bin/pg_ctl")
            || EmbeddedDatabaseMan.IsConfigured || File.Exists("/var/alrefen/packages/.pgsqlconn"))
            return;
        try
        {
            var first = await RunUntilReadyAsync("Host=127.0.0.1;Port=5728");
            Assert.Contains("Initializing the embedded database", first);
            Assert.Contains("change script(s) executed.", first);

            Assert.Equal(0, (await EmbeddedDatabaseMan.StopDatabaseAsync()).ExitCode);
            Assert.Equal(EmbeddedDatabaseStatus.Stopped, await EmbeddedDatabaseMan.GetDatabaseStatusAsync());
            // The first run wrote the connection string with the cluster's password to the connection file.
            var second = await RunUntilReadyAsync(File.ReadAllText("/var/alrefen/packages/.pgsqlconn"));
            Assert.Contains("Starting the embedded database", second);
            Assert.Contains("The database is up to date.", second);
            Assert.Equal(EmbeddedDatabaseStatus.OK, await EmbeddedDatabaseMan.GetDatabaseStatusAsync());
        }
        finally
        {
            await EmbeddedDatabaseMan.StopDatabaseAsync();
            if (Directory.Exists(EmbeddedDatabaseMan.DataDirectory))
                Directory.Delete(EmbeddedDatabaseMan.DataDirectory, true);
            File.Delete("/var/alrefen/packages/.pgsqlconn");
        }
    }

    /// <summary>
    /// `AlreFen run` against the connection string (the embedded database where it names 127.0.0.1 port 5728), until it is ready;
    /// then SIGINT, which stops it with exit code 0. Returns its output.
    /// </summary>
    private static async Task<string> RunUntilReadyAsync(string connectionString)
    {
        using var p = TestDatabase.StartProgram(Env(connectionString), "run");
        var ready = await ReadUntilAsync(p, "ready and waiting for executions", TimeSpan.FromSeconds(90));
        // Process.Kill sends SIGKILL, so SIGINT goes through the kill command to exercise the
        // graceful shutdown that must end with exit code 0.
        Process.Start("kill", ["-INT", p.Id.ToString()])!.WaitForExit();
        var stopped = p.WaitForExit(30_000);
        if (!stopped)
            p.Kill(true); // leave no program behind to take the other tests' queued rows
        // Assertions come after the stop, so a failed wait still leaves no running program behind.
        Assert.True(ready.Found, ready.Output);
        Assert.True(stopped, "did not stop on SIGINT");
        Assert.Equal(0, p.ExitCode);
        return ready.Output;
    }

    private static async Task<(bool Found, string Output)> ReadUntilAsync(Process p, string text, TimeSpan timeout)
    {
        var output = new System.Text.StringBuilder();
        // Continuations run asynchronously so that the awaiting test does not resume on the
        // output-reader thread that raised the event.
        var found = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        void OnLine(object _, DataReceivedEventArgs e)
        {
            // A null line marks the end of that stream.
            if (e.Data is null) return;
            // Standard output and standard error events can arrive on different threads, so both
            // append under the same lock.
            lock (output) output.AppendLine(e.Data);
            if (e.Data.Contains(text)) found.TrySetResult(true);
        }
        p.OutputDataReceived += OnLine;
        p.ErrorDataReceived += OnLine;
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();
        // This also returns when the program exits or the timeout passes; the result comes from
        // the completion source, not from which task finished.
        var done = await Task.WhenAny(found.Task, Task.Delay(timeout), p.WaitForExitAsync());
        lock (output) return (found.Task.IsCompletedSuccessfully, output.ToString());
    }
}
