/*
 * Builds the two input arguments for Apk_GetPackageVersionsByQualifier: a feed id and a qualifier
 * text.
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
                /// Qualifier_Text is ANSI with size 200, typed the same as in
                /// Apk_GetPackageVersion, and both arguments must be passed.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Apk_GetPackageVersionsByQualifier(System.Nullable<int> Feed_Id, string Qualifier_Text)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Qualifier_Text", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input, Qualifier_Text)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
