/*
 * Builds the two-entry parameter array that records the containers found by a scan: a scanner id
 * and a table of usage entries. The method is static and keeps no state. It only packages its
 * arguments for a database call that is made elsewhere.
 */
namespace Privobex.AlreFen.Data
{
    using Privobex.Data;
    using System;
    using System.Collections.Generic;

    partial class DB
    {
        partial class Context
        {
            private static partial class ArgFactory
            {
                /// <summary>
                /// Records the containers that were discovered in the scanned feed
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] ContainerUsage_RecordContainers(
                    int? PackageContainerScanner_Id,
                    System.Collections.IEnumerable ContainerUsageEntry_Table)
                {
                    // The table argument goes through the two-argument constructor with no DbType,
                    // size or direction, so how its rows are enumerated and sent is left to
                    // GenericDbParameter.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@PackageContainerScanner_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, PackageContainerScanner_Id),
                        new Privobex.Data.GenericDbParameter("@ContainerUsageEntry_Table", ContainerUsageEntry_Table)
                    };
                }
            }
        }
    }
}
