using System.IO;
using System.Threading.Tasks;

namespace Privobex.AlreFen.Extensibility.PackageStores
{
	/// <summary>
	/// Optional package store interface that allows for received packages to better associated (without needing
	/// to scan the content directory), and removing unassociated files on a schedule
	/// </summary>
	public interface IPackageIndex
	{
		/// <summary>
		/// Called when an inbound package is fully received and can be validated without writing
		/// it to persistent storage. Should return false if the validation process fails.
		/// </summary>
		/// <param name="packageStream">The inbound package stream</param>
		/// <returns>False if the process fails</returns>
		Task<bool> ValidatePackageAsync(Stream packageStream);
		/// <summary>
		/// Called when an inbound package is fully received and can be validated without writing
		/// it to persistent storage.
		/// </summary>
		/// <param name="packageStream">The inbound package stream</param>
		Task<PackageStorePackageId> ValidatePackageWithInfoAsync(Stream packageStream);
		/// <summary>
		/// Removes stored files not associated with any package; run on a schedule.
		/// </summary>
		Task RemoveRemainingAsync();
	}
}
