/*
 * Imports Helm charts. It lists the charts in the repository index, filters and de-duplicates
 * them, records one fetch entry per chart, then downloads each recorded chart and adds it to the
 * feed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Helm;

namespace Privobex.AlreFen.Executions.FeedDownloaders;

public sealed class HelmFeedDownloadExecution : FeedDownloadExecution<HelmFeed, HelmConnector, HelmFetchInfo>
{
	private protected override async Task ExecuteAsync(HelmFeed feed, HelmConnector connector, IManualExecutionContext context, string[] packageNames)
	{
		HashSet<string> filter = new HashSet<string>(packageNames ?? [], StringComparer.OrdinalIgnoreCase);
		// Charts are keyed by their PUrl string, and ToDictionary throws if two charts left after
		// Distinct share the same key.
		Dictionary<string, IHelmChart> allCharts = (await connector.GetChartsFromIndexYamlAsync(context.CancellationToken)).Where(c => filter.Count == 0 || filter.Contains(c.Name)).Distinct(ChartComparer.Instance).ToDictionary(c => c.PUrl.ToString());
		foreach (KeyValuePair<string, IHelmChart> chartEntry in allCharts)
		{
			RecordPackageToFetch(new HelmFetchInfo(chartEntry.Value.Name, chartEntry.Key));
		}
		foreach (HelmFetchInfo package in GetPackagesToDownload())
		{
			// Each entry read back is matched to its chart through the PUrl string stored in the
			// temporary stream.
			if (!allCharts.TryGetValue(package.PurlString, out var chart))
			{
				context.Log.LogWarning($"The Package {package} could not be found.");
				continue;
			}
			using Stream packageStream = await connector.DownloadChartAsync(chart, context.CancellationToken);
			if (packageStream == null)
			{
				context.Log.LogWarning($"The package file for {package} could not be downloaded.");
				continue;
			}
			try
			{
				// With Overwrite off, PackageAlreadyExistsException is caught and logged so the
				// loop continues.
				await feed.AddPackageAsync(packageStream, Overwrite ? InstallPackageOptions.None : InstallPackageOptions.DoNotOverwrite);
			}
			catch (PackageAlreadyExistsException)
			{
				context.Log.LogWarning($"{package} already exists.");
			}
		}
	}

	private protected override HelmFetchInfo ReadPackageInfo(BinaryReader reader)
	{
		// Reads the name and then the PUrl string, the order in which WritePackageInfo writes
		// them.
		return new HelmFetchInfo(reader.ReadString(), reader.ReadString());
	}

	private protected override void WritePackageInfo(BinaryWriter writer, HelmFetchInfo info)
	{
		writer.Write(info.Name);
		writer.Write(info.PurlString);
	}
}
