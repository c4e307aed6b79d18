/*
 * Serves universal packages, which are single .upack zip archives, on top of the standard
 * canonical feed base, storing each version at a path built from its group, name and version. For
 * versions flagged virtual, it builds a zip on request by merging entries from other packages in
 * this feed and files fetched over HTTP, as listed in the manifest. The result can be cached
 * beside the package file with a ".constructed" suffix, and deletion removes that cache before the
 * base deletion runs. It also imports rows from legacy tables and, on repackaging, rewrites
 * upack.json to set the new version and append a history entry.
 */
using System.IO.Compression;
using System.Net;
using System.Runtime.CompilerServices;
using Privobex.Extensibility.FileSystems;
using Privobex.Diagnostics;
using Privobex.IO;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Executions.FeedDownloaders;
using Privobex.AlreFen.Feeds.Universal.JsonModels;
using Privobex.UPack.Packaging;
using static Privobex.AlreFen.Data.DB;

namespace Privobex.AlreFen.Feeds.Universal;

public sealed class UPackFeed : StandardCanonicalPackageFeed<UniversalFeedPackageVersions_Extended, SemanticVersion2, UPackManifest, IUniversalPackage, UPackConnector>,
    ILegacyImportableFeed,
    IStandardCanonicalRepackageFeed
{
    public UPackFeed(Privobex.AlreFen.Data.Tables.Feeds f, Context externalDbContext = null)
        : base(f, externalDbContext)
    {
    }

    public override IEnumerable<string> PackageFileExtensions => new[] {".upack"};
    public override string PUrlPackageType => "upack";
    public override bool SupportsPackageFileAccess => true;
    public override bool SupportsVulnerabilities => false;
    public override bool SupportsLicenses => false;
    public override bool SupportsUnlisting => true;

    public override Type FeedDownloadExecutionType => typeof(UpackFeedDownloadExecution);

    public override string DefaultRootStoragePath => AlreFenConfig.Storage.AlreFenPackagesLibrary;
    protected override bool HasMultipleFilesPerPackage => false;

    protected override PackageFileArchiveType ArchiveType => PackageFileArchiveType.Zip;

    /// <summary>
    /// Casts the base config; this only holds because CreateFeedConfig below forces the config to
    /// UniversalFeedConfig.
    /// </summary>
    public UniversalFeedConfig FeedConfig => (UniversalFeedConfig)base.FeedConfig;

    private protected override FeedConfig CreateFeedConfig(Data.Tables.Feeds f) => base.CreateFeedConfig(f).EnsureType<UniversalFeedConfig>();

    /// <summary>
    /// The "as" cast yields null when the feed exists but is of another type.
    /// </summary>
    public static UPackFeed GetUniversalFeed(FeedId feedId) => Feed.GetFeed(feedId) as UPackFeed;

    protected override IUniversalPackage GetLocalPackage(UniversalFeedPackageVersions_Extended row) => new LocalUniversalPackage(row);

    /// <summary>
    /// Example: group "acme/tools", name "app", version "1.2.0" gives
    /// "acme/tools/app/app-1.2.0.upack"; a null or whitespace-only group gives
    /// "app/app-1.2.0.upack". The ".constructed" cache path is derived from this, so changing it
    /// orphans cached files.
    /// </summary>
    protected override string GetStoragePath(PackageVersionId purl)
    {
        // regardless of FeedConfig, don't use version subfolders for universal feeds as they aren't required for UPack to work

        if (string.IsNullOrWhiteSpace(purl.Name.Group))
            return string.Join("/", purl.Name.Name, purl.Name.Name + "-" + purl.Version + ".upack");
        else
            return string.Join("/", purl.Name.Group, purl.Name.Name, purl.Name.Name + "-" + purl.Version + ".upack");
    }

    protected override Task AfterPackageIndexedAsync(Context db, int packageNameId, int packageVersionId, UPackManifest manifest, PackageInstallContext context, CancellationToken cancellationToken)
    {
        // The flag is true only when the manifest lists at least one content item; a null manifest
        // or null Contents makes the lifted comparison false.
        return db.Universal_CreateOrUpdatePackageVersionAsync(this.FeedId, packageVersionId, manifest?.Contents?.Count > 0, null);
    }

    public override async Task DeletePackageAsync(PackageVersionId purl, bool purged = false, Context db = null, CancellationToken cancellationToken = default)
    {
        // delete cached constructed virtual package

        string constructedPackage = this.GetStoragePath(purl) + ".constructed";
        if (await FileSystem.FileExistsAsync(constructedPackage).ConfigureAwait(false))
            await FileSystem.DeleteFileAsync(constructedPackage, cancellationToken).ConfigureAwait(false);

        await base.DeletePackageAsync(purl, purged, db, cancellationToken).ConfigureAwait(false);
    }

    public override Task<Stream> OpenLocalPackageAsync(IUniversalPackage package, OpenPackageOptions options = OpenPackageOptions.Default, CancellationToken cancellationToken = default)
    {
        // Virtual packages are assembled on open unless NoVirtual is set; assembly passes
        // NoVirtual when reading its source packages so a source never triggers its own assembly.
        if (package is LocalUniversalPackage localPackage && localPackage.PackageState == FeedPackageState.Virtual && !options.HasFlag(OpenPackageOptions.NoVirtual))
            return this.OpenLocalVirtualPackageAsync(localPackage, options, cancellationToken);

        return base.OpenLocalPackageAsync(package, options, cancellationToken);
    }

    public async IAsyncEnumerable<IUniversalPackage> GetVersionsAsync(string groupName, string packageName, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Fetches every matching version in one query, then yields each row wrapped as a local
        // package.
        foreach (var row in await DB.Universal_GetPackageVersionsAsync(this.FeedId, groupName, packageName, null).ConfigureAwait(false))
            yield return new LocalUniversalPackage(row);
    }

    private async Task<Stream> OpenLocalVirtualPackageAsync(LocalUniversalPackage localPackage, OpenPackageOptions options, CancellationToken cancellationToken)
    {
        var dbPackage = localPackage.Row;
        var metadata = localPackage.Manifest;

        string storagePath = this.GetStoragePath(localPackage.PUrl);
        string constructedStoragePath = storagePath + ".constructed";
        // The cache is reused only when caching is enabled, the file exists and it was built no
        // earlier than the version was published; a later publish makes the cached archive stale
        // and forces a rebuild.
        if (this.FeedConfig.CacheConstructedVirtualPackages
            && dbPackage.Constructed_Date >= dbPackage.Published_Date
            && await FileSystem.FileExistsAsync(constructedStoragePath, cancellationToken).ConfigureAwait(false))
        {
            return await FileSystem.OpenReadAsync(constructedStoragePath, cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        // The archive is built into a temporary stream that the caller takes ownership of on
        // success.
        var tempStream = new TemporaryStream();
        try
        {
            await AssembleVirtualPackage(tempStream).ConfigureAwait(false);
            // Assembly leaves the stream at its end; rewinding lets both the cache copy and the
            // caller read from the start.
            tempStream.Position = 0;
        }
        catch (Exception ex)
        {
            tempStream.Dispose();
            // Any failure, including a missing source package, a bad manifest or an HTTP error,
            // surfaces as InvalidPackageException.
            throw new InvalidPackageException("An error occurred while assembling virtual package: " + ex.Message, ex);
        }

        if (this.FeedConfig.CacheConstructedVirtualPackages)
        {
            // Caching is best effort: a write or database failure deletes the partial file,
            // ignores any error from that delete, and still returns the assembled package.
            try
            {
                using (var cachedStream = await FileSystem.CreateFileAsync(constructedStoragePath, FileAccessHints.RandomAccess, cancellationToken).ConfigureAwait(false))
                {
                    await tempStream.CopyToAsync(cachedStream, cancellationToken).ConfigureAwait(false);
                    // The constructed date is recorded only after the copy finished, so the
                    // freshness check above never trusts an incomplete file.
                    await DB.Universal_SetConstructedAsync(dbPackage.Feed_Id, dbPackage.PackageVersion_Id, DateTime.UtcNow).ConfigureAwait(false);
                }
            }
            catch
            {
                try
                {
                    await FileSystem.DeleteFileAsync(constructedStoragePath).ConfigureAwait(false);
                }
                catch
                {
                }
            }

            // The copy consumed the stream, so it is rewound again before being returned.
            tempStream.Position = 0;
        }

        return tempStream;

        async Task AssembleVirtualPackage(Stream outputStream)
        {
            // Case-insensitive set of entry paths already written; the first source to claim a
            // path keeps it and later ones skip it. Because both lists are walked in reverse, the
            // last-listed item wins a conflict: with Contents [A, B] both providing
            // package/readme.txt, B runs first and its file is kept.
            var addedContent = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // leaveOpen keeps the temporary stream usable after the archive is disposed, and that
            // disposal at the end of this function writes the central directory before the stream
            // is rewound.
            using var destZip = new ZipArchive(outputStream, ZipArchiveMode.Create, leaveOpen: true);

#pragma warning disable IDISP007 // avoid stream in loop
            // upack.json is written first and claimed in the set, so no source package can supply
            // another one.
            using (var packageJson = destZip.CreateEntry("upack.json").Open())
            {
                // A manifest that is not a JSON object makes this cast throw, which the caller
                // wraps as InvalidPackageException.
                var manifestNode = (System.Text.Json.Nodes.JsonObject)System.Text.Json.Nodes.JsonNode.Parse(localPackage.Row.Manifest_Bytes);
                // The virtual-only lists are removed so the output reads as an ordinary package.
                manifestNode.Remove("contents");
                manifestNode.Remove("metaContents");
                // Group, name and version are filled in from the package identity only when the
                // manifest lacks them; existing values are kept.
                if (!manifestNode.ContainsKey("group") && localPackage.PUrl.Name.Group != null)
                    manifestNode["group"] = localPackage.PUrl.Name.Group;
                if (!manifestNode.ContainsKey("name"))
                    manifestNode["name"] = localPackage.PUrl.Name.Name;
                if (!manifestNode.ContainsKey("version"))
                    manifestNode["version"] = localPackage.Version.OriginalString;

                using (var writer = new System.Text.Json.Utf8JsonWriter(packageJson))
                {
                    manifestNode.WriteTo(writer);
                    addedContent.Add("upack.json");
                }
            }
#pragma warning restore IDISP007

            // reverse so that "package" content will be merged after "library" content
            foreach (var content in metadata.Contents?.AsEnumerable()?.Reverse() ?? Array.Empty<VPackContentData>())
                await ApplySourceContent(content, "package/").ConfigureAwait(false);

            // reverse so that "metapackage" content will be merged after "metalibrary" content
            foreach (var content in metadata.MetaContents?.AsEnumerable()?.Reverse() ?? Array.Empty<VPackContentData>())
                await ApplySourceContent(content, string.Empty).ConfigureAwait(false);

            async Task ApplySourceContent(VPackContentData content, string defaultRoot)
            {
                // Example: defaultRoot "package/" and VirtualPath "/lib/x" give "package/lib/x"; a
                // null VirtualPath gives "package". For meta content with no VirtualPath the
                // target is empty, so entries land at the archive root.
                var targetPath = (defaultRoot + content.VirtualPath?.TrimStart('/', '\\')).Trim('/');

                if (content.Source is VPackContentPackageSourceData packageSource)
                {
                    // With no PackagePath, meta content copies the whole source archive; its
                    // upack.json is skipped because that path is already claimed.
                    var sourceRoot = (packageSource.PackagePath ?? defaultRoot).Replace('\\', '/');

                    var sourcePackageId = new PackageVersionId(
                        new PackageNameId(FeedType.Universal, packageSource.Name, packageSource.Group),
                        packageSource.Version
                    );

                    // A missing source package throws, which fails the whole assembly rather than
                    // producing a partial archive.
                    var sourcePackage = await this.GetPackageAsync(sourcePackageId, false, cancellationToken).ConfigureAwait(false)
                        ?? throw new InvalidOperationException($"Source package ({packageSource}) not found.");

                    // The source file is read through a 64 KB buffer while its zip entries are
                    // enumerated.
                    using (var sourceFileStream = await this.OpenLocalPackageAsync(sourcePackage, OpenPackageOptions.NoVirtual, cancellationToken).ConfigureAwait(false)
                        ?? throw new InvalidOperationException($"Source package file ({packageSource}) not found."))
                    using (var bufferedSourceStream = new BufferedStream(sourceFileStream, 64 * 1024))
                    using (var sourceZip = new ZipArchive(bufferedSourceStream, ZipArchiveMode.Read))
                    {
                        foreach (var sourceEntry in sourceZip.Entries)
                        {
                            // An entry must be strictly longer than the root, so the root
                            // directory entry itself is skipped. Example: root "package/" and
                            // entry "package/bin/a.dll" give "bin/a.dll", which becomes
                            // "package/tools/bin/a.dll" when targetPath is "package/tools".
                            if (sourceEntry.FullName.Length > sourceRoot.Length
                                && sourceEntry.FullName.Replace('\\', '/').StartsWith(sourceRoot))
                            {
                                // Substring uses the original name, which works because replacing
                                // slashes does not change its length.
                                string relativePath = sourceEntry.FullName.Substring(sourceRoot.Length).TrimStart('/', '\\');
                                if (!string.IsNullOrEmpty(targetPath))
                                    relativePath = targetPath + "/" + relativePath;

                                // Backslashes are normalized before the duplicate check, so "a\b"
                                // and "a/b" count as the same path.
                                relativePath = relativePath.Replace('\\', '/');

                                if (addedContent.Add(relativePath))
                                {
                                    var destEntry = destZip.CreateEntry(relativePath, CompressionLevel.Fastest);
                                    // The source timestamp is kept on the copied entry.
                                    destEntry.LastWriteTime = sourceEntry.LastWriteTime;
                                    // Zero-length entries, such as directories and empty files,
                                    // get only the entry header with no data copied.
                                    if (sourceEntry.Length > 0)
                                    {
                                        using (Stream sourceStream = sourceEntry.Open())
                                        using (Stream destStream = destEntry.Open())
                                            sourceStream.CopyTo(destStream);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (content.Source is VPackContentFileSourceData fileSource)
                {
                    string url = fileSource.Url.TrimEnd('/', '\\');
                    int filenameStart = url.LastIndexOf('/') + 1;
                    if (filenameStart <= 0)
                        throw new InvalidOperationException("Expected a / in the url argument \"" + url + "\".");

                    string filename = url.Substring(filenameStart, url.Length - filenameStart);
                    if (string.IsNullOrEmpty(filename))
                        throw new InvalidOperationException("Expected a filename in the url argument \"" + url + "\".");

                    var entryFilePath = string.IsNullOrEmpty(targetPath) ? filename : targetPath + "/" + filename;
                    // The file is downloaded only when its path is not already taken.
                    if (addedContent.Add(entryFilePath))
                    {
                        using (var sourceStream = await this.CreateFileSourceStreamAsync(fileSource, cancellationToken).ConfigureAwait(false))
                        using (var destStream = destZip.CreateEntry(entryFilePath).Open())
                            sourceStream.CopyTo(destStream);
                    }
                }
            }
        }
    }

    private async Task<Stream> CreateFileSourceStreamAsync(VPackContentFileSourceData fileSource, CancellationToken cancellationToken)
    {
        // CreateHttp throws for schemes other than http and https, and that error fails assembly
        // like any other.
        var request = HttpWebRequest.CreateHttp(fileSource.Url);
        // Every file download carries the X-NoVirtualPackages header, and streaming is left
        // unbuffered so large files are not held in memory.
        request.Headers.Add("X-NoVirtualPackages", "true");
        request.AllowReadStreamBuffering = false;

        var response = await request.GetResponseAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Ownership of the response passes to the returned stream; the response is disposed
            // here only if the stream cannot be obtained.
            return response.GetResponseStream();
        }
        catch
        {
            response.Dispose();
            throw;
        }
    }

    async Task ILegacyImportableFeed.ImportLegacyPackageDataAsync(ImportLegacyPackageDataContext context, CancellationToken cancellationToken)
    {
        // Legacy versions and packages arrive as separate sets and are joined on package id to
        // flatten each version with its group and name.
        var packageVersions = await DB.Legacy_GetUniversalPackagesAsync(this.FeedId).ConfigureAwait(false);

        await this.ImportLegacyPackageDataAsync(
            context,
            packageVersions.AlreFenPackageVersions.Join(
                packageVersions.AlreFenPackages,
                v => v.AlreFenPackage_Id,
                p => p.AlreFenPackage_Id,
                (v, p) => (
                    Group_Name: p.Group_Name,
                    Package_Name: p.Package_Name,
                    Cached_Indicator: v.Cached_Indicator,
                    Constructed_Date: v.Constructed_Date,
                    Download_Count: v.Download_Count,
                    Listed_Indicator: v.Listed_Indicator,
                    PackageHash_Bytes: v.PackageHash_Bytes,
                    PackageMetadata_Bytes: v.PackageMetadata_Bytes,
                    Package_Size: v.Package_Size,
                    Published_Date: v.Published_Date,
                    Version_Text: v.Version_Text,
                    Virtual_Indicator: v.Virtual_Indicator
                )
            ),
            async old =>
            {
                // Parsing fails for version text that is not a valid semantic version, which
                // aborts the import of that row.
                var ver = PackageVersion<SemanticVersion2>.Parse(old.Version_Text);
                var id = new PackageVersionId(new PackageNameId(FeedType.Universal, old.Package_Name, old.Group_Name), old.Version_Text);
                if (context.VerboseLogging)
                    this.LogInformation($"Importing {id}...");

                // The single legacy hash is stored in the SHA-1 slot, other hashes and the last
                // download date are left null, and the virtual flag and constructed date carry
                // over.
                int? newPackageId = await this.Db.Universal_ImportPackageVersionAsync(
                        this.FeedId,
                        id.Name.Type,
                        id.Name.Group,
                        id.Name.Name,
                        old.Version_Text,
                        (string)id.Qualifier,
                        old.Published_Date,
                        old.Package_Size,
                        old.Download_Count,
                        LastDownloaded_Date: null,
                        Cached_Indicator: old.Cached_Indicator,
                        Listed_Indicator: old.Listed_Indicator,
                        Manifest_Bytes: old.PackageMetadata_Bytes,
                        Hash_MD5_Bytes: null,
                        Hash_SHA1_Bytes: old.PackageHash_Bytes,
                        Hash_SHA256_Bytes: null,
                        Hash_SHA512_Bytes: null,
                        Virtual_Indicator: old.Virtual_Indicator,
                        Constructed_Date: old.Constructed_Date
                    )
                    .ConfigureAwait(false);

                // Value throws if the import call returned no id.
                return (PackageVersionId: newPackageId.Value, Version: ver, DownloadCount: (long)old.Download_Count);
            },
            cancellationToken
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// Rewrites upack.json inside the new package stream in place, setting the version and
    /// appending one history entry; the stream is left rewound for the caller.
    /// </summary>
    void IStandardCanonicalRepackageFeed.AddRepackageHistory(PackageVersionId original, TemporaryStream newPackageStream, string newVersion, string repackagedBy, string comments)
    {
        using (var zip = new ZipArchive(newPackageStream, ZipArchiveMode.Update, leaveOpen: true))
        {
            var manifestEntry = zip.GetEntry("upack.json") ?? throw new InvalidPackageException("upack.json not found");
            using (var manifestStream = manifestEntry.Open())
            {
                // Invalid JSON throws from Parse, while valid JSON that is not an object throws
                // the InvalidPackageException here.
                if (System.Text.Json.Nodes.JsonNode.Parse(manifestStream) is not System.Text.Json.Nodes.JsonObject manifestJson)
                    throw new InvalidPackageException("Unable to parse upack.json");

                manifestJson["version"] = newVersion.ToString();

                var repackageHistory = new System.Text.Json.Nodes.JsonObject
                {
                    ["id"] = $"{original.Name.Group}/{original.Name.Name}:{original.Version}".TrimStart('/'),
                    ["using"] = ("AlreFen/" + Privobex.SDK.ProductVersion.ToString(3) + " " + repackagedBy).Trim(),
                    ["date"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")
                };

                if (!string.IsNullOrEmpty(comments))
                    repackageHistory["reason"] = comments;

                // A missing history, or a value that is not an array, is replaced by a new array;
                // any earlier non-array value is discarded.
                if (!manifestJson.TryGetPropertyValue("repackageHistory", out var historyNode) || historyNode is not System.Text.Json.Nodes.JsonArray)
                {
                    historyNode = new System.Text.Json.Nodes.JsonArray();
                    manifestJson["repackageHistory"] = historyNode;
                }

                ((System.Text.Json.Nodes.JsonArray)historyNode).Add(repackageHistory);

                // The entry is truncated before writing so a shorter document leaves no trailing
                // bytes from the old one.
                manifestStream.Position = 0;
                manifestStream.SetLength(0);

                using (var writer = new System.Text.Json.Utf8JsonWriter(manifestStream))
                {
                    manifestJson.WriteTo(writer);
                }
            }
        }

        // Disposing the archive above commits the changes; rewinding lets the caller read the
        // package from the start.
        newPackageStream.Position = 0;
    }

    /// <summary>
    /// Wraps a database row, exposing its parsed manifest, virtual state, dependencies and
    /// repackage history to the feed base and UI.
    /// </summary>
    private sealed class LocalUniversalPackage : StandardLocalPackageMetadata, IUniversalPackage
    {
        public LocalUniversalPackage(UniversalFeedPackageVersions_Extended row)
            : base(row)
        {
        }

        UPackJsonData IUniversalPackage.UPackMetadata => this.Manifest;
        /// <summary>
        /// Falls back to the full description when no short description is set.
        /// </summary>
        public override string Summary => this.Manifest.ShortDescription ?? this.Manifest.Description;
        public override string IconUrl => this.Manifest.Icon;
        public override FeedPackageState PackageState
        {
            get
            {
                // The row's virtual flag takes precedence over whatever state the base derives,
                // which is what routes opening through assembly.
                if (this.Row.Virtual_Indicator)
                    return FeedPackageState.Virtual;

                return base.PackageState;
            }
        }

        /// <summary>
        /// All manifest dependencies are shown as one group named "Dependencies".
        /// </summary>
        IReadOnlyCollection<BrowsablePackageDependencyGroup> IStandardCanonicalPackageMetadata.DependencyGroups => new[]
        {
            new BrowsablePackageDependencyGroup("Dependencies", this.Manifest.GetParsedDependencies().Select(d => new Dependency(d)))
        };

        ValueTask<IReadOnlyCollection<RepackageHistory>> IStandardCanonicalPackageMetadata.GetRepackageHistoryAsync(CancellationToken cancellationToken)
        {
            // History entries that do not convert are dropped; a missing history gives an empty
            // list.
            if (this.Manifest.RepackageHistory != null)
                return new ValueTask<IReadOnlyCollection<RepackageHistory>>(this.Manifest.RepackageHistory.Select(r => r.ToRepackageHistory()).Where(r => r != null).ToList());
            else
                return new ValueTask<IReadOnlyCollection<RepackageHistory>>(Array.Empty<RepackageHistory>());
        }

        private sealed class Dependency : BrowsablePackageDependency
        {
            private readonly Privobex.UPack.UniversalPackageDependency dep;

            public Dependency(Privobex.UPack.UniversalPackageDependency dep)
            {
                this.dep = dep;
            }

            public override string DisplayName => this.dep.Name;
            public override string DisplayVersion => this.dep.VersionRange.ToString();
            public override BrowsablePackageId LinkedPackage
            {
                get
                {
                    var range = this.dep.VersionRange;
                    // Links to the upper bound when present, otherwise the lower: [1.0.0,2.0.0]
                    // links to 2.0.0, and a range with neither bound links nowhere.
                    var linkedVersion = range.UpperBound ?? range.LowerBound;
                    if (linkedVersion != null)
                        return new BrowsablePackageId(this.dep.Group, this.dep.Name, PackageVersion<SemanticVersion2>.Parse(linkedVersion.ToString()));

                    return null;
                }
            }
        }
    }
}
