/*
 * Defines the abstract base for package-feed connectors, which fetch remote feed resources over
 * HTTP and decide which package names a feed may expose. Instances come from a database row
 * (GetConnector) or from a URL and credentials (CreateConnector), and each picks a subclass by
 * feed type name or enum. Requests go through CreateWebRequestAsync and GetDirectResponseAsync.
 * GetCachedResponseAsync can store gzip-compressed bodies in the database, keyed by connector id
 * and a SHA-256 of the normalized URL. Allow and deny filter lists are parsed once per connector
 * on first use and shared across connectors through a process-wide memory cache.
 */
using System;
using System.Buffers;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.Caching;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.IO;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Domains;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Executions.FeedDownloaders;
using Privobex.AlreFen.Feeds.Apk;
using Privobex.AlreFen.Feeds.Assets;
using Privobex.AlreFen.Feeds.Bower;
using Privobex.AlreFen.Feeds.Cargo;
using Privobex.AlreFen.Feeds.Composer;
using Privobex.AlreFen.Feeds.Conan;
using Privobex.AlreFen.Feeds.Conda;
using Privobex.AlreFen.Feeds.Cran;
using Privobex.AlreFen.Feeds.Debian;
using Privobex.AlreFen.Feeds.Debian2;
using Privobex.AlreFen.Feeds.Docker;
using Privobex.AlreFen.Feeds.Helm;
using Privobex.AlreFen.Feeds.Maven;
using Privobex.AlreFen.Feeds.Maven2;
using Privobex.AlreFen.Feeds.Npm;
using Privobex.AlreFen.Feeds.NuGet;
using Privobex.AlreFen.Feeds.Pub;
using Privobex.AlreFen.Feeds.Pypi;
using Privobex.AlreFen.Feeds.RubyGems;
using Privobex.AlreFen.Feeds.Rpm;
using Privobex.AlreFen.Feeds.Terraform;
using Privobex.AlreFen.Feeds.Universal;
using Privobex.AlreFen.Feeds.Vsix;
using Privobex.AlreFen.Licensing;

namespace Privobex.AlreFen.Feeds
{
    /// <summary>
    /// Each instance carries its own config, lazily parsed filters and an optional bound feed.
    /// Subclasses supply the protocol-specific behavior and may override request creation and
    /// caching support.
    /// </summary>
    public abstract class Connector : ILogSink, IAlreFenLogContext
    {
        /// <summary>
        /// Keyed by the comma-joined filter list, so connectors with identical filter text share
        /// one parsed FilterExpression until 30 minutes pass without a lookup.
        /// </summary>
        private static readonly MemoryCache cachedFilters = new("ConnectorFilters");
        /// <summary>
        /// Parsed on first access and then fixed, so AllowFilter or DenyFilter changes made after
        /// the first IsPackageIncluded call are not seen by this instance.
        /// </summary>
        private readonly Lazy<FilterExpressions> filters;
        private readonly IMessage logTemplate;
        /// <summary>
        /// When null, MetadataCacheEnabled falls back to the config value; a non-null value, set by
        /// the setter or forced to false by the constructors, takes precedence.
        /// </summary>
        private bool? metadataCacheOverride;
        private Feed? feed;

        /// <summary>
        /// Builds an unsaved connector whose name is the URL itself, with a default config, no Data
        /// row and a ConnectorId of 0.
        /// </summary>
        internal Connector(string url, FeedType feedType)
        {
            this.ConnectorUrl = url;
            this.ConnectorName = url;
            this.FeedType = feedType;
            this.Config = new ConnectorConfig();
            // Only the parse is deferred, because filter values may still be assigned to Config
            // after construction, as CreateConnector does.
            this.filters = new Lazy<FilterExpressions>(this.ParseFilters);

            this.logTemplate = Logger.CreateTemplate("Connector", this);

            // With a free or invalid license, metadata caching is switched off regardless of what
            // the configuration says.
            if (LicensingInformation.IsFreeEditionOrInvalid)
                this.metadataCacheOverride = false;
        }

