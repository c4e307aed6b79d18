/*
 * Reads a Pub package feed over HTTP by parsing JSON from its api/packages endpoints.
 * GetPackagesAsync fetches one package document and turns each entry of its "versions" array into
 * a RemotePackage, optionally filtered to a single version; GetPackageAsync takes the first of
 * those. SearchPackagesAsync either looks up a query as an exact package name and yields its
 * highest version, or walks the paged listing from ListLatestAsync while applying skip and
 * maxCount. DownloadPackageAsync streams from the archive URL captured when a package was parsed,
 * so it accepts only packages that this connector produced.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Privobex.IO;
using Privobex.AlreFen.Licenses;

namespace Privobex.AlreFen.Feeds.Pub;

public sealed class PubConnector : StandardCanonicalConnector<SemanticVersion2Rc1>, IStandardConnector<IPubPackage, PubConnector>
{
    /// <summary>
    /// IsPublicRepository compares the start of the connector URL with this exact string, so any
    /// other spelling of the host or scheme counts as non-public.
    /// </summary>
    public const string PubDevUrl = "https://pub.dev";

    /// <summary>
    /// Built only by TryCreate from one JSON version entry; name, version and description come from
    /// the pubspec, while publish time, archive URL and hash come from fields beside it.
    /// </summary>
    private sealed class RemotePackage(PubConnector connector, Pubspec pubspec, DateTime? published, string? archiveUrl, byte[]? sha256) : StandardRemotePackage(connector), IPubPackage
    {
        public override PackageVersionId PUrl => new(new PackageNameId(FeedType.Pub, this.Pubspec.Name), this.Pubspec.Version);
        public Pubspec Pubspec { get; } = pubspec;
        /// <summary>
        /// No size is reported, and the license declaration is always None whatever the pubspec
        /// contains.
        /// </summary>
        public long? Size => null;
        public PackageLicenseDeclaration LicenseDeclaration => new PackageLicenseDeclaration.None();
        public DateTime? Published { get; } = published;
        public string? ArchiveUrl { get; } = archiveUrl;
        public override byte[]? SHA256 { get; } = sha256;
        public override string? Summary => this.Pubspec.Description;
        public override FormattedText? Description => new(this.Pubspec.Description, TextFormat.Text);

        /// <summary>
        /// Returns false only when "pubspec" is missing or not an object; the other fields are
        /// optional and stay null when absent or of the wrong kind. For example, an entry holding
        /// only a pubspec yields a package whose download returns null.
        /// </summary>
        public static bool TryCreate(JsonElement source, PubConnector connector, [MaybeNullWhen(false)] out RemotePackage package)
        {
            package = null;

            if (!source.TryGetProperty("pubspec", out var pubspecElement) || pubspecElement.ValueKind != JsonValueKind.Object)
                return false;

            // Cloning lets the pubspec outlive the JsonDocument, which callers dispose once
            // iteration ends.
            var pubspec = new Pubspec(pubspecElement.Clone());
            DateTime? published = default;
            // An unparsable date leaves Published null rather than rejecting the entry.
            if (source.TryGetProperty("published", out var publishedElement) && publishedElement.ValueKind == JsonValueKind.String && publishedElement.TryGetDateTime(out var publishedDateTime))
                published = publishedDateTime;

            string? archiveUrl = null;
            if (source.TryGetProperty("archive_url", out var archiveUrlElement) && archiveUrlElement.ValueKind == JsonValueKind.String)
                archiveUrl = archiveUrlElement.GetString();

            byte[]? sha256 = null;
            if (source.TryGetProperty("archive_sha256", out var sha256Element) && sha256Element.ValueKind == JsonValueKind.String)
                sha256 = Convert.FromHexString(sha256Element.GetString()!);

            package = new RemotePackage(connector, pubspec, published, archiveUrl, sha256);
            return true;
        }

        /// <summary>
        /// Property lookups by name are answered entirely by the pubspec.
        /// </summary>
        public bool TryGetProperty(string name, [MaybeNullWhen(false)] out object value) => this.Pubspec.TryGetProperty(name, out value);
    }

    public PubConnector(Data.Tables.Connectors data) : base(data) { }
    public PubConnector(string url) : base(url, FeedType.Pub) { }

    public override bool IsPublicRepository => ConnectorUrl.StartsWith(PubDevUrl);

    /// <summary>
    /// The feedType argument is not read; the result is always a Pub connector for the URL.
    /// </summary>
    public static PubConnector Create(string url, FeedType feedType)
    {
        return new PubConnector(url);
    }
    public static PubConnector Create(Data.Tables.Connectors data)
    {
        return new PubConnector(data);
    }

    public async Task<Stream?> DownloadPackageAsync(IPubPackage package, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(package);
        // Only RemotePackage carries an archive URL, so every other IPubPackage implementation is
        // rejected.
        if (package is not RemotePackage remote)
        {
            throw new ArgumentException("Package is not a remote package.");
        }

        if (string.IsNullOrEmpty(remote.ArchiveUrl))
            return null;

        var response = await GetDirectResponseAsync(remote.ArchiveUrl).ConfigureAwait(false);
        // The response is not disposed here; it is handed to DisposingStream along with its
        // content stream.
        return new DisposingStream(response.GetContentStream(), response);
    }

    public async Task<IPubPackage?> GetPackageAsync(PackageVersionId purl, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(purl);
        // Yields null when the package returns 404 or none of its versions matches.
        return await this.GetPackagesAsync(purl.Name, purl.Version, cancellationToken).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
    }

    public async IAsyncEnumerable<IPubPackage> GetPackagesAsync(PackageNameId name, string? version = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(name);

        // The requested version is parsed once, and all entries are compared against it.
        PackageVersion<SemanticVersion2Rc1>? expectedVersion = !string.IsNullOrEmpty(version) ? PackageVersion<SemanticVersion2Rc1>.Parse(version) : null;

        // A null response means the package endpoint answered 404, which gives an empty sequence.
        using var response = await GetResponseAsync().ConfigureAwait(false);
        if (response is null)
            yield break;

        using var body = response.GetContentStream();
        using var doc = await JsonDocument.ParseAsync(body, default, cancellationToken).ConfigureAwait(false);
        if (doc.RootElement.TryGetProperty("versions", out var versions) && versions.ValueKind == JsonValueKind.Array)
        {
            foreach (var package in versions.EnumerateArray())
            {
                if (!RemotePackage.TryCreate(package, this, out var remote))
                    continue;
                // Comparison uses each package's parsed Version, not the raw pubspec text.
                if (expectedVersion is not null && !expectedVersion.Equals(remote.Version))
                    continue;
                yield return remote;
            }
        }


        // Only a 404 becomes null; other web errors propagate to the caller. The name is inserted
        // into the path as given.
        async Task<Response?> GetResponseAsync()
        {
            try
            {
                return await this.GetCachedResponseAsync(this.ResolveUrl($"api/packages/{name.Name}")).ConfigureAwait(false);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
            {
                return null;
            }
        }
    }

    public async IAsyncEnumerable<IPubPackage> SearchPackagesAsync(string? query = null, int? maxCount = null, int? skip = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        if (!string.IsNullOrEmpty(query))
        {
            IPubPackage? exactPackage = null;
            try
            {
                // Every version is fetched and sorted descending so that the highest one is
                // returned. Any exception, including cancellation, is swallowed and gives no
                // result.
                exactPackage = await this.GetPackagesAsync(new(FeedType.Pub, query), null, cancellationToken).OrderByDescending(p => p.Version).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
            }
            catch { }

            if (exactPackage is not null)
            {
                yield return exactPackage;
            }

            // With a query, skip and maxCount are ignored and the listing is never reached.
            yield break;
        }

        int count = 0;
        int skipped = 0;
        await foreach (var package in this.ListLatestAsync(cancellationToken).ConfigureAwait(false))
        {
            // A null skip makes this comparison false, so nothing is skipped.
            if (skipped < skip)
            {
                skipped++;
                continue;
            }

            count++;
            // The package is yielded before the limit is checked: with maxCount 0, count becomes
            // 1, 1 >= 0 breaks, and one package has still been returned.
            yield return package;

            // A null maxCount makes this comparison false, so the listing runs through every page.
            // The first skip packages are passed over before counting.
            if (count >= maxCount)
                break;
        }
    }

    private async IAsyncEnumerable<IPubPackage> ListLatestAsync([EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Later pages come from each response's next_url, which is used as given and not resolved.
        string? nextUrl = this.ResolveUrl("api/packages");
        while (!string.IsNullOrEmpty(nextUrl))
        {
            using var response = await this.GetCachedResponseAsync(nextUrl).ConfigureAwait(false);
            using var body = response.GetContentStream();
            using var doc = await JsonDocument.ParseAsync(body, default, cancellationToken).ConfigureAwait(false);
            if (doc.RootElement.TryGetProperty("packages", out var packages) && packages.ValueKind == JsonValueKind.Array)
            {
                foreach (var packageElement in packages.EnumerateArray())
                {
                    // Only each listed package's "latest" object is used, and entries that
                    // TryCreate rejects are dropped silently.
                    if (packageElement.TryGetProperty("latest", out var latest) && latest.ValueKind == JsonValueKind.Object && RemotePackage.TryCreate(latest, this, out var remote))
                    {
                        yield return remote;
                    }
                }
            }

            // Paging stops when next_url is absent, not a string, or empty.
            if (doc.RootElement.TryGetProperty("next_url", out var nextUrlE) && nextUrlE.ValueKind == JsonValueKind.String)
            {
                nextUrl = nextUrlE.GetString();
            }
            else
            {
                nextUrl = null;
            }
        }
    }
}
