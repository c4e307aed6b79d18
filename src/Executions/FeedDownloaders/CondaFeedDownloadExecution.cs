/*
 * Mirrors a Conda channel into a local feed in two passes. It reads the channel data to learn
 * every subdir and package name, asks the connector for each wanted package's versions, and
 * records one fetch entry per file whose subdir the channel lists; the base class buffers these
 * entries in a temporary stream. It then reads the entries back, downloads each archive and adds
 * it to the feed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Conda;
using Privobex.AlreFen.Feeds.Pypi;

namespace Privobex.AlreFen.Executions.FeedDownloaders;

public sealed class CondaFeedDownloadExecution : FeedDownloadExecution<CondaFeed, CondaConnector, CondaFetchInfo>
{
	private protected override async Task ExecuteAsync(CondaFeed feed, CondaConnector connector, IManualExecutionContext context, string[] packageNames)
	{
		context.Log.LogDebug("Fetching list of subdirs from channeldata.json...");
		List<CondaChannelPackageInfo> channel = await GetChannelDataAsync(connector);
		// The union of subdirs over all channel entries, with duplicates removed; a package file
		// is kept only if its subdir appears in this list.
		List<string> subdirs = channel.SelectMany(c => c.Subdirs).Distinct().ToList();
		context.Log.LogDebug($"Found {subdirs.Count} subdirs.");
		// Every file that the subdirs' repodata lists for each package of the channel (or of the
		// named packages, ignoring case) is recorded.
		HashSet<string> filter = new HashSet<string>(packageNames ?? [], StringComparer.OrdinalIgnoreCase);
		foreach (CondaChannelPackageInfo entry in channel.Where(c => filter.Count == 0 || filter.Contains(c.Name)))
		{
			await foreach (ICondaPackage package in connector.GetPackagesAsync(new PackageNameId(FeedType.Conda, entry.Name), null, context.CancellationToken))
			{
				CondaPackageManifest m = package.Manifest;
				if (subdirs.Contains(m.Subdir))
					RecordPackageToFetch(new CondaFetchInfo(m.Name, m.Version, m.Subdir, m.Build, m.Format));
			}
		}
		foreach (CondaFetchInfo item in GetPackagesToDownload())
		{
			using Stream stream = await connector.DownloadPackageAsync(item.Subdir, item.Name, item.Version.OriginalString, item.Build, item.Format, default(CancellationToken));
			// A download that returns no stream is skipped without a log entry.
			if (stream == null)
			{
				continue;
			}
			try
			{
				// With Overwrite off, an existing package raises PackageAlreadyExistsException,
				// which is logged as a warning so the remaining downloads still run.
				await feed.AddPackageAsync(stream, Overwrite ? InstallPackageOptions.None : InstallPackageOptions.DoNotOverwrite);
			}
			catch (PackageAlreadyExistsException)
			{
				context.Log.LogWarning($"{item} already exists.");
			}
		}
	}

	private protected override CondaFetchInfo ReadPackageInfo(BinaryReader reader)
	{
		string name = reader.ReadString();
		// Fields are read in the order WritePackageInfo writes them, and the version string is
		// parsed back with the Pypi version rules.
		PackageVersion<PypiVersion> version = PackageVersion<PypiVersion>.Parse(reader.ReadString(), null);
		string subdir = reader.ReadString();
		string build = reader.ReadString();
		// The archive format is stored as a single byte cast from the enum.
		CondaArchiveFormat format = (CondaArchiveFormat)reader.ReadByte();
		return new CondaFetchInfo(name, version, subdir, build, format);
	}

	private protected override void WritePackageInfo(BinaryWriter writer, CondaFetchInfo info)
	{
		writer.Write(info.Name);
		writer.Write(info.Version.OriginalString);
		writer.Write(info.Subdir);
		writer.Write(info.Build);
		writer.Write((byte)info.Format);
	}

	/// <summary>
	/// The channel's packages, one entry per name with the subdirs it is in.
	/// </summary>
	private static async Task<List<CondaChannelPackageInfo>> GetChannelDataAsync(CondaConnector connector)
	{
		ChannelDataBuilder channelBuilder = new ChannelDataBuilder();
		await connector.GetChannelDataAsync(channelBuilder);
		return channelBuilder.GetChannelData().ToList();
	}
}
