// Stand-in for the maker's SDK: Privobex.Data.DatabaseContext (written from its callers in src/).
// Runs stored procedures over ADO.NET through the command each subclass's CreateCommand builds,
// and maps result columns to row properties by name.
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Privobex.Data;

public abstract class DatabaseContext : IDisposable, IAsyncDisposable
{
    private readonly bool keepConnection;
    private DbConnection? connection;
    private DbTransaction? transaction;

    protected DatabaseContext() : this(false)
    {
    }
    /// <param name="keepConnection">When true, one connection is opened on first use and kept until disposal.</param>
    protected DatabaseContext(bool keepConnection) => this.keepConnection = keepConnection;

    /// <summary>Command timeout in seconds; 0 leaves the provider's default.</summary>
    public int Timeout { get; set; }
    public virtual string? UserName => null;
    public virtual bool EnableUserContext => true;

    protected virtual string? GetConnectionString() => null;
    /// <summary>Returns an open connection.</summary>
    protected abstract DbConnection CreateConnection();
    protected virtual Task<DbConnection> CreateConnectionAsync() => Task.FromResult(this.CreateConnection());
    protected abstract IGenericDbCommand CreateCommand(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection);

    #region transactions
    public void BeginTransaction(IsolationLevel isolationLevel = IsolationLevel.ReadCommitted)
    {
        if (this.transaction is not null)
            throw new InvalidOperationException("A transaction is already open on this context.");
        this.connection ??= Open(this.CreateConnection());
        this.transaction = this.connection.BeginTransaction(isolationLevel);
    }
    public async Task BeginTransactionAsync(IsolationLevel isolationLevel = IsolationLevel.ReadCommitted, CancellationToken cancellationToken = default)
    {
        if (this.transaction is not null)
            throw new InvalidOperationException("A transaction is already open on this context.");
        this.connection ??= await OpenAsync(await this.CreateConnectionAsync().ConfigureAwait(false), cancellationToken).ConfigureAwait(false);
        this.transaction = await this.connection.BeginTransactionAsync(isolationLevel, cancellationToken).ConfigureAwait(false);
    }
    public void CommitTransaction()
    {
        this.OpenTransaction.Commit();
        this.EndTransaction();
    }
    public async Task CommitTransactionAsync(CancellationToken cancellationToken = default)
    {
        await this.OpenTransaction.CommitAsync(cancellationToken).ConfigureAwait(false);
        this.EndTransaction();
    }
    public void RollbackTransaction()
    {
        this.OpenTransaction.Rollback();
        this.EndTransaction();
    }
    private DbTransaction OpenTransaction => this.transaction ?? throw new InvalidOperationException("No transaction is open on this context.");
    private void EndTransaction()
    {
        this.transaction!.Dispose();
        this.transaction = null;
        if (!this.keepConnection)
        {
            this.connection?.Dispose();
            this.connection = null;
        }
    }
    #endregion

    #region execution
    public void ExecuteNonQuery(string procedureName, GenericDbParameter[] args)
    {
        using var result = this.Execute(procedureName, args, DatabaseCommandReturnType.NoResult);
        result.CopyOutputValues(args);
    }
    public async Task ExecuteNonQueryAsync(string procedureName, GenericDbParameter[] args)
    {
        await using var result = await this.ExecuteAsync(procedureName, args, DatabaseCommandReturnType.NoResult).ConfigureAwait(false);
        result.CopyOutputValues(args);
    }
    /// <summary>Runs the procedure and returns the output value of <c>args[outIndex]</c>.</summary>
    public T ExecuteScalar<T>(string procedureName, GenericDbParameter[] args, int outIndex)
    {
        this.ExecuteNonQuery(procedureName, args);
        return (T)CoerceReturnValue<T>(args[outIndex].Value)!;
    }
    public async Task<T> ExecuteScalarAsync<T>(string procedureName, GenericDbParameter[] args, int outIndex)
    {
        await this.ExecuteNonQueryAsync(procedureName, args).ConfigureAwait(false);
        return (T)CoerceReturnValue<T>(args[outIndex].Value)!;
    }
    /// <summary>Returns the first row of the first result set, or null.</summary>
    public T? ExecuteRow<T>(string procedureName, GenericDbParameter[] args) => this.ReadTable<T>(procedureName, args).FirstOrDefault();
    public async Task<T?> ExecuteRowAsync<T>(string procedureName, GenericDbParameter[] args) => (await this.ExecuteTableAsync<T>(procedureName, args).ConfigureAwait(false)).FirstOrDefault();
    /// <summary>Runs the procedure now and returns the rows of its first result set.</summary>
    public IEnumerable<T> EnumerateTable<T>(string procedureName, GenericDbParameter[] args) => this.ReadTable<T>(procedureName, args);
    public async Task<IList<T>> ExecuteTableAsync<T>(string procedureName, GenericDbParameter[] args)
    {
        await using var result = await this.ExecuteAsync(procedureName, args, DatabaseCommandReturnType.DataReader).ConfigureAwait(false);
        var rows = await ReadAndAdvanceAsync<T>(result).ConfigureAwait(false);
        result.CopyOutputValues(args);
        return rows;
    }
    private IList<T> ReadTable<T>(string procedureName, GenericDbParameter[] args)
    {
        using var result = this.Execute(procedureName, args, DatabaseCommandReturnType.DataReader);
        var rows = ReadAndAdvance<T>(result);
        result.CopyOutputValues(args);
        return rows;
    }

