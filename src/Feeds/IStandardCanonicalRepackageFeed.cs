/*
 * Supplies a default RepackageAsync that copies each stored file of one package version into a
 * temporary stream. It records repackage history against each copy through AddRepackageHistory and
 * returns the copies for installation. Implementers provide only AddRepackageHistory and the feed
 * members it relies on.
 */
using Privobex.IO;

namespace Privobex.AlreFen.Feeds;

public interface IStandardCanonicalRepackageFeed : IRepackageFeed, IStandardCanonicalPackageFeed, IDisposable
{
    void AddRepackageHistory(PackageVersionId originalVersion, TemporaryStream newPackageStream, string? newVersion, string? repackagedBy, string? comments);

    async Task<RepackagedOutput> IRepackageFeed.RepackageAsync(RepackageOptions options, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(options);
        options.ValidateArguments();

        // Name and group come from the already validated options and identify the package within
        // this feed's type.
        var packageId = new PackageNameId(this.FeedType, options.Name, options.Group);

        var files = new List<Stream>();
        await foreach (var package in this.GetPackagesAsync(packageId, options.OriginalVersion, true, cancellationToken).ConfigureAwait(false))
        {
            {
                Stream? packageStream = null;
                var newPackageStream = new TemporaryStream();
                try
                {
                    // Remote packages are fetched through their connector, and the cast requires
                    // that connector to be an IStandardConnector. A null stream from either branch
                    // becomes an InvalidPackageException.
                    if (package.PackageState == FeedPackageState.Remote)
                    {
                        packageStream = await ((IStandardConnector)package.Connector).DownloadPackageAsync(package, cancellationToken).ConfigureAwait(false) ?? throw new InvalidPackageException("Package download failed.");
                    }
                    else
                    {
                        packageStream = await this.OpenLocalPackageAsync(package, OpenPackageOptions.Default, cancellationToken).ConfigureAwait(false) ?? throw new InvalidPackageException("Package file not found.");
                    }

                    await packageStream.CopyToAsync(newPackageStream).ConfigureAwait(false);
                    packageStream.Dispose();
                    // The stream is rewound before and after AddRepackageHistory, so both the
                    // history step and the eventual consumer read from the start.
                    newPackageStream.Position = 0;

                    this.AddRepackageHistory(package.PUrl, newPackageStream, options.NewVersion, options.RepackagedBy, options.Comments);
                    newPackageStream.Position = 0;

                    // Once added, the stream belongs to the returned RepackagedOutput. The catch
                    // below disposes only the current package's streams before rethrowing.
                    files.Add(newPackageStream);
                }
                catch
                {
                    packageStream?.Dispose();
                    newPackageStream.Dispose();
                    throw;
                }
            }
        }

        return new RepackagedOutput(files);
    }
}
