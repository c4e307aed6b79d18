/*
 * Keeps a local index file in step with an RPM repository's repomd.xml and serves package lookups,
 * searches and downloads from that index. Each lookup first calls GetAndUpdateIndexAsync, which
 * fetches repomd.xml and compares each part's checksum with the index. For every part whose
 * checksum differs, it streams the decompressed XML into the index. The caller then owns the
 * returned index and disposes it in a finally block, so an async enumeration that is abandoned
 * early still releases it. Results are wrapped in XmlPackageData, which reparses the stored
 * primary XML and reads the file list and changelog parts only when asked.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;
using Privobex.IO;
using Privobex.AlreFen.Feeds.Rpm.Xml;
using Privobex.AlreFen.Licenses;
using Privobex.AlreFen.Packages;
using SharpCompress.Compressors.Xz;
using ZstdSharp;

namespace Privobex.AlreFen.Feeds.Rpm;

public sealed class RpmConnector : StandardCanonicalConnector<FullRpmVersion>, IStandardConnector<IRpmPackage, RpmConnector>, ILocalIndexFileConnector
{
    public RpmConnector(Data.Tables.Connectors data) : base(data)
    {
    }
    public RpmConnector(string url) : base(url, FeedType.Rpm)
    {
    }

    public override bool SupportsMetadataCaching => false;

    /// <summary>
    /// Raised by GetAndUpdateIndexAsync only when at least one index part was rewritten, with this
    /// connector as sender and EventArgs.Empty, before the index is handed back.
    /// </summary>
    internal event EventHandler? IndexUpdated;

    /// <summary>
    /// Yields the indexed packages unwrapped; the index is disposed once the enumeration ends or
    /// the consumer disposes the enumerator.
    /// </summary>
    internal async IAsyncEnumerable<IndexedRpmConnectorPackage> GetPackagesForIndex()
    {
        RpmConnectorIndex? index = await this.GetAndUpdateIndexAsync().ConfigureAwait(false);
        try
        {
            foreach (var p in index.GetPackages())
                yield return p;
        }
        finally
        {
            index?.Dispose();
        }
    }

    /// <summary>
    /// Matches on name, version and the arch qualifier together; a null result from the index
    /// becomes a null package.
    /// </summary>
    async Task<IRpmPackage?> IStandardConnector<IRpmPackage, RpmConnector>.GetPackageAsync(PackageVersionId purl, CancellationToken cancellationToken)
    {
        RpmConnectorIndex? index = await this.GetAndUpdateIndexAsync().ConfigureAwait(false);
        try
        {
            var xml = index.GetPackage(purl.Name.Name, purl.Version, purl.Qualifier["arch"]);
            return xml == null ? null : new XmlPackageData(xml, this);
        }
        finally
        {
            index?.Dispose();
        }
    }
    /// <summary>
    /// A null or empty version lists every indexed version of the name; otherwise only that version
    /// is returned.
    /// </summary>
    async IAsyncEnumerable<IRpmPackage> IStandardConnector<IRpmPackage, RpmConnector>.GetPackagesAsync(PackageNameId name, string? version, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        RpmConnectorIndex? index = await this.GetAndUpdateIndexAsync().ConfigureAwait(false);
        try
        {
            foreach (var p in string.IsNullOrEmpty(version) ? index.GetPackages(name.Name) : index.GetPackages(name.Name, version))
                yield return new XmlPackageData(p, this);
        }
        finally
        {
            index?.Dispose();
        }
    }

    /// <summary>
    /// Only XmlPackageData built by this connector carries a Location, so any other IRpmPackage
    /// yields null. The location is resolved against the feed URL, and the returned content stream
    /// belongs to the caller.
    /// </summary>
    async Task<Stream?> IStandardConnector<IRpmPackage, RpmConnector>.DownloadPackageAsync(IRpmPackage package, CancellationToken cancellationToken)
    {
        if (package is not XmlPackageData rpm)
            return null;

        var response = await this.GetDirectResponseAsync(this.ResolveUrl(rpm.Location), cancellationToken).ConfigureAwait(false);
        return response.GetContentStream();
    }
    async IAsyncEnumerable<IRpmPackage> IStandardConnector<IRpmPackage, RpmConnector>.SearchPackagesAsync(string? query, int? maxCount, int? skip, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        RpmConnectorIndex? index = await this.GetAndUpdateIndexAsync().ConfigureAwait(false);
        try
        {
            // A null maxCount means no limit and is passed as int.MaxValue; skipped results are
            // fetched and then dropped.
            int toSkip = skip ?? 0;
            // The limit covers the skipped rows too: maxCount 10 with skip 20 asks for 30 and
            // drops the first 20. The long arithmetic clamps instead of overflowing, so maxCount
            // int.MaxValue with skip 5 stays at int.MaxValue.
            int limit = maxCount.HasValue ? (int)Math.Min((long)maxCount.Value + toSkip, int.MaxValue) : int.MaxValue;
            foreach (var p in index.SearchPackages(query!, limit).Skip(toSkip))
                yield return new XmlPackageData(p, this);
        }
        finally
        {
            index?.Dispose();
        }
    }
    /// <summary>
    /// Runs the update only for its side effect and disposes the index right away.
    /// </summary>
    async Task ILocalIndexFileConnector.UpdateIndexAsync(CancellationToken cancellationToken) => (await this.GetAndUpdateIndexAsync().ConfigureAwait(false)).Dispose();

    static RpmConnector IStandardConnector<IRpmPackage, RpmConnector>.Create(string url, FeedType feedType) => new(url);
    static RpmConnector IStandardConnector<IRpmPackage, RpmConnector>.Create(Data.Tables.Connectors data) => new(data);

    /// <summary>
    /// Returns false without touching the index when the exclusive lock is refused. Otherwise it
    /// reports whether any of the three parts was rewritten.
    /// </summary>
    private async Task<bool> UpdateIndexAsync(RpmConnectorIndex localIndex)
    {
        if (!localIndex.RequestExclusiveLock("Updating index..."))
            return false;

        // https://linux.die.net/man/8/createrepo

        using var reader = await this.GetCachedTextReaderAsync(this.ResolveUrl("repodata/repomd.xml"));

        // The whole repomd.xml is loaded into memory, since each part is looked up in it
        // separately.
        var xdoc = await XDocument.LoadAsync(reader, LoadOptions.None, default);

        var ns = XNamespace.Get("http://linux.duke.edu/metadata/repo");

        // Primary must exist or a FormatException is thrown, while other and filelists are skipped
        // when absent. The non-short-circuit |= makes every part get checked even after an earlier
        // one reported an update, and the flag is passed back when the lock is released.
        bool updated = await UpdateIndexAsync("primary", localIndex.UpdatePrimary, required: true);
        updated |= await UpdateIndexAsync("other", localIndex.UpdateOther);
        updated |= await UpdateIndexAsync("filelists", localIndex.UpdateFileLists);
        localIndex.ReleaseExclusiveLock(updated);

        return updated;

        // Looks up the data element whose type attribute names the part, skips it when its
        // checksum is already in the index, and otherwise downloads and decompresses it into the
        // update callback.
        async ValueTask<bool> UpdateIndexAsync(string indexName, Action<XmlReader, string> update, bool required = false)
        {
            var data = xdoc.Root!.Elements(ns + "data").FirstOrDefault(e => (string?)e.Attribute("type") == indexName);
            if (data == null)
            {
                if (required)
                    throw new FormatException($"Connector is missing {indexName} index.");

                return false;
            }

            // A part without a checksum is always a format error, even when the part itself is
            // optional, because the checksum is what decides whether a download is needed.
            var checksum = (string?)data.Element(ns + "checksum");
            if (string.IsNullOrEmpty(checksum))
                throw new FormatException($"Connector index {indexName} is missing checksum.");

            if (!localIndex.IsUpdateNeeded(indexName, checksum))
                return false;

            var url = (string?)data.Element(ns + "location")?.Attribute("href");
            if (string.IsNullOrEmpty(url))
            {
                if (required)
                    throw new FormatException($"Connector does not specify {indexName} index location.");

                return false;
            }

            var response = await this.GetDirectResponseAsync(this.ResolveUrl(url));
            using (response)
            {
                Stream sourceStream;
                // The content type or the file extension chooses the codec, so a primary.xml.zst
                // served with a generic content type still goes to zstd. The xz and zstd readers
                // get the content length through PositionStream, and anything not recognised is
                // assumed to be gzip.
                if (response.ContentType == "application/x-xz" || url.EndsWith(".xz"))
                    sourceStream = new XZStream(new PositionStream(response.GetContentStream(), response.ContentLength));
                else if (response.ContentType == "application/zstd" || url.EndsWith(".zst"))
                    sourceStream = new DecompressionStream(new PositionStream(response.GetContentStream(), response.ContentLength), leaveOpen: true, checkEndOfStream: true);
                else
                    sourceStream = new GZipStream(response.GetContentStream(), CompressionMode.Decompress);

                // The reader is disposed first, then the decompression stream, then the response,
                // and all of them are closed before the part counts as updated.
                using (sourceStream)
                using (var xr = XmlReader.Create(sourceStream, new XmlReaderSettings { IgnoreWhitespace = true }))
                    update(xr, checksum);
            }

            return true;
        }
    }
    /// <summary>
    /// The index file is obtained through CachedIndexFileMan for this connector.
    /// </summary>
    private RpmConnectorIndex GetIndex() => CachedIndexFileMan.OpenIndexFile<RpmConnector, RpmConnectorIndex>(this);
    /// <summary>
    /// On success the caller owns the returned index and must dispose it. If the update throws, the
    /// index is disposed here before rethrowing, so no caller ever sees it.
    /// </summary>
    private async Task<RpmConnectorIndex> GetAndUpdateIndexAsync()
    {
        var index = this.GetIndex();
        try
        {
            if (await this.UpdateIndexAsync(index).ConfigureAwait(false))
                this.IndexUpdated?.Invoke(this, EventArgs.Empty);

            return index;
        }
        catch
        {
            index.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Read-only view of one indexed package. Name, arch, version and location are fixed at
    /// construction, while the other properties query the primary XML each time they are read.
    /// </summary>
    private sealed class XmlPackageData : StandardRemotePackage, IRpmPackage, IStandardCanonicalPackageMetadata
    {
        private static readonly XNamespace ns = XNamespace.Get("http://linux.duke.edu/metadata/common");
        private static readonly XNamespace rpmNs = XNamespace.Get("http://linux.duke.edu/metadata/rpm");

        private readonly XElement primary;
        private readonly byte[]? fileList;
        private readonly byte[]? other;
        private readonly PackageVersion<FullRpmVersion> version;

        public XmlPackageData(IndexedRpmConnectorPackage p, RpmConnector connector) : base(connector)
        {
            // The stored primary bytes are turned back into an element whose default namespace is
            // the common metadata namespace, so every lookup below uses ns.
            this.primary = RpmXmlHelper.ToXml(p.Primary, "http://linux.duke.edu/metadata/common").Root!;
            this.fileList = p.FileList;
            this.other = p.Other;
            this.Location = p.Location;

            this.Arch = (string?)this.primary.Element(ns + "arch");
            this.Name = (string?)this.primary.Element(ns + "name");
            var versionX = this.primary.Element(ns + "version")!;

            // The ver attribute is required, rel is optional and a missing epoch counts as 0. For
            // example, ver 2.1 and rel 3.el9 with no epoch become FullRpmVersion("2.1", "3.el9",
            // 0).
            this.version = new PackageVersion<FullRpmVersion>(new FullRpmVersion((string)versionX.Attribute("ver")!, (string?)versionX.Attribute("rel"), (uint?)versionX.Attribute("epoch") ?? 0));
        }

        /// <summary>
        /// Built from arch, name and the normalized unique version string.
        /// </summary>
        public override PackageVersionId PUrl => RpmFeed.CreatePUrl(this.Arch, this.Name, this.Version.ToNormalizedUniqueString());

        public override string? Name { get; }
        public override PackageVersion<FullRpmVersion> Version => this.version;
        public string? Arch { get; }
        public override string? Summary => (string?)this.primary.Element(ns + "summary");
        public string? RawDescription => (string?)this.primary.Element(ns + "description");
        /// <summary>
        /// License, vendor, group, build host, source RPM, the dependency lists and header range
        /// are read from the format element in the rpm namespace, not from the top level of the
        /// primary element.
        /// </summary>
        public string? License => (string?)this.Format.Element(rpmNs + "license");
        public string? Url => (string?)this.primary.Element(ns + "url");
        public string? Packager => (string?)this.primary.Element(ns + "packager");
        public long? PackageSize => (long?)this.primary.Element(ns + "size")?.Attribute("package");
        public long? InstalledSize => (long?)this.primary.Element(ns + "size")?.Attribute("installed");
        public long? ArchiveSize => (long?)this.primary.Element(ns + "size")?.Attribute("archive");
        /// <summary>
        /// Unlike the nullable properties, the header offsets require the header-range element and
        /// both of its attributes.
        /// </summary>
        public long HeaderStart => (long)this.Format.Element(rpmNs + "header-range")!.Attribute("start")!;
        public long HeaderEnd => (long)this.Format.Element(rpmNs + "header-range")!.Attribute("end")!;
        /// <summary>
        /// Build and file times are stored as Unix seconds and converted by ToDateTime.
        /// </summary>
        public DateTime? BuildTime => ToDateTime((long?)this.primary.Element(ns + "time")?.Attribute("build"));
        public DateTime? FileTime => ToDateTime((long?)this.primary.Element(ns + "time")?.Attribute("file"));
        public string? Vendor => (string?)this.Format.Element(rpmNs + "vendor");
        public string? Group => (string?)this.Format.Element(rpmNs + "group");
        public string? BuildHost => (string?)this.Format.Element(rpmNs + "buildhost");
        public string? SourceRpm => (string?)this.Format.Element(rpmNs + "sourcerpm");
        public override byte[]? SHA256
        {
            get
            {
                var checksum = this.primary.Element(ns + "checksum");
                // Only a sha256 checksum is decoded from its hex text; any other checksum type, or
                // none, gives null.
                if (checksum != null && (string?)checksum.Attribute("type") == "sha256")
                {
                    return Convert.FromHexString((string)checksum!);
                }

                return null;
            }
        }

        public IEnumerable<RpmItemInfo> Provides => ReadEntries(this.Format.Element(rpmNs + "provides"));
        public IEnumerable<RpmItemInfo> Requires => ReadEntries(this.Format.Element(rpmNs + "requires"));
        public IEnumerable<RpmItemInfo> Obsoletes => ReadEntries(this.Format.Element(rpmNs + "obsoletes"));
        public IEnumerable<RpmItemInfo> Conflicts => ReadEntries(this.Format.Element(rpmNs + "conflicts"));
        private static IEnumerable<RpmItemInfo> ReadEntries(XElement? parent)
        {
            if (parent == null)
                yield break;

            foreach (var entry in parent.Elements(rpmNs + "entry"))
            {
                // A missing or unknown flags value maps to ItemFlag.None.
                var itemFlag = (string?)entry.Attribute("flags") switch
                {
                    "LT" => ItemFlag.LessThan,
                    "GT" => ItemFlag.GreaterThan,
                    "LE" => ItemFlag.LessThanOrEqual,
                    "GE" => ItemFlag.GreaterThanOrEqual,
                    "EQ" => ItemFlag.Equal,
                    _ => ItemFlag.None
                };

                string? version = (string?)entry.Attribute("ver");
                string? release = (string?)entry.Attribute("rel");
                // A dependency gets a version whenever ver is present, with rel optional and a
                // missing epoch treated as 0; otherwise it stays unversioned.
                FullRpmVersion? evr = null;
                if (!string.IsNullOrEmpty(version))
                    evr = new FullRpmVersion(version, release, (uint?)entry.Attribute("epoch") ?? 0);

                yield return new RpmItemInfo((string?)entry.Attribute("name")!, itemFlag, false, evr);
            }
        }

        /// <summary>
        /// The file list is parsed from the stored filelists bytes on each read; an absent or empty
        /// blob gives an empty sequence.
        /// </summary>
        public IEnumerable<RpmFileInfo> Files
        {
            get
            {
                if (this.fileList == null || this.fileList.Length == 0)
                {
                    return [];
                }
                return ReadFiles(RpmXmlHelper.ToXml(this.fileList, "http://linux.duke.edu/metadata/filelists").Root!);
            }
        }
        /// <summary>
        /// Reads file elements directly under the primary format element.
        /// </summary>
        public IEnumerable<RpmFileInfo> InclusedFiles => ReadFiles(this.Format);
        private static IEnumerable<RpmFileInfo> ReadFiles(XElement? parent)
        {
            if (parent == null)
                yield break;

            // File elements are matched in the parent's own namespace, so the same reader serves
            // both the filelists root and the format element. Only type dir marks a directory.
            foreach (var file in parent.Elements(parent.Name.Namespace + "file"))
                yield return new RpmFileInfo((string?)file!, (string?)file.Attribute("type") == "dir");
        }

        public IEnumerable<RpmChangeLogEntry> ChangeLog
        {
            get
            {
                if (this.other == null || this.other.Length == 0)
                {
                    return [];
                }
                // Each changelog element gives its author, a required date in Unix seconds, and
                // its text as the entry body.
                return RpmXmlHelper.ToXml(this.other, "http://linux.duke.edu/metadata/other").Root!
                    .Elements(XName.Get("changelog", "http://linux.duke.edu/metadata/other"))
                    .Select(e => new RpmChangeLogEntry((string?)e.Attribute("author"), ToDateTime((long)e.Attribute("date")!)!.Value, (string?)e!));
            }
        }

        public string Location { get; }
        private XElement? Format => this.primary.Element(ns + "format");

        [return: NotNullIfNotNull(nameof(value))]
        private static DateTime? ToDateTime(long? value) => value == null ? null : DateTime.UnixEpoch + new TimeSpan(value.Value * TimeSpan.TicksPerSecond);

        /// <summary>
        /// No extra properties are exposed, so every lookup fails with a null value.
        /// </summary>
        bool IStandardCanonicalPackageMetadata.TryGetProperty(string name, [MaybeNullWhen(false)] out object? value)
        {
            value = null;
            return false;
        }

        long? IStandardCanonicalPackageMetadata.Size => this.PackageSize;

        PackageLicenseDeclaration IStandardCanonicalPackageMetadata.LicenseDeclaration
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.License) == true)
                    return new PackageLicenseDeclaration.None();

                return new PackageLicenseDeclaration.Spdx([this.License]);
            }
        }

        /// <summary>
        /// Publication uses the package file time, not the build time.
        /// </summary>
        DateTime? IStandardCanonicalPackageMetadata.Published => this.FileTime;
    }
}
