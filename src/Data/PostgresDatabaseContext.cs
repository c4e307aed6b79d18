/*
 * Opens PostgreSQL connections and builds commands for the generic database layer, optionally
 * tagging each new connection with the session user name. A routine name is either mapped through
 * StoredProcOverrides to a batch of SQL scripts, with quoted "@Name" placeholders rewritten to
 * positional $n, or turned into a CALL or SELECT of the same-named routine. Both paths declare
 * parameter types first with PrepareParameters, prepare the command, then assign values with
 * ConvertParameterTypes. That last step turns table-valued inputs into JSON and YNIndicator into
 * bool. Commands are wrapped so readers come back as Reader, and single calls save their first row
 * as output values.
 */
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Data;
using System.Data.Common;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using Privobex.Data;
using Privobex.IO;
using Microsoft.Data.SqlClient.Server;
using Npgsql;
using NpgsqlTypes;

#nullable enable

namespace Privobex.AlreFen.Data;

public partial class PostgresDatabaseContext : DatabaseContext
{
    internal static readonly FrozenDictionary<string, string[]> StoredProcOverrides = new Dictionary<string, string[]>
    {
        { "PgvdVulnerabilities_GetVulnerability", PgvdVulnerabilities_GetVulnerability },
        { "PgvdVulnerabilities_GetVulnerabilities", PgvdVulnerabilities_GetVulnerabilities },
        { "PgvdVulnerabilities_GetDockerVulnerabilities", PgvdVulnerabilities_GetDockerVulnerabilities },
        { "PgvdVulnerabilities_GetVulnerabilitiesForImage", PgvdVulnerabilities_GetVulnerabilitiesForImage },
        { "PgvdVulnerabilities_GetVulnerabilitiesForPackage", PgvdVulnerabilities_GetVulnerabilitiesForPackage },
        { "PgvdVulnerabilities_GetVulnerabilitiesForRepository", PgvdVulnerabilities_GetVulnerabilitiesForRepository },
        { "DockerImages_GetFeedSyncData", DockerImages_GetFeedSyncData },
        { "DockerImages_GetPotentialBaseImages", DockerImages_GetPotentialBaseImages },
        { "Licenses_GetAllLicenseData", Licenses_GetAllLicenseData },
        { "Licenses_GetLicenses", Licenses_GetLicenses },
        { "Policies_GetAllPolicyData", Policies_GetAllPolicyData },
        { "Projects_GetBuildInfo", Projects_GetBuildInfo },
        { "Projects_GetProjectInfo", Projects_GetProjectInfo },
        { "ApiKeys_GetApiKeys", ApiKeys_GetApiKeys },
        { "Dashboards_GetDashboardInfo", Dashboards_GetDashboardInfo },
        { "Legacy_GetUniversalPackages", Legacy_GetUniversalPackages },
    }
    .ToFrozenDictionary();

    /// <summary>
    /// Rewritten scripts keyed by routine name, shared by every instance and thread. The $n
    /// positions are fixed from the parameter order of the first call for a name, so later calls
    /// for that name must pass parameters with the same names in the same order.
    /// </summary>
    static readonly ConcurrentDictionary<string, string[]> ParsedStoredProcOverrides = new();

    public PostgresDatabaseContext() : base()
    {
    }
    public PostgresDatabaseContext(bool keepConnection) : base(keepConnection)
    {
    }

