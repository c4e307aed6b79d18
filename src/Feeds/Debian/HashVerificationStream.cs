/*
 * Counts and hashes every byte read through it and checks both against the expected values when a
 * read returns no bytes. Reading past the expected length fails at once, before the end. A failure
 * throws and, when the owned object is a DeleteIfInvalid, marks it so that disposing the stream
 * deletes the file. Disposing also disposes the source.
 */
using System.Security.Cryptography;

namespace Privobex.AlreFen.Feeds.Debian;

/// <summary>
/// Passes a stream through and checks, when its end is reached, that it had the expected length and hash.
/// The hash algorithm follows from the hash size: 16 bytes MD5, 20 SHA-1, 32 SHA-256, 64 SHA-512.
/// A mismatch throws <see cref="InvalidDataException"/>.
/// </summary>
public sealed class HashVerificationStream : Stream
{
    private readonly Stream source;
    private readonly (long Length, byte[] Hash) expected;
    private readonly IDisposable? owned;
    private readonly IncrementalHash hash;
    private long bytesRead;
    /// <summary>
    /// Set on the first end-of-stream read, so later zero-byte reads skip the check; by then
    /// GetHashAndReset has already restarted the hash.
    /// </summary>
    private bool verified;

    public HashVerificationStream(Stream source, (long Length, byte[] Hash) expected, IDisposable? owned = null)
    {
        this.source = source;
        this.expected = expected;
        this.owned = owned;
        // The algorithm is picked by the expected hash length; 48 bytes also selects SHA-384, and
        // any other length throws here.
        this.hash = IncrementalHash.CreateHash(expected.Hash.Length switch
        {
            16 => HashAlgorithmName.MD5,
            20 => HashAlgorithmName.SHA1,
            32 => HashAlgorithmName.SHA256,
            48 => HashAlgorithmName.SHA384,
            64 => HashAlgorithmName.SHA512,
            _ => throw new ArgumentException("Unsupported hash size.", nameof(expected))
        });
    }

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => false;
    public override long Length => this.expected.Length;
    public override long Position { get => this.bytesRead; set => throw new NotSupportedException(); }

    public override int Read(byte[] buffer, int offset, int count) => this.Read(buffer.AsSpan(offset, count));
    public override int Read(Span<byte> buffer)
    {
        int n = this.source.Read(buffer);
        // Only the bytes actually read are processed, e.g. a 4096-byte buffer filled with 100
        // bytes hashes 100.
        this.Process(buffer[..n]);
        return n;
    }
    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
    {
        int n = await this.source.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
        this.Process(buffer.Span[..n]);
        return n;
    }
    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => this.ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

    public override void Flush() { }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.source.Dispose();
            this.hash.Dispose();
            this.owned?.Dispose();
        }

        base.Dispose(disposing);
    }

    private void Process(ReadOnlySpan<byte> data)
    {
        this.bytesRead += data.Length;
        // With 1000 bytes expected and reads of 600 then 500, the second read makes bytesRead 1100
        // and throws without hashing those bytes.
        if (this.bytesRead > this.expected.Length)
            this.Fail("is longer than expected");

        if (data.Length > 0)
        {
            this.hash.AppendData(data);
            return;
        }

        if (this.verified)
            return;
        this.verified = true;

        // If the source ends after 900 of 1000 expected bytes, this length check fails before the
        // hash is compared.
        if (this.bytesRead != this.expected.Length)
            this.Fail("is shorter than expected");
        if (!this.hash.GetHashAndReset().AsSpan().SequenceEqual(this.expected.Hash))
            this.Fail("does not match the expected hash");
    }

    private void Fail(string reason)
    {
        // Marks the file for deletion before throwing; the deletion itself happens only when the
        // stream is disposed.
        if (this.owned is DeleteIfInvalid d)
            d.Invalid = true;
        throw new InvalidDataException($"Downloaded file {reason}.");
    }

    /// <summary>
    /// Deletes a (cached) file when the stream is disposed after the verification failed.
    /// </summary>
    public sealed class DeleteIfInvalid(string path) : IDisposable
    {
        internal bool Invalid { get; set; }

        public void Dispose()
        {
            if (this.Invalid)
            {
                // A failed delete is swallowed, so disposal itself does not throw.
                try { File.Delete(path); } catch { }
            }
        }
    }
}
