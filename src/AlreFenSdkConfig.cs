/*
 * Sets up the SDK-wide configuration for this product. Initialize stores an HttpClient factory and
 * registers the nested Config with PrivobexSdkConfig, and only the first call takes effect. Config
 * answers SDK queries: the base URL comes from configuration or from the current request and its
 * forwarded headers, and the current user is read from the HTTP context items. Credentials are
 * read from the database, with legacy username/password entries converted. Most environment,
 * server, resource and raft queries return empty sequences or null. CreateHttpClient calls the
 * stored factory, so Initialize must run before any client is created.
 */
using System.Net.Http.Headers;
using Privobex.Configuration;
using Privobex.AlreFen.Data;
using Privobex.Security;
using Privobex.Serialization;

#nullable enable

namespace Privobex.AlreFen
{
    /// <summary>
    /// Configures defaults for PrivobexSdkConfig, so that integration libraries know to interact
    /// with AlreFen-specific data and logic.
    /// </summary>
    public static class AlreFenSdkConfig
    {
        /// <summary>
        /// Key under which the signed-in user is looked up in the current HTTP context's Items.
        /// </summary>
        public const string UserKey = "AlreFenUserInfo";

        /// <summary>
        /// Set only by Initialize; CreateHttpClient invokes it through the null-forgiving operator,
        /// so creating a client before initialization throws a NullReferenceException.
        /// </summary>
        private static Func<HttpClient>? createHttpClient;

        public static bool Initialized { get; private set; }

        public static void Initialize(Func<HttpClient> createHttpClient)
        {
            // Repeated calls are ignored, so the factory passed first stays in use.
            if (!Initialized)
            {
                AlreFenSdkConfig.createHttpClient = createHttpClient;
                PrivobexSdkConfig.Initialize(new Config());
                // Set after PrivobexSdkConfig.Initialize returns, so if that call throws, a later
                // Initialize tries again.
                Initialized = true;
            }
        }

        private sealed class Config : PrivobexSdkConfig
        {
            public override string BaseUrl
            {
                get
                {
                    // first, check for hard-coded base URL
                    string? baseUrl = DatabaseMan.DatabaseUnavailable ? string.Empty : AlreFenConfig.Web.BaseUrl;

                    // if that is undefined, base it off the request
                    if (string.IsNullOrEmpty(baseUrl))
                    {
                        // With no configured URL, the URL is rebuilt from the live request,
                        // preferring proxy headers over the request's own URL.
                        if (Privobex.Web.AhHttpContext.Current?.Request is { } request)
                        {
                            var uri = request.Url;
                            var xHost = request.Headers["X-Forwarded-Host"];
                            var xPort = AH.ParseInt(request.Headers["X-Forwarded-Port"]);
                            var xProto = request.Headers["X-Forwarded-Proto"];

                            var outHost = AH.CoalesceString(xHost, uri.Host);
                            var outScheme = AH.CoalesceString(xProto, uri.Scheme);
                            // Without X-Forwarded-Port, a forwarded host or the request's default
                            // port gets the scheme's default port; otherwise the request's own port.
                            int outPort = xPort ?? (string.IsNullOrEmpty(xHost) && !uri.IsDefaultPort ? uri.Port : -1);

                            var builder = new UriBuilder(outScheme, outHost, outPort);
                            // Setting -1 when the port is the scheme's default keeps an explicit
                            // default port, such as a forwarded 443 for https, out of the built
                            // string.
                            if (builder.Uri.IsDefaultPort)
                            {
                                // Always use -1 to specify the default for a scheme.
                                builder.Port = -1;
                            }

                            baseUrl = builder.ToString();
                            if (!baseUrl.EndsWith("/"))
                                baseUrl += "/";
                        }
                        else
                        {
                            // Outside a request there is nothing to build from, so a relative root
                            // is returned.
                            baseUrl = "/";
                        }
                    }
                    else
                    {
                        baseUrl = baseUrl.TrimEnd('/') + "/";
                    }

                    return baseUrl;
                }
            }
            public override string ProductName => "AlreFen";
            public override Version ProductVersion => typeof(Factory).Assembly.GetName().Version!;
            public override Type SecuredTaskType => typeof(AlreFenSecuredTask);
            public override string? DefaultRaftName => null;
            /// <summary>
            /// Measured in minutes: 30 while the database is unavailable, otherwise the configured
            /// privilege cache expiration.
            /// </summary>
            public override TimeSpan TaskCheckerExpiration => new TimeSpan(0, DatabaseMan.DatabaseUnavailable ? 30 : AlreFenConfig.Web.PrivilegeCacheExpiration, 0);
            public override string? GetConfigValue(string configKey)
            {
                // Null both when the database is unavailable and when the key has no stored row.
                return DatabaseMan.DatabaseUnavailable ? null : DB.Configuration_GetValue(configKey)?.Value_Text;
            }
            public override ITaskChecker GetCurrentTaskChecker()
            {
                return new Web.Security.TaskChecker();
            }
            public override Privobex.Extensibility.UserDirectories.IUserDirectoryUser? GetCurrentUser()
            {
                try
                {
                    // Any failure while reading or casting the item, such as an object that is not
                    // an IUserDirectoryUser, falls through to the catch and yields null.
                    return (Privobex.Extensibility.UserDirectories.IUserDirectoryUser?)Privobex.Web.AhHttpContext.Current?.Items?[UserKey];
                }
                catch
                {
                    return null;
                }
            }

