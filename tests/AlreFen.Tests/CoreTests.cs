/*
 * Exercises core services against the shared test database and in-process objects. Each
 * database-backed test first calls Init, then drives the real classes and checks what they store
 * or return. Tests that change process-wide state (the configuration file, the default proxy, the
 * licence key, the current culture) put it back in a finally block, so later tests in the
 * "AlreFenCore" collection still see the values they expect. Names written to the database are
 * built with Unique, and each test finds its own rows again by those names. Private helper types
 * supply an API-key activity, an event activity and a case-insensitive wrapper around a directory
 * file system.
 */
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Privobex.AlreFen;
using Privobex.AlreFen.ApiKeys;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Extensions.FileSystems;
using Privobex.AlreFen.Extensions.UserDirectories;
using Privobex.AlreFen.Licenses;
using Privobex.AlreFen.Licensing;
using Privobex.AlreFen.Notifiers;
using Privobex.AlreFen.Projects;
using Privobex.AlreFen.Web.Security;
using Privobex.Configuration;
using Privobex.Extensibility.FileSystems;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Threading;
using Xunit;

namespace AlreFen.Tests;

/// <summary>
/// Core jobs through the real classes against the test database: configuration, built-in users,
/// privileges, API keys, licences, SBOM round trip, file systems and the reader/writer lock.
/// </summary>
[Collection("AlreFenCore")]
public class CoreTests
{
    /// <summary>
    /// Sets up the core test database, then checks that SharedConfig holds the installed connection
    /// string. Every database test calls this first, so a connection string left cached by another
    /// test fails here instead of partway through the test.
    /// </summary>
    private static void Init()
    {
        TestDatabase.InitCore();
        Assert.Equal(TestDatabase.Installed, SharedConfig.PostgresConnectionString);
    }

    /// <summary>
    /// The expected values come from the test environment: Postgres is on, the embedded database is
    /// off, and the two configured web server URLs also give two entries in WebServerUrls23.
    /// </summary>
    [Fact]
    public void SharedConfig_ReadsConnectionAndUrlsFromEnvironment()
    {
        Init();
        Assert.True(SharedConfig.PostgresEnabled);
        Assert.Equal(new[] { "http://localhost:8624/", "https://localhost:8625/" }, SharedConfig.WebServerUrls);
        Assert.Equal(2, SharedConfig.WebServerUrls23.Count);
        Assert.False(SharedConfig.EmbeddedDatabaseEnabled);
    }

