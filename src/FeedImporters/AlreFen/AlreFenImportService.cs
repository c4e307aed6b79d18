/*
 * Copies packages from a remote AlreFen server's feed into a local standard package feed over
 * HTTP. The persisted settings (server URL, plus either an API key or a user name and password)
 * feed a private Client, and each public operation builds a fresh one. ValidateAsync checks the
 * settings, then the server's release number, and finally reads the feed list. ExecuteImportAsync
 * first lists the latest packages in the source feed to size the progress bar. For each package it
 * then lists the versions, downloads each one and adds it to the local feed, logging and skipping
 * per-version failures.
 */
using System.ComponentModel;
using System.Text;
using System.Text.Json;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Packages;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.AlreFen.FeedImporters.AlreFen;

[DisplayName("AlreFen")]
[Description("Connect to an instance of AlreFen to and import packages using the Packages API.")]
public sealed class AlreFenImportService : FeedImportService
{
    public override string FeedTypeName => "feed";

    /// <summary>
    /// When non-blank, Client sends this as an X-ApiKey header and ignores UserName and Password.
    /// </summary>
    [DisplayName("API Key")]
    [FieldEditMode(FieldEditMode.Password)]
    [Persistent(Encrypted = true)]
    public string? APIKey { get; set; }

    /// <summary>
    /// Used for basic authentication only when no API key is set; the exact value "api" is also
    /// labelled as an API key connection in the descriptions and log.
    /// </summary>
    [DisplayName("User name")]
    [Persistent]
    public string? UserName { get; set; }

    /// <summary>
    /// An empty password means no Authorization header is sent, even when UserName is set.
    /// </summary>
    [DisplayName("Password")]
    [FieldEditMode(FieldEditMode.Password)]
    [Persistent(Encrypted = true)]
    public string? Password { get; set; }

    [DisplayName("AlreFen server URL")]
    [PlaceholderText("e.g. https://alrefen.mycorp.local/")]
    public override string? ServiceUrl { get => base.ServiceUrl; set => base.ServiceUrl = value; }

    /// <summary>
    /// The checks run in the same order as the authType text in ExecuteImportAsync: an API key
    /// wins, then a user name, otherwise anonymous.
    /// </summary>
    public override RichDescription GetCredentialDescription()
    {
        if (!string.IsNullOrWhiteSpace(this.APIKey) || this.UserName == "api")
            return new RichDescription("Connect with an API key");
        else if (!string.IsNullOrWhiteSpace(this.UserName))
            return new RichDescription("Connect with " + this.UserName);
        else
            return new RichDescription("Connect anonymously");
    }

    public override RichDescription GetServiceDescription()
    {
        // Falls back to "unknown" when the base class cannot get a host name from ServiceUrl.
        if (!base.TryGetServiceUrlHostName(out var hostName))
            hostName = "unknown";

        return new RichDescription("AlreFen (", new Hilite(hostName), ")");
    }

