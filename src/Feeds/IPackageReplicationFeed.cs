/*
 * Replication surface of a feed. The two listing calls stream Packages_FeedSync rows under a
 * FeedSyncContext and are the only ones with an optional token. GetPackageAsync returns a
 * FeedSyncPackageInfo, the type InstallPackageAsync accepts, and DeletePackageAsync takes the same
 * ReplicationPackageId as GetPackageAsync.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds;

public interface IPackageReplicationFeed
{
    IAsyncEnumerable<Packages_FeedSync> GetPackagesAsync(FeedSyncContext context, CancellationToken cancellationToken = default);
    IAsyncEnumerable<Packages_FeedSync> GetPackageDeletesAsync(FeedSyncContext context, CancellationToken cancellationToken = default);
    Task<FeedSyncPackageInfo> GetPackageAsync(ReplicationPackageId packageId, FeedSyncContext context, CancellationToken cancellationToken);
    Task InstallPackageAsync(FeedSyncPackageInfo package, FeedSyncContext context, CancellationToken cancellationToken);
    Task DeletePackageAsync(ReplicationPackageId packageId, FeedSyncContext context, CancellationToken cancellationToken);
}
