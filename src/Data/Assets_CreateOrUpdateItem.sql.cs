/*
 * Builds the fourteen arguments for Assets_CreateOrUpdateItem: the feed, the item's name and
 * parent, its size and content type, four hash digests, two dates, a directory flag, cache
 * configuration XML and the item id. Only the last entry, @AssetItem_Id, is InputOutput, so it is
 * the only one through which a value set by the SQL call can come back.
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
                /// Every argument after Feed_Id is optional and defaults to null or an empty
                /// Nullable. A call such as Assets_CreateOrUpdateItem(feedId, AssetItem_Name:
                /// "a.txt") therefore still yields all fourteen entries, twelve of them null.
                /// AssetItem_Size is a long and goes as Int64.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Assets_CreateOrUpdateItem(System.Nullable<int> Feed_Id, string AssetItem_Name = null, System.Nullable<int> Parent_AssetItem_Id = default, System.Nullable<long> AssetItem_Size = default, string ContentType_Text = null, byte[] MD5Hash_Bytes = null, byte[] SHA1Hash_Bytes = null, byte[] SHA256Hash_Bytes = null, byte[] SHA512Hash_Bytes = null, System.Nullable<System.DateTime> Modified_Date = default, System.Nullable<System.DateTime> Created_Date = default, System.Nullable<Privobex.Data.YNIndicator> Directory_Indicator = default, string CacheConfiguration_XML = null, System.Nullable<int> AssetItem_Id = default)
                {
                    // Binary sizes follow the digest lengths: MD5 is 16 bytes, SHA-1 is 20,
                    // SHA-256 is 32 and SHA-512 is 64, so each slot expects raw digest bytes of
                    // that length. ContentType_Text is ANSI with size 200, while AssetItem_Name is
                    // Unicode with size 200.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@AssetItem_Name", System.Data.DbType.String, 200, System.Data.ParameterDirection.Input, AssetItem_Name),
                        new Privobex.Data.GenericDbParameter("@Parent_AssetItem_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Parent_AssetItem_Id),
                        new Privobex.Data.GenericDbParameter("@AssetItem_Size", System.Data.DbType.Int64, -1, System.Data.ParameterDirection.Input, AssetItem_Size),
                        new Privobex.Data.GenericDbParameter("@ContentType_Text", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input, ContentType_Text),
                        new Privobex.Data.GenericDbParameter("@MD5Hash_Bytes", System.Data.DbType.Binary, 16, System.Data.ParameterDirection.Input, MD5Hash_Bytes),
                        new Privobex.Data.GenericDbParameter("@SHA1Hash_Bytes", System.Data.DbType.Binary, 20, System.Data.ParameterDirection.Input, SHA1Hash_Bytes),
                        new Privobex.Data.GenericDbParameter("@SHA256Hash_Bytes", System.Data.DbType.Binary, 32, System.Data.ParameterDirection.Input, SHA256Hash_Bytes),
                        new Privobex.Data.GenericDbParameter("@SHA512Hash_Bytes", System.Data.DbType.Binary, 64, System.Data.ParameterDirection.Input, SHA512Hash_Bytes),
                        new Privobex.Data.GenericDbParameter("@Modified_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input, Modified_Date),
                        new Privobex.Data.GenericDbParameter("@Created_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input, Created_Date),
                        new Privobex.Data.GenericDbParameter("@Directory_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, Directory_Indicator),
                        new Privobex.Data.GenericDbParameter("@CacheConfiguration_XML", System.Data.DbType.Xml, -1, System.Data.ParameterDirection.Input, CacheConfiguration_XML),
                        new Privobex.Data.GenericDbParameter("@AssetItem_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.InputOutput, AssetItem_Id)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
