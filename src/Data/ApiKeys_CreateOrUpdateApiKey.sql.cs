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
                /// ApiKey_Id is the only InputOutput entry, so the id the caller passes is sent and
                /// a value set by the SQL call can be read back from that parameter. An empty
                /// Nullable&lt;int&gt; boxes to a null reference. ApiKeyTasks_Table goes through
                /// the two-argument constructor, which gives no DbType, size or direction here.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] ApiKeys_CreateOrUpdateApiKey(string ApiKey_Text, string ApiKey_Description, string ApiKey_Configuration, string ApiKey_Name, System.Collections.IEnumerable ApiKeyTasks_Table, System.Nullable<System.DateTime> Expiration_Date, byte[] ApiKey_Bytes, System.Nullable<int> ApiKey_Id)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@ApiKey_Text", System.Data.DbType.AnsiString, 50, System.Data.ParameterDirection.Input, ApiKey_Text),
                        new Privobex.Data.GenericDbParameter("@ApiKey_Description", System.Data.DbType.String, -1, System.Data.ParameterDirection.Input, ApiKey_Description),
                        new Privobex.Data.GenericDbParameter("@ApiKey_Configuration", System.Data.DbType.Xml, -1, System.Data.ParameterDirection.Input, ApiKey_Configuration),
                        new Privobex.Data.GenericDbParameter("@ApiKey_Name", System.Data.DbType.String, 100, System.Data.ParameterDirection.Input, ApiKey_Name),
                        new Privobex.Data.GenericDbParameter("@ApiKeyTasks_Table", ApiKeyTasks_Table),
                        new Privobex.Data.GenericDbParameter("@Expiration_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input, Expiration_Date),
                        new Privobex.Data.GenericDbParameter("@ApiKey_Bytes", System.Data.DbType.Binary, 32, System.Data.ParameterDirection.Input, ApiKey_Bytes),
                        new Privobex.Data.GenericDbParameter("@ApiKey_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.InputOutput, ApiKey_Id)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
