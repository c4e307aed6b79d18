/*
 * Maps caller paths onto an inner file system so that names differing only by case are stored
 * under distinct inner names. Each public operation first resolves the caller's path one segment
 * at a time through ParsePathAsync. That method lists each parent directory in the inner store and
 * picks the entry with the exact name, a suffixed entry whose base name matches exactly, or a new
 * suffixed name when there is only a case-insensitive clash. The resulting MappedPath holds both
 * the caller's names and the native names, and the native full path is what reaches the inner file
 * system. Lookups and listings return WrappedItem objects whose Name has the suffix removed and
 * whose RawPath keeps the native path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Privobex;
using Privobex.Extensibility.FileSystems;
using Privobex.IO;

namespace Privobex.AlreFen.Extensions.FileSystems;

/// <summary>
/// Presents a case-sensitive view over an inner file system. A name that clashes by case with an
/// existing entry is stored with a ".alrefenCS&lt;n&gt;" suffix, and that suffix is hidden from
/// callers.
/// </summary>
public class CaseSensitiveFileSystem : WrappedFileSystem
{
    /// <summary>
    /// Group 1 captures the decimal counter of the suffix. The end anchor means only a trailing
    /// suffix counts, so "x.alrefenCS2.txt" does not match.
    /// </summary>
    private static readonly LazyRegex NameRegex = new("\\.alrefenCS(?<1>\\d+)$", RegexOptions.Compiled);

    public CaseSensitiveFileSystem(FileSystem inner)
        : base(inner)
    {
    }

    public override bool CaseSensitive => true;

    public override async Task<FileSystemItem?> GetInfoAsync(string path, CancellationToken cancellationToken = default)
    {
        var mapped = await this.ParsePathAsync(path, cancellationToken).ConfigureAwait(false);
        // Returns null when the last segment was not found. A found item is wrapped so that
        // callers see the requested spelling while RawPath carries the suffixed native path.
        return mapped.Item is not null ? new WrappedItem(mapped) : null;
    }

    public override async ValueTask<bool> FileExistsAsync(string? fileName, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(fileName))
            return false;

        var item = await this.GetInfoAsync(fileName, cancellationToken).ConfigureAwait(false);
        return item is not null && !item.IsDirectory;
    }

    public override async ValueTask<bool> DirectoryExistsAsync(string? directoryName, CancellationToken cancellationToken = default)
    {
        // An empty name denotes the root, which is reported as existing, whereas FileExistsAsync
        // reports false for it.
        if (string.IsNullOrEmpty(directoryName))
            return true;

        var item = await this.GetInfoAsync(directoryName, cancellationToken).ConfigureAwait(false);
        return item is not null && item.IsDirectory;
    }

    public override async IAsyncEnumerable<FileSystemItem> ListContentsAsync(string? path, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        static async IAsyncEnumerable<FileSystemItem> FilterItems(IAsyncEnumerable<FileSystemItem> items, string containingPath, string containingNativePath)
        {
            await foreach (var item in items.ConfigureAwait(false))
            {
                // The suffix is removed only from the displayed name. RawPath is built from the
                // unstripped native name so that later operations reach the real inner entry.
                var mangledName = FormatMangledName(item.Name);

                yield return new WrappedItem(item, mangledName, PathEx.Combine(containingNativePath, item.Name));
            }
        }

        // Stays empty when a non-empty path does not resolve, so a missing directory yields no
        // items instead of an error.
        var mapped = AsyncEnumerable.Empty<FileSystemItem>();
        if (!string.IsNullOrEmpty(path))
        {
            var parsed = await this.ParsePathAsync(path, cancellationToken).ConfigureAwait(false);
            if (parsed.Exists)
            {
                // The inner listing is taken under the native path, because the suffixed parent
                // names are the ones the inner store holds.
                mapped = FilterItems(this.InnerFileSystem.ListContentsAsync(parsed.NativeFullName, cancellationToken), parsed.TranslatedFullName, parsed.NativeFullName);
            }
        }
        else
        {
            mapped = FilterItems(this.InnerFileSystem.ListContentsAsync(string.Empty, cancellationToken), string.Empty, string.Empty);
        }

        await foreach (var item in mapped.ConfigureAwait(false))
        {
            yield return item;
        }
    }

    public override async Task CreateDirectoryAsync(string? directoryName, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(directoryName))
        {
            // The root has no name to map, so it is passed through as an empty path.
            await this.InnerFileSystem.CreateDirectoryAsync(string.Empty, cancellationToken).ConfigureAwait(false);
            return;
        }

        var mapped = await this.ParsePathAsync(directoryName, cancellationToken).ConfigureAwait(false);
        // A missing path is created under its native name, which FindPartAsync may have given a
        // new suffix after a case-insensitive clash. An existing path is left alone.
        if (!mapped.Exists)
            await this.InnerFileSystem.CreateDirectoryAsync(mapped.NativeFullName, cancellationToken).ConfigureAwait(false);
    }

    public override async Task DeleteDirectoryAsync(string? directoryName, bool recursive, CancellationToken cancellationToken = default)
    {
        // When found, GetInfoAsync returns a WrappedItem, so the delete targets its RawPath.
        // Nothing happens if the directory is missing.
        var info = await this.GetInfoAsync(directoryName!, cancellationToken).ConfigureAwait(false);
        if (info is not null)
            await this.InnerFileSystem.DeleteDirectoryAsync(GetNativePath(info, directoryName!), recursive, cancellationToken).ConfigureAwait(false);
    }

    public override async Task DeleteFileAsync(string fileName, CancellationToken cancellationToken = default)
    {
        var info = await this.GetInfoAsync(fileName, cancellationToken).ConfigureAwait(false);
        if (info is not null)
            await this.InnerFileSystem.DeleteFileAsync(GetNativePath(info, fileName), cancellationToken).ConfigureAwait(false);
    }

    public override async Task CopyFileAsync(string sourceName, string targetName, bool overwrite, CancellationToken cancellationToken = default)
    {
        var sourcePath = await this.ParsePathAsync(sourceName, cancellationToken).ConfigureAwait(false);
        var targetPath = await this.ParsePathAsync(targetName, cancellationToken).ConfigureAwait(false);

        // Both paths are resolved independently. A target that does not exist but clashes by case
        // gets a new suffixed native name, so the inner call is not aimed at the differently cased
        // entry.
        await this.InnerFileSystem.CopyFileAsync(sourcePath.NativeFullName, targetPath.NativeFullName, overwrite, cancellationToken).ConfigureAwait(false);
    }

    public override async Task MoveFileAsync(string originalName, string newName, bool overwrite, CancellationToken cancellationToken = default)
    {
        var sourcePath = await this.ParsePathAsync(originalName, cancellationToken).ConfigureAwait(false);
        var targetPath = await this.ParsePathAsync(newName, cancellationToken).ConfigureAwait(false);

        await this.InnerFileSystem.MoveFileAsync(sourcePath.NativeFullName, targetPath.NativeFullName, overwrite, cancellationToken).ConfigureAwait(false);
    }

    public override async Task<Stream?> OpenReadAsync(string fileName, FileAccessHints hints = default, CancellationToken cancellationToken = default)
    {
        var item = await this.GetInfoAsync(fileName, cancellationToken).ConfigureAwait(false);
        // Returns null both for a missing path and for a directory. Otherwise it opens the native
        // path recorded in RawPath.
        return item is not null && !item.IsDirectory ? await this.InnerFileSystem.OpenReadAsync(GetNativePath(item, fileName), hints, cancellationToken).ConfigureAwait(false) : null;
    }

    public override async Task<Stream> CreateFileAsync(string fileName, FileAccessHints hints = default, CancellationToken cancellationToken = default)
    {
        var mapped = await this.ParsePathAsync(fileName, cancellationToken).ConfigureAwait(false);
        // An exact existing name resolves to its current native path. A new name that clashes by
        // case gets the next suffix.
        return await this.InnerFileSystem.CreateFileAsync(mapped.NativeFullName, hints, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Each resolved parent is listed under its native name, and the next segment is matched
    /// against that listing. Once a segment is not found, later segments are not looked up and keep
    /// their plain names. Example: with only "a" at the root, "/A/b/" splits into ["A","b"]. "A"
    /// clashes with "a" and becomes "A.alrefenCS1" with no item, the loop stops, and NativeFullName
    /// is "A.alrefenCS1/b".
    /// </summary>
    private async ValueTask<MappedPath> ParsePathAsync(string? path, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(path))
            return new MappedPath(Array.Empty<PathPart>());

        IAsyncEnumerable<FileSystemItem> items;
        try
        {
            // If the listing call throws DirectoryNotFoundException, an empty listing is used, so
            // the first segment resolves as not found.
            items = this.InnerFileSystem.ListContentsAsync(string.Empty, cancellationToken);
        }
        catch (DirectoryNotFoundException)
        {
            items = AsyncEnumerable.Empty<FileSystemItem>();
        }

        // Slashes at either end are trimmed before splitting, so "/a/b/" and "a/b" give the same
        // segments.
        var parts = path!.Trim('/').Split('/');
        var results = new PathPart[parts.Length];
        results[0] = await FindPartAsync(items, parts[0]).ConfigureAwait(false);
        for (int i = 1; i < results.Length; i++)
        {
            if (!results[i - 1].Exists)
                break;

            // The parent path is rebuilt from the native names of the first i parts, so lookups
            // descend through suffixed directories.
            var nativePath = string.Join("/", results.Select(r => r.NativeName).Take(i));
            items = this.InnerFileSystem.ListContentsAsync(nativePath, cancellationToken);
            results[i] = await FindPartAsync(items, parts[i]).ConfigureAwait(false);
        }

        for (int i = 0; i < results.Length; i++)
        {
            // Slots left unset after the early break get the requested name, with no suffix and no
            // item.
            results[i] ??= new PathPart(parts[i], null, null);
        }

        return new MappedPath(results);
    }

    private static string FormatMangledName(string name)
    {
        // Removes only a trailing suffix, so "Foo.alrefenCS2" gives "Foo". Names without a suffix
        // are returned unchanged.
        var m = NameRegex.Match(name);
        if (m.Success)
            return name[..^m.Length];

        return name;
    }

    private static string GetNativePath(FileSystemItem item, string? path)
    {
        // A WrappedItem carries the suffixed native path. Any other item falls back to the path
        // the caller gave.
        return item is WrappedItem wrapped ? wrapped.RawPath! : path!;
    }

    private static async ValueTask<PathPart> FindPartAsync(IAsyncEnumerable<FileSystemItem> items, string name)
    {
        // Item is set when the name exists under its exact spelling, whether plain or suffixed.
        // Otherwise Item is null and MangledName holds the name to create when a clash requires
        // one.
        var allItems = new List<FileSystemItem>();

        // if we find the exact name, then we can return that right away and don't
        // have to enumerate the entire subtree.
        await foreach (var item in items.ConfigureAwait(false))
        {
            if (item.Name == name)
                return new PathPart(name, null, item);

            // Non-matching entries are kept so the suffix scan below can run after the listing has
            // been consumed once.
            allItems.Add(item);
        }

        var nativeNameVersion = -1;
        foreach (var item in allItems)
        {
            var m = NameRegex.Match(item.Name);
            if (m.Success)
            {
                // Removing the matched suffix gives the name this entry stands for. If that name
                // equals the request exactly, this entry is the requested one.
                var nextName = item.Name[..^m.Value.Length];
                if (nextName == name)
                    return new PathPart(name, item.Name, item); // exact match

                if (nextName.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    // Each case-insensitive clash raises the highest counter seen, so the new
                    // name's counter ends up above every clashing one.
                    nativeNameVersion = Math.Max(nativeNameVersion, int.Parse(m.Groups[1].Value));
                    continue;
                }
            }
            else if (item.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                // A plain entry that differs only by case counts as counter 0, so the first new
                // suffix is 1.
                nativeNameVersion = Math.Max(nativeNameVersion, 0);
                continue;
            }
        }

        // Picks one past the highest suffix among case-insensitive clashes; a bare clash counts as
        // 0. Example: "Foo" and "foo.alrefenCS2" exist, asking for "FOO" gives "FOO.alrefenCS3". No
        // clash returns null, so the plain name is used.
        return new PathPart(name, nativeNameVersion >= 0 ? $"{name}.alrefenCS{nativeNameVersion + 1}" : null, null);
    }

    /// <summary>
    /// Holds the resolved segments in order. The full-name properties join the caller names or the
    /// native names with "/", and the single-name properties read the last segment.
    /// </summary>
    private readonly struct MappedPath
    {
        private readonly ArraySegment<PathPart> parts;

        public MappedPath(PathPart[] parts)
            : this(new ArraySegment<PathPart>(parts))
        {
        }

        public MappedPath(ArraySegment<PathPart> parts)
        {
            this.parts = parts;
        }

        public string TranslatedFullName => string.Join("/", this.parts.Select(p => p.Name));

        public string NativeFullName => string.Join("/", this.parts.Select(p => p.NativeName));

        public string? TranslatedName => this.parts.LastOrDefault()?.Name;

        public string? NativeName => this.parts.LastOrDefault()?.NativeName;

        public FileSystemItem? Item => this.parts.LastOrDefault()?.Item;

        public bool Exists => this.Item is not null;

        public MappedPath GetParent()
        {
            // Drops the last segment by narrowing the segment over the same array. A path with no
            // segments is returned unchanged.
            return this.parts.Count <= 0 ? this : new MappedPath(new ArraySegment<PathPart>(this.parts.Array!, this.parts.Offset, this.parts.Count - 1));
        }
    }

    private sealed class PathPart
    {
        public PathPart(string name, string? mangledName, FileSystemItem? item)
        {
            this.Name = name;
            this.MangledName = mangledName;
            this.Item = item;
        }

        public FileSystemItem? Item { get; }

        public string Name { get; }

        public string? MangledName { get; }

        /// <summary>
        /// Holds the suffixed name when one was found or assigned, otherwise the requested name.
        /// This is the form passed to the inner file system.
        /// </summary>
        public string NativeName => this.MangledName ?? this.Name;

        public bool Exists => this.Item is not null;
    }

    private sealed class WrappedItem : FileSystemItem
    {
        private readonly FileSystemItem item;

        public WrappedItem(FileSystemItem item, string? name, string? rawPath)
        {
            this.item = item;
            this.Name = name;
            this.RawPath = rawPath;
        }

        /// <summary>
        /// GetInfoAsync calls this only after checking that mapped.Item is set. Name is the
        /// caller's last segment and RawPath is the full native path.
        /// </summary>
        public WrappedItem(MappedPath mapped)
        {
            this.item = mapped.Item!;
            this.Name = mapped.TranslatedName;
            this.RawPath = mapped.NativeFullName;
        }

        public override string? Name { get; }

        /// <summary>
        /// Size, the directory flag and the modification time come from the inner item. Only the
        /// name and the native path differ from it.
        /// </summary>
        public override long? Size => this.item.Size;

        public override bool IsDirectory => this.item.IsDirectory;

        public override DateTimeOffset? LastModifyTime => this.item.LastModifyTime;

        public string? RawPath { get; }
    }
}
