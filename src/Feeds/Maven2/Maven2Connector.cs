/*
 * Connects the feed system to a Maven 2 repository by combining three sources. It fetches files
 * over HTTP from the repository: artifacts and POM files, maven-metadata.xml, hash files and HTML
 * directory listings. It also reads a per-connector SQLite index of artifacts kept on local
 * storage, and for qualified package ids it reuses POM data the local feed has already parsed. The
 * IStandardConnector lookups try these sources in turn and fall back to the next when one has
 * nothing; the last resort is a HEAD request that only proves a file exists. HTTP 404 responses
 * become null or empty results, while other failures propagate, except in directory listing and
 * POM parsing, which swallow them. Each result is wrapped in one of three private package types,
 * chosen by whether a POM file, an index row or only a package id backs it.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Privobex.IO;
using Privobex.AlreFen.Licenses;
using System.Data.SQLite;
using System.Runtime.CompilerServices;

#nullable enable

namespace Privobex.AlreFen.Feeds.Maven2;

/// <summary>
/// Canonical connector over Maven2Version values; the static factory interface lets generic code
/// build it from a URL or from a stored connector row.
/// </summary>
public sealed class Maven2Connector : StandardCanonicalConnector<Maven2Version>, IStandardConnector<IMaven2Artifact, Maven2Connector>
{
    /// <summary>
    /// IsPublicRepository is a prefix test against this address, so any path beneath it also counts
    /// as public.
    /// </summary>
    public const string MavenCentralUrl = "https://repo1.maven.org/maven2";

    public Maven2Connector(Data.Tables.Connectors data) : base(data) { }
    public Maven2Connector(string url) : base(url, FeedType.Maven2) { }

    /// <summary>
    /// Null when the base feed is missing or is not a Maven2Feed; GetPackageAsync then skips its
    /// local-feed lookup.
    /// </summary>
    private Maven2Feed? Feed => base.Feed as Maven2Feed;

    public override bool IsPublicRepository => this.ConnectorUrl.StartsWith(MavenCentralUrl);

    /// <summary>
    /// Slashes are trimmed from both ends of the fragment, so "org/foo/" and "/org/foo" both
    /// request org/foo/maven-metadata.xml; a 404 gives null.
    /// </summary>
    public async Task<XDocument?> GetMetadataXmlAsync(string pathFragment, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(pathFragment);

        try
        {
            using var response = await this.GetCachedTextReaderAsync(this.ResolveUrl($"{pathFragment.Trim('/')}/maven-metadata.xml")).ConfigureAwait(false);
            // The token is passed only to the XML load; the fetch call above takes none.
            return await XDocument.LoadAsync(response, LoadOptions.None, cancellationToken).ConfigureAwait(false);
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
        {
            return null;
        }
    }
    /// <summary>
    /// The extension is appended directly to the artifact URL, so it must carry its own leading
    /// dot. For example, ".sha1" requests the artifact path followed by .sha1. Returns the body
    /// text as-is, or null on 404.
    /// </summary>
    public async Task<string?> GetHashFileAsync(PackageVersionId purl, string hashExtension, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(purl);
        ArgumentException.ThrowIfNullOrWhiteSpace(hashExtension);

        // Request creation is awaited outside the try, so its failures propagate rather than
        // becoming null.
        var request = await CreateWebRequestAsync(this.ResolveUrl(IMaven2Artifact.GetUrlFromPurl(purl)) + hashExtension).ConfigureAwait(false);

        try
        {
            using var response = await request.GetResponseAsync(cancellationToken).ConfigureAwait(false);
            using var reader = new StreamReader(response.GetResponseStream());

            return await reader.ReadToEndAsync(cancellationToken);
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
        {
            return null;
        }
    }
    /// <summary>
    /// Downloads the unqualified id's artifact and parses it as a POM. Download errors other than
    /// 404 propagate, while a 404 or any parse failure gives null.
    /// </summary>
    public async Task<PomFile?> GetPomFileAsync(PackageVersionId purl, CancellationToken cancellationToken = default)
    {
        using var stream = await this.DownloadArtifactAsync(purl.WithoutQualifier(), cancellationToken).ConfigureAwait(false);
        if (stream == null)
            return null;

        try
        {
            // The stream is disposed when this method returns, so the parse has to finish inside
            // the constructor.
            return new PomFile(stream, purl);
        }
        catch
        {
            // Every exception becomes null, so callers cannot tell a malformed POM from a missing
            // one.
            return null;
        }
    } 
    public async Task<IReadOnlyList<string>> GetVersionsFromMetadataXmlAsync(PackageNameId name, CancellationToken cancellationToken = default)
    {
        // Group dots become slashes, e.g. org.apache.commons plus commons-lang3 gives
        // org/apache/commons/commons-lang3. With no group, null + '/' + name gives "/name", and
        // the trim in GetMetadataXmlAsync reduces it to "name".
        var xml = await this.GetMetadataXmlAsync(name.Group?.Replace('.', '/') + '/' + name.Name, cancellationToken).ConfigureAwait(false);
        // Takes every element named version at any depth, in document order and without
        // deduplication; a 404 or a rootless document gives an empty list.
        return xml?.Root == null ? [] : [.. xml.Descendants("version").Select(el => el.Value)];
    }
    /// <summary>
    /// Returns the raw response stream, which the caller owns and must dispose; null only on 404.
    /// </summary>
    public async Task<Stream?> DownloadArtifactAsync(PackageVersionId purl, CancellationToken cancellationToken)
    {
        var request = await this.CreateWebRequestAsync(this.ResolveUrl(IMaven2Artifact.GetUrlFromPurl(purl))).ConfigureAwait(false);
        // Streams the body instead of buffering the whole artifact in memory.
        request.AllowReadStreamBuffering = false;
        request.AutomaticDecompression = DecompressionMethods.None; // this causes problems with resuming downloads

        try
        {
            var response = await request.GetResponseAsync(cancellationToken).ConfigureAwait(false);
            return response.GetResponseStream();
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
        {
            return null;
        }
    }
    /// <summary>
    /// Fetches the version folder's HTML listing and scrapes its links into package ids. Any
    /// failure while fetching or reading gives an empty sequence.
    /// </summary>
    public async Task<IEnumerable<PackageVersionId>> ListFilesFromHtmlDirectoryListingAsync(PackageVersionId purl, CancellationToken cancellationToken)
    {
        string html = string.Empty;
        // Assigned before the try so the local function that reads it sees a definitely assigned
        // value.
        string listingUrl = this.ConnectorUrl;
        
        try
        {
            PackageNameId name = purl.Name;
            // When the version parses as Maven2Version, the folder name comes from
            // GetUnresolvedSnapshot; if either step yields null, the raw version string is used.
            string version = PackageVersion<Maven2Version>.Parse(purl.Version)?.ParsedVersion?.GetUnresolvedSnapshot() ?? purl.Version;

            // URL format is: groupId artifactId version filename
            string url = $"{name.Group?.Replace(".", "/")}/{name.Name}/{version}/";

            // For example, group com.example, name lib and version 1.0 give com/example/lib/1.0/
            // resolved against the connector URL.
            listingUrl = this.ResolveUrl(url);
            using var response = await this.GetCachedResponseAsync(listingUrl).ConfigureAwait(false);
            using var stream = response.GetContentStream();
            using var reader = new StreamReader(stream, PrivobexLib.UTF8Encoding);
            html = await reader.ReadToEndAsync(cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            return [];
        }

        // this function doesn't meaningfully allocate anything; so it can be inlined safely
        return Impl(html);

        // An iterator, so the regex runs only as the caller enumerates the result.
        IEnumerable<PackageVersionId> Impl(string html)
        {
            if (string.IsNullOrWhiteSpace(html))
                yield break;

            // common URL format is: groupId artifactId version filename
            var fileUrlPattern = new Regex(@"<a\s+[^>]*?href=""(?<url>.+)"".*>(?<file>[^""]*)</a>", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture);
            foreach (Match match in fileUrlPattern.Matches(html).Cast<Match>())
            {
                string file = match.Groups["file"].Value;
                string url = match.Groups["url"].Value;
                // Skips the parent-directory link.
                if (file.Equals("../"))
                    continue;

                // not all files in a maven repository are actually artifacts; a link relative to the listing
                // (as Maven Central's) is resolved, and the path under the connector URL is parsed
                var path = new ParsedMavenPath(new Uri(new Uri(listingUrl), url).AbsoluteUri[this.ConnectorUrl.TrimEnd('/').Length..]);
                // Hash sidecar files and paths that do not parse into a package id are dropped, so
                // an artifact's checksums do not show up as separate entries.
                if (path.HashExtension == null && path.TryGetPUrl(out var purl))
                    yield return purl;
            }
        }
    }

    /// <summary>
    /// The feed-type argument is ignored because the URL constructor always passes Maven2.
    /// </summary>
    static Maven2Connector IStandardConnector<IMaven2Artifact, Maven2Connector>.Create(string url, FeedType _) => new(url);
    static Maven2Connector IStandardConnector<IMaven2Artifact, Maven2Connector>.Create(Data.Tables.Connectors data) => new(data);

    /// <summary>
    /// Uses the package's own id, qualifier included, so a typed id downloads that specific file.
    /// </summary>
    Task<Stream?> IStandardConnector<IMaven2Artifact, Maven2Connector>.DownloadPackageAsync(IMaven2Artifact package, CancellationToken cancellationToken)
    {
        return this.DownloadArtifactAsync(package.PUrl, cancellationToken);
    }

    /// <summary>
    /// Unqualified ids resolve only through the POM. Qualified ids try the local feed's parsed POM,
    /// then the SQLite index, then a HEAD request.
    /// </summary>
    async Task<IMaven2Artifact?> IStandardConnector<IMaven2Artifact, Maven2Connector>.GetPackageAsync(PackageVersionId purl, CancellationToken cancellationToken)
    {
        // A missing or unparsable POM returns null here without trying the index or HEAD.
        if (purl.Qualifier.IsEmpty)
        {
            // no qualifier, parse actual pom file (this connector doesn't support any qualifiers)
            var pom = await this.GetPomFileAsync(purl, cancellationToken).ConfigureAwait(false);
            return pom == null ? null : new PomBasedRemotePackage(this, purl, pom);
        }

        // see if our local feed has the base package; if it does, it may have pre-parsed Pom-file metadata
        if (this.Feed != null)
        {
            var basePackage = await this.Feed.GetPackageAsync(purl.WithoutQualifier(), includeConnectors: false, cancellationToken);
            if (basePackage?.PomFile != null)
            {
                return new PomBasedRemotePackage(this, purl, basePackage.PomFile);
            }
        }

        // Needs an exact id match, qualifier included, so the qualifier must take the
        // type=<escaped subPath> form that IndexedArtifact builds. FirstOrDefault ends the
        // enumeration early, which disposes the reader and connection.
        var artifact = Index_GetArtifacts(purl.Name.Group ?? string.Empty, purl.Name.Name, purl.Version).FirstOrDefault(a => a.PUrl == purl);
        if (artifact != null)
            return artifact;

        // just see if we can find it, but we don't have any more information
        try
        {
            var request = await this.CreateWebRequestAsync(this.ResolveUrl(IMaven2Artifact.GetUrlFromPurl(purl))).ConfigureAwait(false);
            // HEAD proves existence without downloading the body; any successful response gives a
            // package with no metadata.
            request.Method = "HEAD";

            using var response = await request.GetResponseAsync(cancellationToken).ConfigureAwait(false);
            return new InferredRemotePackage(this, purl);
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
        {
            return null;
        }
    }
    /// <summary>
    /// Without a version, yields the index's releases and then metadata versions not yet seen. With
    /// a version, yields the POM-based package and then every indexed file of that version.
    /// </summary>
    async IAsyncEnumerable<IMaven2Artifact> IStandardConnector<IMaven2Artifact, Maven2Connector>.GetPackagesAsync(PackageNameId name, string? version, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(name);

        if (string.IsNullOrEmpty(version))
        {
            // One set spans both passes, so a version yielded from the index is not repeated from
            // maven-metadata.xml.
            var seen = new HashSet<PackageVersion>();

            foreach (var a in this.Index_GetArtifactReleases(name.Group ?? string.Empty, name.Name))
            {
                // The release query already returns one row per version; adding here mainly
                // records versions for the metadata pass.
                if (!(seen.Add(a.Version)))
                    continue;

                yield return a;
            }

            // attempt to find versions
            var versions = await this.GetVersionsFromMetadataXmlAsync(name, cancellationToken).ConfigureAwait(false);
            foreach (var v in versions)
            {
                if (!seen.Add(PackageVersion<Maven2Version>.Parse(v)))
                    continue;

                // Versions known only from metadata get inferred packages with no size, date, POM
                // or license.
                yield return new InferredRemotePackage(this, new PackageVersionId(name, v));
            }
        }
        else
        {
            // there can be multiple files (jars, war, pom, etc) per package version
            var purl = new PackageVersionId(name, version);

            // The id has no qualifier, so this fetches the base artifact.
            Stream? html = await this.DownloadArtifactAsync(purl, cancellationToken).ConfigureAwait(false);
            
            // The stream stays open across the yields below and is disposed when enumeration ends
            // or is abandoned. Unlike GetPomFileAsync, a POM that fails to parse here throws out
            // of the enumeration.
            using (html)
            {
                if (html != null)
                {
                    yield return new PomBasedRemotePackage(this, purl, new PomFile(html, purl));
                }

                foreach (var a in this.Index_GetArtifacts(name.Group ?? string.Empty, name.Name, version))
                {
                    yield return a;
                }
            }
        }
    }
    /// <summary>
    /// A query containing '/' is split at the last slash into group and name. For example,
    /// org.slf4j/slf4j-api gives group org.slf4j and name slf4j-api, and a/b/c gives group a/b and
    /// name c. skip and maxCount are not applied on that path.
    /// </summary>
    IAsyncEnumerable<IMaven2Artifact> IStandardConnector<IMaven2Artifact, Maven2Connector>.SearchPackagesAsync(string? query, int? maxCount, int? skip, CancellationToken cancellationToken)
    {
        int splitPos = query?.LastIndexOf('/') ?? -1;
        if (splitPos >= 0)
        {
            // query is in the form of group/name
            return ((IStandardConnector<IMaven2Artifact, Maven2Connector>)this).GetPackagesAsync(new PackageNameId(FeedType.Maven2, query!.Substring(splitPos + 1, query.Length - (splitPos + 1)), query[..splitPos]), null, cancellationToken);
        }

        // A non-empty query goes to full-text search; a null or empty one lists the most recently
        // modified artifacts.
        IEnumerable<IMaven2Artifact> search()
        {
            if (!string.IsNullOrEmpty(query))
                return this.Index_Search(query);

            // fall back to returning recent packages
            return this.Index_ListTop1000();
        }

        // Paging happens in memory after the index query, defaulting to skip 0 and take 10000;
        // both index sources stop well below that cap.
        return search().Skip(skip ?? 0).Take(maxCount ?? 10000).ToAsyncEnumerable();
    }

    /// <summary>
    /// Reads at most 1000 rows, newest LastModified first. Ignored rows are dropped afterwards, so
    /// fewer may be yielded. The connection and reader stay open until enumeration ends.
    /// </summary>
    private IEnumerable<IndexedArtifact> Index_ListTop1000()
    {
        using var connection = this.Index_OpenDatabase();
        // No index file for this connector means no results rather than an error.
        if (connection == null)
            yield break;

        const string sql = """
SELECT GroupId, ArtifactId, Version, Name, Description, License, LastModified, Size, Hash, Classifier, Packaging
  FROM MavenArtifacts 
 ORDER BY LastModified DESC 
 LIMIT 1000
"""; // listing isn't indexed, but because fields are in index order, this can be done from the index

        using var cmd = new SQLiteCommand(sql, connection);
        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            var package = new IndexedArtifact(this, r);
            if (package.Ignore)
                continue;

            yield return package;
        }
    }
    /// <summary>
    /// Returns one row per version, the most recently modified one in each group/name/version
    /// partition. Only six columns are selected, so IndexedArtifact skips its extended fields:
    /// these ids carry no type qualifier, no size or hash, and never have Ignore set.
    /// </summary>
    private IEnumerable<IMaven2Artifact> Index_GetArtifactReleases(string groupId, string artifactId)
    {
        using var connection = this.Index_OpenDatabase();
        if (connection == null)
            yield break;

        const string sql = """
SELECT GroupId, ArtifactId, Version, Name, Description, License 
  FROM ( SELECT row_number() OVER (ver) AS rownum, GroupId, ArtifactId, Version, Name, Description, License
           FROM MavenArtifacts 
		  WHERE GroupId = @GroupId AND ArtifactId = @ArtifactId
		 WINDOW ver AS (PARTITION BY GroupId, ArtifactId, Version ORDER BY LastModified DESC) )
  WHERE rownum = 1
""";

        using var cmd = new SQLiteCommand(sql, connection);
        // Callers pass an empty string for groupless packages, so such rows must be stored with an
        // empty GroupId to match.
        cmd.Parameters.AddWithValue("@GroupId", groupId ?? string.Empty);
        cmd.Parameters.AddWithValue("@ArtifactId", artifactId);
        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            yield return new IndexedArtifact(this, r);
        }
    }
    /// <summary>
    /// Selects all eleven columns, so each file of the version (jar, sources, war and so on) gets
    /// its own type-qualified id; ignored packagings are dropped.
    /// </summary>
    private IEnumerable<IMaven2Artifact> Index_GetArtifacts(string groupId, string artifactId, string version)
    {
        using var connection = this.Index_OpenDatabase();
        if (connection == null)
            yield break;

        const string sql = """
SELECT GroupId, ArtifactId, Version, Name, Description, License, LastModified, Size, Hash, Classifier, Packaging 
 FROM MavenArtifacts 
WHERE GroupId = @GroupId AND ArtifactId = @ArtifactId AND Version = @Version
""";

        using var cmd = new SQLiteCommand(sql, connection);
        cmd.Parameters.AddWithValue("@GroupId", groupId ?? string.Empty);
        cmd.Parameters.AddWithValue("@ArtifactId", artifactId);
        cmd.Parameters.AddWithValue("@Version", version);
        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            var package = new IndexedArtifact(this, r);
            if (package.Ignore)
                continue;

            yield return package;
        }
    }
    private IEnumerable<IMaven2Artifact> Index_Search(string searchTerm)
    {
        using var connection = this.Index_OpenDatabase();
        if (connection == null)
            yield break;

        // A group/name term first yields that exact package's releases; the same package can then
        // appear again from the full-text pass.
        int splitPos = searchTerm.LastIndexOf('/');
        if (splitPos >= 0)
        {
            foreach (var release in this.Index_GetArtifactReleases(searchTerm[..splitPos], searchTerm.Substring(splitPos + 1, searchTerm.Length - (splitPos + 1))))
                yield return release;
        }

        // The term goes to SQLite full-text MATCH, so any FTS query syntax in it is interpreted.
        // At most 1000 distinct group/artifact pairs are kept, and for each pair only its most
        // recently modified row is returned, with six columns.
        const string sql = """
WITH FTS AS 
(
 SELECT DISTINCT GroupId, ArtifactId
   FROM MavenArtifactsFTS 
  WHERE MavenArtifactsFTS MATCH @SearchTerm LIMIT 1000
), Latest AS
(
 SELECT row_number() OVER (ver) AS rownum, MA.GroupId, MA.ArtifactId, MA.Version, MA.Name, MA.Description, MA.License
   FROM MavenArtifacts MA 
        INNER JOIN FTS ON MA.GroupId = FTS.GroupId AND MA.ArtifactId = FTS.ArtifactId
 WINDOW ver AS (PARTITION BY MA.GroupId, MA.ArtifactId ORDER BY MA.LastModified DESC) 
 )
 SELECT GroupId, ArtifactId, Version, Name, Description, License 
  FROM Latest WHERE rownum = 1
""";
        using var cmd = new SQLiteCommand(sql, connection);
        cmd.Parameters.AddWithValue("@SearchTerm", searchTerm);
        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            yield return new IndexedArtifact(this, r);
        }
    }
    /// <summary>
    /// The path is the configured artifact library, then "C" plus the connector id, then
    /// index.sqlite3; connector 12, for example, reads C12/index.sqlite3. Returns null when the
    /// file is absent. Otherwise it returns an open connection that the caller must dispose.
    /// </summary>
    private SQLiteConnection? Index_OpenDatabase()
    {
        string databaseName = Path.Combine(AlreFenConfig.Storage.MavenArtifactLibrary, $"C{this.ConnectorId}", "index.sqlite3");
        if (!FileEx.Exists(databaseName))
            return null;

        // The second constructor argument is true only for paths starting with a backslash, such
        // as network share paths.
        var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = databaseName }.ToString(), databaseName.StartsWith('\\'));
        connection.Open();
        return connection;
    }

    /// <summary>
    /// Stands for a package known only by its id: no size, publish date, POM, license or
    /// properties.
    /// </summary>
    private sealed class InferredRemotePackage : StandardRemotePackage, IMaven2Artifact
    {
        public InferredRemotePackage(Maven2Connector connector, PackageVersionId purl) : base(connector)
        {
            this.purl = purl;
        }

        private readonly PackageVersionId purl;
        public override PackageVersionId PUrl => this.purl;
        long? IStandardCanonicalPackageMetadata.Size => null;
        DateTime? IStandardCanonicalPackageMetadata.Published => null;
        PomFile? IMaven2Artifact.PomFile => null;
        PackageLicenseDeclaration IStandardCanonicalPackageMetadata.LicenseDeclaration => new PackageLicenseDeclaration.None();
        bool IStandardCanonicalPackageMetadata.TryGetProperty(string name, [NotNullWhen(true)] out object? value)
        {
            value = null;
            return false;
        }
    }
    /// <summary>
    /// Fills both summary and description from the POM's description; the license comes from the
    /// POM or falls back to None, and property lookups go to the POM.
    /// </summary>
    private sealed class PomBasedRemotePackage : StandardRemotePackage, IMaven2Artifact
    {
        public PomBasedRemotePackage(Maven2Connector connector, PackageVersionId purl, PomFile pom) : base(connector)
        {
            this.purl = purl;
            this.pom = pom;
        }

        private readonly PackageVersionId purl;
        private readonly PomFile pom;
        public override PackageVersionId PUrl => this.purl;
        public override string? Summary => this.pom?.Description;
        public override FormattedText? Description => new(this.pom?.Description, TextFormat.Text);
        long? IStandardCanonicalPackageMetadata.Size => null;
        DateTime? IStandardCanonicalPackageMetadata.Published => null;
        PomFile? IMaven2Artifact.PomFile => this.pom;
        PackageLicenseDeclaration IStandardCanonicalPackageMetadata.LicenseDeclaration => this.pom?.LicenseDeclaration ?? new PackageLicenseDeclaration.None();
        bool IStandardCanonicalPackageMetadata.TryGetProperty(string name, [NotNullWhen(true)] out object? value) => this.pom!.TryGetProperty(name, out value);
    }
    /// <summary>
    /// Built from the reader's current row by column ordinal. The order is GroupId, ArtifactId,
    /// Version, Name, Description, License, then LastModified, Size, Hash, Classifier, Packaging.
    /// Every query must keep that order, and all reading has to happen in the constructor before
    /// the reader advances.
    /// </summary>
    private sealed class IndexedArtifact : StandardRemotePackage, IMaven2Artifact
    {
        private readonly Lazy<PackageLicenseDeclaration> licenseDeclaration;
        public IndexedArtifact(Connector connector, SQLiteDataReader r) : base(connector)
        {
            // PackageNameId takes the name before the group, hence ordinal 1 before 0.
            this.PUrl = new PackageVersionId(new PackageNameId(FeedType.Maven2, r.GetString(1), r.GetString(0)), r.GetString(2));
            this.Summary = !r.IsDBNull(3) ? r.GetString(3) : null;
            this.Description = !r.IsDBNull(4) ? new FormattedText(r.GetString(4), TextFormat.Text) : null;
            var license = !r.IsDBNull(5) ? r.GetString(5) : null;
            // The license string is captured now but converted only on the first
            // LicenseDeclaration access.
            this.licenseDeclaration = new(() => MungeLicense(license));

            // gracefully handle v0 databases
            if (r.FieldCount > 6)
            {
                // LastModified is stored as DateTime ticks; the resulting DateTime has Unspecified
                // kind.
                this.Published = r.IsDBNull(6) ? null : new DateTime(r.GetInt64(6));
                this.Size = r.IsDBNull(7) ? null : r.GetInt64(7);

                // Only a 40-character value (20 bytes) is taken as the SHA-1; any other length
                // leaves SHA1 null.
                var hashHex = !r.IsDBNull(8) ? r.GetString(8) : null;
                // hash is always sha-1
                if(!string.IsNullOrEmpty(hashHex) && hashHex.Length == 40)
                    this.SHA1 = Convert.FromHexString(hashHex);

                var classifier = !r.IsDBNull(9) ? r.GetString(9) : null;
                var packaging = !r.IsDBNull(10) ? r.GetString(10) : null;

                // convert some that commonly overlap
                if(packaging != null)
                {
                    if (packaging == "pom" // intentionally treat as uncached
                        || packaging.StartsWith("${") // special maven variable
                        || packaging.EndsWith(".asc.sha256") || packaging.EndsWith(".asc.sha512") // hashes of .asc
                        || packaging.EndsWith(".sha256") || packaging.EndsWith(".sha512") // hashes
                        || packaging.EndsWith(".md5.asc.sha256") || packaging.EndsWith(".md5.asc.sha512") // hashes
                        )
                    {
                        // ignore: all of these aren't cached
                        packaging = null;
                        // Only Index_ListTop1000 and Index_GetArtifacts check this flag; the
                        // six-column queries never reach this branch.
                        this.Ignore = true;
                    }
                    else if ((packaging.EndsWith("-plugin") 
                        || packaging.EndsWith("-feature"))
                        || packaging == "bundle" || packaging == "clojure" 
                        || packaging == "maven-archetype" || packaging == "null") 
                    {
                        // not really valid types
                        packaging = "jar";
                    }

                }

                // Examples: classifier sources with packaging jar gives "-sources.jar", packaging
                // war alone gives ".war", and a classifier without packaging gives no qualifier.
                // Ignored rows end with packaging null and so get no qualifier from packaging.
                string? subPath = null;
                if(!string.IsNullOrEmpty(classifier) && !string.IsNullOrEmpty(packaging))
                    subPath = $"-{classifier}.{packaging}";
                else if(!string.IsNullOrEmpty(packaging))
                    subPath = $".{packaging}";

                if(!string.IsNullOrEmpty(subPath))
                {
                    // update pURL with qualifier
                    this.PUrl = new PackageVersionId(this.PUrl.Name, this.PUrl.Version, "type=" + Uri.EscapeDataString(subPath));
                }
            }
        }
        public override PackageVersionId PUrl { get; }
        public override string? Summary { get; }
        public override FormattedText? Description { get; }
        public long? Size { get; }
        public DateTime? Published { get; }
        public override byte[]? SHA1 { get; }
        public PackageLicenseDeclaration LicenseDeclaration => this.licenseDeclaration.Value;
        /// <summary>
        /// Set only for extended rows whose packaging matched the ignore list.
        /// </summary>
        public bool Ignore { get; }
        PomFile? IMaven2Artifact.PomFile => null;

        bool IStandardCanonicalPackageMetadata.TryGetProperty(string name, [NotNullWhen(true)] out object? value)
        {
            value = null;
            return false;
        }

        private static PackageLicenseDeclaration MungeLicense(string? license)
        {
            // format2: http://www.javolution.org/LICENSE.txt;http://www.javolution.org/LICENSE.txt
            license = license?.IndexOf(';') is > 0 and int semiPos ? license[..semiPos] : license;

            // Null, empty or whitespace input, including what remains after the split, gives None.
            if (string.IsNullOrWhiteSpace(license))
                return new PackageLicenseDeclaration.None();

            string? url = null, expression = null;
            if (license.StartsWith("http://") || license.StartsWith("https://"))
                url = license;
            else
                expression = license;

            // convert Maven 2 license info into the LicenseDeclaration the connector expects
            return new PomFile.MavenLicenseInfo(expression, url, null, null).ToDeclaration();
        }
    }
}
