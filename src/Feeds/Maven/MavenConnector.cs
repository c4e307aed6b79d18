/*
 * Reads a Maven repository in two ways: it fetches maven-metadata.xml, POM, hash and
 * directory-listing files over HTTP through the base connector's cached-response helpers, and it
 * queries a per-connector SQLite index for search and listings. Group and artifact coordinates
 * become URL paths by turning group dots into slashes. Most public entry points first pass
 * "groupId:artifactId" through IsPackageIncluded and return null or an empty result when it is
 * excluded. Generic "-SNAPSHOT" versions are replaced by the concrete versions listed in their own
 * per-version metadata. The index queries are lazy iterators, so each one opens its own connection
 * when enumeration starts and closes it when enumeration ends.
 */
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Privobex.IO;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds;
using Privobex.UPack.Packaging;

namespace Privobex.AlreFen.Feeds.Maven;

public sealed class MavenConnector : Connector
{
    public const string MavenCentralUrl = "https://repo1.maven.org/maven2";

    public MavenConnector(Connectors connector) : base(connector)
    {
    }

    public MavenConnector(string url) : base(url, FeedType.Maven)
    {
    }

    public string ConnectorUrl => base.ConnectorUrl?.TrimEnd('/');
    public bool IsMavenCentral => string.Equals(this.ConnectorUrl, MavenCentralUrl, StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// True only when the setting is explicitly true, so a missing value counts as false.
    /// </summary>
    public bool ExactMatchOnly => Config.ExactMatchOnly == true;
    /// <summary>
    /// A substring test, unlike the exact comparison in IsMavenCentral, so any URL on that host
    /// counts as public.
    /// </summary>
    public override bool IsPublicRepository => this.ConnectorUrl.Contains("repo1.maven.org");

    /// <summary>
    /// Builds the artifact from live repository metadata rather than the local index. SearchAsync
    /// uses it as its fallback.
    /// </summary>
    public async Task<MavenArtifact?> GetArtifactDirectAsync(string groupId, string artifactId)
    {
        if (!this.IsPackageIncluded(groupId + ":" + artifactId))
            return null;

        if (await this.GetAllArtifactVersionsAsync(groupId, artifactId).ConfigureAwait(false) is { } data)
            return new MavenArtifact(data);

        return null;
    }
    /// <summary>
    /// Any failure returns null rather than an empty sequence. That includes a failed fetch, bad
    /// XML, or a document with no plugins element (it throws inside the try). Callers must handle
    /// null.
    /// </summary>
    public async Task<IEnumerable<MavenConnectorPlugin>> GetGroupMetadataAsync(string groupId)
    {
        try
        {
            // The group is escaped first and only then are its dots turned into path separators.
            // For example, "org.apache.maven.plugins" becomes
            // "org/apache/maven/plugins/maven-metadata.xml".
            var url = $"{this.ConnectorUrl}/{Uri.EscapeUriString(groupId).Replace('.', '/')}/maven-metadata.xml";
            using var response = await this.GetCachedResponseAsync(url).ConfigureAwait(false);
            using var stream = response.GetContentStream();

            return XDocument.Load(stream)
                .Root
                .Element("plugins")
                .Elements("plugin")
                .Select(p => new MavenConnectorPlugin
                {
                    Name = p.Element("name").Value,
                    Prefix = p.Element("prefix").Value,
                    ArtifactId = p.Element("artifactId").Value
                })
                .Where(p => this.IsPackageIncluded(groupId + ":" + p.ArtifactId));
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Blank arguments throw, but every network or parse failure, including one while resolving
    /// snapshots, returns null.
    /// </summary>
    public async Task<MavenArtifactVersions?> GetAllArtifactVersionsAsync(string groupId, string artifactId)
    {
        if (string.IsNullOrWhiteSpace(groupId))
            throw new ArgumentNullException(nameof(groupId));
        if (string.IsNullOrWhiteSpace(artifactId))
            throw new ArgumentNullException(nameof(artifactId));

        var url = $"{this.ConnectorUrl}/{Uri.EscapeUriString(groupId).Replace('.', '/')}/{Uri.EscapeUriString(artifactId)}/maven-metadata.xml";

        try
        {
            using var response = await this.GetCachedResponseAsync(url).ConfigureAwait(false);
            using var responseStream = response.GetContentStream();
            using var xmlReader = XmlReader.Create(responseStream);

            var versions = MavenArtifactVersions.FromXml(xmlReader);

            // look for any -SNAPSHOT versions in the results
            var genericSnapshotVersions = versions.Versions
                .OfType<MavenVersion.StandardVersion>()
                .Where(v => string.Equals(v.Qualifier, "SNAPSHOT") || (v.Qualifier ?? string.Empty).EndsWith("-SNAPSHOT"))
                .ToArray();

            if (genericSnapshotVersions.Any())
            {
                // for those, fetch their actual specific version metadata for the latest info
                var subVersions = (await Task.WhenAll(
                    genericSnapshotVersions
                        .Select(async v =>
                        {
                            var url = $"{this.ConnectorUrl}/{Uri.EscapeUriString(groupId).Replace('.', '/')}/{Uri.EscapeUriString(artifactId)}/{Uri.EscapeUriString(v.OriginalString)}/maven-metadata.xml";
                            try
                            {
                                using var response = await this.GetCachedResponseAsync(url).ConfigureAwait(false);
                                using var responseStream = response.GetContentStream();
                                using var xmlReader = XmlReader.Create(responseStream);

                                return MavenArtifactVersions.FromXml(xmlReader).Versions;
                            }
                            catch
                            {
                                return Enumerable.Empty<MavenVersion>();
                            }
                        })
                ).ConfigureAwait(false))
                .SelectMany(v => v);

                // The generic snapshot entries are removed with Except and replaced by their
                // concrete versions. LastUpdated and Release keep the values from the top-level
                // metadata.
                versions = new MavenArtifactVersions(
                    versions.GroupId,
                    versions.ArtifactId,
                    versions.Versions.Except(genericSnapshotVersions).Concat(subVersions),
                    versions.LastUpdated,
                    versions.Release
                );
            }

            return versions;
        }
        catch
        {
            return null;
        }
    }
    /// <summary>
    /// Returns the live response stream, which the caller owns and must dispose. Request failures
    /// are not caught and propagate to the caller.
    /// </summary>
    public async Task<Stream?> OpenFileAsync(string groupId, string artifactId, string version, string packageType, string? fileNameOverride = null)
    {
        if (string.IsNullOrWhiteSpace(groupId))
            throw new ArgumentNullException(nameof(groupId));
        if (string.IsNullOrWhiteSpace(artifactId))
            throw new ArgumentNullException(nameof(artifactId));
        if (string.IsNullOrWhiteSpace(version))
            throw new ArgumentNullException(nameof(version));
        if (string.IsNullOrWhiteSpace(packageType))
            throw new ArgumentNullException(nameof(packageType));

        if (!this.IsPackageIncluded(groupId + ":" + artifactId))
            return null;

        var parsedVersion = MavenVersion.Parse(version);
        // A timestamped snapshot lives in its generic "-SNAPSHOT" directory, but its file name
        // keeps the full version. Other versions use the same string for both.
        var urlVersion = parsedVersion.GenericSnapshot?.OriginalString ?? version;
        // packageType is appended with no separator, so it must carry its own dot. For example,
        // "com.example", "lib", "1.0", ".jar" gives ".../com/example/lib/1.0/lib-1.0.jar".
        // fileNameOverride replaces only the "artifactId-version" part.
        var url = $"{this.ConnectorUrl}/{Uri.EscapeUriString(groupId).Replace('.', '/')}/{Uri.EscapeUriString(artifactId)}/{Uri.EscapeUriString(urlVersion)}/{Uri.EscapeUriString(fileNameOverride ?? artifactId + "-" + version)}{Uri.EscapeUriString(packageType)}";

        // This request bypasses the cached helpers and streams the file directly.
        var request = await this.CreateWebRequestAsync(url).ConfigureAwait(false);
        var response = await request.GetResponseAsync().ConfigureAwait(false);
        try
        {
            return response.GetResponseStream();
        }
        catch
        {
            // If the stream cannot be obtained, the response is closed so it is not leaked. Any
            // error from closing is ignored so that the original exception is rethrown.
            try { response.Close(); } catch { }
            throw;
        }
    }
    public async Task<byte[]?> GetArtifactHashAsync(string groupId, string artifactId, string version, string packageType, MavenArtifactHashAlgorithm hashAlgorithm, string? fileNameOverride = null)
    {
        if (string.IsNullOrWhiteSpace(groupId))
            throw new ArgumentNullException(nameof(groupId));
        if (string.IsNullOrWhiteSpace(artifactId))
            throw new ArgumentNullException(nameof(artifactId));
        if (string.IsNullOrWhiteSpace(version))
            throw new ArgumentNullException(nameof(version));
        if (string.IsNullOrWhiteSpace(packageType))
            throw new ArgumentNullException(nameof(packageType));

        var parsedVersion = MavenVersion.Parse(version);
        var urlVersion = parsedVersion.GenericSnapshot?.OriginalString ?? version;
        // The hash file is the artifact URL plus the lower-cased algorithm name as an extension,
        // such as ".sha1".
        var url = $"{this.ConnectorUrl}/{Uri.EscapeUriString(groupId).Replace('.', '/')}/{Uri.EscapeUriString(artifactId)}/{Uri.EscapeUriString(urlVersion)}/{Uri.EscapeUriString(fileNameOverride ?? artifactId + "-" + version)}{Uri.EscapeUriString(packageType)}.{hashAlgorithm.ToString().ToLowerInvariant()}";

        using var streamReader = await this.GetCachedTextReaderAsync(url).ConfigureAwait(false);
        var content = await streamReader.ReadToEndAsync().ConfigureAwait(false);
        // Pads odd-length hex with a leading zero so it parses into whole bytes. For example,
        // "abc" becomes "0abc", giving the bytes 0x0A 0xBC.
        if (content.Length % 2 != 0)
            content = "0" + content;

        return HexString.Parse(content).ToByteArray();
    }
    /// <summary>
    /// Scrapes an HTML directory listing. Any failure, or an excluded package, gives an empty
    /// array.
    /// </summary>
    public async Task<string[]> GetFileList(string groupId, string artifactId, string version)
    {
        if (string.IsNullOrWhiteSpace(groupId))
            throw new ArgumentNullException(nameof(groupId));
        if (string.IsNullOrWhiteSpace(artifactId))
            throw new ArgumentNullException(nameof(artifactId));
        if (string.IsNullOrWhiteSpace(version))
            throw new ArgumentNullException(nameof(version));

        if (!this.IsPackageIncluded(groupId + ":" + artifactId))
            return [];

        var parsedVersion = MavenVersion.Parse(version);
        var urlVersion = parsedVersion.GenericSnapshot?.OriginalString ?? version;
        // The trailing slash asks for the version directory itself rather than a file.
        var url = $"{this.ConnectorUrl}/{Uri.EscapeUriString(groupId).Replace('.', '/')}/{Uri.EscapeUriString(artifactId)}/{Uri.EscapeUriString(urlVersion)}/";

        try
        {
            using var response = await this.GetCachedResponseAsync(url).ConfigureAwait(false);
            using var stream = response.GetContentStream();
            using var TextReader = new StreamReader(stream, PrivobexLib.UTF8Encoding);
            var text = await TextReader.ReadToEndAsync().ConfigureAwait(false);

            // Captures each anchor's text, not its href, and the parent link "../" is then
            // dropped.
            var fileNameRegex = new Regex("<a\\s+[^>]*?href=\".+\".*>(?<file>[^\"]*)</a>", RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);
            return fileNameRegex.Matches(text).Cast<Match>().Select(m => m.Groups["file"].Value).Where(f => !f.Equals("../")).ToArray();
        }
        catch
        {
        }

        return [];
    }
    /// <summary>
    /// Uses only the local index. It returns null when no rows exist for the coordinates.
    /// </summary>
    public async Task<MavenArtifact?> GetArtifactAsync(string groupId, string artifactId)
    {
        if (!this.IsPackageIncluded(groupId + ":" + artifactId))
            return null;

        var docs = this.GetArtifact(groupId, artifactId).ToList();
        if (docs.Count == 0)
            return null;

        return new MavenArtifact(groupId, artifactId, await this.GetMavenArtifactsDataAsync(docs).ToListAsync().ConfigureAwait(false));
    }
    public async Task<FullMavenArtifactVersionInfo?> GetArtifactVersionAsync(string groupId, string artifactId, string version)
    {
        if (string.IsNullOrWhiteSpace(groupId))
            throw new ArgumentNullException(nameof(groupId));
        if (string.IsNullOrWhiteSpace(artifactId))
            throw new ArgumentNullException(nameof(artifactId));
        if (string.IsNullOrWhiteSpace(version))
            throw new ArgumentNullException(nameof(version));

        if (!this.IsPackageIncluded(groupId + ":" + artifactId))
            return null;

        var parsedVersion = MavenVersion.Parse(version);
        var urlVersion = parsedVersion.GenericSnapshot?.OriginalString ?? version;
        // The POM sits in the generic directory but is named with the full version, as in
        // OpenFileAsync.
        var pomUrl = $"{this.ConnectorUrl}/{Uri.EscapeUriString(groupId).Replace('.', '/')}/{Uri.EscapeUriString(artifactId)}/{Uri.EscapeUriString(urlVersion)}/{Uri.EscapeUriString(artifactId)}-{Uri.EscapeUriString(version)}.pom";

        // The index is queried by the directory version and materialised before the fetch, so the
        // database connection is already closed.
        var documents = GetArtifactVersion(groupId, artifactId, urlVersion).ToList();

        try
        {
            using var pomResponse = await this.GetCachedResponseAsync(pomUrl).ConfigureAwait(false);
            using var pomStream = pomResponse.GetContentStream();
            // pomStream is disposed as soon as this returns, so the info object must read what it
            // needs in its constructor.
            return new FullMavenArtifactVersionInfo(groupId, artifactId, version, pomStream, documents);
        }
        catch
        {
            // When the POM cannot be fetched, the index rows alone are enough for a result with a
            // null POM. With no rows either, the result is null.
            if (!documents.Any())
                return null;

            return new FullMavenArtifactVersionInfo(groupId, artifactId, version, null, documents);
        }
    }
    /// <summary>
    /// The term is wrapped in % on both sides for a substring match. Any % or _ inside the term
    /// also act as LIKE wildcards. With no index file the sequence is empty.
    /// </summary>
    public IEnumerable<string> SearchGroups(string searchTerm)
    {
        using var sqlite = this.OpenDatabase();
        if (sqlite == null)
            yield break;

        using var command = new SQLiteCommand("SELECT DISTINCT GroupId FROM MavenArtifacts WHERE GroupId LIKE @SearchTerm", sqlite);
        command.Parameters.AddWithValue("@SearchTerm", $"%{searchTerm}%");

        using var reader = command.ExecuteReader();
        while (reader.Read())
            yield return reader.GetString(0);
    }

    public IEnumerable<string> GetArtifactsInGroup(string groupId)
    {
        using var sqlite = this.OpenDatabase();
        if (sqlite == null)
            yield break;

        using var command = new SQLiteCommand("SELECT ArtifactId FROM MavenArtifacts WHERE GroupId = @GroupId", sqlite);
        // A null group is matched as an empty string rather than SQL NULL.
        command.Parameters.AddWithValue("@GroupId", groupId ?? string.Empty);

        using var reader = command.ExecuteReader();
        while (reader.Read())
            yield return reader.GetString(0);
    }

    public async Task<IReadOnlyList<MavenArtifact>> SearchAsync(string searchTerm)
    {
        // Take(1000) limits joined rows, not artifacts, because each artifact contributes one row
        // per indexed version. The grouping then collapses the rows to artifacts before filtering.
        var results = this.Search(searchTerm ?? string.Empty).Take(1000).GroupBy(r => (r.GroupId, r.ArtifactId)).Where(g => this.IsPackageIncluded(g.Key.GroupId + ":" + g.Key.ArtifactId)).ToList();
        if (results.Count == 0)
        {
            // The fallback reads the term as "group/artifact", lower-cased and trimmed. For
            // example, "Org.Example/Lib" gives "org.example" and "lib". With no slash, the single
            // part is used as both group and artifact.
            var pkg = searchTerm?.ToLower()?.Split(['/'], 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (pkg is null)
                return [];

            var maven = await this.GetArtifactDirectAsync(pkg.FirstOrDefault(), pkg.LastOrDefault()).ConfigureAwait(false);
            if (maven is null)
                return [];

            return [maven];
        }

        // Builds each artifact concurrently, because building one may fetch snapshot metadata over
        // the network.
        return await Task.WhenAll(results.Select(async g => new MavenArtifact(
            g.Key.GroupId,
            g.Key.ArtifactId,
            await this.GetMavenArtifactsDataAsync(g).ToListAsync().ConfigureAwait(false)
        ))).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns one row per indexed entry of the artifact. The column order must match the ordinals
    /// read in QueryResult.
    /// </summary>
    private IEnumerable<QueryResult> GetArtifact(string groupId, string artifactId)
    {
        using var sqlite = this.OpenDatabase();
        if (sqlite == null)
            yield break;

        using var command = new SQLiteCommand("SELECT GroupId, ArtifactId, Version, Name, Description, LastModified, Size, Hash, Classifier, Packaging FROM MavenArtifacts WHERE GroupId = @GroupId AND ArtifactId = @ArtifactId", sqlite);
        command.Parameters.AddWithValue("@GroupId", groupId ?? string.Empty);
        command.Parameters.AddWithValue("@ArtifactId", artifactId);

        using var reader = command.ExecuteReader();
        while (reader.Read())
            yield return new QueryResult(reader);
    }
    /// <summary>
    /// The Version filter is an exact string match, so callers pass the generic snapshot directory
    /// version.
    /// </summary>
    private IEnumerable<QueryResult> GetArtifactVersion(string groupId, string artifactId, string version)
    {
        using var sqlite = this.OpenDatabase();
        if (sqlite == null)
            yield break;

        using var command = new SQLiteCommand("SELECT GroupId, ArtifactId, Version, Name, Description, LastModified, Size, Hash, Classifier, Packaging FROM MavenArtifacts WHERE GroupId = @GroupId AND ArtifactId = @ArtifactId AND Version = @Version", sqlite);
        command.Parameters.AddWithValue("@GroupId", groupId ?? string.Empty);
        command.Parameters.AddWithValue("@ArtifactId", artifactId);
        command.Parameters.AddWithValue("@Version", version);

        using var reader = command.ExecuteReader();
        while (reader.Read())
            yield return new QueryResult(reader);
    }
    /// <summary>
    /// The term is bound directly to MATCH, so full-text query syntax in it is interpreted by
    /// SQLite. The join goes back to the main table on group and artifact only, so each hit expands
    /// to every version row of that artifact.
    /// </summary>
    private IEnumerable<QueryResult> Search(string searchTerm)
    {
        using var sqlite = this.OpenDatabase();
        if (sqlite == null)
            yield break;

        using var command = new SQLiteCommand(
            "SELECT MA.GroupId, MA.ArtifactId, MA.Version, MA.Name, MA.Description, MA.LastModified, MA.Size, MA.Hash, MA.Classifier, MA.Packaging\n                                                  FROM MavenArtifactsFTS MA_FTS\n                                                       INNER JOIN MavenArtifacts MA\n                                                               ON MA.GroupId = MA_FTS.GroupId\n                                                              AND MA.ArtifactId = MA_FTS.ArtifactId\n                                                 WHERE MavenArtifactsFTS MATCH @SearchTerm",
            sqlite
        );
        command.Parameters.AddWithValue("@SearchTerm", searchTerm);

        using var reader = command.ExecuteReader();
        while (reader.Read())
            yield return new QueryResult(reader);
    }
    private SQLiteConnection OpenDatabase()
    {
        // Each connector has its own index file under the shared Maven library folder, in a "C" +
        // ConnectorId subfolder.
        var sharedFilePath = Path.Combine(AlreFenConfig.Storage.MavenArtifactLibrary, $"C{this.ConnectorId}", "index.sqlite3");
        // A missing index is not an error. Callers treat null as "no rows".
        if (!FileEx.Exists(sharedFilePath))
            return null;

        // When the path begins with a backslash, as a network share path does, true is passed as
        // the second constructor argument.
        var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = sharedFilePath }.ToString(), sharedFilePath.StartsWith('\\'));
        connection.Open();
        return connection;
    }
    /// <summary>
    /// Turns index rows into artifact data one at a time. Rows ending in "-SNAPSHOT" get the Latest
    /// version from that snapshot's metadata. A failed fetch here is not caught and ends the
    /// enumeration with the exception.
    /// </summary>
    private async IAsyncEnumerable<MavenArtifact.ConnectorArtifactData> GetMavenArtifactsDataAsync(IEnumerable<QueryResult> docs)
    {
        foreach (var doc in docs)
        {
            var current = new MavenArtifact.ConnectorArtifactData
            {
                Version = MavenVersion.Parse(doc.Version),
                Name = doc.Name,
                Description = doc.Description
            };

            if (current.Version.OriginalString.EndsWith("-SNAPSHOT"))
            {
                var url = $"{this.ConnectorUrl}/{Uri.EscapeUriString(doc.GroupId).Replace('.', '/')}/{Uri.EscapeUriString(doc.ArtifactId)}/{Uri.EscapeUriString(current.Version.OriginalString)}/maven-metadata.xml";
                using var response = await this.GetCachedResponseAsync(url).ConfigureAwait(false);
                using var stream = response.GetContentStream();
                using var xmlReader = XmlReader.Create(stream);

                current.Version = MavenArtifactVersions.FromXml(xmlReader).Latest;
            }

            yield return current;
        }
    }

    /// <summary>
    /// Equality compares ArtifactId only. It is implemented explicitly, so it applies only when
    /// called through IEquatable.
    /// </summary>
    public sealed class MavenConnectorPlugin : IEquatable<MavenConnectorPlugin>
    {
        public string Name { get; set; }
        public string Prefix { get; set; }
        public string ArtifactId { get; set; }

        bool IEquatable<MavenConnectorPlugin>.Equals(MavenConnectorPlugin other) => string.Equals(this.ArtifactId, other.ArtifactId);
    }
    internal sealed class QueryResult
    {
        /// <summary>
        /// Columns are read by position. Columns 0 to 2 must be non-null, and the rest may be NULL
        /// and map to null. LastModified is stored as DateTime ticks, so a stored 0 becomes
        /// DateTime.MinValue.
        /// </summary>
        public QueryResult(SQLiteDataReader r)
        {
            this.GroupId = r.GetString(0);
            this.ArtifactId = r.GetString(1);
            this.Version = r.GetString(2);
            this.Name = !r.IsDBNull(3) ? r.GetString(3) : null;
            this.Description = !r.IsDBNull(4) ? r.GetString(4) : null;
            this.LastModified = !r.IsDBNull(5) ? new DateTime(r.GetInt64(5)) : null;
            this.Size = !r.IsDBNull(6) ? r.GetInt64(6) : null;
            this.Hash = !r.IsDBNull(7) ? r.GetString(7) : null;
            this.Classifier = !r.IsDBNull(8) ? r.GetString(8) : null;
            this.Packaging = !r.IsDBNull(9) ? r.GetString(9) : null;
        }

        public string GroupId { get; }
        public string ArtifactId { get; }
        public string Version { get; }
        public string Name { get; }
        public string Description { get; }
        public DateTime? LastModified { get; }
        public long? Size { get; }
        public string Hash { get; }
        public string Classifier { get; }
        public string Packaging { get; }
    }
}
