// Stand-in for the maker's SDK: Privobex.Extensibility.UserDirectories (UserDirectory, principals, BasicUserInfo, BasicGroupInfo; written from their callers in src/).
namespace Privobex.Extensibility.UserDirectories;

public interface IUserDirectoryPrincipal
{
    string Name { get; }
    string DisplayName { get; }
}

public interface IUserDirectoryUser : IUserDirectoryPrincipal
{
    string EmailAddress { get; }
    bool IsMemberOfGroup(string groupName);
}

public interface IUserDirectoryGroup : IUserDirectoryPrincipal
{
    bool IsMemberOfGroup(string groupName);
}

/// <summary>
/// A source of users and groups. Only the searches are required; the single lookups default to
/// an exact (case-insensitive) name match among the search results.
/// </summary>
public abstract class UserDirectory
{
    public abstract IEnumerable<IUserDirectoryPrincipal> FindPrincipals(string searchTerm);
    public abstract IEnumerable<IUserDirectoryUser> GetGroupMembers(string groupName);
    public abstract IUserDirectoryUser? TryGetAndValidateUser(string userName, string password);

    public virtual IUserDirectoryPrincipal? TryGetPrincipal(string principalName)
        => this.FindPrincipals(principalName).FirstOrDefault(p => string.Equals(p.Name, principalName, StringComparison.OrdinalIgnoreCase));
    public virtual IUserDirectoryUser? TryGetUser(string userName) => this.TryGetPrincipal(userName) as IUserDirectoryUser;
    public virtual IUserDirectoryGroup? TryGetGroup(string groupName) => this.TryGetPrincipal(groupName) as IUserDirectoryGroup;
    public virtual IEnumerable<IUserDirectoryUser> FindUsers(string searchTerm) => this.FindPrincipals(searchTerm).OfType<IUserDirectoryUser>();
    public virtual IEnumerable<IUserDirectoryGroup> FindGroups(string searchTerm) => this.FindPrincipals(searchTerm).OfType<IUserDirectoryGroup>();
}

/// <summary>
/// A user with a fixed set of group names (compared case-insensitively).
/// </summary>
public class BasicUserInfo : IUserDirectoryUser, IEquatable<IUserDirectoryUser>
{
    private readonly HashSet<string> groups;

    public BasicUserInfo(string name, string displayName, string emailAddress)
        : this(name, displayName, emailAddress, [])
    {
    }
    public BasicUserInfo(string name, string displayName, string emailAddress, IEnumerable<string> groups)
    {
        this.Name = name ?? throw new ArgumentNullException(nameof(name));
        this.DisplayName = displayName;
        this.EmailAddress = emailAddress;
        this.groups = new HashSet<string>(groups ?? [], StringComparer.OrdinalIgnoreCase);
    }

    public string Name { get; }
    public string DisplayName { get; }
    public string EmailAddress { get; }

    public virtual bool IsMemberOfGroup(string groupName) => this.groups.Contains(groupName);
    public bool Equals(IUserDirectoryUser? other) => other != null && string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
    public override bool Equals(object? obj) => this.Equals(obj as IUserDirectoryUser);
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name);
    public override string ToString() => this.Name;
}

/// <summary>
/// A group known only by its name.
/// </summary>
public class BasicGroupInfo(string name) : IUserDirectoryGroup, IEquatable<IUserDirectoryGroup>
{
    public string Name { get; } = name ?? throw new ArgumentNullException(nameof(name));
    public string DisplayName => this.Name;

    public virtual bool IsMemberOfGroup(string groupName) => string.Equals(this.Name, groupName, StringComparison.OrdinalIgnoreCase);
    public bool Equals(IUserDirectoryGroup? other) => other != null && string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
    public override bool Equals(object? obj) => this.Equals(obj as IUserDirectoryGroup);
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name);
    public override string ToString() => this.Name;
}
