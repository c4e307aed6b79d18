/*
 * Talks to a remote Conan feed over its v2 REST paths and exposes recipes, revisions, files and
 * packages through the generic `IStandardConnector` contract. A package lookup sends a HEAD
 * request and builds a `RemotePackage` from the size, last-modified and checksum headers. A
 * download hands the response body to the caller. The listing and search methods build a
 * `v2/conans/...` URL with `ResolveUrl` and fetch it through `GetCachedResponseAsync`. Most of
 * them treat 404 as an empty result and parse the JSON body. The license lookup chains three
 * steps: latest recipe revision, then `conanfile.py` download, then manifest parsing. Listing
 * packages by name and free-text package search through the interface return nothing.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Xml.Linq;
using Privobex.Data;
using Privobex.IO;
using Privobex.Licensing;
using Privobex.Licensing.Licenses;
using Privobex.Packaging;
using Privobex.Packaging.Conan;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Licenses;
using Privobex.Security;

namespace Privobex.AlreFen.Feeds.Conan;

/// <summary>
/// Connections to remote Conan feeds.
/// </summary>
public sealed class ConanConnector : StandardCanonicalConnector<ConanVersion>, IStandardConnector<IConanPackage, ConanConnector>
{
    /// <summary>
    /// Conan Center Repository (available to public only)
    /// </summary>
    public const string ConanCenterUrl = "https://center2.conan.io";

    /// <summary>
    /// Initializes a new instance of the <see cref="ConanConnector"/> class.
    /// </summary>
    /// <param name="data">An <see cref="Privobex.AlreFen.Data.Tables.Connectors"/> object containing settings for the connector.</param>
    public ConanConnector(Privobex.AlreFen.Data.Tables.Connectors data)
        : base(data)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConanConnector"/> class.
    /// </summary>
    /// <param name="url">The URL of the remote feed.</param>
    public ConanConnector(string url)
        : base(url, FeedType.Conan)
    {
    }

    /// <inheritdoc />
    public override bool IsPublicRepository => ConnectorUrl.StartsWith(ConanCenterUrl);

    /// <summary>
    /// Only a 404 answer turns into null; any other `WebException` propagates to the caller. The
    /// response is passed to `DisposingStream` together with its content stream, so it is not
    /// disposed in this method.
    /// </summary>
    async Task<Stream?> IStandardConnector<IConanPackage, ConanConnector>.DownloadPackageAsync(IConanPackage package, CancellationToken cancellationToken)
    {
        Connector.DirectResponse? response = null;
        try
        {
            response = await this.GetDirectResponseAsync(this.ResolveUrl(package.DownloadUrl), cancellationToken).ConfigureAwait(false);
            return new DisposingStream(response.GetContentStream(), response);
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
        {
            return null;
        }
    }

    /// <summary>
    /// Every exception is swallowed and turned into null, including network failures and malformed
    /// checksum headers. Callers therefore cannot tell a missing package from a failed lookup.
    /// </summary>
    async Task<IConanPackage?> IStandardConnector<IConanPackage, ConanConnector>.GetPackageAsync(PackageVersionId purl, CancellationToken cancellationToken)
    {
        try
        {
            var request = await this.CreateWebRequestAsync(this.ResolveUrl(IConanPackage.GetRelativeDownloadUrl(purl))).ConfigureAwait(false);
            // HEAD asks only for headers, so the package body is not transferred just to read its
            // metadata.
            request.Method = "HEAD";

            using var response = await request.GetResponseAsync(cancellationToken).ConfigureAwait(false);
            // `ContentLength` reports -1 when the server sends no length. `NullIf(-1)` maps that
            // to null, so a response without Content-Length gives a size of null rather than -1.
            var size = response.ContentLength.NullIf(-1);
            var lastModified = default(DateTime?);
            // `LastModified` is read only when the header is actually present; otherwise the
            // published time stays null. It is stored in UTC.
            if (response.Headers[HttpRequestHeader.LastModified] != null)
                lastModified = response.LastModified.ToUniversalTime();

            // Decodes a hex checksum header into bytes; a missing or empty header gives null. A
            // header that is not valid hex makes `FromHexString` throw, and the outer catch then
            // returns null for the whole package.
            static byte[]? GetChecksum(string header, HttpWebResponse response)
            {
                var checksum = response.Headers[header];
                return !string.IsNullOrEmpty(checksum) ? Convert.FromHexString(checksum) : null;
            }

            // Each of the four `X-Checksum-*` headers is optional and read independently, so any
            // subset of the hashes may end up null.
            var md5 = GetChecksum("X-Checksum-Md5", response);
            var sha1 = GetChecksum("X-Checksum-Sha1", response);
            var sha256 = GetChecksum("X-Checksum-Sha256", response);
            var sha512 = GetChecksum("X-Checksum-Sha512", response);

            // The package keeps a reference to this connector and carries only header-derived
            // metadata, not contents.
            return new RemotePackage(purl, size, lastModified, md5, sha1, sha256, sha512, this);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Yields an empty sequence regardless of name or version; callers get no error, just no
    /// results.
    /// </summary>
    IAsyncEnumerable<IConanPackage> IStandardConnector<IConanPackage, ConanConnector>.GetPackagesAsync(PackageNameId name, string version, CancellationToken cancellationToken)
    {
        // Conan API is not designed for this, return empty
        return AsyncEnumerable.Empty<IConanPackage>();
    }

    IAsyncEnumerable<IConanPackage> IStandardConnector<IConanPackage, ConanConnector>.SearchPackagesAsync(string? query, int? maxCount, int? skip, CancellationToken cancellationToken)
    {
        // Conan API is not designed for this, return empty
        return AsyncEnumerable.Empty<IConanPackage>();
    }

    /// <summary>
    /// Enumerate over the specified package's revisions
    /// </summary>
    public async IAsyncEnumerable<ConanRevision> ListPackageRevisionsAsync(ConanPackageId id, string recipeRev, string packageId, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Path segments are, in order, the recipe revision, the package id, then the package's
        // revision list.
        var url = this.ResolveUrl($"v2/conans/{id:U}/revisions/{recipeRev}/packages/{packageId}/revisions");

        // A 404 ends the sequence with no items; other HTTP errors still surface as exceptions
        // during enumeration.
        var response = await this.GetCachedResponseWith404Async(url, cancellationToken).ConfigureAwait(false);
        if (response is null)
            yield break;

        // The response and stream stay open while items are yielded. They are released when
        // enumeration finishes or the enumerator is disposed.
        using (response)
        await using (var stream = response.GetContentStream())
        {
            // Revisions are yielded in the order the server's JSON lists them.
            var d = await JsonSerializer.DeserializeAsync(stream, ConanJsonContext.Default.ConanRevisionListResponse, cancellationToken).ConfigureAwait(false);
            foreach (var r in d!.Revisions)
                yield return r;
        }
    }

    /// <summary>
    /// Get's the latest revision for a specified package revision
    /// </summary>
    public async Task<ConanRevision?> GetLatestPackageRevisionAsync(ConanPackageId id, string recipeRev, string packageId, CancellationToken cancellationToken)
    {
        var url = this.ResolveUrl($"v2/conans/{id:U}/revisions/{recipeRev}/packages/{packageId}/latest");

        // This goes straight to `GetCachedResponseAsync` instead of the 404-tolerant helper, so an
        // unknown package or revision raises an exception rather than returning null.
        var response = await this.GetCachedResponseAsync(url, cancellationToken).ConfigureAwait(false);
        using (response)
        await using (var stream = response.GetContentStream())
        {
            return await JsonSerializer.DeserializeAsync(stream, ConanJsonContext.Default.ConanRevision, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Get's the latest revision for a specified package
    /// </summary>
    public async Task<ConanRevision?> GetLatestRecipeRevisionAsync(ConanPackageId id, CancellationToken cancellationToken)
    {
        // As with the package variant, a 404 here surfaces as a `WebException`.
        // `GetPackageLicenseAsync` relies on its own catch to absorb that.
        var url = this.ResolveUrl($"v2/conans/{id:U}/latest");

        var response = await this.GetCachedResponseAsync(url, cancellationToken).ConfigureAwait(false);
        using (response)
        await using (var stream = response.GetContentStream())
        {
            return await JsonSerializer.DeserializeAsync(stream, ConanJsonContext.Default.ConanRevision, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Enumerate over the specified recipe's revisions
    /// </summary>
    public async IAsyncEnumerable<ConanRevision> ListRecipeRevisionsAsync(ConanPackageId id, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var url = this.ResolveUrl($"v2/conans/{id:U}/revisions");

        // A recipe unknown to the feed yields an empty sequence instead of throwing.
        var response = await this.GetCachedResponseWith404Async(url, cancellationToken).ConfigureAwait(false);
        if (response is null)
            yield break;

        using (response)
        await using (var stream = response.GetContentStream())
        {
            var d = await JsonSerializer.DeserializeAsync(stream, ConanJsonContext.Default.ConanRevisionListResponse, cancellationToken).ConfigureAwait(false);
            foreach (var r in d!.Revisions)
                yield return r;
        }
    }

    /// <summary>
    /// Enumerate over the file contents of the specified recipe and revision
    /// </summary>
    public async IAsyncEnumerable<string> ListRecipeFilesAsync(ConanPackageId id, string recipeRev, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Lists the files of one recipe revision; the revision string is inserted into the path
        // unescaped.
        var url = this.ResolveUrl($"v2/conans/{id:U}/revisions/{recipeRev}/files");

        var response = await this.GetCachedResponseWith404Async(url, cancellationToken).ConfigureAwait(false);
        if (response is null)
            yield break;

        using (response)
        await using (var stream = response.GetContentStream())
        using (var doc = await JsonDocument.ParseAsync(stream, default, cancellationToken).ConfigureAwait(false))
        {
            // Expects a "files" object whose property names are the file names; the property
            // values are ignored. If "files" is absent or not an object, nothing is yielded.
            if (doc.RootElement.TryGetProperty("files", out var filesElement) && filesElement.ValueKind == JsonValueKind.Object)
            {
                foreach (var p in filesElement.EnumerateObject())
                {
                    yield return p.Name;
                }
            }
        }
    }

    /// <summary>
    /// Enumerate over the file contents of the specified package and revisions
    /// </summary>
    public async IAsyncEnumerable<string> ListPackageFilesAsync(ConanPackageId id, string recipeRev, string packageId, string packageRev, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Needs all four coordinates: recipe revision, package id and package revision locate one
        // concrete binary package's file list.
        var url = this.ResolveUrl($"v2/conans/{id:U}/revisions/{recipeRev}/packages/{packageId}/revisions/{packageRev}/files");

        var response = await this.GetCachedResponseWith404Async(url, cancellationToken).ConfigureAwait(false);
        if (response is null)
            yield break;

        using (response)
        await using (var stream = response.GetContentStream())
        using (var doc = await JsonDocument.ParseAsync(stream, default, cancellationToken).ConfigureAwait(false))
        {
            // Same shape as the recipe file listing: only the names of the "files" object's
            // properties are returned.
            if (doc.RootElement.TryGetProperty("files", out var filesElement) && filesElement.ValueKind == JsonValueKind.Object)
            {
                foreach (var p in filesElement.EnumerateObject())
                {
                    yield return p.Name;
                }
            }
        }
    }


    /// <summary>
    /// Enumerate over metadata about the recipe in the remote feed, presented as key-values pairs
    /// </summary>
    public async IAsyncEnumerable<KeyValuePair<string, JsonElement>> GetRecipeSearchAsync(ConanPackageId id, string recipeRev, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Each top-level property of the search response is yielded as a name/value pair, without
        // interpreting the values.
        var url = this.ResolveUrl($"v2/conans/{id:U}/revisions/{recipeRev}/search");

        var response = await this.GetCachedResponseWith404Async(url, cancellationToken).ConfigureAwait(false);
        if (response is null)
            yield break;

        using (response)
        await using (var stream = response.GetContentStream())
        using (var doc = await JsonDocument.ParseAsync(stream, default, cancellationToken).ConfigureAwait(false))
        {
            if (doc.RootElement.ValueKind == JsonValueKind.Object)
            {
                foreach (var p in doc.RootElement.EnumerateObject())
                {
                    // `Clone` detaches the element from the `JsonDocument`, which is disposed when
                    // the using block ends. Without it, the returned values would become invalid
                    // once enumeration completes.
                    yield return new(p.Name, p.Value.Clone());
                }
            }
        }
    }

    /// <summary>
    /// Search for recipes in the remote feed (only works in public Conan Center Repo)
    /// </summary>
    public async IAsyncEnumerable<ConanPackageId> SearchRecipesAsync(string? query, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // A null query becomes an empty `q=` parameter. `EscapeDataString` percent-encodes the
        // text, so "zlib/1" is sent as "zlib%2F1".
        var url = this.ResolveUrl("v2/conans/search?q=" + Uri.EscapeDataString(query ?? string.Empty));

        var response = await this.GetCachedResponseWith404Async(url, cancellationToken).ConfigureAwait(false);
        if (response is null)
            yield break;

        using (response)
        await using (var stream = response.GetContentStream())
        using (var doc = await JsonDocument.ParseAsync(stream, default, cancellationToken).ConfigureAwait(false))
        {
            // Results are read only when the root is an object holding a "results" array; any
            // other shape yields nothing.
            if (doc.RootElement.ValueKind == JsonValueKind.Object 
                && doc.RootElement.TryGetProperty("results", out var resultsElement) && resultsElement.ValueKind == JsonValueKind.Array)
            {
                foreach (var p in resultsElement.EnumerateArray())
                {
                    ConanPackageId? pId = null;
                    try
                    {
                        // Each result's text is parsed as a package id. An entry that fails to
                        // parse is skipped silently instead of aborting the whole search.
                        pId = ConanPackageId.Parse(p.ToString());
                    }
                    catch {}
                    if (pId is not null)
                        yield return pId;
                }
            }
        }
    }

    /// <summary>
    /// Gets the license declared by the latest revision of the specified recipe in the remote feed
    /// </summary>
    public async Task<PackageLicenseDeclaration?> GetPackageLicenseAsync(ConanPackageId id, CancellationToken cancellationToken = default)
    {
        // Any failure along the way — no revision, missing file, download or parse error — yields
        // null.
        try
        {
            // The license is taken from the latest recipe revision only; older revisions are not
            // consulted.
            var rev = await this.GetLatestRecipeRevisionAsync(id, cancellationToken).ConfigureAwait(false);
            if (rev is null)
                return null;

            var url = this.ResolveUrl($"v2/conans/{id:U}/revisions/{rev.Revision}/files/conanfile.py");

            using var response = await this.GetDirectResponseAsync(url, cancellationToken).ConfigureAwait(false);
            using var stream = response.GetContentStream();
            using var temp = new TemporaryStream();
            // The body is copied into a `TemporaryStream` so it can be rewound to position 0
            // before parsing. The response stream itself is read only once.
            await stream.CopyToAsync(temp, cancellationToken);
            temp.Position = 0;

            // The install context's PUrl is built from the id, the resolved revision and the file
            // name. Only the first item of the parse result, the manifest, is used.
            var manifest = ConanPackageManifest.ReadAndParseMetadataFromPackage(temp, new PackageInstallContext { PUrl = ConanFeed.CreatePUrl(id, rev.Revision, "conanfile.py") });
            return manifest.Item1.LicenseDeclaration;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// `feedType` is ignored; both factories always produce a Conan connector, from a URL or from
    /// stored connector settings.
    /// </summary>
    static ConanConnector IStandardConnector<IConanPackage, ConanConnector>.Create(string url, FeedType feedType) => new ConanConnector(url);
    static ConanConnector IStandardConnector<IConanPackage, ConanConnector>.Create(Privobex.AlreFen.Data.Tables.Connectors data) => new ConanConnector(data);

    /// <summary>
    /// Converts only a 404 into null so listing methods can end quietly; every other failure still
    /// throws.
    /// </summary>
    private async Task<Connector.Response?> GetCachedResponseWith404Async(string url, CancellationToken cancellationToken)
    {
        try
        {
            return await this.GetCachedResponseAsync(url, cancellationToken).ConfigureAwait(false);
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
        {
            return null;
        }
    }

    /// <summary>
    /// Package obtained from the remote feed
    /// </summary>
    private sealed class RemotePackage(PackageVersionId purl, long? size, DateTime? lastModified, byte[]? md5, byte[]? sha1, byte[]? sha256, byte[]? sha512, ConanConnector connector) : StandardCanonicalConnector<ConanVersion>.StandardRemotePackage(connector), IConanPackage, IStandardCanonicalPackageMetadata
    {
        /// <summary>
        /// Metadata captured from one HEAD response; nothing is fetched again when these properties
        /// are read.
        /// </summary>
        public override PackageVersionId PUrl { get; } = purl;

        public override byte[]? MD5 { get; } = md5;
        public override byte[]? SHA1 { get; } = sha1;
        public override byte[]? SHA256 { get; } = sha256;
        public override byte[]? SHA512 { get; } = sha512;

        long? IStandardCanonicalPackageMetadata.Size { get; } = size;
        /// <summary>
        /// Always reports no license. The declared license is available separately through
        /// `GetPackageLicenseAsync`, which reads `conanfile.py`.
        /// </summary>
        PackageLicenseDeclaration IStandardCanonicalPackageMetadata.LicenseDeclaration => new PackageLicenseDeclaration.None();
        DateTime? IStandardCanonicalPackageMetadata.Published { get; } = lastModified;
        /// <summary>
        /// No extra named properties are offered; every lookup returns false with a null value.
        /// </summary>
        bool IStandardCanonicalPackageMetadata.TryGetProperty(string name, [MaybeNullWhen(false)] out object? value)
        {
            value = null;
            return false;
        }
    }
}