        /// <summary>
        /// Loads identity, URL and settings from a stored row; the config comes from the row's XML.
        /// </summary>
        internal Connector(Privobex.AlreFen.Data.Tables.Connectors data)
        {
            this.Data = data;
            this.ConnectorId = data.Connector_Id;
            this.ConnectorName = data.Connector_Name;
            this.ConnectorUrl = data.Connector_Url;
            // The type name is matched case-insensitively, and Enum.Parse throws ArgumentException
            // if no FeedType value has that name.
            this.FeedType = Enum.Parse<FeedType>(data.FeedType_Name, true);
            this.Config = ConnectorConfig.FromXml(data.ConnectorConfiguration_Xml);
            this.filters = new Lazy<FilterExpressions>(this.ParseFilters);

            this.logTemplate = Logger.CreateTemplate("Connector", this);

            if (LicensingInformation.IsFreeEditionOrInvalid)
                this.metadataCacheOverride = false;
        }

        public Data.Tables.Connectors? Data { get; }
        public int ConnectorId { get; }
        public string ConnectorName { get; }
        public string ConnectorUrl { get; }
        public FeedType FeedType { get; }
        public string? UserName => this.Config.UserName;
        public string? Password => this.Config.Password;
        /// <summary>
        /// Config.Timeout is read as whole seconds, so 90 gives 1:30; CreateWebRequestAsync applies
        /// it only when it is at least one second.
        /// </summary>
        public TimeSpan Timeout => new(0, 0, this.Config.Timeout);
        public IReadOnlyCollection<string> AllowFilters => this.Config.AllowFilter ?? [];
        public IReadOnlyCollection<string> DenyFilters => this.Config.DenyFilter ?? [];
#pragma warning disable CS0618 // Type or member is obsolete
        /// <summary>
        /// The override wins even when it is true, so the setter can re-enable caching that the
        /// license check disabled.
        /// </summary>
        public bool MetadataCacheEnabled
        {
            get => this.metadataCacheOverride ?? this.Config.MetadataCacheEnabled;
            set => this.metadataCacheOverride = value;
        }
#pragma warning restore CS0618 // Type or member is obsolete
        /// <summary>
        /// Defaults to 30 minutes and 100 entries when the config leaves these unset.
        /// </summary>
        public TimeSpan MetadataCachePeriod => new(0, this.Config.MetadataCacheMinutes ?? 30, 0);
        public int MaxMetadataCacheEntries => this.Config.MetadataCacheEntryCount ?? 100;
        public int? FeedId => this.feed?.FeedId;
        /// <summary>
        /// A lone "*" allow entry admits every name and so is not counted as a filter. For example,
        /// allow ["*"] with no deny entries gives false, while allow ["*","Foo"] or any deny entry
        /// gives true.
        /// </summary>
        public bool HasFilters
        {
            get
            {
                var config = this.Config;

                int hasAllowFilters = config.AllowFilter?.Length ?? 0;
                int hasDenyFilters = config.DenyFilter?.Length ?? 0;

                // && binds tighter than ||, so any non-empty deny list makes this true on its own.
                return hasAllowFilters > 0 && (hasAllowFilters > 1 || config.AllowFilter![0] != "*") || hasDenyFilters > 0;
            }
        }

        public bool? UseBearerAuth => this.Config.UseBearerAuth;

        public virtual bool IsPublicRepository => false;
        public virtual bool SupportsMetadataCaching => true;

        public ConnectorConfig Config { get; }

        protected Feed? Feed => this.feed;

        /// <summary>
        /// Exposed as nullable for the log context; connectors built from a URL report 0 here.
        /// </summary>
        int? IAlreFenLogContext.ConnectorId => this.ConnectorId;

        /// <summary>
        /// A null message is silently dropped; other messages go out through the template created
        /// with this connector in the constructors.
        /// </summary>
        public void Log(IMessage? message)
        {
            if (message is null)
                return;

            Logger.Log(message, this.logTemplate);
        }

