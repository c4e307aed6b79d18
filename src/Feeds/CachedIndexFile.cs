using System.Data.SQLite;
using Privobex.Data;
using Privobex.AlreFen.Data;

#nullable enable

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Base type for index files that cache remote feed data in a local SQLite file.
/// </summary>
public abstract class CachedIndexFile : IDisposable
{
    /// <summary>
    /// A lock whose timestamp is older than this is treated as abandoned and may be taken by
    /// another server, so an update holding the lock longer than 15 minutes can lose it.
    /// </summary>
    private static readonly TimeSpan StaleLockPeriod = TimeSpan.FromMinutes(15);

    private readonly int connectorId;
    private bool disposed;
    private SQLiteTransaction? transaction;

    /// <summary>
    /// Initializes a new instance of the <see cref="CachedIndexFile"/> class.
    /// </summary>
    /// <param name="conn">SQLite connection.</param>
    /// <param name="config">Configuration in index file.</param>
    /// <param name="connector">Connector.</param>
    protected CachedIndexFile(SQLiteConnection conn, Dictionary<string, string?> config, Connector connector)
    {
        this.connectorId = connector.ConnectorId;
        this.Connection = conn;
        this.Config = config;
    }

    /// <summary>
    /// Gets a value indicating whether a lock was taken with <see cref="RequestExclusiveLock"/>.
    /// </summary>
    public bool LockTaken => this.transaction != null;

    /// <summary>
    /// Gets the SQLite connection that the object uses.
    /// </summary>
    protected SQLiteConnection Connection { get; }

    /// <summary>
    /// Gets the configuration stored in the index file.
    /// </summary>
    protected Dictionary<string, string?> Config { get; }

    /// <summary>
    /// Requests the exclusive lock.
    /// </summary>
    /// <param name="reason">Reason the lock is being requested.</param>
    /// <returns>Whether the lock was successfully acquired.</returns>
    public bool RequestExclusiveLock(string reason)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);

        if (this.transaction is null)
        {
            // The shared database lock is taken first, and only then is the local SQLite
            // transaction opened. If the lock is refused, no transaction exists, so LockTaken
            // stays false. A connector without a row (id 0, made from a feed download's connection
            // information) has no lock row to take.
            if (this.connectorId == 0 || DB.ConnectorIndexFiles_TryAcquireLock(this.connectorId, Environment.MachineName, reason, DateTime.UtcNow.Subtract(StaleLockPeriod)) == YNIndicator.Yes)
            {
                this.transaction = this.Connection.BeginTransaction();
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            // Calling this again while holding the lock is a no-op that reports success. It does
            // not refresh the lock or record the new reason.
            return true;
        }
    }

    /// <summary>
    /// Releases the exclusive lock on the index file if it was acquired.
    /// </summary>
    /// <param name="commitChanges">Whether to commit or rollback changes made to the index file.</param>
    public void ReleaseExclusiveLock(bool commitChanges)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);

        if (this.transaction != null)
        {
            // The shared lock is released before the local transaction is committed or rolled
            // back. For a short window, another server could acquire the lock while this file's
            // changes are still pending.
            DB.ConnectorIndexFiles_ReleaseLock(this.connectorId, Environment.MachineName);

            if (commitChanges)
                this.transaction.Commit();
            else
                this.transaction.Rollback();

            this.transaction.Dispose();
            // Clearing the field lets RequestExclusiveLock take the lock again later, and lets a
            // second release do nothing.
            this.transaction = null;
        }
    }

    /// <summary>
    /// Updates the currently running operation.
    /// </summary>
    /// <param name="message">Message about current operation.</param>
    public void UpdateStatus(string? message = null)
    {
        // The status is written only by the holder of the lock, so other servers never overwrite
        // the lock owner's status.
        if (LockTaken)
        {
            DB.ConnectorIndexFiles_SetStatus(this.connectorId, Environment.MachineName, message);
        }
    }

    /// <summary>
    /// Releases resources used by the index file.
    /// </summary>
    public void Dispose()
    {
        GC.SuppressFinalize(this);
        this.Dispose(disposing: true);
    }

    /// <summary>
    /// Releases resources used by the index file.
    /// </summary>
    /// <param name="disposing">Indicates whether all resources should be released.</param>
    protected virtual void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            if (disposing)
            {
                // Disposing without an explicit release always rolls back any pending changes.
                // Callers must call ReleaseExclusiveLock(true) themselves to keep their work.
                this.ReleaseExclusiveLock(commitChanges: false);
                this.transaction?.Dispose();
                this.Connection.Dispose();
            }

            // The flag is set last because ReleaseExclusiveLock above throws once the object is
            // marked disposed.
            this.disposed = true;
        }
    }

    /// <summary>
    /// Writes a value into the config data in the file.
    /// </summary>
    /// <param name="key">Data key.</param>
    /// <param name="value">Data value.</param>
    protected void WriteConfigValue(string key, string? value)
    {
        // This is an upsert on the Key_Name primary key. Writing an existing key replaces its
        // value instead of failing with a duplicate, and a null value is stored as NULL.
        const string insertOtherData = "INSERT INTO OtherData\n"
            + "(\n"
            + "	Key_Name,\n"
            + "	Value_Text\n"
            + ")\n"
            + "VALUES\n"
            + "(\n"
            + "	@Key_Name,\n"
            + "	@Value_Text\n"
            + ")\n"
            + "ON CONFLICT(Key_Name) DO UPDATE SET Value_Text = @Value_Text";

        using var command = new SQLiteCommand(insertOtherData, this.Connection);
        command.Parameters.AddWithValue("@Key_Name", key);
        command.Parameters.AddWithValue("@Value_Text", value);
        command.ExecuteNonQuery();
    }
}
