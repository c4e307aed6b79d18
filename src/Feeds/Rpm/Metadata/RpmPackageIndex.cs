/*
 * Parses the index section of an RPM header: a big-endian entry count and data-store size, then
 * 16-byte entries, then the data store itself. The constructor reads every entry into a tag-keyed
 * lookup and keeps a slice of the store. Each typed reader finds an entry by tag and calls
 * GetEntryData to get the bytes from the entry's offset to the end of the store. It then decodes
 * those bytes by the entry's stored type. Absent tags and Null-typed entries yield null, while
 * sizes or offsets beyond the data and unsupported conversions throw InvalidDataException.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using System.Text;

namespace Privobex.AlreFen.Feeds.Rpm.Metadata;

internal sealed class RpmPackageIndex
{
    /// <summary>
    /// Keyed by tag; a tag that appears twice keeps the entry read last.
    /// </summary>
    private readonly SortedList<uint, IndexEntry> index;
    /// <summary>
    /// Holds the data store only, and entry offsets are relative to its start.
    /// </summary>
    private readonly ReadOnlyMemory<byte> data;

    public RpmPackageIndex(ReadOnlyMemory<byte> data)
    {
        var buffer = data.Span;
        if (buffer.Length < 8)
        {
            throw new InvalidDataException("RPM header index is truncated.");
        }

        var recordCount = BinaryPrimitives.ReadInt32BigEndian(buffer);
        var totalSize = BinaryPrimitives.ReadInt32BigEndian(buffer[4..]);
        // Checks that the entries plus the store fit in the input, using long so that large counts
        // cannot overflow. Example: 2 entries and a 40-byte store need 2*16 + 8 + 40 = 80 bytes.
        // Extra trailing bytes are allowed.
        if (recordCount < 0 || totalSize < 0 || (long)recordCount * 16 + 8 + totalSize > buffer.Length)
        {
            throw new InvalidDataException("RPM header index sizes exceed the available data.");
        }

        buffer = buffer[8..];

        this.index = new SortedList<uint, IndexEntry>();
        for (uint i = 0; i < recordCount; i++)
        {
            var entry = IndexEntry.Read(buffer);
            this.index[entry.Tag] = entry;
            buffer = buffer[16..];
        }

        // This cannot overflow int, since the check above bounded the same sum by the buffer
        // length.
        this.data = data.Slice(recordCount * 16 + 8, totalSize);
    }

    public int? ReadInt32(uint tag)
    {
        if (this.index.TryGetValue(tag, out var entry))
        {
            var buffer = this.GetEntryData(entry);
            // Only the first element is decoded even when Count is larger, and Int8 and Int16
            // values are read as unsigned.
            return entry.Type switch
            {
                IndexEntryType.Int8 => buffer[0],
                IndexEntryType.Int16 => BinaryPrimitives.ReadUInt16BigEndian(buffer),
                IndexEntryType.Int32 => BinaryPrimitives.ReadInt32BigEndian(buffer),
                IndexEntryType.Null => null,
                _ => throw new InvalidDataException($"Cannot convert {entry.Type} to Int32."),
            };
        }

        return null;
    }

    public long? ReadInt64(uint tag)
    {
        if (this.index.TryGetValue(tag, out var entry))
        {
            var buffer = this.GetEntryData(entry);
            return entry.Type switch
            {
                IndexEntryType.Int8 => buffer[0],
                IndexEntryType.Int16 => BinaryPrimitives.ReadUInt16BigEndian(buffer),
                IndexEntryType.Int32 => BinaryPrimitives.ReadInt32BigEndian(buffer),
                IndexEntryType.Int64 => BinaryPrimitives.ReadInt64BigEndian(buffer),
                IndexEntryType.Null => null,
                _ => throw new InvalidDataException($"Cannot convert {entry.Type} to Int64."),
            };
        }

        return null;
    }

    /// <summary>
    /// Returns null when the tag is absent or the entry has type Null; String and Utf8String
    /// entries are read, other types throw.
    /// </summary>
    public string? ReadString(uint tag)
    {
        if (this.index.TryGetValue(tag, out var entry))
        {
            var buffer = this.GetEntryData(entry);
            // String bytes are widened one byte per char and may run to the end of the store
            // without a terminator. A Utf8String must contain a zero terminator.
            return entry.Type switch
            {
                IndexEntryType.String => ReadNullTerminatedString(buffer),
                IndexEntryType.Utf8String => ReadNullTerminatedUtf8String(buffer),
                IndexEntryType.Null => null,
                _ => throw new InvalidDataException($"Cannot convert {entry.Type} to String."),
            };
        }

        return null;
    }

    public string?[]? ReadStringArray(uint tag)
    {
        if (this.index.TryGetValue(tag, out var entry))
        {
            var buffer = this.GetEntryData(entry);
            if (entry.Type == IndexEntryType.Null)
            {
                return null;
            }
            if (entry.Type != IndexEntryType.StringArray)
            {
                throw new InvalidDataException($"Cannot convert {entry.Type} to StringArray.");
            }

            if (entry.Count > 0)
            {
                // Each string takes at least its one-byte terminator, so a count above the
                // remaining byte count cannot be satisfied.
                if (entry.Count > (uint)buffer.Length)
                {
                    throw new InvalidDataException("RPM header string array count exceeds the available data.");
                }

                var results = new string?[(int)entry.Count];
                for (int i = 0; i < results.Length; i++)
                {
                    string result = ReadNullTerminatedString(buffer);
                    // ReadNullTerminatedString returns one char per byte, so a length equal to the
                    // remaining bytes means no terminator was found before the end.
                    if (result.Length >= buffer.Length)
                    {
                        throw new InvalidDataException("RPM header string array is truncated.");
                    }

                    results[i] = result;
                    // Skips the string and its terminator. Example: bytes "ab\0c\0" with Count 2
                    // yield "ab", and then the remainder "c\0" yields "c".
                    buffer = buffer[(result.Length + 1)..];
                }
                return results;
            }
            else
            {
                return [];
            }
        }

        return null;
    }

    public uint[]? ReadUInt32Array(uint tag)
    {
        if (this.index.TryGetValue(tag, out var entry))
        {
            var entryData = this.GetEntryData(entry);
            // Int16 arrays use 2 bytes per element and all other types use 4, decided before the
            // type is checked. For example, 3 Int16 values need 6 bytes.
            var elementSize = entry.Type == IndexEntryType.Int16 ? 2 : 4;
            // Compared as ulong so that a huge Count cannot wrap the multiplication.
            if ((ulong)entry.Count * (ulong)elementSize > (ulong)entryData.Length)
            {
                throw new InvalidDataException("RPM header array count exceeds the available data.");
            }

            var buffer = entryData[..((int)entry.Count * elementSize)];
            // A Null entry returns null only after it has passed the size check above.
            if (entry.Type == IndexEntryType.Null)
            {
                return null;
            }
            if (entry.Type is not (IndexEntryType.Int32 or IndexEntryType.Int16))
            {
                throw new InvalidDataException($"Cannot convert {entry.Type} to Int32Array.");
            }

            var results = new uint[(int)entry.Count];
            if (entry.Type == IndexEntryType.Int16)
            {
                for (int i = 0; i < results.Length; i++)
                {
                    results[i] = BinaryPrimitives.ReadUInt16BigEndian(buffer[(i * 2)..]);
                }
            }
            else if (BitConverter.IsLittleEndian)
            {
                // On a little-endian host each value is byte-swapped from the big-endian store.
                // Int32 values come back as unsigned.
                for (int i = 0; i < results.Length; i++)
                {
                    results[i] = BinaryPrimitives.ReadUInt32BigEndian(buffer[(i * 4)..]);
                }
            }
            else
            {
                // On a big-endian host the stored bytes already match host order, so they are
                // reinterpreted and copied in one step.
                MemoryMarshal.Cast<byte, uint>(buffer).CopyTo(results);
            }
            return results;
        }

        return null;
    }

    /// <summary>
    /// Returns the value boxed at its stored width: byte, ushort, int, long, string or string
    /// array. Char, Binary and unknown types give null here instead of throwing as the typed
    /// readers do.
    /// </summary>
    public object? ReadValue(uint tag)
    {
        if (this.index.TryGetValue(tag, out var entry))
        {
            if (entry.Type == IndexEntryType.StringArray)
            {
                return this.ReadStringArray(tag);
            }

            var buffer = this.GetEntryData(entry);
            return entry.Type switch
            {
                IndexEntryType.Int8 => (byte?)buffer[0],
                IndexEntryType.Int16 => BinaryPrimitives.ReadUInt16BigEndian(buffer),
                IndexEntryType.Int32 => BinaryPrimitives.ReadInt32BigEndian(buffer),
                IndexEntryType.Int64 => BinaryPrimitives.ReadInt64BigEndian(buffer),
                IndexEntryType.Null => null,
                IndexEntryType.String => ReadNullTerminatedString(buffer),
                IndexEntryType.Utf8String => ReadNullTerminatedUtf8String(buffer),
                _ => null,
            };
        }

        return null;
    }

    private ReadOnlySpan<byte> GetEntryData(IndexEntry entry)
    {
        // An offset equal to the store length is accepted and yields an empty span.
        if (entry.Offset > (uint)this.data.Length)
        {
            throw new InvalidDataException("RPM header entry offset exceeds the available data.");
        }

        return this.data.Span[(int)entry.Offset..];
    }

    private static string ReadNullTerminatedString(ReadOnlySpan<byte> source)
    {
        // The rented array may be longer than requested. Only the first length chars are copied
        // into the string before the array goes back to the pool.
        var rentedArray = ArrayPool<char>.Shared.Rent(source.Length);
        int length;
        for (length = 0; length < source.Length; length++)
        {
            if (source[length] == 0)
            {
                break;
            }

            // Each byte becomes the char with the same code, so non-ASCII bytes are not decoded as
            // UTF-8.
            rentedArray[length] = (char)source[length];
        }

        string result = new(rentedArray, 0, length);
        ArrayPool<char>.Shared.Return(rentedArray);
        return result;
    }

    private static string ReadNullTerminatedUtf8String(ReadOnlySpan<byte> source)
    {
        // Unlike ReadNullTerminatedString, a missing terminator is an error here.
        int nullTerminatorIndex = source.IndexOf((byte)0);
        if (nullTerminatorIndex < 0)
        {
            throw new InvalidDataException("RPM header string is not null-terminated.");
        }

        return Encoding.UTF8.GetString(source[..nullTerminatorIndex]);
    }

    /// <summary>
    /// The numeric values match the type field stored in each entry. Read casts that field without
    /// checking that it lies in this range.
    /// </summary>
    private enum IndexEntryType
    {
        Null = 0,
        Char = 1,
        Int8 = 2,
        Int16 = 3,
        Int32 = 4,
        Int64 = 5,
        String = 6,
        Binary = 7,
        StringArray = 8,
        Utf8String = 9
    }

    private readonly record struct IndexEntry(uint Tag, IndexEntryType Type, uint Offset, uint Count)
    {
        /// <summary>
        /// An entry is four big-endian uint fields in order: tag, type, offset into the data store,
        /// and element count. The caller advances 16 bytes per entry.
        /// </summary>
        public static IndexEntry Read(ReadOnlySpan<byte> data)
        {
            return new IndexEntry(
                BinaryPrimitives.ReadUInt32BigEndian(data),
                (IndexEntryType)BinaryPrimitives.ReadUInt32BigEndian(data[4..]),
                BinaryPrimitives.ReadUInt32BigEndian(data[8..]),
                BinaryPrimitives.ReadUInt32BigEndian(data[12..])
            );
        }
    }
}