    public override RichDescription GetConnectionDetailsMessage()
    {
        return new RichDescription(
            new P("Enter your AlreFen Server's host URL and API Key or Username and Password to connect to AlreFen's common packages API."),
            new Span("Note: The API Key or User requires permission to view and download packages.")
        );
    }
    /// <summary>
    /// Returns the first failure found; a success needs both network calls to complete without an
    /// exception.
    /// </summary>
    public override async ValueTask<ValidationResults> ValidateAsync(CancellationToken cancellationToken = default)
    {
        // These are null checks, not blank checks, so an empty-string UserName or Password next to
        // a key still fails here.
        if (this.APIKey != null && (this.UserName != null || this.Password != null))
            return new ValidationResults(false, "When API Key is specified, User name and Password must be left blank");

        // Checked before any request because the Client's lazy factory would otherwise throw
        // ArgumentException on first use.
        if (string.IsNullOrWhiteSpace(this.ServiceUrl))
            return new ValidationResults(false, "A Server URL is required.");

        try
        {
            // Creating the client sends nothing; the HttpClient is only built on the first
            // request.
            var client = new Client(this);

            // check version
            var version = await client.GetServerReleaseNumberAsync(cancellationToken).ConfigureAwait(false);
            // An exact, case-sensitive match on "DEV BUILD" skips the version check entirely.
            if (!version.Equals("DEV BUILD"))
            {
                // Version.TryParse needs at least major.minor: "23.0.5" passes with Major 23,
                // "22.0.10" is rejected, and a bare "23" fails to parse and is rejected too.
                if (!Version.TryParse(version, out var v) || v.Major < 23)
                    return new ValidationResults(false, $"AlreFen version {version} is not supported. The common packages API is only supported in AlreFen 2023 or later.");
            }

            // check endpoint
            var feeds = 0;
            // Enumerating the whole list forces the request and the JSON parse, so a wrong URL, a
            // rejected login or a non-array body surfaces as an exception below.
            await foreach(var feed in client.GetFeedsAsync(null, cancellationToken).ConfigureAwait(false))
            {
                feeds++;
            }

            return true;

        }
        catch(HttpRequestException ex)
        {
            // Covers non-success statuses thrown by GetStreamAsync; only the message is shown.
            return new ValidationResults(false, ex.Message);
        }
        catch (Exception ex)
        {
            // Other failures, such as JSON, data-format or URL errors, are reported with their
            // full ToString text, including the stack trace.
            return new ValidationResults(false, ex.ToString());
        }
    }

    /// <summary>
    /// A null feedType returns the names of all active feeds with a recognised type.
    /// </summary>
    public IAsyncEnumerable<string> GetFeedsNamesAsync(FeedType? feedType, CancellationToken cancellationToken = default)
    {
        var client = new Client(this);
        return client.GetFeedsNamesAsync(feedType, cancellationToken);
    }
    /// <summary>
    /// Counts by fetching and enumerating the whole latest-package list; FeedName is assumed to be
    /// set.
    /// </summary>
    public ValueTask<int> GetPackagesCountAsync(AlreFenImportOptions importOptions, CancellationToken cancellationToken)
    {
        var client = new Client(this);
        return client.GetPackagesAsync(importOptions.FeedName!, cancellationToken).CountAsync(cancellationToken);
    }

