using System;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;
using Privobex;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Extensibility.FileSystems;
using Privobex.AlreFen;
using Privobex.AlreFen.Extensibility.PackageStores;
using Privobex.AlreFen.Extensions.FileSystems;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Docker;
using Privobex.Serialization;
using Privobex.Web;
using Context = Privobex.AlreFen.Data.DB.Context;
using DB = Privobex.AlreFen.Data.DB;
using Tables = Privobex.AlreFen.Data.Tables;

#nullable enable

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Defines a particular package feed in AlreFen.
/// </summary>
public abstract class Feed : ILogSink, IAlreFenLogContext, IDisposable
{
    /// <summary>
    /// Built once for each process. The lookup ignores case, so a stored type name of "nuget" still
    /// resolves. A type that is missing from GetFeedConstructors makes GetFeed(Tables.Feeds) throw.
    /// </summary>
    private static readonly FrozenDictionary<string, Func<Tables.Feeds, Context?, Feed>> feedConstructors = GetFeedConstructors().ToFrozenDictionary(StringComparer.OrdinalIgnoreCase);

    private readonly Lazy<string> getBaseUrl;
    private readonly Lazy<string> getFeedBrowseUrl;
    private readonly Lazy<ReadOnlyCollection<Connector>> getConnectors;
    private readonly Lazy<bool> hasActiveReplication;
    private readonly Lazy<FeedConfig> getFeedConfig;
    private readonly Lazy<FileSystem> getWrappedFileSystem;
    private readonly Lazy<FileSystem> getRawFileSystem;
    private readonly IMessage logTemplate;

    private ILogSink? overriddenLogger;
    private readonly Context? db;
    private readonly Lazy<Tables.DashboardFeeds?> getDashboardFeed;


    /// <summary>
    /// Gets the default root storage path to use for creating new feeds.
    /// </summary>
    public abstract string DefaultRootStoragePath { get; }

    /// <summary>
    /// Parses a version string into a package version for this feed.
    /// </summary>
    public abstract PackageVersion ParseVersion(string s);

    /// <summary>
    /// Clears the feed's internal cache. For Api feeds, this propagates to the connector.
    /// </summary>
    public abstract Task ClearCacheAsync();

    internal abstract Connector GetFeedConnector(Tables.Connectors c);

    internal abstract Task PurgeFeedAsync();

    /// <summary>
    /// Indicates the default filter usage for most feeds
    /// </summary>
    public ConnectorFilterUsage ConnectorFilterUsage { get; set; } = ConnectorFilterUsage.ApiRequest;

    /// <summary>
    /// Almost all derived state is lazy, so building a Feed does no database or file-system work
    /// beyond working out StoragePath.
    /// </summary>
    private protected Feed(Tables.Feeds f, Context? externalDbContext = null)
    {
        this.db = externalDbContext;

        // GetDiskPath reads the abstract DefaultRootStoragePath during base construction, so
        // overrides must not depend on fields set in derived constructors.
        this.StoragePath = GetDiskPath(f);

        this.getBaseUrl = new(this.GetAlreFenBaseUrl);
        this.getFeedBrowseUrl = new Lazy<string>(this.GetFeedBrowseUrl);

        // A failure to read the replication configuration is logged and counted as "not
        // replicating", so this property never throws.
        this.hasActiveReplication = new(() =>
        {
            try
            {
                // Draft replications are left out. A feed counts as replicated if any non-draft
                // configuration lists its id.
                return DB.FeedReplications_GetReplications()
                    .Where(r => (bool)!r.Draft_Indicator)
                    .SelectMany(r => r.Configuration.FeedIds)
                    .Any(i => i == this.FeedId);
            }
            catch (Exception ex)
            {
                this.LogWarning(
                    $"Error loading replication configuration for Feed {FeedName}",
                    $"There was an error loading persisted configuration on feed {FeedName} (ID={FeedId}): \"{ex.Message}\"\n\n" +
                    "This feed will not replicate until the error is resolved. You can resolve this warning by editing the replication configuration on the manage feed page."
                );
                return false;
            }
        });

        // Each connector is bound to this feed instance as it is created. The list is loaded once
        // and does not see later changes.
        this.getConnectors = new(() => DB.Connectors_GetConnectors(this.FeedId).Select(this.GetFeedConnectorInternal).ToList().AsReadOnly());
        this.logTemplate = Logger.CreateTemplate("Feed", this);

        this.getFeedConfig = new(() => this.CreateFeedConfig(f));

        this.getRawFileSystem = new(() => GetRawFileSystem(f.PackageStoreConfiguration_Xml));
        this.getWrappedFileSystem = new(this.GetWrappedFileSystem);

        this.Data = f;

        // Usage figures come from the shared FeedCache and are read once per Feed instance.
        this.getDashboardFeed = new(() => FeedCache.GetFeedDashboard((FeedId)this.FeedId));
    }

