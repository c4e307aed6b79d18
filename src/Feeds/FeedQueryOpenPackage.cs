namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Contains information and data of a package in response to <see cref="IFeedQueryDownloadableEndpoint.OpenPackageAsync"/>.
/// </summary>
/// <param name="Stream">A readable stream of the package. Typically a <see cref="Privobex.IO.TemporaryStream"/>.</param>
/// <param name="Length">The length of the stream's content.</param>
/// <param name="FileName">The basename of the package. This is used to set the filename of the Content-Disposition on the response.</param>
/// <param name="ContentType">The MIME type to send. If not specified, feeds that host NuGet packages will send "application/octet-stream" by default.</param>
public sealed record FeedQueryOpenPackage(System.IO.Stream Stream, long Length, string FileName, string? ContentType = null) : IDisposable
{
    /// <summary>
    /// Disposing the record disposes the package stream, so dispose the record rather than the
    /// stream separately; the null-conditional tolerates a record built with a null stream.
    /// </summary>
    public void Dispose() => this.Stream?.Dispose();
}
