/*
 * Builds the two input arguments for ApiKeys_GetAccessLogs: a key id and a count, both typed
 * Int32.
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
                /// Both values are sent as given, and an empty Nullable&lt;int&gt; is sent as null.
                /// No bound is applied to Log_Count here, so a zero or negative count reaches the
                /// SQL call unchanged.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] ApiKeys_GetAccessLogs(System.Nullable<int> ApiKey_Id, System.Nullable<int> Log_Count)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@ApiKey_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ApiKey_Id),
                        new Privobex.Data.GenericDbParameter("@Log_Count", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Log_Count)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
