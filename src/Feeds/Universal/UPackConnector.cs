/*
 * Talks to a remote universal package feed over HTTP. It builds relative query URLs for the
 * packages, versions, search and download endpoints and resolves them against the connector's
 * address. It fetches the responses, parses the JSON and produces package or version data records.
 * The explicit IStandardConnector members adapt these calls by wrapping each record in the nested
 * RemoteUniversalPackage. A not-found reply on version lookups and downloads becomes an empty
 * sequence or null, and the async enumerators keep the response and JSON document alive until
 * enumeration ends.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Privobex.IO;
using Privobex.AlreFen.Feeds.Universal.JsonModels;

namespace Privobex.AlreFen.Feeds.Universal;

/// <summary>
/// Feed connector for universal packages, exposing both raw JSON-backed queries and the generic
/// IStandardConnector surface over IUniversalPackage.
/// </summary>
public sealed class UPackConnector : StandardCanonicalConnector<SemanticVersion2>, IStandardConnector<IUniversalPackage, UPackConnector>
{
    public UPackConnector(Data.Tables.Connectors data)
        : base(data)
    {
    }
    public UPackConnector(string url)
        : base(url, FeedType.Universal)
    {
    }

    /// <summary>
    /// Static factory used through the interface; the feed type argument is ignored because this
    /// connector is always constructed as FeedType.Universal.
    /// </summary>
    static UPackConnector IStandardConnector<IUniversalPackage, UPackConnector>.Create(string url, FeedType feedType)
        => new(url);
    static UPackConnector IStandardConnector<IUniversalPackage, UPackConnector>.Create(Data.Tables.Connectors data)
        => new(data);

    /// <summary>
    /// Lists package records, optionally filtered by group and name and limited by count; for group
    /// "a", name "b", count 5 the request is "packages?group=a&amp;name=b&amp;count=5".
    /// </summary>
    public async IAsyncEnumerable<UpackPackageData> GetPackagesDataAsync(string? group, string? name, int? count, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var url = new StringBuilder("packages?");

        if (!string.IsNullOrEmpty(group))
            url.Append($"group={Uri.EscapeDataString(group)}&");
        if (!string.IsNullOrEmpty(name))
            url.Append($"name={Uri.EscapeDataString(name)}");

        if (count != null)
            url.Append($"&count={count}");

        using var response = await this.GetCachedResponseAsync(this.ResolveUrl(url.ToString()), cancellationToken).ConfigureAwait(false);
        using var content = response.GetContentStream();
        // Each record is deserialized before it is yielded, so the document only has to live until
        // the consumer finishes or disposes the enumerator, at which point the using declarations
        // release it.
        using var json = JsonDocument.Parse(content);

        // The endpoint may answer with an array of records or with a single bare object; both
        // shapes are handled so callers always get a sequence.
        if (json.RootElement.ValueKind == JsonValueKind.Array)
        {
            foreach (var element in json.RootElement.EnumerateArray())
            {
                yield return UpackPackageData.Deserialize(element);
            }
        }
        else
        {
            // sometimes gets returned as just $pkg_data
            yield return UpackPackageData.Deserialize(json.RootElement);
        }
    }
    /// <summary>
    /// Lists version records for a package; joining the parts with '&amp;' keeps separators correct
    /// for any subset, e.g. group "g", name "n" and file list give
    /// "versions?group=g&amp;name=n&amp;includeFileList=true".
    /// </summary>
    public async IAsyncEnumerable<UpackVersionData> GetVersionsDataAsync(string? group, string? name, bool includeFileList, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var queryData = new List<string>();
        if (!string.IsNullOrEmpty(group))
            queryData.Add("group=" + Uri.EscapeDataString(group));
        if (!string.IsNullOrEmpty(name))
            queryData.Add("name=" + Uri.EscapeDataString(name));
        if (includeFileList)
            queryData.Add("includeFileList=true");

        var url = "versions?" + string.Join('&', queryData);
        // Declared outside the try because C# forbids yield return inside a try block that has a
        // catch clause, so only the fetch is guarded and enumeration happens afterwards.
        Connector.Response response;
        try
        {
            response = await this.GetCachedResponseAsync(this.ResolveUrl(url), cancellationToken).ConfigureAwait(false);
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
        {
            // A 404 from the feed means the package has no versions, so the sequence ends empty;
            // any other WebException still propagates.
            yield break;
        }

        using var content = response.GetContentStream();
        using var json = JsonDocument.Parse(content);

        foreach (var element in json.RootElement.EnumerateArray())
            yield return UpackVersionData.Deserialize(element);

        // The response is not under a using declaration here, so it is disposed explicitly once
        // every element has been yielded.
        response.Dispose();
    }
    /// <summary>
    /// Fetches one version record, expecting the root to be a single object; a 404 yields null
    /// instead of an exception.
    /// </summary>
    public async Task<UpackVersionData?> GetVersionDataAsync(string? group, string? name, string? version, bool includeFileList, CancellationToken cancellationToken)
    {
        var queryData = new List<string>();
        if (!string.IsNullOrEmpty(group))
            queryData.Add("group=" + Uri.EscapeDataString(group));
        if (!string.IsNullOrEmpty(name))
            queryData.Add("name=" + Uri.EscapeDataString(name));
        if (!string.IsNullOrEmpty(version))
            queryData.Add("version=" + Uri.EscapeDataString(version));
        if (includeFileList)
            queryData.Add("includeFileList=true");

        var url = "versions?" + string.Join('&', queryData);
        try
        {
            using var response = await this.GetCachedResponseAsync(this.ResolveUrl(url.ToString()), cancellationToken).ConfigureAwait(false);
            using var content = response.GetContentStream();
            using var json = JsonDocument.Parse(content);

            return UpackVersionData.Deserialize(json.RootElement);
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
        {
            return null;
        }
    }
    /// <summary>
    /// Downloads are requested directly rather than through the response cache, with read buffering
    /// off so content streams through and decompression off so the bytes arrive exactly as served.
    /// </summary>
    public async Task<Stream?> DownloadFileAsync(string downloadUrl, CancellationToken cancellationToken)
    {
        var request = await this.CreateWebRequestAsync(this.ResolveUrl(downloadUrl.ToString())).ConfigureAwait(false);
        request.AllowReadStreamBuffering = false;
        request.AutomaticDecompression = DecompressionMethods.None;

        try
        {
            var response = await request.GetResponseAsync(cancellationToken).ConfigureAwait(false);
            // When the server reports a positive length, the stream is wrapped in PositionStream
            // with that length; otherwise the raw response stream is returned. The caller owns the
            // returned stream.
            return response.ContentLength > 0
                ? new PositionStream(response.GetResponseStream(), response.ContentLength)
                : response.GetResponseStream();
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
        {
            return null;
        }
    }
    /// <summary>
    /// Free-text search; the term is escaped and the endpoint must answer with a JSON array of
    /// package records.
    /// </summary>
    public async IAsyncEnumerable<UpackPackageData> SearchPackagesAsync(string term, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        using var response = await this.GetCachedResponseAsync(this.ResolveUrl("search?term=" + Uri.EscapeDataString(term)), cancellationToken).ConfigureAwait(false);
        using var content = response.GetContentStream();
        using var json = JsonDocument.Parse(content);

        foreach (var element in json.RootElement.EnumerateArray())
            yield return UpackPackageData.Deserialize(element);
    }
    /// <summary>
    /// Builds "download/{group}/{name}/{version}", omitting the group segment when empty; group
    /// "tools", name "app", version "1.2.0" gives "download/tools/app/1.2.0". Each segment is
    /// escaped separately, so a slash inside a value becomes %2F and cannot add a path level.
    /// </summary>
    public Task<Stream?> DownloadPackageAsync(PackageVersionId purl, CancellationToken cancellationToken)
    {
        var url = new StringBuilder("download/");
        if (!string.IsNullOrEmpty(purl.Name.Group))
        {
            url.Append(Uri.EscapeDataString(purl.Name.Group));
            url.Append('/');
        }

        url.Append(Uri.EscapeDataString(purl.Name.Name));
        url.Append('/');
        url.Append(Uri.EscapeDataString(purl.Version));

        return this.DownloadFileAsync(url.ToString(), cancellationToken);
    }

    Task<Stream?> IStandardConnector<IUniversalPackage, UPackConnector>.DownloadPackageAsync(IUniversalPackage package, CancellationToken cancellationToken)
        => this.DownloadPackageAsync(package.PUrl, cancellationToken);
    /// <summary>
    /// Looks up an exact version without a file list and wraps it; null when the feed has no such
    /// version.
    /// </summary>
    async Task<IUniversalPackage?> IStandardConnector<IUniversalPackage, UPackConnector>.GetPackageAsync(PackageVersionId purl, CancellationToken cancellationToken)
    {
        var data = await this.GetVersionDataAsync(purl.Name.Group, purl.Name.Name, purl.Version, false, cancellationToken).ConfigureAwait(false);
        if (data == null)
            return null;

        return new RemoteUniversalPackage(this, data);
    }
    /// <summary>
    /// A specific version is answered by a single lookup yielding zero or one package; without a
    /// version, every listed version of the name is wrapped in turn.
    /// </summary>
    async IAsyncEnumerable<IUniversalPackage> IStandardConnector<IUniversalPackage, UPackConnector>.GetPackagesAsync(PackageNameId name, string? version, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        if (!string.IsNullOrEmpty(version))
        {
            var data = await this.GetVersionDataAsync(name.Group, name.Name, version, false, cancellationToken).ConfigureAwait(false);
            if (data != null)
                yield return new RemoteUniversalPackage(this, data);

            yield break;
        }

        var url = new StringBuilder("versions?");
        if (!string.IsNullOrEmpty(name.Group))
            url.Append($"group={Uri.EscapeDataString(name.Group)}&");
        url.Append($"name={Uri.EscapeDataString(name.Name)}");

        using var response = await this.GetCachedResponseAsync(this.ResolveUrl(url.ToString()), cancellationToken).ConfigureAwait(false);
        using var content = response.GetContentStream();
        using var json = JsonDocument.Parse(content);

        foreach (var element in json.RootElement.EnumerateArray())
            yield return new RemoteUniversalPackage(this, UpackVersionData.Deserialize(element));
    }
    /// <summary>
    /// A null query lists packages, with maxCount passed as the count filter; a non-null query goes
    /// to the search endpoint instead, where maxCount is not applied.
    /// </summary>
    IAsyncEnumerable<IUniversalPackage> IStandardConnector<IUniversalPackage, UPackConnector>.SearchPackagesAsync(string? query, int? maxCount, int? skip, CancellationToken cancellationToken)
    {
        return (query == null
            ? this.GetPackagesDataAsync(null, null, maxCount, cancellationToken)
            : this.SearchPackagesAsync(query, cancellationToken))
            .Select(data => new RemoteUniversalPackage(this, data));
    }

    /// <summary>
    /// Package view over feed JSON. Version records supply hash, size, publish date and repackage
    /// history, while package records supply only the shared metadata and download count.
    /// </summary>
    private sealed class RemoteUniversalPackage : StandardCanonicalConnector<SemanticVersion2>.StandardRemotePackage, IUniversalPackage, IStandardCanonicalPackageMetadata
    {
        private readonly IReadOnlyCollection<RepackageHistory> repackageHistory;

        public RemoteUniversalPackage(Connector connector, UpackVersionData data)
            : base(connector)
        {
            this.UPackMetadata = data;
            // The feed's hex hash is converted to raw bytes; without one, SHA1 stays null.
            if (data.Sha1 != null)
                this.SHA1 = HexString.Parse(data.Sha1).ToByteArray();
            this.Downloads = data.Downloads;
            this.Published = data.Published;
            this.Size = data.Size;
            // Entries whose conversion returns null are filtered out; the trailing ! only silences
            // the nullability warning left after that filter.
            this.repackageHistory = data.RepackageHistory == null
                ? Array.Empty<RepackageHistory>()
                : data.RepackageHistory.Select(r => r.ToRepackageHistory())
                    .Where(r => r != null)
                    .ToList()!;
        }
        public RemoteUniversalPackage(Connector connector, UpackPackageData data)
            : base(connector)
        {
            this.UPackMetadata = data;
            this.Downloads = data.Downloads;
            this.repackageHistory = Array.Empty<RepackageHistory>();
        }

        public UPackJsonData UPackMetadata { get; }
        public override PackageVersionId PUrl => this.UPackMetadata.PUrl;
        public override byte[]? SHA1 { get; }
        public override long? Downloads { get; }
        public DateTime? Published { get; }
        public long? Size { get; }
        public override string? IconUrl => this.UPackMetadata.Icon;
        public string? Title => this.UPackMetadata.Title;
        /// <summary>
        /// Prefers the short description and falls back to the full description when it is missing.
        /// </summary>
        public override string? Summary => this.UPackMetadata.ShortDescription ?? this.UPackMetadata.Description;
        /// <summary>
        /// No dependency information is read from the feed data, so an empty collection is always
        /// reported.
        /// </summary>
        IReadOnlyCollection<BrowsablePackageDependencyGroup> IStandardCanonicalPackageMetadata.DependencyGroups => Array.Empty<BrowsablePackageDependencyGroup>();
        ValueTask<IReadOnlyCollection<RepackageHistory>> IStandardCanonicalPackageMetadata.GetRepackageHistoryAsync(CancellationToken cancellationToken)
            => new(this.repackageHistory);
    }
}
