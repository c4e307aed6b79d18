/*
 * Builds the two input arguments for BowerPackages_GetPackage: feed id and package name.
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
                /// This method and BowerPackages_DeletePackage build arrays with the same names,
                /// types, sizes and order.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] BowerPackages_GetPackage(System.Nullable<int> Feed_Id, string Package_Name)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Package_Name", System.Data.DbType.String, 200, System.Data.ParameterDirection.Input, Package_Name)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
