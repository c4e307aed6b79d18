/*
 * Imports NuGet packages into a feed. It first records every version to fetch, either for each
 * named package through the V3 version list or for every package from paging an empty V3 search.
 * It then downloads each recorded entry and adds it to the feed. The inherited Overwrite setting
 * decides whether existing packages are replaced. Entries go to and from a binary stream as the id
 * and the normalized version.
 */
using System.IO;
using Privobex.Diagnostics;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.NuGet;

namespace Privobex.AlreFen.Executions.FeedDownloaders;

public sealed class NuGetFeedDownloadExecution : FeedDownloadExecution<NuGetFeed, NuGetConnector, NuGetFetchInfo>
{
    private protected override async Task ExecuteAsync(NuGetFeed feed, NuGetConnector connector, IManualExecutionContext context, string[] packageNames)
    {
        if (packageNames?.Length > 0)
        {
            foreach (string id in packageNames)
            {
                // Tracks whether the version stream yielded anything, so a package with no
                // versions is reported instead of passing unnoticed.
                bool any = false;
                await foreach (var version in connector.GetPackageVersionsV3Async(id))
                {
                    any = true;
                    this.RecordPackageToFetch(new NuGetFetchInfo(id, version));
                }

                if (!any)
                    context.Log.LogWarning("The package " + id + " could not be found.");
            }
        }
        else
        {
            int offset = 0;
            var results = (await connector.SearchV3Async(string.Empty, offset, null, true)).ToList();
            while (results.Count > 0)
            {
                foreach (var package in results)
                {
                    foreach (var p in package.Versions)
                        this.RecordPackageToFetch(new NuGetFetchInfo(package.Id, p.Version));
                }

                // Paging ends only when a request returns an empty page, with the offset growing
                // by each page's size.
                offset += results.Count;
                results = (await connector.SearchV3Async(string.Empty, offset, null, true)).ToList();
            }
        }

        foreach (var package in this.GetPackagesToDownload())
        {
            using var packageStream = await connector.DownloadPackageV3Async(package.Id, package.Version);
            // A failed download is logged and skipped, and the import goes on with the next entry.
            if (packageStream == null)
            {
                context.Log.LogWarning($"The package file for {package} could not be downloaded.");
                continue;
            }

            try
            {
                await feed.AddPackageAsync(packageStream, options: this.Overwrite ? InstallPackageOptions.Overwrite : InstallPackageOptions.DoNotOverwrite);
            }
            catch (PackageAlreadyExistsException)
            {
                context.Log.LogWarning($"{package} already exists.");
            }
        }
    }

    private protected override NuGetFetchInfo ReadPackageInfo(BinaryReader reader)
    {
        string id = reader.ReadString();
        var version = PackageVersion<NuGetVersion>.Parse(reader.ReadString());
        return new NuGetFetchInfo(id, version);
    }

    private protected override void WritePackageInfo(BinaryWriter writer, NuGetFetchInfo info)
    {
        writer.Write(info.Id);
        writer.Write(info.Version.ToNormalizedUniqueString());
    }
}
