/*
 * Stores a feed's files and directories in two places: a storage file system holds the bytes, and
 * database records hold the tree of names, parent ids, sizes and four hashes (MD5, SHA1, SHA256
 * and SHA512). Public operations normalize each path with CanonicalizePath, look up or create the
 * record, and then change storage and database together. When versioning is on, replaced or
 * deleted file content is moved into a hidden directory keyed by its SHA256 hash. Zip and tar.gz
 * import/export, drop-path import, retention and verification are built on the same create, list
 * and delete methods. Add, modify and delete operations dispatch an event notification.
 */
using System.Collections.Immutable;
using System.IO.Compression;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Tar;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.Extensibility.FileSystems;
using Privobex.IO;
using Privobex.Net;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using static Privobex.AlreFen.Data.TableTypes;
using Privobex.AlreFen.Extensions.FileSystems;
using Privobex.AlreFen.Notifiers;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.UPack.Packaging;
using Privobex.Web;

namespace Privobex.AlreFen.Feeds.Assets;

public sealed partial class AssetFeed : Feed<AssetConnector>, ISpecializedDropPathFeed, IRetentionFeed<AssetRetentionItem>
{
    /// <summary>
    /// Matches any run of forward or back slashes so that CanonicalizePath can collapse it into one
    /// "/".
    /// </summary>
    private static readonly LazyRegex DuplicateSeparatorRegex = new("[/\\\\]+", RegexOptions.Compiled);

    /// <summary>
    /// Root-level storage directory for archived file versions, where each file is named by its
    /// SHA256 hex string. Verification skips this directory so that archived content is never
    /// indexed as an asset.
    /// </summary>
    private const string OldVersionDirectory = "._alrefen_file_history_";

    /// <summary>
    /// The base constructor gets null as its second argument; no other setup is done here.
    /// </summary>
    public AssetFeed(Privobex.AlreFen.Data.Tables.Feeds f)
        : base(f, null)
    {
    }

    public override bool SupportsVulnerabilities => false;
    public override bool SupportsConnectors => false;
    public override bool SupportsReplication => true;
    public override bool SupportsVerification => true;
    public override bool SupportsLicenses => false;
    public override bool SupportsUsage => false;
    /// <summary>
    /// Derived from the stored config, so this inverts CaseSensitiveMode. It is passed to every
    /// path lookup that respects the feed's case mode.
    /// </summary>
    public bool CaseInsensitiveMode => !this.FeedConfig.CaseSensitiveMode;
    public bool VersioningEnabled => this.FeedConfig.VersioningEnabled;

    public override string PackageTypeName => "File";
    public AssetFeedConfig FeedConfig => (AssetFeedConfig)base.FeedConfig;
    public override string DefaultRootStoragePath => AlreFenConfig.Storage.AssetLibrary;
    /// <summary>
    /// Storage needs to be case-sensitive only when the feed itself is case-sensitive.
    /// </summary>
    protected override bool RequiresCaseSensitiveFileSystem => !this.CaseInsensitiveMode;
    /// <summary>
    /// Retention sees names as case-sensitive whatever the feed's own case mode is.
    /// </summary>
    bool IRetentionFeed.HasCaseSensitivePackageNames => true;

