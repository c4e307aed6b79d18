// Stand-in for the maker's SDK: Privobex.IO streams (TemporaryStream, PositionStream, DisposingStream, UndisposableStream,
// ReadOnlyMemoryStream) and StreamSearcher (written from their callers in src/).
namespace Privobex.IO;

/// <summary>Base for streams that hand every call on to an inner stream.</summary>
public abstract class WrappedStream(Stream inner) : Stream
{
    protected Stream Inner { get; set; } = inner ?? throw new ArgumentNullException(nameof(inner));

    public override bool CanRead => this.Inner.CanRead;
    public override bool CanSeek => this.Inner.CanSeek;
    public override bool CanWrite => this.Inner.CanWrite;
    public override long Length => this.Inner.Length;
    public override long Position { get => this.Inner.Position; set => this.Inner.Position = value; }
    public override void Flush() => this.Inner.Flush();
    public override Task FlushAsync(CancellationToken cancellationToken) => this.Inner.FlushAsync(cancellationToken);
    public override int Read(byte[] buffer, int offset, int count) => this.Inner.Read(buffer, offset, count);
    public override int Read(Span<byte> buffer) => this.Inner.Read(buffer);
    public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) => this.Inner.ReadAsync(buffer, cancellationToken);
    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => this.ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();
    public override int ReadByte() => this.Inner.ReadByte();
    public override long Seek(long offset, SeekOrigin origin) => this.Inner.Seek(offset, origin);
    public override void SetLength(long value) => this.Inner.SetLength(value);
    public override void Write(byte[] buffer, int offset, int count) => this.Inner.Write(buffer, offset, count);
    public override void Write(ReadOnlySpan<byte> buffer) => this.Inner.Write(buffer);
    public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default) => this.Inner.WriteAsync(buffer, cancellationToken);
    public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => this.WriteAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();
    public override void WriteByte(byte value) => this.Inner.WriteByte(value);

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            this.Inner.Dispose();
        base.Dispose(disposing);
    }

    public override async ValueTask DisposeAsync()
    {
        await this.Inner.DisposeAsync().ConfigureAwait(false);
        this.Dispose(false);
        GC.SuppressFinalize(this);
    }
}

/// <summary>A read/write, seekable scratch stream: kept in memory while small, moved to a temporary file (deleted on dispose) when it grows.</summary>
public sealed class TemporaryStream : WrappedStream
{
    private const long MemoryLimit = 1024 * 1024;

    public TemporaryStream()
        : base(new MemoryStream())
    {
    }

    private TemporaryStream(Stream inner)
        : base(inner)
    {
    }

    /// <summary>Creates a stream for about <paramref name="expectedLength"/> bytes (0 when not known).</summary>
    public static TemporaryStream Create(long expectedLength) => expectedLength > MemoryLimit ? new TemporaryStream(CreateFile()) : new TemporaryStream();

    private static FileStream CreateFile()
        => new(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 81920, FileOptions.DeleteOnClose | FileOptions.Asynchronous);

    private void EnsureCapacity(long newLength)
    {
        if (newLength <= MemoryLimit || this.Inner is not MemoryStream memory)
            return;
        var file = CreateFile();
        var position = memory.Position;
        memory.Position = 0;
        memory.CopyTo(file);
        file.Position = position;
        memory.Dispose();
        this.Inner = file;
    }

    public override void Write(byte[] buffer, int offset, int count) => this.Write(buffer.AsSpan(offset, count));

    public override void Write(ReadOnlySpan<byte> buffer)
    {
        this.EnsureCapacity(this.Position + buffer.Length);
        this.Inner.Write(buffer);
    }

    public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
    {
        this.EnsureCapacity(this.Position + buffer.Length);
        return this.Inner.WriteAsync(buffer, cancellationToken);
    }

    public override void WriteByte(byte value)
    {
        this.EnsureCapacity(this.Position + 1);
        this.Inner.WriteByte(value);
    }

    public override void SetLength(long value)
    {
        this.EnsureCapacity(value);
        this.Inner.SetLength(value);
    }
}

/// <summary>Counts the bytes read or written so that Position (and, when given, Length) work on a stream that cannot seek.</summary>
public sealed class PositionStream : WrappedStream
{
    private readonly long? length;
    private long position;

    public PositionStream(Stream inner)
        : base(inner)
    {
    }