    public override async Task ExecuteImportAsync(FeedImportExecutionContext context)
    {
        // Only a standard package feed exposes AddPackageAsync, so any other destination logs an
        // error and returns without throwing.
        if (context.Feed is not IStandardPackageFeed sFeed)
        {
            LogSink.LogError(context.Log, "Feed Import requires a Standard Package Feed");
            return;
        }

        var self = this;
        // The cast throws if the context carries import options of another type.
        var importOptions = (AlreFenImportOptions)context.ImportOptions;

        var sourceFeedName = importOptions.FeedName!;

        var authType = "anonymously";
        if (!string.IsNullOrWhiteSpace(self.APIKey) || self.UserName == "api")
            authType = "with an API key";
        else if (!string.IsNullOrWhiteSpace(self.UserName))
            authType = "as " + self.UserName;


        // The plural is formed by lowercasing the package type name and appending "s".
        LogSink.LogInformation(context.Log, $"Importing {context.Feed.FeedTypeName} {context.Feed.PackageTypeName.ToLower() + "s"} from a AlreFen server at {self.ServiceUrl}");
        LogSink.LogInformation(context.Log, "Connecting " + authType);

        var count = 0;
        var client = new Client(self);

        // get versions up front to make it easier to get the total size
        var packages = await client.GetPackagesAsync(sourceFeedName, context.CancellationToken).ToListAsync();
        // The total is the number of packages, not versions, so the progress index below moves
        // once per package.
        context.SetTotalPackages(packages.Count);

        foreach (var (group, name) in packages)
        {
            // update progress
            context.SetDownloadName((string.IsNullOrWhiteSpace(group) ? string.Empty : group + "/") + name);
            // Incremented once per package, before any of its versions are fetched.
            context.IncrementDownloadIndex();
            
            // One versions request is made per package, after the full package list has been read.
            await foreach (var version in client.GetVersionsAsync(sourceFeedName, group, name, context.CancellationToken))
            {
                // A cancellation returns at once without the completion message, so the count is
                // never logged.
                if (context.CancellationToken.IsCancellationRequested)
                    return;

                context.SetDownloadName(version.GroupAndName + " " + version.PackageVersion);

                // The qualifier is appended only when it has entries.
                LogSink.LogInformation(context.Log, $"Importing {version.GroupAndName} {version.PackageVersion}{(version.Qualifier.Count > 0 ? " " + version.Qualifier : string.Empty)}...");

                // The download sits outside the try below, so an exception from it ends the whole
                // import rather than skipping one version; the using disposes the stream at the
                // end of each iteration.
                using var packageStream = await client.DownloadPackageAsync(sourceFeedName, version, context.CancellationToken);
                // A null stream is logged and the version is skipped without being counted.
                if(packageStream == null)
                {
                    LogSink.LogWarning(context.Log, $"Failed to download package");
                    continue;
                }

                // Rechecked after the download so a cancelled import does not go on to add the
                // package.
                if (context.CancellationToken.IsCancellationRequested) 
                    return;

                try
                {
                    // The identity comes from the remote purl, not from the downloaded contents,
                    // and is passed to the feed in the install context.
                    var packageId = PackageVersionId.FromPUrl(version);
                    await packageId.EnsureDatabaseIdAsync();

                    await sFeed.AddPackageAsync(packageStream, InstallPackageOptions.None,
                        new PackageInstallContext { PUrl = packageId },
                        cancellationToken: context.CancellationToken
                    );

                    // Counts versions added, although the final message calls them packages.
                    count++;
                }
                catch (PackageAlreadyExistsException)
                {
                    // Duplicates only warn, so re-running an import skips versions already present
                    // and continues.
                    LogSink.LogWarning(context.Log, $"Package {version.GroupAndName} {version.PackageVersion}{(version.Qualifier.Count > 0 ? " " + version.Qualifier : string.Empty)} already exists, skipping import.");
                }
                catch (Exception ex)
                {
                    // A cancellation thrown by AddPackageAsync also lands here and is logged as a
                    // failure; the check at the next version or after the loop then stops the
                    // import.
                    LogSink.LogError(context.Log, $"Failed to import {version.GroupAndName} {version.PackageVersion}: {ex.Message}");
                }
            }

            // Catches a cancellation that arrived during the last version of a package.
            if (context.CancellationToken.IsCancellationRequested)
                return;
        }

        LogSink.LogInformation(context.Log, $"Import complete.  Imported {count} packages");
    }

    /// <summary>
    /// Holds one HttpClient configured from the service's settings at the time of first use; each
    /// Client instance builds its own.
    /// </summary>
    private sealed class Client
    {
        /// <summary>
        /// Lazy's default thread-safe mode caches a factory exception, so after a missing
        /// ServiceUrl every later use of Value rethrows the same ArgumentException.
        /// </summary>
        private readonly Lazy<HttpClient> http;
        public Client(AlreFenImportService service)
        {
            // use lazy initialization so that the configuration doesn't get checked until the client is actually needed
            this.http = new Lazy<HttpClient>(() =>
            {
                // The settings are read when the first request is made, not when the Client is
                // constructed.
                var baseUrl = service.ServiceUrl;
                if (string.IsNullOrWhiteSpace(baseUrl))
                    throw new ArgumentException("ServiceUrl is required.");
                if (!baseUrl.EndsWith('/'))
                    baseUrl += "/";

                var http = SDK.CreateHttpClient();
                http.BaseAddress = new Uri(baseUrl);

                // An API key takes precedence; a whitespace-only key falls through to the user
                // name and password, and with neither set, requests go out anonymously.
                if (!string.IsNullOrWhiteSpace(service.APIKey))
                {
                    http.DefaultRequestHeaders.Add("X-ApiKey", service.APIKey);
                }
                else if (!string.IsNullOrWhiteSpace(service.UserName) && !string.IsNullOrEmpty(service.Password))
                {
                    // Standard basic credentials: "u" and "p" join to "u:p", whose UTF-8 bytes
                    // encode to "dTpw".
                    var userNameAndPassword = PrivobexLib.UTF8Encoding.GetBytes(service.UserName + ":" + service.Password);
                    http.DefaultRequestHeaders.Authorization = new("basic", Convert.ToBase64String(userNameAndPassword));
                }

                return http;
            });
        }

