using System.Threading;
using System.Threading.Tasks;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// A feed that can promote a package to another feed using promotion options.
/// </summary>
public interface IPromotionFeed
{
    Task PromotePackageAsync(PromotionOptions options, Feed toFeed, CancellationToken cancellationToken = default);
}
