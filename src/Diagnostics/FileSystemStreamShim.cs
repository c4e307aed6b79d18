/*
 * Wraps a stream opened by a file system and forwards every member to it, while counting the bytes
 * that reads actually return and that writes pass on. The stopwatch starts when the wrapper is
 * built, so the measured duration runs from opening to disposal. On the first Dispose or
 * DisposeAsync, the inner stream is closed first and then one event metric is written with the
 * totals, the elapsed time and the storage type text. The disposed flag keeps that metric to one
 * per wrapper, whichever disposal path runs first.
 */
using System.Diagnostics;
using Gibraltar.Agent.Metrics;

#nullable enable

namespace Privobex.AlreFen.Diagnostics;

/// <summary>
/// Passes every call to the stream a file system opened and, when disposed, writes one event metric with the bytes
/// read and written, the time the stream was open and the storage type it came from.
/// </summary>
public sealed class FileSystemStreamShim(Stream stream, string fileSystemType) : Stream
{
    /// <summary>
    /// Started in the field initializer, so the duration covers the whole life of the wrapper,
    /// including the time spent closing the inner stream in Dispose.
    /// </summary>
    private readonly Stopwatch stopwatch = Stopwatch.StartNew();
    /// <summary>
    /// Holds what the inner stream reported as read, not what callers asked for: a Read of 4096
    /// bytes that returns 100 adds 100.
    /// </summary>
    private long bytesRead;
    private long bytesWritten;
    /// <summary>
    /// Set before the inner stream is disposed, so a second Dispose or DisposeAsync call (including
    /// the one Stream.DisposeAsync makes through Dispose()) writes no second metric.
    /// </summary>
    private bool disposed;

    public override bool CanRead => stream.CanRead;
    public override bool CanSeek => stream.CanSeek;
    public override bool CanWrite => stream.CanWrite;
    public override bool CanTimeout => stream.CanTimeout;
    public override long Length => stream.Length;
    public override long Position
    {
        get => stream.Position;
        set => stream.Position = value;
    }
    public override int ReadTimeout
    {
        get => stream.ReadTimeout;
        set => stream.ReadTimeout = value;
    }
    public override int WriteTimeout
    {
        get => stream.WriteTimeout;
        set => stream.WriteTimeout = value;
    }

    public override void Flush() => stream.Flush();
    public override Task FlushAsync(CancellationToken cancellationToken) => stream.FlushAsync(cancellationToken);
    public override long Seek(long offset, SeekOrigin origin) => stream.Seek(offset, origin);
    public override void SetLength(long value) => stream.SetLength(value);

    /// <summary>
    /// The count is taken from the inner call's return value, so a short read or a zero at the end
    /// of the stream adds only what arrived; a read that throws adds nothing.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count) => this.Counted(stream.Read(buffer, offset, count));
    public override int Read(Span<byte> buffer) => this.Counted(stream.Read(buffer));
    public override int ReadByte()
    {
        int b = stream.ReadByte();
        // ReadByte returns -1 at the end of the stream, and that must not be counted as a byte.
        if (b >= 0)
            this.bytesRead++;
        return b;
    }
    /// <summary>
    /// The array overload is routed to the inner stream's Memory overload; the count is added only
    /// after the await completes, so a canceled or failed read adds nothing.
    /// </summary>
    public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => this.Counted(await stream.ReadAsync(buffer.AsMemory(offset, count), cancellationToken).ConfigureAwait(false));
    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) => this.Counted(await stream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false));

    public override void Write(byte[] buffer, int offset, int count)
    {
        stream.Write(buffer, offset, count);
        // Counted after the inner write returns, so a write that throws is not added; a successful
        // Write takes the whole count, so count is the number of bytes written.
        this.bytesWritten += count;
    }
    public override void Write(ReadOnlySpan<byte> buffer)
    {
        stream.Write(buffer);
        this.bytesWritten += buffer.Length;
    }
    public override void WriteByte(byte value)
    {
        stream.WriteByte(value);
        this.bytesWritten++;
    }
    /// <summary>
    /// Goes through this class's Memory overload rather than the inner stream's array overload, so
    /// the bytes are counted there, exactly once.
    /// </summary>
    public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => this.WriteAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();
    public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
    {
        await stream.WriteAsync(buffer, cancellationToken).ConfigureAwait(false);
        this.bytesWritten += buffer.Length;
    }

    protected override void Dispose(bool disposing)
    {
        // The metric is only written for disposing == true, not from a finalizer path. The inner
        // stream is closed before Complete, so its final flush falls inside the measured duration.
        if (disposing && !this.disposed)
        {
            this.disposed = true;
            stream.Dispose();
            this.Complete();
        }
        // The base call runs on every call, even when this wrapper has already done its own work.
        base.Dispose(disposing);
    }
    public override async ValueTask DisposeAsync()
    {
        // The same single-report guard as Dispose(bool). After it sets the flag, base.DisposeAsync
        // ends up in Dispose(true), which then skips the inner stream and the metric.
        if (!this.disposed)
        {
            this.disposed = true;
            await stream.DisposeAsync().ConfigureAwait(false);
            this.Complete();
        }
        await base.DisposeAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Shared by the Read overloads that return a count, so each adds and returns the same value.
    /// </summary>
    private int Counted(int read)
    {
        this.bytesRead += read;
        return read;
    }

    private void Complete()
    {
        // Stopped before Elapsed is read, so the duration recorded is the time up to the end of
        // the inner stream's disposal.
        this.stopwatch.Stop();
        // One event per wrapped stream, carrying the storage type passed to the constructor
        // together with both byte totals.
        EventMetric.Write(new FileSystemStreamEventMetric(fileSystemType, this.bytesRead, this.bytesWritten, this.stopwatch.Elapsed));
    }

    /// <summary>
    /// The summary functions set how events add up: the storage type is counted, the byte values
    /// are summed per field and the duration is averaged in milliseconds.
    /// </summary>
    [EventMetric("Privobex", "FileSystem", "Streams")]
    private sealed class FileSystemStreamEventMetric(string fileSystemType, long bytesRead, long bytesWritten, TimeSpan duration)
    {
        [EventMetricValue("FileSystemType", SummaryFunction.Count, null, Caption = "File System Type")]
        public string FileSystemType { get; } = fileSystemType;

        [EventMetricValue("BytesRead", SummaryFunction.Sum, "bytes", Caption = "Bytes Read")]
        public long BytesRead { get; } = bytesRead;

        [EventMetricValue("BytesWritten", SummaryFunction.Sum, "bytes", Caption = "Bytes Written")]
        public long BytesWritten { get; } = bytesWritten;

        [EventMetricValue("Duration", SummaryFunction.Average, "ms")]
        public TimeSpan Duration { get; } = duration;
    }
}
