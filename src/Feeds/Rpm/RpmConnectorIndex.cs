/*
 * Keeps a SQLite cache of an RPM repository's package metadata, with one row per package name,
 * version and architecture. UpdatePrimary, UpdateOther and UpdateFileLists each stream one
 * metadata XML feed into that row, each filling its own blob column. Each one records the feed's
 * checksum in the config store, and IsUpdateNeeded compares a new checksum against that stored
 * value. The query methods read rows back through ReadPackages, which only yields rows that
 * already have primary data.
 */
using System.Data;
using System.Data.SQLite;
using System.Xml;
using Privobex.AlreFen.Feeds.Rpm.Xml;

namespace Privobex.AlreFen.Feeds.Rpm;

internal sealed class RpmConnectorIndex : CachedIndexFile, ICachedIndexFile<RpmConnectorIndex, RpmConnector>
{
    private RpmConnectorIndex(SQLiteConnection connection, RpmConnector connector, Dictionary<string, string> config) : base(connection, config, connector)
    {
    }

    /// <summary>
    /// Paired with InitializeScript below, which builds the version 1 schema.
    /// </summary>
    static int ICachedIndexFile<RpmConnectorIndex, RpmConnector>.CurrentSchemaVersion => 1;

    public void UpdatePrimary(XmlReader reader, string checksum)
    {
        // If anything throws before Commit, disposing the uncommitted transaction rolls back every
        // insert made so far in this call.
        using var transaction = this.Connection.BeginTransaction();
        // The one command is reused for every package, and only the parameter values change.
        // Parameters are set by index below, so the order of these Add calls must match those
        // indexes: for example, index 3 is Primary_Bytes and index 4 is Location_Text.
        using var cmd = new SQLiteCommand(Scripts.InsertPackagePrimaryScript, this.Connection, transaction);

        cmd.Parameters.Add("@Package_Name", DbType.String);
        cmd.Parameters.Add("@Package_Version", DbType.String);
        cmd.Parameters.Add("@Architecture_Name", DbType.String);
        cmd.Parameters.Add("@Primary_Bytes", DbType.Binary);
        cmd.Parameters.Add("@Location_Text", DbType.String);

        // Skips the document header and wrapper elements until the reader sits on the first
        // package element. If the feed has no package element, the reader runs to the end, the
        // next loop never runs, and only the checksum is written.
        while (reader.Read())
        {
            if (reader.NodeType is XmlNodeType.Element && reader.LocalName is "package")
                break;
        }

        // The loop ends only when the reader is no longer on a package element.
        // TryGetCompactElement must therefore move the reader past each element it reads, whether
        // it returns true or false.
        while (reader.NodeType is XmlNodeType.Element && reader.LocalName is "package")
        {
            if (RpmXmlHelper.TryGetCompactElement(reader, out var package, out var bytes, needsLocation: true))
            {
                cmd.Parameters[0].Value = package.Name;
                // The version is stored in the normalized form from
                // FullRpmVersion.Parse(...).ToUniqueString(). The lookup methods build their
                // version parameter the same way, so the key and the lookup value match.
                cmd.Parameters[1].Value = FullRpmVersion.Parse(package.Version).ToUniqueString();
                cmd.Parameters[2].Value = package.Arch;
                cmd.Parameters[3].Value = bytes;
                cmd.Parameters[4].Value = package.Location;
                cmd.ExecuteNonQuery();
            }
        }

        // The checksum is written only after all packages were inserted. If parsing fails partway,
        // no new checksum is stored, and IsUpdateNeeded still reports this feed as out of date.
        this.WriteConfigValue("primary_checksum", checksum);
        transaction.Commit();
    }
    public void UpdateOther(XmlReader reader, string checksum)
    {
        using var transaction = this.Connection.BeginTransaction();
        // Same flow as UpdatePrimary, but only Other_Bytes is upserted. A package missing from the
        // primary feed gets a row with no Primary_Bytes, and ReadPackages hides that row.
        using var cmd = new SQLiteCommand(Scripts.InsertPackageOtherScript, this.Connection, transaction);

        cmd.Parameters.Add("@Package_Name", DbType.String);
        cmd.Parameters.Add("@Package_Version", DbType.String);
        cmd.Parameters.Add("@Architecture_Name", DbType.String);
        cmd.Parameters.Add("@Other_Bytes", DbType.Binary);

        while (reader.Read())
        {
            if (reader.NodeType is XmlNodeType.Element && reader.LocalName is "package")
                break;
        }

        while (reader.NodeType is XmlNodeType.Element && reader.LocalName is "package")
        {
            if (RpmXmlHelper.TryGetCompactElement(reader, out var package, out var bytes, needsLocation: false))
            {
                cmd.Parameters[0].Value = package.Name;
                cmd.Parameters[1].Value = FullRpmVersion.Parse(package.Version).ToUniqueString();
                cmd.Parameters[2].Value = package.Arch;
                cmd.Parameters[3].Value = bytes;
                cmd.ExecuteNonQuery();
            }
        }

        this.WriteConfigValue("other_checksum", checksum);
        transaction.Commit();
    }
    public void UpdateFileLists(XmlReader reader, string checksum)
    {
        using var transaction = this.Connection.BeginTransaction();
        // Same flow as UpdatePrimary, but it fills FileList_Bytes and records the
        // filelists_checksum key.
        using var cmd = new SQLiteCommand(Scripts.InsertPackageFileListScript, this.Connection, transaction);

        cmd.Parameters.Add("@Package_Name", DbType.String);
        cmd.Parameters.Add("@Package_Version", DbType.String);
        cmd.Parameters.Add("@Architecture_Name", DbType.String);
        cmd.Parameters.Add("@FileList_Bytes", DbType.Binary);

        while (reader.Read())
        {
            if (reader.NodeType is XmlNodeType.Element && reader.LocalName is "package")
                break;
        }

        while (reader.NodeType is XmlNodeType.Element && reader.LocalName is "package")
        {
            if (RpmXmlHelper.TryGetCompactElement(reader, out var package, out var bytes, needsLocation: false))
            {
                cmd.Parameters[0].Value = package.Name;
                cmd.Parameters[1].Value = FullRpmVersion.Parse(package.Version).ToUniqueString();
                cmd.Parameters[2].Value = package.Arch;
                cmd.Parameters[3].Value = bytes;
                cmd.ExecuteNonQuery();
            }
        }

        this.WriteConfigValue("filelists_checksum", checksum);
        transaction.Commit();
    }

