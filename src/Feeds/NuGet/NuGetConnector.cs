/*
 * Adapts a remote NuGet-style feed to the connector interfaces. It picks between a V3 client and a
 * V2 client by whether the normalized connector URL ends in index.json. For V3 URLs it builds the
 * V3 client at once, and builds a V2 client on demand from the V2 API URL that the V3 service
 * index advertises. For other URLs only a V2 client exists. The public V3-style methods call the
 * V3 client when it is present and otherwise rebuild the answer from V2 queries, wrapping V2
 * packages as V3 models. Most result paths drop packages that IsPackageIncluded rejects, and V2
 * query failures are logged and returned as error result sets instead of being thrown.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Privobex.ExecutionEngine.Executer;
using Privobex.IO;
using Privobex.Licensing;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Feeds.NuGet.V2;
using Privobex.AlreFen.Feeds.NuGet.V3;
using NuGet;

namespace Privobex.AlreFen.Feeds.NuGet;

/// <summary>
/// Connects to remote NuGet feed.
/// </summary>
public sealed class NuGetConnector : StandardCanonicalConnector<NuGetVersion>, IV2PackageSource, IDisposable, IStandardConnector<ICanonicalNuGetPackage, NuGetConnector>
{
    /// <summary>
    /// Set only when the URL ends in index.json; the methods below test it for null to choose
    /// between the V3 path and the V2 fallback path.
    /// </summary>
    private readonly NuGetV3Client v3Client;
    /// <summary>
    /// Holds a synchronous and an asynchronous factory for the same V2 client; for a V3 feed the
    /// built value is null when the service index reports no V2 API URL.
    /// </summary>
    private readonly LazyAsync<NuGetFeedClient> v2Client;

    public const string PowerShellGalleryUrl = "https://www.powershellgallery.com/api/v2";
    public const string ChocolateyGalleryUrl = "https://chocolatey.org/api/v2";
    public const string NuGetGalleryUrl = "https://api.nuget.org/v3/index.json";

    /// <summary>
    /// FixUrlForNuGetOrg rewrites data.Connector_Url in place before the base constructor runs, so
    /// the index.json test below sees the normalized URL, and the caller's row carries it
    /// afterwards.
    /// </summary>
    public NuGetConnector(Tables.Connectors data) : base(FixUrlForNuGetOrg(data))
    {
        // StripSymbols and OmitInvaldVersions are read here, before the V2 client is built,
        // because GetV2FeedClient below is passed OmitInvaldVersions.
        var config = ConnectorConfig.FromXml(data.ConnectorConfiguration_Xml);
        this.StripSymbols = config.StripSymbols;
        this.OmitInvaldVersions = config.OmitInvalidVersions;

        if (data.Connector_Url.EndsWith("index.json", StringComparison.OrdinalIgnoreCase))
        {
            this.v3Client = new(data.Connector_Url, this);

            // Both factories first connect the V3 client and then derive the V2 client from it
            // with a 30-second timeout; the first one blocks on the same asynchronous work for
            // callers that need the value synchronously.
            this.v2Client = new(
                () => this.GetV2FeedClientFromV3ClientAsync(TimeSpan.FromSeconds(30), url => this.GetCachedTextReaderAsync(url)).GetAwaiter().GetResult(),
                () => this.GetV2FeedClientFromV3ClientAsync(TimeSpan.FromSeconds(30), url => this.GetCachedTextReaderAsync(url))
            );
        }
        else
        {
            // Building this client makes no request, so it is built eagerly, and both factories
            // hand back this one shared instance.
            var client = GetV2FeedClient(data.Connector_Url, TimeSpan.FromSeconds(30), url => this.GetCachedTextReaderAsync(url), OmitInvaldVersions);

            this.v2Client = new(
                () => client,
                () => Task.FromResult(client)
            );
        }
    }
    /// <summary>
    /// The URL is normalized once for the base call and again for local use, because the base call
    /// does not change the parameter. No configuration is read here, so StripSymbols and
    /// OmitInvaldVersions keep their default of false.
    /// </summary>
    public NuGetConnector(string url, FeedType feedType = FeedType.NuGet) : base(FixUrlForNuGetOrg(url), feedType)
    {
        url = FixUrlForNuGetOrg(url);

        if (url.EndsWith("index.json", StringComparison.OrdinalIgnoreCase))
        {
            this.v3Client = new(url, this);

            this.v2Client = new(
                () => this.GetV2FeedClientFromV3ClientAsync(TimeSpan.FromSeconds(30), url => this.GetCachedTextReaderAsync(url)).GetAwaiter().GetResult(),
                () => this.GetV2FeedClientFromV3ClientAsync(TimeSpan.FromSeconds(30), url => this.GetCachedTextReaderAsync(url))
            );
        }
        else
        {
            var client = GetV2FeedClient(url, TimeSpan.FromSeconds(30), url => this.GetCachedTextReaderAsync(url), OmitInvaldVersions);

            this.v2Client = new(
                () => client,
                () => Task.FromResult(client)
            );
        }
    }

    public bool StripSymbols { get; }
    public bool OmitInvaldVersions { get; }
    public new NuGetFeed Feed => (NuGetFeed)base.Feed;

    public override bool IsPublicRepository
    {
        // A plain substring test, so any connector URL that contains one of these host names
        // anywhere counts as public.
        get => this.ConnectorUrl.Contains("nuget.org") || this.ConnectorUrl.Contains("powershellgallery.com") || this.ConnectorUrl.Contains("chocolatey.org");
    }

    private bool IsPackageIncluded(NuGetPackageV3 package) => this.IsPackageIncluded(package.Id);
    private bool IsPackageIncluded(NuGetPackageV2 package) => this.IsPackageIncluded(package.Id);

    /// <summary>
    /// On V3 feeds the search result is filtered by package id, but TotalCount stays the server's
    /// count, so it can exceed the number of items returned.
    /// </summary>
    public async Task<ISequenceSubset<NuGetPackageV3SearchResult>> SearchV3Async(string query, int skip, int? take, bool prerelease)
    {
        if (this.v3Client != null)
        {
            var result = await this.v3Client.SearchAsync(query, skip, take, prerelease).ConfigureAwait(false);

            return new SimpleResultSet<NuGetPackageV3SearchResult>(result.Where(this.IsPackageIncluded), result.TotalCount);
        }

        // On a PowerShell V2 feed an empty query lists packages by download count instead of
        // searching, and skip and take are not applied in that case.
        var results = string.IsNullOrEmpty(query) && this.FeedType == FeedType.PowerShell
            ? await this.QueryAsync(new NuGetQueryOptions { OrderBy = "DownloadCount desc" }).ConfigureAwait(false)
            : await this.SearchAsync(
                new NuGetQueryOptions { Skip = skip, Top = take },
                query,
                string.Empty,
                prerelease
            ).ConfigureAwait(false);

        return new SimpleResultSet<NuGetPackageV3SearchResult>(
            results.Select(p => new NuGetPackageV3SearchResult(p, this, p.DownloadUrl)),
            results.TotalCount
        );
    }
    /// <summary>
    /// A 404 from the V3 metadata call yields nothing instead of failing. The V2 branch follows
    /// next links through FindPackagesByIdAsync and wraps each package as a V3 model that points at
    /// its download URL.
    /// </summary>
    public async IAsyncEnumerable<NuGetPackageV3> GetPackageMetadataV3Async(string id)
    {
        if (this.v3Client != null)
        {
            IReadOnlyCollection<NuGetPackageV3> results;
            try
            {
                results = await this.v3Client.GetPackageMetadataAsync(id).ConfigureAwait(false);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
            {
                results = [];
            }

            foreach (var package in results)
            {
                if (this.IsPackageIncluded(package))
                    yield return package;
            }
        }
        else
        {
            var response = await this.FindPackagesByIdAsync(new NuGetQueryOptions(), id).ConfigureAwait(false);
            foreach (var package in response)
            {
                if (this.IsPackageIncluded(package))
                    yield return new NuGetPackageV3(package, this, package.DownloadUrl);
            }
        }
    }
    public async IAsyncEnumerable<PackageVersion<NuGetVersion>> GetPackageVersionsV3Async(string id)
    {
        // Excluded ids end the sequence before any request is made.
        if (!this.IsPackageIncluded(id))
            yield break;

        if (this.v3Client != null)
        {
            await foreach (var r in this.v3Client.GetPackageVersionsAsync(id).ConfigureAwait(false))
                yield return r;
        }
        else
        {
            var response = await this.FindPackagesByIdAsync(new NuGetQueryOptions(), id).ConfigureAwait(false);
            foreach (var v in response.Select(p => p.Version))
            {
                yield return v;
            }
        }
    }
    /// <summary>
    /// On V2 feeds the package is found by an exact Id plus normalized-version query. The method
    /// returns null when no match exists, and also when the download fails, because
    /// GetDownloadStreamAsync returns null on any exception.
    /// </summary>
    public async Task<Stream> DownloadPackageV3Async(string id, PackageVersion<NuGetVersion> version)
    {
        if (this.v3Client != null)
        {
            return await this.v3Client.DownloadPackageAsync(id, version).ConfigureAwait(false);
        }

        var package = (await this.QueryAsync(new NuGetQueryOptions
        {
            PropertyValues =
            {
                { "Id", id },
                { "Version", version.ToNormalizedUniqueString() }
            }
        }).ConfigureAwait(false)).FirstOrDefault();

        if (package == null)
            return null;

        return await this.GetDownloadStreamAsync(package.DownloadUrl);
    }
    /// <summary>
    /// The V2 fallback downloads the whole package and reads the nuspec out of the archive. It
    /// returns null when the id is excluded, the version is not found, the stream cannot be opened,
    /// or no nuspec entry matches.
    /// </summary>
    public async Task<NuGetPackageMetadata> DownloadPackageManifestV3Async(string id, PackageVersion<NuGetVersion> version)
    {
        if (!this.IsPackageIncluded(id))
            return null;

        if (this.v3Client != null)
        {
            return await this.v3Client.DownloadPackageManifestAsync(id, version).ConfigureAwait(false);
        }

        var package = (await this.QueryAsync(new NuGetQueryOptions
        {
            PropertyValues =
            {
                { "Id", id },
                { "Version", version.ToNormalizedUniqueString() }
            }
        }).ConfigureAwait(false)).FirstOrDefault();

        if (package == null)
            return null;

        using var stream = await this.OpenPackageAsync(package).ConfigureAwait(false);
        if (stream == null)
            return null;
        using var zipArchive = new ZipArchive(stream, ZipArchiveMode.Read);
        // Only a root-level entry matches, because FullName is compared whole. The comparison
        // ignores case, so for id "My.Pkg" the name "my.pkg.nuspec" also matches an entry stored
        // as "My.Pkg.nuspec".
        var nuspecEntryName = id.ToLowerInvariant() + ".nuspec";
        foreach (var entry in zipArchive.Entries)
        {
            if (entry.FullName.Equals(nuspecEntryName, StringComparison.OrdinalIgnoreCase))
            {
                using var entryStream = entry.Open();
                return NuGetPackageMetadata.ReadFromNuspecFile(entryStream);
            }
        }

        return null;
    }
    public async Task<ISequenceSubset<string>> GetPackageIdAutocompleteResultsV3Async(string query, int skip, int? take, bool prerelease)
    {
        ISequenceSubset<string> packages;
        if (this.v3Client != null)
        {
            packages = await this.v3Client.GetPackageIdAutocompleteResultsAsync(query, skip, take, prerelease).ConfigureAwait(false);
        }
        else
        {
            var results = await this.SearchAsync(
                new NuGetQueryOptions { Skip = skip, Top = take },
                query,
                string.Empty,
                prerelease
            ).ConfigureAwait(false);

            packages = new SimpleResultSet<string>(results.Select(p => p.Id), results.TotalCount);
        }

        // The id filter runs once here for both branches. V2 results are already filtered inside
        // SearchAsync, so filtering them again changes nothing, and TotalCount remains the
        // server's unfiltered count.
        return new SimpleResultSet<string>(packages.Where(this.IsPackageIncluded), packages.TotalCount);
    }
    public async IAsyncEnumerable<PackageVersion<NuGetVersion>> GetPackageVersionsAutocompleteResultsV3Async(string id, bool prerelease)
    {
        if (!this.IsPackageIncluded(id))
            yield break;

        if (this.v3Client != null)
        {
            await foreach (var v in this.v3Client.GetPackageVersionsAutocompleteResultsAsync(id, prerelease).ConfigureAwait(false))
                yield return v;
        }
        else
        {
            var packages = await FindPackagesByIdAsync(new NuGetQueryOptions(), id).ConfigureAwait(false);
            // V2 returns every version, so prerelease versions are dropped here unless the caller
            // asked for them.
            foreach (var v in packages.Select(p => p.Version).Where(v => prerelease || !v.IsPrerelease))
                yield return v;
        }
    }
    public async Task<NuGetPackageV3CatalogEntry> GetCatalogEntryAsync(string id, PackageVersion<NuGetVersion> version)
    {
        if (!this.IsPackageIncluded(id))
            return null;

        if (this.v3Client != null)
        {
            return await this.v3Client.GetCatalogEntryAsync(id, version).ConfigureAwait(false);
        }

        var package = (await this.QueryAsync(new NuGetQueryOptions
        {
            PropertyValues =
            {
                { "Id", id },
                { "Version", version.ToNormalizedUniqueString() }
            }
        }).ConfigureAwait(false)).FirstOrDefault();

        // Builds a catalog entry from the V2 package so V2 feeds answer in the same type as the V3
        // client.
        return package != null ? new(package, this, package.DownloadUrl) : null;

    }
    /// <summary>
    /// Awaits the lazily built V2 client and runs the query. Each package is wrapped as a
    /// RemoteFeedPackage that carries this connector's id, and packages the inclusion rule rejects
    /// are dropped. Any exception, including one raised while building the client, is logged and
    /// returned inside the result object instead of being thrown.
    /// </summary>
    public async Task<IPackageQueryResults<AlreFenFeedPackageV2>> QueryAsync(NuGetQueryOptions options)
    {
        try
        {
            var filteredResults = await (await this.v2Client.ValueAsync.ConfigureAwait(false))
                .QueryAsync(UpdateFilter(options))
                .ConfigureAwait(false);

            return new CheckedQueryResults<AlreFenFeedPackageV2>(
                from p in filteredResults
                select new RemoteFeedPackage(p, this) into p
                where this.IsPackageIncluded(p)
                select p,
                filteredResults.TotalCount
            );
        }
        catch (Exception ex)
        {
            this.LogException(ex);
            return new CheckedQueryResults<AlreFenFeedPackageV2>(ex);
        }
    }
    /// <summary>
    /// Same wrapping, filtering and error handling as QueryAsync; only the V2 call differs.
    /// </summary>
    public async Task<IPackageQueryResults<AlreFenFeedPackageV2>> SearchAsync(NuGetQueryOptions options, string searchTerm, string targetFramework, bool includePrerelease)
    {
        try
        {
            var filteredResults = await (await this.v2Client.ValueAsync.ConfigureAwait(false))
                .SearchAsync(UpdateFilter(options), searchTerm, targetFramework, includePrerelease)
                .ConfigureAwait(false);

            return new CheckedQueryResults<AlreFenFeedPackageV2>(
                from p in filteredResults
                select new RemoteFeedPackage(p, this) into p
                where this.IsPackageIncluded(p)
                select p,
                filteredResults.TotalCount
            );
        }
        catch (Exception ex)
        {
            this.LogException(ex);
            return new CheckedQueryResults<AlreFenFeedPackageV2>(ex);
        }
    }
    /// <summary>
    /// Same wrapping, filtering and error handling as QueryAsync, applied to the V2 updates query.
    /// </summary>
    public async Task<IPackageQueryResults<AlreFenFeedPackageV2>> GetUpdatesAsync(NuGetQueryOptions options, string packageIds, string versions, string targetFrameworks, bool includePrerelease, bool includeAllVersions, string versionConstraints)
    {
        try
        {
            var filteredResults = await (await this.v2Client.ValueAsync.ConfigureAwait(false))
                .GetUpdatesAsync(UpdateFilter(options), packageIds, versions, targetFrameworks, includePrerelease, includeAllVersions, versionConstraints)
                .ConfigureAwait(false);

            return new CheckedQueryResults<AlreFenFeedPackageV2>(
                from p in filteredResults
                select new RemoteFeedPackage(p, this) into p
                where this.IsPackageIncluded(p)
                select p,
                filteredResults.TotalCount
            );
        }
        catch (Exception ex)
        {
            this.LogException(ex);
            return new CheckedQueryResults<AlreFenFeedPackageV2>(ex);
        }
    }
    /// <summary>
    /// The only V2 call that asks for next links to be followed, so every page of versions for the
    /// id is gathered instead of just the first page.
    /// </summary>
    public async Task<IPackageQueryResults<AlreFenFeedPackageV2>> FindPackagesByIdAsync(NuGetQueryOptions options, string id)
    {
        try
        {
            var filteredResults = await (await this.v2Client.ValueAsync.ConfigureAwait(false))
                .FindPackagesByIdAsync(UpdateFilter(options, followNextLinks: true), id)
                .ConfigureAwait(false);

            return new CheckedQueryResults<AlreFenFeedPackageV2>(
                from p in filteredResults
                select new RemoteFeedPackage(p, this) into p
                where this.IsPackageIncluded(p)
                select p,
                filteredResults.TotalCount
            );
        }
        catch (Exception ex)
        {
            this.LogException(ex);
            return new CheckedQueryResults<AlreFenFeedPackageV2>(ex);
        }
    }
    /// <summary>
    /// Uses Basic authorization only when both a user name and a password are set; otherwise the
    /// process's default credentials go with the request. The timeout comes from the connector's
    /// Timeout setting.
    /// </summary>
    public async Task<Stream> OpenPackageAsync(AlreFenFeedPackageV2 package)
    {
        ArgumentNullException.ThrowIfNull(package);

        var request = WebRequest.CreateHttp(package.DownloadUrl);
        // The user agent carries the product assembly version and the operating system string.
        request.UserAgent = $"AlreFen/{typeof(AlreFenConfig).Assembly.GetName().Version} ({Environment.OSVersion})";
        if (!string.IsNullOrEmpty(this.UserName) && this.Password != null)
            request.Headers.Add(HttpRequestHeader.Authorization, "Basic " + GetBasicAuthToken());
        else
            request.UseDefaultCredentials = true;
        request.Timeout = (int)this.Timeout.TotalMilliseconds;
        var response = await request.GetResponseAsync().ConfigureAwait(false);

        return response.GetResponseStream();
    }
    /// <summary>
    /// The V3 branch takes release notes and repository from the downloaded manifest; the V2 branch
    /// reads them from the queried package's properties. Both return null when the package cannot
    /// be found.
    /// </summary>
    public async Task<ExtendedNuGetPackageInfo> GetExtendedPackageInfoAsync(string id, PackageVersion<NuGetVersion> version)
    {
        if (this.v3Client != null)
        {
            var manifest = await this.v3Client.DownloadPackageManifestAsync(id, version).ConfigureAwait(false);
            if (manifest == null)
                return null;

            return new ExtendedNuGetPackageInfo(manifest.ReleaseNotes, manifest.Repository);
        }

        var package = (await this.QueryAsync(new NuGetQueryOptions
        {
            PropertyValues =
            {
                { "Id", id },
                { "Version", version.ToNormalizedUniqueString() }
            }
        }).ConfigureAwait(false)).FirstOrDefault();

        if (package == null)
            return null;

        return new ExtendedNuGetPackageInfo(package.ReleaseNotes, package.Repository);
    }

    /// <summary>
    /// Returns null for an empty URL and for any failure while getting the response. The
    /// DisposingStream ties the response's lifetime to the stream, so disposing the stream also
    /// releases the response.
    /// </summary>
    private async Task<Stream> GetDownloadStreamAsync(string remoteContentUrl)
    {
        if (string.IsNullOrEmpty(remoteContentUrl))
            return null;

        try
        {
            var response = await this.GetDirectResponseAsync(remoteContentUrl).ConfigureAwait(false);
            // A known length (0 or more) is exposed through PositionStream. A length of -1,
            // meaning the server sent none, yields the bare stream without a known length.
            if (response.ContentLength >= 0)
                return new PositionStream(new DisposingStream(response.GetContentStream(), response), response.ContentLength);
            else
                return new DisposingStream(response.GetContentStream(), response);
        }
        catch
        {
            return null;
        }
    }
    /// <summary>
    /// Applies to requests the base class builds through this override: gzip responses are
    /// decompressed, and connector credentials are attached as a NetworkCredential when both a user
    /// name and a password are set.
    /// </summary>
    protected override async Task<HttpWebRequest> CreateWebRequestAsync(string url)
    {
        var request = await base.CreateWebRequestAsync(url).ConfigureAwait(false);
        request.AutomaticDecompression = DecompressionMethods.GZip;
        if (!string.IsNullOrEmpty(this.UserName) && this.Password != null)
            request.Credentials = new NetworkCredential(this.UserName, this.Password);
        return request;
    }

    /// <summary>
    /// Legacy versioning is switched off, so versions are parsed with the current rules;
    /// OmitInvalidVersions is passed through from the connector setting.
    /// </summary>
    private static NuGetFeedClient GetV2FeedClient(string url, TimeSpan timeout, Func<string, Task<TextReader>> getResponseAsync, bool omitInvaldVersions) => new(url, getResponseAsync)
    {
        Timeout = timeout,
        UseLegacyVersioning = false,
        OmitInvalidVersions = omitInvaldVersions
    };
    /// <summary>
    /// Connects to the V3 service index to learn its V2 API URL. It returns null instead of a
    /// client when the index advertises no such URL.
    /// </summary>
    private async Task<NuGetFeedClient> GetV2FeedClientFromV3ClientAsync(TimeSpan timeout, Func<string, Task<TextReader>> getResponseAsync)
    {
        await this.v3Client.ConnectAsync().ConfigureAwait(false);
        return !string.IsNullOrEmpty(this.v3Client.V2ApiUrl)
            ? GetV2FeedClient(this.v3Client.V2ApiUrl, timeout, getResponseAsync, OmitInvaldVersions)
            : null;
    }
    /// <summary>
    /// Builds log details according to the exception type. Deprecated-V2 errors get a shared
    /// grouping key so they collect under one heading, and they mark the feed's configuration so
    /// that use of deprecated V2 queries is recorded.
    /// </summary>
    private void LogException(Exception exception)
    {
        string details;
        string groupingKey = null;

        if (exception is NuGetConnectorException ncex)
            details = $"Request URL: {ncex.RequestUrl}{Environment.NewLine}{Environment.NewLine}{exception.InnerException}";
        else if (exception is NuGetV2ConnectorApiDeprecatedException v2ex)
        {
            details = $"Request URL: {v2ex.RequestUrl}{Environment.NewLine}{Environment.NewLine}{v2ex.Message}{Environment.NewLine}{Environment.NewLine}{exception.InnerException}";
            groupingKey = "NuGet V2 Bad Requests";

            if (this.FeedId != null)
            {
                var dbFeed = FeedCache.GetFeed(this.FeedId.Value);
                // An empty configuration, or XML that does not deserialize to a NuGetFeedConfig,
                // falls back to a new default config.
                var config = (string.IsNullOrWhiteSpace(dbFeed.FeedConfiguration_Xml) ? null : Serialization.Persistence.DeserializeFromPersistedObjectXml(dbFeed.FeedConfiguration_Xml) as NuGetFeedConfig) ?? new NuGetFeedConfig();
                // The flag is written only once, and never when the message is hidden. Repeated
                // failures therefore do not rewrite the feed row, and the feed cache is
                // invalidated only when the stored configuration actually changed.
                if (!config.HideV2DeprecatedQueriesUsedMessage && !config.V2DeprecatedQueriesUsed)
                {
                    config.V2DeprecatedQueriesUsed = true;
                    DB.Feeds_SetFeedProperty(
                        Feed_Id: this.FeedId,
                        FeedConfiguration_Xml: Serialization.Persistence.SerializeToPersistedObjectXml(config)
                    );
                    FeedCache.Invalidate();
                }
            }
        }
        else
            details = exception.ToString();

        Privobex.Diagnostics.LogSink.Log(
            this,
            Privobex.Diagnostics.MessageLevel.Error,
            "Connector " + this.ConnectorName + " error: " + exception.Message,
            details,
            groupingKey,
            exception: exception
        );
    }
    /// <summary>
    /// Returns the caller's options unchanged unless next links are requested. In that case
    /// FollowNextLinks is set on a new options object built from them, not on the caller's
    /// instance.
    /// </summary>
    private static NuGetQueryOptions UpdateFilter(NuGetQueryOptions options, bool followNextLinks = false)
    {
        if (followNextLinks)
        {
            options = new NuGetQueryOptions(options)
            {
                FollowNextLinks = true
            };
        }

        return options;
    }
    /// <summary>
    /// Mutates the row and returns the same instance so it can be used inline in the base
    /// constructor call.
    /// </summary>
    private static Tables.Connectors FixUrlForNuGetOrg(Tables.Connectors c)
    {
        c.Connector_Url = FixUrlForNuGetOrg(c.Connector_Url);
        return c;
    }
    private static string FixUrlForNuGetOrg(string url)
    {
        try
        {
            var uri = new Uri(url);
            if (uri.Host.Equals("nuget.org", StringComparison.OrdinalIgnoreCase) || uri.Host.Equals("www.nuget.org", StringComparison.OrdinalIgnoreCase))
            {
                if (url.EndsWith("#v2"))
                {
                    return "http://nuget.org/api/v2";
                }
                else
                {
                    return NuGetGalleryUrl;
                }
            }
        }
        catch
        {
        }
        return url;
    }

    void IDisposable.Dispose()
    {
    }


    /// <summary>
    /// Parses the version from the package URL. On V3 feeds it loads all metadata for the id and
    /// picks the included entry with an equal version, treating a 404 as not found. On V2 feeds it
    /// runs an exact Id plus version query. It returns null when nothing matches.
    /// </summary>
    async Task<ICanonicalNuGetPackage> IStandardConnector<ICanonicalNuGetPackage, NuGetConnector>.GetPackageAsync(PackageVersionId purl, CancellationToken cancellationToken)
    {
        var id = purl.Name.Name;
        var v = PackageVersion<NuGetVersion>.Parse(purl.Version);

        NuGetPackageV3 package = null;
        if (this.v3Client != null)
        {
            try
            {
                var results = await this.v3Client.GetPackageMetadataAsync(id).ConfigureAwait(false);
                package = results.Where(this.IsPackageIncluded).FirstOrDefault(p => p.Version == v);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
            {
            }
        }
        else
        {
            var response = (await this.QueryAsync(new() { PropertyValues = { { "Id", id }, { "Version", v.ToNormalizedUniqueString() } } }).ConfigureAwait(false))
                .FirstOrDefault(this.IsPackageIncluded);

            if (response != null)
                package = new NuGetPackageV3(response, this, response.DownloadUrl);
        }

        return package != null ? new RemoteCanonicalPackage(package, this) : null;
    }
    /// <summary>
    /// An empty or null version returns every included version of the package; otherwise the given
    /// string is parsed and only equal versions are yielded.
    /// </summary>
    async IAsyncEnumerable<ICanonicalNuGetPackage> IStandardConnector<ICanonicalNuGetPackage, NuGetConnector>.GetPackagesAsync(PackageNameId name, string version, [global::System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        PackageVersion<NuGetVersion> v = null;
        if (!string.IsNullOrEmpty(version))
            v = PackageVersion<NuGetVersion>.Parse(version);

        await foreach (var p in this.GetPackageMetadataV3Async(name.Name).ConfigureAwait(false))
        {
            if (v != null && v != p.Version)
                continue;

            yield return new RemoteCanonicalPackage(p, this);
        }
    }
    /// <summary>
    /// Downloads from the package's remote content URL and yields null when that URL is empty or
    /// the request fails.
    /// </summary>
    Task<Stream> IStandardConnector<ICanonicalNuGetPackage, NuGetConnector>.DownloadPackageAsync(ICanonicalNuGetPackage package, CancellationToken cancellationToken)
    {
        return GetDownloadStreamAsync(package.NuGetPackage.RemoteContentUrl);
    }

    /// <summary>
    /// Always searches with prerelease included; a missing skip becomes 0, and a missing maxCount
    /// is passed on as no limit.
    /// </summary>
    async IAsyncEnumerable<ICanonicalNuGetPackage> IStandardConnector<ICanonicalNuGetPackage, NuGetConnector>.SearchPackagesAsync(string query, int? maxCount, int? skip, [global::System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var results = await this.SearchV3Async(query, skip ?? 0, maxCount, prerelease: true).ConfigureAwait(false);
        foreach (var item in results)
        {
            yield return new RemoteCanonicalPackage(item, this);
        }
    }

    /// <summary>
    /// Static factories let generic code create a connector from a URL or a stored row without
    /// calling the constructors directly.
    /// </summary>
    static NuGetConnector IStandardConnector<ICanonicalNuGetPackage, NuGetConnector>.Create(string url, FeedType feedType) => new(url, feedType);
    static NuGetConnector IStandardConnector<ICanonicalNuGetPackage, NuGetConnector>.Create(Tables.Connectors data) => new(data);

    /// <summary>
    /// Exposes a NuGetPackageV3 through the canonical package interfaces, with each member read
    /// from the wrapped package on access.
    /// </summary>
    private sealed class RemoteCanonicalPackage : StandardRemotePackage, ICanonicalNuGetPackage, IStandardCanonicalPackageMetadata
    {
        public RemoteCanonicalPackage(NuGetPackageV3 package, NuGetConnector connector) : base(connector)
        {
            this.NuGetPackage = package;
        }

        /// <summary>
        /// The package URL always uses FeedType.NuGet, whatever the feed type, together with the
        /// package id and the normalized version string.
        /// </summary>
        public override PackageVersionId PUrl => new(new(FeedType.NuGet, this.NuGetPackage.Id), this.NuGetPackage.Version.ToNormalizedUniqueString());
        public new NuGetFeed Feed => ((NuGetConnector)this.Connector).Feed;

        public NuGetPackageV3 NuGetPackage { get; }

        public override string Summary => this.NuGetPackage.Summary;
        /// <summary>
        /// Descriptions are treated as Markdown only on Chocolatey feeds; every other feed type
        /// gets plain text.
        /// </summary>
        public override FormattedText Description => new(this.NuGetPackage.Description, this.Feed.FeedType == FeedType.Chocolatey ? TextFormat.Markdown : TextFormat.Text);
        public override bool Listed => this.NuGetPackage.Listed;
        public override long? Downloads => this.NuGetPackage.Downloads;
        public override string IconUrl => this.NuGetPackage.IconUrl;
        public override string Name => this.NuGetPackage.Id;
        public override byte[] SHA512 => this.NuGetPackage.GetPackageHash(PackageHashAlgorithm.SHA512);
        public override byte[] SHA1 => this.NuGetPackage.GetPackageHash(PackageHashAlgorithm.SHA1);
        public override bool Deprecated => this.NuGetPackage.Deprecation != null;
        /// <summary>
        /// Reports only the first deprecation reason, and null when the package has no deprecation
        /// or no reasons.
        /// </summary>
        public override string DeprecationReason => this.NuGetPackage.Deprecation?.Reasons?.FirstOrDefault();

        long? IStandardCanonicalPackageMetadata.Size => this.NuGetPackage.Size;
        Licenses.PackageLicenseDeclaration IStandardCanonicalPackageMetadata.LicenseDeclaration => this.NuGetPackage.GetLicenseDeclaration();
        DateTime? IStandardCanonicalPackageMetadata.Published => this.NuGetPackage.Published;

        /// <summary>
        /// Blocks on the asynchronous property lookup; a null value counts as the property being
        /// absent.
        /// </summary>
        bool IStandardCanonicalPackageMetadata.TryGetProperty(string name, out object value)
        {
            value = this.NuGetPackage.GetPropertyAsync(name).GetAwaiter().GetResult();
            return value != null;
        }
    }

    /// <summary>
    /// A V2 package model filled from a remote package's properties, stamped with the id of the
    /// connector it came from.
    /// </summary>
    private sealed class RemoteFeedPackage : AlreFenFeedPackageV2
    {
        public RemoteFeedPackage(NuGetPackageV2 package, NuGetConnector connector) : base(GetRemoteProperties(package, connector?.ConnectorId))
        {
        }

        private static IEnumerable<NuGetPackagePropertyInfo> GetRemoteProperties(NuGetPackageV2 package, int? connectorId)
        {
            // The excluded names are removed first, so values with those names that arrive from
            // the remote feed never pass through. The connector's own id is then added when it has
            // one. A null connector, or one without an id, adds nothing.
            var properties = package.GetAllProperties()
                .Where(p => !ExcludedProperties.Contains(p.PropertyName));

            if (connectorId.HasValue)
            {
                properties = properties
                    .Concat(
                    [
                        new NuGetPackagePropertyInfo("AlreFenConnectorId", connectorId)
                    ]);
            }

            return properties;
        }

        /// <summary>
        /// Names are compared without regard to case, so a remote property spelled in any casing is
        /// still excluded.
        /// </summary>
        private static readonly FrozenSet<string> ExcludedProperties = new[] { "IsLocalPackage", "IsCached", "AlreFenConnectorId" }.ToFrozenSet(StringComparer.OrdinalIgnoreCase);
    }
}