        public async Task<string> GetServerReleaseNumberAsync(CancellationToken cancellationToken = default)
        {
            // The status is not checked before the body is read.
            using var response = await this.http.Value.GetAsync("health", cancellationToken).ConfigureAwait(false);
            using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);

            // Without a body, an error status throws HttpRequestException; a success status throws
            // InvalidDataException.
            if(stream == null)
            {
                response.EnsureSuccessStatusCode();
                throw new InvalidDataException("Server did not respond with with a content body for health api.");
            }

            // A non-success response that has a body still goes on to parsing, so its failure
            // shows as a JsonException or InvalidDataException rather than as an HTTP error.
            using var json = await JsonDocument.ParseAsync(stream, default, cancellationToken).ConfigureAwait(false);

            if (json.RootElement.ValueKind != JsonValueKind.Object)
                throw new InvalidDataException("Invalid JSON: expected object.");

            // Requires a string property named releaseNumber on the root object.
            if (!json.RootElement.TryGetProperty("releaseNumber", out var releaseNumberProperty) || releaseNumberProperty.ValueKind != JsonValueKind.String)
                throw new InvalidDataException("Invalid JSON: expected versionNumber string property.");

            return releaseNumberProperty.GetString()!;
        }

        /// <summary>
        /// UTF-8 literals passed to JsonElement property lookups, which match names by exact,
        /// case-sensitive bytes.
        /// </summary>
        private static class Utf8Strings
        {
            public static ReadOnlySpan<byte> Name => "name"u8;
            public static ReadOnlySpan<byte> Group => "group"u8;
            public static ReadOnlySpan<byte> Active => "active"u8;
            public static ReadOnlySpan<byte> FeedType => "feedType"u8;
            public static ReadOnlySpan<byte> CanPublish => "canPublish"u8;
            public static ReadOnlySpan<byte> EndpointUrl => "endpointUrl"u8;
            public static ReadOnlySpan<byte> Asset => "asset"u8;
            public static ReadOnlySpan<byte> ViewReleaseUrl => "viewReleaseUrl"u8;
            public static ReadOnlySpan<byte> ViewIssuesUrl => "viewIssuesUrl"u8;
            public static ReadOnlySpan<byte> Version => "version"u8;
            public static ReadOnlySpan<byte> Url => "url"u8;
            public static ReadOnlySpan<byte> PUrl => "purl"u8;
            public static ReadOnlySpan<byte> Number => "number"u8;
            public static ReadOnlySpan<byte> Resolved => "resolved"u8;
            public static ReadOnlySpan<byte> Type => "type"u8;
            public static ReadOnlySpan<byte> V => "V"u8;
            public static ReadOnlySpan<byte> M => "M"u8;
            public static ReadOnlySpan<byte> O => "O"u8;
            public static ReadOnlySpan<byte> L => "L"u8;

            public static ReadOnlySpan<byte> Vulnerability => "vulnerability"u8;

            public static ReadOnlySpan<byte> CanView => "canView"u8;
        }

        /// <summary>
        /// BrowseUrl is always built from the base address plus "feeds/" and the escaped feed name.
        /// </summary>
        public sealed record AlreFenFeedInfo(FeedType Type, string Name, string EndpointUrl, string BrowseUrl, bool CanPublish);

