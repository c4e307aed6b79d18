/*
 * Builds the five input arguments for Apk_GetPackageVersions: a feed id, a package name id and
 * three name texts.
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
                /// Only Feed_Id must be passed. PackageName_Id defaults to an empty
                /// Nullable&lt;int&gt; and the three texts default to null, so
                /// Apk_GetPackageVersions(2, PackageName_Id: 9) sends 2, 9 and three nulls. The
                /// text sizes match Apk_GetPackageVersion: 20 for the type and 200 for the group
                /// and name.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Apk_GetPackageVersions(System.Nullable<int> Feed_Id, System.Nullable<int> PackageName_Id = default, string PackageType_Name = null, string PackageGroup_Name = null, string Package_Name = null)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@PackageName_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, PackageName_Id),
                        new Privobex.Data.GenericDbParameter("@PackageType_Name", System.Data.DbType.AnsiString, 20, System.Data.ParameterDirection.Input, PackageType_Name),
                        new Privobex.Data.GenericDbParameter("@PackageGroup_Name", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input, PackageGroup_Name),
                        new Privobex.Data.GenericDbParameter("@Package_Name", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input, Package_Name)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
