/*
 * Builds the parameters for dashboard queries: feeds flagged for combined blob storage, summary
 * information, and the largest packages in a feed. The methods are static and stateless. Optional
 * arguments default to null and are sent as null-valued parameters rather than left out of the
 * array.
 */
namespace Privobex.AlreFen.Data
{
    using Privobex.Data;
    using System;

    partial class DB
    {
        partial class Context
        {
            private static partial class ArgFactory
            {
                /// <summary>
                /// Returns dashboard feeds with UsesCombinedBlobStorage attribute
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DashboardFeeds_GetWithCombinedBlobStorage()
                {
                    // No arguments are needed, so the cached empty array is returned instead of a
                    // new allocation.
                    return System.Array.Empty<Privobex.Data.GenericDbParameter>();
                }

                /// <summary>
                /// Get Dashboard Information
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Dashboards_GetDashboardInfo(
                    int? Packages_Count,
                    Privobex.Data.YNIndicator? IncludeInactive_Indicator = null)
                {
                    // Both parameters are always present. With IncludeInactive_Indicator left at
                    // its null default, the array still holds two entries, the second with a null
                    // value. Packages_Count is not range-checked here.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Packages_Count", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Packages_Count),
                        new Privobex.Data.GenericDbParameter("@IncludeInactive_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, IncludeInactive_Indicator)
                    };
                }

                /// <summary>
                /// Gets the largest packages
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Dashboards_GetLargestPackages(
                    int? Feed_Id,
                    int? Max_Count = null)
                {
                    // Max_Count defaults to null. For example, a call with only Feed_Id 7 yields
                    // @Feed_Id=7 and @Max_Count=null, still two entries.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Max_Count", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Max_Count)
                    };
                }
            }
        }
    }
}
