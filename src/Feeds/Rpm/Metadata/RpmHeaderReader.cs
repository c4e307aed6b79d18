/*
 * Parses one header structure, made of an index of 16-byte entries followed by a data store, and
 * serves typed reads of tag values from it. Open reads the optional preamble, the entry count and
 * store size, the index entries into a list sorted by tag, and then the store bytes, leaving the
 * caller's reader just past the store. Each read looks up the tag, seeks a private reader over the
 * store to the entry's offset and decodes by entry type. It holds a lock on that reader because
 * all reads share its position. An absent tag yields null rather than an error.
 */
using System.Collections.Immutable;

namespace Privobex.AlreFen.Feeds.Rpm.Metadata;

internal sealed class RpmHeaderReader
{
    /// <summary>
    /// Index entries keyed by tag; if the file repeats a tag, only the last entry read is kept.
    /// </summary>
    private readonly SortedList<uint, IndexEntry> index;
    /// <summary>
    /// Reads over the store bytes alone, so entry offsets are positions within the store.
    /// </summary>
    private readonly BigEndianBinaryReader reader;

    private RpmHeaderReader(SortedList<uint, IndexEntry> index, byte[] data, int version)
    {
        this.index = index;
        this.reader = new BigEndianBinaryReader(new MemoryStream(data, writable: false), leaveStreamOpen: false);
        this.HeaderVersion = version;
        // StoreLength bounds the array reads against the end of the store.
        this.StoreLength = data.Length;
    }

    public int HeaderVersion { get; }
    public int StoreLength { get; }

    /// <summary>
    /// With skipHeader false, Open expects 3 marker bytes, a version byte and 4 ignored bytes
    /// before the count. With skipHeader true it starts directly at the entry count and reports
    /// HeaderVersion 0.
    /// </summary>
    public static RpmHeaderReader Open(BigEndianBinaryReader reader, bool skipHeader = false)
    {
        int headerVersion = 0;
        if (!skipHeader)
        {
            var magic = (new byte[] { reader.ReadByte(), reader.ReadByte(), reader.ReadByte() });
            if (magic[0] != 0x8E || magic[1] != 0xAD || magic[2] != 0xE8)
                throw new InvalidDataException("Invalid header header.");

            headerVersion = reader.ReadByte();
            reader.ReadUInt32(); // reserved
        }

        var entriesCount = reader.ReadUInt32();
        var storeSize = reader.ReadInt32();
        if (storeSize < 0)
            throw new InvalidDataException("Invalid header store size.");

        var baseStream = reader.BaseStream;
        // Each index entry is 16 bytes, so the count times 16 plus the store size must fit in the
        // rest of the stream; 10 entries with a 500-byte store need 660 bytes. The sum is computed
        // as long so it cannot overflow uint. The check runs only when the stream can seek.
        if (baseStream.CanSeek && (long)entriesCount * 16 + storeSize > baseStream.Length - baseStream.Position)
            throw new InvalidDataException("Header exceeds the length of the file.");

        var entries = new SortedList<uint, IndexEntry>();
		for (uint i = 0; i < entriesCount; i++)
        {
            var entry = new IndexEntry(reader);
            entries[entry.Tag] = entry;
        }

        // The caller's reader ends just past the store, which is where Load measures the header
        // end.
        var store = reader.ReadBytes(storeSize);

        return new RpmHeaderReader(entries, store, headerVersion);

    }

	public IEnumerable<KeyValuePair<uint, object?>> ReadAllValues()
	{
		foreach (var tag in this.index.Keys)
			yield return new KeyValuePair<uint, object?>(tag, this.ReadValue(tag));
	}

	public int? ReadInt32(uint tag)
    {
        if (this.index.TryGetValue(tag, out var indexEntry))
        {
            // Setting Position and then reading is a two-step operation; without the lock, two
            // callers could interleave and read from each other's offsets.
            lock (this.reader)
            {
                this.reader.BaseStream.Position = indexEntry.Offset;

				// Int8 and Int16 values are widened as unsigned, and only the first element is
				// read, whatever Count says.
				return indexEntry.Type switch
				{
					IndexEntryType.Int8 => this.reader.ReadByte(),
					IndexEntryType.Int16 => this.reader.ReadUInt16(),
					IndexEntryType.Int32 => this.reader.ReadInt32(),
					IndexEntryType.Null => null,
					_ => throw new InvalidDataException($"Cannot convert {indexEntry.Type} to Int32.")
				};
            }
        }

		return null;
	}

    public long? ReadInt64(uint tag)
    {
        if (this.index.TryGetValue(tag, out var indexEntry))
        {
            lock (this.reader)
            {
                this.reader.BaseStream.Position = indexEntry.Offset;

				return indexEntry.Type switch
				{
					IndexEntryType.Int8 => this.reader.ReadByte(),
					IndexEntryType.Int16 => this.reader.ReadUInt16(),
					IndexEntryType.Int32 => this.reader.ReadInt32(),
					IndexEntryType.Int64 => this.reader.ReadInt64(),
					IndexEntryType.Null => null,
					_ => throw new InvalidDataException($"Cannot convert {indexEntry.Type} to Int64.")
				};
            }
        }

		return null;
	}