    /// <summary>
    /// Gets raw data from the database.
    /// </summary>
    public Tables.Feeds Data { get; }

    /// <summary>
    /// Gets the Feed Id of this feed.
    /// </summary>
    public int FeedId => this.Data.Feed_Id;

    /// <summary>
    /// Gets the Feed Name of this feed.
    /// </summary>
    public string FeedName => this.Data.Feed_Name;

    /// <summary>
    /// Gets the feed description.
    /// </summary>
    public string FeedDescription => this.Data.Feed_Description;

    /// <summary>
    /// Gets the type of feed.
    /// </summary>
    public FeedType FeedType => (FeedType)Enum.Parse(typeof(FeedType), this.Data.FeedType_Name, true);

    /// <summary>
    /// Gets a value indicating whether connectors are cached or directly proxied.
    /// </summary>
    public bool CacheConnectors => (bool)this.Data.Cache_Connectors_Indicator;

    /// <summary>
    /// Gets a value indicating whether the feed is active.
    /// </summary>
    public bool IsActive => (bool)this.Data.Active_Indicator;

    /// <summary>
    /// Gets the file system path to the package store.
    /// </summary>
    public string StoragePath { get; }

    /// <summary>
    /// Gets the base URL for all feeds.
    /// </summary>
    public string AlreFenBaseUrl => this.getBaseUrl.Value;

    /// <summary>
    /// Gets the relative URL of the (default) API for this feed
    /// </summary>
    public virtual string RelativeFeedApiUrl => GetRelativeFeedUrl();

    /// <summary>
    /// Gets the file system for this feed. This is not case sensitive.
    /// </summary>
    public FileSystem RawFileSystem => this.getRawFileSystem.Value;

    /// <summary>
    /// Gets the file system for this feed. The casing of this filesystem is set properly for this feed.
    /// </summary>
    public FileSystem FileSystem => this.getWrappedFileSystem.Value;

    /// <summary>
    /// Gets the connectors used by this feed.
    /// </summary>
    public ReadOnlyCollection<Connector> Connectors => this.getConnectors.Value;

    /// <summary>
    /// Gets the AlreFen URL of this feed.
    /// </summary>
    public string AlreFenFeedBrowseUrl => this.getFeedBrowseUrl.Value;

    /// <summary>
    /// Gets a value indicating whether this feed has an active replication configuration.
    /// </summary>
    public bool HasActiveReplicationConfiguration => this.hasActiveReplication.Value;

    /// <summary>
    /// Gets a value indicating whether this feed allows connectors.
    /// </summary>
    public virtual bool SupportsConnectors => true;

    /// <summary>
    /// Gets a value indicating whether this feed allows replication.
    /// </summary>
    public virtual bool SupportsReplication => this is IPackageReplicationFeed;

    /// <summary>
    /// Gets a value indicating whether this feed supports vulnerabilities.
    /// </summary>
    public virtual bool SupportsVulnerabilities => true;

    /// <summary>
    /// Gets a value indicating whether this feed supports  license information.
    /// </summary>
    public virtual bool SupportsLicenses => true;

    /// <summary>
    /// Gets a value indicating whether the usage page should be shown.
    /// </summary>
    public virtual bool SupportsUsage => true;

    /// <summary>
    /// Gets a value indicating whether this feed type is intended for development packages (e.g. maven-style SNAPSHOT feeds).
    /// </summary>
    public virtual bool IsDevFeedType => false;

    /// <summary>
    /// Gets the string to use when referring to packages in the UI.
    /// </summary>
    /// <remarks>For instance, NuGet feeds return "Package", while Docker returns "Container".</remarks>
    public virtual string PackageTypeName => "Package";