        public async IAsyncEnumerable<AlreFenFeedInfo> GetFeedsAsync(FeedType? feedType, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // JsonDocument buffers the whole response; EnumerateArray then throws if the root is
            // not an array.
            using var stream = await this.http.Value.GetStreamAsync("api/management/feeds/list", cancellationToken).ConfigureAwait(false);
            using var json = await JsonDocument.ParseAsync(stream, default, cancellationToken).ConfigureAwait(false);

            foreach (var item in json.RootElement.EnumerateArray())
            {
                // A missing "active" counts as active; a non-boolean value makes GetBoolean throw.
                if (item.TryGetProperty(Utf8Strings.Active, out var activeProperty) && !activeProperty.GetBoolean())
                    continue;

                // GetProperty throws if an item has no "name", ending the enumeration.
                var name = item.GetProperty(Utf8Strings.Name).GetString()!;
       

                // Types are matched case-insensitively; names that do not parse to a FeedType are
                // skipped silently.
                if (!Enum.TryParse<FeedType>(item.GetProperty(Utf8Strings.FeedType).GetString()!, ignoreCase: true, out var type))
                    continue;

                if (feedType != null && type != feedType)
                    continue;

                var canPublish = false;
                // Only a literal JSON true enables publishing; a missing property, false or any
                // other kind leaves it false.
                if (item.TryGetProperty(Utf8Strings.CanPublish, out var canPublishProperty) && canPublishProperty.ValueKind == JsonValueKind.True)
                    canPublish = true;

                string? endpointUrl = null;
                if (item.TryGetProperty(Utf8Strings.EndpointUrl, out var endpointUrlProperty) && endpointUrlProperty.ValueKind == JsonValueKind.String)
                    endpointUrl = endpointUrlProperty.GetString();

                if(endpointUrl == null) {
                    endpointUrl = new Uri(this.http.Value.BaseAddress!, "endpoints/" + Uri.EscapeDataString(name)).ToString();
                }

                yield return new AlreFenFeedInfo(
                    type,
                    name,
                    endpointUrl,
                    new Uri(this.http.Value.BaseAddress!, "feeds/" + Uri.EscapeDataString(name)).ToString(),
                    canPublish
                );
            }
        }

        /// <summary>
        /// Applies the same filters as GetFeedsAsync and keeps only the names.
        /// </summary>
        public async IAsyncEnumerable<string> GetFeedsNamesAsync(FeedType? feedType, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            await foreach(var feed in this.GetFeedsAsync(feedType, cancellationToken))
            {
                yield return feed.Name;
            }
        }

        public async IAsyncEnumerable<(string group, string name)> GetPackagesAsync(string feed, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // The feed name is put into the path unescaped.
            using var stream = await this.http.Value.GetStreamAsync("api/packages/" + feed +"/latest", cancellationToken).ConfigureAwait(false);
            using var json = await JsonDocument.ParseAsync(stream, default, cancellationToken).ConfigureAwait(false);

            foreach (var item in json.RootElement.EnumerateArray())
            {
                var name = item.GetProperty(Utf8Strings.Name).GetString()!;

                string? group = null;
                // Group becomes null when it is missing or not a string; the ! only silences the
                // nullability warning, so callers must treat group as nullable.
                if (item.TryGetProperty(Utf8Strings.Group, out var groupProperty) && groupProperty.ValueKind == JsonValueKind.String)
                    group = groupProperty.GetString();

                yield return (group!, name);
            }
        }

        public async IAsyncEnumerable<PUrl> GetVersionsAsync(string feed, string group, string name, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // group may be null despite its declared type; the ?? sends an empty group= value
            // rather than the text "null". Feed goes into the URL unescaped; group and name are
            // escaped so that characters such as & or # do not change the query.
            using var stream = await this.http.Value.GetStreamAsync($"api/packages/{feed}/versions?group={Uri.EscapeDataString(group ?? string.Empty)}&name={Uri.EscapeDataString(name)}", cancellationToken).ConfigureAwait(false);
            using var json = await JsonDocument.ParseAsync(stream, default, cancellationToken).ConfigureAwait(false);

            // Each item must carry a string "purl", which PUrl.Parse turns into the identity used
            // for download and import.
            foreach (var item in json.RootElement.EnumerateArray())
            {
                var purlStr = item.GetProperty(Utf8Strings.PUrl).GetString()!;
                yield return PUrl.Parse(purlStr);
            }
        }

        /// <summary>
        /// The purl text is form-encoded with HttpUtility.UrlEncode, so spaces become '+'.
        /// GetStreamAsync throws on a non-success status, and the caller owns and disposes the
        /// returned stream.
        /// </summary>
        public Task<Stream> DownloadPackageAsync(string sourceFeed, PUrl purl, CancellationToken cancellationToken = default)
           => this.http.Value.GetStreamAsync($"api/packages/{sourceFeed}/download?purl={System.Web.HttpUtility.UrlEncode(purl.ToString())}", cancellationToken);

    }
}
