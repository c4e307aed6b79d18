using System.Threading;
using System.Threading.Tasks;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// A feed that can import legacy package data through the given context.
/// </summary>
internal interface ILegacyImportableFeed
{
    Task ImportLegacyPackageDataAsync(ImportLegacyPackageDataContext context, CancellationToken cancellationToken);
}