    /// <summary>
    /// Gets the string to use when referring to packages in the UI.
    /// </summary>
    /// <remarks>For instance, NuGet feeds return "Package", while Docker returns "Container".</remarks>
    public virtual string PackageTypeNameOrContainer => this is DockerFeed ? "Container" : this.PackageTypeName;

    /// <summary>
    /// Gets the string to use when referring to the API endpoint for a type of feed.
    /// </summary>
    /// <remarks>For instance, APT feeds return "Repository URL".</remarks>
    public virtual string ApiEndpointTitle => "API endpoint URL";

    /// <summary>
    /// Gets a value indicating what feed tips to hide.
    /// </summary>
    public FeedTips HideFeedTips { get => this.FeedConfig.HideFeedTips; set => this.FeedConfig.HideFeedTips = value; }


    /// <summary>
    /// Specifies configuration specific to this feed.
    /// </summary>
    public FeedConfig FeedConfig => this.getFeedConfig.Value;

    /// <summary>
    /// Gets whether this feed has support for downloading all packages via the UI.
    /// </summary>
    public virtual Type? FeedDownloadExecutionType => null;

    /// <summary>
    /// Gets whether this feed has support for downloading all packages via the UI.
    /// </summary>
    public bool SupportsFeedDownload => FeedDownloadExecutionType != null;

    /// <summary>
    /// Gets a value indicating whether the underlying file system must be case-sensitive.
    /// </summary>
    /// <remarks>Feeds of this type (e.g. Maven) will throw an exception if the underlying file system cannot support case-sensitive file paths.</remarks>
    protected virtual bool RequiresCaseSensitiveFileSystem => false;

    /// <summary>
    /// Gets a value indicating whether client-specified casing of filenames should always be kept as-is.
    /// </summary>
    /// <remarks>
    /// By default, AlreFen uses a "casing wrapper" around FileSystem instances that depends on the feeds behavior to either force package names to Lowercase or leave as-is.
    /// If this property is overriden to 'true' then this wrapper will never be used. Instead, AlreFen will use the underlying FileSystem as-is.
    /// </remarks>
    protected virtual bool NeverUseFileSystemCasingWrapper => false;

    private protected virtual FeedConfig CreateFeedConfig(Tables.Feeds f)
    {
        // A missing configuration gives defaults. An unreadable one is logged and the error is
        // raised, so the stored XML is not replaced with defaults.
        if (string.IsNullOrEmpty(f?.FeedConfiguration_Xml))
            return new FeedConfig();

        try
        {
            return (FeedConfig)Persistence.DeserializeFromPersistedObjectXml(f.FeedConfiguration_Xml);
        }
        catch (Exception ex)
        {
            this.LogWarning(
                $"Error loading configuration for Feed {f.Feed_Name}",
                $"There was an error loading persisted configuration on feed {f.Feed_Name} (ID={f.Feed_Id}): \"{ex.Message}\""
            );
            throw;
        }
    }

    /// <summary>
    /// Releases resources associated with this feed.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    int? IAlreFenLogContext.FeedId => this.FeedId;
    int? IAlreFenLogContext.ConnectorId => null;

    /// <summary>
    /// Records a log message.
    /// </summary>
    /// <param name="message">Message to log.</param>
    public void Log(IMessage message)
    {
        // Null messages are dropped. A logger set through SetLogger replaces the global logger and
        // its feed template completely.
        if (message is null) return;
        ILogSink? logger = this.overriddenLogger;
        if (logger != null)
            logger.Log(message);
        else
            Logger.Log(message, this.logTemplate);
    }

    /// <summary>
    /// Sets a log (ILogSink) to be used instead of the default AlreFen logger for the lifetime of this Feed.
    /// </summary>
    /// <param name="logger">ILogSink reference.</param>
    public void SetLogger(ILogSink logger) => this.overriddenLogger = logger;

    public virtual Task<IStandardPackageMetadata?> GetStandardPackageMetadataAsync(PackageVersionId packageId)
    {
        return Task.FromResult<IStandardPackageMetadata?>(null);
    }

