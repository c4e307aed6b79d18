/*
 * Keeps a CRAN package index in SQLite, with one table of index paths, each holding its ETag,
 * modified time and last fetch time, and one table of package header blobs keyed by path id,
 * package name and version. Update first upserts the path row through GetPathId, then deletes that
 * path's packages and inserts the new set, so each call replaces a path's contents. The read
 * methods are iterators, so each query runs only when its result is enumerated. The command and
 * reader stay open until enumeration ends or the enumerator is disposed. Dates are stored as UTC
 * tick counts and read back with DateTimeKind.Utc.
 */
using System.Data.SQLite;
using System.IO;

namespace Privobex.AlreFen.Feeds.Cran;

internal sealed class IndexedCranIndex : CachedIndexFile, ICachedIndexFile<IndexedCranIndex, CranConnector>
{
    /// <summary>
    /// The primary key is (CranPath_Id, Package_Name, Package_Version), so the same name and version
    /// under a second path gets its own row; a repeat within one path only refreshes Header_Bytes.
    /// </summary>
    private const string AddPackageScript =
"""
INSERT INTO CranPackages (CranPath_Id, Package_Name, Package_Version, Header_Bytes)
VALUES (@CranPath_Id, @Package_Name, @Package_Version, @Header_Bytes)
ON CONFLICT DO UPDATE SET Header_Bytes = @Header_Bytes
""";

    /// <summary>
    /// RETURNING hands back the generated id, so GetPathId gets it from ExecuteScalar without a
    /// second query.
    /// </summary>
    private const string AddPathScript =
"""
INSERT INTO CranPaths (Path_Text, ETag_Text, Modified_Date)
VALUES (@Path_Text, @ETag_Text, @Modified_Date)
RETURNING CranPath_Id
""";

    /// <summary>
    /// Matches on the unique Path_Text. When no row exists, RETURNING yields no row, ExecuteScalar
    /// returns null, and GetPathId falls through to AddPathScript.
    /// </summary>
    private const string UpdatePathScript =
"""
UPDATE CranPaths
   SET ETag_Text = @ETag_Text,
       Modified_Date = @Modified_Date
 WHERE Path_Text = @Path_Text
 RETURNING CranPath_Id
""";

    /// <summary>
    /// Removes only the rows of one path id, leaving other paths' packages untouched.
    /// </summary>
    private const string DeletePackagesScript =
"""
DELETE
  FROM CranPackages
 WHERE CranPath_Id = @CranPath_Id
""";

    private const string UpdateFetchDateScript =
"""
UPDATE CranPaths
   SET LastFetch_Date = @LastFetch_Date
 WHERE Path_Text = @Path_Text
""";

    private IndexedCranIndex(SQLiteConnection conn, Dictionary<string, string> config, Connector connector)
        : base(conn, config, connector)
    {
    }

    public static int CurrentSchemaVersion => 2;

    /// <summary>
    /// Path_Text is unique, which lets GetPathId find a path by its text. All date columns hold
    /// DateTime.Ticks as INTEGER.
    /// </summary>
    public static string InitializeScript
        =>
"""
CREATE TABLE CranPaths
(
    CranPath_Id INTEGER PRIMARY KEY,
    Path_Text TEXT NOT NULL,
    ETag_Text TEXT NULL,
    Modified_Date INTEGER NULL,
    LastFetch_Date INTEGER NULL,

    CONSTRAINT UQ__CranPath
        UNIQUE (Path_Text)
);

CREATE TABLE CranPackages
(
    CranPath_Id INTEGER NOT NULL,
    Package_Name TEXT NOT NULL,
    Package_Version TEXT NOT NULL,
    Header_Bytes BLOB NOT NULL,

    PRIMARY KEY (CranPath_Id, Package_Name, Package_Version),
    CONSTRAINT FK__CranPackages__CranPath
        FOREIGN KEY (CranPath_Id)
        REFERENCES CranPaths (CranPath_Id)
);
""";

