/*
 * Exposes a directory on disk or a network share through the FileSystem contract. Each relative
 * name is mapped to an absolute path by GetAbsolutePath and then handed to the PathEx, FileEx and
 * DirectoryEx helpers. RootDirectory is persisted and must hold an absolute path, because
 * GetAbsolutePath throws on every call until it does. The work runs synchronously and returns
 * completed tasks, so the cancellation tokens are not consulted. Resumable uploads write straight
 * into the target file through DirectoryUploadStream. Begin creates or truncates the file,
 * continue appends to it, and cancel deletes it.
 */
using System.ComponentModel;
using Privobex.Extensibility.FileSystems;
using Privobex.IO;
using Privobex.Serialization;

namespace Privobex.AlreFen.Extensions.FileSystems;

[Description("Storage backed by a directory on disk or a network share.")]
[DisplayName("Default")]
public class DirectoryFileSystem : FileSystem
{
    /// <summary>
    /// Leaves RootDirectory null, so it must be assigned before any operation or GetAbsolutePath
    /// throws.
    /// </summary>
    public DirectoryFileSystem()
    {
    }
    public DirectoryFileSystem(string rootDirectory) => this.RootDirectory = rootDirectory;

    [Persistent]
    public string RootDirectory { get; set; }

	/// <summary>
	/// True only on Linux; every other OS reports false.
	/// </summary>
	public override bool CaseSensitive => OperatingSystem.IsLinux();

