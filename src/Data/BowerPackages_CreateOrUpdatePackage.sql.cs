/*
 * Builds the three input arguments for BowerPackages_CreateOrUpdatePackage: feed id, package name
 * and repository URL.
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
                /// Package_Name is Unicode with size 200 and Repository_Url is ANSI with size 500.
                /// All three arguments must be passed and are sent as given; an empty feed id is
                /// sent as null.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] BowerPackages_CreateOrUpdatePackage(System.Nullable<int> Feed_Id, string Package_Name, string Repository_Url)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Package_Name", System.Data.DbType.String, 200, System.Data.ParameterDirection.Input, Package_Name),
                        new Privobex.Data.GenericDbParameter("@Repository_Url", System.Data.DbType.AnsiString, 500, System.Data.ParameterDirection.Input, Repository_Url)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
