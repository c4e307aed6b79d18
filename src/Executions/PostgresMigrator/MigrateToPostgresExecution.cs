/*
 * Copies every table from the SQL Server database into PostgreSQL, then switches the service to
 * PostgreSQL and restarts it. ExecuteAsync wraps MigrateAsync, which checks the host and
 * connection string, disables the API and jobs, waits until no other execution is running, and
 * opens both connections. It then truncates the PostgreSQL tables and imports each table in a
 * fixed sequence through one DataMigrator. Afterwards it warns about any truncated table that was
 * not imported and resets identity columns. The volatile fields hold the progress state that
 * MigrateAsync writes and GetProgress reads.
 */
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.AlreFen.Data;
using Privobex.Serialization;
using Microsoft.Data.SqlClient;
using Npgsql;
using System.Collections.Immutable;

#nullable enable

namespace Privobex.AlreFen.Executions.PostgresMigrator;

/// <summary>
/// Migration run as a manual execution; the two persisted flags let a run leave out the
/// EventOccurrences and PackageDownloads tables.
/// </summary>
public sealed class MigrateToPostgresExecution : ManualExecution
{
    [Persistent]
    public bool SkipPackageDownloads { get; set; }

    [Persistent]
    public bool SkipEventOccurrences { get; set; }

    /// <summary>
    /// Matches the 112 trackedMigrateTableAsync calls in MigrateAsync when neither skip flag is
    /// set; with a flag set, tableIndex ends below this and the table share never reaches its full
    /// 80 points.
    /// </summary>
    private const int TotalTables = 112;

    /// <summary>
    /// Extra percentage points for the steps outside the table copy (1, 3, 10, 13, 18); the value
    /// 18 also switches the status text to the restart message.
    /// </summary>
    private volatile int otherProgress;
    private volatile int tableIndex;
    private volatile string? tableName;

    /// <summary>
    /// Table progress fills 0–80 and otherProgress is added on top. For example, 56 of 112 tables
    /// with otherProgress at 10 gives 56/112*80 = 40, plus 10 = 50; a full run ends at 80 + 18 =
    /// 98.
    /// </summary>
    public override ActiveExecutionStatus GetProgress()
    {
        return new ActiveExecutionStatus(
            otherProgress == 18 
                ? "Waiting on Restart (this can take 30 seconds)..."
                : $"Migrating {this.tableName}...",
            (int)((this.tableIndex / (double)TotalTables) * 80) + this.otherProgress);
    }

    public override async Task ExecuteAsync(IManualExecutionContext context)
    {
        try
        {
            // Any exception or cancellation from here reaches the catch below before propagating.
            await this.MigrateAsync(context);
        }
        catch
        {
            // A failed or canceled migration must not leave the API and jobs disabled.
            AlreFenConfig.Service.DisableApiAndJobs = false;
            // Bare throw rethrows the original exception with its stack trace, so the execution
            // still reports the failure after the flag is restored.
            throw;
        }
    }

