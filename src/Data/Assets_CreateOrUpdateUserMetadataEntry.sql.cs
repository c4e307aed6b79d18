/*
 * Builds the five input arguments for Assets_CreateOrUpdateUserMetadataEntry, which set one
 * key/value pair on an asset item.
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
                /// Key_Name is non-Unicode ANSI text with size 50, while Value_Text is Unicode with
                /// size -1. Both YNIndicator flags are passed as the nullable enum itself.
                /// SetModifiedDate_Indicator is the only optional one; it defaults to an empty
                /// value, which is sent as null.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Assets_CreateOrUpdateUserMetadataEntry(System.Nullable<int> AssetItem_Id, string Key_Name, string Value_Text, System.Nullable<Privobex.Data.YNIndicator> IncludeInResponseHeader_Indicator, System.Nullable<Privobex.Data.YNIndicator> SetModifiedDate_Indicator = default)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@AssetItem_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, AssetItem_Id),
                        new Privobex.Data.GenericDbParameter("@Key_Name", System.Data.DbType.AnsiString, 50, System.Data.ParameterDirection.Input, Key_Name),
                        new Privobex.Data.GenericDbParameter("@Value_Text", System.Data.DbType.String, -1, System.Data.ParameterDirection.Input, Value_Text),
                        new Privobex.Data.GenericDbParameter("@IncludeInResponseHeader_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, IncludeInResponseHeader_Indicator),
                        new Privobex.Data.GenericDbParameter("@SetModifiedDate_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, SetModifiedDate_Indicator)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
