/*
 * Fetches dashboard summary output through Context.Default, passing the package count and the
 * optional inactive flag on unchanged.
 */
using System.Threading.Tasks;
using Privobex.Data;
#nullable enable

namespace Privobex.AlreFen.Data;

public static partial class DB
{
    /// <summary>
    /// Leaving IncludeInactive_Indicator out sends null to Context rather than a chosen YNIndicator
    /// value.
    /// </summary>
    public static Outputs.Dashboards_GetDashboardInfo Dashboards_GetDashboardInfo(int? Packages_Count, YNIndicator? IncludeInactive_Indicator = null)
    {
        return Context.Default.Dashboards_GetDashboardInfo(Packages_Count, IncludeInactive_Indicator);
    }
    public static Task<Outputs.Dashboards_GetDashboardInfo> Dashboards_GetDashboardInfoAsync(int? Packages_Count, YNIndicator? IncludeInactive_Indicator = null)
    {
        return Context.Default.Dashboards_GetDashboardInfoAsync(Packages_Count, IncludeInactive_Indicator);
    }
}
