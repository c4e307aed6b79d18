/*
 * Writes the pieces of a tar archive to a stream: a 512-byte header for each entry, zero padding
 * after each entry's data, and all-zero blocks. The caller writes a header with WriteEntry, then
 * exactly fileSize bytes of content, then calls CompleteEntry with that length so the next header
 * starts on a 512-byte boundary. Headers are built in a pooled buffer, and their numeric fields
 * are ASCII octal.
 */
using System.Text;

namespace Privobex.AlreFen.Feeds.Apk;
internal static class AhTarWriter
{
    private static ReadOnlySpan<byte> DefaultFileMode => Encoding.ASCII.GetBytes("644");

    public static void WriteEntry(Stream stream, string name, long fileSize, DateTime timestamp, ReadOnlySpan<byte> fileMode = default, uint owner = 0, uint group = 0)
    {
        if (name.Length > 100)
            throw new ArgumentException("File name cannot exceed 100 characters.");

        if (fileMode.IsEmpty)
            fileMode = DefaultFileMode;

        // The pool may hand back a larger array, so only the first 512 bytes are used. They are
        // cleared because rented arrays keep old contents, and every unset header field must be
        // zero.
        var buffer = System.Buffers.ArrayPool<byte>.Shared.Rent(512);
        var headerBytes = buffer.AsSpan(0, 512);
        headerBytes.Clear();

        Encoding.ASCII.GetBytes(name, headerBytes); // Name at offset 0-99

        var fileModeBuffer = headerBytes.Slice(100, 7);
        fileModeBuffer.Fill((byte)'0');
        // The mode is right-aligned in seven digits, so the default 644 becomes 0000644, and byte
        // 107 stays zero as its terminator.
        fileMode.CopyTo(fileModeBuffer[^fileMode.Length..]);

        WriteOctal(headerBytes.Slice(108, 7), owner);
        WriteOctal(headerBytes.Slice(116, 7), group);
        WriteOctal(headerBytes.Slice(124, 11), (ulong)fileSize);
        // This is seconds since the Unix epoch: one hour after the epoch gives 36000000000 ticks /
        // 10000000 = 3600, written as 00000007020.
        WriteOctal(headerBytes.Slice(136, 11), DateTime.UnixEpoch switch
        {
            var epoch => (ulong)(timestamp - epoch).Ticks / TimeSpan.TicksPerSecond
        });

        var checksumBytes = headerBytes.Slice(148, 8);
        // The checksum is defined over the header with its own field filled with spaces, so the
        // field is blanked before summing.
        checksumBytes.Fill((byte)' ');
        headerBytes[156] = (byte)'0'; // Type
        "ustar  "u8.CopyTo(headerBytes[257..]);

        // Compute checksum
        var checksum = 0u;
        // The sum is at most 512 * 255 = 130560, octal 377000, so it fits in the six digits
        // written below.
        foreach (var b in headerBytes)
        {
            checksum += b;
        }

        // Write checksum
        WriteOctal(headerBytes.Slice(148, 6), checksum);
        headerBytes[154] = (byte)'\0';

        stream.Write(headerBytes);

        System.Buffers.ArrayPool<byte>.Shared.Return(buffer, false);
    }

    public static void WriteNullEntry(Stream stream)
    {
        var buffer = System.Buffers.ArrayPool<byte>.Shared.Rent(512);
        var headerBytes = buffer.AsSpan(0, 512);
        headerBytes.Clear();
        stream.Write(headerBytes);
        System.Buffers.ArrayPool<byte>.Shared.Return(buffer, false);
    }

    public static void CompleteEntry(Stream stream, long length)
    {
        // Pads the data to a multiple of 512: a length of 700 leaves 188, so 324 zero bytes
        // follow, while an exact multiple gets no padding.
        var paddingBytes = (int)(length % 512);
        if (paddingBytes > 0)
        {
            var buffer = System.Buffers.ArrayPool<byte>.Shared.Rent(512 - paddingBytes);
            var padding = buffer.AsSpan(0, 512 - paddingBytes);
            padding.Clear();
            stream.Write(padding);
            System.Buffers.ArrayPool<byte>.Shared.Return(buffer, false);
        }
    }

    /// <summary>
    /// Writes the value right-aligned as ASCII octal with leading zeros: 420 in three digits gives
    /// 644, and zero gives all zeros.
    /// </summary>
    private static void WriteOctal(Span<byte> buffer, ulong value)
    {
        // Write in octal, digit by digit, starting at the last digit
        buffer.Fill((byte)'0');

        var digitIndex = buffer.Length - 1;
        while (value != 0)
        {
            buffer[digitIndex--] = (byte)('0' + (value % 8));
            value /= 8;
        }
    }
}
