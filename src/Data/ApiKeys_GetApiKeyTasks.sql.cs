/*
 * Wraps one key id for ApiKeys_GetApiKeyTasks in a one-element GenericDbParameter array.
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
                public static Privobex.Data.GenericDbParameter[] ApiKeys_GetApiKeyTasks(System.Nullable<int> ApiKey_Id)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@ApiKey_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ApiKey_Id)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
