/*
 * Implements the npm package feed on top of the standard canonical feed base. It stores each
 * version as a single tgz file per normalized version and checks npm naming (lowercase names,
 * '@'-prefixed lowercase scope). It keeps dist-tags, merging local database tags with tags
 * reported by connectors. Feed replication carries tags as pseudo-packages whose FileType is
 * "tag": a tag is listed, fetched as a UTF-8 stream of its target version, installed by reading
 * that stream back, and deleted by clearing its version. It also supports repackaging stored tgz
 * files and importing legacy npm tables, with tags written only after every version row is in.
 */
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.IO;
using Privobex.Extensibility.FileSystems;
using Privobex.IO;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Executions.FeedDownloaders;

namespace Privobex.AlreFen.Feeds.Npm;

public sealed class NpmFeed : StandardCanonicalPackageFeed<FeedPackageVersions_Extended, SemanticVersion2, NpmPackageManifest, INpmPackage, NpmConnector>, IRepackageFeed, IPackageReplicationFeed, ILegacyImportableFeed
{
    /// <summary>
    /// The 26 ASCII capitals 'A' through 'Z' (65 is 'A'), used by IsPackageNameValid to spot names
    /// that npm rejects.
    /// </summary>
    private static readonly SearchValues<char> UppercaseLetters = SearchValues.Create(Enumerable.Range(0, 26).Select(c => (char)(c + 65)).ToArray());

    public NpmFeed(Data.Tables.Feeds f, DB.Context? externalDbContext = null) : base(f, externalDbContext)
    {
    }

    public override IEnumerable<string> PackageFileExtensions => [".tgz", ".tar.gz"];
    public override string PUrlPackageType => "npm";
    public override bool SupportsPackageFileAccess => true;
    public override string DefaultRootStoragePath => AlreFenConfig.Storage.NpmPackagesLibrary;
    public override bool SupportsUsage => false;
    public override bool SupportsDeprecation => true;
    public override bool IsDevFeedType => true;
    public override bool SupportsVerification => true;
    public override Type FeedDownloadExecutionType => typeof(NpmFeedDownloadExecution);

    /// <summary>
    /// The cast holds because CreateFeedConfig passes the base config through
    /// EnsureType&lt;NpmFeedConfig&gt;.
    /// </summary>
    public NpmFeedConfig FeedConfig => (NpmFeedConfig)base.FeedConfig;

    protected override PackageFileArchiveType ArchiveType => PackageFileArchiveType.Tgz;
    protected override bool HasMultipleFilesPerPackage { get; } = false;
    /// <summary>
    /// Returns null when no feed row matches the id; otherwise wraps the row without checking its
    /// feed type.
    /// </summary>
    public static NpmFeed? GetNpmFeed(int feedId)
    {
        var f = DB.Feeds_GetFeed(feedId);
        if (f == null)
            return null;

        return new NpmFeed(f);
    }
    /// <summary>
    /// Same as the id overload, but looks the feed row up by name.
    /// </summary>
    public static NpmFeed? GetNpmFeed(string feedName)
    {
        var f = DB.Feeds_GetFeed(Feed_Name: feedName);
        if (f == null)
            return null;

        return new NpmFeed(f);
    }

    /// <summary>
    /// Builds the tag map from the local database first, then layers each connector on top in
    /// order. With includeConnectors false, only database tags are returned. Tag versions are
    /// parsed with PackageVersion&lt;SemanticVersion2&gt;.Parse, so an unparsable stored version
    /// throws.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, PackageVersion<SemanticVersion2>>> GetPackageTagsAsync(PackageNameId packageName, bool includeConnectors = true, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(packageName);

        var tags = new Dictionary<string, PackageVersion<SemanticVersion2>>();

        int feedId = this.FeedId;
        // The package name is resolved to its database id first, creating it if needed, before
        // tags are queried for this feed.
        var dbTags = await DB.Npm_GetPackageTagsAsync(feedId, (await packageName.EnsureDatabaseIdAsync().ConfigureAwait(false)).Id, DoNotIncludeCached_Indicator: false);
        foreach (var dbTag in dbTags)
            tags[dbTag.Tag_Name] = PackageVersion<SemanticVersion2>.Parse(dbTag.Tag_Version);

