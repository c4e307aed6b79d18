/*
 * Builds the three arguments for Assets_UpdateUserMetadata, sending an item id, a set of metadata
 * entries and a flag in one call.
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
                public static Privobex.Data.GenericDbParameter[] Assets_UpdateUserMetadata(System.Nullable<int> AssetItem_Id, System.Collections.IEnumerable AssetItemMetadataEntry_Table, System.Nullable<Privobex.Data.YNIndicator> DeleteMissingEntries_Indicator)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@AssetItem_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, AssetItem_Id),
                        new Privobex.Data.GenericDbParameter("@AssetItemMetadataEntry_Table", AssetItemMetadataEntry_Table),
                        new Privobex.Data.GenericDbParameter("@DeleteMissingEntries_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, DeleteMissingEntries_Indicator)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
