using System.Text;
using Org.BouncyCastle.Bcpg;

namespace Privobex.AlreFen.Signing;

/// <summary>
/// Writes an OpenPGP clear-signed message (or armored signatures alone): the clear text is framed and dash-escaped
/// here, exactly as written, and everything written outside the clear text goes through an ASCII armor of type
/// "PGP SIGNATURE".
/// </summary>
public sealed class WorkingArmoredOutputStream(Stream output) : Stream
{
    private ArmoredOutputStream? armored;
    private bool clearText;
    private bool lineStart = true;

    public override bool CanRead => false;
    public override bool CanSeek => false;
    public override bool CanWrite => true;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

    public void BeginClearText(HashAlgorithmTag hashAlgorithm)
    {
        var name = hashAlgorithm switch
        {
            HashAlgorithmTag.Sha1 => "SHA1",
            HashAlgorithmTag.Sha224 => "SHA224",
            HashAlgorithmTag.Sha256 => "SHA256",
            HashAlgorithmTag.Sha384 => "SHA384",
            HashAlgorithmTag.Sha512 => "SHA512",
            _ => throw new ArgumentOutOfRangeException(nameof(hashAlgorithm))
        };

        output.Write(Encoding.ASCII.GetBytes($"-----BEGIN PGP SIGNED MESSAGE-----\nHash: {name}\n\n"));
        this.clearText = true;
        this.lineStart = true;
    }
    public void EndClearText() => this.clearText = false;

    public override void Write(byte[] buffer, int offset, int count) => this.Write(buffer.AsSpan(offset, count));
    public override void Write(ReadOnlySpan<byte> buffer)
    {
        if (!this.clearText)
        {
            this.armored ??= new ArmoredOutputStream(output);
            this.armored.Write(buffer);
            return;
        }

        foreach (var b in buffer)
            this.WriteClearTextByte(b);
    }
    public override void WriteByte(byte value)
    {
        if (this.clearText)
            this.WriteClearTextByte(value);
        else
            this.Write([value]);
    }

    public override void Flush() => output.Flush();
    public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // closing the armor writes its checksum and END line
            this.armored?.Dispose();
            output.Dispose();
        }

        base.Dispose(disposing);
    }

    private void WriteClearTextByte(byte b)
    {
        // dash-escaping (RFC 4880 7.1)
        if (this.lineStart && b == (byte)'-')
        {
            output.WriteByte((byte)'-');
            output.WriteByte((byte)' ');
        }

        output.WriteByte(b);
        this.lineStart = b == (byte)'\n';
    }
}
