/*
 * Base for writers that build one repository metadata XML document into a temporary stream, then
 * hash and gzip it. Subclasses write their root element in their constructor and one element per
 * AddPackage call through the shared XmlWriter. HashAndCompress then closes the document and
 * hashes the uncompressed bytes, and compresses and hashes the result only when that hash differs
 * from the one passed in. WriteCompressed copies out the gzip data and needs a preceding true
 * result.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Privobex.IO;

namespace Privobex.AlreFen.Feeds.Rpm.Repo
{
    internal abstract class DataWriter : IDisposable
    {
        protected const string CommonNS = "http://linux.duke.edu/metadata/common";
        protected const string RpmNS = "http://linux.duke.edu/metadata/rpm";
        private readonly Stream uncompressedStream;
        private Stream? compressedStream;
        private bool completed, disposed;

        protected DataWriter(long estimatedSize)
        {
            this.uncompressedStream = TemporaryStream.Create(estimatedSize);

            // CloseOutput is off so the stream survives disposing the writer and can be hashed.
            // WriteEndDocumentOnClose closes any still-open root element. No BOM is written and
            // lines end in a bare LF.
            this.XmlWriter = XmlWriter.Create(
                this.uncompressedStream,
                new XmlWriterSettings
                {
                    CloseOutput = false,
                    Encoding = new UTF8Encoding(false),
                    WriteEndDocumentOnClose = true,
                    Indent = true,
                    NewLineChars = "\n",
                }
            );
        }

        public HexString UncompressedSHA256 { get; private set; }
        public long UncompressedLength => this.uncompressedStream.Length;
        public HexString CompressedSHA256 { get; private set; }
        public long CompressedLength => this.compressedStream?.Length ?? 0;
        protected XmlWriter XmlWriter { get; }

        public abstract void AddPackage(RpmPackageInfo package);
        /// <summary>
        /// The work runs only once, and later calls return false. A true result means the XML
        /// differs from originalHash, and the compressed data and CompressedSHA256 are then
        /// available.
        /// </summary>
        public bool HashAndCompress(HexString originalHash)
        {
            if (!this.completed)
            {
                // Disposing the writer flushes it and ends the document, so it has to come before
                // hashing.
                this.XmlWriter.Dispose();
                this.completed = true;

                this.uncompressedStream.Position = 0;
                using var sha256 = HashFactory.GetSHA256();
                this.UncompressedSHA256 = new HexString(sha256.ComputeHash(this.uncompressedStream));
                if (this.UncompressedSHA256 != originalHash)
                {
                    this.uncompressedStream.Position = 0;
                    // Initial capacity is a quarter of the XML size; for example, 400000 bytes
                    // gives 100000.
                    this.compressedStream = TemporaryStream.Create(this.uncompressedStream.Length / 4); // hopefully this is a good guess
                    using (var zipStream = new GZipStream(this.compressedStream, CompressionLevel.Optimal, true))
                    {
                        this.uncompressedStream.CopyTo(zipStream);
                    }

                    this.compressedStream.Position = 0;
                    this.CompressedSHA256 = new HexString(sha256.ComputeHash(this.compressedStream));
                    return true;
                }
            }

            return false;
        }
        public void WriteCompressed(Stream stream)
        {
            // compressedStream is set only after HashAndCompress has returned true.
            this.compressedStream!.Position = 0;
            this.compressedStream.CopyTo(stream);
        }
        public void WriteCompressed(string fileName)
        {
            using var file = File.Create(fileName);
            this.WriteCompressed(file);
        }
        public void Dispose() => this.Dispose(true);
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.compressedStream?.Dispose();
                    this.XmlWriter?.Dispose();
                    this.uncompressedStream?.Dispose();
                }

                this.disposed = true;
            }
        }
        /// <summary>
        /// Gives whole seconds since 1970-01-01: a tick is 100 ns, so dividing by 10000000 converts
        /// ticks to seconds; 2000-01-01 00:00 gives 946684800.
        /// </summary>
        protected static string ConvertTime(DateTime t) => (((t.Ticks - new DateTime(1970, 1, 1).Ticks) / 10000000L)).ToString();
    }
}