    /// <summary>
    /// Opens a new connection. When user context is on and a user name is set, it runs the session
    /// procedure with that name before returning. The caller owns the returned open connection.
    /// </summary>
    protected override DbConnection CreateConnection()
    {
        var connection = new NpgsqlConnection(this.GetConnectionString());
        try
        {
            connection.Open();
            if (this.EnableUserContext)
            {
                var user = this.UserName;
                if (!string.IsNullOrEmpty(user))
                {
                    // The parameter is declared as varchar and the command is prepared before the
                    // value is assigned, the same order used for every command built below.
                    using var command = new NpgsqlCommand("CALL \"Session_SetUserName\"($1)", connection);
                    command.Parameters.Add(new NpgsqlParameter(null, NpgsqlDbType.Varchar));
                    command.Prepare();
                    command.Parameters[0].Value = user;

                    command.ExecuteNonQuery();
                }
            }
        }
        catch
        {
            // Any failure while opening or setting the session user disposes the connection, then
            // rethrows the original exception.
            connection?.Dispose();
            throw;
        }

        return connection;
    }
    /// <summary>
    /// Asynchronous counterpart of CreateConnection, with the same steps and the same disposal on
    /// failure.
    /// </summary>
    protected override async Task<DbConnection> CreateConnectionAsync()
    {
        var connection = new NpgsqlConnection(this.GetConnectionString());
        try
        {
            await connection.OpenAsync().ConfigureAwait(false);
            if (this.EnableUserContext)
            {
                var user = this.UserName;
                if (!string.IsNullOrEmpty(user))
                {
                    using var command = new NpgsqlCommand("CALL \"Session_SetUserName\"($1)", connection);
                    command.Parameters.Add(new NpgsqlParameter(null, NpgsqlDbType.Varchar));
                    await command.PrepareAsync().ConfigureAwait(false);
                    command.Parameters[0].Value = user;

                    await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
            }
        }
        catch
        {
            if (connection is not null)
                await connection.DisposeAsync().ConfigureAwait(false);
            throw;
        }

        return connection;
    }
    /// <summary>
    /// Builds the executable command for a routine name. Names in StoredProcOverrides become an
    /// NpgsqlBatch of rewritten scripts, and every other name becomes one command that calls the
    /// routine with positional arguments. In both paths types are declared first, the command is
    /// prepared, and only then are values assigned. ConvertParameterTypes relies on the collection
    /// matching the input span index for index.
    /// </summary>
    protected override IGenericDbCommand CreateCommand(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection)
    {
        // Override names return from inside this block and never reach the routine-call path
        // below.
        if (StoredProcOverrides.TryGetValue(storedProcName, out var overrides))
        {
            // overrides are what would actually be executed, so we need to use earlier parsed
            // script if we have it or build it otherwise
            if (!ParsedStoredProcOverrides.TryGetValue(storedProcName, out var parsedOverrides))
            {
                // Each script is parsed against the same parameter names, so a placeholder
                // resolves to the same $n in every statement of the batch.
                parsedOverrides = new string[overrides.Length];
                for (int i = 0; i < parsedOverrides.Length; i++)
                {
                    parsedOverrides[i] = ParseBuiltInScript(overrides[i], parameters);
                }

                // TryAdd leaves an entry stored first by another thread in place; this call still
                // uses the array it just built.
                ParsedStoredProcOverrides.TryAdd(storedProcName, parsedOverrides);
            }

            // this method will distribute the parameters in accordance with the provided scripts
            var batch = new NpgsqlBatch((NpgsqlConnection)connection);
            foreach (var script in parsedOverrides)
            {
                var batchCommand = new NpgsqlBatchCommand(script);
                // Every statement receives the full parameter list in input order, whether or not
                // its script references each one, which keeps $n aligned with the index in the
                // input span.
                PrepareParameters(parameters, batchCommand.Parameters);

                batch.BatchCommands.Add(batchCommand);
            }

            // The whole batch is prepared before any value is assigned; the following loop then
            // fills each statement's parameters.
            batch.Prepare();
            foreach (NpgsqlBatchCommand batchCommand in batch.BatchCommands)
            {
                ConvertParameterTypes(parameters, batchCommand.Parameters);
            }

            // The batch wrapper collects no output values, so override names return data only
            // through their result sets.
            return new PostgresBatchCommand(batch, storedProcName);


            // Replaces each quoted placeholder with the 1-based position of the parameter of the
            // same name. For parameters "@Feed_Id", "@Skip_Count" and "@Take_Count", the text
            // ("@Feed_Id", "@Skip_Count") becomes ($1, $2). A name matches only if it includes the
            // leading @, because the captured group does.
            static string ParseBuiltInScript(string commandText, ReadOnlySpan<GenericDbParameter> parameters)
            {
                // safer to just grab the names somewhere else, unless memory becomes an issue
                string?[] names = new string[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    names[i] = parameters[i].Name;
                }

                return ScriptParameterRegex().Replace(
                    commandText,
                    (match) =>
                    {
                        // Array.IndexOf finds the first parameter with that name, so with
                        // duplicate names the earliest position wins.
                        var index = Array.IndexOf(names, match.Groups[1].Value);
                        if (index < 0)
                        {
                            // A placeholder with no matching parameter fails the build. Nothing is
                            // cached in that case, because the exception leaves before TryAdd.
                            throw new ArgumentException($"Parameter {match.Groups[1].Value} not defined.");
                        }
                        else
                        {
                            return $"${index + 1}";
                        }
                    }
                );
            }
        }

        var command = new NpgsqlCommand
        {
            Connection = (NpgsqlConnection)connection,
        };

        var hasOutParams = PrepareParameters(parameters, command.Parameters);

        // Positional arguments, one per parameter: three parameters give "$1,$2,$3", and none
        // gives an empty list, so the call ends in "()".
        var inParams = string.Join(',',
            Enumerable.Range(1, command.Parameters.Count)
            .Select(i => $"${i}")
        );

        // "CALL" doesn't return results, but stored procedures should. The
        // semantics of these don't really match SPROCs.
        if (returnType == DatabaseCommandReturnType.NoResult && !hasOutParams)
        {
            // Used only when the caller expects no result and nothing is passed out.
            command.CommandText = $"CALL \"{storedProcName}\"({inParams})";
        }
        else
        {
            // Every other case reads the routine's output as rows, which also carries output
            // parameter values back; PostgresCommand takes them from the first row.
            command.CommandText = $"SELECT * FROM \"{storedProcName}\"({inParams})";
        }

        // Prepare uses the types set by PrepareParameters; values are assigned only afterwards.
        command.Prepare();

        ConvertParameterTypes(parameters, command.Parameters);

        // hasOutParams tells the wrapper to consume the first row as output values.
        return new PostgresCommand(command, storedProcName, hasOutParams);
    }

    [GeneratedRegex("\"(?<1>@[A-Za-z0-9_]+)\"")]
    private static partial Regex ScriptParameterRegex();

    /// <summary>
    /// Serializes table-valued rows into one JSON array of objects, with one property per column
    /// named after the column. Null fields are omitted rather than written as null, and an empty
    /// sequence gives "[]". Supported field types are int, long, string, byte[] (written as
    /// base64), bool, DateTime (written as an ISO 8601 string) and decimal; any other type throws
    /// NotImplementedException.
    /// </summary>
    private static string BuildJson(IEnumerable<SqlDataRecord> records)
    {
        // The relaxed encoder leaves non-ASCII letters and HTML-sensitive characters unescaped;
        // the text is used as a database parameter value.
        using var stream = new TemporaryStream();
        using Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        });

