/*
 * Builds the two input arguments for Apk_GetPackageFromFileName: a feed id and a file name.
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
                /// FileName_Text is ANSI text with size 200, the same typing as the group and name
                /// fields of the other Apk methods.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Apk_GetPackageFromFileName(System.Nullable<int> Feed_Id, string FileName_Text)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@FileName_Text", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input, FileName_Text)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
