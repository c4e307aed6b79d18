/*
 * Wraps an Npgsql data reader for the generic reader layer, reading YNIndicator columns as
 * PostgreSQL booleans cast through bool.
 */
using Privobex.Data;
using Npgsql;

#nullable enable

namespace Privobex.AlreFen.Data;

partial class PostgresDatabaseContext
{
    private sealed class Reader(NpgsqlDataReader reader) : GenericDbReader<NpgsqlDataReader>(reader)
    {
        public override YNIndicator GetYNIndicator(int ordinal)
        {
            return (YNIndicator)this.Reader.GetBoolean(ordinal);
        }
    }
}
