/*
 * Database-wide info and statistics calls, each a one-line forward to Context.Default in a sync
 * form and a task-returning form.
 */
using System.Threading.Tasks;
using static Privobex.AlreFen.Data.Tables;
#nullable enable

namespace Privobex.AlreFen.Data;

partial class DB
{
    public static DatabaseInfo_Extended? Database_GetInfo()
    {
        return Context.Default.Database_GetInfo();
    }
    public static Task<DatabaseInfo_Extended?> Database_GetInfoAsync()
    {
        return Context.Default.Database_GetInfoAsync();
    }
    /// <summary>
    /// Returns nothing, so the caller gets no result to check, and errors from Context propagate as
    /// exceptions.
    /// </summary>
    public static void Database_UpdateStats()
    {
        Context.Default.Database_UpdateStats();
    }
    public static Task Database_UpdateStatsAsync()
    {
        return Context.Default.Database_UpdateStatsAsync();
    }
}
