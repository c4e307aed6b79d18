/*
 * Records one timing sample per file-system operation while passing every call through unchanged
 * to the wrapped file system. Each override creates a FileSystemEventMetric before delegating,
 * stores any exception on it, rethrows, and completes it in a finally block, so each call writes
 * exactly one sample whether it succeeds or fails. Samples are labelled with the calling method's
 * name and the innermost file system's type. Streams from opening or creating files are returned
 * wrapped in FileSystemStreamShim under that same type name.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Gibraltar.Agent;
using Gibraltar.Agent.Metrics;
using Privobex.Extensibility.FileSystems;
using Privobex.AlreFen.Diagnostics;

namespace Privobex.AlreFen.Extensions.FileSystems;

public sealed class LoupeWrappedFileSystem(FileSystem fileSystem) : WrappedFileSystem(fileSystem)
{
	public override async Task CopyFileAsync(string sourceName, string targetName, bool overwrite, CancellationToken cancellationToken = default)
	{
		// Created before the inner call so the stopwatch also covers time spent awaiting it; the
		// catch keeps the exception on the sample and rethrows it unchanged.
		var metric = this.CreateMetric();
		try
		{
			await this.InnerFileSystem.CopyFileAsync(sourceName, targetName, overwrite, cancellationToken).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			metric.Error = ex;
			throw;
		}
		finally
		{
			metric.Complete();
		}
	}

	public override async Task CreateDirectoryAsync(string directoryName, CancellationToken cancellationToken = default)
	{
		var metric = this.CreateMetric();
		try
		{
			await this.InnerFileSystem.CreateDirectoryAsync(directoryName, cancellationToken).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			metric.Error = ex;
			throw;
		}
		finally
		{
			metric.Complete();
		}
	}

	public override async Task DeleteDirectoryAsync(string directoryName, bool recursive, CancellationToken cancellationToken = default)
	{
		var metric = this.CreateMetric();
		try
		{
			await this.InnerFileSystem.DeleteDirectoryAsync(directoryName, recursive, cancellationToken).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			metric.Error = ex;
			throw;
		}
		finally
		{
			metric.Complete();
		}
	}

	public override async Task DeleteFileAsync(string fileName, CancellationToken cancellationToken = default)
	{
		var metric = this.CreateMetric();
		try
		{
			await this.InnerFileSystem.DeleteFileAsync(fileName, cancellationToken).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			metric.Error = ex;
			throw;
		}
		finally
		{
			metric.Complete();
		}
	}

	public override async Task<FileSystemItem?> GetInfoAsync(string path, CancellationToken cancellationToken = default)
	{
		var metric = this.CreateMetric();
		try
		{
			return await this.InnerFileSystem.GetInfoAsync(path, cancellationToken).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			metric.Error = ex;
			throw;
		}
		finally
		{
			metric.Complete();
		}
	}

	/// <summary>
	/// As an async iterator, this body starts only when enumeration begins, so the metric's
	/// duration runs from the first MoveNextAsync until the enumeration ends or is disposed,
	/// including time the consumer spends between items.
	/// </summary>
	public override async IAsyncEnumerable<FileSystemItem> ListContentsAsync(string? path, [EnumeratorCancellation] CancellationToken cancellationToken = default)
	{
		var metric = this.CreateMetric();
		// C# forbids yield return inside a try that has a catch clause, so this method has only a
		// finally, and exceptions from the inner listing leave Error unset.
		try
		{
			await foreach (var item in this.InnerFileSystem.ListContentsAsync(path, cancellationToken).ConfigureAwait(false))
				yield return item;
		}
		finally
		{
			metric.Complete();
		}
	}

	/// <summary>
	/// The metric times only the opening of the stream; later reads go through the shim, which
	/// receives the type name rather than this sample.
	/// </summary>
	public override async Task<Stream?> OpenReadAsync(string fileName, FileAccessHints hints = FileAccessHints.None, CancellationToken cancellationToken = default)
	{
		var metric = this.CreateMetric();
		try
		{
			var stream = await this.InnerFileSystem.OpenReadAsync(fileName, hints, cancellationToken).ConfigureAwait(false);
			// A null from the inner file system is passed through without wrapping.
			return stream != null ? new FileSystemStreamShim(stream, metric.FileSystemType) : null;
		}
		catch (Exception ex)
		{
			metric.Error = ex;
			throw;
		}
		finally
		{
			metric.Complete();
		}
	}

	public override async Task<Stream?> CreateFileAsync(string fileName, FileAccessHints hints = FileAccessHints.None, CancellationToken cancellationToken = default)
	{
		var metric = this.CreateMetric();
		try
		{
			var stream = await this.InnerFileSystem.CreateFileAsync(fileName, hints, cancellationToken).ConfigureAwait(false);
			return stream != null ? new FileSystemStreamShim(stream, metric.FileSystemType) : null;
		}
		catch (Exception ex)
		{
			metric.Error = ex;
			throw;
		}
		finally
		{
			metric.Complete();
		}
	}

	public override async ValueTask<bool> DirectoryExistsAsync(string directoryName, CancellationToken cancellationToken = default)
	{
		var metric = this.CreateMetric();
		try
		{
			return await this.InnerFileSystem.DirectoryExistsAsync(directoryName, cancellationToken).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			metric.Error = ex;
			throw;
		}
		finally
		{
			metric.Complete();
		}
	}

	public override async ValueTask<bool> FileExistsAsync(string fileName, CancellationToken cancellationToken = default)
	{
		var metric = this.CreateMetric();
		try
		{
			return await this.InnerFileSystem.FileExistsAsync(fileName, cancellationToken).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			metric.Error = ex;
			throw;
		}
		finally
		{
			metric.Complete();
		}
	}

	public override async Task MoveFileAsync(string originalName, string newName, bool overwrite, CancellationToken cancellationToken = default)
	{
		var metric = this.CreateMetric();
		try
		{
			await this.InnerFileSystem.MoveFileAsync(originalName, newName, overwrite, cancellationToken).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			metric.Error = ex;
			throw;
		}
		finally
		{
			metric.Complete();
		}
	}

	/// <summary>
	/// CallerMemberName fills name with the calling override's name, for example "CopyFileAsync",
	/// so the null-forgiving operator relies on callers never passing an explicit null.
	/// </summary>
	private FileSystemEventMetric CreateMetric([CallerMemberName] string? name = null)
	{
		// InnermostFileSystem is used so the recorded type is the underlying file system's class,
		// not another wrapper in the chain.
		return new(name!, this.InnermostFileSystem);
	}

	[EventMetric("Privobex", "FileSystem", "Operations")]
	private sealed class FileSystemEventMetric
	{
		/// <summary>
		/// Takes the runtime class name, so a file system of class LocalFileSystem is recorded as
		/// "LocalFileSystem".
		/// </summary>
		public FileSystemEventMetric(string name, FileSystem fileSystem)
			: this(name, fileSystem.GetType().Name)
		{
		}

		public FileSystemEventMetric(string name, string fileSystemType)
		{
			this.Name = name;
			this.FileSystemType = fileSystemType;
		}

		[EventMetricValue("StartTime", SummaryFunction.Count, null, Caption = "Start Time")]
		public DateTimeOffset StartTime { get; } = DateTimeOffset.Now;

		[EventMetricValue("Name", SummaryFunction.Count, null)]
		public string Name { get; }

		[EventMetricValue("Duration", SummaryFunction.Average, "ms")]
		public TimeSpan Duration => this.stopwatch.Elapsed;

		[EventMetricValue("FileSystemType", SummaryFunction.Count, null, Caption = "File System Type")]
		public string FileSystemType { get; }

		[EventMetricValue("Error", SummaryFunction.Count, null)]
		public Exception? Error { get; set; }

		/// <summary>
		/// Must run once per instance: stopping first fixes Duration, so the written sample reports
		/// the operation's elapsed time instead of a still-running value.
		/// </summary>
		public void Complete()
		{
			this.stopwatch.Stop();
			EventMetric.Write(this);
		}

		/// <summary>
		/// Field initializers run before the constructor body, so timing starts when the metric is
		/// constructed, close to when StartTime is captured.
		/// </summary>
		private readonly Stopwatch stopwatch = Stopwatch.StartNew();
	}
}
