/*
 * Builds the seven input arguments for Apk_GetPackageVersion. They carry both a PackageVersion_Id
 * and the type, group, name, version and qualifier texts.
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
                /// Feed_Id and PackageVersion_Id must be passed, and the five text arguments
                /// default to null. A call giving only the two ids still yields seven entries, five
                /// of them null.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Apk_GetPackageVersion(System.Nullable<int> Feed_Id, System.Nullable<int> PackageVersion_Id, string PackageType_Name = null, string PackageGroup_Name = null, string Package_Name = null, string Package_Version = null, string Qualifier_Text = null)
                {
                    // PackageType_Name has size 20, while the group, name, version and qualifier
                    // texts use 200. All of them are ANSI rather than Unicode, so they differ from
                    // the Unicode names used by the Assets and BowerPackages methods.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@PackageVersion_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, PackageVersion_Id),
                        new Privobex.Data.GenericDbParameter("@PackageType_Name", System.Data.DbType.AnsiString, 20, System.Data.ParameterDirection.Input, PackageType_Name),
                        new Privobex.Data.GenericDbParameter("@PackageGroup_Name", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input, PackageGroup_Name),
                        new Privobex.Data.GenericDbParameter("@Package_Name", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input, Package_Name),
                        new Privobex.Data.GenericDbParameter("@Package_Version", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input, Package_Version),
                        new Privobex.Data.GenericDbParameter("@Qualifier_Text", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input, Qualifier_Text)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