    private async Task MigrateAsync(IManualExecutionContext context)
    {
        // Without a supervisor the process cannot be restarted at the end, so the method logs a
        // host-specific message and returns before any state changes.
        if (!RestartMan.IsSupervisorAvailable)
        {
            var level = MessageLevel.Error;
            if (OperatingSystem.IsWindows())
            {
                context.Log.Log(level, "Single-service mode is required to perform the technology preview migration.");
            }
            else
            {
                context.Log.Log(level, "This Docker image is not capable of the technology preview migration.");
            }

            if (level == MessageLevel.Error)
            {
                return; // do not proceed in this host environment
            }
        }

        // Checked before the API is disabled, so a missing setting changes nothing.
        if (string.IsNullOrWhiteSpace(SharedConfig.PostgresConnectionString))
        {
            context.Log.LogError("PostgresConnectionString was not specified in the AlreFen.Config file.");
            return;
        }

        context.Log.LogDebug("Disabling API and jobs...");
        // Set before the wait loop; the catch in ExecuteAsync clears it again if anything later
        // fails or is canceled.
        AlreFenConfig.Service.DisableApiAndJobs = true;
        otherProgress = 1;

        while (true)
        {
            // Loops until no execution with status code "X" exists apart from this one and no
            // execution has status code "P", polling once a second; cancellation surfaces from
            // Task.Delay as an exception.
            if (!Data.DB.Executions_GetExecutions(null, null, "X", null, null, null, null)
                .Where(e => e.Execution_Id != context.ExecutionId)
                .Any()
                && Data.DB.Executions_GetExecutions(null, null, "P", null, null, null, null).Count == 0)
            {
                break;
            }

            context.Log.LogDebug("Waiting for other executions to finish...");
            await Task.Delay(1000, context.CancellationToken);
        }

        otherProgress = 3;

        // The PostgreSQL connection is opened first; both are disposed when MigrateAsync returns
        // or throws, after the migrator's own disposal.
        using var nconn = await CreateNpgsqlConnectionAsync(context.CancellationToken);
        using var sconn = await CreateSqlConnectionAsync(context.CancellationToken);

        // Recorded before any PostgreSQL table is cleared.
        AlreFenConfig.Web.PostgresMigrationExecutionId = context.ExecutionId;

        context.Log.LogDebug("Clearing target tables...");
        // Returns the names of the truncated tables; the loop after the imports compares them with
        // the migrated set.
        var tables = await TruncateTablesAsync(nconn, context.CancellationToken);

        otherProgress = 10;

        var migrator = new DataMigrator(sconn, nconn);
        await using (migrator.ConfigureAwait(false))
        {
            var migrated = new HashSet<string>();

            // Increments tableIndex before the import, so progress already counts the table being
            // copied, and adds the table to migrated before ImportAsync runs. Tables listed in
            // MigratedColumn.ExplicitDefinitions get their column list; every other table gets an
            // empty list.
            async Task trackedMigrateTableAsync(string table)
            {
                this.tableIndex++;
                this.tableName = table;
                await Task.Delay(100);
                migrated.Add(table);
                context.Log.LogDebug($"Migrating table {table}...");
                var definition = MigratedColumn.ExplicitDefinitions.TryGetValue(table, out var md) ? md : [];
                await migrator.ImportAsync(table, definition);
            }

            // Writes each message to the execution log and also calls Executions_AddLogEntry on
            // the PostgreSQL connection, because the execution log tables have already been copied
            // when this runs. Message text is passed as UTF-8 bytes. A failed insert is logged and
            // swallowed so it cannot abort the migration.
            void log(MessageLevel level, string message)
            {
                context.Log.Log(level, message);

                try
                {
                    using var command = new NpgsqlCommand(
                        "CALL \"Executions_AddLogEntry\"(@Execution_Id, @Scope_Sequence, @LogEntry_Level, @LogEntry_Text, @LogEntry_Date)",
                        nconn
                    );
                    command.Parameters.AddWithValue("@Execution_Id", context.ExecutionId);
                    command.Parameters.AddWithValue("@Scope_Sequence", context.Log.Sequence);
                    command.Parameters.AddWithValue("@LogEntry_Level", (int)level);
                    command.Parameters.AddWithValue("@LogEntry_Text", PrivobexLib.UTF8Encoding.GetBytes(message));
                    command.Parameters.AddWithValue("@LogEntry_Date", DateTime.UtcNow);
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    context.Log.LogError(ex);
                }
            }

            // Tables are imported one after another on the shared migrator, in exactly this order.
            await trackedMigrateTableAsync("PackageNameIds");
            await trackedMigrateTableAsync("PackageVersionIds");
            await trackedMigrateTableAsync("FeedGroups");
            await trackedMigrateTableAsync("Feeds");
            await trackedMigrateTableAsync("FeedPackages");
            await trackedMigrateTableAsync("FeedPackageVersions");
            await trackedMigrateTableAsync("EventTypes");
            if (!this.SkipEventOccurrences)
            {
                await trackedMigrateTableAsync("EventOccurrences");
            }
            await trackedMigrateTableAsync("Configuration");
            await trackedMigrateTableAsync("Connectors");
            await trackedMigrateTableAsync("Users");
            await trackedMigrateTableAsync("Groups");
            await trackedMigrateTableAsync("UserGroups");
            await trackedMigrateTableAsync("Roles");
            await trackedMigrateTableAsync("Tasks");
            await trackedMigrateTableAsync("RoleTasks");
            await trackedMigrateTableAsync("ApiKeys");
            await trackedMigrateTableAsync("ApiKeyTasks");
            await trackedMigrateTableAsync("ApiKeyAccessLogs");
            await trackedMigrateTableAsync("DeletedPackages23");
            await trackedMigrateTableAsync("DeletedPackages");
            await trackedMigrateTableAsync("PackageDeployments");
            await trackedMigrateTableAsync("PackagePromotions");
            await trackedMigrateTableAsync("PackageInstallInstructions");
            await trackedMigrateTableAsync("ScheduledTasks");
            await trackedMigrateTableAsync("FeedReplications");
            await trackedMigrateTableAsync("Executions");
            await trackedMigrateTableAsync("FeedPackageStats");
            await trackedMigrateTableAsync("FeedPackageVersionStats");
            await trackedMigrateTableAsync("FeedPackageVersionAnalyses");
            await trackedMigrateTableAsync("NpmFeedPackageTags");
            await trackedMigrateTableAsync("NuGetFeedPackageVersions");
            await trackedMigrateTableAsync("NuGetPackageSymbols23");
            await trackedMigrateTableAsync("NuGetSymbolPackageVersions23");
            await trackedMigrateTableAsync("RubyGemFeedPackages");
            await trackedMigrateTableAsync("CondaFeedPackageVersions");
            await trackedMigrateTableAsync("ApkFeedPackageVersions");
            await trackedMigrateTableAsync("UniversalFeedPackageVersions");
            await trackedMigrateTableAsync("RpmRepositoryData");
            await trackedMigrateTableAsync("MavenFeedPackageReleaseVersions");
            await trackedMigrateTableAsync("Privileges");
            await trackedMigrateTableAsync("UserDirectories");
            await trackedMigrateTableAsync("AssessmentTypes");
            await trackedMigrateTableAsync("PgvdVulnerabilities");
            await trackedMigrateTableAsync("PgvdPackageNames");
            await trackedMigrateTableAsync("PgvdAssessments");
            await trackedMigrateTableAsync("PgvdComments");
            await trackedMigrateTableAsync("Notifiers");
            await trackedMigrateTableAsync("NotifierDispatches");
            await trackedMigrateTableAsync("AssetItems");
            await trackedMigrateTableAsync("AssetItemMetadata");
            await trackedMigrateTableAsync("AssetItemOldVersions");
            await trackedMigrateTableAsync("ReplicationClients");
            await trackedMigrateTableAsync("DockerRepositories");
            await trackedMigrateTableAsync("DockerBlobs");
            await trackedMigrateTableAsync("DockerBlobInfos");
            await trackedMigrateTableAsync("DockerBlobPackages");
            await trackedMigrateTableAsync("DockerBlobUploads");
            await trackedMigrateTableAsync("DockerImages");
            await trackedMigrateTableAsync("DockerImageLayers");
            await trackedMigrateTableAsync("DockerImageAnalyses");
            await trackedMigrateTableAsync("DockerRepositoryTags");
            await trackedMigrateTableAsync("HelmChartDockerImages23");
            await trackedMigrateTableAsync("EdgeNodeDockerImageStats");
            await trackedMigrateTableAsync("EdgeNodePackageVersionStats");
            await trackedMigrateTableAsync("Licenses");
            await trackedMigrateTableAsync("LicenseFiles");
            await trackedMigrateTableAsync("LicenseSpdxIds");
            await trackedMigrateTableAsync("LicenseUrls");
            await trackedMigrateTableAsync("LicensePackageNameIds");
            await trackedMigrateTableAsync("LicensePackageVersionIds");
            await trackedMigrateTableAsync("PackageLicenses23");
            await trackedMigrateTableAsync("Projects");
            await trackedMigrateTableAsync("ProjectFeeds");
            await trackedMigrateTableAsync("ProjectBuilds");
            await trackedMigrateTableAsync("ProjectIssues");
            await trackedMigrateTableAsync("ProjectBuildComments");
            await trackedMigrateTableAsync("ProjectBuildPackages");
            await trackedMigrateTableAsync("ProjectBuildStages");
            await trackedMigrateTableAsync("ProjectBuildSboms");
            await trackedMigrateTableAsync("Policies");
            await trackedMigrateTableAsync("FeedPolicies");
            await trackedMigrateTableAsync("ProjectPolicies");
            await trackedMigrateTableAsync("PolicyAssessmentTypeRules");
            await trackedMigrateTableAsync("PolicyLicenseRules");
            await trackedMigrateTableAsync("PolicyExceptions");
            await trackedMigrateTableAsync("Credentials");
            await trackedMigrateTableAsync("ClusterNodes2");
            await trackedMigrateTableAsync("LogMessages");
            await trackedMigrateTableAsync("AlreFenLicensingViolations");
            await trackedMigrateTableAsync("Variables");
            await trackedMigrateTableAsync("FeedPackageContainerScanners");
            await trackedMigrateTableAsync("CustomLanguages");
            await trackedMigrateTableAsync("ChunkedUploads");
            await trackedMigrateTableAsync("FeedConnectors");
            await trackedMigrateTableAsync("FeedAlternateNames");
            await trackedMigrateTableAsync("FeedRetentionRules23");
            await trackedMigrateTableAsync("FeedUsageInstructions");
            await trackedMigrateTableAsync("ChunkedUploadParts");
            await trackedMigrateTableAsync("ConnectorResponses");
            await trackedMigrateTableAsync("ConnectorIndexFiles");
            await trackedMigrateTableAsync("PackageUsage23");
            await trackedMigrateTableAsync("RMetadataProviders");
            await trackedMigrateTableAsync("RMetadataPackages");
            await trackedMigrateTableAsync("RMetadataPackageVersions");
            await trackedMigrateTableAsync("TemporaryFiles");
            await trackedMigrateTableAsync("UserConfiguration");
            await trackedMigrateTableAsync("PackageContainerScanners");
            await trackedMigrateTableAsync("ContainerUsage");
            if (!this.SkipPackageDownloads)
            {
                await trackedMigrateTableAsync("PackageDownloads");
            }
            await trackedMigrateTableAsync("ScopedExecutionLogs");
            await trackedMigrateTableAsync("ScopedExecutionLogEntries");

            // Cleared so the status text no longer names the last table.
            this.tableName = null;

            // Any public base table that was truncated but not in the list above, including one
            // skipped by a flag, stays empty in PostgreSQL and gets a warning.
            foreach (var table in tables)
            {
                if (!migrated.Contains(table))
                {
                    log(MessageLevel.Warning, $"Table {table} was not migrated.");
                }
            }

            log(MessageLevel.Information, $"{migrated.Count} tables were migrated.");

            await Task.Delay(500);

            log(MessageLevel.Debug, "Resetting identity columns...");
            // Runs only after every import, since the truncation restarted all identities.
            await migrator.ResetIdentityColumnsAsync(context.Log);

            otherProgress = 13;

            log(MessageLevel.Debug, "Editing AlreFen's configuration file to use PostgreSQL instead of SQL Server...");
            // Changes the configuration before the restart, so the restarted process reads the
            // PostgreSQL setting.
            SharedConfig.DisableSqlServer();

            log(MessageLevel.Debug, "Requesting a shutdown and service restart...");

            // From here GetProgress shows the restart message instead of a table name.
            otherProgress = 18;

            await Task.Delay(500);

            // The log entry below is written after the restart request, so it is only recorded if
            // the process is still running at that point.
            RestartMan.RestartProcess();

            log(MessageLevel.Debug, "Execution complete. Service will self-restart shortly. Please wait up to 30 seconds.");
        }
    }

