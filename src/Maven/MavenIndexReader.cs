/*
 * Reads a gzip-compressed Maven index stream into Lucene documents, one record per call. The
 * constructor wraps the given stream in a GZipStream and reads the header at once, so a bad magic
 * byte makes construction throw and Timestamp is set before any record is read. Each ReadDocument
 * call reads a big-endian field count and then that many fields through the private helpers. All
 * of these helpers share the decompressing stream and one 8-byte scratch buffer. Callers loop on
 * ReadDocument until it returns null, and can poll PercentComplete against the compressed input
 * meanwhile.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Lucene.Net.Documents;

namespace Privobex.AlreFen.Maven
{
    internal sealed class MavenIndexReader : IDisposable
    {
        #region private
        /// <summary>
        /// Bit masks tested against the flags byte that comes before each field in ReadField.
        /// </summary>
        private const int F_INDEXED = 1;
        private const int F_STORED = 4;
        private const int F_COMPRESSED = 8;
        private const int F_TOKENIZED = 2;
        private const byte MAGIC_NUMBER = 1;
        /// <summary>
        /// All reads go through stream, the decompressing wrapper; baseStream is the compressed
        /// input and is used only for progress.
        /// </summary>
        private System.IO.Stream stream;
        private System.IO.Stream baseStream;
        private long streamLength;
        /// <summary>
        /// ReadUInt16, ReadInt32 and ReadInt64 share this scratch buffer, so each value must be
        /// decoded before the next numeric read overwrites it.
        /// </summary>
        private byte[] buffer = new byte[8];
        #endregion
        #region public
        public MavenIndexReader(System.IO.Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            this.baseStream = stream;
            // Length is read once here, so the input must support Length; PercentComplete divides
            // by it.
            this.streamLength = stream.Length;
            this.stream = new GZipStream(stream, CompressionMode.Decompress);
            this.Timestamp = ReadHeader();
        }

        public DateTime Timestamp { get; private set; }

        public int PercentComplete
        {
            get
            {
                // Progress is measured on the compressed position, because the decompressed size
                // is not known; for example, position 512 of a 2048-byte input gives 25.
                return (int)((double)this.baseStream.Position / (double)this.streamLength * 100.0);
            }
        }

        /// <summary>
        /// Returns null when the stream ends before a field count can be read, which marks the end
        /// of the index; a record cut short inside its fields still throws EndOfStreamException.
        /// </summary>
        public Document ReadDocument()
        {
            int fieldCount;
            try
            {
                fieldCount = this.ReadInt32();
            }
            catch (EndOfStreamException)
            {
                return (Document)null;
            }
            Document document = new Document();
            for (int index = 0; index < fieldCount; ++index)
            {
                Field field = this.ReadField();
                document.Add((IFieldable)field);
                // The u field holds pipe-separated coordinates, which are split into extra
                // unstored index fields; "org.x|lib|1.0|NA|jar" adds g and groupId as org.x, a and
                // artifactId as lib, and v as 1.0, skips l because the classifier is NA, and adds
                // p as jar.
                if (field.Name == "u")
                {
                    string[] parts = field.StringValue.Split(new char[1] { '|' });
                    if (parts.Length > 0)
                    {
                        string groupId = parts[0];
                        document.Add((IFieldable)new Field("g", groupId, Field.Store.NO, Field.Index.NOT_ANALYZED));
                        document.Add((IFieldable)new Field("groupId", groupId, Field.Store.NO, Field.Index.ANALYZED));
                        if (parts.Length > 1)
                        {
                            string artifactId = parts[1];
                            document.Add((IFieldable)new Field("a", artifactId, Field.Store.NO, Field.Index.NOT_ANALYZED));
                            document.Add((IFieldable)new Field("artifactId", artifactId, Field.Store.NO, Field.Index.ANALYZED));
                            if (parts.Length > 2)
                            {
                                string version = parts[2];
                                document.Add((IFieldable)new Field("v", version, Field.Store.NO, Field.Index.NOT_ANALYZED));
                                if (parts.Length > 3)
                                {
                                    string classifier = parts[3];
                                    if (classifier != "NA")
                                        document.Add((IFieldable)new Field("l", classifier, Field.Store.NO, Field.Index.NOT_ANALYZED));
                                    if (parts.Length > 4)
                                    {
                                        string packaging = parts[4];
                                        if (packaging != "NA")
                                            document.Add((IFieldable)new Field("p", packaging, Field.Store.NO, Field.Index.NOT_ANALYZED));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return document;
        }

        public void Dispose()
        {
            // Disposing the GZipStream also disposes the wrapped input, because it was created
            // without leaveOpen.
            this.stream.Dispose();
        }
        #endregion
        #region helpers
        private DateTime ReadHeader()
        {
            int magicNumber = this.stream.ReadByte();
            if (magicNumber != MAGIC_NUMBER)
                throw new InvalidDataException("Invalid Maven index.");
            long millis = this.ReadInt64();
            // The header value counts milliseconds since the Unix epoch in UTC; multiplying by
            // 10000 turns them into 100-nanosecond ticks, so 1000 gives one second.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + new TimeSpan(millis * 10000L);
        }

        private Field ReadField()
        {
            Field.Index index = Field.Index.NO;
            // Flags 7 give an analyzed, stored field and flags 5 a not-analyzed, stored one;
            // without the indexed bit, the tokenized bit is ignored and the field is not indexed.
            int flags = this.stream.ReadByte();
            if ((flags & F_INDEXED) != 0)
            {
                bool tokenized = (flags & F_TOKENIZED) != 0;
                index = tokenized ? Field.Index.ANALYZED : Field.Index.NOT_ANALYZED;
            }
            Field.Store store = (flags & F_STORED) != 0 ? Field.Store.YES : Field.Store.NO;
            // The name has a 2-byte length prefix and the value a 4-byte one, and both are
            // followed by UTF-8 bytes.
            string name = this.ReadShortString();
            string data = this.ReadLongString();
            return new Field(name, data, store, index);
        }

        private string ReadShortString()
        {
            int length = (int)this.ReadUInt16();
            // A zero length gives an empty string and reads nothing more.
            if (length <= 0)
                return string.Empty;
            byte[] buffer = this.ReadBytes(length);
            return Encoding.UTF8.GetString(buffer);
        }

        private string ReadLongString()
        {
            int length = this.ReadInt32();
            if (length <= 0)
                return string.Empty;
            byte[] buffer = this.ReadBytes(length);
            return Encoding.UTF8.GetString(buffer);
        }

        private byte[] ReadBytes(int length)
        {
            const int chunkSize = 81920;
            // Data is copied in chunks of at most 81920 bytes; sizing the chunk to the length
            // keeps short strings from allocating a full chunk.
            byte[] chunk = new byte[Math.Min(length, chunkSize)];
            using (MemoryStream memory = new MemoryStream(chunk.Length))
            {
                int remaining = length;
                while (remaining > 0)
                {
                    int read = this.stream.Read(chunk, 0, Math.Min(remaining, chunk.Length));
                    // A read of zero before all bytes have arrived means the input ended partway
                    // through a value.
                    if (read <= 0)
                        throw new EndOfStreamException();
                    memory.Write(chunk, 0, read);
                    remaining -= read;
                }
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Loops because a GZipStream read may return fewer bytes than asked for; returns the count
        /// it got, which callers compare with what they need.
        /// </summary>
        private int ReadFully(byte[] buffer, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = this.stream.Read(buffer, total, count - total);
                if (read <= 0)
                    break;
                total += read;
            }
            return total;
        }

        private ushort ReadUInt16()
        {
            byte[] buffer = this.buffer;
            int bytesRead = this.ReadFully(buffer, 2);
            if (bytesRead < 2)
                throw new EndOfStreamException();
            // Big-endian: bytes 0x01 0x02 give 258.
            return (ushort)((int)buffer[0] << 8 | (int)buffer[1]);
        }

        private int ReadInt32()
        {
            byte[] buffer = this.buffer;
            int bytesRead = this.ReadFully(buffer, 4);
            if (bytesRead < 4)
                throw new EndOfStreamException();
            // Also big-endian, so bytes 00 00 01 00 give 256.
            return (int)buffer[0] << 24 | (int)buffer[1] << 16 | (int)buffer[2] << 8 | (int)buffer[3];
        }

        private long ReadInt64()
        {
            byte[] buffer = this.buffer;
            int bytesRead = this.stream.Read(buffer, 0, 8);
            if (bytesRead < 8)
                throw new EndOfStreamException();
            return (long)buffer[0] << 56 | (long)buffer[1] << 48 | (long)buffer[2] << 40 | (long)buffer[3] << 32 | (long)buffer[4] << 24 | (long)buffer[5] << 16 | (long)buffer[6] << 8 | (long)buffer[7];
        }
        #endregion
    }
}
