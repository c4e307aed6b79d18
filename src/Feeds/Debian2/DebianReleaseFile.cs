/*
 * Builds an immutable snapshot of a Debian repository's Release metadata for one feed and distro.
 * BuildAsync writes each component/architecture Packages index into a temporary stream, hashes it,
 * gzips it into a second temporary stream that the PackageIndex keeps, and hashes that too. It
 * also records the feed state number and each matching connector's state bytes, which IsValidAsync
 * later compares with live values. The Release text is generated once, on first request, and then
 * cached. Release disposes the kept gzip streams.
 */
#nullable enable
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;

namespace Privobex.AlreFen.Feeds.Debian2;

public sealed class DebianReleaseFile
{
    private readonly int feedId;
    private readonly int feedStateNumber;
    /// <summary>
    /// Keyed by connector id. Holds only connectors whose Distro matches this snapshot's distro.
    /// </summary>
    private readonly SortedDictionary<int, byte[]> connectorStates = [];
    private readonly List<PackageIndex> indexes;
    private readonly Lazy<byte[]> releaseFile;

    private DebianReleaseFile(int feedId, string distro, int feedState, SortedDictionary<int, byte[]> connectorStates, List<PackageIndex> indexes)
    {
        this.Distro = distro;
        this.feedId = feedId;
        this.feedStateNumber = feedState;
        this.connectorStates = connectorStates;
        this.indexes = indexes;
        // Lazy generation means the text, including the feed description, is produced once, at
        // first OpenReleaseFile. Every later stream wraps the same bytes read-only.
        this.releaseFile = new(() =>
        {
            using var ms = new MemoryStream();
            this.WriteReleaseFile(ms);
            return ms.ToArray();
        });
    }

    /// <summary>
    /// Set during construction, which is the end of BuildAsync; it supplies the Release Date field.
    /// </summary>
    public DateTime Generated { get; } = DateTime.UtcNow;
    public string Distro { get; }

    public Stream OpenReleaseFile() => new MemoryStream(this.releaseFile.Value, false);

