using System.Threading;
using System.Threading.Tasks;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// A connector that keeps a local index file and can refresh it on demand.
/// </summary>
public interface ILocalIndexFileConnector
{
    Task UpdateIndexAsync(CancellationToken cancellationToken = default);
}
