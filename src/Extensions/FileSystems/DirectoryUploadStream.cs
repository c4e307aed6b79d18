/*
 * Wraps the file stream opened for a resumable upload and forwards every write to it. After each
 * write it adds the written length to the UploadStream byte count through IncrementBytesWritten.
 * The count rises only after the inner write returns, so a write that throws adds nothing.
 * Flushing and disposal go straight to the wrapped stream, which this wrapper owns.
 */
using Privobex.Extensibility.FileSystems;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Privobex.AlreFen.Extensions.FileSystems;

internal sealed class DirectoryUploadStream : UploadStream
{
    private readonly Stream wrapped;

    public DirectoryUploadStream(Stream wrapped)
    {
        this.wrapped = wrapped;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        this.wrapped.Write(buffer, offset, count);
        this.IncrementBytesWritten(count);
    }
    public override void WriteByte(byte value)
    {
        this.wrapped.WriteByte(value);
        this.IncrementBytesWritten(1);
    }
	public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
	{
		await this.wrapped.WriteAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false); 
		this.IncrementBytesWritten(count);
    }

	public override void Flush() => this.wrapped.Flush();
	public override Task FlushAsync(CancellationToken cancellationToken) => this.wrapped.FlushAsync(cancellationToken);

	public override void Write(ReadOnlySpan<byte> buffer)
	{
		this.wrapped.Write(buffer);
		this.IncrementBytesWritten(buffer.Length);
	}
	public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
	{
		await this.wrapped.WriteAsync(buffer, cancellationToken).ConfigureAwait(false);
		this.IncrementBytesWritten(buffer.Length);
    }

	/// <summary>
	/// DisposeAsync closes only the wrapped stream. Dispose(true) closes the wrapped stream and
	/// then runs the base disposal.
	/// </summary>
	public override ValueTask DisposeAsync() => this.wrapped.DisposeAsync();
	protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.wrapped.Dispose();
        }
        base.Dispose(disposing);
    }
}
