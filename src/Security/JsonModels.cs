using static Privobex.AlreFen.Data.Tables;

#nullable enable

namespace Privobex.AlreFen.Security;

/// <summary>
/// The built-in users and groups as exchanged in JSON (read by the ImportUsersAndGroups execution).
/// </summary>
public sealed class AllUsersJsonModel
{
    public AllUsersJsonModel()
    {
    }
    /// <summary>
    /// The model of the stored users and groups; the password hash and salt are included only when
    /// <paramref name="includePasswords"/> is set.
    /// </summary>
    public AllUsersJsonModel(IList<Users> users, IList<UserGroups> userGroups, IList<Groups> groups, bool includePasswords)
    {
        var groupsByUser = userGroups.ToLookup(g => g.User_Name, g => g.Group_Name, StringComparer.OrdinalIgnoreCase);
        this.Groups = groups.Select(g => g.Group_Name).ToArray();
        this.Users = users.Select(u => new UserJsonModel
        {
            UserName = u.User_Name,
            DisplayName = u.Display_Name,
            EmailAddress = u.Email_Address,
            Groups = groupsByUser[u.User_Name].ToArray(),
            PasswordBytes = includePasswords ? u.Password_Bytes : null,
            SaltBytes = includePasswords ? u.Salt_Bytes : null
        }).ToArray();
    }

    public string[] Groups { get; set; } = [];
    public UserJsonModel[] Users { get; set; } = [];

    /// <summary>
    /// Throws <see cref="InvalidOperationException"/> describing the first problem that would stop an import.
    /// </summary>
    public void ValidateForImport()
    {
        if (this.Groups == null)
            throw new InvalidOperationException("Groups is missing.");
        if (this.Users == null)
            throw new InvalidOperationException("Users is missing.");
        if (this.Groups.Any(string.IsNullOrWhiteSpace))
            throw new InvalidOperationException("A group has no name.");
        if (this.Groups.GroupBy(g => g, StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1) is { } group)
            throw new InvalidOperationException($"Group {group.Key} is listed more than once.");

        foreach (var user in this.Users)
        {
            if (user == null || string.IsNullOrWhiteSpace(user.UserName))
                throw new InvalidOperationException("A user has no user name.");
            if (string.IsNullOrWhiteSpace(user.DisplayName))
                throw new InvalidOperationException($"User {user.UserName} has no display name.");
            if (user.Groups == null || user.Groups.Any(string.IsNullOrWhiteSpace))
                throw new InvalidOperationException($"User {user.UserName} has a missing group name.");
            if ((user.PasswordBytes == null) != (user.SaltBytes == null))
                throw new InvalidOperationException($"User {user.UserName} must have both PasswordBytes and SaltBytes, or neither.");
        }

        if (this.Users.GroupBy(u => u.UserName, StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1) is { } user2)
            throw new InvalidOperationException($"User {user2.Key} is listed more than once.");
    }

    public sealed class UserJsonModel
    {
        public string UserName { get; set; } = null!;
        public string DisplayName { get; set; } = null!;
        public string? EmailAddress { get; set; }
        public string[] Groups { get; set; } = [];
        /// <summary>
        /// A plain-text password to set; when empty, <see cref="PasswordBytes"/> and <see cref="SaltBytes"/> are stored as given.
        /// </summary>
        public string? Password { get; set; }
        public byte[]? PasswordBytes { get; set; }
        public byte[]? SaltBytes { get; set; }
    }
}

/// <summary>
/// The roles (called tasks here) with their task names and privileges, as exchanged in JSON (read by the
/// ImportPrivileges execution).
/// </summary>
public sealed class AllPrivilegesJsonModel
{
    public TaskJsonModel[] Tasks { get; set; } = [];

    /// <summary>
    /// Throws <see cref="InvalidOperationException"/> describing the first problem that would stop an import.
    /// </summary>
    public void ValidateForImport()
    {
        if (this.Tasks == null)
            throw new InvalidOperationException("Tasks is missing.");

        foreach (var task in this.Tasks)
        {
            if (task == null || string.IsNullOrWhiteSpace(task.Name))
                throw new InvalidOperationException("A task has no name.");
            if (task.Attributes == null || task.Attributes.Any(string.IsNullOrWhiteSpace))
                throw new InvalidOperationException($"Task {task.Name} has a missing attribute.");
            if (task.Permissions == null)
                throw new InvalidOperationException($"Task {task.Name} has no permissions list.");
            foreach (var permission in task.Permissions)
            {
                if (permission == null || string.IsNullOrWhiteSpace(permission.PrincipalName))
                    throw new InvalidOperationException($"A permission of task {task.Name} has no principal name.");
                if (!string.IsNullOrWhiteSpace(permission.FeedName) && !string.IsNullOrWhiteSpace(permission.FeedGroupName))
                    throw new InvalidOperationException($"The permission of {permission.PrincipalName} in task {task.Name} names both a feed and a feed group.");
            }
        }

        if (this.Tasks.GroupBy(t => t.Name, StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1) is { } dup)
            throw new InvalidOperationException($"Task {dup.Key} is listed more than once.");
    }

    public sealed class TaskJsonModel
    {
        public string Name { get; set; } = null!;
        public string? Description { get; set; }
        /// <summary>
        /// The names of the tasks (Tasks.Task_Name) the role grants.
        /// </summary>
        public string[] Attributes { get; set; } = [];
        public PermissionJsonModel[] Permissions { get; set; } = [];
    }
}

/// <summary>
/// One privilege: a user or group, optionally limited to a feed or feed group, granted or restricted.
/// Two models are equal when all their values are (names compared case-insensitively).
/// </summary>
public sealed class PermissionJsonModel : IEquatable<PermissionJsonModel>
{
    public PermissionJsonModel()
    {
    }
    public PermissionJsonModel(Privileges_Extended privilege)
    {
        this.FeedName = privilege.Feed_Name;
        this.FeedGroupName = privilege.FeedGroup_Name;
        this.PrincipalName = privilege.Principal_Name;
        this.IsUser = privilege.PrincipalType_Code == "U";
        this.Restrict = privilege.PrivilegeType_Code == "D";
    }

    public string? FeedName { get; set; }
    public string? FeedGroupName { get; set; }
    public string PrincipalName { get; set; } = null!;
    public bool IsUser { get; set; }
    public bool Restrict { get; set; }

    public bool Equals(PermissionJsonModel? other)
    {
        if (other is null)
            return false;

        return SameName(this.FeedName, other.FeedName)
            && SameName(this.FeedGroupName, other.FeedGroupName)
            && SameName(this.PrincipalName, other.PrincipalName)
            && this.IsUser == other.IsUser
            && this.Restrict == other.Restrict;
    }
    public override bool Equals(object? obj) => this.Equals(obj as PermissionJsonModel);
    public override int GetHashCode() => HashCode.Combine(
        StringComparer.OrdinalIgnoreCase.GetHashCode(Normalize(this.FeedName)),
        StringComparer.OrdinalIgnoreCase.GetHashCode(Normalize(this.FeedGroupName)),
        StringComparer.OrdinalIgnoreCase.GetHashCode(Normalize(this.PrincipalName)),
        this.IsUser,
        this.Restrict
    );

    // An empty name and a missing one mean the same (no feed, no feed group).
    private static string Normalize(string? name) => string.IsNullOrWhiteSpace(name) ? string.Empty : name;
    private static bool SameName(string? a, string? b) => string.Equals(Normalize(a), Normalize(b), StringComparison.OrdinalIgnoreCase);
}
