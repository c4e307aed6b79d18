/*
 * Builds the five input arguments for Assets_SearchItems: feed, search text, base path, row count
 * and a deleted-items flag.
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
                /// Search_Text must be passed and is Unicode with size 200, while BasePath_Text has
                /// size -1. Row_Count and IncludeDeleted_Indicator default to empty Nullables,
                /// which are sent as null. No limit is applied to Row_Count here, so 0 or a
                /// negative count reaches the SQL call unchanged.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Assets_SearchItems(System.Nullable<int> Feed_Id, string Search_Text, string BasePath_Text = null, System.Nullable<int> Row_Count = default, System.Nullable<Privobex.Data.YNIndicator> IncludeDeleted_Indicator = default)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Search_Text", System.Data.DbType.String, 200, System.Data.ParameterDirection.Input, Search_Text),
                        new Privobex.Data.GenericDbParameter("@BasePath_Text", System.Data.DbType.String, -1, System.Data.ParameterDirection.Input, BasePath_Text),
                        new Privobex.Data.GenericDbParameter("@Row_Count", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Row_Count),
                        new Privobex.Data.GenericDbParameter("@IncludeDeleted_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, IncludeDeleted_Indicator)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