    /// <summary>
    /// The index argument is the prefix of the config key: "primary", "other" or "filelists". The
    /// comparison ignores case, so a stored "abc1" and a new "ABC1" count as current. A missing key
    /// always means an update is needed.
    /// </summary>
    public bool IsUpdateNeeded(string index, string checksum)
    {
        return !this.Config.TryGetValue(index + "_checksum", out var hash) || !string.Equals(hash, checksum, StringComparison.OrdinalIgnoreCase);
    }

    public long GetPackageCount()
    {
        // Counts distinct names, not rows. Two versions or architectures of one package count
        // once.
        using var cmd = new SQLiteCommand("SELECT COUNT(DISTINCT \"Package_Name\") FROM \"Packages\";", this.Connection);
        return (long)cmd.ExecuteScalar();
    }
    /// <summary>
    /// These are iterator methods, so the query runs on the first MoveNext and not at the call. The
    /// command and the reader are disposed when enumeration finishes or the enumerator is disposed.
    /// </summary>
    public IEnumerable<IndexedRpmConnectorPackage> GetPackages()
    {
        using var cmd = new SQLiteCommand("SELECT * FROM \"Packages\";", this.Connection);
        foreach (var p in ReadPackages(cmd))
            yield return p;
    }
    public IEnumerable<IndexedRpmConnectorPackage> GetPackages(string name)
    {
        using var cmd = new SQLiteCommand("SELECT * FROM \"Packages\" WHERE \"Package_Name\" = @Package_Name;", this.Connection);
        cmd.Parameters.AddWithValue("@Package_Name", name);
        foreach (var p in ReadPackages(cmd))
            yield return p;
    }
    public IEnumerable<IndexedRpmConnectorPackage> GetPackages(string name, string version)
    {
        using var cmd = new SQLiteCommand("SELECT * FROM \"Packages\" WHERE \"Package_Name\" = @Package_Name AND \"Package_Version\" = @Package_Version;", this.Connection);
        cmd.Parameters.AddWithValue("@Package_Name", name);
        cmd.Parameters.AddWithValue("@Package_Version", FullRpmVersion.Parse(version).ToUniqueString());
        foreach (var p in ReadPackages(cmd))
            yield return p;
    }
    public IndexedRpmConnectorPackage GetPackage(string name, string version, string arch)
    {
        // The primary key covers all three columns, so at most one row can match. FirstOrDefault
        // returns null when no row matches or when the matching row has no primary data.
        using var cmd = new SQLiteCommand("SELECT * FROM \"Packages\" WHERE \"Package_Name\" = @Package_Name AND \"Package_Version\" = @Package_Version AND \"Architecture_Name\" = @Architecture_Name;", this.Connection);
        cmd.Parameters.AddWithValue("@Package_Name", name);
        cmd.Parameters.AddWithValue("@Package_Version", FullRpmVersion.Parse(version).ToUniqueString());
        cmd.Parameters.AddWithValue("@Architecture_Name", arch);
        return ReadPackages(cmd).FirstOrDefault();
    }
    public IEnumerable<IndexedRpmConnectorPackage> SearchPackages(string searchTerm, int maxResults)
    {
        // In the SQL, the limit applies to distinct package names, and then every row for those
        // names is returned. The grouping then keeps, for each name, the rows MaxByGroup selects
        // by Version. For example, with maxResults 2 and names a, b and c, only a and b are kept,
        // each reduced to its highest version.
        using var cmd = this.GetSearchCommand(searchTerm, maxResults);

        var packages = from p in ReadPackages(cmd)
                       group p by p.Name into g
                       from p in g.MaxByGroup(p => p.Version)
                       select p;

        foreach (var p in packages)
            yield return p;
    }

