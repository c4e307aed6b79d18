/*
 * Imports RubyGems packages into a feed. It records a name, version and platform for each gem to
 * fetch, then looks each record up again on the connector and adds every matching package
 * returned. Named packages are looked up one by one. Without names, the connector's full spec list
 * is streamed, and only names it reports as included are recorded. Entries go to and from a binary
 * stream as name, version and platform.
 */
using System.IO;
using Privobex.Diagnostics;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.RubyGems;

namespace Privobex.AlreFen.Executions.FeedDownloaders;

public sealed class RubyGemsFeedDownloadExecution : FeedDownloadExecution<RubyGemsFeed, RubyGemsConnector, RubyGemsFetchInfo>
{
    private protected override async Task ExecuteAsync(RubyGemsFeed feed, RubyGemsConnector connector, IManualExecutionContext context, string[] packageNames)
    {
        if (packageNames?.Length > 0)
        {
            foreach (var p in packageNames)
            {
                var results = await connector.GetPackagesAsync(new PackageNameId(FeedType.RubyGems, p), cancellationToken: context.CancellationToken).ToListAsync();
                if (results.Count == 0)
                {
                    context.Log.LogWarning("The package " + p + " could not be found.");
                }
                else
                {

                    // Each result becomes its own record and carries that result's platform.
                    foreach (var result in results)
                        this.RecordPackageToFetch(new RubyGemsFetchInfo(p, result.Version, result.Platform));
                }
            }
        }
        else
        {
            // The callback runs for each spec the connector reports; the IsPackageIncluded filter
            // applies only here, not to named packages.
            await connector.FetchAllSpecsAsync((name, version, platform) =>
            {
                if (connector.IsPackageIncluded(name))
                    this.WriteGemSpec(name, version, platform);
            });
        }

        foreach (var package in this.GetPackagesToDownload())
        {
            // The recorded platform is not passed to this lookup, so every package returned for
            // the name and version is downloaded.
            var packages = await connector.GetPackagesAsync(new PackageNameId(FeedType.RubyGems, package.Name), package.Version.ToString(), context.CancellationToken).ToListAsync();
            // Each entry is tried on its own, so one existing package does not skip the remaining
            // entries for this version.
            foreach (var downloadPackage in packages)
            {
                try
                {
                    using var packageStream = await connector.DownloadPackageAsync(downloadPackage, context.CancellationToken);
                    await feed.AddPackageAsync(packageStream, options: this.Overwrite ? InstallPackageOptions.Overwrite : InstallPackageOptions.DoNotOverwrite, cancellationToken: context.CancellationToken);
                }
                catch (PackageAlreadyExistsException)
                {
                    context.Log.LogWarning($"{package} already exists.");
                }
            }
        }
    }

    private protected override RubyGemsFetchInfo ReadPackageInfo(BinaryReader reader)
    {
        string name = reader.ReadString();
        var version = PackageVersion<RubyGemVersion>.Parse(reader.ReadString());
        string platform = reader.ReadString();
        return new RubyGemsFetchInfo(name, version, platform);
    }

    private protected override void WritePackageInfo(BinaryWriter writer, RubyGemsFetchInfo info)
    {
        writer.Write(info.Name);
        writer.Write(info.Version.ToString());
        // A null platform is written as an empty string, so it is read back as empty rather than
        // null.
        writer.Write(info.Platform ?? string.Empty);
    }

    /// <summary>
    /// Records one gem found while streaming all specs.
    /// </summary>
    private void WriteGemSpec(string name, PackageVersion<RubyGemVersion> version, string platform)
    {
        this.RecordPackageToFetch(new RubyGemsFetchInfo(name, version, platform));
    }
}
