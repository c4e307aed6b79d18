/*
 * Reads a PyPI-style index through its simple HTML pages. A project page is fetched and its
 * anchors are parsed into file entries. Each file name is split to recover a version, and each
 * file that yields one becomes a RemotePackage wrapping the entry. GetPackagesAsync is the hub:
 * GetPackageAsync narrows its output to one version and optionally one file, SearchPackagesAsync
 * keeps only the highest version, and downloads go through DownloadPackageFromUrlAsync. A 404
 * becomes null rather than an exception in both the project lookup and the raw download.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.CompilerServices;
using Privobex.IO;
using Privobex.AlreFen.Licenses;

namespace Privobex.AlreFen.Feeds.Pypi;

/// <summary>
/// Connector to a PyPI-style package index: project names and files come from the PEP 503 simple index
/// (<c>simple/</c>, <c>simple/&lt;project&gt;/</c>); files are downloaded from the URLs it lists.
/// </summary>
public sealed class PypiConnector : StandardCanonicalConnector<PypiVersion>, IStandardConnector<IPypiPackage, PypiConnector>
{
    public const string PypiOrgUrl = "https://pypi.org";

    public PypiConnector(Data.Tables.Connectors data) : base(data) { }
    public PypiConnector(string url) : base(url, FeedType.Pypi) { }

    /// <summary>
    /// A prefix match on the connector URL, ignoring case; every other host counts as not public.
    /// </summary>
    public override bool IsPublicRepository => this.ConnectorUrl.StartsWith(PypiOrgUrl, StringComparison.OrdinalIgnoreCase);

    public static PypiConnector Create(string url, FeedType feedType) => new(url);
    public static PypiConnector Create(Data.Tables.Connectors data) => new(data);

    /// <summary>
    /// The URL of the simple index; a connector URL that already ends with "/simple" is used as it is.
    /// </summary>
    private string SimpleUrl(string? path = null)
    {
        var root = this.ConnectorUrl.TrimEnd('/');
        if (!root.EndsWith("/simple", StringComparison.OrdinalIgnoreCase))
            root += "/simple";

        return root + "/" + path;
    }

    /// <summary>
    /// Every project name listed by the simple index, as written there.
    /// </summary>
    public async IAsyncEnumerable<string> GetSimpleProjectNamesAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Both the response and its stream are disposed when the enumeration ends or is abandoned
        // early.
        using var response = await this.GetCachedResponseAsync(this.SimpleUrl(), cancellationToken).ConfigureAwait(false);
        using var stream = response.GetContentStream();
        foreach (var anchor in Pep503Parser.GetAnchors(stream))
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!string.IsNullOrWhiteSpace(anchor.Content))
                yield return anchor.Content.Trim();
        }
    }

    /// <summary>
    /// The files of one project from the simple index, or null when the index does not know the project.
    /// </summary>
    public async Task<SimplePypiProjectInfo?> GetSimpleProjectDetailAsync(string name, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);

        // The name goes through PypiFeed.NormalizeName before escaping, and the trailing slash
        // gives the project page the PEP 503 URL form.
        var url = this.SimpleUrl(Uri.EscapeDataString(PypiFeed.NormalizeName(name)) + "/");
        Response response;
        try
        {
            response = await this.GetCachedResponseAsync(url, cancellationToken).ConfigureAwait(false);
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
        {
            // Only a not-found status ends up here; every other failure propagates to the caller.
            return null;
        }

        using (response)
        {
            using var stream = response.GetContentStream();
            var files = new List<SimplePypiFileInfo>();
            // Hrefs on the page may be relative, so each is resolved against the project page URL
            // itself.
            var baseUri = new Uri(url);
            foreach (var anchor in Pep503Parser.GetAnchors(stream))
            {
                if (string.IsNullOrEmpty(anchor.Href))
                    continue;

                // The fragment carries the file hash, e.g. "#sha256=abc...".
                var href = anchor.Href;
                var hashes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // Only the first '=' splits the fragment, so "#sha256=ab=c" stores "ab=c"; a
                // fragment with an empty value adds no hash, and the fragment is cut from the URL
                // either way.
                int hashIndex = href.IndexOf('#');
                if (hashIndex >= 0)
                {
                    var fragment = href[(hashIndex + 1)..].Split('=', 2);
                    if (fragment.Length == 2 && fragment[1].Length > 0)
                        hashes[fragment[0]] = fragment[1];
                    href = href[..hashIndex];
                }

                var fileUrl = new Uri(baseUri, href).ToString();
                // The anchor text is preferred as the file name; otherwise the last path segment
                // of the resolved URL is unescaped.
                var fileName = !string.IsNullOrWhiteSpace(anchor.Content) ? anchor.Content.Trim() : Uri.UnescapeDataString(fileUrl[(fileUrl.LastIndexOf('/') + 1)..]);
                // Yank state: a missing attribute gives null, an empty attribute gives true, and a
                // non-empty one keeps its text as the reason.
                files.Add(new SimplePypiFileInfo(fileName, fileUrl, hashes, anchor.RequiresPython, null, null, anchor.Yanked is null ? null : (string.IsNullOrEmpty(anchor.Yanked) ? true : anchor.Yanked)));
            }

            return new SimplePypiProjectInfo(name, [.. files]);
        }
    }

    /// <summary>
    /// Opens a file at an absolute URL, or a URL relative to the connector; null when the server has no such file.
    /// </summary>
    public async Task<Stream?> DownloadPackageFromUrlAsync(string url)
    {
        ArgumentException.ThrowIfNullOrEmpty(url);
        try
        {
            // The response is handed to DisposingStream together with its content stream rather
            // than disposed here; the caller owns the returned stream.
            var response = await this.GetDirectResponseAsync(this.ResolveUrl(url)).ConfigureAwait(false);
            return new DisposingStream(response.GetContentStream(), response);
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
        {
            return null;
        }
    }

    public async Task<IPypiPackage?> GetPackageAsync(PackageVersionId purl, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(purl);

        // Without a file qualifier, the first file the index lists for that version is returned.
        var file = purl.Qualifier["file"];
        await foreach (var package in this.GetPackagesAsync(purl.Name, purl.Version, cancellationToken).ConfigureAwait(false))
        {
            if (file is null || string.Equals(package.FileName, file, StringComparison.OrdinalIgnoreCase))
                return package;
        }

        return null;
    }

    /// <summary>
    /// Each file of the project (optionally only those of one version) as a package; files whose name carries no
    /// version are skipped.
    /// </summary>
    public async IAsyncEnumerable<IPypiPackage> GetPackagesAsync(PackageNameId name, string? version = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(name);

        var expected = !string.IsNullOrEmpty(version) ? PackageVersion<PypiVersion>.Parse(version) : null;
        var detail = await this.GetSimpleProjectDetailAsync(name.Name, cancellationToken).ConfigureAwait(false);
        if (detail is null)
            yield break;

        foreach (var file in detail.Files)
        {
            if (!TryGetVersionFromFileName(name.Name, file.Filename, out var fileVersion))
                continue;

            var package = new RemotePackage(this, name.Name, fileVersion, file);
            if (expected is not null && !expected.Equals(package.Version))
                continue;

            yield return package;
        }
    }

    public async Task<Stream> DownloadPackageAsync(IPypiPackage package, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(package);
        if (string.IsNullOrEmpty(package.Url))
            throw new ArgumentException("Package has no download URL.");

        // A 404 surfaces to callers of this method as FileNotFoundException naming the file and
        // the connector.
        return await this.DownloadPackageFromUrlAsync(package.Url).ConfigureAwait(false)
            ?? throw new FileNotFoundException($"{package.FileName} was not found on {this.ConnectorUrl}.");
    }

    /// <summary>
    /// The simple index offers no search, so a query finds the files of the latest version of the project with
    /// exactly that name; without a query nothing is listed.
    /// </summary>
    public async IAsyncEnumerable<IPypiPackage> SearchPackagesAsync(string? query = null, int? maxCount = null, int? skip = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(query) || !PypiFeed.IsValidName(query.Trim()))
            yield break;

        List<IPypiPackage> packages;
        try
        {
            // The list is built in full inside the try because a yield cannot sit in a try block
            // that has a catch clause; any failure other than cancellation gives an empty search.
            packages = await this.GetPackagesAsync(new PackageNameId(FeedType.Pypi, query.Trim()), null, cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            yield break;
        }

        if (packages.Count == 0)
            yield break;

        // Skip and maxCount apply only to the files of the highest version. For example, with two
        // files for 1.0 and three for 2.0, skip 1 and maxCount 1 yield the second 2.0 file.
        var latest = packages.Max(p => (PackageVersion<PypiVersion>)p.Version)!;
        foreach (var package in packages.Where(p => latest.Equals(p.Version)).Skip(skip ?? 0).Take(maxCount ?? int.MaxValue))
            yield return package;
    }

    /// <summary>
    /// Wheels are named "name-version-...whl"; source distributions "name-version.tar.gz" (or .zip, .tar.bz2, .tgz),
    /// where the name part may spell the project name with '-', '_' or '.'.
    /// </summary>
    internal static bool TryGetVersionFromFileName(string projectName, string fileName, [NotNullWhen(true)] out string? version)
    {
        version = null;
        if (string.IsNullOrEmpty(fileName))
            return false;

        // Wheel: the version is the second dash-separated field, and at least five fields are
        // required; e.g. "req-2.31.0-py3-none-any.whl" gives "2.31.0".
        if (fileName.EndsWith(".whl", StringComparison.OrdinalIgnoreCase))
        {
            var parts = fileName.Split('-');
            if (parts.Length >= 5)
                version = parts[1];
            return version is not null;
        }

        string? stem = null;
        foreach (var ext in (string[])[".tar.gz", ".tar.bz2", ".tgz", ".zip", ".egg"])
        {
            if (fileName.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
            {
                stem = fileName[..^ext.Length];
                break;
            }
        }

        if (stem is null)
            return false;

        // Egg: the version is the second dash-separated field of the stem; e.g.
        // "req-1.0-py3.8.egg" gives "1.0".
        if (fileName.EndsWith(".egg", StringComparison.OrdinalIgnoreCase))
        {
            var parts = stem.Split('-');
            if (parts.Length >= 2)
                version = parts[1];
            return version is not null;
        }

        // Source distribution: leading dash segments are joined and normalized until they equal
        // the normalized project name, and the rest is the version. For example, project "foo-bar"
        // and "foo-bar-1.0.tar.gz" match at i=2, giving "1.0". For "foo-bar-.tar.gz" the version
        // is empty, so the result is false.
        var normalizedName = PypiFeed.NormalizeName(projectName);
        var segments = stem.Split('-');
        for (int i = 1; i < segments.Length; i++)
        {
            if (PypiFeed.NormalizeName(string.Join('-', segments[..i])) == normalizedName)
            {
                version = string.Join('-', segments[i..]);
                return version.Length > 0;
            }
        }

        return false;
    }

    /// <summary>
    /// Wraps one simple-index file entry as a package; the publish date, license, dependencies and
    /// description are left empty.
    /// </summary>
    private sealed class RemotePackage(PypiConnector connector, string name, string version, SimplePypiFileInfo file) : StandardRemotePackage(connector), IPypiPackage
    {
        /// <summary>
        /// The PUrl uses the normalized name, while PossiblyNonnormalizedName keeps the caller's
        /// spelling; the escaped file name as qualifier tells apart the files of one version.
        /// </summary>
        public override PackageVersionId PUrl { get; } = new(new PackageNameId(FeedType.Pypi, PypiFeed.NormalizeName(name)), version, new PUrlQualifier("file=" + Uri.EscapeDataString(file.Filename)));

        public string FileName => file.Filename;
        public string? Url => file.Url;
        public string? RequiresPython => file.RequiresPython;
        public Dictionary<string, string> Hashes => file.Hashes;
        public string PossiblyNonnormalizedName => name;
        /// <summary>
        /// Turns the parsed yank flag back into text: not yanked is null, a reason stays as is, and
        /// a bare yank (true) becomes an empty string, which Listed still treats as yanked.
        /// </summary>
        public string? Yanked => file.Yanked switch
        {
            null or false => null,
            string reason => reason,
            _ => string.Empty
        };
        public override bool Listed => this.Yanked is null;
        public override byte[]? MD5 => this.GetHash("md5");
        public override byte[]? SHA1 => this.GetHash("sha1");
        public override byte[]? SHA256 => this.GetHash("sha256");
        public override byte[]? SHA512 => this.GetHash("sha512");

        public long? Size => file.Size;
        public DateTime? Published => null;
        public PackageLicenseDeclaration LicenseDeclaration => new PackageLicenseDeclaration.None();
        public IReadOnlyCollection<BrowsablePackageDependencyGroup> DependencyGroups => [];
        public IReadOnlyList<TitledItem<FormattedText>> DisplayProperties => [];
        FormattedText IStandardCanonicalPackageMetadata.Description => new(string.Empty, TextFormat.Text);

        public bool TryGetProperty(string name, [MaybeNullWhen(false)] out object? value)
        {
            value = null;
            return false;
        }

        private byte[]? GetHash(string algorithm)
        {
            // Hashes are decoded only when the algorithm key is present (the parser's dictionary
            // ignores case) and the hex has even length; malformed hex yields null instead of an
            // exception.
            if (file.Hashes is not null && file.Hashes.TryGetValue(algorithm, out var hex) && hex.Length % 2 == 0)
            {
                try
                {
                    return Convert.FromHexString(hex);
                }
                catch (FormatException)
                {
                }
            }

            return null;
        }
    }
}