    /// <summary>
    /// Gets a list of PackageDownloads from the database.
    /// </summary>
    /// <param name="packageGroup">The package group. Or if blank will come from packageName parameter.</param>
    /// <param name="packageName">Package Name.</param>
    /// <param name="packageVersion">Package Version.</param>
    /// <param name="downloadCount">Optional download count.</param>
    /// <returns>List of PackageDownloads from the database.</returns>
    public virtual Task<IList<Tables.PackageDownloads>> GetPackageDownloadsAsync(string packageGroup, string packageName, string packageVersion, int? downloadCount = null)
    {
        // Group and name are joined as "group/name". A blank or whitespace group means the name
        // alone is used.
        return this.Db.PackageDownloads_GetDownloadsAsync(this.FeedName, string.IsNullOrWhiteSpace(packageGroup) ? packageName : packageGroup + "/" + packageName, packageVersion, downloadCount);
    }

    /// <summary>
    /// Flags are combined with OR, so tips can only be hidden here and never shown again. The whole
    /// FeedConfig is saved, including any other changes made in memory.
    /// </summary>
    public void SetTipFlag(FeedTips tipsToHide)
    {
        this.HideFeedTips |= tipsToHide;
        // Only the configuration XML argument is set. Null arguments appear to leave the other
        // columns unchanged.
        DB.Feeds_SetFeedProperty(this.FeedId, null, null, null, null, null, null, null, null, null, null, Persistence.SerializeToPersistedObjectXml(this.FeedConfig), null, null);
        // The global feed cache is cleared so that other Feed instances reload the new
        // configuration.
        FeedCache.Invalidate();
    }

    public void SetRepackaged(bool hasRepackaged)
    {
        // Nothing is written and the cache is not cleared when the value is unchanged.
        if (this.FeedConfig.HasRepackaged != hasRepackaged)
        {
            this.FeedConfig.HasRepackaged = hasRepackaged;
            DB.Feeds_SetFeedProperty(this.FeedId, null, null, null, null, null, null, null, null, null, null, Persistence.SerializeToPersistedObjectXml(this.FeedConfig), null, null);
            FeedCache.Invalidate();
        }
    }


    /// <summary>
    /// Gets a feed by its feed id.
    /// </summary>
    /// <param name="feedId">Unique feed id.</param>
    /// <returns>Feed object or null if it does not exist.</returns>
    public static Feed? GetFeed(int feedId, Context? externalDbContext = null)
    {
        var dbFeed = (externalDbContext ?? Context.Default).Feeds_GetFeed(feedId, null);
        if (dbFeed == null) return null;
        return GetFeed(dbFeed, externalDbContext);
    }

    /// <summary>
    /// Gets a feed by its feed name.
    /// </summary>
    /// <returns>Feed object or null if it does not exist.</returns>
    public static Feed? GetFeed(string feedName, Context? externalDbContext = null)
    {
        var dbFeed = (externalDbContext ?? Context.Default).Feeds_GetFeed(null, feedName);
        if (dbFeed == null) return null;
        return GetFeed(dbFeed, externalDbContext);
    }

    /// <summary>
    /// Gets a feed by its feed id.
    /// </summary>
    /// <param name="feedId">Unique feed id.</param>
    /// <returns>Feed object or null if it does not exist.</returns>
    public static Feed? GetFeed(FeedId feedId, Context? externalDbContext = null)
    {
        var dbFeed = (externalDbContext ?? Context.Default).Feeds_GetFeed(feedId.Id, null);
        if (dbFeed == null) return null;
        return GetFeed(dbFeed, externalDbContext);
    }

    /// <summary>
    /// Gets a feed by its underlying database record.
    /// </summary>
    /// <param name="dbFeed">Database record.</param>
    /// <returns>Feed object for the record.</returns>
    public static Feed GetFeed(Tables.Feeds dbFeed, Context? externalDbContext = null)
    {
        ArgumentNullException.ThrowIfNull(dbFeed, nameof(dbFeed));

        // The Helm, npm, PyPI and several other entries pass null in place of the given context,
        // so those feeds read through Context.Default even inside a caller's transaction.
        if (!feedConstructors.TryGetValue(dbFeed.FeedType_Name, out var constructor))
            throw new ArgumentException("Invalid feed type: " + dbFeed.FeedType_Name + ". Ensure that this FeedType was added to Feed::GetFeedConstructors()");

        return constructor(dbFeed, externalDbContext);
    }

