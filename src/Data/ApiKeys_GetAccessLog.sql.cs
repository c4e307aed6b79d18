/*
 * Wraps one access-log id for ApiKeys_GetAccessLog in a one-element GenericDbParameter array,
 * typed Int32 and input only.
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
                public static Privobex.Data.GenericDbParameter[] ApiKeys_GetAccessLog(System.Nullable<int> ApiKeyAccessLog_Id)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@ApiKeyAccessLog_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ApiKeyAccessLog_Id)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
