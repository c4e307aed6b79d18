/*
 * Builds the lookup arguments for ApiKeys_GetApiKeyByKey from the key text, the key bytes, or
 * both.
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
                /// Both arguments default to null, so a caller can pass just one, as in
                /// ApiKey_Bytes: someArray. Both entries are still emitted, and the omitted one
                /// carries null. The sizes match the create call: 50 for the text and 32 for the
                /// bytes.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] ApiKeys_GetApiKeyByKey(string ApiKey_Text = null, byte[] ApiKey_Bytes = null)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@ApiKey_Text", System.Data.DbType.AnsiString, 50, System.Data.ParameterDirection.Input, ApiKey_Text),
                        new Privobex.Data.GenericDbParameter("@ApiKey_Bytes", System.Data.DbType.Binary, 32, System.Data.ParameterDirection.Input, ApiKey_Bytes)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
