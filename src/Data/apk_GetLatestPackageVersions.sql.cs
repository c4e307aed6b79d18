/*
 * Builds the three input arguments for Apk_GetLatestPackageVersions: a feed id, a stable-only flag
 * and a search term.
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
                /// StableOnly_Indicator and SearchTerm_Text are optional and are sent as null when
                /// omitted, so Apk_GetLatestPackageVersions(3) produces Feed_Id 3 and two nulls.
                /// SearchTerm_Text is ANSI with size 200.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Apk_GetLatestPackageVersions(System.Nullable<int> Feed_Id, System.Nullable<Privobex.Data.YNIndicator> StableOnly_Indicator = default, string SearchTerm_Text = null)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@StableOnly_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, StableOnly_Indicator),
                        new Privobex.Data.GenericDbParameter("@SearchTerm_Text", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input, SearchTerm_Text)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