        if (includeConnectors)
        {
            foreach (var connector in this.Connectors)
            {
                // Any connector failure except cancellation is logged and skipped, so one
                // unreachable upstream does not lose tags from the database or from the other
                // connectors.
                try
                {
                    var remoteTags = await connector.GetPackageTagsAsync(packageName, cancellationToken).ConfigureAwait(false);
                    foreach (var remoteTag in remoteTags)
                    {
                        // A remote tag wins only if the tag is new or points to a higher version.
                        // Example: local latest=1.2.0 and connector latest=1.3.0 gives 1.3.0; a
                        // connector latest=1.1.0 leaves 1.2.0. Later connectors compare against
                        // the already merged value.
                        if (!tags.TryGetValue(remoteTag.Key, out var existing) || existing < remoteTag.Value)
                            tags[remoteTag.Key] = remoteTag.Value;
                    }
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    this.LogWarning($"Failed to fetch package tags for {packageName.ToReadableName()} from {connector.ConnectorName}.");
                }
            }
        }

        return tags;
    }

    protected override INpmPackage GetLocalPackage(FeedPackageVersions_Extended row) => new LocalPackage(row);
    protected override string GetStoragePath(PackageVersionId purl)
    {
        // The path is the npm id's string, then the normalized version, then package.tgz. Versions
        // that normalize to the same string therefore share one file. Legacy import and
        // repackaging also rely on this path.
        return new NpmPackageId(purl.Name.Name, purl.Name.Group) + "/" + PackageVersion<SemanticVersion2>.Parse(purl.Version).ToNormalizedUniqueString() + "/package.tgz";
    }
    protected override void TranslateToAlreFen2022(Packages_FeedSync p, FeedPackageVersions_Extended? versionRow)
    {
        //030: Removed leading @
        p.Group_Name = p.Group_Name?.TrimStart('@');

        // The hash is null when no version row is given.
        p.Package_Hash = versionRow?.Hash_SHA1_Bytes;
    }
    protected override ReplicationPackageId TranslateFromAlreFen2022(ReplicationPackageId packageId)
    {
        if (packageId.Group == null)
            return packageId;

        if (packageId.Group == string.Empty)
            return new ReplicationPackageId(null, packageId.Name!, packageId.Version, null);

        return new ReplicationPackageId("@" + packageId.Group, packageId.Name!, packageId.Version, null);
    }
    /// <summary>
    /// After the base packages, remotes newer than version 22 also receive every tag row as a "tag"
    /// entry. Version_Text holds the tag name, not a version, and there is no hash. Older remotes
    /// get packages only.
    /// </summary>
    protected override async IAsyncEnumerable<Packages_FeedSync> GetReplicationPackagesAsync(FeedSyncContext context, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var item in base.GetReplicationPackagesAsync(context, cancellationToken).ConfigureAwait(false))
        {
            yield return item;
        }

        if (!context.IsRemoteVersion22OrLower)
        {
            var tags = this.Db.Npm_GetPackageTags(Feed_Id: this.FeedId, PackageName_Id: null, Deleted_Indicator: true, DoNotIncludeCached_Indicator: false);

            foreach (var tag in tags)
            {
                yield return new Packages_FeedSync
                {
                    Feed_Id = tag.Feed_Id,
                    Group_Name = tag.PackageGroup_Name,
                    Package_Name = tag.Package_Name,
                    Version_Text = tag.Tag_Name,
                    File_Type = "tag",
                    Updated_Date = tag.Modified_Date,
                    Package_Hash = null
                };
            }
        }
    }
    /// <summary>
    /// Mirrors GetReplicationPackagesAsync for deletions. Only tag rows with a Deleted_Date are
    /// yielded, and that date is sent as Updated_Date.
    /// </summary>
    protected override async IAsyncEnumerable<Packages_FeedSync> GetReplicationPackageDeletesAsync(FeedSyncContext context, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await foreach (var item in base.GetReplicationPackageDeletesAsync(context, cancellationToken).ConfigureAwait(false))
        {
            yield return item;
        }

        if (!context.IsRemoteVersion22OrLower)
        {
            var tags = this.Db.Npm_GetPackageTags(Feed_Id: this.FeedId, PackageName_Id: null, Deleted_Indicator: true, DoNotIncludeCached_Indicator: true);

            foreach (var tag in tags)
            {
                if (tag.Deleted_Date.HasValue)
                {
                    yield return new Packages_FeedSync
                    {
                        Feed_Id = tag.Feed_Id,
                        Group_Name = tag.PackageGroup_Name,
                        Package_Name = tag.Package_Name,
                        Version_Text = tag.Tag_Name,
                        File_Type = "tag",
                        Updated_Date = tag.Deleted_Date.GetValueOrDefault(),
                        Package_Hash = null
                    };
                }
            }
        }
    }
    /// <summary>
    /// For a tag entry, packageId.Version is the tag name. The tag is matched case-insensitively,
    /// and its target version is returned as a UTF-8 stream, which InstallReplicationPackageAsync
    /// reads back. Returns null if the name id or tag is not found.
    /// </summary>
    protected override async Task<FeedSyncPackageInfo?> GetReplicationPackageAsync(ReplicationPackageId packageId, FeedSyncContext context, CancellationToken cancellationToken)
    {
        if (packageId.FileType == "tag")
        {
            // An empty group is turned into null so unscoped packages resolve to the same name id
            // as elsewhere.
            var packageNameId = await this.Db.PackageNameIds_GetOrCreatePackageNameIdAsync("npm", packageId.Group.NullIf(string.Empty), packageId.Name!).ConfigureAwait(false);
            if (packageNameId == null)
                return null;

            var tag = (await this.Db.Npm_GetPackageTagsAsync(this.FeedId, packageNameId, Deleted_Indicator: true, DoNotIncludeCached_Indicator: false).ConfigureAwait(false)).FirstOrDefault(t => t.Tag_Name.Equals(packageId.Version!, StringComparison.OrdinalIgnoreCase));
            if (tag == null)
                return null;

            return new FeedSyncPackageInfo(packageId, new MemoryStream(PrivobexLib.UTF8Encoding.GetBytes(tag.Tag_Version)), tag.Modified_Date);
        }

        return await base.GetReplicationPackageAsync(packageId, context, cancellationToken).ConfigureAwait(false);
    }
    /// <summary>
    /// Tag entries are installed by reading the target version text back from the stream and
    /// setting the tag inside its own ReadCommitted transaction. All other entries go to the base
    /// install.
    /// </summary>
    protected override async Task InstallReplicationPackageAsync(FeedSyncPackageInfo package, FeedSyncContext context, CancellationToken cancellationToken)
    {
        if (package.PackageId.FileType == "tag")
        {
            var id = package.PackageId;
            using (var reader = new StreamReader(package.PackageStream, PrivobexLib.UTF8Encoding))
            {
                var tagVersion = await reader.ReadToEndAsync().ConfigureAwait(false);
                using var db = new DB.Context();
                await db.BeginTransactionAsync(System.Data.IsolationLevel.ReadCommitted, cancellationToken).ConfigureAwait(false);
                var packageNameId = await db.PackageNameIds_GetOrCreatePackageNameIdAsync("npm", id.Group.NullIf(string.Empty), id.Name!).ConfigureAwait(false);

                if (packageNameId == null)
                {
                    // Returns without committing; the using block disposes the context with the
                    // transaction open.
                    this.LogWarning($"Replication: Cannot create tag {new NpmPackageId(id.Name!, id.Group)} {id.Version} => {tagVersion} because the package does not exist.");
                    return;
                }

                // The publish date from the replicated entry becomes the tag's date.
                await db.Npm_SetTagVersionAsync(this.FeedId, packageNameId, id.Version!, tagVersion, package.PublishDate).ConfigureAwait(false);

                await db.CommitTransactionAsync(cancellationToken).ConfigureAwait(false);
            }

            return;
        }

        await base.InstallReplicationPackageAsync(package, context, cancellationToken).ConfigureAwait(false);
    }
    /// <summary>
    /// Deleting a tag entry sets its version to null on this feed; other file types fall through to
    /// the base delete.
    /// </summary>
    protected override async Task DeleteReplicationPackageAsync(ReplicationPackageId packageId, FeedSyncContext context, CancellationToken cancellationToken)
    {
        if (packageId.FileType == "tag")
        {
            var packageNameId = await new PackageNameId(FeedType.Npm, packageId.Name!, packageId.Group).EnsureDatabaseIdAsync(this.Db).ConfigureAwait(false);

            await this.Db.Npm_SetTagVersionAsync(this.FeedId, packageNameId.Id, packageId.Version!, null).ConfigureAwait(false);
        }
        else
        {
            await base.DeleteReplicationPackageAsync(packageId, context, cancellationToken).ConfigureAwait(false);
        }
    }

    protected override bool IsPackageNameValid(PackageVersionId purl, [NotNullWhen(false)] out PackageVersionId? correctedPurl)
    {
        if (purl.Name.Group.AsSpan().ContainsAny(UppercaseLetters)
            || purl.Name.Name.AsSpan().ContainsAny(UppercaseLetters)
            || purl.Name.Group != null && !purl.Name.Group.StartsWith('@'))
        {
            var group = purl.Name.Group;
            if (group != null)
                group = "@" + group.ToLowerInvariant().TrimStart('@');
            correctedPurl = new PackageVersionId(new PackageNameId(purl.Name.Type, purl.Name.Name.ToLowerInvariant(), group), purl.Version, purl.Qualifier);
            return false;
        }

        correctedPurl = null;
        return true;
    }

    private protected override FeedConfig CreateFeedConfig(Data.Tables.Feeds f) => base.CreateFeedConfig(f).EnsureType<NpmFeedConfig>();

    /// <summary>
    /// Opens the stored tgz for the original version at the same path GetStoragePath gives, and
    /// throws if it is missing. NpmPackageManifest.Repackage then rewrites the file with the new
    /// version, and the callback adds repackage history with the current time.
    /// </summary>
    async Task<RepackagedOutput> IRepackageFeed.RepackageAsync(RepackageOptions options, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(options);
        options.ValidateArguments();

        using var inStream = await this.FileSystem.OpenReadAsync(
            this.GetStoragePath(new PackageVersionId(new PackageNameId(FeedType.Npm, options.Name, options.Group), options.OriginalVersion)),
            cancellationToken: cancellationToken
        ).ConfigureAwait(false) ?? throw new InvalidOperationException("Package file not found.");
        using var tempStream = new TemporaryStream();

        return new RepackagedOutput(NpmPackageManifest.Repackage(
            inStream,
            options.NewVersion,
            s =>
            {
                RepackMan.WriteRepackageHistory(s, options.Name, options.OriginalVersion, options.RepackagedBy, DateTimeOffset.Now, options.Comments);
            }
        ));
    }

    /// <summary>
    /// Imports legacy npm rows through the base importer, one version at a time. Each version is
    /// joined to its package, and a group join attaches all of that package's tags. Tags are only
    /// collected during the loop and written at the end.
    /// </summary>
    async Task ILegacyImportableFeed.ImportLegacyPackageDataAsync(ImportLegacyPackageDataContext context, CancellationToken cancellationToken)
    {
        var tagsToImport = new List<ImportedTag>();

        var packages = await this.Db.Legacy_GetNpmPackagesAsync(this.FeedId).ConfigureAwait(false);

        await this.ImportLegacyPackageDataAsync(
            context,
            from v in packages.NpmPackageVersions
            join p in packages.NpmPackages on v.Package_Id equals p.Package_Id
            join t in packages.NpmPackageTags on v.Package_Id equals t.Package_Id into tags
            select new
            {
                p.Scope_Name,
                p.Package_Name,
                v.Version_Text,
                v.Published_Date,
                v.Package_Size,
                v.Download_Count,
                v.LastDownloaded_Date,
                v.Cached_Indicator,
                v.PackageJson_Bytes,
                v.PackageHash_Bytes,
                v.SHA512Hash_Bytes,
                tags
            },
            async (old) =>
            {
                // The parsed version is returned to the base importer. Its normalized string
                // becomes the stored version and the storage path segment.
                var ver = PackageVersion<SemanticVersion2>.Parse(old.Version_Text);
                var canonicalVersion = ver.ToNormalizedUniqueString();
                var purl = new PackageVersionId(
                    new PackageNameId(FeedType.Npm, old.Package_Name, old.Scope_Name),
                    canonicalVersion
                );
                if (context.VerboseLogging)
                {
                    this.LogInformation($"Importing {purl}...");
                }

                var nameId = await this.Db.FeedPackageVersions_ImportDataAsync(
                    Feed_Id: this.FeedId,
                    PackageType_Name: purl.Name.Type,
                    PackageGroup_Name: purl.Name.Group,
                    Package_Name: purl.Name.Name,
                    Package_Version: canonicalVersion,
                    Qualifier_Text: purl.Qualifier,
                    Published_Date: old.Published_Date,
                    Package_Size: old.Package_Size,
                    Download_Count: old.Download_Count,
                    LastDownloaded_Date: old.LastDownloaded_Date,
                    Cached_Indicator: old.Cached_Indicator,
                    Listed_Indicator: true,
                    Manifest_Bytes: old.PackageJson_Bytes,
                    Hash_MD5_Bytes: null,
                    Hash_SHA1_Bytes: old.PackageHash_Bytes,
                    Hash_SHA256_Bytes: null,
                    Hash_SHA512_Bytes: old.SHA512Hash_Bytes,
                    FileName_Text: null
                ).ConfigureAwait(false);

                foreach (var t in old.tags)
                {
                    // The tag target is parsed and re-formatted with "U", so it is stored in the
                    // same form used elsewhere for versions.
                    tagsToImport.Add(new ImportedTag(nameId.Value, t.Tag_Name, SemanticVersion2.Parse(t.Tag_Version).ToString("U"), old.Published_Date));
                }

                if (canonicalVersion != old.Version_Text)
                {
                    // bad version, need to move file around...
                    this.LogInformation($"{purl} has build metadata in source version; attempting to correct...");
                    // The legacy file sits under the raw version text, with the scope prefixed by
                    // '@' when present.
                    var oldPath = old.Package_Name + '/' + old.Version_Text + "/package.tgz";
                    if (!string.IsNullOrEmpty(old.Scope_Name))
                        oldPath = '@' + old.Scope_Name + '/' + oldPath;

                    var newPath = this.GetStoragePath(purl);
                    // The copy is skipped when the target already exists, so repeated imports or
                    // an earlier version that normalized to the same path are left alone.
                    if (!await this.FileSystem.FileExistsAsync(newPath).ConfigureAwait(false))
                    {
                        this.LogDebug($"Copying {oldPath} to {newPath}...");

                        await this.FileSystem.CopyFileAsync(
                            oldPath,
                            newPath,
                            false,
                            cancellationToken
                        ).ConfigureAwait(false);
                    }
                    else
                    {
                        this.LogInformation($"Package already exists at {newPath}.");
                    }
                }

                // Gives the base importer the name id, parsed version and download count.
                return (nameId.Value, ver, (long)old.Download_Count);
            },
            cancellationToken
        ).ConfigureAwait(false);

        // write tags in after
        foreach (var tag in tagsToImport)
        {
            // Each queued tag is written only after every version row is imported, so all name ids
            // and target versions are already present.
            await this.Db.Npm_SetTagVersionAsync(
                this.FeedId,
                tag.NameId,
                tag.TagName,
                tag.TagVersion,
                tag.Date
            ).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// One queued tag: package name id, tag name, formatted target version and the version's
    /// publish date.
    /// </summary>
    private sealed record ImportedTag(int NameId, string TagName, string TagVersion, DateTime Date);

    /// <summary>
    /// Exposes a database version row as npm metadata read from its stored package.json data.
    /// </summary>
    private sealed class LocalPackage : StandardLocalPackageMetadata, INpmPackage, IStandardCanonicalPackageMetadata
    {
        public LocalPackage(FeedPackageVersions_Extended row) : base(row) { }

        public JsonElement RawJson => this.Manifest.Data;
        /// <summary>
        /// Summary comes from the manifest's "description" property, or null if it has none.
        /// </summary>
        public override string? Summary => this.Manifest.Data.TryGetProperty("description", out var value) ? value.ToString() : null;

        FormattedText? IStandardCanonicalPackageMetadata.Description
        {
            get
            {
                // The description prefers "readme" as Markdown, then falls back to a non-blank
                // summary as plain text, otherwise null.
                if (this.RawJson.TryGetProperty("readme", out var value))
                    return new FormattedText(value.ToString(), TextFormat.Markdown);
                if (!string.IsNullOrWhiteSpace(this.Summary))
                    return new FormattedText(this.Summary, TextFormat.Text);
                return null;
            }
        }
    }
}