        writer.WriteStartArray();

        foreach (var record in records)
        {
            writer.WriteStartObject();

            for (int i = 0; i < record.FieldCount; i++)
            {
                if (record.IsDBNull(i))
                    continue;

                writer.WritePropertyName(record.GetName(i));

                var type = record.GetFieldType(i);
                if (type == typeof(int))
                    writer.WriteNumberValue(record.GetInt32(i));
                else if (type == typeof(long))
                    writer.WriteNumberValue(record.GetInt64(i));
                else if (type == typeof(string))
                    writer.WriteStringValue(record.GetString(i));
                else if (type == typeof(byte[]))
                    writer.WriteBase64StringValue(record.GetSqlBytes(i).Value);
                else if (type == typeof(bool))
                    writer.WriteBooleanValue(record.GetBoolean(i));
                else if (type == typeof(DateTime))
#pragma warning disable CA1305 // We're writing to a JSON
                    writer.WriteStringValue(record.GetDateTime(i));
#pragma warning restore CA1305
                else if (type == typeof(decimal))
                    writer.WriteNumberValue(record.GetDecimal(i));
                else
                    throw new NotImplementedException();
            }

            writer.WriteEndObject();
        }

        writer.WriteEndArray();
        // The writer buffers its output, so it must be flushed before the stream is rewound or the
        // text read back would be incomplete.
        writer.Flush();
        stream.Position = 0;

