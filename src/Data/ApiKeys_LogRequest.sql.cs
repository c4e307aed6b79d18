/*
 * Builds the eight arguments for ApiKeys_LogRequest, recording a request's key text, time, URL,
 * method, client address, status code and both bodies. Every entry is input only and follows the
 * order of the signature.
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
                /// Declared sizes cap the text fields: 50 for the key text, as elsewhere, 6 for the
                /// method and 20 for the IP address, while the URL has size -1. The two bodies
                /// arrive as VarBinaryInput and go through ToSqlValue before being stored in their
                /// parameters. Each conversion runs while the array is built, the request body
                /// first.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] ApiKeys_LogRequest(string ApiKey_Text, System.Nullable<System.DateTime> Request_Date, string Request_Url, string Request_Method, string Request_Ip_Address, System.Nullable<int> Response_StatusCode, Privobex.Data.VarBinaryInput Request_Body, Privobex.Data.VarBinaryInput Response_Body)
                {
                    // Request_Date is a nullable DateTime typed DbType.DateTime. No current time
                    // is filled in here, so a caller passing null sends null.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@ApiKey_Text", System.Data.DbType.AnsiString, 50, System.Data.ParameterDirection.Input, ApiKey_Text),
                        new Privobex.Data.GenericDbParameter("@Request_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input, Request_Date),
                        new Privobex.Data.GenericDbParameter("@Request_Url", System.Data.DbType.AnsiString, -1, System.Data.ParameterDirection.Input, Request_Url),
                        new Privobex.Data.GenericDbParameter("@Request_Method", System.Data.DbType.AnsiString, 6, System.Data.ParameterDirection.Input, Request_Method),
                        new Privobex.Data.GenericDbParameter("@Request_Ip_Address", System.Data.DbType.AnsiString, 20, System.Data.ParameterDirection.Input, Request_Ip_Address),
                        new Privobex.Data.GenericDbParameter("@Response_StatusCode", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Response_StatusCode),
                        new Privobex.Data.GenericDbParameter("@Request_Body", System.Data.DbType.Binary, -1, System.Data.ParameterDirection.Input, Request_Body.ToSqlValue()),
                        new Privobex.Data.GenericDbParameter("@Response_Body", System.Data.DbType.Binary, -1, System.Data.ParameterDirection.Input, Response_Body.ToSqlValue())
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