    /// <summary>
    /// Releases resources associated with this feed.
    /// </summary>
    /// <param name="disposing">True when Dispose() has been called; otherwise false.</param>
    protected virtual void Dispose(bool disposing)
    {
        // Only the wrapped file system is disposed, and only if it was created. When no casing
        // wrapper applies, it is the same object as the raw one.
        if (this.getWrappedFileSystem.IsValueCreated)
            this.getWrappedFileSystem.Value.Dispose();
    }

    internal virtual Task VerifyFeedAsync(IFeedVerificationContext context, CancellationToken cancellationToken)
    {
        throw new NotSupportedException(this.FeedTypeName + " feeds do not support verification.");
    }

    private Connector GetFeedConnectorInternal(Tables.Connectors c)
    {
        var connector = this.GetFeedConnector(c);
        connector.BindToFeed(this);
        return connector;
    }

    /// <summary>
    /// Determines the external URL of the client that uses the feed. Note that a trailing slash will be on the end of this url, suitable for relative hrefs.
    /// So if the feed name is "foo", then the resulting url might be "http://alrefen.local/feeds/foo/", beware not to miss forward-slashes in concatenations.
    /// </summary>
    private string GetFeedBrowseUrl()
    {
        // determines AlreFen's builtin base url
        var url = AlreFenConfig.Web.BaseUrl;

        if (string.IsNullOrEmpty(url))
        {
            var httpRequest = AhHttpContext.Current?.Request;
            if (httpRequest != null)
            {
                // extract http request values
                var requestUrl = httpRequest.Url;
                // Proxy headers take priority over the request's own URL, so a reverse proxy can
                // set the host, port and scheme that clients see. A missing host or scheme falls
                // back to the request URL's; without X-Forwarded-Port, a forwarded host or the
                // request's default port gets the scheme's default port.
                var proxyHost = httpRequest.Headers["X-Forwarded-Host"];
                var proxyPort = AH.ParseInt(httpRequest.Headers["X-Forwarded-Port"]);
                var proxyProtocol = httpRequest.Headers["X-Forwarded-Proto"];

                // determine coalesced values
                var serverName = AH.CoalesceString(proxyHost, requestUrl.Host);
                var protocol = AH.CoalesceString(proxyProtocol, requestUrl.Scheme);
                var portNumber = proxyPort ?? (string.IsNullOrEmpty(proxyHost) && !requestUrl.IsDefaultPort ? requestUrl.Port : -1);

                // override
                var uriBuilder = new UriBuilder(protocol, serverName, portNumber);
                if (uriBuilder.Uri.IsDefaultPort)
                {
                    // typically required for Proxy Host/Port values
                    uriBuilder.Port = -1;
                }

                // return URI
                url = uriBuilder.ToString();
                if (!url.EndsWith("/")) url += "/";
            }
            else
            {
                // With no configured base URL and no request, the base is the bare root "/", so
                // the result is a relative path such as "/feeds/foo/".
                url = "/";
            }
        }
        else
        {
            url = url.TrimEnd('/') + "/";
        }

        // The name is escaped as a single path segment, so a feed named "a b" becomes
        // "feeds/a%20b/". The result always ends with a slash.
        url += "feeds/" + Uri.EscapeDataString(this.FeedName) + "/";
        return url;
    }
    /// <summary>
    /// This repeats the base-URL logic of GetFeedBrowseUrl and then adds the API path for the feed
    /// type. A change to how the base is worked out has to be made in both places.
    /// </summary>
    private string GetAlreFenBaseUrl()
    {
        // determines AlreFen's builtin base url
        var url = AlreFenConfig.Web.BaseUrl;

        if (string.IsNullOrEmpty(url))
        {
            var httpRequest = AhHttpContext.Current?.Request;
            if (httpRequest != null)
            {
                // extract http request values
                var requestUrl = httpRequest.Url;
                var proxyHost = httpRequest.Headers["X-Forwarded-Host"];
                var proxyPort = AH.ParseInt(httpRequest.Headers["X-Forwarded-Port"]);
                var proxyProtocol = httpRequest.Headers["X-Forwarded-Proto"];

                // determine coalesced values
                var serverName = AH.CoalesceString(proxyHost, requestUrl.Host);
                var protocol = AH.CoalesceString(proxyProtocol, requestUrl.Scheme);
                var portNumber = proxyPort ?? (string.IsNullOrEmpty(proxyHost) && !requestUrl.IsDefaultPort ? requestUrl.Port : -1);

                // override
                var uriBuilder = new UriBuilder(protocol, serverName, portNumber);
                if (uriBuilder.Uri.IsDefaultPort)
                {
                    // typically required for Proxy Host/Port values
                    uriBuilder.Port = -1;
                }

                // return URI
                url = uriBuilder.ToString();
                if (!url.EndsWith("/")) url += "/";
            }
            else
            {
                url = "/";
            }
        }
        else
        {
            url = url.TrimEnd('/') + "/";
        }

        // Docker feeds return host and port only, with no scheme, because the feed is addressed
        // from the root of the domain. The name is lowercased here but not in the other branches,
        // so the same feed name can produce differently cased paths.
        if (this.FeedType == FeedType.Docker)
        {
            // A relative base of "/" throws UriFormatException here, and that happens when no base
            // URL is configured and there is no current HTTP request. A Docker feed's
            // AlreFenBaseUrl therefore needs one of the two.
            var uri = new Uri(url);

            // docker feeds allow the root domain to be used instead of /docker/feedname/
            return uri.Authority + "/" + Uri.EscapeDataString(this.FeedName.ToLowerInvariant()) + "/";
        }
        else if (this.FeedType == FeedType.Universal || this.FeedType == FeedType.Romp)
        {
            url += "upack";
        }
        else if (this.FeedType == FeedType.NuGet || this.FeedType == FeedType.Chocolatey || this.FeedType == FeedType.PowerShell)
        {
            url += "nuget";
        }
        else if (this.FeedType == FeedType.Maven)
        {
            url += "maven2";
        }
        else if (this.FeedType == FeedType.Asset)
        {
            url += "endpoints";
        }
        else if (this.FeedType == FeedType.Debian)
        {
            url += "debian-feeds";
        }
        else if (this.FeedType == FeedType.Debian2)
        {
            url += "debian";
        }
        else
        {
            // Any type not listed falls back to its enum name in lowercase, so for example npm
            // becomes "npm/<name>/".
            url += this.FeedType.ToString().ToLowerInvariant();
        }

        return url + "/" + Uri.EscapeDataString(this.FeedName) + "/";
    }
    /// <summary>
    /// This uses the same type-to-path map as GetAlreFenBaseUrl. Docker returns "/" because its
    /// feeds are served from the domain root.
    /// </summary>
    private string GetRelativeFeedUrl()
    {
        if (this.FeedType == FeedType.Docker)
            return "/";
        if (this.FeedType == FeedType.Asset)
            return "/endpoints/" + Uri.EscapeDataString(this.FeedName) + "/";

        string feedTypePath;
        if (this.FeedType == FeedType.Universal || this.FeedType == FeedType.Romp)
            feedTypePath = "upack";
        else if (this.FeedType == FeedType.NuGet || this.FeedType == FeedType.Chocolatey || this.FeedType == FeedType.PowerShell)
            feedTypePath = "nuget";
        else if (this.FeedType == FeedType.Maven)
            feedTypePath = "maven2";
        else if (this.FeedType == FeedType.Debian)
            feedTypePath = "debian-feeds";
        else if (this.FeedType == FeedType.Debian2)
            feedTypePath = "debian";
        else
            feedTypePath = this.FeedType.ToString().ToLowerInvariant();

        return $"/{Uri.EscapeDataString(feedTypePath)}/{Uri.EscapeDataString(this.FeedName)}/";
    }

