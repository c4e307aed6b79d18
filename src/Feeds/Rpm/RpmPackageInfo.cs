/*
 * Wraps one stored RPM package-version row and exposes it through the standard metadata, webhook
 * and package-identifier interfaces. Simple fields read straight from the row. Header-derived data
 * such as the summary and full metadata comes from decompressing and parsing the stored manifest
 * bytes on demand, cached only through a weak reference. The internal constructor can also receive
 * sibling rows, whose versions are parsed lazily, once, into AllVersions.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Feeds;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds.Rpm.Metadata;

namespace Privobex.AlreFen.Feeds.Rpm
{
    public sealed class RpmPackageInfo : IStandardPackageMetadata, IWebhookPackageInfo, IPackageIdentifier
    {
        private readonly FeedPackageVersions_Extended dbVersion;
        private readonly Lazy<IEnumerable<FullRpmVersionInfo>>? allVersions;
        /// <summary>
        /// This is a weak cache of the parsed header: the garbage collector may drop it, and the
        /// next access then parses the manifest again.
        /// </summary>
        private readonly WeakReference<IFullRpmData?> parsedHeader = new(null);

        public RpmPackageInfo(FeedPackageVersions_Extended latest)
        {
            this.dbVersion = latest;
            var qualifiers = new PUrlQualifier(latest.Qualifier_Text);
            this.Architecture = qualifiers["arch"];
            this.Name = latest.Package_Name;
            this.AllowDownloadOverride = latest.Allow_Indicator;
        }
        /// <summary>
        /// The allVersions rows are parsed into a list on the first read of AllVersions and reused
        /// afterwards; when null, AllVersions falls back to this version alone.
        /// </summary>
        internal RpmPackageInfo(FeedPackageVersions_Extended version, IEnumerable<FeedPackageVersions_Extended>? allVersions)
            : this(version)
        {
            this.Architecture = new PUrlQualifier(version.Qualifier_Text)["arch"];
            this.Name = version.Package_Name;

            this.allVersions = allVersions != null
                ? new Lazy<IEnumerable<FullRpmVersionInfo>>(() => allVersions.Select(v => new FullRpmVersionInfo(FullRpmVersion.Parse(v.Package_Version), v.Download_Count)).ToList())
                : null;
        }

        public string Architecture { get; }
        public string Name { get; }

        public FullRpmVersion FullVersion => FullRpmVersion.Parse(this.dbVersion.Package_Version);
        public string? Summary => this.GetFullMetadata()?.Summary;
        public long DownloadCount => (long)this.dbVersion.Download_Count;
        public DateTime? LastDownloaded => this.dbVersion.LastDownloaded_Date;
        public long Size => this.dbVersion.Package_Size;
        public DateTime Published => this.dbVersion.Published_Date;
        public string? PublishedBy => this.dbVersion.PublishedBy_User_Name;
        public byte[]? SHA1 => this.dbVersion.Hash_SHA1_Bytes;
        public byte[]? SHA256 => this.dbVersion.Hash_SHA256_Bytes;
        public IFullRpmData? FullMetadata => this.GetFullMetadata();
        public string? LocalFileName => this.dbVersion.FileName_Text;
        public IEnumerable<FullRpmVersionInfo> AllVersions => this.allVersions?.Value ?? [new FullRpmVersionInfo(this.FullVersion, this.DownloadCount)];

        string IWebhookPackageInfo.Id => this.Name;
        /// <summary>
        /// Architecture serves as the group, as it does in the browse id.
        /// </summary>
        string IPackageIdentifier.Group => this.Architecture;
        object IPackageIdentifier.Version => this.FullVersion;
        bool IPackageIdentifier.FromConnector => false;
        bool IPackageIdentifier.LocallyStored => true;

        IEnumerable<DeclaredPackageLicense> IStandardPackageMetadata.Licenses => Enumerable.Empty<DeclaredPackageLicense>();

        // https://github.com/package-url/purl-spec/blob/main/purl-specification.md#rpm
        public PackageVersionId PUrl => new(
            new PackageNameId("rpm", this.Name),
            this.FullVersion.ToUniqueString(),
            "arch=" + Uri.EscapeDataString(this.Architecture)
        );

        public bool? AllowDownloadOverride { get; }

        Task<object?> IWebhookPackageInfo.GetPropertyAsync(string name, CancellationToken cancellationToken)
        {
            // The name "version" is matched case-insensitively and answered from the parsed
            // version. Any other name is looked up as a public property of IFullRpmData by exact,
            // case-sensitive name, and an unknown name or missing metadata yields null.
            if (string.Equals(name, "version", StringComparison.OrdinalIgnoreCase))
                return Task.FromResult<object?>(this.FullVersion?.ToUniqueString());

            var metadata = this.FullMetadata;
            if (metadata == null)
                return Task.FromResult<object?>(null);

            return Task.FromResult<object?>(typeof(IFullRpmData).GetProperty(name)?.GetValue(metadata)?.ToString());
        }

        private IFullRpmData? GetFullMetadata()
        {
            // TryGetTarget fails both before the first read and after collection. A null parse
            // result is stored too, so it is read again on the next call.
            if (!this.parsedHeader.TryGetTarget(out var md))
            {
                md = this.ReadMetadata();
                this.parsedHeader.SetTarget(md);
            }

            return md;
        }
        private IFullRpmData? ReadMetadata()
        {
            // The manifest is deflate-compressed, so it is fully decompressed into memory and
            // rewound to 0 before RpmHeader.Load reads it.
            using var manifestStream = new DeflateStream(new MemoryStream(this.dbVersion.Manifest_Bytes, false), CompressionMode.Decompress);
            using var decompressedManifestStream = new MemoryStream();
            manifestStream.CopyTo(decompressedManifestStream);
            decompressedManifestStream.Position = 0;

            return RpmHeader.Load(decompressedManifestStream);
        }
    }
}
