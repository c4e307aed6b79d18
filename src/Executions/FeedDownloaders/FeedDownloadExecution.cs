/*
 * Runs a feed import in two phases that subclasses drive from their ExecuteAsync override. The
 * public ExecuteAsync loads and deletes the stored connection file, checks the feed and connector
 * types, and then calls the override with a fresh temporary stream. The override first calls
 * RecordPackageToFetch for each package it finds, which serializes the package to that stream. It
 * then enumerates GetPackagesToDownload, which rewinds the stream, reads the entries back and
 * updates the progress fields that GetProgress reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.IO;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds;
using Privobex.Serialization;

namespace Privobex.AlreFen.Executions.FeedDownloaders;

public abstract class FeedDownloadExecution<TFeed, TConnector, TPackageFetchInfo> : FeedDownloadExecution where TFeed : Feed<TConnector> where TConnector : Connector where TPackageFetchInfo : IPackageFetchInfo
{
	private ILogSink log;

	private Stream tempStream;

	/// <summary>
	/// Count of entries written to tempStream; GetPackagesToDownload reads exactly this many back.
	/// </summary>
	private volatile int totalPackages;

	private volatile int downloadIndex;

	private volatile string downloadName;

	private CancellationToken cancellationToken;

	private TConnector connector;

	private protected FeedDownloadExecution()
	{
	}

	private protected abstract Task ExecuteAsync(TFeed feed, TConnector connector, IManualExecutionContext context, string[] packageNames);

	private protected abstract void WritePackageInfo(BinaryWriter writer, TPackageFetchInfo info);

	private protected abstract TPackageFetchInfo ReadPackageInfo(BinaryReader reader);

	public override ActiveExecutionStatus GetProgress()
	{
		// An index of zero means no entry has been read back yet, so the listing phase is
		// reported; when there are no packages, it stays zero.
		if (downloadIndex == 0)
		{
			return new ActiveExecutionStatus("Getting list of packages...", null);
		}
		// For example, the third of twelve packages gives 3 / 12 * 100 = 25 percent.
		return new ActiveExecutionStatus("Downloading " + downloadName + "...", (int)((double)downloadIndex / (double)totalPackages * 100.0));
	}

	public override async Task ExecuteAsync(IManualExecutionContext context)
	{
		log = context.Log;
		cancellationToken = context.CancellationToken;
		IList<TemporaryFiles> connectionFiles = await DB.TemporaryFiles_GetFilesAsync(ConnectionInfoId);
		TemporaryFiles fileInfo = connectionFiles.FirstOrDefault();
		if (fileInfo?.Content_Bytes == null)
		{
			context.Log.LogError("Could not find connection information: " + ConnectionInfoId + "; try running an import again.");
			return;
		}
		// The connection file is deleted as soon as it is read, before the feed and configuration
		// are checked, so any later failure needs a new import.
		await DB.TemporaryFiles_DeleteFileAsync(ConnectionInfoId);
		using Feed feed = Feed.GetFeed(FeedId, null);
		if (feed is not TFeed typedFeed)
		{
			context.Log.LogError("Invalid feed type.");
			return;
		}
		if (!Persistence.TryDeserializeFromPersistedObjectXml<FeedDownloadConnectionInfo>(PrivobexLib.UTF8Encoding.GetString(fileInfo.Content_Bytes), out var info, true))
		{
			context.Log.LogError("Invalid connection configuration: " + ConnectionInfoId + ".");
		}
		else if (Connector.CreateConnector(info) is not TConnector typedConnector)
		{
			context.Log.LogError("Invalid connector type.");
		}
		else
		{
			connector = typedConnector;
			context.Log.LogInformation($"Connecting to {feed.FeedTypeName} feed using {connector.ConnectorUrl}...");
			context.Log.LogInformation("Getting list of packages...");
			tempStream = new TemporaryStream();
			try
			{
				await ExecuteAsync(typedFeed, typedConnector, context, info.PackageNames).ConfigureAwait(false);
				context.Log.LogInformation("Import complete.");
			}
			catch (OperationCanceledException)
			{
				context.Log.LogError("Import canceled.");
			}
			catch (CancelException ex)
			{
				context.Log.LogError(ex.Message);
			}
			finally
			{
				tempStream.Dispose();
			}
		}
	}

	private protected void RecordPackageToFetch(TPackageFetchInfo packageFetchInfo)
	{
		cancellationToken.ThrowIfCancellationRequested();
		if (connector == null || tempStream == null)
		{
			throw new InvalidOperationException("ExecuteAsync did not initialize connector or tempStream");
		}
		// Packages the connector does not include are neither written nor counted.
		if (!connector.IsPackageIncluded(packageFetchInfo.Name))
		{
			return;
		}
		using BinaryWriter writer = new BinaryWriter(tempStream, PrivobexLib.UTF8Encoding, leaveOpen: true);
		WritePackageInfo(writer, packageFetchInfo);
		// The entry is written and counted before the limit check. With MaxCount 2, the first two
		// calls see 0 and 1, and the third sees 2 and throws, which ends the run. A MaxCount of
		// zero or less disables the limit.
		if (totalPackages++ >= MaxCount && MaxCount > 0)
		{
			throw new CancelException($"The remote feed has more than the maximum configured number of packages ({MaxCount}).");
		}
		log?.LogDebug($"Discovered {packageFetchInfo}...");
	}

	private protected IEnumerable<TPackageFetchInfo> GetPackagesToDownload()
	{
		if (tempStream == null)
		{
			throw new InvalidOperationException("ExecuteAsync did not initialize connector or tempStream");
		}
		log?.LogInformation($"Found {totalPackages} in remote feed.");
		// This must follow all RecordPackageToFetch calls: the stream is rewound here, and entries
		// are read lazily, one per step of the caller's loop.
		tempStream.Position = 0L;
		using BinaryReader reader = new BinaryReader(tempStream, PrivobexLib.UTF8Encoding, leaveOpen: true);
		for (int i = 0; i < totalPackages; i++)
		{
			cancellationToken.ThrowIfCancellationRequested();
			downloadIndex = i + 1;
			TPackageFetchInfo pkg = ReadPackageInfo(reader);
			downloadName = pkg.ToString();
			log?.LogDebug($"Downloading {pkg}...");
			yield return pkg;
		}
	}

	private sealed class CancelException : Exception
	{
		public CancelException(string message)
			: base(message)
		{
		}
	}
}
