using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Non-generic connector access that downloads the stream for one canonical package.
/// </summary>
public interface IStandardConnector
{
    Task<Stream> DownloadPackageAsync(IStandardCanonicalPackageMetadata package, CancellationToken cancellationToken);
}
