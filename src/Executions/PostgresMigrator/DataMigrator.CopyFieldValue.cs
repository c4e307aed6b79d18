using NpgsqlTypes;
using Npgsql;
using SqlClient = Microsoft.Data.SqlClient;

namespace Privobex.AlreFen.Executions.PostgresMigrator;

partial class DataMigrator
{
    /// <summary>
    /// Copies one column value as <typeparamref name="T"/> into the target column's PostgreSQL type; nulls stay null.
    /// </summary>
    private static void CopyFieldValue<T>(SqlClient.SqlDataReader reader, NpgsqlBinaryImporter writer, int ordinal, SqlColumnInfo src, PgColumnInfo dest)
    {
        if (reader.IsDBNull(ordinal))
        {
            writer.WriteNull();
            return;
        }

        object value = reader.GetFieldValue<T>(ordinal);
        // SQL Server datetime values are stored as UTC but read back unspecified; timestamptz needs UTC.
        if (value is DateTime d && d.Kind != DateTimeKind.Utc)
            value = DateTime.SpecifyKind(d, DateTimeKind.Utc);

        writer.Write(value, dest.Type);
    }
}