    private string GetDiskPath(Tables.Feeds feed)
    {
        if (!string.IsNullOrEmpty(feed.FeedPathOverride_Text))
            return feed.FeedPathOverride_Text;

        // The default folder is "F" plus the id under the type's root, for example feed 12 gives
        // "<root>/F12". An override path is used exactly as stored.
        return Path.Combine(this.DefaultRootStoragePath, $"F{feed.Feed_Id}");
    }

    private FileSystem GetWrappedFileSystem()
    {
        var fs = this.RawFileSystem;
        // Wrapping is added only when the underlying case sensitivity differs from what the feed
        // needs, so a matching store is used directly.
        if (!this.NeverUseFileSystemCasingWrapper)
        {
            if (this.RequiresCaseSensitiveFileSystem)
            {
                // feed requires case-sensitive file system (e.g. maven), wrap unless already case-sensitive
                if (!fs.CaseSensitive)
                    fs = new CaseSensitiveFileSystem(fs);
            }
            else
            {
                // feed does not require case-sensitive system (e.g. NuGet), wrap unless already case-insensitive
                if (fs.CaseSensitive)
                    fs = new CaseInsensitiveFileSystem(fs);
            }
        }

        return fs;
    }

    private FileSystem GetRawFileSystem(string? packageStoreConfig)
    {
        // When no store configuration is given, packages are kept on local disk at StoragePath.
        if (string.IsNullOrWhiteSpace(packageStoreConfig))
            return new DirectoryFileSystem(this.StoragePath);

        object? config = Persistence.DeserializeFromPersistedObjectXml(packageStoreConfig);

        if (config is FileSystem fs)
            // new XML serialization
            return fs;

#pragma warning disable CS0618 // Type or member is obsolete
        // Older stored configurations are accepted only if they are a FileSystemPackageStore.
        // Anything else throws when the file system is first used.
        return GetLegacyPackageStoreFileSystem(config)
#pragma warning restore CS0618 // Type or member is obsolete
            ?? throw new InvalidOperationException("Invalid configuration: legacy package store is not supported.");
    }

