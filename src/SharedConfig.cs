/*
 * Builds the product's shared settings from environment variables, an optional App_ or
 * Web_appSettings.config override next to the executable, and the shared AlreFen.config file, and
 * keeps them in static properties. Initialize fills the properties, mostly preferring environment
 * values over the override file and the override file over the shared file, and sets the default
 * encryptor. Until Initialize has run, every property keeps its default value. The edit methods
 * write the shared XML file, or Linux marker files in /var/alrefen/packages when that file is
 * absent, and those marker files are read back on the next Initialize. LoadCertificate turns a
 * certificate setting into an X509Certificate2.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Privobex.Configuration;
using Privobex.DbUpdater;
using Privobex.Diagnostics;
using Privobex.IO;
using Privobex.Security;
using Microsoft.Data.SqlClient;

namespace Privobex.AlreFen
{
    /// <summary>
    /// Contains global configuration that is shared between products (which operate on the same SQL database).
    /// </summary>
    public static class SharedConfig
    {
        /// <summary>
        /// Taken by CheckEditPermissions and UpdateConfigFile only; AddPostgreSqlConnection,
        /// DisableSqlServer and EnableSqlServer write the file without it.
        /// </summary>
        private static readonly object configEditLockObj = new object();

        /// <summary>
        /// Appears only in log and exception messages; the file name AlreFen.config is written out
        /// separately wherever a path is built.
        /// </summary>
        private const string CurrentProduct = "AlreFen";
        /// <summary>
        /// Set at the end of Initialize, so later calls without reloadFile return at once and keep
        /// the values already loaded.
        /// </summary>
        private static bool initialized;

        /// <summary>
        /// Gets the SQL connection string.
        /// </summary>
        public static string ConnectionString { get; private set; }

        /// <summary>
        /// Gets the PostgreSQL SQL connection string.
        /// </summary>
        public static string PostgresConnectionString { get; private set; }
        /// <summary>
        /// Gets whether to use the integrated web server.
        /// </summary>
        public static bool WebServerEnabled { get; private set; }
        /// <summary>
        /// Gets whether integrated authentication is enabled.
        /// </summary>
        public static bool? IntegratedAuthenticationEnabled { get; private set; }
        /// <summary>
        /// Gets whether to use the https redirection for integrated web server.
        /// </summary>
        public static bool? UseHttpsRedirection { get; private set; }
        /// <summary>
        /// Gets the list of endpoints to apply to the integrated web server.
        /// </summary>
        public static IReadOnlyList<string> WebServerUrls { get; private set; }
        /// <summary>
        /// Gets the list of endpoints to apply to the integrated web server.
        /// </summary>
        public static IReadOnlyList<WebServerUrlInfo> WebServerUrls23 { get; private set; }
        /// <summary>
        /// Gets the user-specified certificate configuration, if any.
        /// </summary>
        public static PrivobexProductCertificateConfiguration WebServerCertificate { get; private set; }

        /// <summary>
        /// Gets whether the embedded database is expected to run
        /// </summary>
        public static bool EmbeddedDatabaseEnabled => 
            string.IsNullOrEmpty(ConnectionString) 
                && !string.IsNullOrEmpty(PostgresConnectionString) 
                && (PostgresConnectionString.Contains("Server=127.0.0.1") || PostgresConnectionString.Contains("Host=127.0.0.1")) 
                && PostgresConnectionString.Contains("Port=5728");
        /// <summary>
        /// Gets whether to use PostgreSQL.
        /// </summary>
        public static bool PostgresEnabled { get; private set; }

        /// <summary>
        /// Gets whether PG:Supervisor should run.
        /// </summary>
        public static bool SupervisorEnabled { get; private set; }

        /// <summary>
        /// Initializes the configuration.
        /// </summary>
        /// <param name="reloadFile">True to reload the configuration file.</param>
        [MemberNotNull(nameof(WebServerUrls), nameof(WebServerUrls23))]
        public static void Initialize(bool reloadFile = false)
        {
            // The first call always loads; later calls load again only when reloadFile is true,
            // and a reload replaces every property.
            if (!initialized || reloadFile)
            {
                // Null when the shared file is missing, and every read below uses ?. so that case
                // falls through to environment values or defaults.
                var configFile = LoadConfigFile();

                // The explicit Enabled value from the config file wins; otherwise PostgreSQL is
                // chosen when only a Postgres string is present, and last, on Linux only, when the
                // .preferpgsql marker file exists. It reads the two connection-string properties,
                // so it must run after they are assigned.
                bool getIsPostgresEnabled()
                {
                    if (configFile?.PostgresEnabled is bool value)
                        return value;

                    if (!string.IsNullOrWhiteSpace(PostgresConnectionString) && string.IsNullOrWhiteSpace(ConnectionString))
                        return true;

                    return OperatingSystem.IsLinux() && File.Exists("/var/alrefen/packages/.preferpgsql");
                }

                // Null when neither App_appSettings.config nor Web_appSettings.config exists in
                // the application folder.
                var overrideFile = ReadOverrideFile();

                // The first non-null of the environment and file sources wins;
                // ProcessConnectionString then turns a blank result into null.
                ConnectionString = ProcessConnectionString(ReadConnectionString() ?? overrideFile?.ConnectionString ?? configFile?.ConnectionString);
                // The override file has no Postgres source, so only the environment and its files,
                // then the shared file, are used.
                PostgresConnectionString = ReadPostgresConnectionString() ?? configFile?.PostgresConnectionString;
                // Placed after both connection strings so that the local function sees the values
                // just loaded rather than those of the previous load.
                PostgresEnabled = getIsPostgresEnabled();
                // With no override file and no shared file the integrated web server defaults to
                // enabled.
                WebServerEnabled = overrideFile?.IntegratedWebServerEnabled ?? configFile?.WebServerEnabled ?? true;
                // May stay null, and it keeps entries that ProcessUrls would reject.
                WebServerUrls = ReadUrls() ?? overrideFile?.Prefixes ?? configFile?.WebServerUrls;
                var webServerUrls23 = ReadUrls() ?? overrideFile?.Prefixes ?? configFile?.WebServerUrls;
                // If no environment variable, override file or config file gives URLs, the list is
                // empty; WebServerUrls above is left null in the same case.
                WebServerUrls23 = ProcessUrls(webServerUrls23 ?? []).ToList();
                // The environment result replaces the shared file's certificate as a whole; the
                // two are never merged field by field.
                WebServerCertificate = ReadServerEndpoint() ?? configFile?.WebServerCertificate;
                // A set but unparseable environment value yields false, not the config file's
                // value, because the reader returns false rather than null.
                IntegratedAuthenticationEnabled = ReadIntegratedAuthenticationEnabled() ?? configFile?.IntegratedAuthenticationEnabled;
                UseHttpsRedirection = ReadUseHttpsRedirection() ?? configFile?.UseHttpsRedirection;

                // Only the shared file controls this; no environment variable is read.
                SupervisorEnabled = configFile?.SupervisorEnabled ?? false;

                // An environment key or key file wins over the stored key, which is only read when
                // both are absent.
                string key = ReadEncryptionKey();
                if (key == null)
                {
                    // The stored value goes through AH.Unprotect before use; a missing stored key
                    // leaves key null.
                    key = configFile?.EncryptionKey is not null ? AH.Unprotect(configFile?.EncryptionKey) : null;
                }

                // Runs on every load, so a reload can replace the default encryptor.
                ConfigureEncryption(key);
                // Set last, so if an earlier step throws on the first load, the next call tries
                // the whole load again.
                initialized = true;
            }
        }

        /// <summary>
        /// Same folder and file name that the edit methods build for themselves.
        /// </summary>
        public static string ConfigurationFilePath => Path.Combine(GetSharedConfigFolderPath(), "AlreFen.config");

        public static bool CheckEditPermissions()
        {
            // Linux is reported as editable without any probe.
            if (OperatingSystem.IsLinux())
                return true;

            // Holding the edit lock keeps the probe from overlapping an UpdateConfigFile save in
            // this process.
            lock (configEditLockObj)
            {
                try
                {
                    // FileMode.Open writes nothing and fails when the file is missing; a missing
                    // file, denied access or a lock held by another process all end in false.
                    using var _ = new FileStream(ConfigurationFilePath, FileMode.Open, FileAccess.Write);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Loads the shared file, lets the caller change it, then saves it back. Static properties
        /// are not refreshed, so callers must set them or call Initialize(true).
        /// </summary>
        public static void UpdateConfigFile(Action<PrivobexProductConfigurationFile> updateAction)
        {
            lock (configEditLockObj)
            {
                Logger.Debug($"Attempting to update shared configuration for {CurrentProduct}.");

                var configFile = LoadConfigFile();
                // Unlike Initialize, editing requires the file to exist.
                if (configFile == null)
                    throw new FileNotFoundException($"Cannot load shared configuration for {CurrentProduct}.");

                Logger.Debug("Updating shared configuration.");
                updateAction(configFile);

                var configPath = Path.Combine(GetSharedConfigFolderPath(), "AlreFen.config");
                Logger.Debug($"Saving changes to {configPath}.");
                configFile.Save(configPath);
            }
        }

        public static void EnableSupervisor()
        {
            UpdateConfigFile(f => f.SupervisorEnabled = true);
            // Keeps the in-memory flag in step with the saved file without a full reload.
            SupervisorEnabled = true;
        }

        /// <summary>
        /// Edits the XML directly, so the rest of the document is saved back as loaded. On Linux
        /// without a shared file the string goes into .pgsqlconn, the last fallback of
        /// ReadPostgresConnectionString. PostgresEnabled is not recomputed here.
        /// </summary>
        public static void AddPostgreSqlConnection(string connectionString)
        {
            var configPath = Path.Combine(GetSharedConfigFolderPath(), "AlreFen.config");
            if (File.Exists(configPath))
            {
                // The document must have a root element, or the Element calls below throw.
                var doc = XDocument.Load(configPath);
                var pgConnectionStringElement = doc.Root.Element("PostgresConnectionString");
                if (pgConnectionStringElement != null)
                {
                    // Setting Value replaces the element's text but keeps its attributes, so an
                    // Enabled flag written by DisableSqlServer survives.
                    pgConnectionStringElement.Value = connectionString;
                }
                else
                {
                    var connStringEl = doc.Root.Element("ConnectionString");
                    // The new element is placed right after ConnectionString, or at the end of the
                    // root when there is no ConnectionString element.
                    if (connStringEl != null)
                        connStringEl.AddAfterSelf(new XElement("PostgresConnectionString", connectionString));
                    else
                        doc.Root.Add(new XElement("PostgresConnectionString", connectionString));
                }

                doc.Save(configPath);
            }
            else if (OperatingSystem.IsLinux())
            {
                // ReadFromFile later returns only the first non-blank line, trimmed, so a string
                // with line breaks would be cut.
                File.WriteAllText("/var/alrefen/packages/.pgsqlconn", connectionString, PrivobexLib.UTF8Encoding);
            }
            else
            {
                throw new NotSupportedException("Configuration file is required if not running on Linux.");
            }

            // Only the Postgres string changes in memory; the other settings keep their loaded
            // values.
            PostgresConnectionString = connectionString;
        }

        /// <summary>
        /// Stores a preference for PostgreSQL that getIsPostgresEnabled reads on the next
        /// Initialize; PostgresEnabled is not changed now.
        /// </summary>
        public static void DisableSqlServer()
        {
            var configPath = Path.Combine(GetSharedConfigFolderPath(), "AlreFen.config");
            if (File.Exists(configPath))
            {
                var doc = XDocument.Load(configPath);
                // The Enabled attribute is what the config file exposes as PostgresEnabled.
                // Setting it to true makes getIsPostgresEnabled choose PostgreSQL on the next
                // load. A missing element is added empty, so the string still comes from its
                // other sources.
                var pgEl = doc.Root.Element("PostgresConnectionString");
                if (pgEl == null)
                    doc.Root.Add(pgEl = new XElement("PostgresConnectionString"));
                pgEl.SetAttributeValue("Enabled", true);

                doc.Save(configPath);
            }
            else if (OperatingSystem.IsLinux())
            {
                // Only the file's existence is checked, so it is written empty.
                File.WriteAllBytes("/var/alrefen/packages/.preferpgsql", []);
            }
            else
            {
                throw new NotSupportedException("Configuration file is required if not running on Linux.");
            }
        }
        /// <summary>
        /// Reverses DisableSqlServer; as there, the in-memory flag changes only after
        /// Initialize(true).
        /// </summary>
        public static void EnableSqlServer()
        {
            var configPath = Path.Combine(GetSharedConfigFolderPath(), "AlreFen.config");
            if (File.Exists(configPath))
            {
                var doc = XDocument.Load(configPath);
                // As in DisableSqlServer, a missing element is added so the preference is stored.
                var pgEl = doc.Root.Element("PostgresConnectionString");
                if (pgEl == null)
                    doc.Root.Add(pgEl = new XElement("PostgresConnectionString"));
                // An explicit false wins over the other two checks in getIsPostgresEnabled, so
                // PostgreSQL stays off even when only a Postgres string is present.
                pgEl.SetAttributeValue("Enabled", false);

                doc.Save(configPath);
            }
            else if (OperatingSystem.IsLinux())
            {
                // File.Delete does not throw when the marker is already absent, as long as its
                // folder exists.
                File.Delete("/var/alrefen/packages/.preferpgsql");
            }
            else
            {
                throw new NotSupportedException("Configuration file is required if not running on Linux.");
            }
        }

        /// <summary>
        /// Ensures the connection string is valid and applies a minimum pool size.
        /// </summary>
        [return: NotNullIfNotNull(nameof(connectionString))]
        private static string? ProcessConnectionString(string? connectionString)
        {
            // Blank or whitespace input becomes null, so ConnectionString is never an empty
            // string.
            if (string.IsNullOrWhiteSpace(connectionString))
                return null;

            // Passes through PrivobexSqlUtil.EnsureRequireEncryptionDefaultsToFalse before
            // parsing.
            connectionString = PrivobexSqlUtil.EnsureRequireEncryptionDefaultsToFalse(connectionString);

            // A malformed string makes the builder throw, and the exception leaves Initialize.
            var sqlBuilder = new SqlConnectionStringBuilder(connectionString);
            // Raises the pool limit: no Max Pool Size (default 100) or 100 becomes 1000, while
            // 2000 stays 2000.
            if (sqlBuilder.MaxPoolSize < 1000)
                sqlBuilder.MaxPoolSize = 1000;

            // The text is rebuilt by the builder, so its form can differ from the input even when
            // only the pool size changed.
            return sqlBuilder.ToString();
        }

        /// <summary>
        /// Returns null when Load finds no file at the shared path; both branches only differ in
        /// the log message.
        /// </summary>
        private static PrivobexProductConfigurationFile? LoadConfigFile()
        {
            Logger.Debug($"Attempting to use shared configuration for {CurrentProduct}.");

            var configPath = Path.Combine(GetSharedConfigFolderPath(), "AlreFen.config");

            var configFile = PrivobexProductConfigurationFile.Load(configPath);
            if (configFile != null)
            {
                Logger.Debug($"Shared configuration file loaded from {configPath}.");
                return configFile;
            }
            else
            {
                Logger.Debug($"Shared configuration file not found at {configPath}.");
                return configFile;
            }
        }

        /// <summary>
        /// Installs a new Encrypter only for a 32-character key parsed with ParseHex. Any other
        /// length, or no key, logs the plain-text warning and leaves Encrypter.Default untouched.
        /// </summary>
        private static void ConfigureEncryption(string? key)
        {
            // key is technically is not nullable
            // but better to be completely safe here since it doesn't do
            // anything else but validate length == 32
            if (!string.IsNullOrWhiteSpace(key) && key.Length == 32)
            {
                try
                {
                    // The first constructor argument is passed as null; only the parsed key is
                    // supplied.
                    Encrypter.Default = new Encrypter(null, key.ParseHex());
                }
                catch (Exception ex)
                {
                    // A key that fails to parse or is rejected is logged and swallowed, so
                    // Initialize still completes with the previous encryptor.
                    Logger.Warning("Could not set encryption key: " + ex.Message);
                }
            }
            else
            {
                Logger.Warning("No encryption key is configured. Credentials will be stored in plain text.");
            }
        }

        private static string[]? ReadUrls()
        {
            var value = Environment.GetEnvironmentVariable("ASPNETCORE_URLS");
            return StringComponents(value);

            static string[]? StringComponents(string? value)
            {
                if (string.IsNullOrWhiteSpace(value))
                    return null;

                return value.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            }
        }

        /// <summary>
        /// Lazily keeps only the entries that WebServerUrlInfo.TryParse accepts and drops the rest
        /// without logging.
        /// </summary>
        private static IEnumerable<WebServerUrlInfo> ProcessUrls(IEnumerable<string> urls)
        {
            foreach (var url in urls)
            {
                if (WebServerUrlInfo.TryParse(url, out var info))
                    yield return info;
            }
        }

        /// <summary>
        /// Builds certificate settings from the SSL_ environment variables and returns null unless
        /// SSL_CERT_FILE is set, so a key file or password alone is ignored.
        /// </summary>
        private static PrivobexProductCertificateConfiguration? ReadServerEndpoint()
        {
            // Base folder for relative paths on Linux.
            var certFolder = "/var/alrefen/ssl";
            var info = new PrivobexProductCertificateConfiguration();

            var value = Environment.GetEnvironmentVariable("SSL_CERT_FILE");
            if (!string.IsNullOrWhiteSpace(value))
            {
                info.CertFile = value.Trim();

                // On Linux, relative certificate and key paths are resolved under /var/alrefen/ssl.
                // Absolute paths are kept as they are.
                if (OperatingSystem.IsLinux() && !info.CertFile.StartsWith("/"))
                    info.CertFile = PathEx.Combine(certFolder, info.CertFile);
            }

            value = Environment.GetEnvironmentVariable("SSL_KEY_FILE");
            if (!string.IsNullOrWhiteSpace(value))
            {
                info.KeyFile = value.Trim();

                if (OperatingSystem.IsLinux() && !info.KeyFile.StartsWith("/"))
                    info.KeyFile = PathEx.Combine(certFolder, info.KeyFile);
            }

            value = Environment.GetEnvironmentVariable("SSL_PASSWORD");
            if (!string.IsNullOrWhiteSpace(value))
            {
                info.Password = value.Trim();
            }

            value = Environment.GetEnvironmentVariable("SSL_ALLOW_INVALID");
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Only text that bool.TryParse reads as true enables it: "True" gives true, while
                // "yes" or "1" give false.
                info.AllowInvalid = bool.TryParse(value, out var b) && b;
            }

            // Password and AllowInvalid count only together with a certificate file.
            return info.CertFile != null ? info : null;
        }
        /// <summary>
        /// Checks SQL_CONNECTION_STRING, then ALREFEN_SQL_CONNECTION_STRING, then the file named by
        /// ALREFEN_SQL_CONNECTION_STRING_FILE; the first non-blank value wins.
        /// </summary>
        private static string? ReadConnectionString()
        {
            var value = Environment.GetEnvironmentVariable("SQL_CONNECTION_STRING");
            if (!string.IsNullOrWhiteSpace(value))
                return value.Trim();

            value = Environment.GetEnvironmentVariable("ALREFEN_SQL_CONNECTION_STRING");
            if (!string.IsNullOrWhiteSpace(value))
                return value.Trim();

            // An unset file variable gives null through ReadFromFile's blank check.
            return ReadFromFile(Environment.GetEnvironmentVariable("ALREFEN_SQL_CONNECTION_STRING_FILE"));
        }
        /// <summary>
        /// Same order as ReadConnectionString with the Postgres names, plus, on Linux only, the
        /// .pgsqlconn file written by AddPostgreSqlConnection.
        /// </summary>
        private static string? ReadPostgresConnectionString()
        {
            var value = Environment.GetEnvironmentVariable("POSTGRES_CONNECTION_STRING");
            if (!string.IsNullOrWhiteSpace(value))
                return value.Trim();

            value = Environment.GetEnvironmentVariable("ALREFEN_POSTGRES_CONNECTION_STRING");
            if (!string.IsNullOrWhiteSpace(value))
                return value.Trim();

            value = ReadFromFile(Environment.GetEnvironmentVariable("ALREFEN_POSTGRES_CONNECTION_STRING_FILE"));
            if (value == null)
            {
                // Off Linux a missing file variable ends the search, and the shared file's value
                // is used instead.
                if (!OperatingSystem.IsLinux())
                    return null;

                value = ReadFromFile("/var/alrefen/packages/.pgsqlconn");
            }

            return value;
        }

        /// <summary>
        /// Returns the first non-blank line, trimmed. A blank name, an empty or all-blank file, or
        /// any read error gives null, so callers fall through to their next source.
        /// </summary>
        private static string? ReadFromFile(string? fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return null;

            try
            {
                using var sr = File.OpenText(fileName.Trim());
                string? line;
                while ((line = sr.ReadLine()) != null)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                        return line.Trim();
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Same order as the connection strings: the ALREFEN_ENCRYPTION_KEY variable, then the
        /// first non-blank line of the key file. Read errors are swallowed and give null.
        /// </summary>
        private static string? ReadEncryptionKey()
        {
            var value = Environment.GetEnvironmentVariable("ALREFEN_ENCRYPTION_KEY");
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value.Trim();
            }

            var keyFile = Environment.GetEnvironmentVariable("ALREFEN_ENCRYPTION_KEY_FILE")?.Trim();
            if (!string.IsNullOrEmpty(keyFile))
            {
                try
                {
                    using var sr = File.OpenText(keyFile);
                    string? line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (!string.IsNullOrWhiteSpace(line))
                            return line.Trim();
                    }
                }
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Null only when the variable is unset or blank; any other text maps to true or false and
        /// then wins over the shared file.
        /// </summary>
        private static bool? ReadIntegratedAuthenticationEnabled()
        {
            var value = Environment.GetEnvironmentVariable("ALREFEN_INTEGRATED_AUTHENTICATION");
            if (!string.IsNullOrWhiteSpace(value))
            {
                return bool.TryParse(value, out var b) && b;
            }

            return null;
        }

        /// <summary>
        /// Same rules as ReadIntegratedAuthenticationEnabled, applied to
        /// ALREFEN_USE_HTTPS_REDIRECTION.
        /// </summary>
        private static bool? ReadUseHttpsRedirection()
        {
            var value = Environment.GetEnvironmentVariable("ALREFEN_USE_HTTPS_REDIRECTION");
            if (!string.IsNullOrWhiteSpace(value))
            {
                return bool.TryParse(value, out var b) && b;
            }

            return null;
        }

        /// <summary>
        /// Gets the folder path of the shared configuration.
        /// </summary>
        /// <returns>Folder path of the shared configuration.</returns>
        private static string GetSharedConfigFolderPath()
        {
            // Linux uses a fixed /etc folder; other systems use the machine-wide application data
            // folder.
            return OperatingSystem.IsLinux()
                ? "/etc/privobex"
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Privobex", "SharedConfig");
        }

        /// <summary>
        /// Reads an App_appSettings.config or Web_appSettings.config file.
        /// </summary>
        private static AppConfigOverride? ReadOverrideFile()
        {
            // App_appSettings.config is preferred; Web_appSettings.config is read only when the
            // first is absent.
            var path = Path.Combine(AppContext.BaseDirectory, "App_appSettings.config");
            if (!File.Exists(path))
            {
                path = Path.Combine(AppContext.BaseDirectory, "Web_appSettings.config");
                if (!File.Exists(path))
                    return null;
            }

            // Malformed XML throws here and the exception leaves Initialize.
            var xdoc = XDocument.Load(path);
            string? getValueOrDefault(string keyName)
            {
                // Uses the first add element whose key matches, ignoring case; a missing element
                // or missing value attribute gives null.
                var el = xdoc.Root!.Elements("add").FirstOrDefault(e => string.Equals((string?)e.Attribute("key"), keyName, StringComparison.OrdinalIgnoreCase));
                if (el is not null)
                    return ((string?)el.Attribute("value")).NullIf(string.Empty);

                return null;
            }

            // "true" or "False" parse; other text gives null, so the shared file's setting or the
            // default is used.
            var enabled = getValueOrDefault("IntegratedWebServer.Enabled");

            return new AppConfigOverride(
                ConnectionString: getValueOrDefault("PrivobexLib.DbConnectionString"),
                IntegratedWebServerEnabled: bool.TryParse(enabled, out var b) ? b : null,
                Prefixes: getValueOrDefault("IntegratedWebServer.Prefixes")?.Split(';', StringSplitOptions.TrimEntries)
            );
        }
        /// <summary>
        /// Loads the certificate from the configuration file.
        /// </summary>
        /// <param name="config">Config to load the certificate from.</param>
        /// <returns>The loaded certificate</returns>
        public static X509Certificate2? LoadCertificate(this PrivobexProductCertificateConfiguration? config)
        {
            // Extension method that tries the settings in order: certificate file, thumbprint,
            // subject. The first one that is set decides the result, so a file that fails to load
            // returns null without trying the store.
            if (config == null)
                return null;

            if (!string.IsNullOrWhiteSpace(config.CertFile))
            {
                try
                {
                    // The check is case-sensitive, so a ".PEM" file takes the constructor path
                    // below.
                    if (config.CertFile.EndsWith(".pem"))
                    {
                        using var cert = string.IsNullOrWhiteSpace(config.Password) ? X509Certificate2.CreateFromPemFile(config.CertFile, config.KeyFile) : X509Certificate2.CreateFromEncryptedPemFile(config.CertFile, config.Password, config.KeyFile);
                        // Exporting to PFX and loading again gives a certificate that does not
                        // depend on the temporary one disposed by the using.
                        return new X509Certificate2(cert.Export(X509ContentType.Pfx));
                    }
                    // Any other extension is loaded by the constructor, with the password only
                    // when one is set.
                    return string.IsNullOrWhiteSpace(config.Password) ? new X509Certificate2(config.CertFile) : new X509Certificate2(config.CertFile, config.Password);
                }
                catch { return null; }
            }

            if (!string.IsNullOrWhiteSpace(config.Thumbprint))
            {
                try
                {
                    using var certStore = new X509Store(config.Store, config.Location);
                    // OpenExistingOnly makes a missing store throw, which the catch turns into
                    // null.
                    certStore.Open(OpenFlags.OpenExistingOnly);
                    // When several certificates share the thumbprint, the one with the latest
                    // NotAfter wins; expired ones are not filtered out.
                    return certStore.Certificates.Where(c => c.Thumbprint.Equals(config.Thumbprint, StringComparison.OrdinalIgnoreCase))
                        .OrderByDescending(c => c.NotAfter)
                        .FirstOrDefault();
                }
                catch
                {
                    return null;
                }
            }

            if (!string.IsNullOrWhiteSpace(config.Subject))
            {
                try
                {
                    using var certStore = new X509Store(config.Store, config.Location);
                    certStore.Open(OpenFlags.OpenExistingOnly);
                    // Compares the subject's simple name, ignoring case, and picks the one with
                    // the latest expiry, as above.
                    return certStore.Certificates.Where(c => c.GetNameInfo(X509NameType.SimpleName, false).Equals(config.Subject, StringComparison.OrdinalIgnoreCase))
                        .OrderByDescending(c => c.NotAfter)
                        .FirstOrDefault();
                }
                catch
                {

                }
            }

            // No usable setting, or a failed subject lookup, ends here with null.
            return null;
        }

        /// <summary>
        /// Values from the override file; each is null when its key is missing.
        /// </summary>
        private sealed record AppConfigOverride(
            string? ConnectionString,
            bool? IntegratedWebServerEnabled,
            string[]? Prefixes
        );

        /// <summary>
        /// A parsed web-server URL; only the scheme, host and port forms accepted by UrlRegex can
        /// be created through TryParse.
        /// </summary>
        public sealed record WebServerUrlInfo(
            string Url,
            bool IsHttps,
            string HostName,
            int Port
        )
        {
            public static Regex UrlRegex = new Regex(
                @"^(?<scheme>https?)://(?<host>[^:]+):(?<port>\d+)/?$",
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture
            );

            public static bool TryParse(string maybeUrl, [MaybeNullWhen(false)] out WebServerUrlInfo info)
            {
                var match = UrlRegex.Match(maybeUrl);
                if (match.Success)
                {
                    // Scheme can only be http or https, so a length of five means https; Url keeps
                    // the text exactly as given.
                    info = new(
                        Url: maybeUrl,
                        IsHttps: match.Groups["scheme"].Value.Length == "https".Length,
                        HostName: match.Groups["host"].Value,
                        Port: int.Parse(match.Groups["port"].Value)
                    );
                    return true;
                }
                else
                {
                    info = null;
                    return false;
                }
            }
        }
    }
}
