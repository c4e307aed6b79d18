/*
 * Opens a .deb by walking its ar member headers from the start of the stream. It picks the control
 * and data tar members by name and wraps each in the decompressor its last extension names. The
 * control member is buffered whole. The data member is read later from the source through a
 * MemberStream, so the caller must keep the source open while the data reader is used. Scanning
 * stops once both members are found; if either is missing, whatever was opened is disposed and an
 * exception is thrown.
 */
using System.IO.Compression;
using System.Text;
using SharpCompress.Compressors.BZip2;
using SharpCompress.Compressors.Xz;
using SharpCompress.Readers;
using SharpCompress.Readers.Tar;

namespace Privobex.AlreFen.Feeds.Debian;

/// <summary>
/// Reads a .deb package: an ar archive holding debian-binary, control.tar[.gz|.xz|.zst|.bz2] and data.tar[...].
/// </summary>
public static class ArReader
{
    /// <summary>
    /// Returns tar readers over the data and control members of the package. The source stream must be seekable;
    /// the data reader reads its member in place, the control member is copied into memory.
    /// </summary>
    public static (IReader Data, IReader Control) Read(Stream stream)
    {
        var magic = new byte[8];
        stream.ReadExactly(magic);
        if (!magic.AsSpan().SequenceEqual("!<arch>\n"u8))
            throw new InvalidDataException("Package is not an ar archive.");

        IReader? data = null, control = null;
        var header = new byte[60];
        while (data is null || control is null)
        {
            // Fewer than 60 header bytes means the archive has ended, and the check after the loop
            // reports the missing member.
            if (stream.ReadAtLeast(header, 60, throwOnEndOfStream: false) < 60)
                break;
            if (header[58] != '`' || header[59] != '\n')
                throw new InvalidDataException("Invalid ar member header.");

            // The name is the first 16 header bytes, padded with spaces; GNU ar also ends it with
            // '/', so "data.tar.xz/    " becomes "data.tar.xz".
            var name = Encoding.ASCII.GetString(header, 0, 16).TrimEnd(' ').TrimEnd('/');
            // The member size is a decimal number in header bytes 48 to 57, e.g. "1024      "
            // gives 1024.
            long size = long.Parse(Encoding.ASCII.GetString(header, 48, 10).Trim());
            long start = stream.Position;

            if (name.StartsWith("control.tar", StringComparison.Ordinal))
            {
                var buffer = new MemoryStream();
                CopyBytes(stream, buffer, size);
                buffer.Position = 0;
                // Decompress looks only at the last extension, so "control.tar.zst" uses Zstandard
                // and a plain "control.tar" is read as is.
                control = TarReader.Open(Decompress(buffer, name));
            }
            else if (name.StartsWith("data.tar", StringComparison.Ordinal))
            {
                // This reader reads lazily while the loop goes on moving the shared stream. That
                // works because MemberStream seeks back to its own offset on every read.
                data = TarReader.Open(Decompress(new MemberStream(stream, start, size), name));
            }

            // members are padded to an even offset
            stream.Position = start + size + (size & 1);
        }

        if (data is null || control is null)
        {
            data?.Dispose();
            control?.Dispose();
            throw new InvalidDataException("Package is missing its control or data archive.");
        }

        return (data, control);
    }

    private static Stream Decompress(Stream s, string name)
    {
        return Path.GetExtension(name) switch
        {
            ".tar" => s,
            ".gz" => new GZipStream(s, CompressionMode.Decompress),
            ".xz" => new XZStream(s),
            ".zst" => new ZstdSharp.DecompressionStream(s),
            ".bz2" => new BZip2Stream(s, SharpCompress.Compressors.CompressionMode.Decompress, false),
            _ => throw new InvalidDataException($"Unsupported compression of {name}.")
        };
    }

    /// <summary>
    /// Copies exactly count bytes and throws EndOfStreamException when the member is cut short,
    /// e.g. a header claiming 5000 bytes with only 3000 left.
    /// </summary>
    private static void CopyBytes(Stream source, Stream target, long count)
    {
        var buffer = new byte[81920];
        while (count > 0)
        {
            int n = source.Read(buffer, 0, (int)Math.Min(buffer.Length, count));
            if (n == 0)
                throw new EndOfStreamException();
            target.Write(buffer, 0, n);
            count -= n;
        }
    }

    /// <summary>
    /// A read-only window on one ar member; it keeps its own position, so another member can be read in between.
    /// </summary>
    private sealed class MemberStream(Stream source, long start, long length) : Stream
    {
        private long position;

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => length;
        public override long Position { get => this.position; set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Clamps the read to what is left of the member: with length 100 and position 90, at
            // most 10 bytes are read. At the end it returns 0 without touching the source.
            count = (int)Math.Min(count, length - this.position);
            if (count <= 0)
                return 0;
            source.Position = start + this.position;
            int n = source.Read(buffer, offset, count);
            this.position += n;
            return n;
        }

        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
