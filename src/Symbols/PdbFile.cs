using System.Buffers.Binary;
using System.Collections.Immutable;
using System.Reflection.Metadata;
using System.Text;

namespace Privobex.AlreFen.Symbols;

/// <summary>
/// Reads the identity of a debug database: a portable PDB through System.Reflection.Metadata, or a Windows (MSF 7.00)
/// PDB from its PDB info stream. Id is the 16-byte GUID that a binary's CodeView record names; a portable PDB's
/// CodeView record always carries age 1.
/// </summary>
public static class PdbFile
{
    private static readonly byte[] MsfMagic = Encoding.ASCII.GetBytes("Microsoft C/C++ MSF 7.00\r\n\u001aDS\0\0\0");

    /// <summary>
    /// Reads the PDB in <paramref name="stream"/> (read to its end); throws <see cref="InvalidDataException"/> when it is
    /// neither a portable nor a Windows PDB.
    /// </summary>
    public static IPdbFile Read(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);

        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        var data = buffer.ToArray();

        if (data.AsSpan().StartsWith("BSJB"u8))
        {
            try
            {
                return new PortablePdbFile(MetadataReaderProvider.FromPortablePdbImage(ImmutableArray.Create(data)));
            }
            catch (BadImageFormatException ex)
            {
                throw new InvalidDataException("The file is not a valid portable PDB: " + ex.Message, ex);
            }
        }

        if (data.AsSpan().StartsWith(MsfMagic))
            return WindowsPdbFile.Read(data);

        throw new InvalidDataException("The file is not a PDB.");
    }

    private sealed class PortablePdbFile(MetadataReaderProvider provider) : IPdbFile
    {
        private readonly MetadataReader reader = provider.GetMetadataReader();

        // The PDB id is the GUID followed by a 4-byte stamp.
        public ImmutableArray<byte> Id => this.reader.DebugMetadataHeader!.Id.RemoveRange(16, this.reader.DebugMetadataHeader.Id.Length - 16);
        public uint Age => 1;
        public bool IsPortable => true;
        public IEnumerable<string> GetSourceFileNames() => this.reader.Documents.Select(d => this.reader.GetString(this.reader.GetDocument(d).Name)).ToList();
        public void Dispose() => provider.Dispose();
    }

    /// <summary>
    /// MSF 7.00: a superblock (block size, directory size, block of the directory's block list), a stream directory
    /// (stream count, sizes, block lists), stream 1 the PDB info stream (version, signature, age, GUID, named stream
    /// map) and the "/names" stream the string table that holds the source file names.
    /// </summary>
    private sealed class WindowsPdbFile : IPdbFile
    {
        private readonly string[] sourceFileNames;

        private WindowsPdbFile(ImmutableArray<byte> id, uint age, string[] sourceFileNames)
        {
            this.Id = id;
            this.Age = age;
            this.sourceFileNames = sourceFileNames;
        }

        public ImmutableArray<byte> Id { get; }
        public uint Age { get; }
        public bool IsPortable => false;
        public IEnumerable<string> GetSourceFileNames() => this.sourceFileNames;
        public void Dispose()
        {
        }

        public static WindowsPdbFile Read(byte[] data)
        {
            try
            {
                var blockSize = (int)U32(data, 32);
                var directorySize = (int)U32(data, 44);
                var directoryBlockList = (int)U32(data, 52) * blockSize;
                var directoryBlocks = Enumerable.Range(0, (directorySize + blockSize - 1) / blockSize).Select(i => U32(data, directoryBlockList + 4 * i));
                var directory = Gather(data, blockSize, directoryBlocks, directorySize);

                var streamCount = (int)U32(directory, 0);
                var sizes = Enumerable.Range(0, streamCount).Select(i => U32(directory, 4 + 4 * i)).ToArray();
                var blockLists = new List<uint[]>();
                var offset = 4 + 4 * streamCount;
                foreach (var size in sizes)
                {
                    var count = size == uint.MaxValue ? 0 : (int)((size + blockSize - 1) / blockSize);
                    blockLists.Add(Enumerable.Range(0, count).Select(i => U32(directory, offset + 4 * i)).ToArray());
                    offset += 4 * count;
                }
                byte[] Stream(int index) => Gather(data, blockSize, blockLists[index], (int)sizes[index]);

                var info = Stream(1);
                var age = U32(info, 8);
                var id = ImmutableArray.Create(info, 12, 16);

                // Named stream map: string buffer, then a hash table of (name offset, stream index) for the present buckets.
                var stringsSize = (int)U32(info, 28);
                var strings = info.AsSpan(32, stringsSize).ToArray();
                var pos = 32 + stringsSize;
                var capacity = (int)U32(info, pos + 4);
                var presentWords = (int)U32(info, pos + 8);
                var present = Enumerable.Range(0, presentWords).Select(i => U32(info, pos + 12 + 4 * i)).ToArray();
                pos += 12 + 4 * presentWords;
                pos += 4 + 4 * (int)U32(info, pos);
                string[] names = [];
                for (int bucket = 0; bucket < capacity; bucket++)
                {
                    if ((present[bucket / 32] & (1u << (bucket % 32))) == 0)
                        continue;
                    var name = CString(strings, (int)U32(info, pos));
                    var stream = (int)U32(info, pos + 4);
                    pos += 8;
                    if (name == "/names")
                    {
                        var table = Stream(stream);
                        names = CStrings(table.AsSpan(12, (int)U32(table, 8)).ToArray());
                    }
                }

                return new WindowsPdbFile(id, age, names);
            }
            catch (Exception ex) when (ex is ArgumentOutOfRangeException or IndexOutOfRangeException or ArgumentException or OverflowException)
            {
                throw new InvalidDataException("The file is not a valid Windows PDB.", ex);
            }
        }

        private static uint U32(byte[] data, int offset) => BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(offset, 4));
        private static byte[] Gather(byte[] data, int blockSize, IEnumerable<uint> blocks, int size)
        {
            var result = blocks.SelectMany(b => data.AsSpan((int)b * blockSize, blockSize).ToArray()).ToArray();
            return result.AsSpan(0, size).ToArray();
        }
        private static string CString(byte[] data, int offset) => Encoding.UTF8.GetString(data, offset, Array.IndexOf(data, (byte)0, offset) - offset);
        private static string[] CStrings(byte[] data) => Encoding.UTF8.GetString(data).Split('\0', StringSplitOptions.RemoveEmptyEntries);
    }
}
