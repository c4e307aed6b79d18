/*
 * Imports built-in users and groups from a UTF-8 JSON payload within one database transaction. The
 * payload is deserialized and validated, and then a case-insensitive snapshot of the existing
 * users and groups is taken. Missing groups are created first, so that each user's group list can
 * use the stored spelling. Each user is then created or updated, and its password is set. With
 * Mirror, groups and users absent from the payload are deleted, and DryRun rolls back every change
 * at the end.
 */
using System.Xml.Linq;
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Extensions.UserDirectories;
using Privobex.AlreFen.Security;
using Privobex.Serialization;
using Newtonsoft.Json;

namespace Privobex.AlreFen.Executions.Security;

#nullable disable

public sealed class ImportUsersAndGroupsExecution : ManualExecution
{
    [Persistent]
    public byte[] UsersJson { get; set; }

    [Persistent]
    public bool Mirror { get; set; }

    [Persistent]
    public bool DryRun { get; set; }

    public override async Task ExecuteAsync(IManualExecutionContext context)
    {
        using var stream = new MemoryStream(this.UsersJson, writable: false);
        using var reader = new StreamReader(stream, PrivobexLib.UTF8Encoding);
        using var jsonReader = new JsonTextReader(reader);

        var model = new JsonSerializer().Deserialize<AllUsersJsonModel>(jsonReader);

        // A validation error is logged and ends the run before the database is opened.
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

        if (this.DryRun)
        {
            context.Log.LogWarning("Dry run mode is enabled; user changes will not be saved.");
        }

        if (this.Mirror)
        {
            context.Log.LogInformation("Mirror enabled; missing groups and users will be removed.");
        }

        // The existing users and groups are loaded once, before any change is made.
        var existing = new AllUsersJsonModel(await db.Users_GetUsersAsync(), await db.Users_GetUserGroupsAsync(), await db.Users_GetGroupsAsync(), false);

        var existingGroups = existing.Groups.ToHashSet(StringComparer.InvariantCultureIgnoreCase);
        var existingUsers = existing.Users.Select(u => u.UserName).ToHashSet(StringComparer.InvariantCultureIgnoreCase);

        using (var scope = context.Log.CreateChildScope("Import Groups"))
        {
            // The filter runs lazily against existingGroups, which grows inside the loop. So if
            // the payload lists "Ops" and then "ops", only "Ops" is created.
            foreach (var group in model.Groups.Where(g => !existingGroups.Contains(g)))
            {
                scope.LogInformation("Creating group " + group);
                await db.Users_CreateGroupAsync(group);

                existingGroups.Add(group);
            }
        }

        using (var scope = context.Log.CreateChildScope("Import Users"))
        {
            foreach (var user in model.Users)
            {
                if (existingUsers.Contains(user.UserName))
                {
                    scope.LogInformation("Updating user " + user.UserName);
                }
                else
                {
                    scope.LogInformation("Creating user " + user.UserName);
                }

                // Produces XML such as <groups><group>Admins</group></groups>. Each name is
                // replaced by a known group spelled the same apart from case, so "admins" becomes
                // "Admins" when "Admins" exists. Unknown names are kept as given.
                var groups = new XElement(
                    "groups",
                    from l in user.Groups
                    let g = existingGroups.FirstOrDefault(g => g.Equals(l, StringComparison.InvariantCultureIgnoreCase)) ?? l
                    select new XElement("group", g)
                ).ToString(SaveOptions.DisableFormatting);

                await db.Users_CreateOrUpdateUserAsync(user.UserName, user.DisplayName, user.EmailAddress, groups);

                // A plain-text password is passed to the built-in directory along with the same
                // context. Without one, the stored hash and salt bytes from the payload are
                // written directly.
                if (!string.IsNullOrWhiteSpace(user.Password))
                {
                    scope.LogDebug("Setting password for " + user.UserName);
                    BuiltInUserDirectory.SetPassword(user.UserName, user.Password, db);
                }
                else
                {
                    scope.LogDebug("Setting password bytes for " + user.UserName);
                    await db.Users_SetPasswordAsync(user.UserName, user.PasswordBytes, user.SaltBytes);
                }
            }
        }

        if (this.Mirror)
        {
            using (var scope = context.Log.CreateChildScope("Removing Groups"))
            {
                var newGroups = model.Groups.ToHashSet(StringComparer.InvariantCultureIgnoreCase);

                // existingGroups includes the groups created above, but those are all in
                // newGroups, so only groups absent from the payload are deleted.
                foreach (var group in existingGroups.Where(g => !newGroups.Contains(g)))
                {
                    scope.LogInformation("Deleting group " + group);
                    await db.Users_DeleteGroupAsync(group);
                }
            }

            using (var scope = context.Log.CreateChildScope("Removing Users"))
            {
                var newUsers = model.Users.Select(u => u.UserName).ToHashSet(StringComparer.InvariantCultureIgnoreCase);

                // Only users from the pre-import snapshot can be deleted, so users created in this
                // run are kept.
                foreach (var user in existingUsers.Where(u => !newUsers.Contains(u)))
                {
                    scope.LogInformation("Deleting user " + user);
                    await db.Users_DeleteUserAsync(user);
                }
            }
        }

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
