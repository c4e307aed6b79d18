/*
 * Defines the principal interfaces of the legacy user directories and two simple implementations,
 * one for users and one for groups, whose equality depends only on the name with case ignored.
 * Users and groups never compare equal to each other. UserDirectoryBase declares the lookups and
 * searches and builds principal lookup, principal search and logon-user parsing on top of them.
 * BuiltInDirectory adapts the SDK's built-in directory to these types: users keep asking the SDK
 * user for group membership, and groups are rebuilt from their names alone.
 */
using Privobex.Diagnostics;

#nullable enable

namespace Privobex.AlreFen.Extensibility.UserDirectories;

// The legacy user-directory family (Security/UserDirectory: LDAP, multi-domain Active Directory, built-in). The
// directories the extension manager registers derive from the SDK's Privobex.Extensibility.UserDirectories.UserDirectory.

public interface IUserDirectoryPrincipal : IEquatable<IUserDirectoryPrincipal>
{
    string Name { get; }
    string DisplayName { get; }
}

/// <summary>
/// Group membership is asked of the user itself, so each implementation decides how it is resolved.
/// </summary>
public interface IUserDirectoryUser : IUserDirectoryPrincipal, IEquatable<IUserDirectoryUser>
{
    string EmailAddress { get; }
    bool IsMemberOfGroup(string groupName);
}

public interface IUserDirectoryGroup : IUserDirectoryPrincipal, IEquatable<IUserDirectoryGroup>
{
    bool IsMemberOfGroup(string groupName);
}

/// <summary>
/// A user with a fixed set of group names (compared case-insensitively).
/// </summary>
public class BasicUserInfo : IUserDirectoryUser
{
    /// <summary>
    /// Fixed at construction and compared with case ignored, so "Admins" matches a check for
    /// "admins".
    /// </summary>
    private readonly HashSet<string> groups;

    /// <summary>
    /// A user built this way belongs to no groups unless a subclass overrides IsMemberOfGroup.
    /// </summary>
    public BasicUserInfo(string name, string displayName, string emailAddress)
        : this(name, displayName, emailAddress, [])
    {
    }
    public BasicUserInfo(string name, string displayName, string emailAddress, IEnumerable<string> groups)
    {
        // The name is required because equality and hashing depend on it; display name and email
        // may be null.
        this.Name = name ?? throw new ArgumentNullException(nameof(name));
        this.DisplayName = displayName;
        this.EmailAddress = emailAddress;
        // A null group list counts as empty, and names that differ only in case collapse into one
        // entry.
        this.groups = new HashSet<string>(groups ?? [], StringComparer.OrdinalIgnoreCase);
    }

    public string Name { get; }
    public string DisplayName { get; }
    public string EmailAddress { get; }

    public virtual bool IsMemberOfGroup(string groupName) => this.groups.Contains(groupName);
    /// <summary>
    /// Only the name decides equality, with case ignored: "Admin" and "admin" are equal even when
    /// their display names or emails differ.
    /// </summary>
    public bool Equals(IUserDirectoryUser? other) => other != null && string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// A group principal casts to null here, so a user and a group with the same name are not
    /// equal.
    /// </summary>
    public bool Equals(IUserDirectoryPrincipal? other) => this.Equals(other as IUserDirectoryUser);
    public override bool Equals(object? obj) => this.Equals(obj as IUserDirectoryUser);
    /// <summary>
    /// Hashes with the same comparer that equality uses, so equal users hash alike in sets and
    /// dictionaries.
    /// </summary>
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name);
    public override string ToString() => this.Name;
}

/// <summary>
/// A group known only by its name.
/// </summary>
public class BasicGroupInfo(string name) : IUserDirectoryGroup
{
    public string Name { get; } = name ?? throw new ArgumentNullException(nameof(name));
    public string DisplayName => this.Name;

    /// <summary>
    /// A group only counts as a member of itself, by name with case ignored; there is no nesting.
    /// </summary>
    public virtual bool IsMemberOfGroup(string groupName) => string.Equals(this.Name, groupName, StringComparison.OrdinalIgnoreCase);
    public bool Equals(IUserDirectoryGroup? other) => other != null && string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
    public bool Equals(IUserDirectoryPrincipal? other) => this.Equals(other as IUserDirectoryGroup);
    public override bool Equals(object? obj) => this.Equals(obj as IUserDirectoryGroup);
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name);
    public override string ToString() => this.Name;
}

