// Stand-in for the maker's database updater (Privobex.DbUpdater), run by the program as
// `AlreFen inedosql update <scripts.zip> --platform=pgsql --connection-string=<cs>` (see EmbeddedDatabaseMan.ExecuteChangeScriptsAsync).
using System.IO.Compression;
using Npgsql;

namespace Privobex.DbUpdater;

/// <summary>
/// Applies the *.sql entries of a zip to a PostgreSQL database, each once, in ordinal name order, each in its own
/// transaction, recording what ran in "__ChangeScripts".
/// </summary>
public static class ChangeScriptUpdater
{
    /// <param name="args">What follows "inedosql": update &lt;scripts.zip&gt; --platform=pgsql --connection-string=&lt;cs&gt;</param>
    /// <returns>0 on success, 1 on a failed script or connection, 2 on bad arguments.</returns>
    public static async Task<int> RunCommandLineAsync(string[] args)
    {
        string? command = null, zipPath = null, platform = null, connectionString = null;
        foreach (var arg in args)
        {
            if (arg.StartsWith("--platform=", StringComparison.Ordinal))
                platform = arg["--platform=".Length..];
            else if (arg.StartsWith("--connection-string=", StringComparison.Ordinal))
                connectionString = arg["--connection-string=".Length..];
            else if (command is null)
                command = arg;
            else if (zipPath is null)
                zipPath = arg;
            else
                return Usage($"Unexpected argument: {arg}");
        }
        if (command != "update" || zipPath is null || string.IsNullOrEmpty(connectionString))
            return Usage(null);
        if (!string.Equals(platform, "pgsql", StringComparison.OrdinalIgnoreCase))
            return Usage($"Unsupported platform: {platform}");

        try
        {
            using var zip = ZipFile.OpenRead(zipPath);
            var scripts = zip.Entries
                .Where(e => e.FullName.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
                .OrderBy(e => e.FullName, StringComparer.Ordinal)
                .ToList();

            await using var connection = new NpgsqlConnection(connectionString);
            await connection.OpenAsync().ConfigureAwait(false);
            await using (var create = new NpgsqlCommand(
                """CREATE TABLE IF NOT EXISTS "__ChangeScripts" ("Script_Name" text PRIMARY KEY, "Executed_Date" timestamptz NOT NULL)""", connection))
                await create.ExecuteNonQueryAsync().ConfigureAwait(false);

            var done = new HashSet<string>(StringComparer.Ordinal);
            await using (var list = new NpgsqlCommand("""SELECT "Script_Name" FROM "__ChangeScripts" """, connection))
            await using (var reader = await list.ExecuteReaderAsync().ConfigureAwait(false))
            {
                while (await reader.ReadAsync().ConfigureAwait(false))
                    done.Add(reader.GetString(0));
            }

            int ran = 0;
            foreach (var entry in scripts)
            {
                if (done.Contains(entry.FullName))
                    continue;
                string sql;
                using (var reader = new StreamReader(entry.Open()))
                    sql = await reader.ReadToEndAsync().ConfigureAwait(false);

                await using var transaction = await connection.BeginTransactionAsync().ConfigureAwait(false);
                try
                {
                    await using (var run = new NpgsqlCommand(sql, connection, transaction) { CommandTimeout = 0 })
                        await run.ExecuteNonQueryAsync().ConfigureAwait(false);
                    await using (var record = new NpgsqlCommand("""INSERT INTO "__ChangeScripts" ("Script_Name", "Executed_Date") VALUES ($1, $2)""", connection, transaction))
                    {
                        record.Parameters.Add(new NpgsqlParameter { Value = entry.FullName });
                        record.Parameters.Add(new NpgsqlParameter { Value = DateTime.UtcNow });
                        await record.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                    await transaction.CommitAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"Change script {entry.FullName} failed: {ex.Message}");
                    return 1;
                }
                Console.WriteLine($"Executed {entry.FullName}");
                ran++;
            }
            Console.WriteLine(ran == 0 ? "The database is up to date." : $"{ran} change script(s) executed.");
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"Database update failed: {ex.Message}");
            return 1;
        }
    }

    private static int Usage(string? error)
    {
        if (error is not null)
            Console.Error.WriteLine(error);
        Console.Error.WriteLine("Usage: inedosql update <scripts.zip> --platform=pgsql --connection-string=<connection string>");
        return 2;
    }
}
