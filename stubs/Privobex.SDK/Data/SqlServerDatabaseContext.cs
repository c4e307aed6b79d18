// Stand-in for the maker's SDK: Privobex.Data.SqlServerDatabaseContext (written from its callers in src/).
// Calls stored procedures on SQL Server through Microsoft.Data.SqlClient.
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Microsoft.Data.SqlClient.Server;

namespace Privobex.Data;

public class SqlServerDatabaseContext : DatabaseContext
{
    public SqlServerDatabaseContext()
    {
    }
    public SqlServerDatabaseContext(bool keepConnection) : base(keepConnection)
    {
    }

    protected override DbConnection CreateConnection()
    {
        var connection = new SqlConnection(this.GetConnectionString());
        try
        {
            connection.Open();
            using var command = this.CreateSessionCommand(connection);
            command?.ExecuteNonQuery();
            return connection;
        }
        catch
        {
            connection.Dispose();
            throw;
        }
    }
    protected override async Task<DbConnection> CreateConnectionAsync()
    {
        var connection = new SqlConnection(this.GetConnectionString());
        try
        {
            await connection.OpenAsync().ConfigureAwait(false);
            await using var command = this.CreateSessionCommand(connection);
            if (command is not null)
                await command.ExecuteNonQueryAsync().ConfigureAwait(false);
            return connection;
        }
        catch
        {
            await connection.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }
    /// <summary>Records the acting user in the session context, where database code can read it.</summary>
    private SqlCommand? CreateSessionCommand(SqlConnection connection)
    {
        var user = this.EnableUserContext ? this.UserName : null;
        if (string.IsNullOrEmpty(user))
            return null;
        var command = new SqlCommand("EXEC sys.sp_set_session_context @key = N'UserName', @value = @user", connection);
        command.Parameters.Add(new SqlParameter("@user", SqlDbType.NVarChar, 256) { Value = user });
        return command;
    }

    protected override IGenericDbCommand CreateCommand(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection)
    {
        var command = new SqlCommand(storedProcName, (SqlConnection)connection) { CommandType = CommandType.StoredProcedure };
        foreach (var p in parameters)
        {
            var sqlParameter = new SqlParameter { ParameterName = p.Name, Direction = p.Direction };
            if (p.Structured)
            {
                sqlParameter.SqlDbType = SqlDbType.Structured;
                var records = p.Value switch
                {
                    IEnumerable<ITableValuedInput> rows => rows.Select(r => r.ToSqlDataRecord()).ToList(),
                    IEnumerable<SqlDataRecord> rows => rows.ToList(),
                    _ => null
                };
                // SqlClient refuses an empty row list; an empty table is sent as NULL.
                sqlParameter.Value = records is { Count: > 0 } ? records : null;
            }
            else
            {
                sqlParameter.DbType = p.DbType;
                if (p.DbType is DbType.AnsiString or DbType.String or DbType.AnsiStringFixedLength or DbType.StringFixedLength or DbType.Binary)
                    sqlParameter.Size = p.Size;
                sqlParameter.Value = p.Value switch
                {
                    null => DBNull.Value,
                    YNIndicator yn => yn.ToString(),
                    var v => v
                };
            }
            command.Parameters.Add(sqlParameter);
        }
        return new SqlServerCommand(command);
    }

    private sealed class SqlServerCommand(SqlCommand command) : IGenericDbCommand, ITimeoutCommand
    {
        public string Name => command.CommandText;
        public DbConnection Connection
        {
            get => command.Connection;
            set => command.Connection = (SqlConnection)value;
        }
        public DbTransaction? Transaction
        {
            get => command.Transaction;
            set => command.Transaction = (SqlTransaction?)value;
        }
        public int CommandTimeout { set => command.CommandTimeout = value; }
        public void Cancel() => command.Cancel();
        public void CopyOutputValues(ReadOnlySpan<GenericDbParameter> args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Direction is ParameterDirection.Output or ParameterDirection.InputOutput)
                    args[i].Value = command.Parameters[i].Value is DBNull ? null : command.Parameters[i].Value;
            }
        }
        public IGenericDbReader ExecuteReader() => new GenericDbReader<SqlDataReader>(command.ExecuteReader());
        public async Task<IGenericDbReader> ExecuteReaderAsync(CancellationToken cancellationToken = default)
            => new GenericDbReader<SqlDataReader>(await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false));
        public void Dispose() => command.Dispose();
        public ValueTask DisposeAsync() => command.DisposeAsync();
    }
}
