/*
 * Each path-taking override below passes its path arguments through MapAsync and hands the result
 * to the base implementation, so only names change and the inner file system does the work.
 * MapAsync resolves one segment at a time by listing the already resolved parent on the inner file
 * system, which costs one listing per segment before the real call. Copy and move map source and
 * target separately, so a new target keeps its requested casing under a parent whose casing was
 * matched.
 */
using Privobex.Extensibility.FileSystems;

namespace Privobex.AlreFen.Extensions.FileSystems;

/// <summary>
/// Presents a case-insensitive view over a case-sensitive inner file system: each path segment is
/// matched to an existing entry whose name differs only by case (an exact match wins), and a missing
/// segment keeps the name it was given. The twin of <see cref="CaseSensitiveFileSystem"/>.
/// </summary>
public class CaseInsensitiveFileSystem : WrappedFileSystem
{
    public CaseInsensitiveFileSystem(FileSystem inner)
        : base(inner)
    {
    }

    /// <summary>
    /// Reported as false because lookups through this wrapper ignore case, even though the inner
    /// file system may not.
    /// </summary>
    public override bool CaseSensitive => false;

    public override async Task CopyFileAsync(string sourceName, string targetName, bool overwrite, CancellationToken cancellationToken = default) => await base.CopyFileAsync(await this.MapAsync(sourceName, cancellationToken), await this.MapAsync(targetName, cancellationToken), overwrite, cancellationToken);
    public override async Task CreateDirectoryAsync(string directoryName, CancellationToken cancellationToken = default) => await base.CreateDirectoryAsync(await this.MapAsync(directoryName, cancellationToken), cancellationToken);
    public override async Task DeleteDirectoryAsync(string directoryName, bool recursive, CancellationToken cancellationToken = default) => await base.DeleteDirectoryAsync(await this.MapAsync(directoryName, cancellationToken), recursive, cancellationToken);
    public override async Task DeleteFileAsync(string fileName, CancellationToken cancellationToken = default) => await base.DeleteFileAsync(await this.MapAsync(fileName, cancellationToken), cancellationToken);
    public override async Task<FileSystemItem?> GetInfoAsync(string path, CancellationToken cancellationToken = default) => await base.GetInfoAsync(await this.MapAsync(path, cancellationToken), cancellationToken);
    /// <summary>
    /// The mapping is awaited before the first inner item is requested, and items are yielded
    /// unchanged, so listed names carry the inner casing rather than the casing the caller used.
    /// </summary>
    public override async IAsyncEnumerable<FileSystemItem> ListContentsAsync(string path, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var item in base.ListContentsAsync(await this.MapAsync(path, cancellationToken), cancellationToken).ConfigureAwait(false))
            yield return item;
    }
    public override async Task<Stream> OpenReadAsync(string fileName, FileAccessHints hints = FileAccessHints.None, CancellationToken cancellationToken = default) => await base.OpenReadAsync(await this.MapAsync(fileName, cancellationToken), hints, cancellationToken);
    public override async Task<Stream> CreateFileAsync(string fileName, FileAccessHints hints = FileAccessHints.None, CancellationToken cancellationToken = default) => await base.CreateFileAsync(await this.MapAsync(fileName, cancellationToken), hints, cancellationToken);
    public override async ValueTask<bool> FileExistsAsync(string fileName, CancellationToken cancellationToken = default) => await base.FileExistsAsync(await this.MapAsync(fileName, cancellationToken), cancellationToken);
    public override async ValueTask<bool> DirectoryExistsAsync(string directoryName, CancellationToken cancellationToken = default) => await base.DirectoryExistsAsync(await this.MapAsync(directoryName, cancellationToken), cancellationToken);
    public override async Task MoveFileAsync(string originalName, string newName, bool overwrite, CancellationToken cancellationToken = default) => await base.MoveFileAsync(await this.MapAsync(originalName, cancellationToken), await this.MapAsync(newName, cancellationToken), overwrite, cancellationToken);
    public override async Task<UploadStream> BeginResumableUploadAsync(string fileName, CancellationToken cancellationToken = default) => await base.BeginResumableUploadAsync(await this.MapAsync(fileName, cancellationToken), cancellationToken);
    public override async Task<UploadStream> ContinueResumableUploadAsync(string fileName, byte[] context, CancellationToken cancellationToken = default) => await base.ContinueResumableUploadAsync(await this.MapAsync(fileName, cancellationToken), context, cancellationToken);
    public override async Task CompleteResumableUploadAsync(string fileName, byte[] context, CancellationToken cancellationToken = default) => await base.CompleteResumableUploadAsync(await this.MapAsync(fileName, cancellationToken), context, cancellationToken);
    public override async Task CancelResumableUploadAsync(string fileName, byte[] context, CancellationToken cancellationToken = default) => await base.CancelResumableUploadAsync(await this.MapAsync(fileName, cancellationToken), context, cancellationToken);
    public override async ValueTask<long?> GetDirectoryContentSizeAsync(string path, bool recursive, CancellationToken cancellationToken = default) => await base.GetDirectoryContentSizeAsync(await this.MapAsync(path, cancellationToken), recursive, cancellationToken);

    /// <summary>
    /// Returns the inner path whose segments match the given ones ignoring case.
    /// </summary>
    private async ValueTask<string> MapAsync(string? path, CancellationToken cancellationToken)
    {
        // Null and empty paths are handed on unmapped, so the inner file system decides what they
        // mean.
        if (string.IsNullOrEmpty(path))
            return path!;

        // Outer slashes are dropped, so the mapped path never starts with '/'; a doubled slash
        // leaves an empty segment, which matches nothing and is filtered out of the joined result.
        var parts = path.Trim('/').Split('/');
        // The empty string lists the inner root and is the prefix each matched segment is appended
        // to.
        var native = string.Empty;
        for (int i = 0; i < parts.Length; i++)
        {
            string? match = null;
            try
            {
                // An exact name stops the scan at once. Otherwise the first case-insensitive hit
                // is kept while the scan goes on looking for an exact one. With entries "Docs"
                // then "docs", "docs" maps to "docs", while "DOCS" maps to "Docs".
                await foreach (var item in this.InnerFileSystem.ListContentsAsync(native, cancellationToken).ConfigureAwait(false))
                {
                    if (item.Name == parts[i])
                    {
                        match = item.Name;
                        break;
                    }
                    if (match is null && string.Equals(item.Name, parts[i], StringComparison.OrdinalIgnoreCase))
                        match = item.Name;
                }
            }
            catch (DirectoryNotFoundException)
            {
            }

            // Nothing below a missing segment can exist, so the rest keeps the given names.
            if (match is null)
                return string.Join('/', parts[i..].Prepend(native).Where(s => s.Length > 0));

            // Worked example: "/Data/report.TXT" over an inner "data/Report.txt" gives "data",
            // then "data/Report.txt". If only "data" exists, the next segment misses and the
            // result is "data/report.TXT".
            native = native.Length == 0 ? match : native + "/" + match;
        }

        return native;
    }
}
