/*
 * Exposes stored settings as typed static properties, grouped into nested sealed section classes
 * such as Api, Feeds, Proxy, Smtp, Storage and Web. Each section passes itself as the type
 * argument of the generic base. Most getters read through the base's ReadValue, ReadBoolean,
 * ReadInt32, ReadDateTime, ReadArray or ReadPath helpers and turn a null result into a default
 * with ?? or a comparison; setters write back through WriteValue or WriteArray. A few members go
 * further: Proxy.EnsureConfigured copies proxy settings into process-wide defaults, Smtp builds
 * mail clients and messages, Storage derives per-format folders from one root path, and two Web
 * settings are also written to a shared config file on systems other than Linux. The root class
 * also offers a cache invalidation call and a static notification event.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Http;
using System.Xml.Serialization;
using Privobex.Configuration;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.AlreFen.Data;
using System.IO;
using System.Collections.Generic;

namespace Privobex.AlreFen;

/// <summary>
/// Root section. Like each nested section, it passes itself to the generic base, and its private
/// constructor means it is used only through its static members.
/// </summary>
[Undisclosed]
public sealed class AlreFenConfig : AlreFenConfig<AlreFenConfig>
{
    private AlreFenConfig()
    {
    }

    /// <summary>
    /// Static event raised with a null sender and empty arguments. No instance owns the handlers,
    /// so they stay attached for the life of the process unless they are removed.
    /// </summary>
    [Undisclosed]
    public static event EventHandler? CacheInvalidated;

    [Undisclosed]
    public static void OnCacheInvalidated()
    {
        // The null-conditional call makes raising the event with no subscribers a no-op instead of
        // a NullReferenceException.
        CacheInvalidated?.Invoke(null, EventArgs.Empty);
    }

    public static void InvalidateCache()
    {
        // Delegates to InternalConfig.Cache. This method does not itself raise CacheInvalidated;
        // that happens only through OnCacheInvalidated.
        InternalConfig.Cache.Invalidate();
    }

    /// <summary>
    /// API key settings. The boolean getters use two patterns: == true treats a null read as false,
    /// while ?? true treats it as true, so for the ?? true settings only an explicitly stored false
    /// turns them off.
    /// </summary>
    public sealed class Api : AlreFenConfig<Api>
    {
        private Api()
        {
        }

        [Undisclosed]
        public static bool UseHashedStorage
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool PseudoKeysEnabled
        {
            get => ReadBoolean() ?? true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool RequireExpiringKeys
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool PersonalKeysEnabled
        {
            // Has no storage of its own. Reads and writes both go through
            // Web.PersonalApiKeysEnabled, so the two properties always agree and both read true
            // when nothing is stored.
            get => Web.PersonalApiKeysEnabled;
            set => Web.PersonalApiKeysEnabled = value;
        }
        [Undisclosed]
        public static bool CustomKeys
        {
            get => ReadBoolean() ?? true;
            set => WriteValue(value);
        }
        [Description("[Enterprise Only] Disable notifications of personal keys that are about to expire.")]
        public static bool DisablePersonalKeyExpiresNotification
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
    }

    /// <summary>
    /// Diagnostics settings. MinimumLogLevel falls back to 20 when nothing is stored, while
    /// DbVersion, DbInfo and SqlServerDbo pass their nullable reads through unchanged.
    /// </summary>
    public sealed class Diagnostics : AlreFenConfig<Diagnostics>
    {
        [Description("The minimum log level to record in the diagnostics center. 0 is debug, 10 is info, 20 is warning, 30 is error.")]
        public static int MinimumLogLevel
        {
            get => ReadInt32() ?? 20;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static DateTime? LoupeEnabledUntil
        {
            get => ReadDateTime();
            set => WriteValue(value);
        }
        public static bool IsLoupeEnabled()
        {
            // The stored time is copied into a local so it is read once, and a null value means
            // disabled. The comparison uses DateTime.UtcNow, so the value is treated as UTC: a
            // time one hour ahead of now enables the feature for that hour, and any past time
            // disables it.
            var enabledUntil = LoupeEnabledUntil;
            return enabledUntil.HasValue && DateTime.UtcNow < enabledUntil.GetValueOrDefault();
        }
        [Description("The feed error logging strategy. A comma-separated list of numeric feed IDs to log errors at the warning level rather than debug. Invalid feed IDs are ignored from this setting. This can also be set to * (a single asterisk) to log all feed errors as warnings.")]
        public static string? FeedErrorLogging
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? DbVersion
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? DbInfo
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool? SqlServerDbo
        {
            get => ReadBoolean();
            set => WriteValue(value);
        }
        /// <summary>
        /// Picks Warning or Debug for a feed's errors from FeedErrorLogging. A null or empty
        /// setting gives Debug for every feed, and the single asterisk gives Warning for every
        /// feed.
        /// </summary>
        public static MessageLevel GetFeedErrorLogLevel(int? feedId)
        {
            var setting = FeedErrorLogging;
            if (string.IsNullOrEmpty(setting))
                return MessageLevel.Debug;
            if (setting == "*")
                return MessageLevel.Warning;
            // When a specific list is configured, a call without a feed ID still logs at Warning,
            // and no list matching happens.
            if (!feedId.HasValue)
                return MessageLevel.Warning;

            // Matches on text, not on number. For the setting "3, 7" the parts trim to "3" and
            // "7", so feed 7 gives Warning and feed 12 gives Debug. Non-numeric entries never
            // equal a number's text, which is how invalid IDs drop out, and a padded entry such as
            // "07" does not match feed 7.
            return setting.Split(',').Select(s => s.Trim()).Contains(feedId.ToString())
                ? MessageLevel.Warning
                : MessageLevel.Debug;
        }
    }

    /// <summary>
    /// Locations of the extension libraries and the feed they are updated from.
    /// </summary>
    public sealed class Extensions : AlreFenConfig<Extensions>
    {
        [Description("The full path of the extensions library on the AlreFen server.")]
        public static string ExtensionsPath
        {
            get
            {
                // A stored value that is null, empty or only whitespace counts as unset. Linux
                // hosts then get a fixed default folder, and other systems get an empty string
                // rather than null.
                var path = ReadValue();
                if (!string.IsNullOrWhiteSpace(path))
                    return path;

                if (OperatingSystem.IsLinux())
                    return "/var/alrefen/extensions";

                return string.Empty;
            }
            set => WriteValue(value);
        }
        [Description("Extensions in this path are included with the product and are used as a fallback when not available in the extensions library path.")]
        public static string BuiltInExtensionsPath
        {
            get
            {
                // Same order as ExtensionsPath (stored value, then the Linux default, then empty),
                // with a different Linux folder.
                var path = ReadValue();
                if (!string.IsNullOrWhiteSpace(path))
                    return path;

                if (OperatingSystem.IsLinux())
                    return "/usr/local/alrefen/extensions";

                return string.Empty;
            }
            set => WriteValue(value);
        }
        [Description("URL of the AlreFen universal feed that contains available extensions.")]
        public static string UpdateFeedUrl
        {
            get => AH.CoalesceString(ReadValue(), "https://alrefen.fabrikam.example/upack/Extensions/");
            set => WriteValue(value);
        }
        [Description("Overrides the default extension cache location when using the new extension loader. ")]
        public static string? CommonCachePath
        {
            get => ReadValue();
            set => WriteValue(value);
        }
    }

    /// <summary>
    /// Feed behaviour switches. Every boolean in this section reads with == true, so each stays off
    /// until a true value is stored.
    /// </summary>
    public sealed class Feeds : AlreFenConfig<Feeds>
    {
        private Feeds()
        {
        }

        [Description("When true, retention policies will run without deleting any packages.")]
        public static bool RetentionDryRun
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Description("When true, packages imported from a drop path will overwrite duplicate packages already in the feed.")]
        public static bool AllowDropPathImportOverwrite
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Description("Specifies the default policy for whether noncompliant packages can be downloaded. This can be overridden at the feed level.")]
        public static bool AllowNoncompliantDownloads
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool TriggerDockerMetadataRebuild
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool TriggerHelmChartMetadataRebuild
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool TriggerApkChecksumRebuild
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? AlreFen23FeedMigrationState
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool AlreFen23VulnerabilitiesMigrated
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Description("When true, feed integrity checks will run at the end of the feed cleanup job")]
        public static bool RunHealthChecks
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        public static bool ExcludeAllDelistedNuGetPackages
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        public static bool AllowUnassessedVulnerabilityDownloads
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        public static bool OmitInvaldNuGetConnectorVersions
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        public static bool ScaProjectsEnabled
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        public static bool AllowUnknownLicenseDownloads
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        // Minutes a completed on-demand vulnerability lookup is kept; 0 (unset) turns it off.
        public static int OnDemandVulnerabilityInfo
        {
            get => ReadInt32() ?? 0;
            set => WriteValue(value);
        }
    }

    /// <summary>
    /// Licensing data and edge node identity. The string members are returned as stored and are
    /// null until written.
    /// </summary>
    public sealed class Licensing : AlreFenConfig<Licensing>
    {
        private Licensing()
        {
        }

        [Undisclosed]
        public static string? Key
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? ActivationCode
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool EdgeNode
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? EdgeNodeName
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? EdgeNodeCategory
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? EdgeNodeSubcategory
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool EnterpriseTrial
        {
            // Unlike the other flags in this section, a missing value reads as true; only a stored
            // false turns it off.
            get => ReadBoolean() ?? true;
            set => WriteValue(value);
        }
    }

    /// <summary>
    /// Onboarding and home page flags. Each reads false until true is stored.
    /// </summary>
    public sealed class Onboarding : AlreFenConfig<Onboarding>
    {
        private Onboarding()
        {
        }

        [Description("This will change the default display of the home page to show Fabrikam's getting started guide.")]
        public static bool HideGettingStartedOnHomePage
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool OnboardingComplete
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool FreeBookModalOpened
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool HttpsAcknowledged
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
    }

    /// <summary>
    /// Outbound proxy settings. In this file the stored values reach HTTP traffic only through
    /// EnsureConfigured, which copies them into process-wide defaults, so later changes take effect
    /// there only when it runs again.
    /// </summary>
    public sealed class Proxy : AlreFenConfig<Proxy>
    {
        private Proxy()
        {
        }

        [Undisclosed]
        public static bool Enabled
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool UseDefault
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool BypassOnLocal
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? Host
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static int Port
        {
            // Falls back to 80 when nothing is stored. It is used only for the explicit proxy
            // address built in EnsureConfigured.
            get => ReadInt32() ?? 80;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? UserName
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? Password
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string[]? BypassUrls
        {
            // Kept as an array through ReadArray and WriteArray. When the proxy is built, a null
            // result is replaced by an empty bypass list.
            get => ReadArray();
            set => WriteArray(value);
        }

        /// <summary>
        /// Applies the proxy settings to both HttpClient.DefaultProxy and
        /// WebRequest.DefaultWebProxy, so clients created afterwards that rely on those defaults
        /// pick them up. Each of the three branches assigns both defaults.
        /// </summary>
        public static void EnsureConfigured()
        {
            if (Enabled)
            {
                // UseDefault takes precedence, and Host, Port, credentials and bypass settings are
                // ignored in this branch. A separate system proxy object is fetched for each of
                // the two defaults.
                if (UseDefault)
                {
                    System.Net.Http.HttpClient.DefaultProxy = WebRequest.GetSystemWebProxy();

#pragma warning disable SYSLIB0014
                    WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
#pragma warning restore SYSLIB0014
                }
                else
                {
                    // Builds one WebProxy shared by both defaults. The address is an http URI made
                    // from Host and Port, and a null BypassUrls becomes an empty bypass list.
                    var proxy = new WebProxy
                    {
                        BypassProxyOnLocal = BypassOnLocal,
                        BypassList = BypassUrls ?? [],
                        Address = new UriBuilder("http", Host, Port).Uri,
                        Credentials = new NetworkCredential(UserName, Password)
                    };
                    System.Net.Http.HttpClient.DefaultProxy = proxy;

#pragma warning disable SYSLIB0014
                    WebRequest.DefaultWebProxy = proxy;
#pragma warning restore SYSLIB0014
                }
            }
            else
            {
                // When disabled, HttpClient gets a WebProxy with no address, which sends requests
                // directly, and WebRequest gets null, which also means no proxy.
                // HttpClient.DefaultProxy is given an object rather than null because that
                // property rejects null.
                System.Net.Http.HttpClient.DefaultProxy = new WebProxy();

#pragma warning disable SYSLIB0014
                WebRequest.DefaultWebProxy = null;
#pragma warning restore SYSLIB0014
            }
        }
    }

    /// <summary>
    /// Log retention limits. When nothing is stored they default to 5 recent executions, 30 days,
    /// 1000 log messages and 50 dispatch results.
    /// </summary>
    public sealed class Retention : AlreFenConfig<Retention>
    {
        [Description("The number of recent execution logs for each execution type, regardless of the execution run date.")]
        public static int KeepLatestExecutionCount
        {
            get => ReadInt32() ?? 5;
            set => WriteValue(value);
        }
        [Description("The number of days to retain execution logs for each execution type.")]
        public static int KeepExecutionPeriod
        {
            get => ReadInt32() ?? 30;
            set => WriteValue(value);
        }
        [Description("The maximum number of log entries to retain ")]
        public static int KeepLogMessageCount
        {
            get => ReadInt32() ?? 1000;
            set => WriteValue(value);
        }
        [Description("The maximum number of notifier dispatch results to retain ")]
        public static int KeepDispatchResultCount
        {
            get => ReadInt32() ?? 50;
            set => WriteValue(value);
        }
    }
    /// <summary>
    /// SAML sign-in settings. The string members are null until stored, and MapGroups is off until
    /// true is stored.
    /// </summary>
    public sealed class Saml : AlreFenConfig<Saml>
    {
        private Saml()
        {
        }

        [Undisclosed]
        public static string? SSOEndpoint
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? Issuer
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string[] X509Certificates
        {

            // Certificates are stored as one comma-joined string, so a single entry must not
            // contain a comma. Reading "a,b" gives two entries, and reading null or empty gives an
            // empty array. Entries are not trimmed, so "a, b" yields " b". Writing null or an
            // empty array stores null, so an empty list and an unset value read back the same.
            get => !string.IsNullOrEmpty(ReadValue()) ? (ReadValue() ?? "").Split(',') : [];
            set => WriteValue(value != null && value.Length > 0 ? string.Join(",", value) : null);
        }
        [Undisclosed]
        public static string? EmailAttribute
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? DisplayNameAttribute
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? GroupsAttribute
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool MapGroups
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
    }
    /// <summary>
    /// Timing and high-availability settings for the background service. The descriptions give
    /// different units per throttle, from seconds to hours, so a new value must use the unit of the
    /// setting it replaces.
    /// </summary>
    public sealed class Service : AlreFenConfig<Service>
    {
        private Service()
        {
        }

        [Description("The number of seconds between checks for packages in any configured drop paths.")]
        public static int DropPathMonitorExecuterThrottle
        {
            get => ReadInt32() ?? 60;
            set => WriteValue(value);
        }
        [Description("The number of seconds between checks for updates in replication sources.")]
        public static int FeedReplicationExecuterThrottle
        {
            get => ReadInt32() ?? 60;
            set => WriteValue(value);
        }
        [Description("The number of minutes to wait for a feed replication check to receive and process the state of a replication source.")]
        public static int FeedReplicationExecuterTimeout
        {
            get => ReadInt32() ?? 15;
            set => WriteValue(value);
        }
        [Description("When true, additional diagnostic information is written to feed replication logs. This can cause the log size to be considerably larger, so should only be enabled when directed by Fabrikam support.")]
        public static bool FeedReplicationVerboseLogging
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Description("The number of seconds between checks on cached connector metadata. This task updates and/or purges stale cached data.")]
        public static int MetadataCacheCheckExecuterThrottle
        {
            get => ReadInt32() ?? 300;
            set => WriteValue(value);
        }
        [Description("The number of seconds between checks for new executions or cancellation requests.")]
        public static int ExecutionDispatcherThrottle
        {
            get => ReadInt32() ?? 15;
            set => WriteValue(value);
        }
        [Description("The frequency of connector health checking in hours.")]
        public static int ConnectorHealthCheckThrottle
        {
            get => ReadInt32() ?? 4;
            set => WriteValue(value);
        }
        [Description("The frequency of package/container scanner checks in minutes.")]
        public static int PackageContainerScannerThrottle
        {
            get => ReadInt32() ?? 60;
            set => WriteValue(value);
        }
        [Description("The frequency of edge node publishing in minutes.")]
        public static int EdgeNodePublishThrottle
        {
            get => ReadInt32() ?? 60;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool HighAvailabilityMode
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool AutomaticallyDeleteStaleServerRecords
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static int FailoverStaleTimer
        {
            get => ReadInt32() ?? 5;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static int FailoverHeartbeat
        {
            get => ReadInt32() ?? 30;
            set => WriteValue(value);
        }
        [Description("The chunk size (in MB) used to break apart larger files for more reliable transfer. The default is 50, and we do not recommend changing this.")]
        public static int FeedReplicationChunkSize
        {
            get => ReadInt32() ?? 50;
            set => WriteValue(value);
        }
        [Description("The timeout period (in seconds) used when uploading or downloading. When this is exceeded, the entire replication job execution will fail, but will resume the next time the throttle passes. The default is -1 (indicating no timeout), and we do not recommend changing this.")]
        public static int FeedReplicationTransferTimeout
        {
            get => ReadInt32() ?? -1;
            set => WriteValue(value);
        }

        [Description("When this value is set, no content or deletes will be pulled/pushed during an outgoing replication. We do not recommend setting this value.")]
        public static bool FeedReplicationDryRun
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? MessengerEncryptionKey
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static int MessengerPort
        {
            // MessengerPort falls back to 33237 when unset, while MessengerEncryptionKey has no
            // fallback and reads as null until stored.
            get => ReadInt32() ?? 33237;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string Name
        {
            get => AH.CoalesceString(ReadValue(), "INEDOPROGETSVC");
            set => WriteValue(value);
        }
        [Description("When set, the service will terminate if FeedReplicationTransferTimeout is exceeded but the replication job will not cancel.")]
        public static bool CrashServiceOnReplicationTimeout
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool DisableApiAndJobs
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
    }
    /// <summary>
    /// Service endpoint addresses. Each of the first three passes a fixed URL literal as the second
    /// argument, while the news feed setting has none and reads as null until stored.
    /// </summary>
    public sealed class ServiceUrls : AlreFenConfig<ServiceUrls>
    {
        private ServiceUrls()
        {
        }

        [Undisclosed]
        public static string LicenseActivation
        {
            get => AH.CoalesceString(ReadValue(), "https://my.fabrikam.example/services/v1/activate");
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string LicenseRequest
        {
            get => AH.CoalesceString(ReadValue(), "https://my.fabrikam.example/services/v1/request-keys");
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string ProductUpdates
        {
            get => AH.CoalesceString(ReadValue(), "https://my.fabrikam.example/services/legacy/updates/alrefen");
            set => WriteValue(value);
        }
        [Description("The URL used for the Fabrikam News RSS feed. The original value is: https://blog.fabrikam.example/rss.xml")]
        public static string? PrivobexNewsRss
        {
            get => ReadValue();
            set => WriteValue(value);
        }
    }
    /// <summary>
    /// Outgoing mail settings, plus helpers that turn them into an SmtpClient and a MailMessage.
    /// Port falls back to 25 and Timeout to 15 when unset.
    /// </summary>
    public sealed class Smtp : AlreFenConfig<Smtp>
    {
        private Smtp()
        {
        }

        [Undisclosed]
        public static string? FromAddress
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? FromName
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? Host
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static int Port
        {
            get => ReadInt32() ?? 25;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool SslEnabled
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? UserName
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? Password
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static int Timeout
        {
            get => ReadInt32() ?? 15;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? EmailBaseUrl
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        /// <summary>
        /// True only when both Host and FromAddress hold non-whitespace text. CreateClient and
        /// CreateMessage do not check this themselves, so callers should test it first.
        /// </summary>
        public static bool IsConfigured()
        {
            return !string.IsNullOrWhiteSpace(Host) && !string.IsNullOrWhiteSpace(FromAddress);
        }
        public static SmtpClient CreateClient()
        {
            // Timeout is stored in seconds, while SmtpClient.Timeout takes milliseconds, so the
            // default 15 becomes 15000. Network delivery sends through Host and Port rather than a
            // pickup directory.
            var client = new SmtpClient(Host, Port)
            {
                DeliveryMethod = SmtpDeliveryMethod.Network,
                Timeout = Timeout * 1000,
                EnableSsl = SslEnabled
            };
            // Credentials are attached only when a user name is set, so a blank user name leaves
            // the client's credentials untouched. Password may be null here.
            var userName = UserName;
            if (!string.IsNullOrWhiteSpace(userName))
                client.Credentials = new NetworkCredential(userName, Password);
            return client;
        }
        public static MailMessage CreateMessage()
        {
            // The null-forgiving FromAddress relies on IsConfigured having passed, because
            // MailAddress throws if the address is null, empty or malformed. FromName may be null,
            // which leaves the message without a display name.
            return new MailMessage
            {
                From = new MailAddress(FromAddress!, FromName),
            };
        }
    }
    /// <summary>
    /// Disk locations. Most per-format libraries pass a dot-prefixed subfolder of PackagesRootPath,
    /// built with Path.Combine, as their second argument, and NuGetPackagesLibrary reads with
    /// ReadValue where the others use ReadPath.
    /// </summary>
    public sealed class Storage : AlreFenConfig<Storage>
    {
        [Description("The PackagesRootPath is the base storage location on disk for packages managed by AlreFen's default package store. Its value may be assigned here or, for load-balanced installations, may be set in the installation's .config file (web.config or AlreFen.Service.config) with a key name of AlreFenConfig.Storage.PackagesRootPath. To use the .config file value, the value specified here must be saved with an empty value. When configured in the .config file, that value will be displayed here.")]
        public static string PackagesRootPath
        {
            get
            {
                // Lookup order: the stored path, then the AlreFenConfig.Storage.PackagesRootPath
                // key in the .config appSettings, then a fixed Linux default. An error is logged
                // and an empty string returned only when all three give nothing.
                var path = ReadPath();
                if (!string.IsNullOrEmpty(path))
                    return path;

                var forScripts = System.Configuration.ConfigurationManager.AppSettings["AlreFenConfig.Storage.PackagesRootPath"];
                if (!string.IsNullOrEmpty(forScripts))
                    return forScripts;

                if (OperatingSystem.IsLinux())
                    return "/var/alrefen/packages";

                // Every read that reaches this point logs again. Every library getter reads
                // PackagesRootPath, so looking up one library can add a log entry. With the empty
                // root, Path.Combine yields bare relative names such as ".npm".
                Logger.Log(MessageLevel.Error, "PackagesRootPath was not set in .config file or the database. Make sure to restart the web application and/or service if the configuration value is added to a .config file.", "AlreFen Configuration");

                return string.Empty;
            }
            set => WriteValue(value);
        }

        public static string NuGetPackagesLibrary
        {
            // Unlike the other libraries, this one uses ReadValue rather than ReadPath for its
            // override. When unset, it becomes a subfolder of PackagesRootPath, for example
            // "/var/alrefen/packages/.nugetv2" on an unconfigured Linux host.
            get => AH.CoalesceString(ReadValue(), Path.Combine(PackagesRootPath, ".nugetv2"));
            set => WriteValue(value);
        }
        public static string NpmPackagesLibrary
        {
            // The Path.Combine argument is evaluated before the call, whatever ReadPath returns,
            // so each access also reads PackagesRootPath, including its .config lookup and any
            // error log.
            get => AH.CoalesceString(ReadPath(), Path.Combine(PackagesRootPath, ".npm"));
            set => WriteValue(value);
        }
        public static string AlreFenPackagesLibrary
        {
            get => AH.CoalesceString(ReadPath(), Path.Combine(PackagesRootPath, ".alrefen"));
            set => WriteValue(value);
        }
        public static string MavenArtifactLibrary
        {
            get => AH.CoalesceString(ReadPath(), Path.Combine(PackagesRootPath, ".maven2"));
            set => WriteValue(value);
        }
        public static string DockerRepositoryLibrary
        {
            get => AH.CoalesceString(ReadPath(), Path.Combine(PackagesRootPath, ".docker"));
            set => WriteValue(value);
        }
        public static string DockerBlobStorageLibrary
        {
            // The second argument nests under DockerRepositoryLibrary rather than
            // PackagesRootPath, so it depends on whatever that property yields, including its own
            // stored path.
            get => AH.CoalesceString(ReadPath(), Path.Combine(DockerRepositoryLibrary, "common"));
            set => WriteValue(value);
        }
        public static string RubyGemsLibrary
        {
            get => AH.CoalesceString(ReadPath(), Path.Combine(PackagesRootPath, ".rubygems"));
            set => WriteValue(value);
        }
        public static string VsixLibrary
        {
            get => AH.CoalesceString(ReadPath(), Path.Combine(PackagesRootPath, ".vsix"));
            set => WriteValue(value);
        }
        public static string AssetLibrary
        {
            get => AH.CoalesceString(ReadPath(), Path.Combine(PackagesRootPath, ".assets"));
            set => WriteValue(value);
        }
        public static string DebianPackagesLibrary
        {
            get => AH.CoalesceString(ReadPath(), Path.Combine(PackagesRootPath, ".debian"));
            set => WriteValue(value);
        }
        public static string PypiPackagesLibrary
        {
            get => AH.CoalesceString(ReadPath(), Path.Combine(PackagesRootPath, ".pypi"));
            set => WriteValue(value);
        }
        public static string HelmPackagesLibrary
        {
            get => AH.CoalesceString(ReadPath(), Path.Combine(PackagesRootPath, ".helm"));
            set => WriteValue(value);
        }
        public static string RpmPackagesLibrary
        {
            get => AH.CoalesceString(ReadPath(), Path.Combine(PackagesRootPath, ".rpm"));
            set => WriteValue(value);
        }
        public static string CondaPackagesLibrary
        {
            get => AH.CoalesceString(ReadPath(), Path.Combine(PackagesRootPath, ".conda"));
            set => WriteValue(value);
        }
        public static string ApkPackagesLibrary
        {
            get => AH.CoalesceString(ReadPath(), Path.Combine(PackagesRootPath, ".apk"));
            set => WriteValue(value);
        }
        public static string CranPackagesLibrary
        {
            get => AH.CoalesceString(ReadPath(), Path.Combine(PackagesRootPath, ".cran"));
            set => WriteValue(value);
        }
        public static string PubPackagesLibrary
        {
            get => AH.CoalesceString(ReadPath(), Path.Combine(PackagesRootPath, ".pub"));
            set => WriteValue(value);
        }
        public static string TerraformPackagesLibrary
        {
            get => AH.CoalesceString(ReadPath(), Path.Combine(PackagesRootPath, ".terraform"));
            set => WriteValue(value);
        }
        public static string CargoPackagesLibrary
        {
            get => AH.CoalesceString(ReadPath(), Path.Combine(PackagesRootPath, ".cargo"));
            set => WriteValue(value);
        }
        public static string ComposerPackagesLibrary
        {
            get => AH.CoalesceString(ReadPath(), Path.Combine(PackagesRootPath, ".composer"));
            set => WriteValue(value);
        }
        public static string ConanPackagesLibrary
        {
            get => AH.CoalesceString(ReadPath(), Path.Combine(PackagesRootPath, ".conan"));
            set => WriteValue(value);
        }

        /// <summary>
        /// Read-only. The environment variable wins over the stored value, which wins over a
        /// LocalStorage folder under the common application data directory. Because ?? skips only
        /// null, a variable that is set but empty is returned as is and the lookup stops there.
        /// </summary>
        [Description("LocalStoragePath is the base storage location used by AlreFen for cache/temporary data that is local to each instance. \nThis must not refer to a network share and must be on a local disk. To override this on a per-server level, this value \ncan be specified using the ALREFEN_LOCALSTORAGEPATH environment variable.")]
        public static string LocalStoragePath => 
            Environment.GetEnvironmentVariable("ALREFEN_LOCALSTORAGEPATH")
            ?? ReadValue()
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AlreFen", "LocalStorage");
    }
    /// <summary>
    /// Update notification state. IncludeBeta is off by default, and SkipVersion, HideUntil and
    /// LatestUpdates are null until stored.
    /// </summary>
    public sealed class Updates : AlreFenConfig<Updates>
    {
        private Updates()
        {
        }

        [Description("Specifies whether update checks should show a notification when a newer beta version has been released.")]
        public static bool IncludeBeta
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? SkipVersion
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static DateTime? HideUntil
        {
            get => ReadDateTime();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? LatestUpdates
        {
            get => ReadValue();
            set => WriteValue(value);
        }
    }
    /// <summary>
    /// Web front-end settings. Two authentication settings can also be set in SharedConfig, and a
    /// value there takes precedence on reads.
    /// </summary>
    public sealed class Web : AlreFenConfig<Web>
    {
        private Web()
        {
        }

        [Undisclosed]
        public static bool UsernamePasswordAuthenticationEnabled
        {
            // != false makes this setting on unless false is explicitly stored, the same outcome
            // as ?? true elsewhere.
            get => ReadBoolean() != false;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool IntegratedAuthenticationEnabled
        {
            // A non-null SharedConfig value decides the result, and the stored setting is
            // consulted only when SharedConfig has none.
            get => SharedConfig.IntegratedAuthenticationEnabled
                ?? ReadBoolean() == true;
            set
            {
                // On systems other than Linux, the new value is written into the shared config
                // file and SharedConfig.Initialize(true) runs before the stored setting is
                // written. On Linux only the stored setting changes, and the getter still returns
                // any value SharedConfig holds.
                if (!OperatingSystem.IsLinux())
                {
                    SharedConfig.UpdateConfigFile(config => config.IntegratedAuthenticationEnabled = value);
                    SharedConfig.Initialize(true);
                }
                WriteValue(value);
            }
        }
        [Undisclosed]
        public static bool SAMLAuthenticationEnabled
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Description("Full root URL for this installation of AlreFen. This should start with http:// or https://")]
        public static string? BaseUrl
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        public static string? CustomErrors
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static int DebugLevel
        {
            get => ReadInt32() ?? 0;
            set => WriteValue(value);
        }
        [Description("HTML which is added to the AlreFen home page.")]
        public static string? CustomHomePageHtml
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Description("Indicates whether browsing to the AlreFen root page should force the user to log in to AlreFen.")]
        public static bool HideHomePageFromAnonymousUser
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Description("Specifies the ID of the custom language to use.")]
        public static int? CustomLanguageId
        {
            get => ReadInt32();
            set => WriteValue(value);
        }
        [Description("Specifies the preferred culture to use. If not specified, the system language is used.")]
        public static string? Culture
        {
            // When nothing is stored, the current UI culture's name is returned, so the result
            // follows the calling thread's culture rather than a saved choice.
            get => ReadValue() ?? CultureInfo.CurrentUICulture?.Name;
            set => WriteValue(value);
        }
        [Description("The number of minutes to retain results of user privilege checks.")]
        public static int PrivilegeCacheExpiration
        {
            get => ReadInt32() ?? 30;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool PersonalApiKeysEnabled
        {
            // Also backs Api.PersonalKeysEnabled, which reads and writes through this property.
            get => ReadBoolean() ?? true;
            set => WriteValue(value);
        }
        [Description("Enable extra debug logging for User Directories (User Directory Preview Feature Only)")]
        public static bool UserDirectoryDebugLoggingEnabled
        {
            get => ReadBoolean() == true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static int? ConcurrentRequestLimit
        {
            // Reads the current setting first and falls back to the older NuGetRequestLimit name,
            // so an installation that stored only the old name still gets its limit.
            get => ReadInt32() ?? ReadInt32("NuGetRequestLimit");
            set
            {
                WriteValue(value);
                // Clearing the old name on every write stops it from coming back. Without this
                // step, setting the limit to null would let the getter fall back to a stale
                // NuGetRequestLimit value.
                WriteValue((string?)null, "NuGetRequestLimit");
            }
        }
        [Undisclosed]
        public static int[]? IntegratedAuthenticationBypass
        {
            // Stored as a string array and parsed with int.Parse, so {"3","12"} reads as [3, 12]
            // and an unset array reads as empty. Any non-numeric entry makes the getter throw
            // FormatException.
            get => Array.ConvertAll(ReadArray() ?? [], int.Parse);
            set => WriteArray(Array.ConvertAll(value!, num => num.ToString()));
        }
        [Undisclosed]
        public static bool UseHttpsRedirection
        {
            // Same read and write pattern as IntegratedAuthenticationEnabled: SharedConfig first,
            // and the config file is updated off Linux.
            get => SharedConfig.UseHttpsRedirection
                ?? ReadBoolean() == true;
            set
            {
                if (!OperatingSystem.IsLinux())
                {
                    SharedConfig.UpdateConfigFile(config => config.UseHttpsRedirection = value);
                    SharedConfig.Initialize(true);
                }
                WriteValue(value);
            }
        }
        [Undisclosed]
        public static string? AdminBannerMessage
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static DateTime? AdminBannerExpiry
        {
            get => ReadDateTime();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static int? PostgresMigrationExecutionId
        {
            get => ReadInt32();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool? IgnoreIisWarning
        {
            get => ReadBoolean();
            set => WriteValue(value);
        }
    }
    /// <summary>
    /// Branding overrides for page HTML, text and logo URLs. Each is a plain string that reads as
    /// null until stored.
    /// </summary>
    public sealed class WhiteLabel : AlreFenConfig<WhiteLabel>
    {
        private WhiteLabel()
        {
        }

        [Undisclosed]
        public static string? HomePageReplacementHtml
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? LoginPageAdditionalHtml
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? ProductDescription
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? NavigationLinksHtml
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? AdditionalHeadHtml
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? AdditionalDarkModeHeadHtml
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? LogoUrl
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? LoginPageLogoUrl
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? HomePageTitle
        {
            get => ReadValue();
            set => WriteValue(value);
        }
    }
}