    /// <summary>
    /// Returns null when no feed record exists for the id, instead of throwing.
    /// </summary>
    public static AssetFeed GetAssetFeed(int feedId)
    {
        var f = DB.Feeds_GetFeed(feedId);
        if (f == null)
            return null;

        return new AssetFeed(f);
    }
    /// <summary>
    /// Looks the feed up by name only; the id argument is null. Returns null when there is no
    /// match.
    /// </summary>
    public static AssetFeed GetAssetFeed(string feedName)
    {
        var f = DB.Feeds_GetFeed(null, feedName);
        if (f == null)
            return null;

        return new AssetFeed(f);
    }
    /// <summary>
    /// An empty path after canonicalization (for example "/" or null) means the root, which has no
    /// record, so null is returned. The directory of the returned item is taken from the database's
    /// stored path (Item3), not from the caller's spelling, so in case-insensitive mode the stored
    /// casing is used.
    /// </summary>
    public async Task<AssetItem> GetItemAsync(string fullPath)
    {
        CanonicalizePath(ref fullPath);
        if (string.IsNullOrEmpty(fullPath))
            return null;

        var item = (await DB.Assets_GetItemFromPathAsync(this.FeedId, fullPath, false, this.CaseInsensitiveMode).ConfigureAwait(false)).GetAssetItemFromXml();
        if (item.Item1 == null)
            return null;
        return new AssetItem(item.Item1, PathEx.GetDirectoryName(item.Item3), item.Item2, item.Item4);
    }
    /// <summary>
    /// The feed id is checked because ids are global. An item with this id that belongs to another
    /// feed gives null, just as a missing id does.
    /// </summary>
    public async Task<AssetItem> GetItemAsync(int id)
    {
        var item = (await DB.Assets_GetItemAsync(id).ConfigureAwait(false)).GetAssetItemFromXml();
        if (item.Item1 == null || item.Item1.Feed_Id != this.FeedId)
            return null;
        return new AssetItem(item.Item1, PathEx.GetDirectoryName(item.Item3), item.Item2, item.Item4);
    }
    /// <summary>
    /// Returns an empty sequence when the path does not name an existing directory. See
    /// ListItemsInternalAsync.
    /// </summary>
    public async Task<IEnumerable<AssetItem>> ListItemsAsync(string fullPath, bool recursive = false)
    {
        CanonicalizePath(ref fullPath);
        return await this.ListItemsInternalAsync(DB.Context.Default, fullPath, recursive, false).ConfigureAwait(false);
    }
    /// <summary>
    /// Does nothing for a missing path or a directory. Use DeleteDirectoryAsync for directories.
    /// With versioning on, the content is archived, not removed, and the versioning flag is passed
    /// to the record delete.
    /// </summary>
    public async Task DeleteFileAsync(string fullPath, bool purged = false)
    {
        CanonicalizePath(ref fullPath);
        if (string.IsNullOrEmpty(fullPath))
            throw new ArgumentNullException(nameof(fullPath));

        var item = await this.GetItemAsync(fullPath).ConfigureAwait(false);
        // Use the == false comparison so that a null item (missing) and a directory item both skip
        // the block.
        if (item?.IsDirectory == false)
        {
            if (this.VersioningEnabled)
            {
                await this.ArchiveOldVersionAsync(item).ConfigureAwait(false);
            }
            else
            {
                await this.FileSystem.DeleteFileAsync(item.FullName).ConfigureAwait(false);
            }
            await DB.Assets_DeleteItemAsync(item.Id, this.VersioningEnabled).ConfigureAwait(false);
            // A purge from retention and a normal delete raise different event codes.
            this.SendAssetNotifications(item, purged ? "PKGPGD" : "PKGDEL");
        }
    }
    /// <summary>
    /// Writes a file and upserts its record. Without overwrite, an existing path throws
    /// AssetAlreadyExistsException. With a null source, only metadata changes, and the size and
    /// hashes are kept from the existing record. A given sha1Hash is checked against the SHA1
    /// computed during the copy.
    /// </summary>
    public async Task CreateFileAsync(string fullPath, bool overwrite, Stream source = null, string contentType = null, DateTime? modified = null, DateTime? created = null, IEnumerable<AssetItemMetadataEntry> userMetadata = null, Action<long> reportProgress = null, byte[] sha1Hash = null)
    {
        CanonicalizePath(ref fullPath);
        if (string.IsNullOrEmpty(fullPath))
            throw new ArgumentNullException(nameof(fullPath));

        // Resolved before any write so that the existing record's id, hashes and canonical path
        // are available later.
        var item = (await DB.Assets_GetItemFromPathAsync(this.FeedId, fullPath, false, this.CaseInsensitiveMode).ConfigureAwait(false)).GetAssetItemFromXml();
        var existingItem = item.Item1;
        var canonicalPath = item.Item3;
        if (existingItem != null && !overwrite)
        {
            throw new AssetAlreadyExistsException();
        }

        // With versioning, the current content is archived first, through DeleteFileAsync, before
        // the new bytes overwrite the storage file.
        if (existingItem != null && this.VersioningEnabled)
        {
            await this.DeleteFileAsync(canonicalPath).ConfigureAwait(false);
        }

        // For a new file there is no stored path, so the caller's path gives the parent directory.
        canonicalPath ??= fullPath;
        long? size = null;

        // Parent directories are created in both the database and storage before the file is
        // written. At the root this is null, so the record has no parent id.
        var container = await this.EnsureDirectoryAsync(PathEx.GetDirectoryName(canonicalPath)).ConfigureAwait(false);

        using (var md5 = HashFactory.GetMD5())
        {
            using (var sha1 = HashFactory.GetSHA1())
            {
                using (var sha256 = HashFactory.GetSHA256())
                {
                    using (var sha512 = HashFactory.GetSHA512())
                    {
                        int itemId;
                        if (source != null)
                        {
                            // PositionStream counts the bytes written. After the copy its Position
                            // is the file size, which is correct even when the source stream
                            // cannot report a length.
                            using var target = new PositionStream(await this.FileSystem.CreateFileAsync(fullPath, FileAccessHints.SequentialScan).ConfigureAwait(false));
                            // The content is streamed once, and all four hashes are fed while it
                            // is copied. The file is not read a second time.
                            await MultiHasher.CopyAndComputeHashesAsync(source, target, reportProgress, [md5, sha1, sha256, sha512]).ConfigureAwait(false);
                            size = target.Position;
                        }

                        // On a mismatch, the stored file is removed before throwing, so no record
                        // points at bad content. The old record, if any, is left as it was.
                        if (sha1Hash != null && !AH.Equals(sha1Hash, sha1.Hash))
                        {
                            await this.FileSystem.DeleteFileAsync(fullPath).ConfigureAwait(false);
                            throw new InvalidPackageException("Asset hash validation failed (sha1=" + AH.FormatHex(sha1.Hash, false) + "; expected=" + AH.FormatHex(sha1Hash, false));
                        }

                        // Passing the existing id updates that record in place; a null id creates
                        // a new record. Missing modified or created times default to the current
                        // UTC time.
                        itemId = (await DB.Assets_CreateOrUpdateItemAsync(
                            this.FeedId,
                            PathEx.GetFileName(fullPath),
                            container?.Id,
                            size ?? existingItem?.AssetItem_Size,
                            AH.NullIf(contentType, string.Empty),
                            source != null ? md5.Hash : existingItem?.MD5Hash_Bytes,
                            source != null ? sha1.Hash : existingItem?.SHA1Hash_Bytes,
                            source != null ? sha256.Hash : existingItem?.SHA256Hash_Bytes,
                            source != null ? sha512.Hash : existingItem?.SHA512Hash_Bytes,
                            modified ?? DateTime.UtcNow,
                            created ?? DateTime.UtcNow,
                            false,
                            AssetItem_Id: existingItem?.AssetItem_Id).ConfigureAwait(false)).Value;

                        // User metadata is written only when given. A null value leaves any
                        // existing entries unchanged.
                        if (userMetadata != null)
                        {
                            await DB.Assets_UpdateUserMetadataAsync(itemId, userMetadata, false).ConfigureAwait(false);
                        }
                    }
                }
            }
        }

        // Read back through the path so that the notification carries the stored record, including
        // its database id.
        var newItem = await this.GetItemAsync(fullPath).ConfigureAwait(false);
        this.SendAssetNotifications(newItem, existingItem != null ? "PKGMDF" : "PKGADD");
    }
    /// <summary>
    /// Indexes a file that already exists in storage at fullPath, without writing any bytes. It
    /// hashes the content and creates or updates the record. This lookup always passes false for
    /// the case-insensitive flag, whatever the feed's mode.
    /// </summary>
    public async Task AddExistingFileAsync(string fullPath, string contentType = null)
    {
        CanonicalizePath(ref fullPath);
        if (string.IsNullOrEmpty(fullPath))
            throw new ArgumentNullException(nameof(fullPath));

        var item = (await DB.Assets_GetItemFromPathAsync(this.FeedId, fullPath, false, false).ConfigureAwait(false)).GetAssetItemFromXml();
        var existingItem = item.Item1;

        var container = await this.EnsureDirectoryAsync(PathEx.GetDirectoryName(fullPath)).ConfigureAwait(false);

        using (var md5 = HashFactory.GetMD5())
        {
            using (var sha1 = HashFactory.GetSHA1())
            {
                using (var sha256 = HashFactory.GetSHA256())
                {
                    using (var sha512 = HashFactory.GetSHA512())
                    {
                        // Throws from storage if the file does not exist; no record is written in
                        // that case.
                        using (var stream = await this.FileSystem.OpenReadAsync(fullPath, FileAccessHints.SequentialScan).ConfigureAwait(false))
                        {
                            // The size comes from stream.Length, so the storage stream must be
                            // seekable or report its length.
                            await MultiHasher.ComputeHashesAsync(stream, [md5, sha1, sha256, sha512]).ConfigureAwait(false);

                            _ = (await DB.Assets_CreateOrUpdateItemAsync(
                                this.FeedId,
                                PathEx.GetFileName(fullPath),
                                container?.Id,
                                stream.Length,
                                AH.NullIf(contentType, string.Empty),
                                md5.Hash,
                                sha1.Hash,
                                sha256.Hash,
                                sha512.Hash,
                                DateTime.UtcNow,
                                DateTime.UtcNow,
                                false,
                                AssetItem_Id: existingItem?.AssetItem_Id).ConfigureAwait(false)).Value;
                        }
                    }
                }
            }
        }

        var newItem = await this.GetItemAsync(fullPath).ConfigureAwait(false);
        // Always raises the modified event, even when the record is new.
        this.SendAssetNotifications(newItem, "PKGMDF");
    }
    /// <summary>
    /// Creates any missing ancestors as well. An existing directory is kept, and only its user
    /// metadata is updated.
    /// </summary>
    public Task CreateDirectoryAsync(string fullPath, DateTime? created = null, DateTime? modified = null, IEnumerable<AssetItemMetadataEntry> userMetadata = null)
    {
        return this.EnsureDirectoryAsync(fullPath, created, modified, userMetadata);
    }
    /// <summary>
    /// A missing path or a file path returns without doing anything. A non-empty directory throws
    /// DirectoryNotEmptyException unless recursive is set. Records are removed in a transaction,
    /// and the storage directory is deleted only after the commit.
    /// </summary>
    public async Task DeleteDirectoryAsync(string fullPath, bool recursive)
    {
        CanonicalizePath(ref fullPath);
        if (string.IsNullOrEmpty(fullPath))
            throw new ArgumentNullException(nameof(fullPath));

        var directory = await this.GetItemAsync(fullPath).ConfigureAwait(false);
        if (directory?.IsDirectory != true)
            return;

        using (var db = new DB.Context())
        {
            db.BeginTransaction();
            var children = await db.Assets_GetItemsAsync(this.FeedId, directory.Id, false).ConfigureAwait(false);
            // On the throw, the transaction is disposed without a commit, so no record is deleted.
            if (children.Count > 0)
            {
                if (!recursive)
                    throw new DirectoryNotEmptyException();

                // Descendants are deleted depth first, so each child's subtree is removed before
                // the child, and all of it before the directory's own record.
                await DeleteItemsAsync(children).ConfigureAwait(false);
            }

            await db.Assets_DeleteItemAsync(directory.Id, false).ConfigureAwait(false);
            db.CommitTransaction();

            // This only deletes records. The file contents under the directory are removed later
            // by the recursive storage delete, and they are not archived.
            async Task DeleteItemsAsync(IEnumerable<AssetItems_Extended> items)
            {
                foreach (var item in items)
                {
                    var subItems = await db.Assets_GetItemsAsync(this.FeedId, item.AssetItem_Id, false).ConfigureAwait(false);
                    await DeleteItemsAsync(subItems);

                    // Delete records even for versioned deletes because they're directories
                    await db.Assets_DeleteItemAsync(item.AssetItem_Id, this.VersioningEnabled && !(bool)item.Directory_Indicator).ConfigureAwait(false);
                }
            }
        }

        // The recursive flag is passed on to storage. A non-recursive call gets this far only when
        // the directory had no records.
        await this.FileSystem.DeleteDirectoryAsync(fullPath, recursive).ConfigureAwait(false);
    }
    /// <summary>
    /// Opens straight from storage after canonicalizing the path. No database record is checked, so
    /// an unindexed file at the path can still be opened.
    /// </summary>
    public Task<Stream> OpenFileAsync(string fullPath, FileAccessHints fileAccessHints = 0)
    {
        CanonicalizePath(ref fullPath);
        if (string.IsNullOrEmpty(fullPath))
            throw new ArgumentNullException(nameof(fullPath));

        return this.FileSystem.OpenReadAsync(fullPath, fileAccessHints);
    }
    /// <summary>
    /// Archived content is stored by SHA256, so two versions with the same bytes share one archive
    /// file.
    /// </summary>
    public Task<Stream> OpenOldVersionAsync(AssetItemOldVersions version, FileAccessHints fileAccessHints = 0, CancellationToken cancellationToken = default)
    {
        var archivePath = PathEx.Combine('/', OldVersionDirectory, AH.FormatHex(version.SHA256Hash_Bytes, false));
        return this.FileSystem.OpenReadAsync(archivePath, fileAccessHints, cancellationToken);
    }
    /// <summary>
    /// Deleting first archives the current content when versioning is on. The old version's bytes
    /// are then written back under the same path as a new modification.
    /// </summary>
    public async Task RestoreOldVersionAsync(AssetItem item, AssetItemOldVersions version)
    {
        await this.DeleteFileAsync(item.FullName).ConfigureAwait(false);
        using var source = await this.OpenOldVersionAsync(version, FileAccessHints.SequentialScan).ConfigureAwait(false);
        await this.CreateFileAsync(item.FullName, true, source, modified: DateTime.UtcNow).ConfigureAwait(false);
    }
    /// <summary>
    /// Renames within the same parent. A file is moved in storage. A directory can be renamed only
    /// when the raw storage is a local DirectoryFileSystem, because it is moved as one directory on
    /// disk. The record then gets the new name by its id.
    /// </summary>
    public async Task RenameItemAsync(AssetItem item, string newName)
    {
        if (item.Name == newName)
            return;

        if (!item.IsDirectory)
        {
            await this.FileSystem.MoveFileAsync(item.FullName, PathEx.Combine('/', PathEx.GetDirectoryName(item.FullName), newName)).ConfigureAwait(false);
        }
        else
        {
            if (this.RawFileSystem is not DirectoryFileSystem dfs)
                throw new NotSupportedException("Directory rename is not supported when using cloud storage.");

            // Both paths are built with the platform separator under the storage root, because
            // DirectoryEx works on the local disk, not through the feed file system.
            string oldPath = PathEx.Combine(Path.DirectorySeparatorChar, dfs.RootDirectory, item.FullName);
            string newPath = PathEx.Combine(Path.DirectorySeparatorChar, dfs.RootDirectory, PathEx.GetDirectoryName(item.FullName), newName);
            DirectoryEx.Move(oldPath, newPath);
        }

        await DB.Assets_CreateOrUpdateItemAsync(this.FeedId, newName, AssetItem_Id: item.Id).ConfigureAwait(false);
    }
    /// <summary>
    /// Checks that moving sourcePath to checkPath would not overwrite a file. A missing target is
    /// fine. When the target is a directory, each child of the source is checked recursively at the
    /// same name under the target, so directories merge while a file that already exists throws
    /// AssetAlreadyExistsException.
    /// </summary>
    private async Task CheckItemAsync(string checkPath, string sourcePath = null)
    {
        var checkItem = await this.GetItemAsync(checkPath).ConfigureAwait(false);
        if (checkItem == null)
            return;

        if (checkItem.IsDirectory)
        {
            var items = await this.ListItemsAsync(sourcePath).ConfigureAwait(false);
            foreach (var item in items)
            {
                await this.CheckItemAsync(PathEx.Combine('/', checkPath, item.Name), item.IsDirectory ? item.FullName : null);
            }
        }
        else
        {
            throw new AssetAlreadyExistsException();
        }
    }
    /// <summary>
    /// Moves an item into the directory newPath and returns its new full path. The conflict check
    /// runs before anything changes. With dryRun, only the check runs and the path the item would
    /// get is returned.
    /// </summary>
    public async Task<string> MoveItemAsync(AssetItem item, string newPath, bool dryRun = false)
    {
        CanonicalizePath(ref newPath);
        // The item is already in the target directory, so nothing moves.
        if (PathEx.GetDirectoryName(item.FullName) == newPath)
            return item.FullName;

        var newName = PathEx.Combine('/', newPath, item.Name);

        await CheckItemAsync(newName, item.IsDirectory ? item.FullName : null).ConfigureAwait(false);
        if (dryRun)
            return newName;

        // For the root, container is null either way, because EnsureDirectoryAsync returns null
        // for an empty path. The file's parent id then becomes -1.
        var container = newPath == "/" ? null : await this.EnsureDirectoryAsync(newPath).ConfigureAwait(false);

        // A directory is moved by creating it at the destination, moving each child into it
        // recursively, and then removing the now-empty source directory without recursion.
        if (item.IsDirectory)
        {
            var childItems = await this.ListItemsAsync(item.FullName).ConfigureAwait(false);
            await this.EnsureDirectoryAsync(newName).ConfigureAwait(false);
            foreach (var childItem in childItems)
            {
                await this.MoveItemAsync(childItem, newName).ConfigureAwait(false);
            }
            await this.DeleteDirectoryAsync(item.FullName, false).ConfigureAwait(false);
        }
        else
        {
            // Storage is moved first and the parent id is updated second. The record keeps its id,
            // name and hashes.
            await this.FileSystem.MoveFileAsync(item.FullName, newName).ConfigureAwait(false);

            await DB.Assets_CreateOrUpdateItemAsync(this.FeedId, AssetItem_Id: item.Id, Parent_AssetItem_Id: container?.Id ?? -1).ConfigureAwait(false);
        }

        return newName;
    }
    /// <summary>
    /// Entries are handled in archive order; a directory entry creates the directory and a file
    /// entry is written through CreateFileAsync. When overwrite is false, files that already exist
    /// are skipped silently. The zip is opened with leaveOpen, so the caller's stream stays open.
    /// An entry path with a ".." segment throws from CanonicalizePath.
    /// </summary>
    public async Task ImportZipAsync(string targetPath, Stream zipStream, bool overwrite)
    {
        using (var zip = new ZipArchive(zipStream, ZipArchiveMode.Read, true))
        {
            foreach (var entry in zip.Entries)
            {
                var entryPath = PathEx.Combine('/', targetPath, entry.FullName);
                if (entry.IsDirectory())
                {
                    await this.CreateDirectoryAsync(entryPath).ConfigureAwait(false);
                }
                else
                {
                    // The entry's declared length is given to the wrapper, because the
                    // decompressed entry stream does not itself report a length.
                    using (var entryStream = new PositionStream(entry.Open(), entry.Length))
                    {
                        try
                        {
                            await this.CreateFileAsync(entryPath, overwrite, entryStream).ConfigureAwait(false);
                        }
                        catch (AssetAlreadyExistsException)
                        {
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Entries are read in sequence from one decompressing tar stream, and each file is imported
    /// from the current entry's data. As with zip import, existing files are skipped when overwrite
    /// is false, and the caller's stream is left open.
    /// </summary>
    public async Task ImportTgzAsync(string targetPath, Stream tgzStream, bool overwrite)
    {
        using (var gzipStream = new GZipStream(tgzStream, CompressionMode.Decompress, true))
        {
            using (var tarReader = new TarInputStream(gzipStream, PrivobexLib.UTF8Encoding))
            {
                var entry = tarReader.GetNextEntry();
                while (entry != null)
                {
                    var entryPath = PathEx.Combine('/', targetPath, entry.Name);
                    if (entry.IsDirectory)
                    {
                        await this.CreateDirectoryAsync(entryPath).ConfigureAwait(false);
                    }
                    else
                    {
                        try
                        {
                            // The wrapper limits reading to entry.Size bytes of the shared tar
                            // stream, so the import reads only this entry's data.
                            await this.CreateFileAsync(entryPath, overwrite, new PositionStream(tarReader, entry.Size)).ConfigureAwait(false);
                        }
                        catch (AssetAlreadyExistsException)
                        {
                        }
                    }

                    entry = tarReader.GetNextEntry();
                }
            }
        }
    }
    /// <summary>
    /// Each listed item becomes one entry relative to sourcePath. Directory entries get a trailing
    /// "/" so that zip readers treat them as directories. With recursive set,
    /// ListItemsInternalAsync yields each directory before its contents.
    /// </summary>
    public async Task ExportZipAsync(string sourcePath, Stream outputStream, bool recursive)
    {
        using (var zip = new ZipArchive(outputStream, ZipArchiveMode.Create, true))
        {
            var items = await this.ListItemsAsync(sourcePath, recursive).ConfigureAwait(false);
            foreach (var item in items)
            {
                var entryPath = GetArchivePath(item, sourcePath);
                if (item.IsDirectory)
                    entryPath += "/";

                var entry = zip.CreateEntry(entryPath);
                // Falls back to the creation time when the item has never been modified.
                entry.LastWriteTime = item.Modified ?? item.Created;

                if (!item.IsDirectory)
                {
                    using (var itemStream = await this.OpenFileAsync(item.FullName).ConfigureAwait(false))
                    {
                        using (var entryStream = entry.Open())
                        {
                            await itemStream.CopyToAsync(entryStream).ConfigureAwait(false);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Writes a tar stream into gzip, with one header per item, and copies each file's bytes after
    /// its header. IsStreamOwner is false and the gzip stream is leaveOpen, so the caller's output
    /// stream stays open after both are disposed.
    /// </summary>
    public async Task ExportTgzAsync(string sourcePath, Stream outputStream, bool recursive)
    {
        using (var gzipStream = new GZipStream(outputStream, CompressionMode.Compress, true))
        {
            using (var tarWriter = new TarOutputStream(gzipStream, PrivobexLib.UTF8Encoding) { IsStreamOwner = false })
            {
                var items = await this.ListItemsAsync(sourcePath, recursive).ConfigureAwait(false);
                foreach (var item in items)
                {
                    var entryPath = GetArchivePath(item, sourcePath);

                    if (item.IsDirectory)
                    {
                        tarWriter.PutNextEntry(
                            new TarEntry(
                                new TarHeader
                                {
                                    Name = entryPath,
                                    ModTime = (item.Modified ?? item.Created).UtcDateTime,
                                    TypeFlag = TarHeader.LF_DIR,
                                    Mode = 509
                                }
                            )
                        );
                    }
                    else
                    {
                        tarWriter.PutNextEntry(
                            new TarEntry(
                                new TarHeader
                                {
                                    Name = entryPath,
                                    ModTime = (item.Modified ?? item.Created).UtcDateTime,
                                    Size = (long)(item.Size ?? 0),
                                    Mode = 436
                                }
                            )
                        );

                        using (var itemStream = await this.OpenFileAsync(item.FullName).ConfigureAwait(false))
                        {
                            itemStream.CopyTo(tarWriter);
                        }
                    }

                    // Every entry is closed, including directories, so the tar writer pads the
                    // data and moves on to the next header.
                    tarWriter.CloseEntry();
                }
            }
        }
    }

    /// <summary>
    /// Makes the item path relative to the export root. Example: sourcePath "/docs/" and item
    /// "/docs/a/b.txt" trim to "docs" and "docs/a/b.txt"; Substring(4) gives "/a/b.txt", and
    /// trimming gives "a/b.txt". An empty or null source keeps the whole trimmed path.
    /// </summary>
    private static string GetArchivePath(AssetItem item, string sourcePath)
    {
        sourcePath = sourcePath?.Trim('/');
        var itemPath = item.FullName.Trim('/');

        if (string.IsNullOrEmpty(sourcePath))
            return itemPath;

        return itemPath.Substring(sourcePath.Length).Trim('/');
    }

    /// <summary>
    /// Makes sure the feed config is an AssetFeedConfig, which the FeedConfig property casts to.
    /// </summary>
    private protected override FeedConfig CreateFeedConfig(Privobex.AlreFen.Data.Tables.Feeds f)
    {
        return base.CreateFeedConfig(f).EnsureType<AssetFeedConfig>();
    }
    /// <summary>
    /// Asset feeds have no package versions, so parsing always throws.
    /// </summary>
    public override PackageVersion ParseVersion(string s)
    {
        throw new NotSupportedException();
    }
    /// <summary>
    /// Resolves fullPath to a directory id (null for the root) and loads its children.
    /// Non-recursive results are wrapped directly with the canonical parent path. Recursive results
    /// are returned in depth-first order, with each directory before its contents.
    /// </summary>
    private async Task<IEnumerable<AssetItem>> ListItemsInternalAsync(DB.Context db, string fullPath, bool recursive, bool includeDeleted)
    {
        int? containerId = null;
        string canonicalPath = fullPath;
        if (!string.IsNullOrEmpty(fullPath))
        {
            var containerItem = (await db.Assets_GetItemFromPathAsync(this.FeedId, fullPath, IncludeDeleted_Indicator: includeDeleted, this.CaseInsensitiveMode).ConfigureAwait(false)).GetAssetItemFromXml();
            // A missing path or a path that names a file gives an empty result, not an error.
            if (containerItem.Item1?.Directory_Indicator != true)
                return Enumerable.Empty<AssetItem>();

            containerId = containerItem.Item1.AssetItem_Id;
            canonicalPath = containerItem.Item3;
        }

        var assets = await db.Assets_GetItemsAsync(this.FeedId, containerId, recursive, IncludeDeleted_Indicator: includeDeleted).ConfigureAwait(false);
        if (!recursive)
            return from a in assets select new AssetItem(a, canonicalPath);

        // Root items have a null parent id, which becomes key 0 here, the same key fetch uses for
        // the root.
        var lookup = assets.ToLookup(i => i.Parent_AssetItem_Id.GetValueOrDefault());
        return fetch(containerId ?? 0, canonicalPath);

        // A lazy generator: each child's full path is built from its parent item's FullName.
        // Example: root "a" (dir) with child "b.txt" yields "a", then "a/b.txt". Items whose
        // parent is missing from the loaded set are never reached.
        IEnumerable<AssetItem> fetch(int containerId, string rootPath)
        {
            foreach (var i in lookup[containerId])
            {
                var item = new AssetItem(i, rootPath);
                yield return item;

                if (i.Directory_Indicator)
                {
                    foreach (var j in fetch(i.AssetItem_Id, item.FullName))
                        yield return j;
                }
            }
        }
    }
    /// <summary>
    /// Makes sure the directory and all its ancestors exist in the database and in storage, and
    /// returns it. Returns null for an empty (root) path. Deleted records are included in the
    /// lookup, so a soft-deleted directory gets a new record instead of being reused as it is.
    /// </summary>
    private async Task<AssetItem> EnsureDirectoryAsync(string fullPath, DateTime? created = null, DateTime? modified = null, IEnumerable<AssetItemMetadataEntry> userMetadata = null)
    {
        CanonicalizePath(ref fullPath);
        if (string.IsNullOrEmpty(fullPath))
            return null;

        var now = DateTime.UtcNow;
        var dirName = PathEx.GetDirectoryName(fullPath);
        var item = (await DB.Assets_GetItemFromPathAsync(this.FeedId, fullPath, IncludeDeleted_Indicator: true, this.CaseInsensitiveMode).ConfigureAwait(false)).GetAssetItemFromXml();
        if (item.Item1 == null || item.Item1.Deleted_Date != null)
        {
            int? containerId = null;
            if (!string.IsNullOrEmpty(dirName))
            {
                // Recursion goes up one level at a time. For "a/b/c", "a/b" is ensured before "c"
                // is created, which in turn ensures "a".
                var container = await this.EnsureDirectoryAsync(dirName).ConfigureAwait(false);
                containerId = container.Id;
            }

            // The trailing true marks the record as a directory; size and all hashes are null.
            var itemId = await DB.Assets_CreateOrUpdateItemAsync(this.FeedId, PathEx.GetFileName(fullPath), containerId, null, null, null, null, null, null, modified ?? now, created ?? now, true).ConfigureAwait(false);

            item = (await DB.Assets_GetItemAsync(itemId).ConfigureAwait(false)).GetAssetItemFromXml();
        }

        if (userMetadata != null)
        {
            await DB.Assets_UpdateUserMetadataAsync(item.Item1.AssetItem_Id, userMetadata, false).ConfigureAwait(false);
        }

        // Uses the stored path so that storage directory names follow the database casing when the
        // record already existed.
        dirName = PathEx.GetDirectoryName(item.Item3);
        // Runs on every call, even when the record existed, so a directory that is missing in
        // storage is re-created.
        await this.FileSystem.CreateDirectoryAsync(item.Item3).ConfigureAwait(false);
        return new AssetItem(item.Item1, dirName);
    }
    /// <summary>
    /// Deletes the feed's storage content item by item; database records are not touched here.
    /// </summary>
    internal override async Task PurgeFeedAsync()
    {
        LogSink.LogDebug(this, "Fetching list of assets...");
        // Files sort first, because false comes before true. Directories then sort from deepest to
        // shallowest, so each non-recursive directory delete runs after its contents are gone.
        var items = (await this.ListItemsInternalAsync(DB.Context.Default, "", true, false).ConfigureAwait(false)).OrderBy(i => i.IsDirectory).ThenByDescending(i => i.FullName.Count(c => c == '/')).ThenBy(i => i.FullName).ToList();
        LogSink.LogDebug(this, $"Feed contains {items.Count} assets.");

        foreach (var item in items)
        {
            try
            {
                LogSink.LogDebug(this, "Deleting " + item.FullName + "...");
                if (item.IsDirectory)
                    await this.FileSystem.DeleteDirectoryAsync(item.FullName, false);
                else
                    await this.FileSystem.DeleteFileAsync(item.FullName);
            }
            catch (Exception ex)
            {
                // A failed delete is logged and the loop goes on with the remaining items.
                LogSink.LogError(this, "Unable to delete " + item.FullName + ": " + ex.Message);
            }
        }
    }
    /// <summary>
    /// Walks storage and the database tree level by level, keyed by parent id. Files are re-hashed,
    /// and records whose size or hash differs are updated. Unindexed files and directories are
    /// added, and with DeleteMissing, records with no storage entry at that level are deleted.
    /// Subdirectories are processed after their parent's listing is complete.
    /// </summary>
    internal override async Task VerifyFeedAsync(IFeedVerificationContext context, CancellationToken cancellationToken)
    {
        var items = await DB.Assets_GetItemsAsync(this.FeedId, null, true).ConfigureAwait(false);
        // Root records have a null parent, which becomes key 0, so allItems[0] is the root level.
        var allItems = items.ToLookup(i => i.Parent_AssetItem_Id ?? 0);

        int processedCount = 0;
        context.ReportTotalPackageCount(items.Count);
        // The list is cleared after counting; only the lookup is used from here on.
        items = null;

        await process(string.Empty, allItems[0]).ConfigureAwait(false);

        async Task process(string path, IEnumerable<AssetItems_Extended> indexedItems)
        {
            // Children are matched by exact name. ToDictionary throws if two records at one level
            // share a name.
            var idx = indexedItems.ToDictionary(i => i.AssetItem_Name);
            var found = new HashSet<string>();
            var dirs = new List<(int, string)>();

            await foreach (var entry in this.FileSystem.ListContentsAsync(path, cancellationToken).ConfigureAwait(false))
            {
                // Reserved root folders (multipart upload staging and archived versions) are not
                // assets, and they are also left out of found.
                if (path == string.Empty && (entry.Name == ".alrefen-multipart-uploads" || entry.Name == OldVersionDirectory))
                    continue;

                var subpath = PathEx.Combine('/', path, entry.Name);
                found.Add(entry.Name);

                if (!entry.IsDirectory)
                {
                    // Only files advance the progress count, matching the total of records
                    // reported above only where files are counted.
                    context.ReportCurrentPackage(processedCount++, subpath);
                    if (idx.TryGetValue(entry.Name, out var itemInDB))
                    {
                        if (itemInDB.Directory_Indicator)
                        {
                            LogSink.LogError(this, $"{subpath} is a directory in the database, but stored as a file.");
                            continue;
                        }

                        bool changed = false;

                        using (var contents = await this.FileSystem.OpenReadAsync(subpath, FileAccessHints.SequentialScan, cancellationToken).ConfigureAwait(false))
                        using (var md5 = HashFactory.GetMD5())
                        using (var sha1 = HashFactory.GetSHA1())
                        using (var sha256 = HashFactory.GetSHA256())
                        using (var sha512 = HashFactory.GetSHA512())
                        {
                            await MultiHasher.ComputeHashesAsync(contents, [md5, sha1, sha256, sha512]).ConfigureAwait(false);

                            // Storage size and all four hashes are compared; any one difference
                            // rewrites all of them together in a single update.
                            if (itemInDB.AssetItem_Size != entry.Size)
                            {
                                changed = true;
                                LogSink.LogWarning(this, $"Updating size for {subpath}...");
                            }

                            if (!AH.Equals(md5.Hash, itemInDB.MD5Hash_Bytes))
                            {
                                changed = true;
                                LogSink.LogWarning(this, $"Updating MD5 hash for {subpath}...");
                            }

                            if (!AH.Equals(sha1.Hash, itemInDB.SHA1Hash_Bytes))
                            {
                                changed = true;
                                LogSink.LogWarning(this, $"Updating SHA1 hash for {subpath}...");
                            }

                            if (!AH.Equals(sha256.Hash, itemInDB.SHA256Hash_Bytes))
                            {
                                changed = true;
                                LogSink.LogWarning(this, $"Updating SHA256 hash for {subpath}...");
                            }

                            if (!AH.Equals(sha512.Hash, itemInDB.SHA512Hash_Bytes))
                            {
                                changed = true;
                                LogSink.LogWarning(this, $"Updating SHA512 hash for {subpath}...");
                            }

                            if (changed)
                            {
                                await DB.Assets_CreateOrUpdateItemAsync(this.FeedId, AssetItem_Size: entry.Size, MD5Hash_Bytes: md5.Hash, SHA1Hash_Bytes: sha1.Hash, SHA256Hash_Bytes: sha256.Hash, SHA512Hash_Bytes: sha512.Hash, Modified_Date: DateTime.UtcNow, AssetItem_Id: itemInDB.AssetItem_Id).ConfigureAwait(false);
                            }
                        }
                    }
                    else
                    {
                        LogSink.LogInformation(this, $"Indexing {subpath}...");
                        // A file with no record is indexed in place with freshly computed hashes.
                        await this.AddExistingFileAsync(subpath).ConfigureAwait(false);
                    }
                }
                else
                {
                    if (idx.TryGetValue(entry.Name, out var itemInDB))
                    {
                        if (!itemInDB.Directory_Indicator)
                        {
                            LogSink.LogError(this, $"{subpath} is a file in the database, but stored as a directory.");
                            continue;
                        }
                    }
                    else
                    {
                        await this.CreateDirectoryAsync(subpath).ConfigureAwait(false);
                        LogSink.LogInformation(this, $"Creating {subpath} subdirectory...");
                    }

                    // A directory created during this pass has no existing record in idx, so -1 is
                    // passed as its id for the recursive lookup.
                    dirs.Add((itemInDB?.AssetItem_Id ?? -1, entry.Name));
                }
            }

            // Only records at this level are deleted; their descendants are not visited because
            // their directory was not found in storage.
            if (context.DeleteMissing)
            {
                foreach (var itemInDB in idx.Values)
                {
                    if (found.Contains(itemInDB.AssetItem_Name))
                        continue;

                    var subpath = PathEx.Combine('/', path, itemInDB.AssetItem_Name);
                    LogSink.LogInformation(this, $"Deleting metadata for {subpath}...");
                    await DB.Assets_DeleteItemAsync(itemInDB.AssetItem_Id, false).ConfigureAwait(false);
                }
            }

            foreach (var (parentId, name) in dirs)
            {
                await process(PathEx.Combine('/', path, name), allItems[parentId]).ConfigureAwait(false);
            }
        }
    }
    /// <summary>
    /// Requires a SHA256 hash because it is the archive file name. If an archive with that hash
    /// already exists, the identical bytes are stored already, so the current file is only deleted.
    /// Otherwise the file is moved into the archive.
    /// </summary>
    private async Task ArchiveOldVersionAsync(AssetItem item)
    {
        if (item.SHA256 == (HexString)null)
            throw new InvalidOperationException("Missing SHA256 hash on " + item.FullName + ".");

        var archivePath = PathEx.Combine('/', OldVersionDirectory, item.SHA256.ToString());

        if (!await this.FileSystem.FileExistsAsync(archivePath).ConfigureAwait(false))
        {
            await this.FileSystem.MoveFileAsync(item.FullName, archivePath).ConfigureAwait(false);
        }
        else
        {
            await this.FileSystem.DeleteFileAsync(item.FullName).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Connectors are reported as unsupported, but a connector record still maps to an
    /// AssetConnector.
    /// </summary>
    internal override Connector GetFeedConnector(Privobex.AlreFen.Data.Tables.Connectors c)
    {
        return new AssetConnector(c);
    }
    /// <summary>
    /// Imports at most 1000 files from the drop directory per call. Each file is imported on its
    /// own, so one failure is logged and skipped. Only files that imported successfully are deleted
    /// afterwards, when deleteAfterImport is set.
    /// </summary>
    async Task ISpecializedDropPathFeed.ImportItemsAsync(string dropPath, bool deleteAfterImport, bool allowOverwrite, CancellationToken cancellationToken)
    {
        var items = Directory.EnumerateFiles(dropPath, "*", SearchOption.AllDirectories).Take(1000).ToList();

        LogSink.LogDebug(this, $"Importing {items.Count} files from the drop path...");

        var filesProcessed = new List<string>();

        foreach (var sourceFileName in items)
        {
            // Cancellation is checked between files; a file that has started is finished.
            if (cancellationToken.IsCancellationRequested)
                break;

            var importPath = getImportPath(sourceFileName);

            LogSink.LogDebug(this, "Found " + importPath);

            try
            {
                // FileShare.Delete lets other processes delete or rename the source while it is
                // being read.
                using (var sourceStream = new FileStream(sourceFileName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete, 4096, FileOptions.SequentialScan | FileOptions.Asynchronous))
                {
                    await this.CreateFileAsync(importPath, allowOverwrite, sourceStream).ConfigureAwait(false);
                    LogSink.LogDebug(this, "File added.");
                    filesProcessed.Add(sourceFileName);
                }
            }
            catch (AssetAlreadyExistsException)
            {
                LogSink.LogWarning(
                    this,
                    "The file " + importPath + " already exists and will not be imported because the current configuration setting does not allow for assets to be overwritten during import this."
                );
            }
            catch (Exception ex)
            {
                LogSink.LogWarning(this, "Error importing file: " + ex.Message);
            }
        }

        if (deleteAfterImport)
        {
            foreach (var path in filesProcessed)
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception ex)
                {
                    LogSink.LogWarning(this, "Error deleting imported file " + path + " from bulk import path.", ex.ToString());
                }
            }
        }

        LogSink.LogDebug(this, $"Imported {filesProcessed.Count} files in {this.FeedName} feed.");

        // Strips the drop directory prefix and canonicalizes the rest. Example: dropPath "C:\drop"
        // and file "C:\drop\a\b.txt" give "\a\b.txt", which becomes "a/b.txt". A path no longer
        // than the prefix returns null, which CreateFileAsync rejects inside the try block.
        string getImportPath(string importPath)
        {
            if (importPath.Length <= dropPath.Length)
                return null;

            var relativePath = importPath.Substring(dropPath.Length);
            CanonicalizePath(ref relativePath);
            return relativePath;
        }
    }

    /// <summary>
    /// The feed has no cache, so clearing it always throws.
    /// </summary>
    public override Task ClearCacheAsync()
    {
        throw new NotSupportedException();
    }
    /// <summary>
    /// Every public path goes through here: null becomes empty, slash runs collapse, and the ends
    /// are trimmed. Example: "\a//b\c/" becomes "a/b/c". Any ".." segment throws, so paths cannot
    /// climb above the feed root.
    /// </summary>
    private static void CanonicalizePath(ref string path)
    {
        path = DuplicateSeparatorRegex.Replace(path ?? string.Empty, "/").Trim('/');
        if (path.Split('/').Any(s => s == ".."))
            throw new ArgumentException("Path segments may not be \"..\".", nameof(path));
    }

    /// <summary>
    /// Only stored files are candidates, so cached-only or prerelease-only queries get nothing.
    /// Full paths are rebuilt from parent ids in memory instead of one query per item.
    /// </summary>
    IAsyncEnumerable<AssetRetentionItem> IRetentionFeed<AssetRetentionItem>.EnumerateItemsAsync(bool cachedOnly, bool prereleaseOnly, CancellationToken cancellationToken)
    {
        return getAssets().ToAsyncEnumerable();

        IEnumerable<AssetRetentionItem> getAssets()
        {
            if (cachedOnly || prereleaseOnly)
                return [];

            var pathLookup = new SortedList<int, SmallAsset>();

            foreach (var item in DB.Context.Default.Assets_GetItems(this.FeedId, null, true))
            {
                // Keyed by record id; Add throws if the same id appears twice.
                pathLookup.Add(item.AssetItem_Id, new(item));
            }

            var items = new List<AssetRetentionItem>(pathLookup.Count);

            foreach (var asset in pathLookup.Values)
            {
                if (asset.IsDirectory)
                    continue;

                items.Add(new()
                {
                    Name = getFullName(asset),
                    LastUsed = asset.LastUsed,
                    Size = asset.Size,
                    Downloads = asset.Downloads
                });
            }

            return items;

            // Walks parent ids upward until a parent is not in the lookup, then reverses. Example:
            // c.txt (parent 5), 5 = "b" (parent 2), 2 = "a" (parent -1) gives parts [c.txt, b, a]
            // and the name "a/b/c.txt".
            string getFullName(SmallAsset asset)
            {
                if (asset.ParentId == -1)
                    return asset.Name;

                var parts = new List<string>(10) { asset.Name };
                var item = asset;
                while (pathLookup.TryGetValue(item.ParentId, out item))
                    parts.Add(item.Name);

                parts.Reverse();
                return string.Join("/", parts);
            }
        }
    }
    /// <summary>
    /// Deletes with purged set, so retention deletes raise the purge event code, not the normal
    /// delete code.
    /// </summary>
    Task IRetentionFeed<AssetRetentionItem>.DeleteItemAsync(AssetRetentionItem item, CancellationToken cancellationToken)
    {
        return this.DeleteFileAsync(item.Name, true);
    }
    ValueTask<long> IRetentionFeed.GetFeedSizeAsync(CancellationToken cancellationToken)
    {
        // Sums the sizes of every record in the feed, counting a missing size as 0.
        return ValueTask.FromResult(this.Db.Assets_GetItems(this.FeedId, null, true).Sum(a => a.AssetItem_Size.GetValueOrDefault()));
    }

    /// <summary>
    /// The user is taken from the current user context, but a non-empty "dbctx-override" item on
    /// the HTTP request takes its place. The dispatch call is not awaited, so the caller does not
    /// wait for notifiers.
    /// </summary>
    private void SendAssetNotifications(AssetItem package, string eventCode)
    {
        var context = UserContext.Current?.UserInfo?.Name;
        if (AhHttpContext.Current is AhHttpContext http)
        {
            var userName = http.Items["dbctx-override"]?.ToString();
            if (!string.IsNullOrEmpty(userName))
                context = userName;
        }

        NotifierMan.DispatchNotificationsAsync(new AssetEventActivity(this.FeedId, eventCode, package, context));
    }

    private readonly partial struct SmallAsset
    {
        /// <summary>
        /// One field holds both facts: a negative value marks a directory, and Size reports it as
        /// 0.
        /// </summary>
        private readonly long size;

        public int ParentId { get; }
        public int Downloads { get; }
        public string Name { get; }
        public DateTime LastUsed { get; }
        public long Size => Math.Max(this.size, 0);
        public bool IsDirectory => this.size < 0;
    }

    /// <summary>
    /// Carries the feed id, event code, asset and user to notifiers. There is no package metadata
    /// and there are no event details.
    /// </summary>
    private sealed class AssetEventActivity(int feedId, string eventCode, AssetItem asset, string userName) : IPackageActivity, IEventActivity
    {
        string IEventActivity.UserName => userName;
        string IEventActivity.EventCode => eventCode;
        IReadOnlyDictionary<string, string> IEventActivity.EventDetails => ImmutableDictionary<string, string>.Empty;
        FeedId? IActivity.FeedId => feedId;
        IStandardPackageMetadata IPackageActivity.PackageMetadata => null;

        /// <summary>
        /// Looks up a public AssetItem property by name with reflection and returns its string
        /// form, or null for an unknown name or a null value.
        /// </summary>
        ValueTask<object> IPackageActivity.GetPropertyAsync(string name, CancellationToken cancellationToken) => ValueTask.FromResult((object)typeof(AssetItem).GetProperty(name)?.GetValue(asset)?.ToString());
    }
}