        /// <summary>
        /// Maps the row's feed type name, compared case-insensitively, to a concrete connector.
        /// Names with no branch throw ArgumentException after the whole chain is tried.
        /// </summary>
        public static Connector GetConnector(Data.Tables.Connectors dbConnector)
        {
            if (dbConnector == null)
                throw new ArgumentNullException(nameof(dbConnector));

            // Three names share the NuGet implementation and two share the universal-package
            // implementation; these groups are checked before the single-name branches.
            var officialNuGetTypes = string.Equals(dbConnector.FeedType_Name, "NuGet", StringComparison.OrdinalIgnoreCase)
                || string.Equals(dbConnector.FeedType_Name, "Chocolatey", StringComparison.OrdinalIgnoreCase)
                || string.Equals(dbConnector.FeedType_Name, "PowerShell", StringComparison.OrdinalIgnoreCase);

            var officialUPackTypes = string.Equals(dbConnector.FeedType_Name, "Universal", StringComparison.OrdinalIgnoreCase)
                || string.Equals(dbConnector.FeedType_Name, "Romp", StringComparison.OrdinalIgnoreCase);

            // The Debian branch is the only one that passes extra state, the trusted keys looked
            // up by this row's connector id, before the row.
            if (officialNuGetTypes)
                return new Feeds.NuGet.NuGetConnector(dbConnector);
            else if (officialUPackTypes)
                return new Feeds.Universal.UPackConnector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "npm", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Npm.NpmConnector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "Bower", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Bower.BowerConnector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "Maven", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Maven.MavenConnector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "Maven2", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Maven2.Maven2Connector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "RubyGems", StringComparison.OrdinalIgnoreCase))
                return new Feeds.RubyGems.RubyGemsConnector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "VSIX", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Vsix.VsixConnector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "Asset", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Assets.AssetConnector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "Docker", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Docker.DockerConnector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "Helm", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Helm.HelmConnector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "Debian", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Debian.DebianConnector(Feeds.Debian.DebianConnector.GetTrustedKeysFromFeeds(dbConnector.Connector_Id), dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "PyPI", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Pypi.PypiConnector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "RPM", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Rpm.RpmConnector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "Conda", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Conda.CondaConnector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "Debian2", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Debian2.Debian2Connector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "APK", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Apk.ApkConnector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "CRAN", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Cran.CranConnector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "Pub", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Pub.PubConnector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "Terraform", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Terraform.TerraformConnector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "Conan", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Conan.ConanConnector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "Cargo", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Cargo.CargoConnector(dbConnector);
            else if (string.Equals(dbConnector.FeedType_Name, "Composer", StringComparison.OrdinalIgnoreCase))
                return new Feeds.Composer.ComposerConnector(dbConnector);

            throw new ArgumentException("Invalid feed type.");
        }

        /// <summary>
        /// If an API key is present, it replaces the password and the user name becomes the literal
        /// "api"; otherwise the supplied user name and password are used. Reading
        /// ConnectorType.Value throws when the type is null.
        /// </summary>
        public static Connector CreateConnector(FeedDownloadConnectionInfo info)
        {
            var username = string.IsNullOrWhiteSpace(info.ApiKey) ? info.UserName : "api";
            var password = string.IsNullOrWhiteSpace(info.ApiKey) ? info.Password : info.ApiKey;
            var connector = CreateConnector(info.ConnectorType!.Value, info.Url, username, password);
            // Filters are assigned after construction, which works only because the connector's
            // filter parse is deferred until first use.
            connector.Config.AllowFilter = info.AllowFilter;
            connector.Config.DenyFilter = info.DenyFilter;
            return connector;
        }

        /// <summary>
        /// Covers fewer feed types than GetConnector. Enum values without a case, such as Debian or
        /// Terraform, leave connector null and throw ArgumentException.
        /// </summary>
        public static Connector CreateConnector(
            FeedType connectorType,
            string url,
            string? username,
            string? password
        )
        {
            Connector? connector = null;
            switch (connectorType)
            {
                case FeedType.NuGet:
                case FeedType.Chocolatey:
                case FeedType.PowerShell:
                    connector = new NuGetConnector(url, connectorType);
                    break;

                case FeedType.Npm:
                    connector = new NpmConnector(url);
                    break;

                case FeedType.Maven:
                    connector = new MavenConnector(url);
                    break;

                case FeedType.Maven2:
                    connector = new Maven2Connector(url);
                    break;

                case FeedType.Universal:
                case FeedType.Romp:
                    connector = new UPackConnector(url);
                    break;

                case FeedType.Docker:
                    connector = new DockerConnector(url);
                    break;

                case FeedType.RubyGems:
                    connector = new RubyGemsConnector(url);
                    break;
                case FeedType.Vsix:
                    connector = new VsixConnector(url);
                    break;

                case FeedType.Pypi:
                    connector = new PypiConnector(url);
                    break;

                case FeedType.Helm:
                    connector = new HelmConnector(url);
                    break;

                case FeedType.Rpm:
                    connector = new RpmConnector(url);
                    break;

                case FeedType.Conda:
                    connector = new CondaConnector(url);
                    break;

                case FeedType.Apk:
                    connector = new ApkConnector(url);
                    break;

                case FeedType.Pub:
                    connector = new PubConnector(url);
                    break;

                case FeedType.Cargo:
                    connector = new CargoConnector(url);
                    break;

                case FeedType.Composer:
                    connector = new ComposerConnector(url);
                    break;

                case FeedType.Conan:
                    connector = new ConanConnector(url);
                    break;

            }
            if (connector == null)
                throw new ArgumentException("Unsupported");
            connector.Config.UserName = username;
            connector.Config.Password = password;
            return connector;
        }

