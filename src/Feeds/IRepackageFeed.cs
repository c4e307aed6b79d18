namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Implemented by a package feed in AlreFen which allows a package to be repackaged (which typically means changing its version number).
/// </summary>
public interface IRepackageFeed : IPackageReplicationFeed
{
    /// <summary>
    /// Repackages the package with the specified new version number.
    /// </summary>
    /// <param name="options">Options that configure this repackaging operation.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A task that completes when the package has been repackaged.</returns>
    Task<RepackagedOutput> RepackageAsync(RepackageOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// The default works only for feeds that also implement IStandardPackageFeed; any other feed
    /// throws unless it provides its own implementation.
    /// </summary>
    async Task InstallPackageAsync(RepackagedOutput repackaged, InstallPackageOptions options = InstallPackageOptions.Default)
    {
        ArgumentNullException.ThrowIfNull(repackaged);
        if (this is not IStandardPackageFeed feed)
            throw new NotImplementedException($"{nameof(IRepackageFeed)}.{nameof(InstallPackageAsync)} has not been implemented on {this.GetType().FullName}.");

        // Files are added one at a time, in order. An exception ends the loop after earlier files
        // were already added. No cancellation token is accepted, so the adds cannot be cancelled.
        foreach (var package in repackaged.Files)
            await feed.AddPackageAsync(package, options, cancellationToken: default).ConfigureAwait(false);
    }
}
