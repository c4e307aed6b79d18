/*
 * Copies Visual Studio extensions from a remote gallery connector into a local feed in two phases.
 * First it records an id and version for every version of each named extension, or for every
 * result of an unfiltered search. Then, for each entry returned by GetPackagesToDownload, it looks
 * up the package metadata, downloads the file from that metadata and adds it to the feed. A
 * missing package or a duplicate only logs a warning.
 */
using Privobex.Diagnostics;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Vsix;

namespace Privobex.AlreFen.Executions.FeedDownloaders;

public sealed class VsixFeedDownloadExecution : FeedDownloadExecution<VsixFeed, VsixConnector, VsixFetchInfo>
{
    /// <summary>
    /// With no names given, records every extension of the remote gallery feed; otherwise every version of each named extension.
    /// </summary>
    private protected override async Task ExecuteAsync(VsixFeed feed, VsixConnector connector, IManualExecutionContext context, string[] packageNames)
    {
        if (packageNames?.Length > 0)
        {
            foreach (var name in packageNames)
            {
                bool any = false;
                // Looks up every version of the extension with this id; the second argument is
                // passed as null.
                await foreach (var package in connector.GetPackagesAsync(new PackageNameId(FeedType.Vsix, name), null, context.CancellationToken))
                {
                    any = true;
                    this.RecordPackageToFetch(new VsixFetchInfo(package.PUrl.Name.Name, package.PUrl.Version));
                }

                // An id with no versions only produces a warning; the other names are still
                // processed.
                if (!any)
                    context.Log.LogWarning("The package " + name + " could not be found.");
            }
        }
        else
        {
            // A search with no query, used to collect every extension the gallery returns.
            await foreach (var package in connector.SearchPackagesAsync(cancellationToken: context.CancellationToken))
                this.RecordPackageToFetch(new VsixFetchInfo(package.PUrl.Name.Name, package.PUrl.Version));
        }

        foreach (var fetch in this.GetPackagesToDownload())
        {
            // The download needs the package object, so the id and version are first resolved to
            // metadata; a null result is skipped with a warning.
            var package = await connector.GetPackageAsync(new PackageVersionId(new PackageNameId(FeedType.Vsix, fetch.Name), fetch.Version, default(PUrlQualifier), null), context.CancellationToken);
            if (package == null)
            {
                context.Log.LogWarning($"The Package {fetch} could not be found.");
                continue;
            }

            // The stream comes from the metadata object, not from the id and version.
            using var packageStream = await connector.DownloadPackageAsync(package, context.CancellationToken);
            try
            {
                // Overwrite decides whether an existing extension in the feed gets replaced or
                // rejected.
                await feed.AddPackageAsync(packageStream, this.Overwrite ? InstallPackageOptions.Overwrite : InstallPackageOptions.DoNotOverwrite, cancellationToken: context.CancellationToken);
            }
            catch (PackageAlreadyExistsException)
            {
                // A duplicate is only logged as a warning, and the loop moves on to the next
                // entry.
                context.Log.LogWarning($"{fetch} already exists.");
            }
        }
    }

    /// <summary>
    /// Reads id and then version, the order WritePackageInfo writes them.
    /// </summary>
    private protected override VsixFetchInfo ReadPackageInfo(BinaryReader reader) => new(reader.ReadString(), reader.ReadString());

    /// <summary>
    /// Written as id, then version: the order ReadPackageInfo reads them.
    /// </summary>
    private protected override void WritePackageInfo(BinaryWriter writer, VsixFetchInfo info)
    {
        writer.Write(info.Name);
        writer.Write(info.Version);
    }
}
