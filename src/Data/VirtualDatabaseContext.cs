/*
 * Lets one data context class run against either SQL Server or PostgreSQL, choosing once per
 * instance from SharedConfig.PostgresEnabled. Connections and stored procedure commands are
 * delegated to a private inner context of the chosen kind. That inner context reads the user name,
 * the user-context flag and the connection string back from this outer object, so subclass
 * overrides of those members take effect with either database.
 */
using System.Data.Common;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web;

#nullable enable

namespace Privobex.AlreFen.Data;

public abstract class VirtualDatabaseContext : DatabaseContext
{
    /// <summary>
    /// Created in the constructor and disposed with this context; changing PostgresEnabled later
    /// does not affect an existing instance.
    /// </summary>
    private readonly IVirtualContext innerContext;

    protected VirtualDatabaseContext() => this.innerContext = CreateInnerContext(false);
    protected VirtualDatabaseContext(bool keepConnection) : base(keepConnection) => this.innerContext = CreateInnerContext(keepConnection);

    protected override void Dispose(bool disposing)
    {
        this.innerContext.Dispose();
        base.Dispose(disposing);
    }
    protected override IGenericDbCommand CreateCommand(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection)
        => this.innerContext.CreateCommand(storedProcName, parameters, returnType, connection);
    protected override DbConnection CreateConnection() => this.innerContext.CreateConnection();
    protected override Task<DbConnection> CreateConnectionAsync() => this.innerContext.CreateConnectionAsync();

    /// <summary>
    /// Passing this lets the inner context call back into the outer object's overridable members.
    /// </summary>
    private IVirtualContext CreateInnerContext(bool keepConnection)
        => SharedConfig.PostgresEnabled
            ? new PostgresContext(keepConnection, this)
            : new SqlContext(keepConnection, this);

    private interface IVirtualContext : IDisposable
    {
        DbConnection CreateConnection();
        Task<DbConnection> CreateConnectionAsync();
        IGenericDbCommand CreateCommand(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection);
    }

    /// <summary>
    /// The new methods re-expose the base class's connection and command members publicly, so the
    /// outer context can reach them through IVirtualContext.
    /// </summary>
    private sealed class SqlContext : Privobex.Data.SqlServerDatabaseContext, IVirtualContext
    {
        private readonly VirtualDatabaseContext outerContext;

        public SqlContext(bool keepConnection, VirtualDatabaseContext outerContext) : base(keepConnection)
        {
            this.outerContext = outerContext;
        }

        public override bool EnableUserContext => this.outerContext.EnableUserContext;
        public override string? UserName => this.outerContext.UserName;

        public new DbConnection CreateConnection() => base.CreateConnection();
        public new Task<DbConnection> CreateConnectionAsync() => base.CreateConnectionAsync();
        public new IGenericDbCommand CreateCommand(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection)
            => base.CreateCommand(storedProcName, parameters, returnType, connection);

        /// <summary>
        /// Reading the outer context's connection string lets subclass overrides of
        /// GetConnectionString apply here.
        /// </summary>
        protected override string? GetConnectionString() => this.outerContext.GetConnectionString();
    }

    /// <summary>
    /// Mirrors SqlContext member for member, but on the PostgreSQL base context.
    /// </summary>
    private sealed class PostgresContext : PostgresDatabaseContext, IVirtualContext
    {
        private readonly VirtualDatabaseContext outerContext;

        public PostgresContext(bool keepConnection, VirtualDatabaseContext outerContext) : base(keepConnection)
        {
            this.outerContext = outerContext;
        }

        public override bool EnableUserContext => this.outerContext.EnableUserContext;
        public override string? UserName => this.outerContext.UserName;

        public new DbConnection CreateConnection() => base.CreateConnection();
        public new Task<DbConnection> CreateConnectionAsync() => base.CreateConnectionAsync();
        public new IGenericDbCommand CreateCommand(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection)
            => base.CreateCommand(storedProcName, parameters, returnType, connection);

        protected override string? GetConnectionString() => this.outerContext.GetConnectionString();
    }
}
