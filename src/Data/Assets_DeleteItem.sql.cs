/*
 * Builds the two input arguments for Assets_DeleteItem: the item id and a history flag.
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
                /// AddToHistory_Indicator has no default, so every caller must state it, even if
                /// only as an empty Nullable, which is sent as null. The YNIndicator value is typed
                /// fixed-length ANSI.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Assets_DeleteItem(System.Nullable<int> AssetItem_Id, System.Nullable<Privobex.Data.YNIndicator> AddToHistory_Indicator)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@AssetItem_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, AssetItem_Id),
                        new Privobex.Data.GenericDbParameter("@AddToHistory_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, AddToHistory_Indicator)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