    /// <summary>Runs the procedure and returns its open results; read them in order with ReadAndAdvance.</summary>
    public IDbDataResult Execute(string procedureName, GenericDbParameter[] args, DatabaseCommandReturnType returnType)
    {
        var (conn, owned) = this.connection is not null ? (this.connection, false) : (Open(this.CreateConnection()), true);
        if (owned && this.keepConnection)
            (this.connection, owned) = (conn, false);
        IGenericDbCommand? command = null;
        try
        {
            command = this.PrepareCommand(procedureName, args, returnType, conn);
            return new DbDataResult(command, command.ExecuteReader(), owned ? conn : null);
        }
        catch
        {
            command?.Dispose();
            if (owned)
                conn.Dispose();
            throw;
        }
    }
    public async Task<IDbDataResult> ExecuteAsync(string procedureName, GenericDbParameter[] args, DatabaseCommandReturnType returnType)
    {
        var (conn, owned) = this.connection is not null ? (this.connection, false) : (await OpenAsync(await this.CreateConnectionAsync().ConfigureAwait(false), default).ConfigureAwait(false), true);
        if (owned && this.keepConnection)
            (this.connection, owned) = (conn, false);
        IGenericDbCommand? command = null;
        try
        {
            command = this.PrepareCommand(procedureName, args, returnType, conn);
            return new DbDataResult(command, await command.ExecuteReaderAsync().ConfigureAwait(false), owned ? conn : null);
        }
        catch
        {
            if (command is not null)
                await command.DisposeAsync().ConfigureAwait(false);
            if (owned)
                await conn.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }
    private IGenericDbCommand PrepareCommand(string procedureName, GenericDbParameter[] args, DatabaseCommandReturnType returnType, DbConnection conn)
    {
        var command = this.CreateCommand(procedureName, args, returnType, conn);
        if (this.transaction is not null)
            command.Transaction = this.transaction;
        if (this.Timeout > 0)
            ApplyTimeout(command, this.Timeout);
        return command;
    }
    /// <summary>
    /// Sets the timeout on the ADO.NET command or batch behind <paramref name="command"/>. Commands built by a subclass
    /// only implement IGenericDbCommand, so the DbCommand/DbBatch they wrap is found among their fields.
    /// </summary>
    private static void ApplyTimeout(IGenericDbCommand command, int seconds)
    {
        if (command is ITimeoutCommand timed)
        {
            timed.CommandTimeout = seconds;
            return;
        }
        foreach (var field in command.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            switch (field.GetValue(command))
            {
                case DbCommand dbCommand:
                    dbCommand.CommandTimeout = seconds;
                    break;
                case DbBatch dbBatch:
                    dbBatch.Timeout = seconds;
                    break;
            }
        }
    }
    private static DbConnection Open(DbConnection conn)
    {
        if (conn.State != ConnectionState.Open)
            conn.Open();
        return conn;
    }
    private static async Task<DbConnection> OpenAsync(DbConnection conn, CancellationToken cancellationToken)
    {
        if (conn.State != ConnectionState.Open)
            await conn.OpenAsync(cancellationToken).ConfigureAwait(false);
        return conn;
    }
    #endregion

    #region reading
    /// <summary>Reads every row of the current result set and moves to the next set; empty once the sets are used up.</summary>
    public static IList<T> ReadAndAdvance<T>(IDbDataResult result)
    {
        var r = (DbDataResult)result;
        var rows = new List<T>();
        if (r.Done)
            return rows;
        var map = RowMap.For(typeof(T), r.Reader);
        while (r.Reader.Read())
            rows.Add((T)map.Read(r.Reader));
        r.Done = !r.Reader.NextResult();
        return rows;
    }
    public static async Task<IList<T>> ReadAndAdvanceAsync<T>(IDbDataResult result)
    {
        var r = (DbDataResult)result;
        var rows = new List<T>();
        if (r.Done)
            return rows;
        var map = RowMap.For(typeof(T), r.Reader);
        while (await r.Reader.ReadAsync().ConfigureAwait(false))
            rows.Add((T)map.Read(r.Reader));
        r.Done = !await r.Reader.NextResultAsync().ConfigureAwait(false);
        return rows;
    }

    /// <summary>Converts a value read from the database to <typeparamref name="T"/>; null for NULL.</summary>
    public static object? CoerceReturnValue<T>(object? value) => ConvertValue(value, typeof(T));

    internal static object? ConvertValue(object? value, Type type)
    {
        if (value is null or DBNull)
            return null;
        var t = Nullable.GetUnderlyingType(type) ?? type;
        if (t.IsInstanceOfType(value))
            return value;
        if (t == typeof(YNIndicator))
            return value is bool b ? (YNIndicator)b : (YNIndicator)Convert.ToString(value, CultureInfo.InvariantCulture)!;
        if (t == typeof(bool) && value is YNIndicator yn)
            return (bool)yn;
        if (t == typeof(bool) && value is string s)
            return (bool)(YNIndicator)s;
        if (t == typeof(string))
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        if (t == typeof(DateTime) && value is DateTimeOffset dto)
            return dto.UtcDateTime;
        if (t.IsEnum)
            return Enum.ToObject(t, value);
        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(t))
            return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        // e.g. a persisted object built from its XML text
        var ctor = t.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, [value.GetType()]);
        if (ctor is not null)
            return ctor.Invoke([value]);
        var op = t.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m =>
            m.Name is "op_Implicit" or "op_Explicit" && m.ReturnType == t && m.GetParameters() is [var p] && p.ParameterType.IsInstanceOfType(value));
        if (op is not null)
            return op.Invoke(null, [value]);
        throw new InvalidCastException($"Cannot convert {value.GetType().Name} to {t.Name}.");
    }

    /// <summary>Maps the columns of a result set to the settable properties of the same name.</summary>
    private sealed class RowMap
    {
        private static readonly ConcurrentDictionary<(Type, string), RowMap> Cache = new();
        private readonly Type type;
        private readonly PropertyInfo?[] properties;
        private readonly bool scalar;
        private readonly bool hasDefaultCtor;

        private RowMap(Type type, string[] columns)
        {
            this.type = type;
            this.scalar = type.IsPrimitive || type == typeof(string) || type == typeof(byte[]) || type == typeof(decimal) || type == typeof(DateTime)
                || Nullable.GetUnderlyingType(type) is not null || type == typeof(YNIndicator);
            this.hasDefaultCtor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes) is not null;
            var all = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.SetMethod is not null && p.GetIndexParameters().Length == 0).ToArray();
            this.properties = columns.Select(c =>
                all.FirstOrDefault(p => p.Name == c) ?? all.FirstOrDefault(p => string.Equals(p.Name, c, StringComparison.OrdinalIgnoreCase))).ToArray();
        }

        public static RowMap For(Type type, IGenericDbReader reader)
        {
            var columns = new string[reader.FieldCount];
            for (int i = 0; i < columns.Length; i++)
                columns[i] = reader.GetName(i);
            return Cache.GetOrAdd((type, string.Join('\n', columns)), _ => new RowMap(type, columns));
        }

        public object Read(IGenericDbReader reader)
        {
            if (this.scalar)
                return ConvertValue(reader.IsDBNull(0) ? null : reader.GetValue(0), this.type)!;

            // Row classes may have required members, so they are created by reflection.
            var row = this.hasDefaultCtor ? Activator.CreateInstance(this.type, nonPublic: true)! : RuntimeHelpers.GetUninitializedObject(this.type);
            for (int i = 0; i < this.properties.Length; i++)
            {
                var property = this.properties[i];
                if (property is null)
                    continue;
                var propertyType = property.PropertyType;
                object? value;
                if (reader.IsDBNull(i))
                {
                    if (propertyType.IsValueType && Nullable.GetUnderlyingType(propertyType) is null)
                        continue;
                    // A NULL persisted column still gives an object, one whose IsValid is false.
                    value = propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Privobex.Serialization.Persisted<>)
                        ? Activator.CreateInstance(propertyType, [null])
                        : null;
                }
                else if ((Nullable.GetUnderlyingType(propertyType) ?? propertyType) == typeof(YNIndicator))
                    value = reader.GetYNIndicator(i);
                else
                    value = ConvertValue(reader.GetValue(i), propertyType);
                property.SetValue(row, value);
            }
            return row;
        }
    }

    private sealed class DbDataResult(IGenericDbCommand command, IGenericDbReader reader, DbConnection? ownedConnection) : IDbDataResult
    {
        private bool readerClosed;
        public IGenericDbReader Reader { get; } = reader;
        public bool Done { get; set; }

        /// <summary>Closes the reader (providers fill output values only then) and copies the output values.</summary>
        public void CopyOutputValues(GenericDbParameter[] args)
        {
            this.CloseReader();
            command.CopyOutputValues(args);
        }
        private void CloseReader()
        {
            if (!this.readerClosed)
            {
                this.readerClosed = true;
                this.Reader.Dispose();
            }
        }
        public void Dispose()
        {
            this.CloseReader();
            command.Dispose();
            ownedConnection?.Dispose();
        }
        public async ValueTask DisposeAsync()
        {
            if (!this.readerClosed)
            {
                this.readerClosed = true;
                await this.Reader.DisposeAsync().ConfigureAwait(false);
            }
            await command.DisposeAsync().ConfigureAwait(false);
            if (ownedConnection is not null)
                await ownedConnection.DisposeAsync().ConfigureAwait(false);
        }
    }
    #endregion

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.transaction?.Dispose();
            this.transaction = null;
            this.connection?.Dispose();
            this.connection = null;
        }
    }
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
    public ValueTask DisposeAsync()
    {
        this.Dispose();
        return ValueTask.CompletedTask;
    }
}

/// <summary>A command whose timeout the context can set.</summary>
internal interface ITimeoutCommand
{
    int CommandTimeout { set; }
}