        /// <summary>
        /// Returns whether a package name passes the allow and deny lists. An exact entry scores 2,
        /// a wildcard hit 1 and no hit 0. An exact allow admits the name at once, an exact deny
        /// rejects it, and otherwise the allow score must be positive (when allow entries exist)
        /// and at least the deny score.
        /// </summary>
        public bool IsPackageIncluded(string packageName)
        {
            ArgumentException.ThrowIfNullOrEmpty(packageName);

            var filterMode = this.Config.FilterMode;
            // An unbound connector is treated as serving an ordinary API request.
            var filterUsage = this.feed?.ConnectorFilterUsage ?? ConnectorFilterUsage.ApiRequest;
            // Filtering is skipped, and the name included, for DownloadApiRequest under
            // PreventDownloadsOnly, and for PackageDetailsPage under PreventDownloadsOnly or
            // ExcludedFromLists.
            if (filterUsage == ConnectorFilterUsage.DownloadApiRequest && filterMode == ConnectorFilterMode.PreventDownloadsOnly)
                return true;
            else if (filterUsage == ConnectorFilterUsage.PackageDetailsPage
                && (filterMode == ConnectorFilterMode.PreventDownloadsOnly || filterMode == ConnectorFilterMode.ExcludedFromLists))
            {
                return true;
            };

            // Under a free, edge-node or invalid license, filters are not applied at all.
            if (LicensingInformation.IsFreeEditionEdgeNodeOrInvalid)
                return true;

            var (allow, deny) = this.filters.Value;
            if (allow == null && deny == null)
                return true;

            // Example with allow "Foo*" and deny "Foo.Bar": "Foo.Bar" scores allow 1 and deny 2
            // and is rejected, while "Foo.Baz" scores 1 and 0 and is included.
            var allowMatches = allow?.IsMatch(packageName) ?? 0;
            if (allowMatches == 2)
                return true;

            var denyMatches = deny?.IsMatch(packageName) ?? 0;
            if (denyMatches == 2)
                return false;

            // With only deny "Foo*", the name "Foo.X" gives 0 >= 1, which is false, so it is
            // excluded; a name matching nothing gives 0 >= 0 and is included.
            return (allow == null || allowMatches > 0) && allowMatches >= denyMatches;
        }

        /// <summary>
        /// Serves a URL from the database cache when a fresh entry exists; otherwise it fetches,
        /// compresses, stores and returns the body. If the fetch fails and any older entry exists,
        /// that stale copy is returned instead. The URL must be absolute, because NormalizeUrl
        /// parses it with Uri.
        /// </summary>
        public async Task<Response> GetCachedResponseAsync(string url, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(url))
                throw new ArgumentNullException(nameof(url));
            if (!this.MetadataCacheEnabled)
                return await this.GetDirectResponseAsync(url, cancellationToken).ConfigureAwait(false);

            // The hash ignores scheme and host, but the lookup is also scoped by ConnectorId, so
            // entries from different connectors stay separate.
            var urlHash = GetUrlHash(url);

            var match = await DB.Connectors_GetCachedResponseAsync(this.ConnectorId, urlHash).ConfigureAwait(false);
            if (match != null)
            {
                // Example with a 30-minute period: an entry populated 20 minutes ago is returned;
                // one from 45 minutes ago is refetched.
                if (match.Populated_Date >= DateTime.UtcNow.Subtract(this.MetadataCachePeriod))
                    return new CachedResponse(match.Content_Type, match.Content_Bytes!, match.Content_Length);
            }