        // Reads the serialized array back as text with the library's UTF-8 encoding, matching the
        // bytes the JSON writer produced.
        using var reader = new StreamReader(stream, PrivobexLib.UTF8Encoding);
        return reader.ReadToEnd();
    }

    private static string[] Dashboards_GetDashboardInfo =>
    [
        """
        SELECT *
          FROM "DashboardPackages_Latest"
         ORDER BY "Published_Date" DESC
         LIMIT "@Packages_Count"
        """,
        """
        SELECT *
          FROM "DashboardFeeds"
         WHERE ("Active_Indicator" = TRUE OR "@IncludeInactive_Indicator" = TRUE)
         ORDER BY "Active_Indicator" DESC, "Feed_Name" ASC
        """
    ];

    /// <summary>
    /// Four sets for one feed: repositories, then images and repository tags whose image is not
    /// cached, then blobs. The blob set combines layer blobs and container config blobs. DISTINCT
    /// ON removes duplicates within each branch only, and UNION ALL keeps a blob that appears in
    /// both.
    /// </summary>
    private static string[] DockerImages_GetFeedSyncData =>
    [
        """
        SELECT *
         FROM "DockerRepositories_Slim"
        WHERE "Feed_Id" = "@Feed_Id";
        """,
        """
        SELECT DIS.*
          FROM "DockerImages_Slim" DIS
               INNER JOIN "DockerImages" DI
                       ON DI."DockerImage_Id" = DIS."DockerImage_Id"
         WHERE DIS."Feed_Id" = "@Feed_Id"
           AND DI."Cached_Indicator" = FALSE
        """,
        """
        SELECT DRTS.*
          FROM "DockerRepositoryTags_Slim" DRTS
               INNER JOIN "DockerImages" DI
                       ON DI."DockerImage_Id" = DRTS."DockerImage_Id"
         WHERE DRTS."Feed_Id" = "@Feed_Id"
           AND DI."Cached_Indicator" = FALSE
        """,
        """
        SELECT DISTINCT ON (DB."DockerBlob_Id") DB.*
          FROM "DockerImageLayers" DIL
               INNER JOIN "DockerBlobs" DB
                       ON DB."DockerBlob_Id" = DIL."DockerBlob_Id"
               INNER JOIN "DockerImages" DI
                       ON DI."DockerImage_Id" = DIL."DockerImage_Id"
               INNER JOIN "DockerRepositories" DR
                       ON DR."DockerRepository_Id" = DI."DockerRepository_Id"
         WHERE DR."Feed_Id" = "@Feed_Id"

         UNION ALL

        SELECT DISTINCT ON (DB."DockerBlob_Id") DB.*
          FROM "DockerRepositories" DR
               INNER JOIN "DockerImages" DI
                       ON DI."DockerRepository_Id" = DR."DockerRepository_Id"
               INNER JOIN "DockerBlobs" DB
                       ON DB."DockerBlob_Id" = DI."ContainerConfigBlob_Id"
         WHERE DR."Feed_Id" = "@Feed_Id"
        """
    ];

    /// <summary>
    /// Both sets use the same filter function. The first returns candidate base images ordered by
    /// "Max_LayerMatch_Sequence", and the second returns the tags of those candidates.
    /// </summary>
    private static string[] DockerImages_GetPotentialBaseImages =>
    [
        """
        SELECT * 
           FROM "DockerImages_GetPotentialBaseImages_Filter"("@DockerImage_Id")
          ORDER BY "Max_LayerMatch_Sequence";
        """,
        """
        SELECT *
           FROM "DockerRepositoryTags_Extended" DRT
          WHERE "DockerImage_Id" IN (SELECT "Base_DockerImage_Id" FROM "DockerImages_GetPotentialBaseImages_Filter"("@DockerImage_Id"));
        """
    ];

    private static string[] Licenses_GetAllLicenseData =>
    [
        "SELECT * FROM \"Licenses\";",
        "SELECT * FROM \"LicensePackageVersionIds_Extended\";",
        "SELECT * FROM \"LicensePackageNameIds_Extended\";",
        "SELECT * FROM \"LicenseSpdxIds\";",
        "SELECT * FROM \"LicenseFiles\";",
        "SELECT * FROM \"LicenseUrls\";"
    ];

    /// <summary>
    /// Licenses ordered by external id, then all license URLs.
    /// </summary>
    private static string[] Licenses_GetLicenses =>
    [
        """
        SELECT *
          FROM "Licenses_Extended"
         ORDER BY "External_Id";
        """,
        """
        SELECT *
          FROM "LicenseUrls";
        """
    ];

    /// <summary>
    /// Vulnerabilities, their package names and their assessments for one feed's Docker content.
    /// Each statement calls the filter with the same feed, skip and take arguments, so all three
    /// sets are restricted by the same page of ids.
    /// </summary>
    private static string[] PgvdVulnerabilities_GetDockerVulnerabilities =>
    [
       """
        SELECT * FROM "PgvdVulnerabilities_Extended"
        WHERE  "Pgvd_Id" IN (SELECT "Pgvd_Id" FROM "PgvdVulnerabilities_GetDockerVulnerabilities_Filter"("@Feed_Id", "@Skip_Count", "@Take_Count"));
        """,
        """
        SELECT * FROM "PgvdPackageNames_Extended"
        WHERE "Pgvd_Id" IN (SELECT "Pgvd_Id" FROM "PgvdVulnerabilities_GetDockerVulnerabilities_Filter"("@Feed_Id", "@Skip_Count", "@Take_Count"));
        """,
        """
        SELECT * FROM "PgvdAssessments_Extended"
        WHERE "Pgvd_Id" IN (SELECT "Pgvd_Id" FROM "PgvdVulnerabilities_GetDockerVulnerabilities_Filter"("@Feed_Id", "@Skip_Count", "@Take_Count"));
        """
    ];

    /// <summary>
    /// Same three-set shape for a filtered, ordered and paged list. Filtering, ordering and paging
    /// happen inside the filter function; the outer queries only restrict by id and add no ordering
    /// of their own.
    /// </summary>
    private static string[] PgvdVulnerabilities_GetVulnerabilities =>
    [
        """
        SELECT *
          FROM "PgvdVulnerabilities_Extended"
         WHERE "Pgvd_Id" IN (SELECT * FROM "PgvdVulnerabilities_FilterVulnerabilities"("@Ecosystem_Name", "@AssessmentType_Name", "@OnlyUnassessed_Indicator", "@OrderBy_Name", "@OrderByDesc_Indicator", "@Skip_Count", "@Take_Count"));
        """,
        """
        SELECT *
          FROM "PgvdPackageNames_Extended"
         WHERE "Pgvd_Id" IN (SELECT * FROM "PgvdVulnerabilities_FilterVulnerabilities"("@Ecosystem_Name", "@AssessmentType_Name", "@OnlyUnassessed_Indicator", "@OrderBy_Name", "@OrderByDesc_Indicator", "@Skip_Count", "@Take_Count"));
        """,
        """
        SELECT *
          FROM "PgvdAssessments_Extended"
         WHERE "Pgvd_Id" IN (SELECT * FROM "PgvdVulnerabilities_FilterVulnerabilities"("@Ecosystem_Name", "@AssessmentType_Name", "@OnlyUnassessed_Indicator", "@OrderBy_Name", "@OrderByDesc_Indicator", "@Skip_Count", "@Take_Count"));
        """
    ];

    /// <summary>
    /// Same three-set shape, restricted to one Docker image.
    /// </summary>
    private static string[] PgvdVulnerabilities_GetVulnerabilitiesForImage =>
    [
        """
        SELECT *
          FROM "PgvdVulnerabilities_Extended"
         WHERE "Pgvd_Id" IN (SELECT * FROM "PgvdVulnerabilities_GetVulnerabilitiesForImage_Filter"("@DockerImage_Id"));
        """,
        """
        SELECT *
          FROM "PgvdPackageNames_Extended"
         WHERE "Pgvd_Id" IN (SELECT * FROM "PgvdVulnerabilities_GetVulnerabilitiesForImage_Filter"("@DockerImage_Id"));
        """,
        """
        SELECT *
          FROM "PgvdAssessments_Extended"
         WHERE "Pgvd_Id" IN (SELECT * FROM "PgvdVulnerabilities_GetVulnerabilitiesForImage_Filter"("@DockerImage_Id"));
        """
    ];

    /// <summary>
    /// Same shape for one package name. Here the package-name set is filtered directly, and the
    /// other two are restricted to the vulnerabilities linked to that name.
    /// </summary>
    private static string[] PgvdVulnerabilities_GetVulnerabilitiesForPackage =>
    [
        """
        SELECT * FROM "PgvdVulnerabilities_Extended" 
        WHERE "Pgvd_Id" IN (SELECT "Pgvd_Id" FROM "PgvdPackageNames_Extended" WHERE "PackageName_Id" = "@PackageName_Id");
        """,
        """
        SELECT * FROM "PgvdPackageNames_Extended" WHERE "PackageName_Id" = "@PackageName_Id";
        """,
        """
        SELECT * FROM "PgvdAssessments_Extended"
        WHERE "Pgvd_Id" IN (SELECT "Pgvd_Id" FROM "PgvdPackageNames_Extended" WHERE "PackageName_Id" = "@PackageName_Id");
        """
    ];

    /// <summary>
    /// Same three-set shape, restricted to one Docker repository.
    /// </summary>
    private static string[] PgvdVulnerabilities_GetVulnerabilitiesForRepository =>
    [
        """
        SELECT *
          FROM "PgvdVulnerabilities_Extended"
         WHERE "Pgvd_Id" IN (SELECT * FROM "PgvdVulnerabilities_GetVulnerabilitiesForRepository_Filter"("@DockerRepository_Id"));
        """,
        """
        SELECT *
          FROM "PgvdPackageNames_Extended"
         WHERE "Pgvd_Id" IN (SELECT * FROM "PgvdVulnerabilities_GetVulnerabilitiesForRepository_Filter"("@DockerRepository_Id"));
        """,
        """
        SELECT *
          FROM "PgvdAssessments_Extended"
         WHERE "Pgvd_Id" IN (SELECT * FROM "PgvdVulnerabilities_GetVulnerabilitiesForRepository_Filter"("@DockerRepository_Id"));
        """
    ];

    private static string[] PgvdVulnerabilities_GetVulnerability =>
    [
        """
        SELECT * FROM "PgvdVulnerabilities_Extended" 
         WHERE "Pgvd_Id" = "PgvdVulnerabilities_GetVulnerability_GetId"("@Pgvd_Id", "@PgvdId_Text");
        """,
        """
        SELECT * FROM "PgvdPackageNames_Extended"
         WHERE "Pgvd_Id" = "PgvdVulnerabilities_GetVulnerability_GetId"("@Pgvd_Id", "@PgvdId_Text");
        """,
        """
         SELECT * FROM "PgvdAssessments_Extended"
         WHERE "Pgvd_Id" = "PgvdVulnerabilities_GetVulnerability_GetId"("@Pgvd_Id", "@PgvdId_Text");
        """,
        """
        SELECT * FROM "PgvdComments"
         WHERE "Pgvd_Id" = "PgvdVulnerabilities_GetVulnerability_GetId"("@Pgvd_Id", "@PgvdId_Text")
         ORDER BY "Comment_Date" DESC;
        """,
        """
        SELECT * 
          FROM "ProjectBuilds_Extended"
          WHERE "ProjectBuild_Id" IN 
              (
               SELECT PRP."ProjectBuild_Id"
                 FROM "ProjectBuildPackages" PRP
                    JOIN "PackageVersionIds" PVI ON PVI."PackageVersion_Id" = PRP."PackageVersion_Id"
                    JOIN "PgvdPackageNames" PN ON PN."PackageName_Id" = PVI."PackageName_Id"
              WHERE PN."Pgvd_Id" = "PgvdVulnerabilities_GetVulnerability_GetId"("@Pgvd_Id", "@PgvdId_Text")
              )
          AND "BuildStatus_Code" <> 'U';
        """
    ];

    /// <summary>
    /// The last set merges direct project policies with the policies a project gets through its
    /// feeds. UNION drops duplicate pairs, and it requires "ProjectPolicies" to have exactly these
    /// two columns in this order.
    /// </summary>
    private static string[] Policies_GetAllPolicyData =>
    [
        "SELECT * FROM \"Policies\"",
        "SELECT * FROM \"PolicyAssessmentTypeRules\"",
        "SELECT * FROM \"PolicyLicenseRules\"",
        "SELECT * FROM \"PolicyExceptions\"",
        "SELECT * FROM \"FeedPolicies\"",
        """
        SELECT * FROM "ProjectPolicies"
        UNION
        SELECT PF."Project_Id", FP."Policy_Id"
        FROM "ProjectFeeds" PF JOIN "FeedPolicies" FP ON PF."Feed_Id" = FP."Feed_Id"
        """
    ];

    /// <summary>
    /// Nine sets for one build: the build itself, its packages (ordered by type, group, name, build
    /// number and qualifier), package feeds, licenses of those package versions, comments and
    /// issues. These are followed by the build's vulnerabilities, its vulnerable package names and
    /// their assessments.
    /// </summary>
    private static string[] Projects_GetBuildInfo =>
    [
        """
        SELECT * FROM "ProjectBuilds_Extended"
         WHERE "ProjectBuild_Id" = "@ProjectBuild_Id";
        """,
        """
        SELECT * FROM "Projects_GetBuildInfo_Packages"("@ProjectBuild_Id")
        ORDER BY "PackageType_Name", "PackageGroup_Name", "Package_Name", "Build_Number", "Qualifier_Text";
        """,
        """
        SELECT * FROM "ProjectBuildPackages_Feeds"
         WHERE "ProjectBuild_Id" = "@ProjectBuild_Id";
        """,
        """
        SELECT * FROM "PackageLicenses_Extended"
         WHERE "PackageVersion_Id" IN (SELECT "PackageVersion_Id" FROM "Projects_GetBuildInfo_Packages"("@ProjectBuild_Id"));
        """,
        """
        SELECT * FROM "ProjectBuildComments"
         WHERE "ProjectBuild_Id" = "@ProjectBuild_Id";
        """,
        """
        SELECT * FROM "ProjectIssues_Extended"
         WHERE "ProjectBuild_Id" = "@ProjectBuild_Id";
        """,
        """
        SELECT * FROM "PgvdVulnerabilities_Extended"
         WHERE "Pgvd_Id" IN (SELECT "Pgvd_Id" FROM "Projects_GetBuildInfo_PgvdPackageNames"("@ProjectBuild_Id"));
        """,
        """
        SELECT * FROM "Projects_GetBuildInfo_PgvdPackageNames"("@ProjectBuild_Id");
        """,
        """
        SELECT * FROM "PgvdAssessments_Extended"
         WHERE "Pgvd_Id" IN (SELECT "Pgvd_Id" FROM "Projects_GetBuildInfo_PgvdPackageNames"("@ProjectBuild_Id"));
        """
    ];

    /// <summary>
    /// The project row, its feeds and its directly assigned policies.
    /// </summary>
    private static string[] Projects_GetProjectInfo =>
    [
        """SELECT * FROM "Projects" WHERE "Project_Id" = "@Project_Id";""",
        """SELECT * FROM "ProjectFeeds" WHERE "Project_Id" = "@Project_Id";""",
        """SELECT * FROM "ProjectPolicies" WHERE "Project_Id" = "@Project_Id";"""
    ];

    /// <summary>
    /// The feed's legacy packages, then the versions of those packages; the caller joins the two sets.
    /// </summary>
    private static string[] Legacy_GetUniversalPackages =>
    [
        """
        SELECT * FROM "Legacy_GetUniversalPackages"("@Feed_Id");
        """,
        """
        SELECT * FROM "AlreFenPackageVersions"
         WHERE "AlreFenPackage_Id" IN (SELECT "AlreFenPackage_Id" FROM "Legacy_GetUniversalPackages"("@Feed_Id"));
        """
    ];

    /// <summary>
    /// All API keys and all key tasks, unfiltered.
    /// </summary>
    private static string[] ApiKeys_GetApiKeys =>
    [
        """SELECT * FROM "ApiKeys";""",
        """SELECT * FROM "ApiKeyTasks";"""
    ];

