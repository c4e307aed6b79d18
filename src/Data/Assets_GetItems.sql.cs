/*
 * Builds the four input arguments for Assets_GetItems: a feed id plus an optional parent item and
 * two YNIndicator flags.
 */
#pragma warning disable 1591

namespace Privobex.AlreFen.Data
{
    public static partial class DB
    {
        public sealed partial class Context
        {
            private static partial class ArgFactory
            {
                /// <summary>
                /// Only Feed_Id must be passed. Parent_AssetItem_Id, Recursive_Indicator and
                /// IncludeDeleted_Indicator default to empty Nullables, which box to null.
                /// Assets_GetItems(5) therefore yields four entries: Feed_Id 5 and three nulls.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Assets_GetItems(System.Nullable<int> Feed_Id, System.Nullable<int> Parent_AssetItem_Id = default, System.Nullable<Privobex.Data.YNIndicator> Recursive_Indicator = default, System.Nullable<Privobex.Data.YNIndicator> IncludeDeleted_Indicator = default)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Parent_AssetItem_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Parent_AssetItem_Id),
                        new Privobex.Data.GenericDbParameter("@Recursive_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, Recursive_Indicator),
                        new Privobex.Data.GenericDbParameter("@IncludeDeleted_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, IncludeDeleted_Indicator)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
