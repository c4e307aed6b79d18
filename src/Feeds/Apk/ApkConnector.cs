/*
 * Exposes an Alpine-style APK repository as a package feed, answering every lookup from a
 * per-connector local SQLite index. Each query first opens that index, then refreshes it from the
 * repository's APKINDEX.tar.gz with a conditional request, and only then reads rows, wrapping each
 * one as a RemotePackage. The opened index belongs to the calling enumerator or task and is
 * disposed when it finishes. Package files are downloaded separately by a URL built from the
 * package name and version.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Net;
using ICSharpCode.SharpZipLib.Tar;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Licenses;

namespace Privobex.AlreFen.Feeds.Apk;

public sealed class ApkConnector : StandardCanonicalConnector<ApkVersion>, IStandardConnector<IApkPackage, ApkConnector>
{
    public ApkConnector(Connectors data) : base(data)
    {
    }
    public ApkConnector(string url) : base(url, FeedType.Apk)
    {
    }

    public async IAsyncEnumerable<IApkPackage> GetPackageAsync(string name)
    {
        // The `using` keeps the index open until enumeration ends or is abandoned, so callers
        // should finish or dispose the enumerator promptly.
        using var index = await this.GetAndUpdateIndexAsync().ConfigureAwait(false);

        foreach (var p in index.GetPackages(name))
            yield return new RemotePackage(this, p);
    }
    public async IAsyncEnumerable<IApkPackage> GetPackageAsync(string name, PackageVersion<ApkVersion> version)
    {
        using var index = await this.GetAndUpdateIndexAsync().ConfigureAwait(false);

        foreach (var p in index.GetPackages(name, version.ToString()))
            yield return new RemotePackage(this, p);
    }
    public async Task<IApkPackage?> GetPackageAsync(string name, PackageVersion<ApkVersion> version, string arch)
    {
        using var index = await this.GetAndUpdateIndexAsync().ConfigureAwait(false);

        // Returns null rather than throwing when no row matches the name, version and
        // architecture.
        return index.GetPackage(name, version.ToString(), arch) is { } p ? new RemotePackage(this, p) : null;
    }
    public async Task<IApkPackage?> GetPackageFromFileNameAsync(string arch, string fileName)
    {
        using var index = await this.GetAndUpdateIndexAsync().ConfigureAwait(false);

        return index.GetPackageFromFileName(arch, fileName) is { } p ? new RemotePackage(this, p) : null;
    }
    public async IAsyncEnumerable<IApkPackage> SearchPackagesAsync(string searchTerm, int maxResults)
    {
        using var index = await this.GetAndUpdateIndexAsync().ConfigureAwait(false);
        
        foreach (var p in index.SearchPackages(searchTerm, maxResults))
            yield return new RemotePackage(this, p);
    }
    public async Task<Stream?> DownloadPackageAsync(IApkPackage package, CancellationToken cancellationToken = default)
    {
        // The file name is escaped name, a hyphen, then escaped version; for example, name "curl"
        // with version "8.5.0-r0" becomes "curl-8.5.0-r0.apk" under the feed URL.
        var request = await this.CreateWebRequestAsync(this.ResolveUrl($"{Uri.EscapeDataString(package.Name)}-{Uri.EscapeDataString(package.Version.ToString())}.apk")).ConfigureAwait(false);
        // Buffering and decompression are turned off so the caller receives the raw archive bytes
        // as they arrive.
        request.AllowReadStreamBuffering = false;
        request.AutomaticDecompression = DecompressionMethods.None;

        try
        {
            var response = await request.GetResponseAsync(cancellationToken).ConfigureAwait(false);
            // The caller owns the returned stream and must dispose it.
            return response.GetResponseStream();
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
        {
            // A missing file gives null. Any other HTTP failure still propagates.
            return null;
        }
    }

    internal async IAsyncEnumerable<IndexedApkConnectorPackage> GetPackagesForArchAsync(string arch)
    {
        using var index = await this.GetAndUpdateIndexAsync().ConfigureAwait(false);

        foreach (var p in index.GetPackagesForArch(arch))
            yield return p;
    }

    private async Task UpdateIndexAsync(ApkConnectorIndex localIndex)
    { 
        var request = await this.CreateWebRequestAsync(this.ResolveUrl("APKINDEX.tar.gz")).ConfigureAwait(false);
        request.AllowReadStreamBuffering = false;
        request.AutomaticDecompression = DecompressionMethods.None;
        // The stored ETag is sent as If-None-Match, so an unchanged index can be answered with 304
        // and not downloaded again.
        if (!string.IsNullOrEmpty(localIndex.ETag))
            request.Headers.Add(HttpRequestHeader.IfNoneMatch, localIndex.ETag);
        if (!string.IsNullOrEmpty(localIndex.LastModified))
            request.Headers.Add(HttpRequestHeader.LastModified, localIndex.LastModified);

        try
        {
            using var response = await request.GetResponseAsync().ConfigureAwait(false);
            // Automatic decompression was disabled above, so the gzip layer is removed here before
            // the tar entries are read.
            using var content = new BufferedStream(new GZipStream(response.GetResponseStream(), CompressionMode.Decompress));
            using var tarStream = new TarInputStream(content, PrivobexLib.UTF8Encoding);
            
            // Only the first entry named APKINDEX is applied. If the archive has no such entry,
            // the local index stays as it was.
            while (tarStream.GetNextEntry() is { } entry)
            {
                if (entry.Name == "APKINDEX")
                {
                    // The new ETag and Last-Modified values are stored together with the parsed
                    // entries, so the next refresh can be conditional.
                    localIndex.Update(ApkIndexReader.Read(tarStream), response.Headers[HttpResponseHeader.ETag], response.Headers[HttpResponseHeader.LastModified]);
                    break;
                }
            }
        }
        catch(WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotModified }) 
        {
            // nothing to do
        }
    }

    private ApkConnectorIndex GetIndex()
    {
        // Each connector gets its own folder, for example "C5" for connector id 5, so indexes from
        // different feeds never mix.
        var repoPath = Path.Combine(AlreFenConfig.Storage.ApkPackagesLibrary, $"C{this.ConnectorId}", "index.sqlite3");
        return ApkConnectorIndex.Open(repoPath, this);
    }
    /// <summary>
    /// On success the caller takes ownership of the returned index. On any failure, including a
    /// failed refresh, the index is disposed here before the exception is rethrown.
    /// </summary>
    private async Task<ApkConnectorIndex> GetAndUpdateIndexAsync()
    {
        var index = this.GetIndex();
        try
        {
            await this.UpdateIndexAsync(index).ConfigureAwait(false);

            return index;
        }
        catch
        {
            index.Dispose();
            throw;
        }
    }

    public static new ApkConnector Create(string url, FeedType feedType) => new ApkConnector(url);
    public static new ApkConnector Create(Connectors data) => new ApkConnector(data);
    public Task<IApkPackage?> GetPackageAsync(PackageVersionId purl, CancellationToken cancellationToken = default)
        => this.GetPackageAsync(purl.Name.Name, PackageVersion<ApkVersion>.Parse(purl.Version), purl.Qualifier["arch"] ?? "noarch");
    public IAsyncEnumerable<IApkPackage> GetPackagesAsync(PackageNameId name, string? version = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(name);

        // A null or empty version lists every version of the name. Otherwise the version string is
        // parsed and only matching rows are returned.
        return string.IsNullOrEmpty(version) 
            ? this.GetPackageAsync(name.Name)
            : this.GetPackageAsync(name.Name, PackageVersion<ApkVersion>.Parse(version));
    }
    public IAsyncEnumerable<IApkPackage> SearchPackagesAsync(string? query = null, int? maxCount = null, int? skip = null, CancellationToken cancellationToken = default)
        => this.SearchPackagesAsync(query, maxCount ?? int.MaxValue);

    private sealed class RemotePackage(ApkConnector connector, IndexedApkConnectorPackage p) : StandardRemotePackage(connector), IApkPackage, IStandardCanonicalPackageMetadata
    {
        public override PackageVersion Version { get; } = p.Version;
        /// <summary>
        /// The arch qualifier is included only when the row has an architecture, and it is escaped;
        /// for example, "x86_64" becomes "arch=x86_64".
        /// </summary>
        public override PackageVersionId PUrl { get; } = new(new(FeedType.Apk, p.Name), p.Version.ToString(), !string.IsNullOrEmpty(p.Arch) ? "arch=" + Uri.EscapeDataString(p.Arch) : null);
        public PkgInfo Manifest { get; } = PkgInfo.LoadFromIndex(p.PkgInfo);
        /// <summary>
        /// ETag and Checksum both read the index's "C" field, and an empty value becomes null.
        /// </summary>
        public string? ETag => AH.NullIf((string)this.Manifest["C"], string.Empty);
        /// <summary>
        /// Size is null when the "S" field is missing or not a number.
        /// </summary>
        public long? Size => long.TryParse((string)this.Manifest["S"], out var s) ? s : null;
        public PackageLicenseDeclaration? LicenseDeclaration => this.Manifest.LicenseDeclaration;
        /// <summary>
        /// builddate is read as whole seconds after the Unix epoch; for example, 60 gives one
        /// minute past the epoch. A value that does not parse gives null.
        /// </summary>
        public DateTime? Published => long.TryParse((string)this.Manifest["builddate"], out var d) ? DateTime.UnixEpoch.Add(new TimeSpan(d * TimeSpan.TicksPerSecond)) : null;
        public string? Checksum => AH.NullIf((string)this.Manifest["C"], string.Empty);

        public bool TryGetProperty(string name, [MaybeNullWhen(false)] out object value) => this.Manifest.TryGetProperty(name, out value);
    }
}
