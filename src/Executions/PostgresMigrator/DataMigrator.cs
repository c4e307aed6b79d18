/*
 * Copies the rows of one table from a SQL Server connection into the same-named PostgreSQL table
 * through a binary COPY, and afterwards reseeds PostgreSQL identity columns past the copied data.
 * ImportAsync reads the source column schema from its reader, looks up the matching target columns
 * in information_schema, and picks one copy delegate per source column. It then disables triggers,
 * streams every row through the importer and re-enables the triggers. ResetIdentityColumnsAsync
 * lists the identity columns, reads each column's MAX and restarts its identity just above it.
 * Both connections are disposed together with this object.
 */
using System.Collections.Immutable;
using System.Data;
using Privobex.Data;
using Privobex.Diagnostics;
using static Privobex.AlreFen.Data.Domains;
using Npgsql;
using NpgsqlTypes;
using SqlClient = Microsoft.Data.SqlClient;

namespace Privobex.AlreFen.Executions.PostgresMigrator;

internal sealed partial class DataMigrator(SqlClient.SqlConnection sqlConnection, NpgsqlConnection npgsqlConnection) : IAsyncDisposable, IDisposable
{
    private readonly SqlClient.SqlConnection sconn = sqlConnection;
    private readonly NpgsqlConnection nconn = npgsqlConnection;

    /// <summary>
    /// Filters on catalog 'alrefen' and schema public and matches the table name exactly as passed
    /// in $1. It returns the name, the "YES"/"NO" nullability and the data_type text that
    /// ParseColumnType reads.
    /// </summary>
    private const string SelectTableColumnsQuery =
        "SELECT column_name,\n\t   is_nullable,\n\t   data_type\n  FROM INFORMATION_SCHEMA.COLUMNS\n WHERE table_catalog = 'alrefen'\n   AND table_schema = 'public'\n   AND table_name = $1";