    /// <summary>
    /// Column indexes follow the CREATE TABLE order, because the queries use SELECT *. That order
    /// is name, version, architecture, location, then the primary, other and filelist blobs. Rows
    /// without Primary_Bytes (column 4) are skipped, since only the primary feed supplies the
    /// location and core data.
    /// </summary>
    private static IEnumerable<IndexedRpmConnectorPackage> ReadPackages(SQLiteCommand cmd)
    {
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            if (reader.IsDBNull(4))
                continue;

            yield return new IndexedRpmConnectorPackage(
                reader.GetString(0),
                PackageVersion<FullRpmVersion>.Parse(reader.GetString(1)),
                reader.GetString(2),
                reader.GetString(3),
                (byte[])reader.GetValue(4),
                !reader.IsDBNull(5) ? (byte[])reader.GetValue(5) : null,
                !reader.IsDBNull(6) ? (byte[])reader.GetValue(6) : null
            );
        }
    }
    private static byte[] CopyElement(XmlReader reader) => PrivobexLib.UTF8Encoding.GetBytes(reader.ReadOuterXml());

    /// <summary>
    /// The constructor takes connector before config, while the base class takes config before
    /// connector. Keep the argument order here in step with both.
    /// </summary>
    static RpmConnectorIndex ICachedIndexFile<RpmConnectorIndex, RpmConnector>.Attach(SQLiteConnection connection, Dictionary<string, string> config, RpmConnector connector) => new(connection, connector, config);
    /// <summary>
    /// The composite primary key lets the three Insert scripts upsert into a single row per
    /// package. Each feed only overwrites its own columns.
    /// </summary>
    static string ICachedIndexFile<RpmConnectorIndex, RpmConnector>.InitializeScript => """
        CREATE TABLE "Packages"
        (
            "Package_Name" TEXT NOT NULL,
            "Package_Version" TEXT NOT NULL,
            "Architecture_Name" TEXT NOT NULL,
            "Location_Text" TEXT,
            "Primary_Bytes" BLOB,
        	"Other_Bytes" BLOB,
        	"FileList_Bytes" BLOB,

            CONSTRAINT "PK__Packages"
                PRIMARY KEY ("Package_Name", "Package_Version", "Architecture_Name")
        );
        """;

    /// <summary>
    /// The caller owns and disposes the returned command. A blank or whitespace-only term lists
    /// names alphabetically without filtering.
    /// </summary>
    private SQLiteCommand GetSearchCommand(string searchTerm, int maxResults)
    {
        if (string.IsNullOrWhiteSpace(searchTerm))
        {
            var cmd = new SQLiteCommand(Scripts.SelectAllPackages, this.Connection);
            cmd.Parameters.AddWithValue("@Max_Count", maxResults);
            return cmd;
        }
        else
        {
            var cmd = new SQLiteCommand(Scripts.SearchAllPackages, this.Connection);
            // The term is wrapped in % on both sides so that LIKE matches it anywhere in the name.
            // SQLite's LIKE ignores case for ASCII letters.
            cmd.Parameters.AddWithValue("@SearchTerm_Text", "%" + searchTerm + "%");
            cmd.Parameters.AddWithValue("@Max_Count", maxResults);
            return cmd;
        }
    }

    private static class Scripts
    {
        /// <summary>
        /// If the key already exists, only the primary blob and location are replaced, and the
        /// other and filelist blobs written earlier stay in place.
        /// </summary>
        public const string InsertPackagePrimaryScript = """
            INSERT INTO "Packages"
            (
                "Package_Name",
                "Package_Version",
                "Architecture_Name",
                "Primary_Bytes",
                "Location_Text"
            )
            VALUES
            (
                @Package_Name,
                @Package_Version,
                @Architecture_Name,
                @Primary_Bytes,
                @Location_Text
            )
            ON CONFLICT DO UPDATE SET "Primary_Bytes" = @Primary_Bytes,
                                      "Location_Text" = @Location_Text;
            """;
        public const string InsertPackageOtherScript = """
            INSERT INTO "Packages"
            (
                "Package_Name",
                "Package_Version",
                "Architecture_Name",
                "Other_Bytes"
            )
            VALUES
            (
                @Package_Name,
                @Package_Version,
                @Architecture_Name,
                @Other_Bytes
            )
            ON CONFLICT DO UPDATE SET "Other_Bytes" = @Other_Bytes;
            """;
        public const string InsertPackageFileListScript = """
            INSERT INTO "Packages"
            (
                "Package_Name",
                "Package_Version",
                "Architecture_Name",
                "FileList_Bytes"
            )
            VALUES
            (
                @Package_Name,
                @Package_Version,
                @Architecture_Name,
                @FileList_Bytes
            )
            ON CONFLICT DO UPDATE SET "FileList_Bytes" = @FileList_Bytes;
            """;
        /// <summary>
        /// LIMIT is inside the subquery, so it caps the number of distinct names, not the number of
        /// rows returned.
        /// </summary>
        public const string SelectAllPackages = """
            SELECT *
              FROM "Packages"
             WHERE "Package_Name" IN (SELECT DISTINCT "Package_Name"
                                        FROM "Packages"
                                       ORDER BY "Package_Name"
                                       LIMIT @Max_Count);
            """;
        public const string SearchAllPackages = """
            SELECT *
              FROM "Packages"
             WHERE "Package_Name" IN (SELECT DISTINCT "Package_Name"
                                        FROM "Packages"
                                       WHERE "Package_Name" LIKE @SearchTerm_Text
                                       ORDER BY "Package_Name"
                                       LIMIT @Max_Count);
            """;
    }
}
