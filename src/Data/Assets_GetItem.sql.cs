/*
 * Builds the four arguments for Assets_GetItem: the item id, the canonical path and the inherited
 * cache XML as inputs, plus AssetItem_DataSet as an InputOutput XML entry.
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
                /// CanonicalAssetPath_Text and Inherited_CacheConfiguration_XML are plain Input
                /// here, whereas Assets_FindFromPath marks them InputOutput. The same names and
                /// types therefore serve as outputs there and as inputs here. Only
                /// AssetItem_DataSet can carry a value back.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Assets_GetItem(System.Nullable<int> AssetItem_Id, string CanonicalAssetPath_Text = null, string Inherited_CacheConfiguration_XML = null, string AssetItem_DataSet = null)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@AssetItem_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, AssetItem_Id),
                        new Privobex.Data.GenericDbParameter("@CanonicalAssetPath_Text", System.Data.DbType.String, -1, System.Data.ParameterDirection.Input, CanonicalAssetPath_Text),
                        new Privobex.Data.GenericDbParameter("@Inherited_CacheConfiguration_XML", System.Data.DbType.Xml, -1, System.Data.ParameterDirection.Input, Inherited_CacheConfiguration_XML),
                        new Privobex.Data.GenericDbParameter("@AssetItem_DataSet", System.Data.DbType.Xml, -1, System.Data.ParameterDirection.InputOutput, AssetItem_DataSet)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
