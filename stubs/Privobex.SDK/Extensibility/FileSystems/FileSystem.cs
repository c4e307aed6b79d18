// Stand-in for the maker's SDK: Privobex.Extensibility.FileSystems.FileSystem (written from its callers in src/).
using System.Runtime.CompilerServices;

namespace Privobex.Extensibility.FileSystems;

/// <summary>
/// A package store. Paths are relative, separated by '/'. The few primitives are abstract; every
/// other operation has a default built on them.
/// </summary>
public abstract class FileSystem : IDisposable, IAsyncDisposable
{
    public virtual bool CaseSensitive => true;

    public abstract Task<Stream> OpenReadAsync(string fileName, FileAccessHints hints = FileAccessHints.None, CancellationToken cancellationToken = default);
    public abstract Task<Stream> CreateFileAsync(string fileName, FileAccessHints hints = FileAccessHints.None, CancellationToken cancellationToken = default);
    public abstract Task DeleteFileAsync(string fileName, CancellationToken cancellationToken = default);
    public abstract Task CreateDirectoryAsync(string directoryName, CancellationToken cancellationToken = default);
    public abstract Task DeleteDirectoryAsync(string directoryName, bool recursive, CancellationToken cancellationToken = default);
    public abstract IAsyncEnumerable<FileSystemItem> ListContentsAsync(string path, CancellationToken cancellationToken = default);

    /// <summary>
    /// Finds the item by listing its parent directory; null when there is no such item.
    /// </summary>
    public virtual async Task<FileSystemItem?> GetInfoAsync(string path, CancellationToken cancellationToken = default)
    {
        var (parent, name) = SplitPath(path);
        if (name.Length == 0)
            return null;
        var comparison = this.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        try
        {
            await foreach (var item in this.ListContentsAsync(parent, cancellationToken).ConfigureAwait(false))
            {
                if (string.Equals(item.Name, name, comparison))
                    return item;
            }
        }
        catch (DirectoryNotFoundException)
        {
        }
        return null;
    }
    public virtual async ValueTask<bool> FileExistsAsync(string fileName, CancellationToken cancellationToken = default)
        => (await this.GetInfoAsync(fileName, cancellationToken).ConfigureAwait(false)) is { IsDirectory: false };
    public virtual async ValueTask<bool> DirectoryExistsAsync(string directoryName, CancellationToken cancellationToken = default)
        => string.IsNullOrEmpty(directoryName?.Trim('/')) || (await this.GetInfoAsync(directoryName, cancellationToken).ConfigureAwait(false)) is { IsDirectory: true };