	public override Task CreateDirectoryAsync(string directoryName, CancellationToken cancellationToken = default)
	{
		DirectoryEx.Create(this.GetAbsolutePath(directoryName));
		return Task.CompletedTask;
	}
	/// <summary>
	/// The non-recursive branch uses Directory.Delete with recursive false, which throws if the
	/// directory still has entries.
	/// </summary>
	public override Task DeleteDirectoryAsync(string directoryName, bool recursive, CancellationToken cancellationToken = default)
	{
		var absolutePath = this.GetAbsolutePath(directoryName);
		if (recursive)
		{
			DirectoryEx.Delete(absolutePath);
		}
		else
		{
			Directory.Delete(absolutePath, false);
		}
		return Task.CompletedTask;
	}
	/// <summary>
	/// Hints are mapped to FileOptions as follows. Asynchronous carries over directly, and without
	/// SequentialScan the file is opened for RandomAccess. The share mode allows other readers and
	/// deletion while the stream is open.
	/// </summary>
	public override Task<Stream> OpenReadAsync(string fileName, FileAccessHints hints = FileAccessHints.None, CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrEmpty(fileName))
		{
			throw new ArgumentNullException(nameof(fileName));
		}
		var absolutePath = this.GetAbsolutePath(fileName);
		var fileOptions = FileOptions.None;
		if (hints.HasFlag(FileAccessHints.Asynchronous))
		{
			fileOptions |= FileOptions.Asynchronous;
		}
		fileOptions |= hints.HasFlag(FileAccessHints.SequentialScan) ? FileOptions.SequentialScan : FileOptions.RandomAccess;
		return Task.FromResult<Stream>(FileEx.Open(absolutePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete, fileOptions));
	}
	/// <summary>
	/// The parent directory is created first, so a name like "a/b/c.txt" works even when "a/b" is
	/// absent. FileMode.Create truncates an existing file, and only Delete sharing is allowed.
	/// </summary>
	public override Task<Stream> CreateFileAsync(string fileName, FileAccessHints hints = FileAccessHints.None, CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrEmpty(fileName))
		{
			throw new ArgumentNullException(nameof(fileName));
		}
		var absolutePath = this.GetAbsolutePath(fileName);
		DirectoryEx.Create(PathEx.GetDirectoryName(absolutePath));
		var fileOptions = FileOptions.None;
		if (hints.HasFlag(FileAccessHints.Asynchronous))
		{
			fileOptions |= FileOptions.Asynchronous;
		}
		fileOptions |= hints.HasFlag(FileAccessHints.SequentialScan) ? FileOptions.SequentialScan : FileOptions.RandomAccess;
		return Task.FromResult<Stream>(FileEx.Open(absolutePath, FileMode.Create, FileAccess.Write, FileShare.Delete, fileOptions));
	}
	public override Task DeleteFileAsync(string fileName, CancellationToken cancellationToken = default)
	{
		FileEx.Delete(this.GetAbsolutePath(fileName));
		return Task.CompletedTask;
	}
	/// <summary>
	/// Windows uses DirectoryEx.GetFileSystemInfos. Other platforms enumerate a DirectoryInfo and
	/// drop "." and ".." entries, returning an empty sequence if building that query throws.
	/// </summary>
	public override IAsyncEnumerable<FileSystemItem> ListContentsAsync(string path, CancellationToken cancellationToken = default)
	{
		if (OperatingSystem.IsWindows())
		{
			return DirectoryEx.GetFileSystemInfos(this.GetAbsolutePath(path), MaskingContext.Default)
				.Select(d => (FileSystemItem)new FileInfo(d))
				.ToAsyncEnumerable();
		}

		var directory = new DirectoryInfo(this.GetAbsolutePath(path));
		try
		{
			return directory.EnumerateFileSystemInfos()
				.Where(i => i.Name != "." && i.Name != "..")
				.Select(i => (FileSystemItem)new FileInfo(i))
				.ToAsyncEnumerable();
		}
		catch
		{
			return AsyncEnumerable.Empty<FileSystemItem>();
		}
	}
	public override Task CopyFileAsync(string sourceName, string targetName, bool overwrite, CancellationToken cancellationToken = default)
	{
		FileEx.Copy(this.GetAbsolutePath(sourceName), this.GetAbsolutePath(targetName), overwrite);
		return Task.CompletedTask;
	}
	public override Task MoveFileAsync(string originalName, string newName, bool overwrite, CancellationToken cancellationToken = default)
	{
		FileEx.Move(this.GetAbsolutePath(originalName), this.GetAbsolutePath(newName), overwrite);
		return Task.CompletedTask;
	}
	public override ValueTask<bool> FileExistsAsync(string fileName, CancellationToken cancellationToken = default) => ValueTask.FromResult(FileEx.Exists(this.GetAbsolutePath(fileName)));
	public override ValueTask<bool> DirectoryExistsAsync(string directoryName, CancellationToken cancellationToken = default) => ValueTask.FromResult(DirectoryEx.Exists(this.GetAbsolutePath(directoryName)));

	/// <summary>
	/// Looks the path up as a file first, then as a directory. Exceptions from either lookup are
	/// swallowed, so a missing path and a failing lookup both yield null.
	/// </summary>
	public override Task<FileSystemItem?> GetInfoAsync(string path, CancellationToken cancellationToken = default)
	{
		var absolutePath = this.GetAbsolutePath(path);
		try
		{
			var file = FileEx.GetInfo(absolutePath);
			if (file is not null)
			{
				return Task.FromResult<FileSystemItem?>(new FileInfo(file));
			}
		}
		catch
		{
		}

		try
		{
			var directory = DirectoryEx.GetInfo(absolutePath);
			if (directory is not null)
			{
				return Task.FromResult<FileSystemItem?>(new FileInfo(directory));
			}
		}
		catch
		{
		}

		return Task.FromResult<FileSystemItem?>(null);
	}

	/// <summary>
	/// Begin uses FileMode.Create and Continue uses FileMode.Append on the same path. A resumed
	/// upload therefore adds bytes after those written in earlier sessions. Neither method reads
	/// the context argument.
	/// </summary>
	public override Task<UploadStream> BeginResumableUploadAsync(string fileName, CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrEmpty(fileName))
		{
			throw new ArgumentNullException(nameof(fileName));
		}
		
		var absolutePath = this.GetAbsolutePath(fileName);
		DirectoryEx.Create(PathEx.GetDirectoryName(absolutePath));

		var stream = FileEx.Open(
			absolutePath, 
			FileMode.Create,
			FileAccess.Write, 
			FileShare.Delete, 
			FileOptions.SequentialScan | FileOptions.Asynchronous
		);

		return Task.FromResult<UploadStream>(new DirectoryUploadStream(stream));
	}
    public override Task<UploadStream> ContinueResumableUploadAsync(string fileName, byte[] context, CancellationToken cancellationToken = default)
    {
		if (string.IsNullOrEmpty(fileName))
		{
			throw new ArgumentNullException(nameof(fileName));
		}

		var absolutePath = this.GetAbsolutePath(fileName);
		DirectoryEx.Create(PathEx.GetDirectoryName(absolutePath));
		
		var stream = FileEx.Open(
			absolutePath, 
			FileMode.Append,
			FileAccess.Write, 
			FileShare.Delete, 
			FileOptions.SequentialScan | FileOptions.Asynchronous
		);

		return Task.FromResult<UploadStream>(new DirectoryUploadStream(stream));
    }
    /// <summary>
    /// Nothing is moved or renamed, because the uploaded bytes were written into the final file
    /// from the start.
    /// </summary>
    public override Task CompleteResumableUploadAsync(string fileName, byte[] context, CancellationToken cancellationToken = default)
    {
		if (string.IsNullOrEmpty(fileName))
		{
			throw new ArgumentNullException(nameof(fileName));
		}

        return Task.CompletedTask;
    }
	/// <summary>
	/// Removes the partial file and ignores any failure, including a file that no longer exists.
	/// </summary>
	public override async Task CancelResumableUploadAsync(string fileName, byte[] context, CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrEmpty(fileName))
		{
			throw new ArgumentNullException(nameof(fileName));
		}

		try
		{
			await this.DeleteFileAsync(fileName).ConfigureAwait(false);
		}
		catch 
		{
		}
	}

	/// <summary>
	/// Requires a rooted RootDirectory and rejects a rooted relativePath. A null or empty name maps
	/// to the root itself. The name is then passed to EnsurePathIsProperlyRooted. Forward slashes
	/// are turned into the platform separator before the name is combined with the root.
	/// </summary>
	private string GetAbsolutePath(string? relativePath)
	{
		var root = this.RootDirectory;
		if (!PathEx.IsPathRooted(root ?? string.Empty))
			throw new InvalidOperationException("Expected absolute path for file system root directory.");

		relativePath ??= string.Empty;
		if (PathEx.IsPathRooted(relativePath))
			throw new ArgumentException("Invalid path specification: " + relativePath);

		EnsurePathIsProperlyRooted(relativePath);

		return PathEx.Combine(Path.DirectorySeparatorChar, root, relativePath.Replace('/', Path.DirectorySeparatorChar));
	}

    /// <summary>
    /// Adapts both PrivobexLib slim infos and System.IO infos to FileSystemItem.
    /// </summary>
    private sealed class FileInfo : FileSystemItem
    {
        /// <summary>
        /// Size is set only when the slim info is a SlimFileInfo, so directories get a null Size.
        /// </summary>
        public FileInfo(SlimFileSystemInfo i)
        {
			this.Name = i.Name;
            this.Size = (i as SlimFileInfo)?.Size;
			this.LastModifyTime = new DateTimeOffset(i.LastWriteTimeUtc, TimeSpan.Zero);
        }

        /// <summary>
        /// Only System.IO.FileInfo supplies a Length, so DirectoryInfo entries get a null Size.
        /// </summary>
        public FileInfo(System.IO.FileSystemInfo i)
        {
            this.Name = i.Name;
            this.Size = (i as System.IO.FileInfo)?.Length;
            this.LastModifyTime = new DateTimeOffset(i.LastWriteTimeUtc, TimeSpan.Zero);
        }

		public override string Name { get; }
		public override long? Size { get; }
		/// <summary>
		/// Directory status comes from the missing size, so a zero-length file still has Size 0 and
		/// counts as a file.
		/// </summary>
		public override bool IsDirectory => !this.Size.HasValue;
		public override DateTimeOffset? LastModifyTime { get; }
	}
}