    /// <summary>
    /// Stale if the feed state number differs (null counts as 0), if a matching connector has no
    /// stored state, or if its current state bytes differ from the stored ones.
    /// </summary>
    public async ValueTask<bool> IsValidAsync(Debian2Feed feed)
    {
        if (feed.FeedStateNumber.GetValueOrDefault() != this.feedStateNumber)
            return false;

        foreach (var conn in feed.Connectors)
        {
            if (!string.Equals(conn.Distro, this.Distro, StringComparison.OrdinalIgnoreCase))
                continue;

            if (!this.connectorStates.TryGetValue(conn.ConnectorId, out var storedState))
                return false;

            var currentState = await conn.GetStateAsync().ConfigureAwait(false);
            if (!storedState.SequenceEqual(currentState))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Linear, case-insensitive search; the first match wins.
    /// </summary>
    public bool TryGetPackageIndex(string component, string architecture, [MaybeNullWhen(false)] out PackageIndex index)
    {
        foreach (var i in this.indexes)
        {
            if (string.Equals(i.Component, component, StringComparison.OrdinalIgnoreCase) && string.Equals(i.Architecture, architecture, StringComparison.OrdinalIgnoreCase))
            {
                index = i;
                return true;
            }
        }
        
        index = null;
        return false;
    }

    public static async Task<DebianReleaseFile> BuildAsync(Debian2Feed feed, string distro)
    {
        var items = new List<PackageIndex>();
        // States are captured before any index is written. A change made mid-build therefore
        // leaves the stored state older than the live one, and the next IsValidAsync triggers a
        // rebuild.
        var feedState = feed.FeedStateNumber.GetValueOrDefault();
        var connectorStates = new SortedDictionary<int, byte[]>();

        foreach (var connector in feed.Connectors)
        {
            if (!string.Equals(connector.Distro, distro, StringComparison.OrdinalIgnoreCase))
                continue;

            connectorStates[connector.ConnectorId] = await connector.GetStateAsync().ConfigureAwait(false);
        }

        await foreach (var (component, arch) in feed.GetComponentsAndArchitectures(distro).ConfigureAwait(false))
        {
            // Not in a using: on success, ownership passes to the PackageIndex. It is disposed
            // here only if building this entry fails.
            var gzipStorage = new Privobex.IO.TemporaryStream();
            try
            {
                using var tempUncompressed = new Privobex.IO.TemporaryStream();

                await feed.WritePackageIndexAsync(tempUncompressed, distro, component, arch).ConfigureAwait(false);
                // GetIndexHash rewinds the stream itself and hashes all of it.
                var uncompressedHash = GetIndexHash(tempUncompressed);

                // leaveOpen keeps gzipStorage alive. The using block must close before hashing so
                // the gzip trailer is flushed into the storage.
                using (var gzip = new GZipStream(gzipStorage, CompressionLevel.Optimal, true))
                {
                    tempUncompressed.Position = 0;
                    tempUncompressed.CopyTo(gzip);
                }

                var gzipHash = GetIndexHash(gzipStorage);

                items.Add(new(component, arch, gzipHash, uncompressedHash, gzipStorage));
            }
            catch
            {
                gzipStorage.Dispose();
                throw;
            }
        }

        // Orders by component, then architecture, both case-insensitive, so the Release file lists
        // entries in a stable order.
        items.Sort(static (a, b) =>
        {
            var c = string.Compare(a.Component, b.Component, StringComparison.OrdinalIgnoreCase);
            if (c == 0)
                return string.Compare(a.Architecture, b.Architecture, StringComparison.OrdinalIgnoreCase);
            return c;
        });

        return new(feed.FeedId, distro, feedState, connectorStates, items);
    }

    /// <summary>
    /// Disposes every kept gzip stream and its semaphore. The cache calls this while holding the
    /// write lock, so no reader is active.
    /// </summary>
    internal void Release()
    {
        foreach (var item in this.indexes)
            item.Release();
    }

    private void WriteReleaseFile(Stream output)
    {
        // LF line endings are used, as in Debian control files. leaveOpen leaves the MemoryStream
        // to its owner.
        using var writer = new StreamWriter(output, Privobex.PrivobexLib.UTF8Encoding, leaveOpen: true) { NewLine = "\n" };

        writer.WriteLine("Suite: " + this.Distro);
        writer.WriteLine("Codename: " + this.Distro);
        // Invariant culture keeps day and month names in English. Generated is UTC, so the literal
        // suffix is accurate.
        writer.WriteLine(FormattableString.Invariant($"Date: {this.Generated:ddd', 'dd' 'MMM' 'yyyy' 'HH':'mm':'ss' UTC'}"));

        // Distinct keeps the first spelling met in the sorted list.
        writer.WriteLine("Architectures: " + string.Join(' ', this.indexes.Select(i => i.Architecture).Distinct(StringComparer.OrdinalIgnoreCase)));
        writer.WriteLine("Components: " + string.Join(' ', this.indexes.Select(i => i.Component).Distinct(StringComparer.OrdinalIgnoreCase)));

        var description = FeedCache.GetFeed(this.feedId)?.Feed_Description;
        // Line endings become spaces so a multi-line description stays inside one field.
        if (!string.IsNullOrWhiteSpace(description))
            writer.WriteLine("Description: " + description.ReplaceLineEndings(" "));

        writeHashes("MD5Sum:", static i => i.MD5);
        writeHashes("SHA1:", static i => i.SHA1);
        writeHashes("SHA256:", static i => i.SHA256);
        writeHashes("SHA512:", static i => i.SHA512);

        // Each section lists every index twice: Packages and Packages.gz, with a lowercase hex
        // digest and a size right-aligned to 16 characters. For example, 1234 is written as 12
        // spaces followed by "1234".
        void writeHashes(string name, Func<IndexHashData, byte[]> getHash)
        {
            writer.WriteLine(name);

            foreach (var index in this.indexes)
            {
                writer.WriteLine($" {Convert.ToHexString(getHash(index.Uncompressed)).ToLowerInvariant()} {index.Uncompressed.Length,16} {index.Component}/binary-{index.Architecture}/Packages");
                writer.WriteLine($" {Convert.ToHexString(getHash(index.GZip)).ToLowerInvariant()} {index.GZip.Length,16} {index.Component}/binary-{index.Architecture}/Packages.gz");
            }
        }
    }

    /// <summary>
    /// All four digests are computed in one pass from position 0. Length is the full stream length.
    /// </summary>
    internal static IndexHashData GetIndexHash(Stream stream)
    {
        using var md5 = HashFactory.GetMD5();
        using var sha1 = HashFactory.GetSHA1();
        using var sha256 = HashFactory.GetSHA256();
        using var sha512 = HashFactory.GetSHA512();

        stream.Position = 0L;
        MultiHasher.ComputeHashes(stream, [md5, sha1, sha256, sha512]);
        return new(md5.Hash!, sha1.Hash!, sha256.Hash!, sha512.Hash!, stream.Length);
    }

    public sealed class PackageIndex
    {
        private readonly Privobex.IO.TemporaryStream stream;
        private readonly SemaphoreSlim syncLock = new(1, 1);

        public PackageIndex(string component, string arch, DebianReleaseFile.IndexHashData gzip, DebianReleaseFile.IndexHashData uncompressed, Privobex.IO.TemporaryStream stream)
        {
            this.Component = component;
            this.Architecture = arch;
            this.GZip = gzip;
            this.Uncompressed = uncompressed;
            this.stream = stream;
        }

        public string Component { get; }
        public string Architecture { get; }
        public DebianReleaseFile.IndexHashData GZip { get; }
        public DebianReleaseFile.IndexHashData Uncompressed { get; }

        public async Task WriteAsync(Stream output, CancellationToken cancellationToken)
        {
            // The rented array may be larger than ChunkSize, and reads fill the whole array, so
            // chunks can exceed 80 KiB.
            const int ChunkSize = 80 * 1024;

            var buffer = ArrayPool<byte>.Shared.Rent(ChunkSize);
            try
            {
                long pos = 0;
                // Ends when a read returns 0, at end of stream.
                while (await this.ReadChunkAsync(buffer, pos, cancellationToken).ConfigureAwait(false) is (> 0) and var length)
                {
                    await output.WriteAsync(buffer.AsMemory(0, length), cancellationToken).ConfigureAwait(false);
                    pos += length;
                }
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(buffer);
            }
        }

        internal void Release()
        {
            this.stream.Dispose();
            this.syncLock.Dispose();
        }

        /// <summary>
        /// The stream is shared by every caller. Seeking and reading happen under the semaphore,
        /// and each WriteAsync keeps its own position, so concurrent downloads of one index don't
        /// disturb each other.
        /// </summary>
        private async ValueTask<int> ReadChunkAsync(Memory<byte> buffer, long pos, CancellationToken cancellationToken)
        {
            await this.syncLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                this.stream.Position = pos;
                return await this.stream.ReadAsync(buffer, cancellationToken);
            }
            finally
            {
                this.syncLock.Release();
            }
        }
    }

    public sealed record IndexHashData(byte[] MD5, byte[] SHA1, byte[] SHA256, byte[] SHA512, long Length);
}
