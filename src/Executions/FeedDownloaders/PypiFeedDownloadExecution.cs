/*
 * Imports PyPI files into a feed. Each given project name, or every name in the simple index when
 * none are given, is looked up, and each of its files is recorded with its URL, file name and
 * project name. The recorded files are then downloaded by URL and added to the feed. The file name
 * is passed in the install context along with the stream.
 */
using System.IO;
using Privobex.Diagnostics;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Pypi;

namespace Privobex.AlreFen.Executions.FeedDownloaders;

internal sealed class PypiFeedDownloadExecution : FeedDownloadExecution<PypiFeed, PypiConnector, PypiFetchInfo>
{
    private protected override async Task ExecuteAsync(PypiFeed feed, PypiConnector connector, IManualExecutionContext context, string[] packageNames)
    {
        var names = packageNames?.Length > 0
            ? new(packageNames)
            : await connector.GetSimpleProjectNamesAsync(context.CancellationToken).ToListAsync();

        foreach (string name in names)
        {
            var result = await connector.GetSimpleProjectDetailAsync(name, context.CancellationToken);
            // A project with no detail is skipped without a warning.
            if (result != null)
                foreach (var file in result.Files)
                    this.RecordPackageToFetch(new PypiFetchInfo(file.Url, file.Filename, result.Name));
        }

        foreach (var package in this.GetPackagesToDownload())
        {
            using var stream = await connector.DownloadPackageFromUrlAsync(package.Url);
            // A null stream skips the file without a log entry.
            if (stream != null)
            {
                try
                {
                    await feed.AddPackageAsync(
                        stream,
                        options: this.Overwrite ? InstallPackageOptions.Overwrite : InstallPackageOptions.DoNotOverwrite,
                        context: new() { FileName = package.FileName },
                        cancellationToken: context.CancellationToken
                    );
                }
                catch (PackageAlreadyExistsException)
                {
                    context.Log.LogWarning($"{package} already exists.");
                }
            }
        }
    }

    private protected override void WritePackageInfo(BinaryWriter writer, PypiFetchInfo info)
    {
        writer.Write(info.FileName);
        writer.Write(info.Url);
        writer.Write(info.Name);
    }

    /// <summary>
    /// Reads the file name, the URL and the project name in write order, then passes them in the
    /// constructor's order, which puts the URL first.
    /// </summary>
    private protected override PypiFetchInfo ReadPackageInfo(BinaryReader reader)
    {
        string file = reader.ReadString();
        string url = reader.ReadString();
        string name = reader.ReadString();
        return new PypiFetchInfo(url, file, name);
    }
}