    [Obsolete]
    internal static FileSystem? GetLegacyPackageStoreFileSystem(object? config)
    {
        return (config as FileSystemPackageStore)?.FileSystem;
    }

    private static Dictionary<string, Func<Tables.Feeds, Context?, Feed>> GetFeedConstructors()
    {
        return new Dictionary<string, Func<Tables.Feeds, Context?, Feed>>(StringComparer.OrdinalIgnoreCase)
        {
            ["APK"] = static (f, d) => new Privobex.AlreFen.Feeds.Apk.ApkFeed(f, d),
            ["Asset"] = static (f, d) => new Privobex.AlreFen.Feeds.Assets.AssetFeed(f),
            ["Bower"] = static (f, d) => new Privobex.AlreFen.Feeds.Bower.BowerFeed(f),
            ["Chocolatey"] = static (f, d) => new Privobex.AlreFen.Feeds.NuGet.NuGetFeed(f, d),
            ["Conda"] = static (f, d) => new Privobex.AlreFen.Feeds.Conda.CondaFeed(f, d),
            ["CRAN"] = static (f, d) => new Privobex.AlreFen.Feeds.Cran.CranFeed(f, d),
            ["Debian"] = static (f, d) => new Privobex.AlreFen.Feeds.Debian.DebianFeed(f),
            ["Debian2"] = static (f, d) => new Privobex.AlreFen.Feeds.Debian2.Debian2Feed(f, d),
            ["Docker"] = static (f, d) => new Privobex.AlreFen.Feeds.Docker.DockerFeed(f, d),
            ["Helm"] = static (f, d) => new Privobex.AlreFen.Feeds.Helm.HelmFeed(f, null),
            ["Maven"] = static (f, d) => new Privobex.AlreFen.Feeds.Maven.MavenFeed(f),
            ["Maven2"] = static (f, d) => new Privobex.AlreFen.Feeds.Maven2.Maven2Feed(f, null),
            ["npm"] = static (f, d) => new Privobex.AlreFen.Feeds.Npm.NpmFeed(f, null),
            ["NuGet"] = static (f, d) => new Privobex.AlreFen.Feeds.NuGet.NuGetFeed(f, d),
            ["PowerShell"] = static (f, d) => new Privobex.AlreFen.Feeds.NuGet.NuGetFeed(f, d),
            ["Pub"] = static (f, d) => new Privobex.AlreFen.Feeds.Pub.PubFeed(f, d),
            ["PyPI"] = static (f, d) => new Privobex.AlreFen.Feeds.Pypi.PypiFeed(f, null),
            ["Romp"] = static (f, d) => new Privobex.AlreFen.Feeds.Universal.UPackFeed(f, null),
            ["RPM"] = static (f, d) => new Privobex.AlreFen.Feeds.Rpm.RpmFeed(f),
            ["RubyGems"] = static (f, d) => new Privobex.AlreFen.Feeds.RubyGems.RubyGemsFeed(f, null),
            ["Universal"] = static (f, d) => new Privobex.AlreFen.Feeds.Universal.UPackFeed(f, null),
            ["VSIX"] = static (f, d) => new Privobex.AlreFen.Feeds.Vsix.VsixFeed(f, null),
            ["Terraform"] = static (f, d) => new Privobex.AlreFen.Feeds.Terraform.TerraformFeed(f, null),
            ["Cargo"] = static (f, d) => new Privobex.AlreFen.Feeds.Cargo.CargoFeed(f, null),
            ["Conan"] = static (f, d) => new Privobex.AlreFen.Feeds.Conan.ConanFeed(f, null),
            ["Composer"] = static (f, d) => new Privobex.AlreFen.Feeds.Composer.ComposerFeed(f, null),
        };
    }
    #region Static Create (very minimal)

