/*
 * Reads an rpm ndb package database from a seekable stream and yields the header blob of each
 * package in it. It reads a 32-byte database header, then one 16-byte slot record per slot,
 * starting where the header ends, and keeps valid slots in index order. Each slot locates a blob,
 * measured in 16-byte blocks, that is framed by a 16-byte blob header and a 12-byte trailer. A
 * blob's payload is yielded only when the Adler-32 of everything before its trailer matches the
 * checksum stored in the trailer. Position and Length are used, so the stream must be seekable.
 */
using System.Buffers.Binary;
using System.Collections.Generic;
using Privobex.AlreFen.Feeds.Rpm;
using Privobex.AlreFen.Feeds.Rpm.Metadata;

namespace Privobex.AlreFen.Feeds.Docker.BlobScanner;

/// <summary>
/// Scans blobs, looking for embedded rpm files.
/// </summary>
internal sealed class RpmNdbScanner : RpmScanner
{
    private static ReadOnlySpan<byte> Magic => "RpmP"u8;
    private static ReadOnlySpan<byte> BlobHeaderMagic => "BlbS"u8;
    private static ReadOnlySpan<byte> BlobTrailerMagic => "BlbE"u8;
    private static ReadOnlySpan<byte> SlotMagic => "Slot"u8;

    /// <summary>
    /// Two blocks are 32 bytes, enough for the 16-byte blob header plus the 12-byte trailer, so the
    /// payload length Count - 28 is never negative.
    /// </summary>
    private const uint MinBlockCount = 2;

    public override string IndexTypeDisplayName => "RPM (ndb)";
    public override bool IsMaybePackageIndexFile(string name) => name.EndsWith("/Packages.db");

    protected override IEnumerable<ReadOnlyMemory<byte>> ReadRpmIndexes(Stream source)
    {
        Span<byte> buffer = stackalloc byte[32];
        ReadBlock(source, buffer);
        // A stream that is not an ndb database yields nothing instead of throwing.
        if (!buffer[..4].SequenceEqual(Magic))
            yield break;

        if (BinaryPrimitives.ReadUInt32LittleEndian(buffer[4..]) != 0)
            yield break;

        // The slot records follow the header directly, so the stream is not repositioned before
        // they are read.
        var slotCount = BinaryPrimitives.ReadUInt32LittleEndian(buffer[16..]);

        // Slots are keyed by index, so blobs come out in index order rather than file order; a
        // duplicate index makes Add throw.
        var slots = new SortedList<uint, PackageSlot>();
        for (uint i = 0; i < slotCount; i++)
        {
            // A rejected slot still consumes its 16 bytes, which keeps the following slot records
            // aligned.
            if (TryReadSlot(source, out var slot))
                slots.Add(slot.Index, slot);
        }

        foreach (var slot in slots.Values)
        {
            // Comparing Count with Length - Offset avoids overflowing the sum; for example, with a
            // length of 4096, an offset of 4080 and a count of 32, 32 > 16 throws.
            if (slot.Count > Array.MaxLength || slot.Offset > source.Length || slot.Count > source.Length - slot.Offset)
                throw new InvalidDataException($"Invalid slot at offset {slot.Offset} with length {slot.Count}.");

            // Rent may return a larger array, so only the first Count bytes are used.
            var rented = System.Buffers.ArrayPool<byte>.Shared.Rent((int)slot.Count);
            try
            {
                source.Position = slot.Offset;
                ReadBlock(source, rented.AsSpan(0, (int)slot.Count));

                var header = ReadBlobHeader(rented);
                var trailer = ReadBlobTrailer(rented.AsSpan((int)slot.Count - 12));

                var checksum = Adler32(rented.AsSpan(0, (int)slot.Count - 12));
                // For 5 blocks (80 bytes), the payload is bytes 16 to 67, which is 52 bytes. The
                // yielded memory is only valid until the iterator advances, because the finally
                // block then returns the array to the pool.
                if (trailer.Checksum == checksum)
                    yield return rented.AsMemory(16, (int)slot.Count - 16 - 12);
            }
            finally
            {
                System.Buffers.ArrayPool<byte>.Shared.Return(rented);
            }
        }
    }