#pragma warning disable CA1067

    /// <summary>
    /// Wraps one prepared call. When the call has output parameters, their values arrive as the
    /// first row of the result. ExecuteReader reads that row before handing the reader over, so
    /// callers see only the rows after it, and CopyOutputValues later copies the saved values back.
    /// </summary>
    private sealed class PostgresCommand : IGenericDbCommand
    {
        /// <summary>
        /// Values of the first result row by column; stays null until a reader runs with output
        /// parameters and returns at least one row.
        /// </summary>
        List<object?>? returnValues;
        readonly bool hasOutParams;
        readonly NpgsqlCommand command;

        public PostgresCommand(NpgsqlCommand command, string sprocName, bool hasOutParams)
        {
            this.hasOutParams = hasOutParams;
            this.command = command;
            this.Name = sprocName;
        }
        public string Name { get; }
        public DbConnection Connection
        {
            get => this.command.Connection;
            set => this.command.Connection = (NpgsqlConnection)value;
        }
        public DbTransaction? Transaction
        {
            get => this.command.Transaction;
            set => this.command.Transaction = (NpgsqlTransaction?)value;
        }

        public void CopyOutputValues(ReadOnlySpan<GenericDbParameter> args)
        {
            var returnIndex = 0;
            foreach (var param in args)
            {
                if (param.Direction is ParameterDirection.Output or ParameterDirection.InputOutput)
                {
                    if (this.returnValues is not null && returnIndex < this.returnValues.Count)
                    {
                        var value = this.returnValues[returnIndex++];
                        // PostgreSQL booleans come back as bool and are turned into YNIndicator,
                        // the reverse of how indicator values are sent.
                        param.Value = value is bool b ? (YNIndicator)b : value;
                    }
                }
            }
        }
        void IGenericDbCommand.Cancel()
        {
            // no-op
        }
        public void Dispose() => this.command.Dispose();
        public ValueTask DisposeAsync() => this.command.DisposeAsync();
        public IGenericDbReader ExecuteReader()
        {
            var reader = this.command.ExecuteReader();
            try
            {
                // The first row is read here only for calls with output parameters; otherwise the
                // reader is returned untouched.
                if (this.hasOutParams && reader.Read())
                {
                    this.returnValues = [];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        this.returnValues.Add(reader.IsDBNull(i) ? null : reader.GetValue(i));
                    }
                }

                return new Reader(reader);
            }
            catch
            {
                // On failure the reader is closed before rethrowing, since no wrapper will own it.
                reader.Close();
                throw;
            }
        }
        public async Task<IGenericDbReader> ExecuteReaderAsync(CancellationToken cancellationToken = default)
        {
            var reader = await this.command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                if (this.hasOutParams && await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                {
                    this.returnValues = [];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Each column is checked with IsDBNullAsync before GetValue, so database
                        // nulls are saved as null.
                        this.returnValues.Add(await reader.IsDBNullAsync(i, cancellationToken).ConfigureAwait(false) ? null : reader.GetValue(i));
                    }
                }

                return new Reader(reader);
            }
            catch
            {
                reader.Close();
                throw;
            }
        }
    }

    /// <summary>
    /// Wraps a batch built from StoredProcOverrides. Each statement yields one result set, read in
    /// script order through the returned reader. No output values are collected, so
    /// CopyOutputValues leaves the arguments unchanged.
    /// </summary>
    private sealed class PostgresBatchCommand : IGenericDbCommand
    {
        readonly NpgsqlBatch batch;

        public PostgresBatchCommand(NpgsqlBatch batch, string sprocName)
        {
            this.batch = batch;
            this.Name = sprocName;
        }
        public string Name { get; }
        public DbConnection Connection
        {
            get => batch.Connection;
            set => batch.Connection = (NpgsqlConnection)value;
        }
        public DbTransaction? Transaction
        {
            get => this.batch.Transaction;
            set => this.batch.Transaction = (NpgsqlTransaction?)value;
        }

        /// <summary>
        /// Cancel is forwarded to the batch, unlike in the single-command wrapper.
        /// </summary>
        public void Cancel() => batch.Cancel();
        public void CopyOutputValues(ReadOnlySpan<GenericDbParameter> args)
        {
            // no-op
        }
        public void Dispose() => batch.Dispose();
        public ValueTask DisposeAsync() => batch.DisposeAsync();
        public IGenericDbReader ExecuteReader()
        {
            var reader = batch.ExecuteReader();
            try
            {
                return new Reader(reader);
            }
            catch
            {
                reader.Close();
                throw;
            }
        }
        public async Task<IGenericDbReader> ExecuteReaderAsync(CancellationToken cancellationToken = default)
        {
            var reader = await batch.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                return new Reader(reader);
            }
            catch
            {
                reader.Close();
                throw;
            }
        }
    }

    /// <summary>
    /// Assigns values to a prepared collection by position; collection[i] must be the parameter
    /// that PrepareParameters created for parameters[i]. Structured values of ITableValuedInput or
    /// SqlDataRecord become a JSON string for the jsonb parameter. YNIndicator becomes bool, and
    /// null becomes DBNull.Value.
    /// </summary>
    internal static void ConvertParameterTypes(ReadOnlySpan<GenericDbParameter> parameters, NpgsqlParameterCollection collection)
    {
        for (int i = 0; i < parameters.Length; i++)
        {
            var npgsqlParameter = collection[i];
            var parameter = parameters[i];
            object? value;

            // ITableValuedInput items are converted to records first, so both structured cases
            // share BuildJson.
            if (parameter is not null && parameter.Structured && parameter.Value is IEnumerable<ITableValuedInput> tableValuedInputs)
                value = PostgresDatabaseContext.BuildJson(tableValuedInputs.Select(t => t.ToSqlDataRecord()));
            else if (parameter is not null && parameter.Structured && parameter.Value is IEnumerable<SqlDataRecord> records)
                value = PostgresDatabaseContext.BuildJson(records);
            else if (parameter is not null && parameter.Value is YNIndicator ynIndicator)
                value = (bool)ynIndicator;
            else
                value = parameters[i].Value ?? DBNull.Value;

            npgsqlParameter.Value = value;
        }
    }

    /// <summary>
    /// Adds one typed, unnamed parameter per input, in order and without values, matched by
    /// position so the i-th input becomes $(i+1). Returns true when any input is Output or
    /// InputOutput. That result decides CALL versus SELECT and whether the first row is read as
    /// output values.
    /// </summary>
    internal static bool PrepareParameters(ReadOnlySpan<GenericDbParameter> parameters, NpgsqlParameterCollection collection)
    {
        bool hasOutParams = false;

        foreach (var p in parameters)
        {
            // Structured inputs are sent as jsonb, matching the JSON text produced by BuildJson.
            if (p.Structured)
            {
                collection.Add(new()
                {
                    NpgsqlDbType = NpgsqlDbType.Jsonb
                });
            }
            else if (p.DbType is DbType.AnsiString or DbType.String && p.Size == -1)
            {
                // Strings with Size -1 are sent as text; other variable-length strings fall
                // through to varchar.
                collection.Add(new()
                {
                    NpgsqlDbType = NpgsqlDbType.Text
                });
            }
            else
            {
                collection.Add(new()
                {
                    NpgsqlDbType = ConvertToNpgsqlParameterType(p.DbType, p.Name)
                });
            }


            // Once true, the flag stays true for the rest of the loop.
            hasOutParams = hasOutParams || p.Direction is ParameterDirection.Output or ParameterDirection.InputOutput;
        }

        return hasOutParams;
    }
    internal static NpgsqlDbType ConvertToNpgsqlParameterType(DbType type, string columnName)
    {
        return type switch
        {
            DbType.AnsiString or DbType.String => NpgsqlDbType.Varchar,
            DbType.AnsiStringFixedLength or DbType.StringFixedLength => columnName.EndsWith("_Indicator")
                ? NpgsqlDbType.Boolean
                : NpgsqlDbType.Char,
            DbType.Int32 => NpgsqlDbType.Integer,
            DbType.Int64 => NpgsqlDbType.Bigint,
            DbType.Xml => NpgsqlDbType.Xml,
            DbType.Binary => NpgsqlDbType.Bytea,
            DbType.Decimal => NpgsqlDbType.Numeric,
            DbType.DateTime or DbType.DateTimeOffset => NpgsqlDbType.TimestampTz,
            _ => throw new NotImplementedException(),
        };
    }
}
