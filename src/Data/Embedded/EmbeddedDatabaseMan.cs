/*
 * Manages an embedded PostgreSQL server kept under DataDirectory. It creates the cluster, starts,
 * stops, restarts and checks it through pg_ctl, creates the application database, and applies
 * schema change scripts. Cluster commands go through ExecuteBinProcessAsync, which runs the
 * PostgreSQL binaries directly on Windows and through gosu as the postgres user on Linux, and
 * returns the captured output lines with the exit code. A fresh setup runs
 * InitializeDatabaseAsync, then StartDatabaseAsync so the server is running, before
 * CreateAlreFenDatabaseAsync and ExecuteChangeScriptsAsync can connect with the returned
 * connection string.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using Privobex;
using Privobex.Diagnostics;
using Npgsql;

#nullable enable

namespace Privobex.AlreFen.Data.Embedded;

public static partial class EmbeddedDatabaseMan
{
    /// <summary>
    /// Configured means the data directory exists and directly holds at least one file;
    /// subdirectories alone do not count.
    /// </summary>
    public static bool IsConfigured => Directory.Exists(DataDirectory) && Directory.EnumerateFiles(DataDirectory).Any();
    public static string DataDirectory => OperatingSystem.IsWindows()
        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AlreFen", "Database")
        : "/var/alrefen/packages/database";

    /// <summary>
    /// Creates a new cluster with a random password for the "alrefen" role, limits connections to
    /// password-checked local access and sets the port; the returned connection string is null when
    /// initdb fails.
    /// </summary>
    public static async Task<InitializeDbResults> InitializeDatabaseAsync()
    {
        const string PasswordChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        // Thirty-two characters drawn from 62 letters and digits give about 190 bits of entropy
        // (32 × log2 62 ≈ 190.5).
        var password = System.Security.Cryptography.RandomNumberGenerator.GetString(PasswordChars, 32);

        // use OS temp to avoid any issues with permissions
        var pwFile = Path.GetTempFileName();

        try
        {
            // write files
            await File.WriteAllTextAsync(pwFile, password, PrivobexLib.UTF8Encoding);
            if (OperatingSystem.IsLinux())
                // set proper Linux file permissions
                File.SetUnixFileMode(pwFile, UnixFileMode.OtherRead | UnixFileMode.GroupRead | UnixFileMode.UserWrite | UnixFileMode.UserRead);

            // since we're running these commands as root for Linux, need to fix ownership
            Directory.CreateDirectory(DataDirectory);
            if (OperatingSystem.IsLinux())
                await ChownPostgresAsync().ConfigureAwait(false);

            var result = await ExecuteBinProcessAsync(
                "initdb",
                "--encoding=UTF8",
                "--locale-provider=icu",
                "--icu-locale=en-US.utf8",
                "-D",
                DataDirectory,
                "-U",
                "alrefen",
                "--pwfile=" + pwFile).ConfigureAwait(false);

            // On initdb failure nothing else is written, and the caller gets the process output
            // with a null connection string; the finally block still removes the password file.
            if (result.ExitCode != 0)
                return new InitializeDbResults(result, null);

            // The pg_hba.conf that initdb generated is replaced wholesale with the fixed rules in
            // HbaConf.
            await File.WriteAllBytesAsync(Path.Combine(DataDirectory, "pg_hba.conf"), HbaConf.ToArray()).ConfigureAwait(false);

            var config = await File.ReadAllTextAsync(Path.Combine(DataDirectory, "postgresql.conf"), PrivobexLib.UTF8Encoding);
            // The port written here must match the 5728 used in the connection string below.
            config = PortRegex().Replace(config, "port = 5728");
            await File.WriteAllTextAsync(Path.Combine(DataDirectory, "postgresql.conf"), config, PrivobexLib.UTF8Encoding).ConfigureAwait(false);

            var cstr = new NpgsqlConnectionStringBuilder()
            {
                Host = "127.0.0.1",
                Port = 5728,
                Database = "alrefen",
                Username = "alrefen",
                Password = password
            }.ToString();

            return new InitializeDbResults(result, cstr);
        }
        finally
        {
            // Runs on success, failure and exceptions, so the password file never outlives the
            // call.
            File.Delete(pwFile);
        }
    }
    public static Task<ProcessOutput> StartDatabaseAsync()
        => ExecuteBinProcessAsync("pg_ctl", "start", "-D", DataDirectory, "-l", Path.Combine(DataDirectory, "postgresql.log"));
    public static Task<ProcessOutput> StopDatabaseAsync()
        => ExecuteBinProcessAsync("pg_ctl", "stop", "-D", DataDirectory);
    public static Task<ProcessOutput> RestartDatabaseAsync()
        => ExecuteBinProcessAsync("pg_ctl", "restart", "-D", DataDirectory, "-l", Path.Combine(DataDirectory, "postgresql.log"));

    public static async Task CreateAlreFenDatabaseAsync(string connectionString)
    {
        // The database is created from the maintenance database of the same server.
        using var conn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(connectionString) { Database = "postgres" }.ToString());
        await conn.OpenAsync().ConfigureAwait(false);

        // This fails if a database named alrefen already exists, so it runs once per cluster.
        using var createCommand = new NpgsqlCommand("CREATE DATABASE alrefen", conn);
        await createCommand.ExecuteNonQueryAsync().ConfigureAwait(false);
    }

    public static async Task<EmbeddedDatabaseStatus> GetDatabaseStatusAsync()
    {
        var result = await ExecuteBinProcessAsync("pg_ctl", "status", "-D", DataDirectory).ConfigureAwait(false);
        // Exit code 1, or any other nonzero code whose first output line contains "no server
        // running", counts as Stopped; every other nonzero code is Error.
        return result.ExitCode switch
        {
            0 => EmbeddedDatabaseStatus.OK,
            1 => EmbeddedDatabaseStatus.Stopped, 
            _ when result.Lines.Length > 0 && result.Lines[0].Text.Contains("no server running") => EmbeddedDatabaseStatus.Stopped,
            _ => EmbeddedDatabaseStatus.Error
        };
    }

    public static async Task<ProcessOutput> ExecuteChangeScriptsAsync(string connectionString)
    {
        // Re-runs the current executable with an "inedosql update" command, passing the zipped
        // PostgreSQL scripts and the connection string as separate list arguments, so no shell
        // quoting applies.
        ProcessStartInfo psi = new(Environment.ProcessPath!)
        {
            ArgumentList = { "inedosql", "update", GetSqlScriptsPath(), "--platform=pgsql", "--connection-string="+connectionString},
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        // Started as `dotnet AlreFen.dll`, the program is the host's first argument.
        if (Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet")
            psi.ArgumentList.Insert(0, Environment.GetCommandLineArgs()[0]);

        using var process = new Process() { StartInfo = psi };

        var output = new List<ProcessOutputLine>();
        // Output and error events can be raised on different threads, so both handlers share the
        // lock; stderr lines are flagged true.
        process.OutputDataReceived += (s, e) =>
        {
            if (e.Data != null)
            {
                lock (output)
                    output.Add(new ProcessOutputLine(e.Data, false));
            }
        };
        process.ErrorDataReceived += (s, e) =>
        {
            if (e.Data != null)
            {
                lock (output)
                    output.Add(new ProcessOutputLine(e.Data, true));
            }
        };

        process.Start();
        // Asynchronous reading must begin after Start, or the data events never fire.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        await process.WaitForExitAsync().ConfigureAwait(true);
        return new ProcessOutput(ImmutableCollectionsMarshal.AsImmutableArray(output.ToArray()), process.ExitCode);
    }

    private static string GetExeName(string name)
        => OperatingSystem.IsWindows() ? name + ".exe" : name;
    private static string GetPostgresBinDirectory()
        => OperatingSystem.IsWindows() ? Path.Combine(AppContext.BaseDirectory, "postgres", "bin") : "/usr/lib/postgresql/17/bin";

    private static async Task<ProcessOutput> ExecuteBinProcessAsync(string name, params string[] args)
    {
        // On Windows the binary is started directly; on Linux gosu is the program, and the real
        // binary becomes its second argument after the user name.
        ProcessStartInfo psi = new()
        {
            FileName = OperatingSystem.IsWindows()
                ? Path.Combine(GetPostgresBinDirectory(), GetExeName(name))
                : "gosu",
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };

        if (OperatingSystem.IsLinux())
        {
            psi.ArgumentList.Add("postgres"); // run as this user
            psi.ArgumentList.Add(Path.Combine(GetPostgresBinDirectory(), GetExeName(name)));
        }
        
        foreach(var arg in args)
            psi.ArgumentList.Add(arg);

        using var process = new Process() { StartInfo = psi };

        var output = new List<ProcessOutputLine>();
        process.Start();
        // The first callback records lines as normal output and the second as errors; the lock
        // keeps appends from the two streams from corrupting the list.
        await process.SafeWaitForExitAsync(
            d =>
            {
                lock (output)
                    output.Add(new ProcessOutputLine(d, false));
            },
            d =>
            {
                lock (output)
                    output.Add(new ProcessOutputLine(d, true));
            }
        ).ConfigureAwait(false);

        return new ProcessOutput(ImmutableCollectionsMarshal.AsImmutableArray(output.ToArray()), process.ExitCode);
    }

    [SupportedOSPlatform("linux")]
    private static async Task ChownPostgresAsync()
    {
        using var process = new Process()
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = "chown",
                ArgumentList =
                {
                    "-R",
                    "postgres",
                    DataDirectory
                },
                UseShellExecute = false
            }
        };

        process.Start();
        await process.WaitForExitAsync().ConfigureAwait(false);
    }

    private static ReadOnlySpan<byte> HbaConf => "# TYPE  DATABASE        USER            ADDRESS                 METHOD\nlocal   all             alrefen                                  md5\nhost    all             alrefen          127.0.0.1/32            md5"u8;

    /// <summary>
    /// Matches only a line starting with "#port", so just the commented-out setting is replaced and
    /// text after the number stays: "#port = 5432  # note" becomes "port = 5728  # note". If no
    /// such line exists, the file is left unchanged.
    /// </summary>
    [GeneratedRegex(@"^#port\s*=\s*[0-9]+", RegexOptions.Multiline)]
    private static partial Regex PortRegex();

    /// <summary>
    /// Inclusive range: 'a' to 'c' gives Range(97, 3), that is a, b, c; 'to' one below 'from' gives
    /// an empty sequence, and anything lower makes Enumerable.Range throw.
    /// </summary>
    internal static IEnumerable<char> GetCharRange(char from, char to) => Enumerable.Range(from, to - from + 1).Select(c => (char)c);
    internal static string GetSqlScriptsPath() => Path.Combine(AppContext.BaseDirectory, "SqlScriptsPostgres.zip");
}
