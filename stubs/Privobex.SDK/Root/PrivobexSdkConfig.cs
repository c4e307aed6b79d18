// Stand-in for the maker's SDK: Privobex.PrivobexSdkConfig and the info classes it returns (CredentialsInfo, ServerInfo, EnvironmentInfo, ServerRoleInfo, ApplicationInfo, SecureResourceInfo, RaftItemInfo; written from their callers in src/).
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;

namespace Privobex;

/// <summary>
/// What the SDK asks of the product that hosts it: names, settings, the current user and the
/// stored credentials. The product derives from it and passes one instance to
/// <see cref="Initialize"/> at start-up.
/// </summary>
public abstract class PrivobexSdkConfig
{
    private static volatile PrivobexSdkConfig? current;

    /// <summary>
    /// The configuration passed to <see cref="Initialize"/>; throws before that call.
    /// </summary>
    public static PrivobexSdkConfig Current => current ?? throw new InvalidOperationException("PrivobexSdkConfig.Initialize has not been called.");

    public static void Initialize(PrivobexSdkConfig config) => current = config ?? throw new ArgumentNullException(nameof(config));

    public abstract string BaseUrl { get; }
    public abstract string ProductName { get; }
    public abstract Version ProductVersion { get; }
    public abstract Type SecuredTaskType { get; }
    public virtual string? DefaultRaftName => null;
    public virtual TimeSpan TaskCheckerExpiration => TimeSpan.FromMinutes(30);

    public abstract string? GetConfigValue(string configKey);
    public abstract ITaskChecker GetCurrentTaskChecker();
    public abstract IUserDirectoryUser? GetCurrentUser();
    public abstract IEnumerable<CredentialsInfo> GetCredentials();
    public virtual CredentialsInfo? GetCredentialById(int id) => this.GetCredentials().FirstOrDefault(c => c.Id == id);
    public abstract IEnumerable<EnvironmentInfo> GetEnvironments();
    public abstract IEnumerable<ServerInfo> GetServers(bool includeInactive);
    public abstract IEnumerable<ServerInfo> GetServersInEnvironment(int environmentId);
    public abstract IEnumerable<ServerRoleInfo> GetServerRoles();
    public abstract IEnumerable<ServerInfo> GetServersInRole(int roleId);
    public abstract IEnumerable<ApplicationInfo> GetApplications();
    public abstract SecureResourceInfo? GetSecureResourceById(int id);
    public abstract IEnumerable<SecureResourceInfo>? GetSecureResources();
    public abstract IEnumerable<RaftItemInfo>? GetRaftItems(RaftItemType type, object? context);
    public abstract RaftItemInfo? GetRaftItem(RaftItemType type, string itemId, object? context);
    public virtual HttpClient CreateHttpClient() => new();
}

/// <summary>
/// A stored credential: its id and name and the persisted XML of its configuration.
/// </summary>
public sealed class CredentialsInfo(int id, int? environmentId, string name, string configurationXml, int? applicationId, string? description)
{
    public int Id { get; } = id;
    public int? EnvironmentId { get; } = environmentId;
    public string Name { get; } = name;
    public string ConfigurationXml { get; } = configurationXml;
    public int? ApplicationId { get; } = applicationId;
    public string? Description { get; } = description;
}

public sealed class ServerInfo(int id, string name)
{
    public int Id { get; } = id;
    public string Name { get; } = name;
}

public sealed class EnvironmentInfo(int id, string name)
{
    public int Id { get; } = id;
    public string Name { get; } = name;
}

public sealed class ServerRoleInfo(int id, string name)
{
    public int Id { get; } = id;
    public string Name { get; } = name;
}

public sealed class ApplicationInfo(int id, string name)
{
    public int Id { get; } = id;
    public string Name { get; } = name;
}

public sealed class SecureResourceInfo(int id, string name, string configurationXml)
{
    public int Id { get; } = id;
    public string Name { get; } = name;
    public string ConfigurationXml { get; } = configurationXml;
}

public sealed class RaftItemInfo(RaftItemType type, string name, byte[] content)
{
    public RaftItemType Type { get; } = type;
    public string Name { get; } = name;
    public byte[] Content { get; } = content;
}
