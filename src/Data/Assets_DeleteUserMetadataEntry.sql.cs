/*
 * Builds the three input arguments for Assets_DeleteUserMetadataEntry, naming one metadata key on
 * an asset item.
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
                /// Key_Name uses the same ANSI, size-50 typing as in
                /// Assets_CreateOrUpdateUserMetadataEntry, so both calls address keys with the same
                /// type and size. SetModifiedDate_Indicator may be omitted, and it is then sent as
                /// null.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Assets_DeleteUserMetadataEntry(System.Nullable<int> AssetItem_Id, string Key_Name, System.Nullable<Privobex.Data.YNIndicator> SetModifiedDate_Indicator = default)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@AssetItem_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, AssetItem_Id),
                        new Privobex.Data.GenericDbParameter("@Key_Name", System.Data.DbType.AnsiString, 50, System.Data.ParameterDirection.Input, Key_Name),
                        new Privobex.Data.GenericDbParameter("@SetModifiedDate_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, SetModifiedDate_Indicator)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
