using Privobex.AlreFen.Data;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;

#nullable enable

namespace Privobex.AlreFen.Web.Security;

/// <summary>
/// Decides a user's tasks from the Privileges rows: a privilege applies to a user (principal type "U", by name) or to a
/// group the user is a member of ("G"), system-wide or to one feed or feed group, and grants ("G") or restricts ("D")
/// every task of its role. A task is allowed when an applicable grant exists and no applicable restriction does.
/// A caller with no user is the user "Anonymous". The AlreFenSecuredTask value of a task is its Task_Id.
/// </summary>
public sealed class TaskChecker : ITaskChecker
{
    public const string AnonymousUserName = "Anonymous";

    private static readonly LazyCached<(IList<Data.Tables.Privileges_Extended> Privileges, ILookup<int, int> RoleTasks)> privileges = new(
        () => (DB.Security_GetPrivileges(), DB.Security_GetRoleTasks().ToLookup(t => t.Role_Id, t => t.Task_Id)),
        TimeSpan.FromMinutes(1)
    );

    /// <summary>
    /// Privileges are read once a minute at most; call this after they are changed.
    /// </summary>
    public static void Invalidate() => privileges.Invalidate();

    public bool CanPerformTask(IUserDirectoryUser? user, ref ScopedTask task)
    {
        int taskId = Convert.ToInt32(task.Task);
        int? feedId = task.ScopeId;
        int? feedGroupId = feedId is int id ? FeedCache.GetFeed(id)?.FeedGroup_Id : null;
        var (rows, roleTasks) = privileges.Value;

        bool granted = false;
        foreach (var p in rows)
        {
            if (!roleTasks[p.Role_Id].Contains(taskId))
                continue;
            if (p.Feed_Id != null && p.Feed_Id != feedId)
                continue;
            if (p.Feed_Id == null && p.FeedGroup_Id != null && p.FeedGroup_Id != feedGroupId)
                continue;
            if (!AppliesTo(p, user))
                continue;

            if (p.PrivilegeType_Code == "D")
                return false;
            granted = true;
        }

        return granted;
    }

    private static bool AppliesTo(Data.Tables.Privileges_Extended p, IUserDirectoryUser? user)
    {
        if (p.PrincipalType_Code == "U")
            return string.Equals(p.Principal_Name, user?.Name ?? AnonymousUserName, StringComparison.OrdinalIgnoreCase);
        if (p.PrincipalType_Code == "G")
            return user != null && user.IsMemberOfGroup(p.Principal_Name);
        return false;
    }
}
