/*
 * Builds the seven arguments for Assets_FindFromPath. Four inputs describe the feed, the path and
 * the matching flags, then three InputOutput entries follow for the item id, the canonical path
 * and the inherited cache configuration XML.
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
                /// The three trailing arguments default to null, so a caller need pass only the
                /// lookup inputs. Their values are sent in, and because they are InputOutput, a
                /// value set by the SQL call can be read back from the same parameters.
                /// AssetPath_Text and CanonicalAssetPath_Text are Unicode with size -1.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Assets_FindFromPath(System.Nullable<int> Feed_Id, string AssetPath_Text, System.Nullable<Privobex.Data.YNIndicator> IncludeDeleted_Indicator, System.Nullable<Privobex.Data.YNIndicator> AllowCaseInsensitiveMatch_Indicator, System.Nullable<int> AssetItem_Id = default, string CanonicalAssetPath_Text = null, string Inherited_CacheConfiguration_XML = null)
                {
                    // The entry order matches the signature, inputs first.
                    // IncludeDeleted_Indicator and AllowCaseInsensitiveMatch_Indicator must be
                    // passed at the C# level, and they send their YNIndicator values typed as
                    // fixed-length ANSI.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@AssetPath_Text", System.Data.DbType.String, -1, System.Data.ParameterDirection.Input, AssetPath_Text),
                        new Privobex.Data.GenericDbParameter("@IncludeDeleted_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, IncludeDeleted_Indicator),
                        new Privobex.Data.GenericDbParameter("@AllowCaseInsensitiveMatch_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, AllowCaseInsensitiveMatch_Indicator),
                        new Privobex.Data.GenericDbParameter("@AssetItem_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.InputOutput, AssetItem_Id),
                        new Privobex.Data.GenericDbParameter("@CanonicalAssetPath_Text", System.Data.DbType.String, -1, System.Data.ParameterDirection.InputOutput, CanonicalAssetPath_Text),
                        new Privobex.Data.GenericDbParameter("@Inherited_CacheConfiguration_XML", System.Data.DbType.Xml, -1, System.Data.ParameterDirection.InputOutput, Inherited_CacheConfiguration_XML)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
