/*
 * Reads big-endian integers, raw bytes and zero-terminated strings from a wrapped stream.
 * Fixed-width reads fill a stack buffer and decode it with BinaryPrimitives. String reads pull
 * single bytes through ReadByte until they reach a zero byte.
 */
using System.Buffers.Binary;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Privobex.AlreFen.Feeds.Rpm.Metadata;

/// <summary>
/// Equivalent to <see cref="BinaryReader"/> but all read operations assume big-endian.
/// </summary>
internal sealed class BigEndianBinaryReader(Stream stream, bool leaveStreamOpen = false) : IDisposable
{
    private readonly bool leaveStreamOpen = leaveStreamOpen;
    private bool disposed;

    public Stream BaseStream { get; } = stream ?? throw new ArgumentNullException(nameof(stream));

    public byte ReadByte()
    {
        int b = this.BaseStream.ReadByte();
        // Stream.ReadByte returns -1 at end of stream, so a negative value throws instead of
        // becoming byte 255.
        if (b < 0)
            return ThrowEOF();
        return (byte)b;
    }

    public ushort ReadUInt16()
    {
        Span<byte> data = stackalloc byte[2];
        // ReadExactly throws EndOfStreamException when fewer bytes remain.
        this.BaseStream.ReadExactly(data);
        return BinaryPrimitives.ReadUInt16BigEndian(data);
    }

    public uint ReadUInt32()
    {
        Span<byte> data = stackalloc byte[4];
        this.BaseStream.ReadExactly(data);
        return BinaryPrimitives.ReadUInt32BigEndian(data);
    }

    public int ReadInt32()
    {
        // Reinterprets the bits, so bytes FF FF FF FF give -1.
        return (int)this.ReadUInt32();
    }

    public ulong ReadUInt64()
    {
        Span<byte> data = stackalloc byte[8];
        this.BaseStream.ReadExactly(data);
        return BinaryPrimitives.ReadUInt64BigEndian(data);
    }

    public long ReadInt64()
    {
        return (long)this.ReadUInt64();
    }

    public byte[] ReadBytes(int count)
    {
        byte[] bytes = new byte[count];
        this.BaseStream.Read(bytes, 0, count);
        return bytes;
    }

    public string ReadNullTerminatedString()
    {
        var sb = new StringBuilder();
        // The terminating zero is consumed but not returned. Hitting end of stream first throws.
        for (byte b = this.ReadByte(); b != 0; b = this.ReadByte())
            sb.Append((char)b);
        return sb.ToString();
    }

    public string ReadNullTerminatedUtf8String()
    {
        var bytes = new List<byte>();
        for (byte b = this.ReadByte(); b != 0; b = this.ReadByte())
            bytes.Add(b);
        return Encoding.UTF8.GetString(System.Runtime.InteropServices.CollectionsMarshal.AsSpan(bytes));
    }

    public void Dispose()
    {
        if (!this.disposed)
        {
            // With leaveStreamOpen, the caller keeps ownership of the stream. Later calls do
            // nothing once disposed is set.
            if (!leaveStreamOpen)
                this.BaseStream.Dispose();

            this.disposed = true;
        }
    }

    [DoesNotReturn]
    private static byte ThrowEOF()
    {
        throw new EndOfStreamException();
    }
}
