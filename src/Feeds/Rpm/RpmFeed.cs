/*
 * Stores uploaded .rpm packages under packages/ as name-version.arch.rpm. Each version is
 * identified by a package URL that must carry an arch qualifier. The feed serves repository
 * metadata from these packages. Adding or deleting a package, or a connector raising IndexUpdated,
 * marks the feed's repository data dirty in the database. EnsureIndexAsync then rebuilds the
 * primary, other and filelists indexes from local and connector packages, writes them under
 * repodata/ named by hash, records their hashes and sizes, and deletes repodata files that no row
 * references. Replication IDs are translated between the arch qualifier and a group name, and
 * legacy RPM tables can be imported.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility.FileSystems;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.RaftRepositories;
using Privobex.IO;
using Privobex.Net.Zstd;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Rpm;
using Privobex.AlreFen.Feeds.Rpm.Metadata;
using Privobex.AlreFen.Feeds.Rpm.Xml;
using Privobex.AlreFen.Packages;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.AlreFen.Feeds.Rpm;

public sealed class RpmFeed : 
    StandardCanonicalPackageFeed<FeedPackageVersions_Extended, FullRpmVersion, RpmHeader, IRpmPackage, RpmConnector>,
    ILegacyImportableFeed
{
    /// <summary>
    /// Static, so only one index build runs at a time across every RpmFeed instance in the process,
    /// not just per feed.
    /// </summary>
    private static readonly SemaphoreSlim buildIndexLock = new(1, 1);
    /// <summary>
    /// Lazy, so the cast from FeedConfig runs once per instance. If it throws, the error is logged
    /// and an empty RpmFeedData is used, so ManageKeysAutomatically then reads true.
    /// </summary>
    private readonly Lazy<RpmFeedData> feedData;

    public RpmFeed(Data.Tables.Feeds f) : base(f)
    {
        this.feedData = new Lazy<RpmFeedData>(() => 
        {
            try
            {
                // the feed data is the feed configuration (see CreateFeedConfig), so writing it back keeps the base settings
                return (RpmFeedData)this.FeedConfig;
            }
            catch (Exception ex)
            {
                this.LogError("Error reading feed data: " + ex.Message, ex);
            }

            return new RpmFeedData();
        });
    }

    /// <summary>
    /// Forces the configuration object to be an RpmFeedData, which the cast in the feedData factory
    /// depends on.
    /// </summary>
    private protected override FeedConfig CreateFeedConfig(Data.Tables.Feeds f) => base.CreateFeedConfig(f).EnsureType<RpmFeedData>();

    public override IEnumerable<string> PackageFileExtensions => new[] { ".rpm" };
    public override string DefaultRootStoragePath => AlreFenConfig.Storage.RpmPackagesLibrary;

    /// <summary>
    /// Inverse of the persisted ManualKeyManagement flag. The setter changes the cached feed data
    /// and serializes the whole object back to FeedConfiguration_Xml, base settings included.
    /// </summary>
    public bool ManageKeysAutomatically
    {
        get => !this.feedData.Value.ManualKeyManagement;
        set
        {
            this.feedData.Value.ManualKeyManagement = !value;
            DB.Feeds_SetFeedProperty(this.FeedId, FeedConfiguration_Xml: Persistence.SerializeToPersistedObjectXml(this.feedData.Value));
        }
    }

    public override bool SupportsPackageFileAccess => false;
    public override bool SupportsVerification => false;
    public override bool SupportsUsage => false;
    public override string PUrlPackageType => "rpm";

    internal static ReadOnlySpan<byte> BrotliPrefix => "!brotli!"u8;
    protected override bool RequiresCaseSensitiveFileSystem => true;
    protected override bool HasMultipleFilesPerPackage => true;

    public static RpmFeed? GetRpmFeed(int feedId) => DB.Feeds_GetFeed(feedId) is { } f ? new RpmFeed(f) : null;
    public static RpmFeed? GetRpmFeed(string feedName) => DB.Feeds_GetFeed(Feed_Name: feedName) is { } f ? new RpmFeed(f) : null;
    /// <summary>
    /// For example, arch "x86_64", name "bash", version "5.1-2" gives an Rpm name "bash", version
    /// "5.1-2" and qualifier "arch=x86_64". The arch is URI-escaped, so "a b" becomes "arch=a%20b".
    /// </summary>
    public static PackageVersionId CreatePUrl(string arch, string name, string version) => new(new PackageNameId(FeedType.Rpm, name), version, "arch=" + Uri.EscapeDataString(arch));

    /// <summary>
    /// Rebuilds when there are no rows yet, or when any row's DirtySince_Date is at least 30
    /// seconds old. A row marked 10 seconds ago is returned unchanged, so uploads close together
    /// share one later rebuild. After a rebuild, the rows returned are the ones reread by
    /// PurgeOldIndexFilesAsync.
    /// </summary>
    public async Task<IEnumerable<RpmRepositoryData>> EnsureIndexAsync()
    {
        // Held across the database read and the rebuild so two callers cannot both see dirty data
        // and build at once. It is released in finally even when building throws.
        await buildIndexLock.WaitAsync().ConfigureAwait(false);
        try
        {
            using var db = new DB.Context();
            var data = await db.Rpm_GetRepositoryDataAsync(this.FeedId).ConfigureAwait(false);

            if (data.Count == 0 || data.Any(d => (DateTime.UtcNow - d.DirtySince_Date) >= TimeSpan.FromSeconds(30)))
            {
                await this.BuildIndexAsync(data, db).ConfigureAwait(false);
                return await this.PurgeOldIndexFilesAsync(db).ConfigureAwait(false);
            }

            return data;
        }
        finally
        {
            buildIndexLock.Release();
        }
    }
    public Task InstallPackageAsync(Stream packageStream, InstallPackageOptions options) => this.AddPackageAsync(packageStream, options);

    /// <summary>
    /// Marks the index dirty only after the base add returns. If the add throws, the repository
    /// data is left as it was.
    /// </summary>
    public override async Task<PackageVersionId> AddPackageAsync(Stream stream, InstallPackageOptions options = default, PackageInstallContext? context = null, DateTime? publishDate = null, bool listed = true, CancellationToken cancellationToken = default)
    {
        var id = await base.AddPackageAsync(stream, options, context, publishDate, listed, cancellationToken).ConfigureAwait(false);
        await DB.Rpm_SetRepositoryDataDirtyAsync(this.FeedId).ConfigureAwait(false);
        return id;
    }
    /// <summary>
    /// Names the stored file name-uniqueVersion.arch.rpm. FullRpmVersion takes the header's
    /// version, release and epoch, with the epoch cast to uint.
    /// </summary>
    protected override Task AfterPackageCopiedAsync(RpmHeader manifest, PackageInstallContext context, CancellationToken cancellationToken)
    {
        var fullVer = new FullRpmVersion(manifest.Version, manifest.Release, (uint)manifest.Epoch);
        context.FileName = $"{manifest.Name}-{fullVer.ToUniqueString()}.{manifest.Arch}.rpm";
        return Task.CompletedTask;
    }


    /// <summary>
    /// As with adding, the index is marked dirty only after the base delete completes.
    /// </summary>
    public override async Task DeletePackageAsync(PackageVersionId purl, bool purged = false, DB.Context? db = null, CancellationToken cancellationToken = default)
    {
        await base.DeletePackageAsync(purl, purged, db, cancellationToken).ConfigureAwait(false);
        await DB.Rpm_SetRepositoryDataDirtyAsync(this.FeedId).ConfigureAwait(false);
    }

    public Task<IRpmPackage?> GetPackageAsync(string name, PackageVersion<FullRpmVersion> version, string arch)
        => base.GetPackageAsync(CreatePUrl(arch, name, version.ToNormalizedUniqueString()));

    /// <summary>
    /// Looks the row up by the stored file name set in AfterPackageCopiedAsync. Returns null when
    /// no row has that name.
    /// </summary>
    public async Task<IRpmPackage?> GetLocalPackageFromFileNameAsync(string fileName)
    {
        var row = await this.Db.FeedPackageVersions_GetPackageFromFileNameAsync(this.FeedId, fileName).ConfigureAwait(false);
        return row == null ? null : new LocalPackage(row);
    }

    internal static string GetPackageFileName(string name, PackageVersion<FullRpmVersion> version, string arch) => $"{name}-{version.ToNormalizedUniqueString()}.{arch}.rpm";

    /// <summary>
    /// Every RPM package URL must name an arch, because storage paths index Qualifier["arch"]
    /// directly. A URL without it is rejected with HTTP 400.
    /// </summary>
    public override PackageVersionId GetCanonicalPackageVersionId(PackageVersionId purl)
    {
        purl = base.GetCanonicalPackageVersionId(purl);
        if (!purl.Qualifier.ContainsKey("arch"))
            throw new HttpException(400, "Missing required qualifier component: arch");

        return purl;
    }

    /// <summary>
    /// Subscribes this feed to each connector it hands out, so a change in a remote index marks
    /// this feed's repository data dirty.
    /// </summary>
    internal override Connector GetFeedConnector(Connectors c)
    {
        var connector = (RpmConnector)base.GetFeedConnector(c);
        connector.IndexUpdated += this.Connector_IndexUpdated;
        return connector;
    }

    private void Connector_IndexUpdated(object? sender, EventArgs e) => this.Db.Rpm_SetRepositoryDataDirty(this.FeedId);

    /// <summary>
    /// Local packages are written first, so when a connector offers the same name, arch and
    /// version, the local one wins. Among connectors, earlier ones win. Remote packages with no
    /// Primary data are skipped entirely, even when they have Other or FileList data.
    /// </summary>
    private async Task BuildIndexAsync(IEnumerable<RpmRepositoryData> dbData, DB.Context db)
    {
        // Keys existing rows by data type name. These names must equal the writer variable names
        // (primary, other, filelists) captured through CallerArgumentExpression. ToDictionary
        // throws if two rows share a name.
        var data = dbData.ToDictionary(d => d.DataType_Name);

        // Interning gives each distinct arch one shared string instance across all the dedup
        // tuples.
        var arches = new InstancePool<string>();
        var written = new HashSet<(string name, string arch, PackageVersion<FullRpmVersion> version)>();

        using var primary = new PrimaryRpmIndexWriter();
        using var other = new OtherRpmIndexWriter();
        using var filelists = new FileListRpmIndexWriter();

        foreach (var f in this.GetPackageVersions().Select(p => new LocalPackage(p)))
        {
            // Add returns false for a name, arch and version already written, which keeps
            // duplicate entries out of the indexes.
            if (written.Add((f.Name, arches.Intern(f.Arch), (PackageVersion<FullRpmVersion>)f.Version)))
            {
                primary.WriteLocalPackage(f);
                other.WriteLocalPackage(f);
                filelists.WriteLocalPackage(f);
            }
        }

        foreach (var connector in this.Connectors)
        {
            await foreach (var f in connector.GetPackagesForIndex())
            {
                if (f.Primary != null && written.Add((f.Name, arches.Intern(f.Arch), f.Version)))
                {
                    primary.WriteRemotePackage(f.Name, f.Version, f.Arch, f.Primary);
                    if (f.Other != null)
                        other.WriteRemotePackage(f.Name, f.Version, f.Arch, f.Other);
                    if (f.FileList != null)
                        filelists.WriteRemotePackage(f.Name, f.Version, f.Arch, f.FileList);
                }
            }
        }

        // The three indexes are hashed, written and recorded in parallel. The shared db context is
        // protected by the lock below.
        await Task.WhenAll(
            Task.Run(() => WriteIndexFileAsync(primary)),
            Task.Run(() => WriteIndexFileAsync(other)),
            Task.Run(() => WriteIndexFileAsync(filelists))
        );

        // The name parameter defaults to the argument text, so WriteIndexFileAsync(primary) gets
        // "primary". That name selects the existing row, forms the file name and keys the database
        // row, so renaming a writer variable changes all three.
        async Task WriteIndexFileAsync(RpmIndexWriter writer, [CallerArgumentExpression(nameof(writer))] string? name = null)
        {
            data.TryGetValue(name!, out var existing);
            // Given the stored Open_SHA256_Bytes, or null when there is no row, a false result
            // from ComputeHashes means nothing is written or recorded for this index.
            if (!writer.ComputeHashes(existing?.Open_SHA256_Bytes))
                return;

            // The file name starts with the hex compressed SHA-256, for example
            // "<hex>-primary.xml.gz". New content gets a new name, and superseded files stay until
            // the purge step.
            var fileName = $"repodata/{new HexString(writer.CompressedSHA256)}-{name}.xml.gz";

            using var file = await this.FileSystem.CreateFileAsync(fileName).ConfigureAwait(false);
            writer.WriteCompressed(file);

            // The three parallel writers share one context, so their calls are serialized here.
            lock (db)
                db.Rpm_SetRepositoryData(this.FeedId, name!, writer.CompressedSHA256, writer.UncompressedSHA256, writer.CompressedLength, writer.UncompressedLength);
        }
    }
    /// <summary>
    /// Rereads the rows and deletes every repodata entry whose name is not
    /// hex(SHA256_Bytes)-type.xml.gz for some row, comparing without regard to case. Failures are
    /// logged and the reread rows are still returned, so a failed purge does not fail
    /// EnsureIndexAsync.
    /// </summary>
    private async Task<IEnumerable<RpmRepositoryData>> PurgeOldIndexFilesAsync(DB.Context db)
    {
        var data = await db.Rpm_GetRepositoryDataAsync(this.FeedId).ConfigureAwait(false);

        try
        {
            var canonicalFileNames = data.Select(d => $"{new HexString(d.SHA256_Bytes!)}-{d.DataType_Name}.xml.gz").ToHashSet(StringComparer.OrdinalIgnoreCase);

            var fileIndex = this.FileSystem.ListContentsAsync("repodata");
            await foreach (var item in fileIndex.Where(i => !canonicalFileNames.Contains(i.Name)))
            {
                await this.FileSystem.DeleteFileAsync("repodata/" + item.Name);
            }
            return data;
        }
        catch (Exception ex)
        {
            this.LogError("Error purging indexes: " + ex.Message, ex);
        }

        return data;
    }

    public async Task<List<IRpmPackage>> GetPackageVersionAllArchitectures(string name, PackageVersion<FullRpmVersion> version)
        => await this.GetPackagesAsync((PackageNameId)new PackageVersionId(new PackageNameId(FeedType.Rpm, name), version.ToNormalizedUniqueString())).ToListAsync();

    protected override string GetStoragePath(FeedPackageVersions_Extended row) => "packages/" + row.FileName_Text;
    /// <summary>
    /// Builds the path from the URL alone, so it needs the arch qualifier that
    /// GetCanonicalPackageVersionId requires.
    /// </summary>
    protected override string GetStoragePath(PackageVersionId purl) => $"packages/{purl.Name.Name}-{purl.Version}.{purl.Qualifier["arch"]}.rpm";

    protected override void TranslateToAlreFen2022(Packages_FeedSync p, FeedPackageVersions_Extended? versionRow)
    {
        // The arch moves from the qualifier into the group name for the older replication format;
        // the reverse mapping is in TranslateFromAlreFen2022.
        p.Group_Name = new PUrlQualifier(p.File_Type)["arch"];
        p.File_Type = null;
        // Null when there is no version row.
        p.Package_Hash = versionRow?.Hash_SHA256_Bytes;
    }
    /// <summary>
    /// Reverses TranslateToAlreFen2022 by putting the group back as an escaped arch qualifier. For
    /// example, group "noarch" becomes "arch=noarch", with no group.
    /// </summary>
    protected override ReplicationPackageId TranslateFromAlreFen2022(ReplicationPackageId packageId) => new(null, packageId.Name, packageId.Version, "arch=" + Uri.EscapeDataString(packageId.Group));

    /// <summary>
    /// Joins legacy version rows to their package rows on RpmPackage_Id. Each is imported as a
    /// listed, uncached version that keeps its download count, dates, size, SHA-1 and SHA-256
    /// hashes and file name, with MD5 and SHA-512 left null. Each callback returns the new row id,
    /// the parsed version and the download count.
    /// </summary>
    async Task ILegacyImportableFeed.ImportLegacyPackageDataAsync(ImportLegacyPackageDataContext context, CancellationToken cancellationToken)
    {
        var data = await this.Db.Legacy_GetRpmPackagesAsync(this.FeedId).ConfigureAwait(false);

        await this.ImportLegacyPackageDataAsync(
            context,
            from v in data.RpmPackageVersions
            join p in data.RpmPackages on v.RpmPackage_Id equals p.RpmPackage_Id
            select new
            {
                p.Architecture_Name,
                p.Package_Name,
                v.Download_Count,
                v.UniqueVersion_Text,
                v.LastDownloaded_Date,
                v.Local_FileName_Text,
                v.Metadata_Bytes,
                v.Package_Size,
                v.Published_Date,
                v.SHA1_Bytes,
                v.SHA256_Bytes,
            },
            async old =>
            {
                // Parsing happens before the database call, so unparsable legacy version text
                // throws before a row is written for it.
                var ver = PackageVersion<FullRpmVersion>.Parse(old.UniqueVersion_Text);
                var url = CreatePUrl(old.Architecture_Name, old.Package_Name, old.UniqueVersion_Text);

                if (context.VerboseLogging)
                    this.LogInformation($"Importing {url}...");

                // A null id from the import call makes .Value throw, which stops the callback.
                int packageId = (await this.Db.FeedPackageVersions_ImportDataAsync(
                    Feed_Id: this.FeedId,
                    PackageType_Name: url.Name.Type,
                    PackageGroup_Name: url.Name.Group,
                    Package_Name: url.Name.Name,
                    Package_Version: old.UniqueVersion_Text,
                    Qualifier_Text: (string)url.Qualifier,
                    Published_Date: old.Published_Date,
                    Package_Size: old.Package_Size,
                    Download_Count: old.Download_Count,
                    LastDownloaded_Date: old.LastDownloaded_Date,
                    Cached_Indicator: false,
                    Listed_Indicator: true,
                    Manifest_Bytes: old.Metadata_Bytes,
                    Hash_MD5_Bytes: null,
                    Hash_SHA1_Bytes: old.SHA1_Bytes,
                    Hash_SHA256_Bytes: old.SHA256_Bytes,
                    Hash_SHA512_Bytes: null,
                    FileName_Text: old.Local_FileName_Text
                ).ConfigureAwait(false))!.Value;

                return (packageId, ver, (long)old.Download_Count);
            },
            cancellationToken
        ).ConfigureAwait(false);
    }

    protected override IRpmPackage GetLocalPackage(FeedPackageVersions_Extended row) => new LocalPackage(row);

    /// <summary>
    /// Exposes the stored RpmHeader manifest through IRpmPackage. Each property reads Manifest at
    /// call time.
    /// </summary>
    private sealed class LocalPackage : StandardLocalPackageMetadata, IRpmPackage, IStandardCanonicalPackageMetadata
    {
        public LocalPackage(FeedPackageVersions_Extended row) : base(row) { }

        public string Arch => this.Manifest.Arch;
        public string? Url => this.Manifest.Url;
        public string? Packager => this.Manifest.Packager;
        public long? InstalledSize => this.Manifest.InstalledSize;
        public long? ArchiveSize => this.Manifest.ArchiveSize;
        public long HeaderStart => this.Manifest.HeaderStart;
        public long HeaderEnd => this.Manifest.HeaderEnd;
        public DateTime? BuildTime => this.Manifest.BuildTime;
        public string? Vendor => this.Manifest.Vendor;
        public string? Group => this.Manifest.Group;
        public string? BuildHost => this.Manifest.BuildHost;
        public string? SourceRpm => this.Manifest.SourceRpm;
        public IEnumerable<RpmItemInfo> Provides => this.Manifest.Provides;
        public IEnumerable<RpmItemInfo> Requires => this.Manifest.Requires;
        public IEnumerable<RpmItemInfo> Obsoletes => this.Manifest.Obsoletes;
        public IEnumerable<RpmItemInfo> Conflicts => this.Manifest.Conflicts;
        public IEnumerable<RpmFileInfo> Files => this.Manifest.Files;
        public IEnumerable<RpmFileInfo> InclusedFiles => this.Manifest.InclusedFiles;
        public IEnumerable<RpmChangeLogEntry> ChangeLog => this.Manifest.ChangeLog;

        public string? RawDescription => this.Manifest.Description;
        public string? License => this.Manifest.License;
        public override string? Summary => this.Manifest.Summary;
    }
}