    /// <summary>
    /// Stamps the path with the current UTC ticks. If no row has this path text, nothing is updated
    /// and no row is created.
    /// </summary>
    public void SetLastFetchDate(string path)
    {
        using var cmd = new SQLiteCommand(UpdateFetchDateScript, this.Connection);
        cmd.Parameters.AddWithValue("@Path_Text", path);
        cmd.Parameters.AddWithValue("@LastFetch_Date", DateTime.UtcNow.Ticks);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Replaces every package row of one path with the given packages.
    /// </summary>
    public void Update(IEnumerable<CranPackageStanza> packages, CranIndexPath path)
    {
        // Resolving the id also writes the path's current ETag and Modified values, and it creates
        // the row if it is absent.
        var pathId = this.GetPathId(path);

        void clearIndex()
        {
            using var cmd = new SQLiteCommand(DeletePackagesScript, this.Connection);
            cmd.Parameters.AddWithValue("@CranPath_Id", pathId);
            cmd.ExecuteNonQuery();
        }
        // Clearing first drops packages that are absent from the new listing. Without it, stale
        // rows would remain, because inserts only overwrite matching keys.
        clearIndex();

        // One prepared command is reused for every package. Only the name, version and header
        // values are rebound on each pass.
        using var addCmd = new SQLiteCommand(AddPackageScript, this.Connection);
        addCmd.Parameters.AddWithValue("@CranPath_Id", pathId);
        var packageNameParameter = addCmd.Parameters.Add("@Package_Name", System.Data.DbType.String);
        var packageVersionParameter = addCmd.Parameters.Add("@Package_Version", System.Data.DbType.String);
        var headerBytesParameter = addCmd.Parameters.Add("@Header_Bytes", System.Data.DbType.Binary);

        foreach (var p in packages)
        {
            packageNameParameter.Value = p.Name;
            // The original version text is stored so that readers can pass it back through
            // PackageVersion<CranVersion>.Parse.
            packageVersionParameter.Value = p.Version.OriginalString;
            headerBytesParameter.Value = p.Control.ToArray();
            addCmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Yields one CranIndexPath per row. NULL ETag or date columns become null rather than default
    /// values.
    /// </summary>
    public IEnumerable<CranIndexPath> GetPaths()
    {
        using var cmd = new SQLiteCommand("SELECT Path_Text, ETag_Text, Modified_Date, LastFetch_Date FROM CranPaths", this.Connection);
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            var path = reader.GetString(0);
            var etag = reader.IsDBNull(1) ? null : reader.GetString(1);
            var modified = reader.IsDBNull(2) ? default(DateTime?) : new DateTime(reader.GetInt64(2), DateTimeKind.Utc);
            var lastFetch = reader.IsDBNull(3) ? default(DateTime?) : new DateTime(reader.GetInt64(3), DateTimeKind.Utc);
            yield return new CranIndexPath(path, etag, modified, lastFetch);
        }
    }

    /// <summary>
    /// Returns every package of every path, each paired with its path text.
    /// </summary>
    public IEnumerable<(string Path, CranPackageStanza Stanza)> GetStanzas()
    {
        using var cmd = new SQLiteCommand(
"""
SELECT PA.Path_Text,
       P.Package_Name,
       P.Package_Version,
       P.Header_Bytes
  FROM CranPackages P
       INNER JOIN CranPaths PA
               ON PA.CranPath_Id = P.CranPath_Id
""", this.Connection);
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
            yield return (reader.GetString(0), new CranPackageStanza(reader.GetString(1), PackageVersion<CranVersion>.Parse(reader.GetString(2), null), ReadByteArray(reader, 3)));
    }

    public IEnumerable<(string Path, CranPackageStanza Stanza)> GetAllStanzas(string name, string? version = null)
    {
        using var cmd = new SQLiteCommand(
"""
SELECT PA.Path_Text,
       P.Package_Name,
       P.Package_Version,
       P.Header_Bytes
  FROM CranPackages P
       INNER JOIN CranPaths PA
               ON PA.CranPath_Id = P.CranPath_Id
 WHERE P.Package_Name = @Package_Name
   AND (@Package_Version IS NULL OR P.Package_Version = @Package_Version)
""", this.Connection);
        cmd.Parameters.AddWithValue("@Package_Name", name);
        cmd.Parameters.AddWithValue("@Package_Version", version);
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
            yield return (reader.GetString(0), new CranPackageStanza(reader.GetString(1), PackageVersion<CranVersion>.Parse(reader.GetString(2), null), ReadByteArray(reader, 3)));
    }

    /// <summary>
    /// An unknown path text matches no row and yields an empty sequence.
    /// </summary>
    public IEnumerable<CranPackageStanza> GetStanzas(string path) => this.ReadStanzas(
"""
SELECT P.Package_Name,
       P.Package_Version,
       P.Header_Bytes
  FROM CranPackages P
       INNER JOIN CranPaths PA
               ON PA.CranPath_Id = P.CranPath_Id
 WHERE PA.Path_Text = @Path_Text
""",
        ("@Path_Text", path)
    );

    /// <summary>
    /// Returns null when no row matches; the primary key allows at most one row per path, name and
    /// version.
    /// </summary>
    public CranPackageStanza? GetStanza(string path, string name, string version) => this.ReadStanzas(
"""
SELECT P.Package_Name,
       P.Package_Version,
       P.Header_Bytes
  FROM CranPackages P
       INNER JOIN CranPaths PA
               ON PA.CranPath_Id = P.CranPath_Id
 WHERE PA.Path_Text = @Path_Text
   AND P.Package_Name = @Package_Name
   AND P.Package_Version = @Package_Version
""",
        ("@Path_Text", path),
        ("@Package_Name", name),
        ("@Package_Version", version)
    ).FirstOrDefault();

    /// <summary>
    /// Searches only the src/contrib path by substring. A null query becomes an empty string, so
    /// the pattern is '%%' and every package matches. An exact name match sorts first and the rest
    /// follow by name. For example, the query "sp" lists "sp" before "spatial". A null maxCount
    /// becomes int.MaxValue and a null skip becomes 0.
    /// </summary>
    public IEnumerable<CranPackageStanza> SearchStanzas(string? query, int? maxCount, int? skip)
    {
        return this.ReadStanzas(
"""
SELECT P.Package_Name,
       P.Package_Version,
       P.Header_Bytes
  FROM CranPackages P
       INNER JOIN CranPaths PA
               ON PA.CranPath_Id = P.CranPath_Id
 WHERE PA.Path_Text = 'src/contrib'
   AND P.Package_Name LIKE '%' || @Query_Text || '%'
 ORDER BY CASE WHEN P.Package_Name = @Query_Text THEN 0 ELSE 1 END, P.Package_Name
 LIMIT @Limit
 OFFSET @Offset
""",
            ("@Query_Text", query ?? string.Empty),
            ("@Limit", maxCount ?? int.MaxValue),
            ("@Offset", skip ?? 0)
        );
    }


    /// <summary>
    /// Expects the columns in this order: name, version, header blob. Parameters are bound and the
    /// query runs only when the result is first enumerated.
    /// </summary>
    private IEnumerable<CranPackageStanza> ReadStanzas(string commandText, params (string Name, object? Value)[] args)
    {
        using var cmd = new SQLiteCommand(commandText, this.Connection);
        foreach (var (name, value) in args)
            cmd.Parameters.AddWithValue(name, value);

        using var reader = cmd.ExecuteReader();
        while (reader.Read())
            yield return new CranPackageStanza(reader.GetString(0), PackageVersion<CranVersion>.Parse(reader.GetString(1), null), ReadByteArray(reader, 2));
    }

    /// <summary>
    /// Reads the blob through a stream. The loop repeats because one Read may return fewer bytes
    /// than requested. It stops once Read returns 0, when the buffer is full.
    /// </summary>
    private static byte[] ReadByteArray(SQLiteDataReader reader, int ordinal)
    {
        using var stream = reader.GetStream(ordinal);
        var length = (int)stream.Length;
        // An empty blob returns the shared empty array, with no buffer allocated.
        if (length == 0)
            return Array.Empty<byte>();

        var data = new byte[length];
        var offset = 0;
        int totalRead;
        while ((totalRead = stream.Read(data, offset, length - offset)) > 0)
            offset += totalRead;

        return data;
    }

    /// <summary>
    /// Tries an update first, then an insert. For a new path, the update matches nothing, the
    /// scalar is null rather than long, and the insert returns the new id.
    /// </summary>
    private long GetPathId(CranIndexPath path)
    {
        using (var cmd = new SQLiteCommand(UpdatePathScript, this.Connection))
        {
            cmd.Parameters.AddWithValue("@Path_Text", path.Path);
            cmd.Parameters.AddWithValue("@ETag_Text", path.ETag);
            cmd.Parameters.AddWithValue("@Modified_Date", path.Modified?.Ticks);
            var scalar = cmd.ExecuteScalar();
            if (scalar is long id)
                return id;
        }

        using (var cmd = new SQLiteCommand(AddPathScript, this.Connection))
        {
            cmd.Parameters.AddWithValue("@Path_Text", path.Path);
            cmd.Parameters.AddWithValue("@ETag_Text", path.ETag);
            cmd.Parameters.AddWithValue("@Modified_Date", path.Modified?.Ticks);
            return (long)cmd.ExecuteScalar()!;
        }
    }

    /// <summary>
    /// Wraps the private constructor, so this is the only way to create an instance from outside
    /// the class.
    /// </summary>
    public static IndexedCranIndex Attach(SQLiteConnection connection, Dictionary<string, string> config, CranConnector connector) => new(connection, config, connector);
}
