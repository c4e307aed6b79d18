/*
 * Copies universal packages from a remote connector into a local feed in two phases. First,
 * versions are recorded through RecordPackageToFetch: every version of each named package, or
 * every version of every package the connector lists. Then each entry from GetPackagesToDownload
 * is downloaded and added to the feed, and failures to download or duplicates only log warnings.
 * The fetch info is stored as three strings, and ReadPackageInfo and WritePackageInfo must keep
 * the same order.
 */
using Privobex.Diagnostics;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Universal;

namespace Privobex.AlreFen.Executions.FeedDownloaders;

public sealed class UpackFeedDownloadExecution : FeedDownloadExecution<UPackFeed, UPackConnector, UpackFetchInfo>
{
    /// <summary>
    /// With no names given, records every version of every package the remote feed lists; otherwise every version of
    /// each named package ("group/name" or "name").
    /// </summary>
    private protected override async Task ExecuteAsync(UPackFeed feed, UPackConnector connector, IManualExecutionContext context, string[] packageNames)
    {
        if (packageNames?.Length > 0)
        {
            foreach (var fullName in packageNames)
            {
                // The last slash splits the name, so the group may itself contain slashes: "a/b/c"
                // gives group "a/b" and name "c", while "c" gives a null group and name "c".
                int slash = fullName.LastIndexOf('/');
                var group = slash < 0 ? null : fullName[..slash];
                var name = fullName[(slash + 1)..];

                bool any = false;
                await foreach (var version in connector.GetVersionsDataAsync(group, name, false, context.CancellationToken))
                {
                    any = true;
                    this.RecordPackageToFetch(new UpackFetchInfo(version.Group, version.Name, version.Version));
                }

                // A name with no versions only produces a warning; the other names are still
                // processed.
                if (!any)
                    context.Log.LogWarning("The package " + fullName + " could not be found.");
            }
        }
        else
        {
            // Lists all packages with no filters and then asks for the versions of each one, which
            // is one version query per package.
            await foreach (var package in connector.GetPackagesDataAsync(null, null, null, context.CancellationToken))
            {
                await foreach (var version in connector.GetVersionsDataAsync(package.Group, package.Name, false, context.CancellationToken))
                    this.RecordPackageToFetch(new UpackFetchInfo(version.Group, version.Name, version.Version));
            }
        }

        foreach (var package in this.GetPackagesToDownload())
        {
            // UpackFetchInfo turns a null group into an empty string, so a package without a group
            // gets an empty group here.
            var purl = new PackageVersionId(new PackageNameId(FeedType.Universal, package.Name, package.Group), package.Version, default(PUrlQualifier), null);
            using var packageStream = await connector.DownloadPackageAsync(purl, context.CancellationToken);
            // A missing download is skipped with a warning rather than failing the execution.
            if (packageStream == null)
            {
                context.Log.LogWarning($"The package file for {package} could not be downloaded.");
                continue;
            }

            try
            {
                // Overwrite decides whether a package that is already in the feed gets replaced or
                // rejected.
                await feed.AddPackageAsync(packageStream, this.Overwrite ? InstallPackageOptions.Overwrite : InstallPackageOptions.DoNotOverwrite, cancellationToken: context.CancellationToken);
            }
            catch (PackageAlreadyExistsException)
            {
                // A package that is already present is only logged as a warning, and the loop
                // moves on to the next package.
                context.Log.LogWarning($"{package} already exists.");
            }
        }
    }

    /// <summary>
    /// Reads group, name and version in the order WritePackageInfo writes them.
    /// </summary>
    private protected override UpackFetchInfo ReadPackageInfo(BinaryReader reader) => new(reader.ReadString(), reader.ReadString(), reader.ReadString());

    /// <summary>
    /// Written as group, name, version: the order ReadPackageInfo reads them.
    /// </summary>
    private protected override void WritePackageInfo(BinaryWriter writer, UpackFetchInfo info)
    {
        writer.Write(info.Group);
        writer.Write(info.Name);
        writer.Write(info.Version);
    }
}
