using System.Threading;
using System.Threading.Tasks;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// A feed with its own drop path import, taking flags for deleting files after import and allowing
/// overwrite.
/// </summary>
public interface ISpecializedDropPathFeed
{
    Task ImportItemsAsync(string dropPath, bool deleteAfterImport, bool allowOverwrite, CancellationToken cancellationToken);
}