    /// <summary>
    /// Clears every table in the public schema whose name does not start with an underscore and
    /// returns those names. All TRUNCATE statements go to the server as one NpgsqlBatch. RESTART
    /// IDENTITY resets the identity sequences, and CASCADE also empties tables that reference a
    /// truncated one.
    /// </summary>
    public static async Task<List<string>> TruncateTablesAsync(NpgsqlConnection conn, CancellationToken cancellationToken)
    {
        static async Task<List<string>> getInitialListAsync(NpgsqlConnection conn, CancellationToken cancellationToken)
        {
            var tables = new List<string>();

            // Only base tables are listed, not views; names are returned as PostgreSQL stores
            // them, so the quoted TRUNCATE keeps their exact case.
            using var cmd = new NpgsqlCommand(@"SELECT table_name FROM INFORMATION_SCHEMA.TABLES WHERE table_schema = 'public' and table_type = 'BASE TABLE'", conn);
            using var reader = await cmd.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken))
            {
                if (!reader.GetString(0).StartsWith('_'))
                    tables.Add(reader.GetString(0));
            }

            return tables;
        }

        var tables = await getInitialListAsync(conn, cancellationToken);
        using var batch = new NpgsqlBatch(conn);

        foreach (var table in tables)
        {
            // The name is double-quoted so mixed-case table names resolve exactly.
            var sql = $"TRUNCATE TABLE \"{table}\" RESTART IDENTITY CASCADE";
            batch.BatchCommands.Add(new NpgsqlBatchCommand(sql));
        }

        await batch.ExecuteNonQueryAsync(cancellationToken);
        return tables;
    }

    /// <summary>
    /// Opens a connection from the configured PostgreSQL string. CommandTimeout is in seconds, so
    /// long table copies do not time out, and IncludeErrorDetail adds server error detail to
    /// exceptions. The caller owns and disposes the connection.
    /// </summary>
    private static async Task<NpgsqlConnection> CreateNpgsqlConnectionAsync(CancellationToken cancellationToken)
    {
        var nBuilder = new NpgsqlConnectionStringBuilder(SharedConfig.PostgresConnectionString)
        {
            CommandTimeout = 100000,
            IncludeErrorDetail = true
        };

        var conn = new NpgsqlConnection(nBuilder.ToString());
        await conn.OpenAsync(cancellationToken);
        return conn;
    }

    /// <summary>
    /// Opens a connection from the SQL Server connection string with the same long command timeout
    /// in seconds; the caller disposes it.
    /// </summary>
    private static async Task<SqlConnection> CreateSqlConnectionAsync(CancellationToken cancellationToken)
    {
        var sBuilder = new SqlConnectionStringBuilder(SharedConfig.ConnectionString)
        {
            CommandTimeout = 100000
        };

        var conn = new SqlConnection(sBuilder.ToString());
        await conn.OpenAsync(cancellationToken);
        return conn;
    }
}