    public string? ReadString(uint tag)
    {
        if (this.index.TryGetValue(tag, out var indexEntry))
        {
            lock (this.reader)
            {
                this.reader.BaseStream.Position = indexEntry.Offset;

				// Integer types are formatted as decimal text, so numeric tags can also be read as
				// strings.
				return indexEntry.Type switch
				{
					IndexEntryType.String => this.reader.ReadNullTerminatedString(),
					IndexEntryType.Utf8String => this.reader.ReadNullTerminatedUtf8String(),
                    IndexEntryType.Int8 => this.reader.ReadByte().ToString(),
					IndexEntryType.Int16 => this.reader.ReadUInt16().ToString(),
                    IndexEntryType.Int32 => this.reader.ReadInt32().ToString(),
					IndexEntryType.Int64 => this.reader.ReadInt64().ToString(),
					IndexEntryType.Null => null,
					_ => throw new InvalidDataException($"Cannot convert {indexEntry.Type} to String.")
				};
            }
        }

		return null;
	}

    public string[]? ReadStringArray(uint tag)
    {
        if (this.index.TryGetValue(tag, out var indexEntry))
        {
            lock (this.reader)
            {
                this.reader.BaseStream.Position = indexEntry.Offset;
                if (indexEntry.Type == IndexEntryType.Null)
                    return null;
                else if (indexEntry.Type != IndexEntryType.StringArray)
                    throw new InvalidDataException($"Cannot convert {indexEntry.Type} to StringArray.");

                // Each string needs at least its terminating byte, so Count cannot exceed the
                // bytes left after Offset: a 100-byte store with offset 90 allows at most 10
                // strings. Math.Max turns an offset past the end into a limit of 0.
                if (indexEntry.Count > Math.Max(0L, (long)this.StoreLength - indexEntry.Offset))
                    throw new InvalidDataException("Header entry exceeds the header store.");

                string[] retVal = new string[indexEntry.Count];
                for (int i = 0; i < retVal.Length; i++)
                    retVal[i] = this.reader.ReadNullTerminatedString();

                return retVal;
            }
        }

        return null;
    }

    public uint[]? ReadUInt32Array(uint tag)
    {
        if (this.index.TryGetValue(tag, out var indexEntry))
        {
            lock (this.reader)
            {
                this.reader.BaseStream.Position = indexEntry.Offset;
                if (indexEntry.Type == IndexEntryType.Null)
                    return null;
                else if (indexEntry.Type != IndexEntryType.Int32 && indexEntry.Type != IndexEntryType.Int16)
                    throw new InvalidDataException($"Cannot convert {indexEntry.Type} to Int32Array.");

                // Int16 entries are widened to uint. The bound uses the element width: 5 Int32
                // values at offset 96 in a 100-byte store need 20 bytes and throw.
                long elementSize = indexEntry.Type == IndexEntryType.Int32 ? 4 : 2;
                if ((long)indexEntry.Count * elementSize > Math.Max(0L, (long)this.StoreLength - indexEntry.Offset))
                    throw new InvalidDataException("Header entry exceeds the header store.");

                uint[] retVal = new uint[indexEntry.Count];
                for (int i = 0; i < retVal.Length; i++)
                    retVal[i] = indexEntry.Type == IndexEntryType.Int32 ? this.reader.ReadUInt32() : this.reader.ReadUInt16();

                return retVal;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns a boxed value of the entry's own type: byte, ushort, int, long, string or string[].
    /// Char and Binary entries, and unknown type codes, give null instead of throwing.
    /// </summary>
    public object? ReadValue(uint tag)
    {
        if (index.TryGetValue(tag, out var indexEntry))
        {
            // String arrays are handed to ReadStringArray, which applies its own bound check and
            // takes the lock itself.
            if (indexEntry.Type == IndexEntryType.StringArray)
                return ReadStringArray(tag);

            lock (this.reader)
            {
                this.reader.BaseStream.Position = indexEntry.Offset;
				return indexEntry.Type switch
				{
					IndexEntryType.Int8 => this.reader.ReadByte(),
					IndexEntryType.Int16 => this.reader.ReadUInt16(),
					IndexEntryType.Int32 => this.reader.ReadInt32(),
					IndexEntryType.Int64 => this.reader.ReadInt64(),
					IndexEntryType.Null => null,
					IndexEntryType.String => this.reader.ReadNullTerminatedString(),
					IndexEntryType.Utf8String => this.reader.ReadNullTerminatedUtf8String(),
					_ => null
				};
            }
        }

        return null;
    }

    /// <summary>
    /// One 16-byte index record, made of four uints read in order: tag, type, offset within the
    /// store, and count.
    /// </summary>
    private readonly struct IndexEntry
    {
        public IndexEntry(BigEndianBinaryReader reader)
        {
            this.Tag = reader.ReadUInt32();
            this.Type = (IndexEntryType)reader.ReadUInt32();
            this.Offset = reader.ReadUInt32();
            this.Count = reader.ReadUInt32();
        }

        public uint Tag { get; }
        public IndexEntryType Type { get; }
        public uint Offset { get; }
        public uint Count { get; }

        public override string ToString() => $"{this.Tag}: {this.Type}";
    }

    /// <summary>
    /// Members match the numeric type codes cast into IndexEntry.Type. A code outside these values
    /// still casts, and it falls to the throwing or null default cases of the read methods.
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
}