    /// <summary>
    /// If no context is passed, this method opens its own transaction and commits it only after
    /// InitializeAfterCreate succeeds, so a failure leaves no half-created feed. When a caller
    /// passes its context, committing is left to the caller.
    /// </summary>
    public static int CreateNewFeed(string name, string feedType, FeedConfig? feedConfig = null, int? feedGroupId = null, Context? db = null)
    {
        if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
        if (string.IsNullOrEmpty(feedType)) throw new ArgumentNullException(nameof(feedType));

        bool manageTransaction = false;
        try
        {
            if (db == null)
            {
                manageTransaction = true;
                db = new Context();
                db.BeginTransaction();
            }

            // .Value throws if the procedure returns no id.
            int feedId = db.Feeds_CreateFeed(name, feedType, feedConfig == null ? null : Persistence.SerializeToPersistedObjectXml(feedConfig), null).Value;
            if (feedGroupId.HasValue)
            {
                db.Feeds_SetFeedGroup(feedId, feedGroupId);
            }

            // The feed is loaded through the same context so that it sees the uncommitted row. The
            // null-forgiving operator relies on the row inserted just above.
            using (var feed = GetFeed(feedId, db))
            {
                feed!.InitializeAfterCreate();
            }

            if (manageTransaction)
            {
                db.CommitTransaction();
            }

            return feedId;
        }
        finally
        {
            if (manageTransaction)
            {
                // Disposing without a commit abandons the transaction this method started.
                db?.Dispose();
            }
        }
    }

    private protected virtual void InitializeAfterCreate() { }

    #endregion

    #region Simple Properties

    /// <summary>
    /// Gets the feed group id.
    /// </summary>
    public int? FeedGroupId => this.Data.FeedGroup_Id;

    public string FeedTypeName => this.Data.FeedType_Name;
    public int? FeedStateNumber => this.Data.FeedState_Number; // not very useful for now

    public long FeedSize => this.getDashboardFeed.Value?.Feed_Size ?? 0;
    public long CacheSize => this.getDashboardFeed.Value?.Cache_Size ?? 0;
    public long PackageDownloads => this.getDashboardFeed.Value?.Package_Download_Count ?? 0;

    public string? DropPath => this.Data.DropPath_Text;

    /// <summary>
    /// Stored dates are marked as UTC without any conversion.
    /// </summary>
    public DateTime? LastSyncDate => this.Data.LastSync_Date?.SetKind(DateTimeKind.Utc);
    public DateTime? LastPackageUpdateDate => this.Data.LastPackageUpdate_Date?.SetKind(DateTimeKind.Utc);
    public DateTime? LastPolicyUpdateDate => this.Data.LastPolicyUpdate_Date?.SetKind(DateTimeKind.Utc);

    /// <summary>
    /// Gets a value indicating whether this feed type can really be verified, but identifies that the feed really does NOT support it.
    /// This is a lighter check than SupportsVerification, which must opt-in support.
    /// </summary>
    public virtual bool SupportsVerification => false;

    #endregion

    protected Context Db => this.db ?? Context.Default;

    public Task<Data.DB.Outputs.PgvdVulnerabilities_GetVulnerabilities> GetVulnerabilitiesAsync(int count)
    {
        // Debian2 feeds share vulnerability data with the Debian type.
        return this.Db.PgvdVulnerabilities_GetVulnerabilitiesAsync(
            this.FeedTypeName == "Debian2" ? "Debian" : this.FeedTypeName,
            null,
            null,
            null,
            null,
            0,
            count
        );
    }
}
