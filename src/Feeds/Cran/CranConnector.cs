/*
 * Connects to a CRAN-style repository and keeps a locally cached index of the PACKAGES.gz file
 * found under each repository path. Lookups, listings and searches are answered from that index.
 * Each query first refreshes the index: the public UpdateIndexAsync takes an exclusive lock, makes
 * sure the requested path is tracked, then refreshes each tracked path with a conditional HTTP
 * request built from the stored ETag and Last-Modified values. Downloaded files are decompressed,
 * split into control-style stanzas and written to the index. Results are wrapped in RemotePackage
 * objects, which derive file names and download URLs from path, name, version and extension.
 */
using System.Collections.Generic;
using System.IO.Compression;
using System.Net;
using System.Runtime.CompilerServices;
using Privobex.IO;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Debian2;
using Privobex.AlreFen.Packages;

namespace Privobex.AlreFen.Feeds.Cran;

public sealed class CranConnector : StandardCanonicalConnector<CranVersion>, IStandardConnector<ICranPackage, CranConnector>, ILocalIndexFileConnector
{
    public const string RProjectUrl = "https://cran.r-project.org/";

    public CranConnector(Connectors data)
        : base(data)
    {
    }

    public CranConnector(string url)
        : base(url, FeedType.Cran)
    {
    }

    /// <summary>
    /// Minimum age before a path is fetched again. A configured CondaMinCachePeriod, counted in
    /// minutes, takes precedence. Without one, public repositories wait 60 minutes and others 10.
    /// </summary>
    public TimeSpan MinUpdateTime => this.Config.CondaMinCachePeriod != null
        ? TimeSpan.FromMinutes(this.Config.CondaMinCachePeriod.Value)
        : TimeSpan.FromMinutes(this.IsPublicRepository ? 60 : 10);

    public override bool SupportsMetadataCaching => false;

    static CranConnector IStandardConnector<ICranPackage, CranConnector>.Create(string url, FeedType feedType) => new CranConnector(url);
    static CranConnector IStandardConnector<ICranPackage, CranConnector>.Create(Connectors data) => new CranConnector(data);

    /// <summary>
    /// Returns without doing anything if another holder has the index lock.
    /// </summary>
    public async Task UpdateIndexAsync(string path, CancellationToken cancellationToken = default)
    {
        using var index = this.GetIndex();
        if (!index.RequestExclusiveLock($"Updating indexes from {this.ConnectorUrl}"))
            return;

        // The requested path is inserted at the front, so it is refreshed first and tracked for
        // every later refresh.
        var paths = index.GetPaths().ToList();
        if (!paths.Any(p => p.Path == path))
            paths.Insert(0, new CranIndexPath(path));

        foreach (var p in paths)
        {
            cancellationToken.ThrowIfCancellationRequested();
            index.UpdateStatus($"Updating {p.Path} index");
            await this.UpdateIndexAsync(index, p);
        }

        index.ReleaseExclusiveLock(true);
    }

