/*
 * Operations for syncing packages by store id: look up or cache package info, install it, with a
 * promotion flag, and delete it.
 */
using System.Threading.Tasks;
using Privobex.AlreFen.Extensibility.PackageStores;

namespace Privobex.AlreFen.Feeds
{
	public interface ISyncFeed
	{
		Task<FeedSyncPackageInfo> GetSyncPackageAsync(PackageStorePackageId packageId);
		Task<FeedSyncPackageInfo> CacheSyncPackageAsync(PackageStorePackageId packageId);
		Task InstallSyncPackageAsync(FeedSyncPackageInfo package, bool promotion);
		Task DeleteSyncPackageAsync(PackageStorePackageId packageId);
	}
}
