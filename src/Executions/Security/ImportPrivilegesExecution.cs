/*
 * Imports roles, here called tasks, and their privileges from a UTF-8 JSON payload into the
 * security tables, all inside one database transaction. The payload is deserialized and validated
 * first, and nothing touches the database if validation fails. Each imported role is created or
 * updated with its task list, and then each of its privileges is added. When Mirror is set,
 * privileges and roles that were in the database before the import but are absent from the payload
 * are deleted. DryRun runs every statement and then rolls the transaction back instead of
 * committing.
 */
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Security;
using Privobex.Serialization;
using Newtonsoft.Json;

namespace Privobex.AlreFen.Executions.Security;

public sealed class ImportPrivilegesExecution : ManualExecution
{
    [Persistent]
    public byte[] PrivilegesJson { get; set; }

    [Persistent]
    public bool Mirror { get; set; }

    [Persistent]
    public bool DryRun { get; set; }

    public override async Task ExecuteAsync(IManualExecutionContext context)
    {
        using var stream = new MemoryStream(this.PrivilegesJson, writable: false);
        using var reader = new StreamReader(stream, PrivobexLib.UTF8Encoding);
        using var jsonReader = new JsonTextReader(reader);

        var model = new JsonSerializer().Deserialize<AllPrivilegesJsonModel>(jsonReader);

        // Only InvalidOperationException is treated as a validation failure: it is logged and the
        // run ends before any database context exists, while other exceptions propagate.
        try
        {
            model.ValidateForImport();
        }
        catch (InvalidOperationException ex)
        {
            context.Log.LogError("Imported configuration failed validation: " + ex.Message);
            return;
        }

        using var db = new DB.Context();

        db.BeginTransaction();

        // Dry run still executes every create, add and delete below, so the log shows the real
        // effects; only the final rollback discards them.
        if (this.DryRun)
        {
            context.Log.LogWarning("Dry run mode is enabled; Task and permission changes will not be saved.");
        }

        if (this.Mirror)
        {
            context.Log.LogInformation("Mirror enabled; missing tasks and permissions will be removed.");
        }


        // These rows are read once, before any change, so the Mirror checks below compare the
        // payload against the pre-import state.
        var alreFenRoleTasks = await db.Security_GetRoleTasksAsync();
        var alreFenTasks = await db.Security_GetTasksAsync();
        var alreFenPrivileges = await db.Security_GetPrivilegesAsync();

        var existingRoles = alreFenRoleTasks.Select(r => r.Role_Name).Distinct().ToHashSet(StringComparer.InvariantCultureIgnoreCase);

        foreach (var role in model.Tasks)
        {
            int? roleId = default;

            if (existingRoles.Contains(role.Name))
            {
                roleId = alreFenRoleTasks.Where(p => p.Role_Name.Equals(role.Name, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault()?.Role_Id;
                context.Log.LogInformation($"Updating task {role.Name}");
            }
            else
            {
                context.Log.LogInformation($"Creating tasks {role.Name}");
            }

            var selectedTasks = role.Attributes.ToHashSet(StringComparer.InvariantCultureIgnoreCase);

            // Builds a comma-separated list of task ids whose names match the role's attributes,
            // ignoring case, in the order the tasks were read. For example, attributes "admin" and
            // "View" with tasks Admin=1, Edit=2, View=3 give "1,3". Attribute names that match no
            // task are left out.
            var tasks = string.Join(",", alreFenTasks.Where(t => selectedTasks.Contains(t.Task_Name)).Select(t => t.Task_Id));

            roleId = await db.Security_CreateOrUpdateRoleAsync(roleId, role.Name, role.Description, tasks);

            using var scope = context.Log.CreateChildScope(role.Name + " Permissions");

            foreach (var privilege in role.Permissions)
            {
                int? feedId = null;
                int? feedGroupId = null;
                if (!string.IsNullOrWhiteSpace(privilege.FeedName))
                {
                    // An unresolved feed name leaves feedId null, so the privilege is added
                    // without a feed.
                    feedId = FeedCache.GetFeed(privilege.FeedName)?.Feed_Id;
                }
                if (!string.IsNullOrWhiteSpace(privilege.FeedGroupName))
                {
                    // The group list is queried again for every privilege that names a feed group.
                    var feedGroups = await db.FeedGroups_GetGroupsAsync();
                    feedGroupId = feedGroups.Where(g => g.FeedGroup_Name.Equals(privilege.FeedGroupName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault()?.FeedGroup_Id;
                }

                scope.LogInformation($"Create {(privilege.Restrict ? "restriction" : "permission")} for {(privilege.IsUser ? "user" : "group")} {privilege.PrincipalName}{(feedId.HasValue || feedGroupId.HasValue ? " to " + (privilege.FeedName ?? privilege.FeedGroupName) : string.Empty)}");
                // Privileges are added even when an equal one already exists (the procedure then
                // keeps the one row). The matching step below only removes entries missing from the import.
                await db.Security_AddPrivilegeAsync(null, privilege.PrincipalName, privilege.IsUser ? "U" : "G", roleId, feedId, feedGroupId, privilege.Restrict ? "D" : "G");
            }

            if (this.Mirror)
            {
                // Only rows that existed before the import and belong to this role are considered,
                // so privileges just added are never removed here. Whether a row is kept depends
                // on the equality that Contains uses between PermissionJsonModel values.
                foreach (var p in alreFenPrivileges
                    .Where(p => p.Role_Id == roleId)
                    .Select(p => new { Privilege = p, Model = new PermissionJsonModel(p) })
                    .Where(p => !role.Permissions.Contains(p.Model))
                )
                {
                    scope.LogInformation($"Delete {(p.Model.Restrict ? "restriction" : "permission")} for {(p.Model.IsUser ? "user" : "group")} {p.Model.PrincipalName}{(p.Privilege.Feed_Id != null || p.Privilege.FeedGroup_Id != null ? " to " + (p.Model.FeedName ?? p.Model.FeedGroupName) : string.Empty)}");
                    await db.Security_RemovePrivilegeAsync(p.Privilege.Privilege_Id);
                }
            }
        }


        if (this.Mirror)
        {
            var importedRoles = model.Tasks.Select(t => t.Name).ToHashSet(StringComparer.InvariantCultureIgnoreCase);

            // Distinct on the anonymous id and name pair collapses the several role-task rows of
            // one role, so each role is deleted once.
            foreach (var role in alreFenRoleTasks.Select(r => new { r.Role_Id, r.Role_Name }).Distinct().Where(r => !importedRoles.Contains(r.Role_Name)))
            {
                context.Log.LogInformation($"Deleting task {role.Role_Name}");

                await db.Security_DeleteRoleAsync(role.Role_Id);
            }
        }


        // The whole import is decided here in a single step, so a failure earlier leaves the
        // transaction neither committed nor rolled back by this method.
        if (this.DryRun)
        {
            db.RollbackTransaction();
        }
        else
        {
            db.CommitTransaction();
        }
    }
}
