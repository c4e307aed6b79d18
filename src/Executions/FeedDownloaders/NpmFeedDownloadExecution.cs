/*
 * Imports npm packages into a feed in two phases. First, every version of the named packages is
 * recorded as something to fetch; with no names, every version of every package found by paging
 * through an empty search is recorded. Then each recorded entry is looked up in the feed and
 * pulled. Recording and the download list come from the FeedDownloadExecution base through
 * RecordPackageToFetch and GetPackagesToDownload. Entries go to and from a binary stream as two
 * strings, id then version.
 */
using System.IO;
using Privobex.Diagnostics;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Npm;

namespace Privobex.AlreFen.Executions.FeedDownloaders;

public sealed class NpmFeedDownloadExecution : FeedDownloadExecution<NpmFeed, NpmConnector, NpmFetchInfo>
{
    private protected override async Task ExecuteAsync(NpmFeed feed, NpmConnector connector, IManualExecutionContext context, string[] packageNames)
    {
        if (packageNames?.Length > 0)
        {
            foreach (string p in packageNames)
                await FetchAsync(p).ConfigureAwait(false);
        }
        else
        {
            int offset = 0;
            var results = await connector.SearchPackagesAsync(string.Empty, null, offset, context.CancellationToken).ToListAsync();
            // An empty first page skips paging entirely, and an empty later page ends it.
            while (results.Count > 0)
            {
                foreach (var package in results)
                    await FetchAsync(package.Name).ConfigureAwait(false);

                // The offset grows by each page's size, so pages of 20 and 20 put the third
                // request at offset 40.
                offset += results.Count;
                var newResults = await connector.SearchPackagesAsync(string.Empty, null, offset, context.CancellationToken).ToListAsync();

                // If every entry on the new page was already on the previous page, the search is
                // treated as ignoring the offset and paging stops, so the same page is not fetched
                // without end.
                if (newResults.All(results.Contains))
                    break;
                else
                    results = newResults;
            }
        }

        foreach (var package in this.GetPackagesToDownload())
        {
            try
            {
                // The feed is asked for the package by its normalized version string, and a null
                // result skips the pull without a log entry.
                var downloadPackage = await feed.GetPackageAsync(
                    new PackageVersionId(
                        new PackageNameId(FeedType.Npm, package.Id.Name, package.Id.Scope),
                        package.Version.ToNormalizedUniqueString()));
                if (downloadPackage != null)
                    await feed.PullPackageAsync(downloadPackage, context.CancellationToken);
                
            }
            catch (PackageAlreadyExistsException)
            {
                // An existing package is logged, and the loop goes on with the next entry.
                context.Log.LogWarning($"{package} already exists.");
            }
        }

        // Parses the name into name and scope, lists the connector's versions for it and records
        // each one; a package with no versions is only logged.
        async Task FetchAsync(string p)
        {
            var id = NpmPackageId.Parse(p);
            var results = await connector.GetPackagesAsync(new PackageNameId(FeedType.Npm, id.Name, id.Scope), null, context.CancellationToken).ToListAsync();
            if (results.Count == 0)
            {
                context.Log.LogWarning("The package " + p + " could not be found.");
                return;
            }

            // A version that cannot be cast to a semantic version throws here and is reported as
            // not found; versions recorded before the failure stay recorded. The maximum-count stop
            // that RecordPackageToFetch throws passes on and ends the import.
            try
            {
                foreach (var result in results)
                    this.RecordPackageToFetch(new NpmFetchInfo(NpmPackageId.Parse(p), (PackageVersion<SemanticVersion2>)result.Version));
            }
            catch (InvalidCastException)
            {
                context.Log.LogWarning("The package " + p + " could not be found.");
            }
        }
    }

    /// <summary>
    /// Writes the id and then the version as length-prefixed strings, and ReadPackageInfo must read
    /// them back in the same order.
    /// </summary>
    private protected override void WritePackageInfo(BinaryWriter writer, NpmFetchInfo info)
    {
        writer.Write(info.Id.ToString());
        writer.Write(info.Version.ToString());
    }

    private protected override NpmFetchInfo ReadPackageInfo(BinaryReader reader)
    {
        var id = NpmPackageId.Parse(reader.ReadString());
        var version = PackageVersion<SemanticVersion2>.Parse(reader.ReadString());
        return new NpmFetchInfo(id, version);
    }
}