    /// <summary>
    /// Taking the modulus after every byte keeps both sums below 65521, so they cannot overflow.
    /// For the single byte 1, A = 2 and B = 2, giving 0x00020002.
    /// </summary>
    private static uint Adler32(ReadOnlySpan<byte> data)
    {
        uint adlerA = 1;
        uint adlerB = 0;

        for (int i = 0; i < data.Length; i++)
        {
            adlerA = (adlerA + data[i]) % 65521;
            adlerB = (adlerB + adlerA) % 65521;
        }

        return (adlerB << 16) | adlerA;
    }


    /// <summary>
    /// Slot layout is the magic, the index at offset 4, the block offset at 8 and the block count
    /// at 12; a zero offset marks an unused slot.
    /// </summary>
    private static bool TryReadSlot(Stream stream, out PackageSlot slot)
    {
        Span<byte> buffer = stackalloc byte[16];
        ReadBlock(stream, buffer);
        if (!buffer[..4].SequenceEqual(SlotMagic))
        {
            slot = default;
            return false;
        }

        var offset = BinaryPrimitives.ReadUInt32LittleEndian(buffer[8..]);
        if (offset == 0)
        {
            slot = default;
            return false;
        }

        var index = BinaryPrimitives.ReadUInt32LittleEndian(buffer[4..]);
        var count = BinaryPrimitives.ReadUInt32LittleEndian(buffer[12..]);

        if (count < MinBlockCount)
            throw new InvalidDataException($"Invalid block count {count}.");

        slot = new(index, offset, count);
        return true;
    }

    private static BlobHeader ReadBlobHeader(ReadOnlySpan<byte> buffer)
    {
        if (!buffer[..4].SequenceEqual(BlobHeaderMagic))
            throw new InvalidDataException("Invalid blob header.");

        var package = BinaryPrimitives.ReadUInt32LittleEndian(buffer.Slice(4, 4));
        var generation = BinaryPrimitives.ReadUInt32LittleEndian(buffer.Slice(8, 4));
        var length = BinaryPrimitives.ReadUInt32LittleEndian(buffer.Slice(12, 4));

        return new(package, generation, length);
    }

    private static BlobTrailer ReadBlobTrailer(ReadOnlySpan<byte> buffer)
    {
        // The trailer holds the checksum at offset 0, the length at 4 and the magic at 8.
        if (!buffer.Slice(8, 4).SequenceEqual(BlobTrailerMagic))
            throw new InvalidDataException("Invalid blob trailer.");

        var checksum = BinaryPrimitives.ReadUInt32LittleEndian(buffer.Slice(0, 4));
        var length = BinaryPrimitives.ReadUInt32LittleEndian(buffer.Slice(4, 4));

        return new(checksum, length);
    }

    /// <summary>
    /// Stream.Read may return fewer bytes than asked for, so this loops until the span is full; a
    /// zero return means the data ended early.
    /// </summary>
    private static void ReadBlock(Stream stream, Span<byte> buffer)
    {
        while (!buffer.IsEmpty)
        {
            var bytesRead = stream.Read(buffer);
            if (bytesRead == 0)
                throw new EndOfStreamException();

            buffer = buffer[bytesRead..];
        }
    }

    private static uint ReadUInt32(Stream stream)
    {
        Span<byte> buffer = stackalloc byte[4];
        ReadBlock(stream, buffer);
        return BinaryPrimitives.ReadUInt32LittleEndian(buffer);
    }

    private readonly record struct PackageSlot(uint Index, uint BlockOffset, uint BlockCount)
    {
        const uint BlockSize = 16;

        /// <summary>
        /// Widening to long before multiplying keeps large block numbers from wrapping; block
        /// offset 3 is byte 48.
        /// </summary>
        public long Offset => (long)this.BlockOffset * BlockSize;
        public long Count => (long)this.BlockCount * BlockSize;
    }

    private readonly record struct BlobHeader(uint Package, uint Generation, uint Length);
    private readonly record struct BlobTrailer(uint Checksum, uint Length);
}
