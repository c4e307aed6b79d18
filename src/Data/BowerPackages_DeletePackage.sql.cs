/*
 * Builds the two input arguments for BowerPackages_DeletePackage, addressing a package by feed id
 * and name.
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
                /// Package_Name keeps the Unicode, size-200 typing used by the create and get
                /// methods, so all three address the name the same way.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] BowerPackages_DeletePackage(System.Nullable<int> Feed_Id, string Package_Name)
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
