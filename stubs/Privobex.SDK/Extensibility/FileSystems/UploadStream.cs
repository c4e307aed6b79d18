// Stand-in for the maker's SDK: Privobex.Extensibility.FileSystems.UploadStream (written from its callers in src/).
namespace Privobex.Extensibility.FileSystems;

/// <summary>
/// A write-only stream for one chunk of a resumable upload; counts the bytes written to it.
/// </summary>
public abstract class UploadStream : Stream
{
    private long bytesWritten;

    public long BytesWritten => Interlocked.Read(ref this.bytesWritten);

    public override bool CanRead => false;
    public override bool CanSeek => false;
    public override bool CanWrite => true;
    public override long Length => this.BytesWritten;
    public override long Position
    {
        get => this.BytesWritten;
        set => throw new NotSupportedException();
    }

    /// <summary>
    /// Flushes the chunk and returns the context that the store needs to continue or complete the
    /// upload (none for the default implementation).
    /// </summary>
    public virtual async Task<byte[]?> CommitAsync(CancellationToken cancellationToken = default)
    {
        await this.FlushAsync(cancellationToken).ConfigureAwait(false);
        return [];
    }

    public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();

    protected void IncrementBytesWritten(long count) => Interlocked.Add(ref this.bytesWritten, count);
}
