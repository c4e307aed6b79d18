/*
 * Buffers one RPM index XML document in a temporary stream, and subclasses append package elements
 * to it through the shared XmlWriter. ComputeHashes must follow every write: it ends the document,
 * patches the real package count into the root element and hashes the result. Unless that hash
 * matches a previous one, it also gzips the document and hashes the compressed copy, which
 * WriteCompressed then copies out.
 */
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Xml;
using Privobex.IO;

namespace Privobex.AlreFen.Feeds.Rpm.Xml;

internal abstract class RpmIndexWriter : IDisposable
{
    protected const string RpmNS = "http://linux.duke.edu/metadata/rpm";
    /// <summary>
    /// Sixteen spaces written after the root start tag give WritePackageCount room to overwrite the
    /// placeholder count with a longer run of digits plus two fixed bytes.
    /// </summary>
    private const string Padding = "                ";

    private readonly Stream uncompressedStream;
    private Stream? compressedStream;
    private bool completed;
    private bool disposed;
    private long packageCount;

    protected RpmIndexWriter()
    {
        this.uncompressedStream = new Privobex.IO.TemporaryStream();
        // CloseOutput false keeps the temporary stream open when the writer is disposed, and
        // WriteEndDocumentOnClose closes the open root element at that point.
        this.XmlWriter = XmlWriter.Create(this.uncompressedStream, new()
        {
            CloseOutput = false,
            Encoding = Privobex.PrivobexLib.UTF8Encoding,
            WriteEndDocumentOnClose = true,
            Indent = true,
            NewLineChars = "\n"
        });

        this.WriteRoot();
    }

    protected abstract string RootElementName { get; }
    protected abstract string DefaultNamespace { get; }
    private static ReadOnlySpan<byte> PackagesAttribute => "packages=\""u8;

    public byte[]? UncompressedSHA256 { get; private set; }
    public long UncompressedLength => this.uncompressedStream.Length;
    public byte[]? CompressedSHA256 { get; private set; }
    public long CompressedLength => this.compressedStream?.Length ?? 0;

    protected XmlWriter XmlWriter { get; }

    /// <summary>
    /// The count rises only after the subclass finishes writing, so a write that throws is not
    /// counted.
    /// </summary>
    public void WriteLocalPackage(IRpmPackage package)
    {
        this.WritePackage(package);
        this.packageCount++;
    }
    public void WriteRemotePackage(string name, PackageVersion<FullRpmVersion> version, string arch, byte[] compressedConnectorPackage)
    {
        this.WritePackage(name, version, arch, compressedConnectorPackage);
        this.packageCount++;
    }
    public bool ComputeHashes(byte[]? previousHash)
    {
        if (this.completed)
            return false;

        // Disposing the writer flushes its buffer and ends the document, and this must happen
        // before the stream is searched and patched.
        this.XmlWriter.Dispose();

        this.completed = true;

        this.WritePackageCount();

        this.uncompressedStream.Position = 0;

        using var sha256 = HashFactory.GetSHA256();
        this.UncompressedSHA256 = sha256.ComputeHash(this.uncompressedStream);
        // When the document matches previousHash, no compressed copy is made, so CompressedSHA256
        // stays null and WriteCompressed throws.
        if (previousHash != null && this.UncompressedSHA256.AsSpan().SequenceEqual(previousHash))
            return false;

        this.uncompressedStream.Position = 0;
        this.compressedStream = new Privobex.IO.TemporaryStream();
        // leaveOpen is true, so disposing the gzip stream writes its final block without closing
        // compressedStream, which is then rewound and hashed.
        using (var gzipStream = new System.IO.Compression.GZipStream(this.compressedStream, System.IO.Compression.CompressionLevel.Optimal, true))
        {
            this.uncompressedStream.CopyTo(gzipStream);
        }

        this.compressedStream.Position = 0;
        this.CompressedSHA256 = sha256.ComputeHash(this.compressedStream);
        return true;
    }
    public void WriteCompressed(Stream stream)
    {
        if (this.compressedStream == null) throw new InvalidOperationException("Index has not been completed.");

        this.compressedStream.Position = 0;
        this.compressedStream.CopyTo(stream);
    }
    public void Dispose()
    {
        if (!this.disposed)
        {
            this.uncompressedStream.Dispose();
            this.compressedStream?.Dispose();

            this.disposed = true;
        }
    }
    /// <summary>
    /// Gives whole seconds since the Unix epoch, truncated toward zero, so a time 90.7 seconds
    /// after the epoch gives 90.
    /// </summary>
    protected static string ConvertTime(DateTime t) => ((t.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerSecond).ToString();
    private void WriteRoot()
    {
        this.XmlWriter.WriteStartDocument();
        this.XmlWriter.WriteStartElement(this.RootElementName, this.DefaultNamespace);
        this.XmlWriter.WriteAttributeString("xmlns", this.DefaultNamespace);
        this.XmlWriter.WriteAttributeString("xmlns", "rpm", null, RpmNS);
        // This is a placeholder count that WritePackageCount patches later.
        this.XmlWriter.WriteAttributeString("packages", "0");
        this.XmlWriter.WriteWhitespace(Padding);
    }
    private void WritePackageCount()
    {
        var search = new StreamSearcher(PackagesAttribute.ToArray());
        this.uncompressedStream.Position = 0;
        if (search.FindNext(this.uncompressedStream) < 0)
            throw new InvalidOperationException("Could not find placeholder packages attribute.");

        Span<byte> buf = stackalloc byte[16 + 2];

        // The digits are written at the position FindNext leaves, so 1234 packages give four
        // digits plus the two fixed bytes, six bytes in all. A count with more than sixteen digits
        // makes TryFormat fail.
        if (!Utf8Formatter.TryFormat(this.packageCount, buf.Slice(0, 16), out int bw))
            throw new InvalidOperationException("Document contains too many packages.");

        buf[bw] = 0x22;
        buf[bw + 1] = 0x3e;

        this.uncompressedStream.Write(buf.Slice(0, bw + 2));
    }

    protected abstract void WritePackage(IRpmPackage package);
    protected abstract void WritePackage(string name, PackageVersion<FullRpmVersion> version, string arch, byte[] compressedConnectorPackage);
}