    [Fact]
    public void SharedConfig_StoresPostgresSettingsInAConfigFileWithoutTheirElements()
    {
        Init();
        var path = SharedConfig.ConfigurationFilePath;
        var folder = Path.GetDirectoryName(path)!;
        // Whether the folder and file existed beforehand is recorded, so the finally block can
        // return the machine to exactly that state.
        var folderExisted = Directory.Exists(folder);
        var original = File.Exists(path) ? File.ReadAllBytes(path) : null;
        try
        {
            // Before each call the file is reset to a bare root element, so each assertion sees
            // only what that one call wrote.
            Directory.CreateDirectory(folder);
            // A file with neither a ConnectionString nor a PostgresConnectionString element.
            File.WriteAllText(path, "<AlreFenConfig />");
            // Enabling SQL Server writes PostgresEnabled as false. Disabling it writes true, even
            // though the file started with no Postgres element.
            SharedConfig.EnableSqlServer();
            Assert.False(PrivobexProductConfigurationFile.Load(path)!.PostgresEnabled);

            File.WriteAllText(path, "<AlreFenConfig />");
            SharedConfig.DisableSqlServer();
            Assert.True(PrivobexProductConfigurationFile.Load(path)!.PostgresEnabled);

            // The string given is the one in use, so the cached value stays as the other tests expect.
            File.WriteAllText(path, "<AlreFenConfig />");
            SharedConfig.AddPostgreSqlConnection(TestDatabase.Installed);
            Assert.Equal(TestDatabase.Installed, PrivobexProductConfigurationFile.Load(path)!.PostgresConnectionString);
        }
        finally
        {
            // An existing file gets its old bytes back; a file the test created is deleted. The
            // folder is removed only if the test made it.
            if (original != null)
                File.WriteAllBytes(path, original);
            else
                File.Delete(path);
            if (!folderExisted)
                Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void AlreFenConfig_WritesAndReadsSettingsThroughTheDatabase()
    {
        Init();
        // Each setter writes through to the database, which the raw DB read below confirms without
        // going through AlreFenConfig.
        AlreFenConfig.Smtp.Host = "smtp.test.example";
        AlreFenConfig.Smtp.Port = 2525;
        AlreFenConfig.Smtp.SslEnabled = true;
        // The bypass list is cleaned on the way in or out. Here " a.example " is trimmed and the
        // empty entry dropped, so it reads back as the two hosts a.example and b.example.
        AlreFenConfig.Proxy.BypassUrls = [" a.example ", "", "b.example"];

        // The value is stored under "<Section>.<Property>" and comes back after the cache is dropped.
        Assert.Equal("smtp.test.example", DB.Configuration_GetValue("Smtp.Host")?.Value_Text);
        AlreFenConfig.InvalidateCache();
        Assert.Equal("smtp.test.example", AlreFenConfig.Smtp.Host);
        Assert.Equal(2525, AlreFenConfig.Smtp.Port);
        Assert.True(AlreFenConfig.Smtp.SslEnabled);
        Assert.Equal(new[] { "a.example", "b.example" }, AlreFenConfig.Proxy.BypassUrls!);

        // An unset value gives its default.
        DB.Configuration_SetValue("Smtp.Port", null);
        // The port was cleared directly in the database, not through AlreFenConfig. Without
        // dropping the cache the old 2525 would still be read instead of the default 25.
        AlreFenConfig.InvalidateCache();
        Assert.Equal(25, AlreFenConfig.Smtp.Port);
    }

    [Fact]
    public void ProxySettings_AreAppliedToHttpClient()
    {
        Init();
        try
        {
            AlreFenConfig.Proxy.Enabled = true;
            AlreFenConfig.Proxy.UseDefault = false;
            AlreFenConfig.Proxy.Host = "127.0.0.1";
            AlreFenConfig.Proxy.Port = 3128;
            // Local addresses bypass the proxy, so tests running alongside that talk to local stand-ins are not affected.
            AlreFenConfig.Proxy.BypassOnLocal = true;
            // The settings above do not reach HttpClient.DefaultProxy until this call applies
            // them.
            AlreFenConfig.Proxy.EnsureConfigured();

            var proxy = HttpClient.DefaultProxy.GetProxy(new Uri("http://packages.example/"));
            Assert.Equal(new Uri("http://127.0.0.1:3128/"), proxy);
            Assert.True(HttpClient.DefaultProxy.IsBypassed(new Uri("http://127.0.0.1:5000/")));
        }
        finally
        {
            // Disabling and re-applying happens in finally, so a failed assertion cannot leave the
            // process-wide proxy pointing at a port nothing listens on.
            AlreFenConfig.Proxy.Enabled = false;
            AlreFenConfig.Proxy.EnsureConfigured();
        }
        // Disabled: a proxy with no address, so requests go direct.
        Assert.Equal(new Uri("http://packages.example/"), HttpClient.DefaultProxy.GetProxy(new Uri("http://packages.example/")));
    }

    [Fact]
    public void LoadCertificate_ReadsPemFiles()
    {
        var dir = Directory.CreateTempSubdirectory("alrefen-cert");
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=alrefen.test", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Validity runs from a day before now to a day after, so the certificate is current
        // whenever the test runs.
        using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        var certFile = Path.Combine(dir.FullName, "cert.pem");
        var keyFile = Path.Combine(dir.FullName, "key.pem");
        File.WriteAllText(certFile, created.ExportCertificatePem());
        File.WriteAllText(keyFile, key.ExportPkcs8PrivateKeyPem());

        // The certificate and its PKCS#8 key come from two separate PEM files. A matching
        // thumbprint together with HasPrivateKey shows the key was paired with the certificate.
        using var cert = new PrivobexProductCertificateConfiguration { CertFile = certFile, KeyFile = keyFile }.LoadCertificate();

        Assert.NotNull(cert);
        Assert.Equal(created.Thumbprint, cert!.Thumbprint);
        Assert.True(cert.HasPrivateKey);
        // LoadCertificate is called on a null configuration and gives null instead of throwing.
        Assert.Null(((PrivobexProductCertificateConfiguration?)null).LoadCertificate());
    }

    [Fact]
    public void BuiltInUsers_LogInLookUpAndGroups()
    {
        Init();
        var user = Unique("user");
        var group = Unique("group");
        DB.Users_CreateGroup(group);
        // Group membership is passed as a groups XML fragment naming the one group created above.
        DB.Users_CreateOrUpdateUser(user, "Test User", user + "@test.example", $"<groups><group>{group}</group></groups>");
        BuiltInUserDirectory.SetPassword(user, "s3cret!");

        var directory = new BuiltInUserDirectory();
        var loggedIn = directory.TryGetAndValidateUser(user, "s3cret!");
        Assert.NotNull(loggedIn);
        Assert.Equal("Test User", loggedIn!.DisplayName);
        // The membership check ignores case: the upper-cased group name still matches.
        Assert.True(loggedIn.IsMemberOfGroup(group.ToUpperInvariant()));
        // A wrong password and an unknown user both give null rather than throwing.
        Assert.Null(directory.TryGetAndValidateUser(user, "wrong"));
        Assert.Null(directory.TryGetAndValidateUser(Unique("nobody"), "s3cret!"));

        Assert.Equal(user, directory.TryGetUser(user)!.Name);
        Assert.Equal(group, directory.TryGetGroup(group.ToUpperInvariant())!.Name);
        // FindUsers matches on a partial name; only the first six characters of the unique user
        // name are given.
        Assert.Contains(directory.FindUsers(user[..6]), u => u.Name == user);
        Assert.Contains(directory.FindGroups(group), g => g.Name == group);
        Assert.Contains(directory.GetGroupMembers(group), u => u.Name == user);

        // The stored hash is salted: the same password set twice gives different bytes, and both verify.
        var first = DB.Users_GetUsers(user).Single();
        BuiltInUserDirectory.SetPassword(user, "s3cret!");
        var second = DB.Users_GetUsers(user).Single();
        // Setting the same password again gives a new salt, and the new hash still verifies with
        // that salt. A password one character shorter fails.
        Assert.NotEqual(first.Salt_Bytes, second.Salt_Bytes);
        Assert.True(BuiltInUserDirectory.CheckPassword("s3cret!", second.Password_Bytes, second.Salt_Bytes));
        Assert.False(BuiltInUserDirectory.CheckPassword("s3cret", second.Password_Bytes, second.Salt_Bytes));
    }

    [Fact]
    public void UserDirectory_IsCreatedFromItsRow()
    {
        Init();
        var xml = Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(new BuiltInUserDirectory());
        // The directory is stored as persisted-object XML, and the returned row id is used to
        // rebuild it.
        var id = DB.UserDirectories_CreateOrUpdateDirectory(Unique("dir"), xml, Privobex.Data.YNIndicator.Yes);

        Assert.IsType<BuiltInUserDirectory>(Factory.CreateUserDirectory(id!.Value));
        // An id with no row gives null.
        Assert.Null(Factory.CreateUserDirectory(-1));

        var broken = DB.UserDirectories_GetDirectories().Single(d => d.UserDirectory_Id == id);
        // The row's configuration is replaced with XML that is not a directory. Create throws
        // UserDirectoryLoadException, while TryCreate returns null for the same row.
        broken.UserDirectory_Configuration = "<not-a-directory/>";
        Assert.Throws<UserDirectoryLoadException>(() => Factory.CreateUserDirectory(broken));
        Assert.Null(Factory.TryCreateUserDirectory(broken));
    }

    [Fact]
    public async Task VariableFunctions_ApiKeysAndWebhookValuesInANotifierContext()
    {
        Init();
        // The extensions manager gets a temporary folder and is awaited to finish initialising
        // before any variable is evaluated.
        ExtensionsManager.SetEnvironmentConfiguration(null, Path.Combine(Path.GetTempPath(), "alrefen-ext-tests"), null);
        await ExtensionsManager.WaitForInitializationAsync();

        var name = Unique("fnkey");
        // The key expires three days from now. ExpiresDays reads "2" below, which fits whole days
        // being counted: three days minus the milliseconds already elapsed is 2 full days.
        var keyId = AlreFenApiKey.CreateOrUpdateApiKey(null, AlreFenApiKey.GenerateKey(), name, null, DateTime.UtcNow.AddDays(3), ApiKeyBodyLogging.None, new PersonalApiKeyOptions("bob"));
        var key = AlreFenApiKey.GetAllApiKeys().Single(k => k.KeyInfo.ApiKey_Id == keyId).KeyInfo;

        // The notifier is stored only so the context has a real notifier row and webhook id. Its
        // loopback port 1 URL is not contacted here.
        var notifier = new ApiKeyExpiringNotifier { WebhookUrl = "http://127.0.0.1:1/" };
        var notifierId = DB.Notifiers_CreateOrUpdateNotifier(Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(notifier), null, Privobex.Data.YNIndicator.Yes);
        NotifierMan.InvalidateCache();
        var row = NotifierMan.GetAllNotifiers(false).Single(n => n.Notifier_Id == notifierId);
        // The context joins the stored notifier row with an activity carrying the one key row,
        // which @ApiKeys reads.
        var context = new ActivityDispatchContext(row, new TestApiKeyActivity([key]));

        var keys = await Privobex.ExecutionEngine.Variables.ProcessedString.Parse("@ApiKeys").EvaluateValueAsync(context);
        var entry = Assert.Single(keys.AsEnumerable()).AsDictionary()!;
        Assert.Equal(name, entry["Name"].AsString());
        Assert.Equal("bob", entry["User"].AsString());
        Assert.Equal("2", entry["ExpiresDays"].AsString());

        var id = await Privobex.ExecutionEngine.Variables.ProcessedString.Parse("$WebhookId").EvaluateValueAsync(context);
        // $WebhookId evaluates to the stored notifier row's id, as text.
        Assert.Equal(notifierId.ToString(), id.AsString());
    }

    /// <summary>
    /// Minimal IApiKeyActivity with no feed and the key rows given at construction.
    /// </summary>
    private sealed class TestApiKeyActivity(IList<Privobex.AlreFen.Data.Tables.ApiKeys> keys) : IApiKeyActivity
    {
        public FeedId? FeedId => null;
        public IList<Privobex.AlreFen.Data.Tables.ApiKeys> ApiKeys { get; set; } = keys;
    }

    [Fact]
    public void SecurityJsonModels_ExportValidateAndCompare()
    {
        var users = new List<Privobex.AlreFen.Data.Tables.Users>
        {
            new() { User_Name = "ann", Display_Name = "Ann", Email_Address = "ann@test.example", Password_Bytes = [1, 2], Salt_Bytes = [3] },
            new() { User_Name = "bob", Display_Name = "Bob" }
        };
        // The membership row names the user in upper case, yet the lower-case user still lists the
        // group, so users and memberships are matched without regard to case.
        var userGroups = new List<Privobex.AlreFen.Data.Tables.UserGroups> { new() { User_Name = "ANN", Group_Name = "Admins" } };
        var groups = new List<Privobex.AlreFen.Data.Tables.Groups> { new() { Group_Name = "Admins" } };

        var withPasswords = new Privobex.AlreFen.Security.AllUsersJsonModel(users, userGroups, groups, true);
        Assert.Equal(new[] { "Admins" }, withPasswords.Groups);
        Assert.Equal(new[] { "Admins" }, withPasswords.Users.Single(u => u.UserName == "ann").Groups);
        Assert.Equal(new byte[] { 1, 2 }, withPasswords.Users[0].PasswordBytes);
        // With the password flag off, the model carries no password bytes.
        Assert.Null(new Privobex.AlreFen.Security.AllUsersJsonModel(users, userGroups, groups, false).Users[0].PasswordBytes);
        withPasswords.ValidateForImport();

        // The JSON form round-trips through Newtonsoft, as the import execution reads it.
        var json = Newtonsoft.Json.JsonConvert.SerializeObject(withPasswords);
        var read = Newtonsoft.Json.JsonConvert.DeserializeObject<Privobex.AlreFen.Security.AllUsersJsonModel>(json)!;
        Assert.Equal("Ann", read.Users[0].DisplayName);
        // The second user has no password bytes, and giving that user salt bytes alone makes
        // validation throw.
        read.Users[1].SaltBytes = [9];
        Assert.Throws<InvalidOperationException>(read.ValidateForImport);

        var privileges = Newtonsoft.Json.JsonConvert.DeserializeObject<Privobex.AlreFen.Security.AllPrivilegesJsonModel>(
            """{"Tasks":[{"Name":"Readers","Description":"read","Attributes":["Feeds_Read"],"Permissions":[{"PrincipalName":"Everyone","IsUser":false,"FeedName":"main"}]}]}""")!;
        privileges.ValidateForImport();
        // This privilege row is in stored form, with a group principal and a grant. Its principal
        // and feed names differ in case from the JSON permission but still compare equal to it.
        var stored = new Privobex.AlreFen.Security.PermissionJsonModel(new Privobex.AlreFen.Data.Tables.Privileges_Extended
        {
            Principal_Name = "everyone", PrincipalType_Code = "G", PrivilegeType_Code = "G", Role_Name = "Readers", Feed_Name = "MAIN"
        });
        Assert.Contains(stored, privileges.Tasks[0].Permissions);
        // The same principal and feed with Restrict set is a different permission.
        Assert.DoesNotContain(new Privobex.AlreFen.Security.PermissionJsonModel { PrincipalName = "everyone", Restrict = true, FeedName = "main" }, privileges.Tasks[0].Permissions);
    }

    [Fact]
    public void TaskChecker_GrantsByRoleAndPrincipal_AndRestrictionsWin()
    {
        Init();
        var user = Unique("priv");
        var group = Unique("pgroup");
        using (var conn = new Npgsql.NpgsqlConnection(SharedConfig.PostgresConnectionString))
        {
            conn.Open();
            // Adds the Feeds_Read task row if it is absent, so the role can reference it. ON
            // CONFLICT DO NOTHING keeps repeated runs from failing.
            using var cmd = new Npgsql.NpgsqlCommand("INSERT INTO \"Tasks\" (\"Task_Id\", \"Task_Name\", \"Feed_Scopeable_Indicator\") VALUES (@id, 'Feeds_Read', TRUE) ON CONFLICT DO NOTHING", conn);
            cmd.Parameters.AddWithValue("id", (int)AlreFenSecuredTask.Feeds_Read);
            cmd.ExecuteNonQuery();
        }
        var readTask = DB.Security_GetTasks().First(t => t.Task_Id == (int)AlreFenSecuredTask.Feeds_Read);
        var roleId = DB.Security_CreateOrUpdateRole(null, Unique("role"), "test role", readTask.Task_Id.ToString());
        // Grants the role to the group, using principal type "G" and privilege type "G".
        DB.Security_AddPrivilege(null, group, "G", roleId, null, null, "G");
        // The checker caches privileges, so it is invalidated after each change.
        TaskChecker.Invalidate();

        // The member belongs to the granted group; the stranger has no groups and so gets no
        // grant.
        var member = new BasicUserInfo(user, user, null!, [group]);
        var stranger = new BasicUserInfo(Unique("other"), "x", null!);
        var checker = new TaskChecker();
        var task = new ScopedTask(AlreFenSecuredTask.Feeds_Read, null);
        Assert.True(checker.CanPerformTask(member, ref task));
        Assert.False(checker.CanPerformTask(stranger, ref task));

        // The same role is now given to the user itself with privilege type "D". The member is
        // refused even though the group grant still exists.
        DB.Security_AddPrivilege(null, user, "U", roleId, null, null, "D");
        TaskChecker.Invalidate();
        Assert.False(checker.CanPerformTask(member, ref task));
    }

    [Fact]
    public void ApiKeys_AreClassifiedByTheirFlags()
    {
        Assert.Equal(ApiKeyType.Personal, new ApiKey { ImpersonateUser = "admin" }.ApiKeyType);
        Assert.Equal(ApiKeyType.Feed, new ApiKey { UseApiKeyTasks = true }.ApiKeyType);
        Assert.Equal(ApiKeyType.System, new ApiKey { AllowNativeApi = true }.ApiKeyType);
        // Feeds and SBOM access together still count as a system key.
        Assert.Equal(ApiKeyType.System, new ApiKey { AllowFeedsApi = true, AllowSbomApi = true }.ApiKeyType);
        // A key that may manage feeds is not a system key: the system options cannot carry that permission.
        Assert.Equal(ApiKeyType.Other, new ApiKey { AllowFeedManagementApi = true }.ApiKeyType);
        // An impersonating key that also allows repackaging is no longer personal and falls to
        // Other.
        Assert.Equal(ApiKeyType.Other, new ApiKey { ImpersonateUser = "admin", AllowRepackagingApi = true }.ApiKeyType);

        // The key's flags become an options record. Here SBOM API access is on, while SBOM upload
        // stays off.
        var other = Assert.IsType<OtherApiKeyOptions>(AlreFenApiKey.GetApiKeyTypeOptions(new ApiKey { AllowPackagePromotionApi = true, AllowSbomApi = true }, []));
        Assert.True(other.AllowSbomApi);
        Assert.False(other.AllowSbomUpload);

        var system = Assert.IsType<SystemApiKeyOptions>(AlreFenApiKey.GetApiKeyTypeOptions(new ApiKey { AllowNativeApi = true }, []));
        // Native API access alone gives system options with all four values true.
        Assert.Equal(new SystemApiKeyOptions(true, true, true, true), system);

        var keyText = AlreFenApiKey.GenerateKey();
        // A generated key is 40 lower-case hexadecimal characters. Hashing is deterministic for
        // one key and differs between two keys.
        Assert.Matches("^[0-9a-f]{40}$", keyText);
        Assert.Equal(AlreFenApiKey.HashApiKey(keyText), AlreFenApiKey.HashApiKey(keyText));
        Assert.NotEqual(AlreFenApiKey.HashApiKey(keyText), AlreFenApiKey.HashApiKey(AlreFenApiKey.GenerateKey()));
        // Turning off request logging leaves response logging, so the body-logging mode is
        // Response.
        Assert.Equal(ApiKeyBodyLogging.Response, new ApiKey { DoNotLogRequest = true }.BodyLogging);

        // A key saved with the older AllowFeedApi flag loads with AllowFeedsApi.
        var saved = Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(new ApiKey { AllowFeedsApi = true }).Replace("\"AllowFeedsApi\"", "\"AllowFeedApi\"");
        Assert.DoesNotContain("AllowFeedsApi", saved);
        Assert.True(Privobex.Serialization.Persistence.DeserializeFromPersistedObjectXml<ApiKey>(saved).AllowFeedsApi);
    }

    [Fact]
    public void ApiKeys_AreStoredAndListedWithTheirOptions()
    {
        Init();
        var name = Unique("key");
        // The positional options are stored as given and must read back equal to this record.
        var options = new OtherApiKeyOptions(null, false, true, true, false, true, false);
        var id = AlreFenApiKey.CreateOrUpdateApiKey(null, AlreFenApiKey.GenerateKey(), name, "test key", DateTime.UtcNow.AddDays(30), ApiKeyBodyLogging.Request, options);

        var stored = AlreFenApiKey.GetAllApiKeys().Single(k => k.KeyInfo.ApiKey_Id == id);
        Assert.Equal(ApiKeyType.Other, stored.ApiKeyType);
        Assert.Equal(options, stored.Options);
        Assert.Equal(ApiKeyBodyLogging.Request, stored.BodyLogging);

        // Passing the existing id with no new key text updates that row in place: the same id
        // comes back, and the key is now personal.
        var personal = AlreFenApiKey.CreateOrUpdateApiKey(id, (string?)null, name, "now personal", null, ApiKeyBodyLogging.None, new PersonalApiKeyOptions("admin"));
        Assert.Equal(id, personal);
        Assert.Equal(new PersonalApiKeyOptions("admin"), AlreFenApiKey.GetAllApiKeys().Single(k => k.KeyInfo.ApiKey_Id == id).Options);
    }

    [Fact]
    public void Licensing_WithoutAValidKey_IsTheFreeEdition_AndActivationIsRefused()
    {
        Init();
        var oldKey = AlreFenConfig.Licensing.Key;
        try
        {
            // A key the validator refuses. The cache is flushed so Current is worked out again
            // from that key.
            AlreFenConfig.Licensing.Key = "NOT-A-REAL-KEY";
            LicensingInformation.FlushCache();
            Assert.False(LicensingInformation.Current!.IsValid);
            Assert.True(LicensingInformation.IsFreeEditionOrInvalid);
            Assert.True(LicensingInformation.IsFreeEditionEdgeNodeOrInvalid);
            Assert.False(LicensingInformation.IsEnterpriseEdition);
            Assert.False(LicensingInformation.IsRetentionInclused);
            // Activation is refused while the licence is invalid.
            Assert.Throws<InvalidOperationException>(() => LicensingInformation.SetActivationCode("ABCDEF"));
        }
        finally
        {
            // The old key is restored and the cache flushed again, so later tests see the licence
            // state they started with.
            AlreFenConfig.Licensing.Key = oldKey;
            LicensingInformation.FlushCache();
        }
    }

    [Fact]
    public async Task Licenses_ImportedCatalogueDetectsSpdxAndUrlDeclarations()
    {
        Init();
        var code = Unique("TEST-LIC-");
        var url = $"https://licenses.test.example/{code}";
        // The catalogue is a JSON array holding one licence, with a unique code and URL, so
        // detection can only hit this entry.
        var json = $$"""[{"id":"{{code}}","altIds":[],"name":"Test Licence {{code}}","urls":["{{url}}"],"text":"Permission is granted for {{code}}."}]""";
        using var compressed = new MemoryStream();
        // The importer takes a Brotli stream. leaveOpen keeps the memory stream usable after the
        // compressor is disposed, which flushes it, and the position is then rewound for reading.
        using (var brotli = new BrotliStream(compressed, CompressionLevel.Fastest, leaveOpen: true))
            brotli.Write(Encoding.UTF8.GetBytes(json));
        compressed.Position = 0;

        await LicenseImporter.ImportLicenseDatabaseAsync(compressed);

        var purl = PackageVersionId.Parse("pkg:npm/license-test@1.0.0");
        // In an OR expression only the known code is matched. The unknown identifier adds no
        // result, and the detection type code is "S".
        var bySpdx = await LicenseMan.FindLicensesAsync(purl, new PackageLicenseDeclaration.Spdx($"({code} OR NOPE-LICENSE)")).ToListAsync();
        Assert.Equal(code, Assert.Single(bySpdx).Definition.Code);
        Assert.Equal("S", bySpdx[0].DetectionTypeCode);

        var byUrl = await LicenseMan.FindLicensesAsync(purl, new PackageLicenseDeclaration.Url(url)).ToListAsync();
        Assert.Equal(code, Assert.Single(byUrl).Definition.Code);

        // A package that declares no licence gets no matches.
        Assert.Empty(await LicenseMan.FindLicensesAsync(purl, new PackageLicenseDeclaration.None()).ToListAsync());
    }

    [Fact]
    public async Task Sbom_ImportsIntoAProjectAndExportsInBothFormats()
    {
        Init();
        var project = Unique("sbom-app-");
        var json = $$$"""
            {"bomFormat":"CycloneDX","specVersion":"1.4","version":1,
             "metadata":{"component":{"type":"application","name":"{{{project}}}","version":"2.1.0"}},
             "components":[{"type":"library","name":"left-pad","version":"1.3.0","purl":"pkg:npm/left-pad@1.3.0"}]}
            """;
        // In this CycloneDX document the metadata component gives the project name and the build
        // version. The single library component becomes part of the build.
        await BomUtil.ImportAsync(json.Trim());

        var projectRow = DB.Projects_GetProject(null, project);
        Assert.NotNull(projectRow);
        var build = DB.Projects_GetBuildByProject(projectRow.Project_Id, "2.1.0");
        Assert.NotNull(build);

        using var jsonOut = new MemoryStream();
        await BomUtil.ExportBuildJsonAsync(projectRow.Project_Id, "2.1.0", jsonOut);
        var exported = Encoding.UTF8.GetString(jsonOut.ToArray());
        Assert.Contains("left-pad", exported);
        Assert.Contains("pkg:npm/left-pad@1.3.0", exported);

        using var xmlOut = new MemoryStream();
        BomUtil.ExportBuildXml(projectRow.Project_Id, "2.1.0", xmlOut);
        var xml = Encoding.UTF8.GetString(xmlOut.ToArray());
        Assert.Contains("left-pad", xml);

        // The exported XML imports again, into the same project and build.
        await BomUtil.ImportAsync(xml.TrimStart('\uFEFF'));
        Assert.NotNull(DB.Projects_GetBuildByProject(projectRow.Project_Id, "2.1.0"));
    }

    [Fact]
    public async Task Builds_ArePromotedThroughStages_ArchivingTheOtherBuildsOfTheRelease()
    {
        Init();
        var project = Unique("promo-");
        foreach (var version in new[] { "3.0.1", "3.0.2" })
        {
            await BomUtil.ImportAsync($$$"""
                {"bomFormat":"CycloneDX","specVersion":"1.4","version":1,
                 "metadata":{"component":{"type":"application","name":"{{{project}}}","version":"{{{version}}}"}},
                 "components":[{"type":"library","name":"left-pad","version":"1.3.0","purl":"pkg:npm/left-pad@1.3.0"}]}
                """);
        }
        var projectId = DB.Projects_GetProject(null, project).Project_Id;

        var stageName = Unique("Prod");
        // The stage is stored with ArchiveSameRelease and read back through BuildMan to confirm
        // the setting survived storage.
        var config = new BuildStageConfiguration { ArchiveBehavior = BuildStageArchiveBehavior.ArchiveSameRelease };
        DB.Projects_CreateOrUpdateBuildStage(stageName, Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(config));
        var stage = BuildMan.GetStages().Single(s => s.ProjectBuildStage_Name == stageName);
        Assert.Equal(BuildStageArchiveBehavior.ArchiveSameRelease, stage.Configuration.ArchiveBehavior);

        await BuildMan.PromoteBuildAsync(DB.Projects_GetBuildByProject(projectId, "3.0.1"), stage);
        // After its promotion the first build has status "A".
        Assert.Equal("A", DB.Projects_GetBuildByProject(projectId, "3.0.1").BuildStatus_Code);
        await BuildMan.PromoteBuildAsync(DB.Projects_GetBuildByProject(projectId, "3.0.2"), stage);

        var first = DB.Projects_GetBuildByProject(projectId, "3.0.1");
        var second = DB.Projects_GetBuildByProject(projectId, "3.0.2");
        Assert.Equal(stageName, second.ProjectBuildStage_Name);
        Assert.Equal("A", second.BuildStatus_Code);
        // Promoting 3.0.2 into the same stage gives it status "A" and moves 3.0.1 from "A" to "U".
        Assert.Equal("U", first.BuildStatus_Code);
    }

    [Fact]
    public async Task ProjectBuilds_AreAnalysedWithTheirProjectsPolicies()
    {
        Init();
        var project = Unique("policy-app-");
        foreach (var version in new[] { "4.0.1", "4.0.2" })
        {
            await BomUtil.ImportAsync($$$"""
                {"bomFormat":"CycloneDX","specVersion":"1.4","version":1,
                 "metadata":{"component":{"type":"application","name":"{{{project}}}","version":"{{{version}}}"}},
                 "components":[{"type":"library","name":"left-pad","version":"1.3.0","purl":"pkg:npm/left-pad@1.3.0"}]}
                """);
        }
        var projectId = DB.Projects_GetProject(null, project).Project_Id;
        var policyId = DB.Policies_CreateOrUpdatePolicy(Unique("project-policy-"), null, null)!.Value;
        // The policy is linked by updating the existing project by id. The policy cache is then
        // cleared so the analyzer sees the link.
        DB.Projects_CreateOrUpdateProject(project, null, null, null, PolicyIds_Csv: policyId.ToString(), Project_Id: projectId);
        Privobex.AlreFen.Policies.PolicyMan.InvalidateCache();

        // Basic edition keeps the Global policy only, and says so when the project had one of its own.
        foreach (var version in new[] { "4.0.1", "4.0.2" })
        {
            // Each build gets a fresh analyzer, and its logged messages are collected through
            // MessageLogged.
            using var analyzer = new ProjectBuildAnalyzer();
            var messages = new List<string>();
            analyzer.MessageLogged += (_, e) => messages.Add(e.Message);
            await analyzer.AnalyzeBuildAsync(DB.Projects_GetBuildByProject(projectId, version).ProjectBuild_Id);
            Assert.Contains("Only the Global policy is used for projects in AlreFen Basic edition", messages);
        }
    }

    [Fact]
    public void ProjectPolicies_AreOnlyThoseLinkedToTheProject()
    {
        Init();
        var linked = DB.Policies_CreateOrUpdatePolicy(Unique("linked-policy-"), null, null)!.Value;
        var unlinked = DB.Policies_CreateOrUpdatePolicy(Unique("unlinked-policy-"), null, null)!.Value;
        var projectId = DB.Projects_CreateOrUpdateProject(Unique("linked-app-"), null, null, null, PolicyIds_Csv: linked.ToString())!.Value;
        Privobex.AlreFen.Policies.PolicyMan.InvalidateCache();

        // Only the linked policy comes back for the project; the policy created but not linked
        // does not.
        var ids = Privobex.AlreFen.Policies.PolicyMan.GetProjectPolicies(projectId).Select(p => p.Id).ToList();
        Assert.Contains(linked, ids);
        Assert.DoesNotContain(unlinked, ids);
    }

    [Fact]
    public async Task RemoteMetadata_IsServedFromTheCache()
    {
        Init();
        var name = Unique("cached-pkg-");
        // The provider's search patterns hold only this unique name, so it is the only package
        // this provider covers.
        var providerId = DB.RMetadata_CreateOrUpdateProvider("npm", "http://127.0.0.1:1/npm/",
            Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(new Privobex.AlreFen.RMetadata.RMetadataProviderConfig { SearchPatterns = [name] }));
        // The provider cache is reset so the new provider is seen.
        Privobex.AlreFen.RMetadata.RMetadataMan.ResetProviderCache();

        var version = PackageVersionId.Parse($"pkg:npm/{name}@1.2.3");
        // The package row stores its status and versions, and the version row stores deprecation
        // and licence data as persisted XML.
        DB.RMetadata_SetPackage(providerId, version.Name.EnsureDatabaseId().Id, DateTime.UtcNow, "S", "1.2.3", "1.2.3");
        DB.RMetadata_SetPackageVersion(providerId, version.Name.EnsureDatabaseId().Id, "1.2.3",
            Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(new Privobex.AlreFen.RMetadata.RPackageInfo { Listed = true, Deprecated = true, DeprecatedReason = "use other", Licenses = ["MIT"] }));

        // The provider's URL points nowhere: the answer can only come from the cache.
        var metadata = await Privobex.AlreFen.RMetadata.RMetadataMan.GetRMetadataAsync(version, Privobex.Diagnostics.LogSinkShim.Null);
        Assert.NotNull(metadata);
        Assert.True(metadata!.Deprecated);
        Assert.Equal("use other", metadata.DeprecatedReason);
        Assert.Equal(new[] { "MIT" }, Assert.IsType<PackageLicenseDeclaration.Spdx>(metadata.License).SpdxCodes);

        // A package no provider's patterns match has no remote metadata.
        Assert.Null(await Privobex.AlreFen.RMetadata.RMetadataMan.GetRMetadataAsync(PackageVersionId.Parse("pkg:npm/other-pkg@1.0.0"), Privobex.Diagnostics.LogSinkShim.Null));
    }

    [Theory]
    [InlineData("pub", "1.2.0", "1.2.5", "1.3.0", "1.2.5")]
    // PypiVersion keeps IPackageVersion's MajorMinorEquals (false), so, as in a PyPI feed's own
    // GetLatestPatchVersion, no version matches; the call still must not throw.
    [InlineData("pypi", "1.2.0", "1.2.5", "1.3.0", null)]
    public void RemoteMetadata_GivesTheLatestPatchVersionFromTheCache(string type, string version, string patch, string minor, string? expected)
    {
        Init();
        var name = Unique("patch-pkg-");
        var providerId = DB.RMetadata_CreateOrUpdateProvider(type, $"http://127.0.0.1:1/{type}/",
            Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(new Privobex.AlreFen.RMetadata.RMetadataProviderConfig { SearchPatterns = [name] }));
        Privobex.AlreFen.RMetadata.RMetadataMan.ResetProviderCache();

        var versionId = PackageVersionId.Parse($"pkg:{type}/{name}@{version}");
        // The package row records the next minor version as its latest.
        DB.RMetadata_SetPackage(providerId, versionId.Name.EnsureDatabaseId().Id, DateTime.UtcNow, "S", minor, minor);
        // Three versions are stored, each with version data only: the requested one, a later patch
        // and the next minor.
        foreach (var v in new[] { version, patch, minor })
        {
            DB.RMetadata_SetPackageVersion(providerId, versionId.Name.EnsureDatabaseId().Id, v,
                Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(new Privobex.AlreFen.RMetadata.RPackageInfo { VersionOnly = true }));
        }

        // Only versions of the same major.minor count, parsed with the feed type's version type.
        var latest = Privobex.AlreFen.RMetadata.RMetadataMan.GetLatestPatchVersion(versionId, Privobex.Diagnostics.LogSinkShim.Null);
        // For pub, 1.2.0 is compared with 1.2.5 and 1.3.0. Only 1.2.5 shares major.minor 1.2, so
        // it is the answer.
        Assert.Equal(expected, latest?.ToNormalizedUniqueString());
    }

    [Fact]
    public async Task DirectoryFileSystem_ResumableUploadAppendsChunks()
    {
        var root = Directory.CreateTempSubdirectory("alrefen-fs").FullName;
        using var fs = new DirectoryFileSystem(root);

        await using (var s = await fs.BeginResumableUploadAsync("up/file.bin"))
            await s.WriteAsync(Encoding.ASCII.GetBytes("hello "));
        // BytesWritten counts only the bytes written through this continued stream: 5 for "world",
        // not 11.
        await using (var s = await fs.ContinueResumableUploadAsync("up/file.bin", []))
        {
            await s.WriteAsync(Encoding.ASCII.GetBytes("world"));
            Assert.Equal(5, s.BytesWritten);
        }
        // After completion the file is "hello " and "world" joined together, 6 + 5 = 11 bytes.
        await fs.CompleteResumableUploadAsync("up/file.bin", []);

        Assert.Equal("hello world", File.ReadAllText(Path.Combine(root, "up", "file.bin")));
        Assert.Equal(11, (await fs.GetInfoAsync("up/file.bin"))!.Size);

        // Cancelling after completion removes the finished file.
        await fs.CancelResumableUploadAsync("up/file.bin", []);
        Assert.False(await fs.FileExistsAsync("up/file.bin"));
    }

    [Fact]
    public async Task CaseSensitiveFileSystem_KeepsNamesThatDifferOnlyInCase()
    {
        var root = Directory.CreateTempSubdirectory("alrefen-csfs").FullName;
        // The case-sensitive layer sits on an inner file system that treats differently cased
        // names as one file. Both files surviving below shows the outer layer keeps them apart
        // itself.
        using var fs = new CaseSensitiveFileSystem(new CaseInsensitiveTestFileSystem(root));

        await using (var s = await fs.CreateFileAsync("Readme.txt"))
            await s.WriteAsync(Encoding.ASCII.GetBytes("upper"));
        await using (var s = await fs.CreateFileAsync("README.txt"))
            await s.WriteAsync(Encoding.ASCII.GetBytes("caps"));

        Assert.True(fs.CaseSensitive);
        // Names are sorted by ordinal comparison, where the capital 'E' sorts before 'e', so
        // "README.txt" comes first.
        var names = await fs.ListContentsAsync(null).Select(i => i.Name).OrderBy(n => n, StringComparer.Ordinal).ToListAsync();
        Assert.Equal(new[] { "README.txt", "Readme.txt" }, names);
        using (var r = new StreamReader((await fs.OpenReadAsync("README.txt"))!))
            Assert.Equal("caps", await r.ReadToEndAsync());
        using (var r = new StreamReader((await fs.OpenReadAsync("Readme.txt"))!))
            Assert.Equal("upper", await r.ReadToEndAsync());
        // A third casing is not found. The inner layer alone would match it, so the lookup goes by
        // the outer layer's own names.
        Assert.False(await fs.FileExistsAsync("readme.TXT"));
    }

    [Fact]
    public async Task LoupeWrappedFileSystem_RecordsAMetricPerOperation()
    {
        var root = Directory.CreateTempSubdirectory("alrefen-loupe").FullName;
        using var fs = new LoupeWrappedFileSystem(new DirectoryFileSystem(root));
        // Samples are counted before the calls, so only the metrics added by this test are
        // examined afterwards.
        var before = Gibraltar.Agent.SessionMetrics.Samples.Count;

        await using (var s = await fs.CreateFileAsync("metric.txt"))
            await s.WriteAsync(Encoding.ASCII.GetBytes("12345"));
        Assert.True(await fs.FileExistsAsync("metric.txt"));

        var samples = Gibraltar.Agent.SessionMetrics.Samples.Skip(before).ToList();
        Assert.Contains(samples, m => Equals(m.Values.GetValueOrDefault("Name"), "CreateFileAsync") && Equals(m.Values.GetValueOrDefault("FileSystemType"), nameof(DirectoryFileSystem)));
        Assert.Contains(samples, m => Equals(m.Values.GetValueOrDefault("Name"), "FileExistsAsync"));
        // A metric records the five bytes written for "12345".
        Assert.Contains(samples, m => m.Values.TryGetValue("BytesWritten", out var b) && Convert.ToInt64(b) == 5);
    }

    [Fact]
    public async Task ReaderWriterLock_ReadersShareAndWritersWait()
    {
        var rw = new AhReaderWriterLock();
        var r1 = rw.TryAcquireRead();
        var r2 = rw.TryAcquireRead();
        Assert.True(r1.Acquired);
        Assert.True(r2.Acquired);

        // Two reads are held when the write is requested. The short delays give it time to
        // complete if it wrongly could: it stays pending after one reader leaves and finishes only
        // after both do.
        var write = rw.AcquireWriteAsync();
        await Task.Delay(50);
        Assert.False(write.IsCompleted);
        r1.Dispose();
        await Task.Delay(50);
        Assert.False(write.IsCompleted);
        r2.Dispose();
        // The wait is bounded, so a write that never completes fails the test instead of hanging
        // it.
        await write.WaitAsync(TimeSpan.FromSeconds(5));

        // While the writer holds the lock no reader gets in; after it is released they do.
        Assert.False(rw.TryAcquireRead().Acquired);
        // The write is given up with ReleaseWrite; after that a new read succeeds.
        rw.ReleaseWrite();
        using var r3 = rw.TryAcquireRead();
        Assert.True(r3.Acquired);
    }

    [Fact]
    public void Notifiers_HandleOnlyTheirEventCode()
    {
        var notifier = new PackageEventNotifier { EventCode = "added", WebhookUrl = "http://127.0.0.1:1/hook" };
        // The event code is compared without regard to case: "added" handles "ADDED".
        Assert.True(notifier.HandlesActivity(new TestEventActivity(null, "ADDED", "alice")));
        Assert.False(notifier.HandlesActivity(new TestEventActivity(null, "deleted", "alice")));
        Assert.StartsWith("Package Event", notifier.Description);
        Assert.Equal("New Vulnerability Detected", new NewVulnerabilityNotifier().Description);
        // The vulnerability notifier does not handle a plain package event.
        Assert.False(new NewVulnerabilityNotifier().HandlesActivity(new TestEventActivity(null, "added", "alice")));

        // Settings stored under the older notifier type and property names still load.
        var legacy = Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(notifier)
            .Replace("Privobex.AlreFen.Notifiers.PackageEventNotifier,", "Privobex.AlreFen.Notifiers.WebhookEventNotifier,")
            .Replace("Name=\"WebhookUrl\"", "Name=\"TargetUrl\"");
        var loaded = Assert.IsType<PackageEventNotifier>(Privobex.Serialization.Persistence.DeserializeFromPersistedObjectXml(legacy));
        Assert.Equal("http://127.0.0.1:1/hook", loaded.WebhookUrl);
        Assert.Equal("added", loaded.EventCode);
    }

    [Fact]
    public void Notifiers_VulnerabilityScoreConditionIgnoresTheServerCulture()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // German culture uses a comma as the decimal separator. The condition must still read 7.5
        // with a point, not 7,5.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            Assert.Equal("$Compare($VulnerabilityScore,>=,7.5)", new NewVulnerabilityNotifier { ConditionVulnScore = 7.5m }.CreateConditional());
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task Notifiers_TemplatesSeeTheActivity_AndTheFreeEditionGateHoldsDispatch()
    {
        Init();
        using var listener = new HttpListener();
        // The listener takes a random port between 20000 and 30000 on loopback.
        var port = Random.Shared.Next(20000, 30000);
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // The wait for a request starts before dispatching, so any request sent would complete
        // this task.
        var received = listener.GetContextAsync();

        var notifier = new PackageEventNotifier { EventCode = "added", WebhookUrl = $"http://127.0.0.1:{port}/hook", WebhookContent = "$UserName did $EventCode" };
        var id = DB.Notifiers_CreateOrUpdateNotifier(Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(notifier), null, Privobex.Data.YNIndicator.Yes);
        NotifierMan.InvalidateCache();
        var row = NotifierMan.GetAllNotifiers(false).Single(n => n.Notifier_Id == id);

        var activity = new TestEventActivity(null, "added", "alice");
        var context = new ActivityDispatchContext(row, activity);
        // The template is evaluated against the context and takes the user name and event code
        // from the activity.
        var text = await Privobex.ExecutionEngine.Variables.ProcessedString.Parse("$UserName did $EventCode").EvaluateValueAsync(context);
        Assert.Equal("alice did added", text.AsString());
        Assert.Equal(id, context.WebhookId);

        // The licence validator refuses every key, so this is the free edition: nothing is sent and nothing is recorded.
        await NotifierMan.DispatchNotificationsAsync(activity);
        // Waits up to one second. The delay must finish first, meaning no request arrived.
        Assert.NotSame(received, await Task.WhenAny(received, Task.Delay(1000)));
        NotifierMan.InvalidateCache();
        // The row is read again after the cache is cleared, and its last dispatch date is still
        // empty.
        Assert.Null(NotifierMan.GetAllNotifiers(false).Single(n => n.Notifier_Id == id).Last_Dispatch_Date);
        // Dispatching straight from the notifier is also refused.
        Assert.Equal(NotificationDispatchResults.NotDispatched, await notifier.DispatchNotificationAsync(context));
        Assert.False(received.IsCompleted);
        listener.Stop();
    }

    [Fact]
    public async Task ClusterNode_RegistersItselfWithItsConfiguration()
    {
        Init();
        // forceUpdate makes the node write its registration now, so the row below exists.
        var id = await Privobex.AlreFen.ClusterManagement.ClusterNodeConfiguration.GetOrUpdateServiceId(forceUpdate: true);
        Assert.NotNull(id);

        // The node row is found among those with status code "S" by the returned id. It carries
        // this machine's name and a configuration whose DNS host name matches.
        var node = DB.ClusterNodes_GetNodes("S").Single(n => n.ClusterNode_Id == id);
        Assert.Equal(Environment.MachineName, node.Node_Name);
        var config = Privobex.Serialization.Persistence.DeserializeFromPersistedObjectXml<Privobex.AlreFen.ClusterManagement.ClusterNodeConfiguration>(node.Node_Configuration);
        Assert.Equal(System.Net.Dns.GetHostName(), config.DnsHostName);
        Assert.True(config.AesEncryptedValid);

        // A second call within five minutes reuses the id without writing again.
        Assert.Equal(id, await Privobex.AlreFen.ClusterManagement.ClusterNodeConfiguration.GetOrUpdateServiceId());
    }

    [Fact]
    public async Task LogStreaming_DeliversLinesOnlyToActiveSubscriptions()
    {
        // One messenger publishes log lines and the other receives them, standing for the two ends
        // of the log stream.
        using var serverSide = new Privobex.Messaging.ServiceMessenger();
        using var clientSide = new Privobex.Messaging.ServiceMessenger();
        var loggers = new Privobex.AlreFen.Messaging.SubscribableLogger(serverSide);
        var dispatcher = new Privobex.AlreFen.Messaging.SubscribedLogDispatcher(clientSide);
        var logName = Unique("exec-");

        // Nobody has subscribed yet: lines go nowhere.
        loggers.GetLogger(logName).Log(Privobex.Diagnostics.MessageLevel.Information, "lost");

        var subscription = dispatcher.Subscribe(logName);
        var received = new List<string>();
        // A subscription may take time to take effect, so a new line is logged every 100 ms, up to
        // 50 times (about five seconds), until one arrives.
        for (int i = 0; i < 50 && received.Count == 0; i++)
        {
            loggers.GetLogger(logName).Log(Privobex.Diagnostics.MessageLevel.Warning, "line " + i);
            await Task.Delay(100);
            received.AddRange(dispatcher.GetMessages(subscription).Select(m => m.Message));
        }

        Assert.NotEmpty(received);
        // The line logged before subscribing never arrives.
        Assert.DoesNotContain("lost", received);
        Assert.StartsWith("line ", received[0]);
        // An unknown subscription id gives no messages rather than throwing.
        Assert.Empty(dispatcher.GetMessages(Guid.NewGuid()));
    }

    private sealed class TestEventActivity(FeedId? feedId, string eventCode, string userName) : IEventActivity
    {
        public FeedId? FeedId => feedId;
        public string UserName => userName;
        public string EventCode => eventCode;
        /// <summary>
        /// No event details; the tests here do not read any.
        /// </summary>
        public IReadOnlyDictionary<string, string> EventDetails { get; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// A directory file system that, like Windows, treats names that differ only in case as the same file.
    /// </summary>
    private sealed class CaseInsensitiveTestFileSystem(string root) : WrappedFileSystem(new DirectoryFileSystem(root))
    {
        /// <summary>
        /// Reports itself as case-insensitive, so the wrapper above it must keep differently cased
        /// names apart itself.
        /// </summary>
        public override bool CaseSensitive => false;

        /// <summary>
        /// Creating or opening a file reuses any existing entry whose name matches in another
        /// casing. Writing "README.txt" after "Readme.txt" would therefore reach the same file at
        /// this layer.
        /// </summary>
        public override Task<Stream> CreateFileAsync(string fileName, FileAccessHints hints = FileAccessHints.None, CancellationToken cancellationToken = default)
            => base.CreateFileAsync(this.Existing(fileName) ?? fileName, hints, cancellationToken);
        public override Task<Stream> OpenReadAsync(string fileName, FileAccessHints hints = FileAccessHints.None, CancellationToken cancellationToken = default)
            => base.OpenReadAsync(this.Existing(fileName) ?? fileName, hints, cancellationToken);
        /// <summary>
        /// Whether a file exists is decided by the same lookup that ignores case.
        /// </summary>
        public override ValueTask<bool> FileExistsAsync(string fileName, CancellationToken cancellationToken = default)
            => ValueTask.FromResult(this.Existing(fileName) != null);

        /// <summary>
        /// Looks only at the root folder's own entries, comparing file names only, and returns the
        /// stored casing. A path with a folder part never matches, so it falls through unchanged.
        /// </summary>
        private string? Existing(string fileName)
            => Directory.EnumerateFileSystemEntries(root).Select(Path.GetFileName).FirstOrDefault(n => string.Equals(n, fileName, StringComparison.OrdinalIgnoreCase));
    }
}
