/*
 * Extracts raw RPM header blobs from a Berkeley DB hash-format package database by walking its
 * pages directly from a seekable stream. The meta page fixes the byte order, page size and last
 * page number. Each hash page's entry index gives data offsets; each data item that is an off-page
 * reference is followed through its chain of overflow pages and gathered into one buffer. The
 * buffer is yielded lazily, so all reads share the stream position and must happen in the order
 * shown.
 */
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
#nullable enable

namespace Privobex.AlreFen.Feeds.Docker.BlobScanner
{
    /// <summary>
    /// Scans any file for RPM information in files.
    /// </summary>
    internal sealed class RpmBdbScanner : RpmScanner
    {
        private const byte PageTypeHashoffIndex = 3;
        private const byte PageTypeOverflow = 7;
        private const byte PageTypeMeta = 8;
        private const byte PageTypeHash = 13;

        public override string IndexTypeDisplayName => "RPM (bdb)";

        public override bool IsMaybePackageIndexFile(string name) => name.EndsWith("/Packages");

        protected override IEnumerable<ReadOnlyMemory<byte>> ReadRpmIndexes(Stream source)
        {
            // https://github.com/berkeleydb/libdb/blob/master/src/dbinc/db_page.h
            var buffer = new byte[512];
            // The meta page needs only its first 512 bytes, which is also the smallest page size
            // accepted below.
            ReadBlock(source, buffer);

            var bigEndian = false;
            const uint DB_HASH_MAGIC_BE = 0x00061561;
            const uint DB_HASH_MAGIC_LE = 0x61150600;
            // The magic is always read as little-endian: a match on the first constant keeps
            // little-endian reads, while a match on its byte-swapped form switches every later
            // ReadUInt32/ReadUInt16 to big-endian.
            switch (BinaryPrimitives.ReadUInt32LittleEndian(buffer.AsSpan(12)))
            {
                case DB_HASH_MAGIC_BE:
                    // do nothing, this is the initial value
                    break;
                case DB_HASH_MAGIC_LE:
                    bigEndian = true;
                    break;
                default:
                    throw new InvalidDataException();
            }

            // in hash meta pages, the type is a 16-bit int at the end
            if (buffer[24] != 0 || buffer[25] != PageTypeMeta)
                throw new InvalidDataException();

            // Page offsets are computed as page number times this size, so it must be a power of
            // two of at least 512, such as 4096.
            uint pageSize = ReadUInt32(buffer.AsSpan(20..24));
            if (!BitOperations.IsPow2(pageSize) || pageSize < 512)
                throw new InvalidDataException();

            uint lastPageNumber = ReadUInt32(buffer.AsSpan(32..36));

            // The bound is inclusive because the value read is the last page number, not a page
            // count.
            for (var pageNum = 0U; pageNum <= lastPageNumber; pageNum++)
            {
                var pageHeader = ReadHashPageHeader(pageNum);
                if (pageHeader.Type != PageTypeHash)
                    continue;

                // Entries alternate key and data, so an even count gives the pair count, for
                // example 6 entries make 3 pairs.
                if (pageHeader.Entries % 2 != 0)
                    throw new InvalidDataException("Odd number of entries in page.");

                uint pairCount = pageHeader.Entries / 2U;
                var dataOffsets = new List<ushort>();
                // ReadHashPageHeader leaves the stream just past the 26-byte header, so these
                // reads walk the entry index in order; all offsets are collected before any seek
                // moves the position.
                for (var i = 0U; i < pairCount; i++)
                {
                    var pair = ReadHashEntry(source);
                    dataOffsets.Add(pair.Data);
                }

                foreach (var dataOffset in dataOffsets)
                {
                    // Data offsets are relative to their page, for example page 3 at 4096 bytes
                    // with offset 200 gives position 12488.
                    source.Position = (long)pageNum * pageSize + dataOffset;
                    var offpage = ReadHashOffpageHeader(source);
                    if (offpage.Type != PageTypeHashoffIndex)
                        continue;

                    // A rented array may be longer than pageSize, so only a span of the needed
                    // length is used.
                    var page = ArrayPool<byte>.Shared.Rent((int)pageSize);
                    try
                    {
                        using var memory = new MemoryStream();

                        var visitedPages = new HashSet<uint>();
                        var morePageNumber = offpage.PageNumber;
                        while (morePageNumber != 0)
                        {
                            // Rejecting page numbers past the end, or ones already seen, stops a
                            // looping or broken chain from running forever.
                            if (morePageNumber > lastPageNumber || !visitedPages.Add(morePageNumber))
                                throw new InvalidDataException("Invalid overflow page chain.");

                            var morePage = ReadHashPageHeader(morePageNumber);
                            // The next number is taken before the type test, so non-overflow pages
                            // in the chain are skipped without ending the walk.
                            morePageNumber = morePage.NextPageNumber;
                            if (morePage.Type != PageTypeOverflow)
                                continue;

                            // Middle pages hold pageSize minus the 26-byte header; the last page
                            // holds the remainder, for example Length 10000 at 4096 bytes reads
                            // 4070, 4070, then 1860.
                            var block = page.AsSpan(0, (int)(
                                morePage.NextPageNumber == 0
                                  ? offpage.Length - memory.Length
                                  : pageSize - 26));

                            // The stream already sits just after this page's header, left there by
                            // ReadHashPageHeader.
                            ReadBlock(source, block);
                            memory.Write(block);
                        }

                        // The segment covers only the bytes written; it comes from the
                        // MemoryStream, not from the pooled array returned below.
                        if (memory.TryGetBuffer(out var arraySegment))
                            yield return arraySegment.AsMemory();
                    }
                    finally
                    {
                        // The finally runs when iteration moves on or the enumerator is disposed,
                        // so the pooled array goes back even if the caller stops early.
                        ArrayPool<byte>.Shared.Return(page);
                    }
                }
            }

            uint ReadUInt32(ReadOnlySpan<byte> buffer)
            {
                return bigEndian
                    ? BinaryPrimitives.ReadUInt32BigEndian(buffer)
                    : BinaryPrimitives.ReadUInt32LittleEndian(buffer);
            }

            ushort ReadUInt16(ReadOnlySpan<byte> buffer)
            {
                return bigEndian
                    ? BinaryPrimitives.ReadUInt16BigEndian(buffer)
                    : BinaryPrimitives.ReadUInt16LittleEndian(buffer);
            }

            // Seeks to the page start and reads its fixed 26-byte header; the type is the last
            // byte of that header.
            HashPageHeader ReadHashPageHeader(uint page)
            {
                source.Position = (long)page * pageSize;
                Span<byte> buffer = stackalloc byte[26];

                ReadBlock(source, buffer);

                return new HashPageHeader(
                    PageNumber: ReadUInt32(buffer[8..]),
                    PreviousPageNumber: ReadUInt32(buffer[12..]),
                    NextPageNumber: ReadUInt32(buffer[16..]),
                    Entries: ReadUInt16(buffer[20..]),
                    Type: buffer[25]
                );
            }

            // Reads one 4-byte key/data offset pair from the current position without seeking.
            HashEntry ReadHashEntry(Stream stream)
            {
                Span<byte> buffer = stackalloc byte[4];
                ReadBlock(stream, buffer);

                return new HashEntry(
                    Key: ReadUInt16(buffer),
                    Data: ReadUInt16(buffer[2..])
                );
            }

            // Reads the 12-byte off-page record: type byte, first overflow page number at byte 4,
            // and total length at byte 8.
            HashOffpageHeader ReadHashOffpageHeader(Stream stream)
            {
                Span<byte> buffer = stackalloc byte[12];
                ReadBlock(stream, buffer);

                return new HashOffpageHeader(
                    Type: buffer[0],
                    PageNumber: ReadUInt32(buffer[4..]),
                    Length: ReadUInt32(buffer[8..])
                );
            }
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so this loops until the span is full and
        /// treats a zero read as a truncated file.
        /// </summary>
        private static void ReadBlock(Stream stream, Span<byte> buffer)
        {
            while (!buffer.IsEmpty)
            {
                var numRead = stream.Read(buffer);
                if (numRead == 0)
                    throw new EndOfStreamException();

                buffer = buffer[numRead..];
            }
        }

        private readonly record struct HashPageHeader(uint PageNumber, uint PreviousPageNumber, uint NextPageNumber, ushort Entries, byte Type);

        private readonly record struct HashEntry(ushort Key, ushort Data);

        private readonly record struct HashOffpageHeader(byte Type, uint PageNumber, uint Length);
    }
}