    /// <summary>
    /// Refreshes one path. It skips the fetch when the last fetch is younger than MinUpdateTime.
    /// For example, a private repository with no configured period, fetched 5 minutes ago, is
    /// skipped because 5 is less than 10.
    /// </summary>
    async Task UpdateIndexAsync(IndexedCranIndex index, CranIndexPath path)
    {
        if (path.Fetched != null && (DateTime.UtcNow - path.Fetched.Value) < this.MinUpdateTime)
            return;

        if (!index.RequestExclusiveLock($"Updating {path.Path} index..."))
            return;

        // Buffering is turned off so the response can be decompressed and parsed as it arrives
        // rather than held whole in memory.
        var request = await this.CreateWebRequestAsync(this.ResolveUrl($"{path.Path}/PACKAGES.gz")).ConfigureAwait(false);
        request.AllowReadStreamBuffering = false;
        // Sends the stored validators so the server can answer 304 when PACKAGES.gz is unchanged.
        if (!string.IsNullOrEmpty(path.ETag))
            request.Headers[HttpRequestHeader.IfNoneMatch] = path.ETag;
        if (path.Modified != null)
            request.IfModifiedSince = path.Modified.Value;

        // A 304 or 404 comes back as a normal response here instead of an exception.
        using var response = await GetResponseWith304Or404Async(request).ConfigureAwait(false);
        // Unchanged on the server: only the fetch date is recorded, and the stored ETag and
        // Modified values stay as they were.
        if (response.StatusCode == HttpStatusCode.NotModified)
        {
            index.SetLastFetchDate(path.Path);
            return;
        }

        var etag = response.Headers["ETag"];
        // Modified is set only when the header is present. HttpWebResponse.LastModified falls back
        // to the current time when the header is missing, which would store a false validator.
        DateTime? modified = string.IsNullOrEmpty(response.Headers[HttpRequestHeader.LastModified])
            ? null
            : response.LastModified.ToUniversalTime();

        path = path with { ETag = etag, Modified = modified };

        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            // A missing PACKAGES.gz empties this path's stanzas but still saves the new
            // validators.
            index.Update(Array.Empty<CranPackageStanza>(), path);
        }
        else
        {
            using var stream = response.GetResponseStream();
            using var gzip = new GZipStream(stream, CompressionMode.Decompress);
            // GetStanzas is lazy, so the response and gzip streams must stay open until Update has
            // consumed every stanza.
            index.Update(GetStanzas(gzip), path);
        }

        index.SetLastFetchDate(path.Path);

