/*
 * Writes the log messages of one manual execution to the database, keyed by the execution id and
 * this scope's sequence number. Child scopes get a new sequence from the database, with this
 * scope's sequence passed as their parent. Every database write, in every instance, goes through
 * one static lock. Disposing marks the scope complete in the database. After that, Log drops
 * messages silently and CreateChildScope throws.
 */
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;

namespace Privobex.AlreFen.Executions;

/// <summary>
/// Class to handle logging of a manually executed operation.
/// </summary>
public sealed class ManualExecutionLogScope : ILogSink, IDisposable
{
    // ensure lock object is shared across all log scopes.
    private static readonly object LogLock = new();

    private readonly int executionId;
    private readonly int sequence;
    private bool disposed;

    public int Sequence => this.sequence;

    public ManualExecutionLogScope(int executionId, int sequence)
    {
        this.executionId = executionId;
        this.sequence = sequence;
    }

    public void Log(IMessage message)
    {
        // Null messages and messages that are empty or only whitespace are dropped before the lock
        // is taken, so nothing is stored for them.
        if (this.disposed || string.IsNullOrWhiteSpace(message?.Message))
            return;

        lock (LogLock)
        {
            DB.Executions_AddLogEntry(this.executionId, this.sequence, (int)message.Level, PrivobexLib.UTF8Encoding.GetBytes(message.Message), DateTime.UtcNow);
        }
    }
    public ManualExecutionLogScope CreateChildScope(string name)
    {
        if (this.disposed)
            throw new ObjectDisposedException(nameof(ManualExecutionLogScope));

        lock (LogLock)
        {
            // The database call returns a nullable int. `.Value` throws InvalidOperationException
            // if no sequence comes back, and then no child scope is created.
            int newSequence = DB.Executions_CreateLogScope(this.executionId, PrivobexLib.UTF8Encoding.GetBytes(name), this.sequence, DateTime.UtcNow).Value;
            return new ManualExecutionLogScope(this.executionId, newSequence);
        }
    }
    void IDisposable.Dispose()
    {
        if (!this.disposed)
        {
            lock (LogLock)
            {
                DB.Executions_CompleteLogScope(this.executionId, this.sequence, DateTime.UtcNow);
            }

            // The flag is set only after the completion write returns. If that write throws, a
            // later Dispose tries it again.
            this.disposed = true;
        }
    }
}
