// Stand-in for the maker's SDK: Privobex.DbUpdater.PrivobexSqlUtil (written from its caller in src/SharedConfig.cs).
using System.Data.Common;

namespace Privobex.DbUpdater;

public static class PrivobexSqlUtil
{
    /// <summary>
    /// Newer SQL Server clients encrypt by default; a connection string that does not say otherwise is given Encrypt=False.
    /// </summary>
    public static string EnsureRequireEncryptionDefaultsToFalse(string connectionString)
    {
        var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
        if (!builder.ContainsKey("Encrypt"))
            builder["Encrypt"] = "False";
        return builder.ConnectionString;
    }
}