        // Blocks lacking either a Package or a Version field are dropped rather than indexed.
        static IEnumerable<CranPackageStanza> GetStanzas(Stream stream)
        {
            foreach (var block in DebianControlHelper.GetStanzas(stream, 131072))
            {
                if (DebianControlHelper.TryFindField(block.Span, DebianControlHelper.PackageField, out var name)
                    && DebianControlHelper.TryFindField(block.Span, DebianControlHelper.VersionField, out var version))
                {
                    yield return new CranPackageStanza(name, PackageVersion<CranVersion>.Parse(version), block);
                }
            }
        }
    }

    /// <summary>
    /// Refreshes first, then yields the stored stanzas for that path. The index stays open until
    /// enumeration ends.
    /// </summary>
    public async IAsyncEnumerable<CranPackageStanza> GetPackageIndexAsync(string path)
    {
        await this.UpdateIndexAsync(path);

        using var index = this.GetIndex();
        foreach (var p in index.GetStanzas(path))
            yield return p;
    }

    private IndexedCranIndex GetIndex()
        => CachedIndexFileMan.OpenIndexFile<CranConnector, IndexedCranIndex>(this);

    /// <summary>
    /// Any status other than 404 or 304 still throws as a WebException.
    /// </summary>
    private static async Task<HttpWebResponse> GetResponseWith304Or404Async(HttpWebRequest request)
    {
        try
        {
            var response = await request.GetResponseAsync().ConfigureAwait(false);
            return (HttpWebResponse)response;
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound or HttpStatusCode.NotModified } r)
        {
            return r;
        }
    }

    /// <summary>
    /// Requests path/name_version.extension, for example src/contrib/foo_1.0.tar.gz. Decompression
    /// is disabled so the archive bytes arrive unchanged. The result is null when the server
    /// returns 404.
    /// </summary>
    public async Task<Stream> DownloadPackageAsync(ICranPackage package, CancellationToken cancellationToken)
    {
        var request = await this.CreateWebRequestAsync(this.ResolveUrl($"{package.Path}/{package.Name}_{package.Version}.{package.Extension}")).ConfigureAwait(false);
        request.AutomaticDecompression = DecompressionMethods.None;

        try
        {
            var response = await request.GetResponseAsync().ConfigureAwait(false);
            // Wrapped together with the Content-Length reported by the server.
            return new PositionStream(response.GetResponseStream(), response.ContentLength);
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
        {
            return null;
        }
    }

    async Task<ICranPackage> IStandardConnector<ICranPackage, CranConnector>.GetPackageAsync(PackageVersionId purl, CancellationToken cancellationToken)
    {
        // Path and extension come from the purl qualifiers, with src/contrib and tar.gz passed as
        // fallbacks.
        var path = AH.CoalesceString(purl.Qualifier["path"], "src/contrib");
        var ext = AH.CoalesceString(purl.Qualifier["ext"], "tar.gz");

        await this.UpdateIndexAsync(path, cancellationToken);
        using var index = this.GetIndex();
        // The result is null when no stanza matches this path, name and version.
        if (index.GetStanza(path, purl.Name.Name, purl.Version) is CranPackageStanza stanza)
        {
            var data = DebianControlHelper.Read(stanza.Control);
            return new RemotePackage(this, data, path, ext);
        }

        return null;
    }

    public async IAsyncEnumerable<ICranPackage> GetPackagesAsync(PackageNameId name, string version = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The src/contrib refresh also refreshes every other tracked path, because the public
        // UpdateIndexAsync loops over all of them.
        await this.UpdateIndexAsync("src/contrib", cancellationToken);
        using var index = this.GetIndex();
        foreach (var (path, stanza) in index.GetAllStanzas(name.Name, AH.NullIf(version, string.Empty)))
        {
            var data = DebianControlHelper.Read(stanza.Control);
            // Indexed stanzas record no file extension, so one is inferred from the path.
            yield return new RemotePackage(this, data, path, GetBestGuessExtension(path));
        }
    }

    /// <summary>
    /// Matches only "/windows/" or "/macos/" with a slash on both sides. For example,
    /// bin/windows/contrib/4.3 gives zip, while a path that begins with windows/ falls through to
    /// tar.gz.
    /// </summary>
    private static string GetBestGuessExtension(string path)
    {
        if (path.Contains("/windows/"))
            return "zip";
        else if (path.Contains("/macos/"))
            return "tgz";
        else
            return "tar.gz";
    }

    async IAsyncEnumerable<ICranPackage> IStandardConnector<ICranPackage, CranConnector>.SearchPackagesAsync(string query, int? maxCount, int? skip, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await this.UpdateIndexAsync("src/contrib", cancellationToken);
        using var index = this.GetIndex();
        foreach (var s in index.SearchStanzas(query, maxCount, skip))
        {
            var data = DebianControlHelper.Read(s.Control);
            // Search results use RemotePackage's default path and extension, whatever path the
            // stanza came from.
            yield return new RemotePackage(this, data);
        }
    }

    Task ILocalIndexFileConnector.UpdateIndexAsync(CancellationToken cancellationToken) => this.UpdateIndexAsync("src/contrib", cancellationToken);

    /// <summary>
    /// Wraps the parsed control fields of one stanza. The manifest built from them supplies the
    /// purl, the license and any extra properties.
    /// </summary>
    private sealed class RemotePackage : StandardRemotePackage, ICranPackage, IStandardCanonicalPackageMetadata
    {
        public RemotePackage(CranConnector connector, Dictionary<string, string> data, string path = "src/contrib", string extension = "tar.gz")
            : base(connector)
        {
            this.Path = path;
            this.Extension = extension;
            this.Manifest = new CranPackageManifest(data, path, extension);
            this.Data = data;
        }

        public string Path { get; }
        public string Extension { get; }
        public long? Size => null;
        public CranPackageManifest Manifest { get; }
        public Licenses.PackageLicenseDeclaration LicenseDeclaration => this.Manifest.LicenseDeclaration;
        public DateTime? Published => null;

        /// <summary>
        /// Equals the last segment of DownloadUrl.
        /// </summary>
        public string FileName => $"{this.Name}_{this.Version}.{this.Extension}";
        public string DownloadUrl => $"{this.Path}/{this.Name}_{this.Version}.{this.Extension}";
        public Dictionary<string, string> Data { get; }
        public override PackageVersionId PUrl => this.Manifest.PUrl;
        /// <summary>
        /// Summary comes from the Title field. Description comes from the Description field as
        /// plain text and is null when that field is absent.
        /// </summary>
        public override string Summary => this.Data.GetValueOrDefault("Title");
        public override FormattedText Description => this.Data.TryGetValue("Description", out var p) ? new FormattedText(p, TextFormat.Text) : null;
        public bool TryGetProperty(string name, [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out object value) => this.Manifest.TryGetProperty(name, out value);
    }
}