            public override IEnumerable<ServerInfo> GetServersInEnvironment(int environmentId) => Enumerable.Empty<ServerInfo>();

            public override IEnumerable<CredentialsInfo> GetCredentials()
            {
                foreach (var c in DB.Credentials_GetCredentials())
                {
                    // A plain text match on the XML finds entries naming the old credential type;
                    // a successful legacy parse is re-serialized as UsernamePasswordCredentials
                    // through a cast, and otherwise the XML is passed through unchanged.
                    if (c.Configuration_Xml.Contains("Privobex.Extensibility.Credentials.UsernamePasswordCredentials"))
                    {
                        if (Persistence.TryDeserializeFromPersistedObjectXml<Extensions.UserDirectories.LegacyUsernameCredential>(c.Configuration_Xml, out var legacy, true))
                        {
                            yield return new CredentialsInfo(c.Credential_Id, null, c.Credential_Name, Persistence.SerializeToPersistedObjectXml((Privobex.Extensions.Credentials.UsernamePasswordCredentials)legacy), null, null);
                        }
                        else
                        {
                            yield return new CredentialsInfo(c.Credential_Id, null, c.Credential_Name, c.Configuration_Xml, null, null);
                        }
                    }
                    else
                    {
                        yield return new CredentialsInfo(c.Credential_Id, null, c.Credential_Name, c.Configuration_Xml, null, null);
                    }
                }
            }

            public override IEnumerable<EnvironmentInfo> GetEnvironments() 
                => Enumerable.Empty<EnvironmentInfo>();

            public override IEnumerable<ServerInfo> GetServers(bool includeInactive) 
                => Enumerable.Empty<ServerInfo>();

            public override IEnumerable<ServerRoleInfo> GetServerRoles() 
                => Enumerable.Empty<ServerRoleInfo>();

            public override IEnumerable<ApplicationInfo> GetApplications() 
                => Enumerable.Empty<ApplicationInfo>();

            public override IEnumerable<ServerInfo> GetServersInRole(int roleId) 
                => Enumerable.Empty<ServerInfo>();

            /// <summary>
            /// Re-reads and converts every credential on each call, then scans linearly; null when
            /// no id matches.
            /// </summary>
            public override CredentialsInfo? GetCredentialById(int id) 
                => this.GetCredentials().FirstOrDefault(c => c.Id == id);

            public override SecureResourceInfo? GetSecureResourceById(int id) => null;
            public override IEnumerable<SecureResourceInfo>? GetSecureResources() => null;

            public override IEnumerable<RaftItemInfo>? GetRaftItems(Privobex.Extensibility.RaftRepositories.RaftItemType type, object? context) => null;
            public override RaftItemInfo? GetRaftItem(Privobex.Extensibility.RaftRepositories.RaftItemType type, string itemId, object? context) => null;

            public override HttpClient CreateHttpClient()
            {
                var client = createHttpClient!();
                // Any user agent the factory set is replaced by the application name and version
                // plus the OS version as a comment.
                client.DefaultRequestHeaders.UserAgent.Clear();
                client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(PrivobexLib.ApplicationName, PrivobexLib.ApplicationVersion.ToString()));
                client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue($"({Environment.OSVersion})"));
                return client;
            }
        }
    }
}
