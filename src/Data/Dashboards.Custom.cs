/*
 * Dashboard queries for feeds with combined blob storage and for the largest packages, each
 * forwarded to Context.Default, with sync results buffered by ToList and async tasks returned as
 * is.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Privobex.AlreFen.Data.Tables;
#nullable enable

namespace Privobex.AlreFen.Data;

partial class DB
{
    public static IList<DashboardFeeds> DashboardFeeds_GetWithCombinedBlobStorage()
    {
        return Context.Default.DashboardFeeds_GetWithCombinedBlobStorage().ToList();
    }
    public static Task<IList<DashboardFeeds>> DashboardFeeds_GetWithCombinedBlobStorageAsync()
    {
        return Context.Default.DashboardFeeds_GetWithCombinedBlobStorageAsync();
    }
    /// <summary>
    /// Max_Count is optional; omitting it sends null to Context, and this wrapper sets no row limit
    /// of its own.
    /// </summary>
    public static IList<DashboardPackages_Largest> Dashboards_GetLargestPackages(int? Feed_Id, int? Max_Count = null)
    {
        return Context.Default.Dashboards_GetLargestPackages(Feed_Id, Max_Count).ToList();
    }
    public static Task<IList<DashboardPackages_Largest>> Dashboards_GetLargestPackagesAsync(int? Feed_Id, int? Max_Count = null)
    {
        return Context.Default.Dashboards_GetLargestPackagesAsync(Feed_Id, Max_Count);
    }
}