    public PositionStream(Stream inner, long length)
        : base(inner) => this.length = length >= 0 ? length : null;

    public override bool CanSeek => false;
    public override long Length => this.length ?? this.Inner.Length;

    public override long Position
    {
        get => this.position;
        set => throw new NotSupportedException();
    }

    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

    public override int Read(byte[] buffer, int offset, int count) => this.Read(buffer.AsSpan(offset, count));

    public override int Read(Span<byte> buffer)
    {
        int n = this.Inner.Read(buffer);
        this.position += n;
        return n;
    }

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
    {
        int n = await this.Inner.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
        this.position += n;
        return n;
    }

    public override int ReadByte()
    {
        int b = this.Inner.ReadByte();
        if (b >= 0)
            this.position++;
        return b;
    }

    public override void Write(byte[] buffer, int offset, int count) => this.Write(buffer.AsSpan(offset, count));

    public override void Write(ReadOnlySpan<byte> buffer)
    {
        this.Inner.Write(buffer);
        this.position += buffer.Length;
    }

    public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
    {
        await this.Inner.WriteAsync(buffer, cancellationToken).ConfigureAwait(false);
        this.position += buffer.Length;
    }

    public override void WriteByte(byte value)
    {
        this.Inner.WriteByte(value);
        this.position++;
    }
}

/// <summary>Disposes another object (e.g. the HTTP response) together with the stream.</summary>
public sealed class DisposingStream(Stream inner, IDisposable alsoDispose) : WrappedStream(inner)
{
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing)
            alsoDispose?.Dispose();
    }

    public override async ValueTask DisposeAsync()
    {
        await base.DisposeAsync().ConfigureAwait(false);
        alsoDispose?.Dispose();
    }
}

/// <summary>Leaves the inner stream open when disposed.</summary>
public sealed class UndisposableStream(Stream inner) : WrappedStream(inner)
{
    protected override void Dispose(bool disposing)
    {
    }

    public override ValueTask DisposeAsync() => ValueTask.CompletedTask;
}

/// <summary>A read-only, seekable stream over a block of memory.</summary>
public sealed class ReadOnlyMemoryStream(ReadOnlyMemory<byte> data) : Stream
{
    private int position;

    public override bool CanRead => true;
    public override bool CanSeek => true;
    public override bool CanWrite => false;
    public override long Length => data.Length;

    public override long Position
    {
        get => this.position;
        set => this.position = (int)Math.Clamp(value, 0, data.Length);
    }

    public override int Read(byte[] buffer, int offset, int count) => this.Read(buffer.AsSpan(offset, count));

    public override int Read(Span<byte> buffer)
    {
        var n = Math.Min(buffer.Length, data.Length - this.position);
        data.Span.Slice(this.position, n).CopyTo(buffer);
        this.position += n;
        return n;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        this.Position = origin switch
        {
            SeekOrigin.Begin => offset,
            SeekOrigin.Current => this.position + offset,
            _ => data.Length + offset
        };
        return this.position;
    }

    public override void Flush()
    {
    }

    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
}

/// <summary>Finds a byte sequence in a stream, reading it forward.</summary>
public sealed class StreamSearcher
{
    private readonly byte[] pattern;
    private readonly int[] failure;

    public StreamSearcher(byte[] pattern)
    {
        if (pattern == null || pattern.Length == 0)
            throw new ArgumentException("The pattern is empty.", nameof(pattern));
        this.pattern = pattern;
        this.failure = new int[pattern.Length];
        for (int i = 1, k = 0; i < pattern.Length; i++)
        {
            while (k > 0 && pattern[i] != pattern[k])
                k = this.failure[k - 1];
            if (pattern[i] == pattern[k])
                k++;
            this.failure[i] = k;
        }
    }

    /// <summary>
    /// Reads until just past the next occurrence of the pattern and returns how many bytes were read before it;
    /// returns -1 (with the stream at its end) when there is none.
    /// </summary>
    public long FindNext(Stream stream)
    {
        long read = 0;
        int matched = 0;
        int b;
        while ((b = stream.ReadByte()) >= 0)
        {
            read++;
            while (matched > 0 && b != this.pattern[matched])
                matched = this.failure[matched - 1];
            if (b == this.pattern[matched])
                matched++;
            if (matched == this.pattern.Length)
                return read - this.pattern.Length;
        }
        return -1;
    }
}
