/*
 * Serves as a base for file systems that decorate another FileSystem. Each override here passes
 * its arguments unchanged to InnerFileSystem, so a subclass overrides only the operations it
 * alters and inherits pass-through for the rest. Wrappers can be nested, and InnermostFileSystem
 * walks that chain down to the first layer that is not a wrapper. Case sensitivity is reported
 * from the inner layer. The wrapper owns the inner file system and disposes it along with itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Privobex.Extensibility.FileSystems;

namespace Privobex.AlreFen.Extensions.FileSystems;

public abstract class WrappedFileSystem : FileSystem
{
    /// <summary>
    /// A null inner throws here, so InnerFileSystem is non-null for the wrapper's whole lifetime.
    /// </summary>
    protected WrappedFileSystem(FileSystem inner)
    {
        this.InnerFileSystem = inner ?? throw new ArgumentNullException(nameof(inner));
    }

    public FileSystem InnerFileSystem { get; }
    /// <summary>
    /// Example: if A wraps B and B wraps a DirectoryFileSystem, A.InnerFileSystem is B and
    /// A.InnermostFileSystem is the DirectoryFileSystem. When the inner layer is not a wrapper, the
    /// loop runs zero times and returns it.
    /// </summary>
    public FileSystem InnermostFileSystem
    {
        get
        {
            var inner = this.InnerFileSystem;
            while (inner is WrappedFileSystem nested)
                inner = nested.InnerFileSystem;
            return inner;
        }
    }

    public override bool CaseSensitive => this.InnerFileSystem.CaseSensitive;

    /// <summary>
    /// Names pass through untouched, and these defaults share no common hook. A subclass that
    /// rewrites paths must therefore override every member that takes a path.
    /// </summary>
    public override Task CopyFileAsync(string sourceName, string targetName, bool overwrite, CancellationToken cancellationToken = default) => this.InnerFileSystem.CopyFileAsync(sourceName, targetName, overwrite, cancellationToken);
    public override Task CreateDirectoryAsync(string directoryName, CancellationToken cancellationToken = default) => this.InnerFileSystem.CreateDirectoryAsync(directoryName, cancellationToken);
    public override Task DeleteDirectoryAsync(string directoryName, bool recursive, CancellationToken cancellationToken = default) => this.InnerFileSystem.DeleteDirectoryAsync(directoryName, recursive, cancellationToken);
    public override Task DeleteFileAsync(string fileName, CancellationToken cancellationToken = default) => this.InnerFileSystem.DeleteFileAsync(fileName, cancellationToken);
    public override Task<FileSystemItem?> GetInfoAsync(string path, CancellationToken cancellationToken = default) => this.InnerFileSystem.GetInfoAsync(path, cancellationToken);
    public override IAsyncEnumerable<FileSystemItem> ListContentsAsync(string path, CancellationToken cancellationToken = default) => this.InnerFileSystem.ListContentsAsync(path, cancellationToken);
    public override Task<Stream> OpenReadAsync(string fileName, FileAccessHints hints = FileAccessHints.None, CancellationToken cancellationToken = default) => this.InnerFileSystem.OpenReadAsync(fileName, hints, cancellationToken);
    public override Task<Stream> CreateFileAsync(string fileName, FileAccessHints hints = FileAccessHints.None, CancellationToken cancellationToken = default) => this.InnerFileSystem.CreateFileAsync(fileName, hints, cancellationToken);

    public override ValueTask<bool> FileExistsAsync(string fileName, CancellationToken cancellationToken = default) => this.InnerFileSystem.FileExistsAsync(fileName, cancellationToken);
	public override ValueTask<bool> DirectoryExistsAsync(string directoryName, CancellationToken cancellationToken = default) => this.InnerFileSystem.DirectoryExistsAsync(directoryName, cancellationToken);
	public override Task MoveFileAsync(string originalName, string newName, bool overwrite, CancellationToken cancellationToken = default) => this.InnerFileSystem.MoveFileAsync(originalName, newName, overwrite, cancellationToken);

	/// <summary>
	/// Begin, Continue, Complete and Cancel receive the same file name and context for one upload.
	/// A subclass that maps names must map them identically in all four, or the inner layer will
	/// see different files.
	/// </summary>
	public override Task<UploadStream> BeginResumableUploadAsync(string fileName, CancellationToken cancellationToken = default) => this.InnerFileSystem.BeginResumableUploadAsync(fileName, cancellationToken);
	public override Task<UploadStream> ContinueResumableUploadAsync(string fileName, byte[] context, CancellationToken cancellationToken = default) => this.InnerFileSystem.ContinueResumableUploadAsync(fileName, context, cancellationToken);
	public override Task CompleteResumableUploadAsync(string fileName, byte[] context, CancellationToken cancellationToken = default) => this.InnerFileSystem.CompleteResumableUploadAsync(fileName, context, cancellationToken);
	public override Task CancelResumableUploadAsync(string fileName, byte[] context, CancellationToken cancellationToken = default) => this.InnerFileSystem.CancelResumableUploadAsync(fileName, context, cancellationToken);

	/// <summary>
	/// The inner layer's own implementation answers size queries as well.
	/// </summary>
	public override ValueTask<long?> GetDirectoryContentSizeAsync(string path, bool recursive, CancellationToken cancellationToken = default) => this.InnerFileSystem.GetDirectoryContentSizeAsync(path, recursive, cancellationToken);

	/// <summary>
	/// DisposeAsync disposes only the inner file system, while Dispose(true) disposes it and then
	/// runs base disposal. In both cases the inner instance is unusable afterwards for anything
	/// else that holds it.
	/// </summary>
	public override ValueTask DisposeAsync() => this.InnerFileSystem.DisposeAsync();
	protected override void Dispose(bool disposing)
	{
		if (disposing)
			this.InnerFileSystem.Dispose();
		base.Dispose(disposing);
	}
}