/// <summary>
/// Base of the legacy user directories; messages they log go to the process log.
/// </summary>
public abstract class UserDirectoryBase : ILogSink
{
    /// <summary>
    /// With no override, the description is the runtime class name.
    /// </summary>
    public virtual string GetDescription() => this.GetType().Name;

    public abstract IUserDirectoryUser? TryGetUser(string userName);
    public abstract IUserDirectoryGroup? TryGetGroup(string groupName);
    public abstract IUserDirectoryUser? TryGetAndValidateUser(string userName, string password);
    public abstract IEnumerable<IUserDirectoryUser> FindUsers(string searchTerm);
    public abstract IEnumerable<IUserDirectoryGroup> FindGroups(string searchTerm);

    /// <summary>
    /// Users are tried first; a group only when no user has the name.
    /// </summary>
    public virtual IUserDirectoryPrincipal? TryGetPrincipal(string principalName) => (IUserDirectoryPrincipal?)this.TryGetUser(principalName) ?? this.TryGetGroup(principalName);
    /// <summary>
    /// Users come first, then groups; both searches are started for every call.
    /// </summary>
    public virtual IEnumerable<IUserDirectoryPrincipal> FindPrincipals(string searchTerm) => this.FindUsers(searchTerm).Concat<IUserDirectoryPrincipal>(this.FindGroups(searchTerm));
    /// <summary>
    /// The user named by a LOGON_USER value of integrated authentication; by default looked up as is.
    /// </summary>
    public virtual IUserDirectoryUser? TryParseLogonUser(string logonUser) => string.IsNullOrEmpty(logonUser) ? null : this.TryGetUser(logonUser);

    /// <summary>
    /// Implemented explicitly, so the directory only acts as a log sink through the interface, and
    /// every message goes to the process logger.
    /// </summary>
    void ILogSink.Log(IMessage message) => Logger.Log(message);
}

/// <summary>
/// The users and groups stored in the database (the built-in directory's data, read through
/// <see cref="AlreFen.Extensions.UserDirectories.BuiltInUserDirectory"/>).
/// </summary>
public abstract class BuiltInDirectory : UserDirectoryBase
{
    /// <summary>
    /// Each instance creates its own SDK built-in directory, and every lookup below goes through
    /// it.
    /// </summary>
    private readonly AlreFen.Extensions.UserDirectories.BuiltInUserDirectory directory = new();

    /// <summary>
    /// A null result from the SDK stays null; any other user is wrapped.
    /// </summary>
    public override IUserDirectoryUser? TryGetUser(string userName) => Convert(this.directory.TryGetUser(userName));
    /// <summary>
    /// Only the group's name is carried over, so the result is a member of no group but itself.
    /// </summary>
    public override IUserDirectoryGroup? TryGetGroup(string groupName) => this.directory.TryGetGroup(groupName) is { } g ? new BasicGroupInfo(g.Name) : null;
    public override IUserDirectoryUser? TryGetAndValidateUser(string userName, string password) => Convert(this.directory.TryGetAndValidateUser(userName, password));
    public override IEnumerable<IUserDirectoryUser> FindUsers(string searchTerm) => this.directory.FindUsers(searchTerm).Select(u => Convert(u)!);
    public override IEnumerable<IUserDirectoryGroup> FindGroups(string searchTerm) => this.directory.FindGroups(searchTerm).Select(g => (IUserDirectoryGroup)new BasicGroupInfo(g.Name));

    /// <summary>
    /// The single point where SDK users become legacy users.
    /// </summary>
    private static IUserDirectoryUser? Convert(Privobex.Extensibility.UserDirectories.IUserDirectoryUser? user) => user == null ? null : new BuiltInUserInfo(user);

    /// <summary>
    /// The base gets no groups; membership is asked of the SDK user on each call instead of being
    /// copied when the wrapper is made.
    /// </summary>
    private sealed class BuiltInUserInfo(Privobex.Extensibility.UserDirectories.IUserDirectoryUser user) : BasicUserInfo(user.Name, user.DisplayName, user.EmailAddress)
    {
        public override bool IsMemberOfGroup(string groupName) => user.IsMemberOfGroup(groupName);
    }
}
