using System.Diagnostics;
using Npgsql;
using Xunit;

namespace AlreFen.Tests;

public class ProgramStartTests
{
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
        Assert.Equal(installed, CountSchemaObjects(cs));
    }

    [Fact]
    public async Task Run_StartsAgainstDatabase_AndStopsOnCtrlC()
    {
        using var p = TestDatabase.StartProgram(Env(TestDatabase.Installed), "run");
        var ready = await ReadUntilAsync(p, "ready and waiting for executions", TimeSpan.FromSeconds(90));
        Assert.True(ready.Found, ready.Output);

        Process.Start("kill", ["-INT", p.Id.ToString()])!.WaitForExit();
        Assert.True(p.WaitForExit(30_000), "did not stop on SIGINT");
        Assert.Equal(0, p.ExitCode);
    }

    [Fact]
    public async Task Run_WithWrongConnectionString_ReportsDatabaseError()
    {
        var wrong = new NpgsqlConnectionStringBuilder(TestDatabase.ServerConnectionString) { Password = "wrong-password" }.ToString();
        using var p = TestDatabase.StartProgram(Env(wrong), "run");
        var error = await ReadUntilAsync(p, "Database error", TimeSpan.FromSeconds(90));
        p.Kill(true);
        Assert.True(error.Found, error.Output);
        Assert.Contains("password authentication failed", error.Output);
    }

    private static async Task<(bool Found, string Output)> ReadUntilAsync(Process p, string text, TimeSpan timeout)
    {
        var output = new System.Text.StringBuilder();
        var found = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        void OnLine(object _, DataReceivedEventArgs e)
        {
            if (e.Data is null) return;
            lock (output) output.AppendLine(e.Data);
            if (e.Data.Contains(text)) found.TrySetResult(true);
        }
        p.OutputDataReceived += OnLine;
        p.ErrorDataReceived += OnLine;
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();
        var done = await Task.WhenAny(found.Task, Task.Delay(timeout), p.WaitForExitAsync());
        lock (output) return (found.Task.IsCompletedSuccessfully, output.ToString());
    }
}
