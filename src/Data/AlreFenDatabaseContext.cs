/*
 * Supplies the user name and connection string for the app's data context, which
 * VirtualDatabaseContext hands to whichever SQL Server or PostgreSQL context it wraps.
 */
using System.Data.Common;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web;

#nullable enable

namespace Privobex.AlreFen.Data;

public class AlreFenDatabaseContext : VirtualDatabaseContext
{
    public AlreFenDatabaseContext() { }
    public AlreFenDatabaseContext(bool keepConnection) : base(keepConnection) { }

    public override string? UserName
    {
        get
        {
            try
            {
                if (AhHttpContext.Current != null)
                {
                    // A non-empty per-request "dbctx-override" item wins over the current user's
                    // name, and a disposed request context is skipped as if it had no override.
                    var user = AhHttpContext.Current.Items["dbctx-override"]?.ToString();
                    if (!string.IsNullOrEmpty(user))
                        return user;
                }
            }
            catch (System.ObjectDisposedException) { }

            return UserContext.Current?.UserInfo?.Name ?? "SYSTEM";
        }
    }

    protected override string GetConnectionString()
        => SharedConfig.PostgresEnabled 
            ? SharedConfig.PostgresConnectionString
            : SharedConfig.ConnectionString;
}
