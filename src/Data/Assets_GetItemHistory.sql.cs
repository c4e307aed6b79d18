/*
 * Wraps one asset item id for Assets_GetItemHistory in a one-element GenericDbParameter array.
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
                /// The id is input only, and an empty Nullable&lt;int&gt; is sent as null, not as
                /// 0.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Assets_GetItemHistory(System.Nullable<int> AssetItem_Id)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@AssetItem_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, AssetItem_Id)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
