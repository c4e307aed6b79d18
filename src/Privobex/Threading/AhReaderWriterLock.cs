/*
 * Provides a reader/writer lock for async code. lockState holds either a reader count or the
 * writer flag, and every change to it happens under syncLock. A caller that cannot enter queues a
 * TaskCompletionSource. Releasing the writer, or the last reader, completes the first waiter that
 * is still live; that waiter then loops and tries again. Each AcquireWriteAsync needs a matching
 * ReleaseWrite, and each reader is released by disposing its AcquiredReader.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Privobex.Threading;

/// <summary>
/// Reader/writer lock that works with asynchronous tasks.
/// </summary>
public sealed class AhReaderWriterLock
{
    /// <summary>
    /// Bit 17 lies above the reader-count range, which is capped below 65535, so the flag and the
    /// count never overlap.
    /// </summary>
    private const int WriterLockFlag = 1 << 17;

    private readonly object syncLock = new();
    /// <summary>
    /// Readers and writers wait in this queue together, in arrival order.
    /// </summary>
    private ImmutableQueue<TaskCompletionSource> notifyReadyList = ImmutableQueue.Create<TaskCompletionSource>();
    /// <summary>
    /// 0 means free, WriterLockFlag means a writer holds the lock, and any other value is the
    /// number of readers.
    /// </summary>
    private volatile int lockState;

    /// <summary>
    /// Enters the read lock.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token (doesn't affect the lock once acquired).</param>
    public async ValueTask<AcquiredReader> AcquireReadAsync(CancellationToken cancellationToken = default)
    {
        // Being woken does not grant the lock. The waiter retries and may queue again if another
        // caller got in first.
        while (true)
        {
            TaskCompletionSource? tcs = null;
            CancellationTokenRegistration reg = default;

            try
            {
                lock (this.syncLock)
                {
                    if (this.TryAcquireReadInternal())
                    {
                        return new AcquiredReader(this);
                    }
                    else
                    {
                        // Stops the waiter's continuation from running inline on the thread that
                        // completes it, which is inside syncLock in NotifyNextWaiter.
                        tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                        // Cancelling faults the await with a cancellation exception and ends the
                        // loop. The cancelled entry stays queued until NotifyNextWaiter skips it.
                        reg = cancellationToken.Register(() => _ = tcs.TrySetCanceled(), false);

                        ImmutableInterlocked.Enqueue(ref this.notifyReadyList, tcs);
                    }
                }

                // The wait happens outside syncLock so that releasers can take it.
                await tcs.Task.ConfigureAwait(false);
            }
            finally
            {
                // Disposed on every pass so that registrations do not pile up across retries.
                if (tcs != null)
                    reg.Dispose();
            }
        }
    }

    /// <summary>
    /// Attempts to enter the read lock without waiting.
    /// </summary>
    public AcquiredReader TryAcquireRead()
    {
        // On failure it returns a default AcquiredReader, whose Acquired is false and whose
        // Dispose does nothing.
        lock (this.syncLock)
            return this.TryAcquireReadInternal() ? new AcquiredReader(this) : default;
    }

    /// <summary>
    /// Enters the write lock.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token (doesn't affect the lock once acquired).</param>
    public async Task AcquireWriteAsync(CancellationToken cancellationToken = default)
    {
        while (true)
        {
            TaskCompletionSource? tcs = null;
            CancellationTokenRegistration reg = default;

            try
            {
                lock (this.syncLock)
                {
                    // A writer enters only when there are no readers and no writer.
                    if (this.lockState == 0)
                    {
                        this.lockState = WriterLockFlag;
                        return;
                    }
                    else
                    {
                        tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                        reg = cancellationToken.Register(() => _ = tcs.TrySetCanceled(), false);

                        ImmutableInterlocked.Enqueue(ref this.notifyReadyList, tcs);
                    }
                }

                await tcs.Task.ConfigureAwait(false);
            }
            finally
            {
                if (tcs != null)
                    reg.Dispose();
            }
        }
    }

    /// <summary>
    /// Releases the write lock.
    /// </summary>
    public void ReleaseWrite()
    {
        lock (this.syncLock)
        {
            // Throws if no writer holds the lock.
            if (this.lockState != WriterLockFlag)
                throw new InvalidOperationException();

            this.lockState = 0;
            this.NotifyNextWaiter();
        }
    }

    private bool TryAcquireReadInternal()
    {
        var currentState = this.lockState;

        // Only an active writer blocks readers, so a new reader can still enter while a writer is
        // queued.
        if ((currentState & WriterLockFlag) != 0)
        {
            return false; // writer lock is active, try again later
        }
        else if (currentState >= ushort.MaxValue)
        {
            throw new InvalidOperationException("Too many readers.");
        }

        this.lockState = currentState + 1;
        return true;
    }

    private void ReleaseReadInternal()
    {
        lock (this.syncLock)
        {
            var currentState = this.lockState;

            if ((currentState & ushort.MaxValue) == 0)
                throw new InvalidOperationException();

            if ((currentState & WriterLockFlag) != 0)
                throw new InvalidOperationException();

            // Only the last reader's release wakes a waiter.
            if (--this.lockState == 0)
                this.NotifyNextWaiter();
        }
    }

    private void NotifyNextWaiter()
    {
        // TrySetResult fails for waiters that were cancelled, so those are dropped and the next
        // one is tried.
        while (ImmutableInterlocked.TryDequeue(ref this.notifyReadyList, out var tcs))
        {
            if (tcs.TrySetResult())
                break;
        }
    }

    /// <summary>
    /// An acquired reader lock that must be disposed to release the lock.
    /// </summary>
    public struct AcquiredReader : IDisposable
    {
        /// <summary>
        /// Set to null after release so that a second Dispose on the same copy does nothing.
        /// Separate copies of the struct would each release once.
        /// </summary>
        private AhReaderWriterLock? instance;

        internal AcquiredReader(AhReaderWriterLock instance)
        {
            this.instance = instance;
        }

        /// <summary>
        /// Gets a value indicating if the reader lock was acquired.
        /// </summary>
        public readonly bool Acquired => this.instance != null;

        public void Dispose()
        {
            this.instance?.ReleaseReadInternal();
            this.instance = null;
        }
    }
}