            // The live response is fully read into a CachedResponse and then disposed, so the
            // caller never holds the HTTP connection.
            try
            {
                using var rawResponse = await this.GetDirectResponseAsync(url, cancellationToken).ConfigureAwait(false);
                return await rawResponse.AddToCacheAsync(this.ConnectorId, PrivobexLib.UTF8Encoding.GetBytes(url), urlHash).ConfigureAwait(false);
            }
            catch (Exception ex) when (match != null)
            {
                // Reached only when a cached entry exists, however old; without one, the fetch
                // exception propagates to the caller.
                this.LogWarning("Unable to GET from connector \"" + this.ConnectorName + "\"; using cached copy.", ex.ToString());
                return new CachedResponse(match.Content_Type, match.Content_Bytes!, match.Content_Length);
            }
        }

        public Task<TextReader> GetCachedTextReaderAsync(string url) => this.GetCachedTextReaderAsync(url, false, default);

        /// <summary>
        /// Decodes the body as UTF-8 whatever charset the response declares. The caller owns the
        /// returned reader and must dispose it.
        /// </summary>
        public async Task<TextReader> GetCachedTextReaderAsync(string url, bool bufferEntireResponse, CancellationToken cancellationToken = default)
        {
            var response = await this.GetCachedResponseAsync(url, cancellationToken).ConfigureAwait(false);

            if (bufferEntireResponse)
            {
                // completely buffer the resource to close out Connector.Response immediately
                using var stream = new DisposingStream(response.GetContentStream(), response);
                // A TemporaryStream becomes owned by the returned reader, so it is disposed here
                // only if copying fails.
                var buffer = new TemporaryStream();
                try
                {
                    await stream.CopyToAsync(buffer, cancellationToken).ConfigureAwait(false);
                    buffer.Position = 0;
                    return new StreamReader(buffer, PrivobexLib.UTF8Encoding);
                }
                catch
                {
                    buffer.Dispose();
                    throw;
                }
            }
            else
            {
                // buffer portions of the resource at a time with read-ahead caching
                return new StreamReader(
                    new BufferedStream(new DisposingStream(response.GetContentStream(), response), 65536),
                    PrivobexLib.UTF8Encoding
                );
            }
        }

        public static ( // NuGet didn't support ValueTuple until .NET 4.7 :|
            string? url,
            string? name
        ) GetConnectorDefaults(FeedType feedType)
        {
            return GetConnectorDefaults(FeedTypes.FromFeedType(feedType));
        }

        /// <summary>
        /// Looks up a built-in default source URL and display name by exact, case-sensitive feed
        /// type name, and returns (null, null) for names with no default. The enum overload
        /// converts first with FeedTypes.FromFeedType.
        /// </summary>
        public static ( // NuGet didn't support ValueTuple until .NET 4.7 :|
            string? url,
            string? name
        ) GetConnectorDefaults(string feedType)
        {
            switch (feedType)
            {
                case "NuGet":
                    return ("https://api.nuget.org/v3/index.json", "nuget.org");

                case "Maven":
                    return ("https://repo1.maven.org/maven2", "maven.org");

                case "Maven2":
                    return ("https://repo1.maven.org/maven2", "maven.org");

                case "Bower":
                    return ("https://registry.bower.io/packages", "bower.io");

                case "npm":
                    return ("https://registry.npmjs.org", "registry.npmjs.org");

                case "Chocolatey":
                    return ("https://chocolatey.org/api/v2", "chocolatey.org");

                case "PowerShell":
                    return ("https://www.powershellgallery.com/api/v2", "PowerShellGallery.com");

                case "RubyGems":
                    return ("https://api.rubygems.org/", "rubygems.org");

                case "PyPI":
                    return ("https://pypi.org/", "pypi.org");

                case "Helm":
                    return ("https://artifacthub.io/api/v1/", "artifacthub.io");

                case "Conda":
                    return ("https://repo.anaconda.com/pkgs/main/", "repo.anaconda.com");

                case "CRAN":
                    return ("https://cran.r-project.org/", "cran.r-project.org");

                case "Pub":
                    return ("https://pub.dev", "pub.dev");

                case "Terraform":
                    return ("https://registry.terraform.io/", "registry.terraform.io");
                case "Cargo":
                    return ("https://index.crates.io", "crates.io");
                case "Conan":
                    return ("https://center2.conan.io", "conan.io");
                case "Composer":
                    return ("https://packagist.org", "packagist.org");

                default:
                    return (null, null);
            }
        }

        /// <summary>
        /// Builds the Base64 text of "user:password" in UTF-8, or returns null if either part is
        /// empty. For example, user "u" and password "p" encode "u:p" to "dTpw".
        /// </summary>
        internal string? GetBasicAuthToken()
        {
            if (string.IsNullOrEmpty(this.UserName) || string.IsNullOrEmpty(this.Password))
                return null;

            var encoding = PrivobexLib.UTF8Encoding;

            // GetMaxByteCount covers the worst case for both strings plus the colon, so the writes
            // below cannot overrun the rented buffer.
            var buffer = ArrayPool<byte>.Shared.Rent(encoding.GetMaxByteCount(this.UserName.Length + this.Password.Length + 1));

            try
            {
                int count = encoding.GetBytes(this.UserName.AsSpan(), buffer.AsSpan());
                buffer[count++] = (byte)':';
                count += encoding.GetBytes(this.Password.AsSpan(), buffer.AsSpan(count));
                return Convert.ToBase64String(buffer.AsSpan(0, count), Base64FormattingOptions.None);
            }
            finally
            {
                // Passing true clears the buffer before it goes back to the shared pool, so the
                // credential bytes are not left behind for the next renter.
                ArrayPool<byte>.Shared.Return(buffer, true);
            }
        }
        /// <summary>
        /// Empty input yields the connector URL, and an absolute http or https URL is returned
        /// unchanged. Anything else is appended to the connector URL with exactly one slash between
        /// them.
        /// </summary>
        internal string ResolveUrl(string? url)
        {
            if (string.IsNullOrEmpty(url))
                return this.ConnectorUrl;
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return url;

            return $"{this.ConnectorUrl.AsSpan().TrimEnd('/')}/{url.AsSpan().TrimStart('/')}";
        }

        internal void BindToFeed(Feed feed) => this.feed = feed;

        /// <summary>
        /// Sets the user agent from this assembly's version and the OS, adds credentials, and tags
        /// free-edition traffic with an extra header. The work is synchronous; the Task form lets
        /// overrides do asynchronous setup.
        /// </summary>
        protected virtual Task<HttpWebRequest> CreateWebRequestAsync(string url)
        {
            var request = WebRequest.CreateHttp(url);
            request.UserAgent = $"AlreFen/{typeof(AlreFenConfig).Assembly.GetName().Version} ({Environment.OSVersion})";

            // The header is sent only when GetBasicAuthToken gives a token (a user name and a password).
            if (this.GetBasicAuthToken() is string basicAuthToken)
                request.Headers.Add(HttpRequestHeader.Authorization, "Basic " + basicAuthToken);
            else
                request.UseDefaultCredentials = true;

            if (LicensingInformation.IsFreeEditionOrInvalid)
                request.Headers.Add("X-AlreFen-Free", "1");

            // A configured timeout of 0 leaves the HttpWebRequest default in place.
            if (this.Timeout.TotalSeconds >= 1)
                request.Timeout = (int)this.Timeout.TotalMilliseconds;

            return Task.FromResult(request);
        }

        /// <summary>
        /// The caller owns the returned DirectResponse; disposing it disposes the underlying
        /// HttpWebResponse.
        /// </summary>
        protected internal virtual async Task<DirectResponse> GetDirectResponseAsync(string url, CancellationToken cancellationToken = default)
        {
            var request = await this.CreateWebRequestAsync(url).ConfigureAwait(false);
            var response = await request.GetResponseAsync(cancellationToken).ConfigureAwait(false);
            // The marker header is recorded as a licensing violation only for free or invalid
            // licenses that are not on an edge node. The response is still returned either way.
            if (!string.IsNullOrEmpty(response.Headers["X-AlreFen-NoFreeConnectors"]) && LicensingInformation.IsFreeEditionOrInvalid && !LicensingInformation.IsEdgeNode)
            {
                await this.RecordExternalLicensingViolationAsync(url).ConfigureAwait(false);
            }
            return new DirectResponse(response);
        }

        /// <summary>
        /// Joining each list with commas means the text produced here is also the key into the
        /// shared filter cache. An entry that itself contains a comma is split into two entries
        /// when it is parsed again.
        /// </summary>
        private FilterExpressions ParseFilters()
        {
            FilterExpression? allow = null;
            if (this.AllowFilters.Count > 0)
                allow = BuildFilter(string.Join(',', this.AllowFilters));

            FilterExpression? deny = null;
            if (this.DenyFilters.Count > 0)
                deny = BuildFilter(string.Join(',', this.DenyFilters));

            return new FilterExpressions(allow, deny);
        }

        /// <summary>
        /// Builds one case-insensitive regular expression that matches a whole name against any entry of a
        /// comma-separated filter list, where * stands for any text and ? for one character (as the connector filters).
        /// </summary>
        internal static System.Text.RegularExpressions.Regex BuildRegex(string filterCsv)
        {
            // Example: "a*, b?" becomes "^a.*$|^b.$"; escaping first keeps other characters such
            // as "." literal.
            var parts = filterCsv.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(p => "^" + System.Text.RegularExpressions.Regex.Escape(p).Replace(@"\*", ".*").Replace(@"\?", ".") + "$");

            return new System.Text.RegularExpressions.Regex(string.Join("|", parts), System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.Singleline);
        }

        /// <summary>
        /// Sorts each trimmed, non-empty entry into wildcard matchers, or into an exact-name set
        /// when WildcardMatcher.TryCreate rejects it. The result is memoized in the shared cache.
        /// </summary>
        private static FilterExpression BuildFilter(string filterCsv)
        {
            // A hit returns the instance already shared with other connectors; FilterExpression
            // holds a frozen set and an array that this code never changes.
            if (cachedFilters.Get(filterCsv) is FilterExpression filterExpr)
                return filterExpr;

            var exactFilters = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var wildcardFilters = new List<WildcardMatcher>();

            foreach (var part in filterCsv.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (WildcardMatcher.TryCreate(part, out var wildcard))
                    wildcardFilters.Add(wildcard);
                else
                    _ = exactFilters.Add(part);
            }

            // The frozen set keeps the case-insensitive comparison, so exact entries match names
            // regardless of case.
            filterExpr = new FilterExpression(exactFilters.ToFrozenSet(StringComparer.OrdinalIgnoreCase), [.. wildcardFilters]);
            cachedFilters.Set(filterCsv, filterExpr, new CacheItemPolicy { SlidingExpiration = new TimeSpan(0, 30, 0) });
            return filterExpr;
        }

        /// <summary>
        /// Does nothing until the connector is bound to a feed. Failures are logged and swallowed
        /// so that recording never fails the request that triggered it.
        /// </summary>
        private async Task RecordExternalLicensingViolationAsync(string url)
        {
            if (!this.FeedId.HasValue)
                return;

            try
            {
                await DB.AlreFenLicensingViolations_RecordViolationAsync(this.FeedId, AH.NullIf(this.ConnectorId, 0), GetUrlHash(url), url, null, null).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                this.LogError("Unhandled exception recording license violation: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the 32-byte SHA-256 of the UTF-8 normalized URL, used as the cache and violation
        /// key.
        /// </summary>
        private static byte[] GetUrlHash(string url)
        {
            using var hasher = HashFactory.GetSHA256();
            return hasher.ComputeHash(PrivobexLib.UTF8Encoding.GetBytes(NormalizeUrl(url)));
        }

        private static string NormalizeUrl(string url)
        {
            // we sort the query string params to make sure that different combinations of query string params will always result in the same URL when stored
            // don't care about case, guid, or whether URI is IRI.
            var uri = new Uri(url);
            var absolutePath = uri.AbsolutePath;
            var query = uri.Query?.TrimStart('?'); // query will always start with ? if there are query string params or be empty, trim the ?
            if (!string.IsNullOrEmpty(query))
            {
                //at this point we know there are some query string params so sort it
                query = string.Join("&", query.Split('&').Where(t => !string.IsNullOrEmpty(t)).OrderBy(t => t));
            }

            // Empty query pieces, such as those from "&&" or a trailing "&", were removed above,
            // so "/x?" and "/x" produce the same key.
            var normalizedUrl = absolutePath;
            if (!string.IsNullOrEmpty(query))
            {
                //if after sorting the query string params is empty, we just don't include it to have a consistant url between different inputs
                normalizedUrl += "?" + query;
            }
            return normalizedUrl;
        }

        /// <summary>
        /// Either side is null when its list is empty; IsPackageIncluded treats both null as no
        /// filtering.
        /// </summary>
        private sealed record FilterExpressions(
            FilterExpression? Allow,
            FilterExpression? Deny
        );

        private sealed record FilterExpression(
            FrozenSet<string> Specific,
            WildcardMatcher[] Wildcard
        )
        {
            /// <summary>
            /// Exact entries are checked before wildcards, so a name listed exactly always scores 2
            /// even if a wildcard would also match it.
            /// </summary>
            public int IsMatch(string value)
            {
                //2 points for exact match
                if (this.Specific.Contains(value))
                    return 2;

                foreach (var wildcard in this.Wildcard)
                {
                    if (wildcard.IsMatch(value))
                        return 1;
                }

                return 0;
            }
        }

        /// <summary>
        /// The internal constructor limits subclasses to this assembly; Dispose(bool) is the hook
        /// for releasing the underlying source.
        /// </summary>
        public abstract class Response : IDisposable
        {
            internal Response()
            {
            }

            public abstract string ContentType { get; }

            public abstract long ContentLength { get; }

            public abstract Stream GetContentStream();

            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
            }
        }

        /// <summary>
        /// Holds a gzip-compressed body. Each GetContentStream call opens a new decompressing
        /// stream over the same bytes, so the content can be read more than once. ContentLength
        /// reports the uncompressed size.
        /// </summary>
        protected internal sealed class CachedResponse : Response
        {
            private readonly byte[] compressedContent;

            public CachedResponse(string contentType, byte[] compressedContent, long uncompressedLength)
            {
                this.ContentType = contentType;
                this.compressedContent = compressedContent;
                this.ContentLength = uncompressedLength;
            }

            public override string ContentType { get; }

            public override long ContentLength { get; }

            public override Stream GetContentStream() => new GZipStream(new MemoryStream(this.compressedContent, false), CompressionMode.Decompress);
        }

        /// <summary>
        /// Wraps a live HTTP response whose body can be read only once, either through
        /// GetContentStream or through AddToCacheAsync.
        /// </summary>
        protected internal sealed class DirectResponse : Response
        {
            public DirectResponse(HttpWebResponse response)
            {
                this.HttpResponse = response;
            }

            public HttpWebResponse HttpResponse { get; }

            public override string ContentType => this.HttpResponse.ContentType!;

            public override long ContentLength => this.HttpResponse.ContentLength;

            public override Stream GetContentStream() => this.HttpResponse.GetResponseStream();

            /// <summary>
            /// Reads the whole body through gzip into memory, stores it under the given connector
            /// id and hash, and returns it as a CachedResponse. A failed database write is ignored,
            /// so the caller still gets the content.
            /// </summary>
            public async Task<CachedResponse> AddToCacheAsync(int connectorId, byte[] url, byte[] hash)
            {
                int uncompressedLength;
                byte[] compressedData;

                using (var buffer = new MemoryStream())
                {
                    // leaveOpen keeps the buffer usable after the gzip stream is disposed; the
                    // gzip stream must be disposed first so its final block is written before
                    // ToArray.
                    using (var gzip = new GZipStream(buffer, CompressionLevel.Optimal, true))
                    using (var source = new PositionStream(this.HttpResponse.GetResponseStream()))
                    {
                        await source.CopyToAsync(gzip).ConfigureAwait(false);
                        uncompressedLength = (int)source.Position;
                    }

                    // The uncompressed length is the position reached on the wrapped source after
                    // the copy, and it is stored as an int.
                    compressedData = buffer.ToArray();
                }

                try
                {
                    await DB.Connectors_UpdateCachedResponseAsync(connectorId, hash, url, this.HttpResponse.ContentType, uncompressedLength, compressedData).ConfigureAwait(false);
                }
                catch
                {
                }

                return new CachedResponse(this.HttpResponse.ContentType!, compressedData, uncompressedLength);
            }

            /// <summary>
            /// Only explicit disposal releases the HTTP response; the finalizer path touches
            /// nothing.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    this.HttpResponse.Dispose();

                base.Dispose(disposing);
            }
        }
    }
}