    public virtual async Task CopyFileAsync(string sourceName, string targetName, bool overwrite = false, CancellationToken cancellationToken = default)
    {
        if (!overwrite && await this.FileExistsAsync(targetName, cancellationToken).ConfigureAwait(false))
            throw new IOException($"File {targetName} already exists.");

        using var source = await this.OpenReadAsync(sourceName, FileAccessHints.SequentialScan, cancellationToken).ConfigureAwait(false);
        using var target = await this.CreateFileAsync(targetName, FileAccessHints.SequentialScan, cancellationToken).ConfigureAwait(false);
        await source.CopyToAsync(target, cancellationToken).ConfigureAwait(false);
    }
    public virtual async Task MoveFileAsync(string originalName, string newName, bool overwrite = false, CancellationToken cancellationToken = default)
    {
        await this.CopyFileAsync(originalName, newName, overwrite, cancellationToken).ConfigureAwait(false);
        await this.DeleteFileAsync(originalName, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Total size of the files in a directory (and its subdirectories when recursive).
    /// </summary>
    public virtual async ValueTask<long?> GetDirectoryContentSizeAsync(string path, bool recursive, CancellationToken cancellationToken = default)
    {
        long total = 0;
        await foreach (var item in this.ListContentsAsync(path, cancellationToken).ConfigureAwait(false))
        {
            if (!item.IsDirectory)
                total += item.Size ?? 0;
            else if (recursive)
                total += await this.GetDirectoryContentSizeAsync(CombinePath(path, item.Name), true, cancellationToken).ConfigureAwait(false) ?? 0;
        }
        return total;
    }

    /// <summary>
    /// Default resumable upload: each chunk is written to a part file "name.part&lt;n&gt;"; the
    /// context holds the number of chunks so far; completing joins the parts into the file.
    /// </summary>
    public virtual Task<UploadStream> BeginResumableUploadAsync(string fileName, CancellationToken cancellationToken = default)
        => this.OpenChunkAsync(fileName, 0, cancellationToken);
    public virtual Task<UploadStream> ContinueResumableUploadAsync(string fileName, byte[] context, CancellationToken cancellationToken = default)
        => this.OpenChunkAsync(fileName, ReadChunkCount(context), cancellationToken);
    public virtual async Task CompleteResumableUploadAsync(string fileName, byte[] context, CancellationToken cancellationToken = default)
    {
        int count = ReadChunkCount(context);
        using (var target = await this.CreateFileAsync(fileName, FileAccessHints.SequentialScan, cancellationToken).ConfigureAwait(false))
        {
            for (int i = 0; i < count; i++)
            {
                using var part = await this.OpenReadAsync(PartName(fileName, i), FileAccessHints.SequentialScan, cancellationToken).ConfigureAwait(false);
                await part.CopyToAsync(target, cancellationToken).ConfigureAwait(false);
            }
        }
        await this.CancelResumableUploadAsync(fileName, context, cancellationToken).ConfigureAwait(false);
    }
    public virtual async Task CancelResumableUploadAsync(string fileName, byte[] context, CancellationToken cancellationToken = default)
    {
        int count = ReadChunkCount(context);
        for (int i = 0; i < count; i++)
            await this.DeleteFileAsync(PartName(fileName, i), cancellationToken).ConfigureAwait(false);
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
    public virtual ValueTask DisposeAsync()
    {
        this.Dispose();
        return ValueTask.CompletedTask;
    }
    protected virtual void Dispose(bool disposing)
    {
    }

    /// <summary>
    /// Rejects relative paths that climb out of the store (a ".." segment).
    /// </summary>
    protected static void EnsurePathIsProperlyRooted(string path)
    {
        if (string.IsNullOrEmpty(path))
            return;
        foreach (var part in path.Split('/', '\\'))
        {
            if (part == "..")
                throw new ArgumentException("Invalid path specification: " + path);
        }
    }

    private async Task<UploadStream> OpenChunkAsync(string fileName, int index, CancellationToken cancellationToken)
    {
        var stream = await this.CreateFileAsync(PartName(fileName, index), FileAccessHints.SequentialScan, cancellationToken).ConfigureAwait(false);
        return new ChunkUploadStream(stream, index + 1);
    }
    private static string PartName(string fileName, int index) => $"{fileName}.part{index}";
    private static int ReadChunkCount(byte[]? context) => context is { Length: >= 4 } ? BitConverter.ToInt32(context, 0) : 0;
    private static (string parent, string name) SplitPath(string? path)
    {
        path = (path ?? string.Empty).Replace('\\', '/').Trim('/');
        int i = path.LastIndexOf('/');
        return i < 0 ? (string.Empty, path) : (path[..i], path[(i + 1)..]);
    }
    private static string CombinePath(string? path, string? name)
    {
        path = (path ?? string.Empty).TrimEnd('/');
        return path.Length == 0 ? name ?? string.Empty : path + "/" + name;
    }

    private sealed class ChunkUploadStream(Stream inner, int chunkCount) : UploadStream
    {
        public override void Write(byte[] buffer, int offset, int count)
        {
            inner.Write(buffer, offset, count);
            this.IncrementBytesWritten(count);
        }
        public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            await inner.WriteAsync(buffer.AsMemory(offset, count), cancellationToken).ConfigureAwait(false);
            this.IncrementBytesWritten(count);
        }
        public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
        {
            await inner.WriteAsync(buffer, cancellationToken).ConfigureAwait(false);
            this.IncrementBytesWritten(buffer.Length);
        }
        public override void Flush() => inner.Flush();
        public override async Task<byte[]?> CommitAsync(CancellationToken cancellationToken = default)
        {
            await inner.FlushAsync(cancellationToken).ConfigureAwait(false);
            return BitConverter.GetBytes(chunkCount);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
