using System.Diagnostics;
using Npgsql;

namespace AlreFen.Tests;

/// <summary>
/// A fresh database on the PostgreSQL server that ALREFEN_POSTGRES_CONNECTION_STRING names (CI starts one),
/// with the schema installed through the program's own `inedosql update` command.
/// </summary>
public static class TestDatabase
{
    public static string ServerConnectionString => Environment.GetEnvironmentVariable("ALREFEN_POSTGRES_CONNECTION_STRING")
        ?? throw new InvalidOperationException("Set ALREFEN_POSTGRES_CONNECTION_STRING to a PostgreSQL server (see README).");

    public static string ProgramPath => Path.Combine(AppContext.BaseDirectory, "AlreFen.dll");
    public static string ScriptsPath => Path.Combine(AppContext.BaseDirectory, "SqlScriptsPostgres.zip");

    public static string CreateEmpty()
    {
        var name = "alrefen_test_" + Guid.NewGuid().ToString("N")[..12];
        using (var conn = new NpgsqlConnection(ServerConnectionString))
        {
            conn.Open();
            using var cmd = new NpgsqlCommand($"CREATE DATABASE \"{name}\"", conn);
            cmd.ExecuteNonQuery();
        }
        return new NpgsqlConnectionStringBuilder(ServerConnectionString) { Database = name }.ToString();
    }

    private static readonly Lazy<string> installed = new(() =>
    {
        var cs = CreateEmpty();
        var (exitCode, output) = RunProgram(null, "inedosql", "update", ScriptsPath, "--platform=pgsql", "--connection-string=" + cs);
        if (exitCode != 0)
            throw new InvalidOperationException("Schema install failed: " + output);
        return cs;
    });

    /// <summary>One database per test run with the schema installed; the process's connection string points at it.</summary>
    public static string Installed
    {
        get
        {
            var cs = installed.Value;
            Environment.SetEnvironmentVariable("ALREFEN_POSTGRES_CONNECTION_STRING", cs);
            return cs;
        }
    }

    private static readonly object initLock = new();
    private static bool initialized;

    /// <summary>
    /// Sets the core up once per test run against <see cref="Installed"/>: configuration, SDK, a one-second dispatcher
    /// throttle, and packages and index files in temporary folders of this run (the Linux defaults are shared by every run).
    /// </summary>
    public static void InitCore()
    {
        lock (initLock)
        {
            _ = Installed;
            if (initialized)
                return;
            Environment.SetEnvironmentVariable("ASPNETCORE_URLS", "http://localhost:8624/;https://localhost:8625/");
            Privobex.AlreFen.SharedConfig.Initialize(true);
            Privobex.AlreFen.AlreFenSdkConfig.Initialize(() => new HttpClient());
            Privobex.AlreFen.AlreFenConfig.Service.ExecutionDispatcherThrottle = 1;
            if (string.IsNullOrEmpty(Privobex.AlreFen.Data.DB.Configuration_GetValue("Storage.PackagesRootPath")?.Value_Text))
                Privobex.AlreFen.AlreFenConfig.Storage.PackagesRootPath = Directory.CreateTempSubdirectory("alrefen-packages-").FullName;
            if (Environment.GetEnvironmentVariable("ALREFEN_LOCALSTORAGEPATH") == null)
                Environment.SetEnvironmentVariable("ALREFEN_LOCALSTORAGEPATH", Directory.CreateTempSubdirectory("alrefen-local-").FullName);
            Privobex.AlreFen.AlreFenConfig.InvalidateCache();
            initialized = true;
        }
    }

    public static (int ExitCode, string Output) RunProgram(IDictionary<string, string>? env, params string[] args)
    {
        using var p = StartProgram(env, args);
        var output = p.StandardOutput.ReadToEndAsync();
        var error = p.StandardError.ReadToEndAsync();
        if (!p.WaitForExit(120_000))
            p.Kill(true);
        return (p.ExitCode, output.Result + error.Result);
    }

    public static Process StartProgram(IDictionary<string, string>? env, params string[] args) => Start(ProgramPath, env, args);

    /// <summary>Starts `dotnet <paramref name="dll"/> args` with the environment variables given, its output redirected.</summary>
    public static Process Start(string dll, IDictionary<string, string>? env, params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        psi.ArgumentList.Add(dll);
        foreach (var a in args)
            psi.ArgumentList.Add(a);
        foreach (var (k, v) in env ?? new Dictionary<string, string>())
            psi.Environment[k] = v;
        return Process.Start(psi)!;
    }
}