    public async Task ImportAsync(string table, ImmutableArray<MigratedColumn> columns)
    {
        // An empty column list selects "*". A "]" in the table name is doubled inside the
        // brackets, so a]b becomes [a]]b].
        await using var scmd = new SqlClient.SqlCommand($"SELECT {(columns.Length == 0 ? "*" : string.Join(',', columns.Select(c => c.GetEscapedSqlServerName())))} FROM [{table.Replace("]", "]]")}]", this.sconn);
        // SequentialAccess requires each row's columns to be read in ordinal order, once each. The
        // copy loop below reads them by increasing i.
        await using var sreader = await scmd.ExecuteReaderAsync(CommandBehavior.SequentialAccess);
        var srcColumns = await GetSourceColumnsAsync(sreader);
        var srcColumnNames = srcColumns.Select(c => c.Name).ToArray();
        
        // The result is keyed by source column name with ordinal matching. A source column missing
        // from the target makes the indexer in the loop throw KeyNotFoundException.
        var destColumns = await GetTargetColumnsAsync(this.nconn, table, srcColumnNames);

        // An unsupported source type throws here, before the triggers are touched.
        var copyMethods = srcColumns.Select(GetCopyMethod).ToArray();

        // Triggers are paused so the bulk load does not fire them for every row. The finally
        // block below turns them back on whether or not the copy succeeds.
        await ExecuteNonQueryAsync("ALTER TABLE " + QuotePgIdentifier(table) + " DISABLE TRIGGER ALL");

        // COPY names the columns in source order, so each write in the loop lands in the column
        // with the same ordinal.
        var writer = await this.nconn.BeginBinaryImportAsync($"COPY {QuotePgIdentifier(table)} ({string.Join(',', srcColumnNames.Select(QuotePgIdentifier))}) FROM STDIN (FORMAT BINARY)");
        try
        {
            while (await sreader.ReadAsync())
            {
                await writer.StartRowAsync();
                for (var i = 0; i < srcColumns.Length; ++i)
                {
                    copyMethods[i](sreader, writer, i, srcColumns[i], destColumns[srcColumns[i].Name]);
                }
            }

            // Only CompleteAsync commits the COPY. If an exception skips it, disposing the
            // importer cancels the import instead.
            await writer.CompleteAsync();
        }
        finally
        {
            // The importer is disposed first because the connection cannot run ALTER TABLE while a
            // COPY is still open.
            await writer.DisposeAsync();
            await ExecuteNonQueryAsync("ALTER TABLE " + QuotePgIdentifier(table) + " ENABLE TRIGGER ALL");
        }
    }

    /// <summary>
    /// Components of the system (like AlreFen.FeedFacet) use sequences stored on columns to assign IDs that are guaranteed to be unique across
    /// the system. This is implemented on PostgreSQL as an IDENTITY column but also need to be seeded with the next value that the application
    /// would expect.
    /// </summary>
    public async Task ResetIdentityColumnsAsync(ILogSink log)
    {
        var columns = await GetIdentityColumns().ToListAsync(); // Converting to a list is okay here because the amount of columns is small and
                                                                // we cannot execute another command on the same connection until it's done

        foreach (var (table, column) in columns)
        {
            var current = await GetCurrentValueAsync(table, column);
            // MAX returns null for an empty table, so that column's counter is left as it was. An
            // int or bigint MAX is read as a long.
            if (current is null)
            {
                continue;
            }

            // For example, a MAX of 41 restarts the identity at 42.
            await RestartSequenceAsync(table, column, current.Value + 1);
        }
    }

    public void Dispose()
    {
        this.sconn.Dispose();
        this.nconn.Dispose();
    }

    public async ValueTask DisposeAsync()
    {
        await this.sconn.DisposeAsync();
        await this.nconn.DisposeAsync();
    }

    /// <summary>
    /// Char columns whose names end in "_Indicator", compared case-sensitively, are copied as Y/N
    /// flags into booleans. All other supported types use the generic copy for the matching CLR
    /// type, and any other type throws NotImplementedException.
    /// </summary>
    private static Action<SqlClient.SqlDataReader, NpgsqlBinaryImporter, int, SqlColumnInfo, PgColumnInfo> GetCopyMethod(SqlColumnInfo column)
    {
        switch (column.Type)
        {
            case SqlDbType.Char:
                if (column.Name.EndsWith("_Indicator", StringComparison.Ordinal))
                    return CopyYNFieldValue;
                return CopyFieldValue<string>;

            case SqlDbType.NVarChar:
            case SqlDbType.VarChar:
            case SqlDbType.Xml:
                return CopyFieldValue<string>;

            case SqlDbType.Int:
                return CopyFieldValue<int>;

            case SqlDbType.DateTime:
                return CopyFieldValue<DateTime>;

            case SqlDbType.BigInt:
                return CopyFieldValue<long>;

            case SqlDbType.Binary:
            case SqlDbType.VarBinary:
                return CopyFieldValue<byte[]>;
            case SqlDbType.Decimal:
                return CopyFieldValue<decimal>;
            case SqlDbType.Bit:
                return CopyFieldValue<bool>;

            default:
                throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Reads the source text and writes it as a boolean through the YNIndicator conversions. NULL
    /// is checked only when the source column allows it. A NULL bound for a non-nullable target is
    /// written as false.
    /// </summary>
    private static void CopyYNFieldValue(SqlClient.SqlDataReader reader, NpgsqlBinaryImporter writer, int ordinal, SqlColumnInfo src, PgColumnInfo dest)
    {
        if (src.Nullable && reader.IsDBNull(ordinal))
        {
            if (dest.Nullable)
            {
                writer.WriteNull();
            }
            else
            {
                writer.Write(default(bool), NpgsqlDbType.Boolean);
            }

            return;
        }

        var value = reader.GetFieldValue<string>(ordinal);
        writer.Write((bool)(YNIndicator)value, NpgsqlDbType.Boolean);
    }

    /// <summary>
    /// A null AllowDBNull counts as not nullable. Each type name goes through ParseSqlColumnType,
    /// which throws on names it does not know.
    /// </summary>
    private static async Task<SqlColumnInfo[]> GetSourceColumnsAsync(SqlClient.SqlDataReader reader)
    {
        var columns = new List<SqlColumnInfo>();

        foreach (var column in await reader.GetColumnSchemaAsync())
        {
            columns.Add(new SqlColumnInfo(column.ColumnName, ParseSqlColumnType(column.DataTypeName), column.AllowDBNull ?? false, column.ColumnSize));
        }

        return columns.ToArray();
    }

    /// <summary>
    /// An empty columns array keeps every target column. Otherwise only the named ones are kept.
    /// </summary>
    private static async Task<Dictionary<string, PgColumnInfo>> GetTargetColumnsAsync(NpgsqlConnection conn, string table, string[] columns)
    {
        await using var cmd = new NpgsqlCommand(SelectTableColumnsQuery, conn);
        cmd.Parameters.Add(new NpgsqlParameter<string>{ TypedValue = table });

        await using var reader = await cmd.ExecuteReaderAsync();

        var pgColumns = new Dictionary<string, PgColumnInfo>();

        while (await reader.ReadAsync())
        {
            var name = reader.GetString(0);
            var nullable = reader.GetString(1) is "YES";
            // The type is parsed before the filter below, so an unsupported type in any target
            // column throws, even for a column that is not copied.
            var type = ParseColumnType(reader.GetString(2));

            if ((columns.Length == 0 || columns.Contains(name)))
            {
                pgColumns.Add(name, new PgColumnInfo(type, nullable));
            }
        }

        return pgColumns;
    }

    /// <summary>
    /// Maps the source's reported data type names to SqlDbType. Any other name throws
    /// NotImplementedException.
    /// </summary>
    private static SqlDbType ParseSqlColumnType(string typeName) => typeName switch
    {
        "varchar" => SqlDbType.VarChar,
        "nvarchar" => SqlDbType.NVarChar,
        "int" => SqlDbType.Int,
        "char" => SqlDbType.Char,
        "xml" => SqlDbType.Xml,
        "datetime" => SqlDbType.DateTime,
        "bigint" => SqlDbType.BigInt,
        "varbinary" => SqlDbType.VarBinary,
        "binary" => SqlDbType.Binary,
        "decimal" => SqlDbType.Decimal,
        "bit" => SqlDbType.Bit,
        _ => throw new NotImplementedException()
    };

    /// <summary>
    /// Maps information_schema data_type strings to NpgsqlDbType. Any other string throws
    /// NotImplementedException.
    /// </summary>
    private static NpgsqlDbType ParseColumnType(string typeName) => typeName switch
    {
        "character varying" => NpgsqlDbType.Varchar,
        "text" => NpgsqlDbType.Text,
        "boolean" => NpgsqlDbType.Boolean,
        "timestamp with time zone" => NpgsqlDbType.TimestampTz,
        "integer" => NpgsqlDbType.Integer,
        "bytea" => NpgsqlDbType.Bytea,
        "xml" => NpgsqlDbType.Xml,
        "bigint" => NpgsqlDbType.Bigint,
        "character" => NpgsqlDbType.Char,
        "numeric" => NpgsqlDbType.Numeric,
        _ => throw new NotImplementedException()
    };

    /// <summary>
    /// Embedded quotes are doubled, so my"tab becomes "my""tab".
    /// </summary>
    private static string QuotePgIdentifier(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    private async Task ExecuteNonQueryAsync(string query)
    {
        using var cmd = new NpgsqlCommand(query, this.nconn);
        await cmd.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// next is written into the statement as a number, and RESTART WITH sets the value the identity
    /// hands out next.
    /// </summary>
    private async Task RestartSequenceAsync(string table, string column, long next)
    {
        using var cmd = new NpgsqlCommand(
            $"""
            ALTER TABLE {QuotePgIdentifier(table)}
            ALTER COLUMN {QuotePgIdentifier(column)}
            RESTART WITH {next}
            """, this.nconn);

        await cmd.ExecuteNonQueryAsync();
    }

    private async Task<long?> GetCurrentValueAsync(string table, string column)
    {
        using var cmd = new NpgsqlCommand($"SELECT MAX({QuotePgIdentifier(column)}) FROM {QuotePgIdentifier(table)} ", this.nconn);
        var result = await cmd.ExecuteScalarAsync();
        // An empty table yields DBNull and so returns null. An integer MAX is widened to long by
        // Convert.ToInt64.
        return result is null or DBNull ? null : Convert.ToInt64(result);
    }

    /// <summary>
    /// The query has no schema filter, so it returns identity columns from every schema it can see.
    /// Callers quote only the table name, so the server resolves which schema is used.
    /// </summary>
    private async IAsyncEnumerable<(string table, string column)> GetIdentityColumns()
    {
        using var cmd = new NpgsqlCommand(
            """
            SELECT table_name,
                   column_name
              FROM information_schema.columns
             WHERE is_identity = 'YES'
            """, this.nconn);

        using var reader = await cmd.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            yield return (reader.GetString(0), reader.GetString(1));
        }
    }

    /// <summary>
    /// Returns the FeedTypes value that matches feedType ignoring case, in that value's own
    /// spelling. If nothing matches, feedType is returned unchanged.
    /// </summary>
    internal static string GetExpectedFeedType<T>(string feedType)
    {
        foreach (var t in FeedTypes.GetValues())
        {
            if (t.Equals(feedType, StringComparison.OrdinalIgnoreCase))
                return t;
        }

        return feedType;
    }

    /// <summary>
    /// ColumnSize is taken from the reader's schema. Nothing in this class reads it.
    /// </summary>
    private sealed record SqlColumnInfo(string Name, SqlDbType Type, bool Nullable, int? ColumnSize);
    private readonly record struct PgColumnInfo(NpgsqlDbType Type, bool Nullable);
}
