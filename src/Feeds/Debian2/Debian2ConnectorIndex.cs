/*
 * Caches Debian package index stanzas in SQLite, one index row per component and architecture pair
 * with the packages read from it. UpdateIndexAsync compares a supplied hash with the stored one;
 * when they differ it upserts the index row, deletes that index's packages, then streams the
 * stanzas in. For each stanza it stores name, version, filename and the control bytes with the
 * Filename line cut out. The query methods join packages to their index row to list, search, look
 * up or dump them. Most are lazy iterators, so their command and reader stay open until
 * enumeration ends or the enumerator is disposed.
 */
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;

namespace Privobex.AlreFen.Feeds.Debian2;
internal sealed class Debian2ConnectorIndex : CachedIndexFile, ICachedIndexFile<Debian2ConnectorIndex, Debian2Connector>
{
    /// <summary>
    /// Private, so instances are only made through the Attach interface member below.
    /// </summary>
    private Debian2ConnectorIndex(SQLiteConnection conn, Dictionary<string, string> config, Debian2Connector connector)
        : base(conn, config, connector)
    {
    }

    /// <summary>
    /// Hash is the stored bytes as last written; PackageCount counts rows for the index, so two
    /// versions of one name count twice.
    /// </summary>
    public sealed record PackageIndexState(string Component, string Architecture, byte[] Hash, long PackageCount);

    /// <summary>
    /// Explicit static interface implementation, so it is reached only through the ICachedIndexFile
    /// type, for example from generic code over that interface.
    /// </summary>
    static Debian2ConnectorIndex ICachedIndexFile<Debian2ConnectorIndex, Debian2Connector>.Attach(
        SQLiteConnection connection,
        Dictionary<string, string> config,
        Debian2Connector connector
    ) => new(connection, config, connector);

    /// <summary>
    /// The u8 literal returns a span over constant UTF-8 data, so reading this property allocates
    /// nothing.
    /// </summary>
    private static ReadOnlySpan<byte> FilenameField => "Filename:"u8;

    /// <summary>
    /// Pairs with InitializeScript, which creates the schema that version 1 describes.
    /// </summary>
    public static int CurrentSchemaVersion => 1;

    public static string InitializeScript => Scripts.CreateSchemaScript;

    /// <summary>
    /// Returns false and leaves the data untouched when the stored hash for this pair equals hash.
    /// The stanzas factory is invoked only after that check, so no source enumeration starts when
    /// nothing changed.
    /// </summary>
    public async Task<bool> UpdateIndexAsync(string component, string architecture, byte[] hash, Func<IAsyncEnumerable<ReadOnlyMemory<byte>>> stanzas)
    {
        if (!this.IsUpdateRequired(component, architecture, hash))
            return false;

        // The upsert writes the new hash and returns the row id, whether the row was inserted or
        // already existed.
        var indexId = this.EnsureIndexRow(component, architecture, hash);
        // Deleting first means versions missing from the new stanzas do not survive from the
        // previous load.
        this.ClearPackageIndex(indexId);

        // One prepared command serves every stanza. Parameters are later set by position, so their
        // index follows the order of these Add calls.
        using var cmd = new SQLiteCommand(Scripts.InsertPackageScript, this.Connection);
        cmd.Parameters.Add("@PackageIndex_Id", DbType.Int64);
        cmd.Parameters.Add("@Package_Name", DbType.String);
        cmd.Parameters.Add("@Package_Version", DbType.String);
        cmd.Parameters.Add("@Control_Bytes", DbType.Binary);
        cmd.Parameters.Add("@Filename_Text", DbType.String);

        // The index id does not change across stanzas, so it is set once outside the loop.
        cmd.Parameters[0].Value = indexId;
        await foreach (var stanza in stanzas())
        {
            // Stanzas lacking a Package field, a Version field or a non-empty Filename line are
            // skipped without error.
            if (TryExtractItems(stanza.Span, out var name, out var version, out var fileName, out var munged))
            {
                cmd.Parameters[1].Value = name;
                cmd.Parameters[2].Value = version;
                cmd.Parameters[3].Value = munged;
                cmd.Parameters[4].Value = fileName;

                // A repeated (index, name, version) hits the primary key and ON CONFLICT DO
                // NOTHING, so the first stanza with that key wins.
                cmd.ExecuteNonQuery();
            }
        }

        return true;
    }

    /// <summary>
    /// VACUUM rebuilds the database file, returning space freed by the deletes in
    /// ClearPackageIndex.
    /// </summary>
    public void Vacuum()
    {
        using var cmd = new SQLiteCommand("VACUUM", this.Connection);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Counts distinct names across every index, so a name present in two architectures counts
    /// once. SQLite returns COUNT as a 64-bit integer, hence the long cast.
    /// </summary>
    public long GetPackageCount()
    {
        using var cmd = new SQLiteCommand(Scripts.SelectPackageCount, this.Connection);
        return (long)cmd.ExecuteScalar()!;
    }

    /// <summary>
    /// maxCount limits distinct names, not rows: each chosen name brings all its versions in every
    /// index. Null becomes int.MaxValue, in effect no limit.
    /// </summary>
    public IEnumerable<IndexedDebianConnectorPackage> ListPackages(int? maxCount = null)
    {
        using var cmd = new SQLiteCommand(Scripts.SelectAllPackages, this.Connection);
        cmd.Parameters.AddWithValue("@Max_Count", maxCount ?? int.MaxValue);
        foreach (var p in this.ReadPackages(cmd))
            yield return p;
    }
    /// <summary>
    /// Yields every row with that exact name, across all components, architectures and versions.
    /// </summary>
    public IEnumerable<IndexedDebianConnectorPackage> GetPackage(string packageName)
    {
        using var cmd = new SQLiteCommand(Scripts.SelectPackage, this.Connection);
        cmd.Parameters.AddWithValue("@Package_Name", packageName);
        using var iterator = this.ReadPackages(cmd).GetEnumerator();

        while (iterator.MoveNext())
            yield return iterator.Current;
    }

    /// <summary>
    /// Component and architecture are unique per index row, and name plus version are unique within
    /// an index, so at most one row matches. FirstOrDefault disposes the iterator after it, which
    /// closes the reader. The result is null when nothing matches.
    /// </summary>
    public IndexedDebianConnectorPackage? GetPackageFile(string component, string architecture, string name, string version)
    {
        using var cmd = new SQLiteCommand(Scripts.SelectPackageFile, this.Connection);
        cmd.Parameters.AddWithValue("@Component_Name", component);
        cmd.Parameters.AddWithValue("@Architecture_Name", architecture);
        cmd.Parameters.AddWithValue("@Package_Name", name);
        cmd.Parameters.AddWithValue("@Package_Version", version);

        return this.ReadPackages(cmd).FirstOrDefault();
    }

    /// <summary>
    /// Control bytes come back as stored, without their Filename line; the filename is not selected
    /// here.
    /// </summary>
    public IEnumerable<IndexedPackageStanza> GetIndex(string component, string architecture)
    {
        using var cmd = new SQLiteCommand(Scripts.SelectIndex, this.Connection);
        cmd.Parameters.AddWithValue("@Component_Name", component);
        cmd.Parameters.AddWithValue("@Architecture_Name", architecture);

        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            var name = reader.GetString(0);
            var version = reader.GetString(1);
            var controlBytes = (byte[])reader.GetValue(2);

            yield return new IndexedPackageStanza(name, version, controlBytes);
        }
    }

    /// <summary>
    /// The term is wrapped in % for a substring LIKE match. Any % or _ in searchTerm also act as
    /// wildcards. SQLite's LIKE ignores case for ASCII letters by default.
    /// </summary>
    public IEnumerable<IndexedDebianConnectorPackage> SearchPackages(string searchTerm, int? maxCount)
    {
        using var cmd = new SQLiteCommand(Scripts.SearchAllPackages, this.Connection);
        cmd.Parameters.AddWithValue("@SearchTerm_Text", "%" + searchTerm + "%");
        cmd.Parameters.AddWithValue("@Max_Count", maxCount ?? int.MaxValue);
        foreach (var p in this.ReadPackages(cmd))
            yield return p;
    }

    public IEnumerable<PackageIndexState> GetStates()
    {
        using var cmd = new SQLiteCommand(Scripts.SelectIndexes, this.Connection);
        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            var component = reader.GetString(0);
            var architecture = reader.GetString(1);
            var hash = (byte[])reader.GetValue(2);
            var packageCount = (long)reader.GetValue(3);

            yield return new PackageIndexState(component, architecture, hash, packageCount);
        }
    }

    /// <summary>
    /// Relies on the column order name, version, control bytes, component, architecture, filename.
    /// Every SELECT passed here must keep that order.
    /// </summary>
    private IEnumerable<IndexedDebianConnectorPackage> ReadPackages(SQLiteCommand cmd)
    {
        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            var name = reader.GetString(0);
            var version = reader.GetString(1);
            var controlBytes = (byte[])reader.GetValue(2);
            var component = reader.GetString(3);
            var architecture = reader.GetString(4);
            var fileName = reader.GetString(5);

            yield return new IndexedDebianConnectorPackage(name, version, controlBytes, component, architecture, fileName);
        }
    }

    /// <summary>
    /// ON CONFLICT without a target covers the unique (component, architecture) constraint.
    /// RETURNING yields the id on both the insert and the update path.
    /// </summary>
    private long EnsureIndexRow(string component, string architecture, byte[] hash)
    {
        using var cmd = new SQLiteCommand(Scripts.InsertOrUpdatePackageIndexScript, this.Connection);
        cmd.Parameters.AddWithValue("@Component_Name", component);
        cmd.Parameters.AddWithValue("@Architecture_Name", architecture);
        cmd.Parameters.AddWithValue("@Hash_Bytes", hash);

        var id = (long)cmd.ExecuteScalar()!;

        return id;
    }

    private bool IsUpdateRequired(string component, string architecture, byte[] hash)
    {
        using var cmd = new SQLiteCommand(Scripts.SelectPackageIndexScript, this.Connection);
        cmd.Parameters.AddWithValue("@Component_Name", component);
        cmd.Parameters.AddWithValue("@Architecture_Name", architecture);

        // No row makes ExecuteScalar return null rather than a byte[], so a pair seen for the
        // first time always needs an update.
        if (cmd.ExecuteScalar() is not byte[] cached)
            return true;

        return !cached.AsSpan().SequenceEqual(hash);
    }

    private void ClearPackageIndex(long indexId)
    {
        using var cmd = new SQLiteCommand(Scripts.ClearPackageIndexScript, this.Connection);
        cmd.Parameters.AddWithValue("@PackageIndex_Id", indexId);

        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// The outs are set to null first, so each is assigned when an earlier step fails and the
    /// &amp;&amp; chain skips the later calls. name is assigned by the first call.
    /// </summary>
    private static bool TryExtractItems(ReadOnlySpan<byte> controlBytes, [MaybeNullWhen(false)] out string name, [MaybeNullWhen(false)] out string version, [MaybeNullWhen(false)] out string fileName, [MaybeNullWhen(false)] out byte[] mungedControl)
    {
        version = null;
        fileName = null;
        mungedControl = null;

        return DebianControlHelper.TryFindField(controlBytes, DebianControlHelper.PackageField, out name)
            && DebianControlHelper.TryFindField(controlBytes, DebianControlHelper.VersionField, out version)
            && TryExtractFilenameAndMungeControl(controlBytes, out fileName, out mungedControl);
    }

    /// <summary>
    /// From the slices, i is where the Filename line starts and j is its length before its
    /// terminator. For "Package: a\nFilename: p/a.deb\nSize: 1\n", i is 11 and j is 17. The value
    /// is bytes[20..28], " p/a.deb", trimmed to "p/a.deb". The head is "Package: a\n", and the tail
    /// starts at 29 after skipping the newline. The result is "Package: a\nSize: 1\n".
    /// </summary>
    internal static bool TryExtractFilenameAndMungeControl(ReadOnlySpan<byte> bytes, [MaybeNullWhen(false)] out string fileName, [MaybeNullWhen(false)] out byte[] mungedControl)
    {
        if (DebianControlHelper.TryFindLine(bytes, FilenameField, out var i, out var j) && j > 0)
        {
            // Whitespace is trimmed from the raw bytes before decoding, so the stored filename has
            // no padding around it.
            fileName = PrivobexLib.UTF8Encoding.GetString(bytes[(i + FilenameField.Length)..(i + j)].Trim(DebianControlHelper.Whitespace));

            var head = bytes[..i];
            var tail = bytes[(i + j + 1)..];

            // The output is a fresh array, so it outlives the caller's span.
            mungedControl = new byte[head.Length + tail.Length];

            head.CopyTo(mungedControl);
            tail.CopyTo(mungedControl.AsSpan(head.Length));

            return true;
        }
        else
        {
            fileName = null;
            mungedControl = null;
            return false;
        }
    }

    private static class Scripts
    {
        /// <summary>
        /// The correlated subquery gives 0 for an index whose packages were all cleared or never
        /// loaded.
        /// </summary>
        public const string SelectIndexes = """
            SELECT PI."Component_Name",
                   PI."Architecture_Name",
                   PI."Hash_Bytes",
                    (SELECT COUNT(*) FROM "Packages" P WHERE P."PackageIndex_Id" = PI."PackageIndex_Id") AS "Package_Count"
              FROM "PackageIndexes" PI;
            """;

        /// <summary>
        /// Reads only the columns GetIndex expects, in its reader order.
        /// </summary>
        public const string SelectIndex = """
        SELECT P."Package_Name",
               P."Package_Version",
               P."Control_Bytes"
          FROM "Packages" P
               INNER JOIN "PackageIndexes" PI
                       ON PI."PackageIndex_Id" = P."PackageIndex_Id"
         WHERE PI."Component_Name" = @Component_Name
           AND PI."Architecture_Name" = @Architecture_Name;
        """;

        public const string SelectPackageFile = """
        SELECT P."Package_Name",
               P."Package_Version",
               P."Control_Bytes",
               PI."Component_Name",
               PI."Architecture_Name",
               P."Filename_Text"
          FROM "Packages" P
               INNER JOIN "PackageIndexes" PI
                       ON PI."PackageIndex_Id" = P."PackageIndex_Id"
         WHERE PI."Component_Name" = @Component_Name
           AND PI."Architecture_Name" = @Architecture_Name
           AND P."Package_Name" = @Package_Name
           AND P."Package_Version" = @Package_Version;
        """;

        public const string SelectAllPackages = """
        SELECT P."Package_Name",
               P."Package_Version",
               P."Control_Bytes",
               PI."Component_Name",
               PI."Architecture_Name",
               P."Filename_Text"
          FROM "Packages" P
               INNER JOIN "PackageIndexes" PI
                       ON PI."PackageIndex_Id" = P."PackageIndex_Id"
         WHERE P."Package_Name" IN (SELECT DISTINCT "Package_Name"
                                      FROM "Packages"
                                     ORDER BY "Package_Name"
                                     LIMIT @Max_Count);
        """;


        /// <summary>
        /// Same shape as SelectAllPackages, with the LIKE filter applied before the name limit.
        /// </summary>
        public const string SearchAllPackages = """
        SELECT P."Package_Name",
               P."Package_Version",
               P."Control_Bytes",
               PI."Component_Name",
               PI."Architecture_Name",
               P."Filename_Text"
          FROM "Packages" P
               INNER JOIN "PackageIndexes" PI
                       ON PI."PackageIndex_Id" = P."PackageIndex_Id"
         WHERE P."Package_Name" IN (SELECT DISTINCT "Package_Name"
                                      FROM "Packages"
                                     WHERE "Package_Name" LIKE @SearchTerm_Text
                                     ORDER BY "Package_Name"
                                     LIMIT @Max_Count);
        """;

        /// <summary>
        /// Matches the name only, so a package may return several rows.
        /// </summary>
        public const string SelectPackage = """
        SELECT P."Package_Name",
               P."Package_Version",
               P."Control_Bytes",
               PI."Component_Name",
               PI."Architecture_Name",
               P."Filename_Text"
          FROM "Packages" P
               INNER JOIN "PackageIndexes" PI
                       ON PI."PackageIndex_Id" = P."PackageIndex_Id"
         WHERE P."Package_Name" = @Package_Name;
        """;


        public const string SelectPackageCount = """
        SELECT COUNT(DISTINCT "Package_Name")
          FROM "Packages";
        """;

        /// <summary>
        /// Only Hash_Bytes changes on conflict, so the id and the packages keyed to it stay valid.
        /// </summary>
        public const string InsertOrUpdatePackageIndexScript = """
        INSERT INTO "PackageIndexes"
        (
            "Component_Name",
            "Architecture_Name",
            "Hash_Bytes"
        )
        VALUES
        (
            @Component_Name,
            @Architecture_Name,
            @Hash_Bytes
        )
        ON CONFLICT DO UPDATE SET "Hash_Bytes" = @Hash_Bytes
        RETURNING "PackageIndex_Id";
        """;

        /// <summary>
        /// The conflict clause relies on PK__Packages below to drop duplicate stanzas.
        /// </summary>
        public const string InsertPackageScript = """
        INSERT INTO "Packages"
        (
            "PackageIndex_Id",
            "Package_Name",
            "Package_Version",
            "Control_Bytes",
            "Filename_Text"
        )
        VALUES
        (
            @PackageIndex_Id,
            @Package_Name,
            @Package_Version,
            @Control_Bytes,
            @Filename_Text
        )
        ON CONFLICT DO NOTHING;
        """;

        /// <summary>
        /// Removes the packages of one index; the PackageIndexes row itself is kept.
        /// </summary>
        public const string ClearPackageIndexScript = """
        DELETE
          FROM "Packages"
         WHERE "PackageIndex_Id" = @PackageIndex_Id;
        """;


        /// <summary>
        /// Returns the single hash for the pair, or no row when the pair has never been stored.
        /// </summary>
        public const string SelectPackageIndexScript = """
        SELECT "Hash_Bytes"
          FROM "PackageIndexes"
         WHERE "Component_Name" = @Component_Name
           AND "Architecture_Name" = @Architecture_Name;
        """;


        /// <summary>
        /// INTEGER PRIMARY KEY makes PackageIndex_Id an alias of the rowid, which RETURNING
        /// reports. The composite primary key on Packages is what lets the same name and version
        /// exist in different indexes but only once per index.
        /// </summary>
        public const string CreateSchemaScript = """
        CREATE TABLE "PackageIndexes"
        (
            "PackageIndex_Id" INTEGER PRIMARY KEY,
            "Component_Name" TEXT NOT NULL,
            "Architecture_Name" TEXT NOT NULL,
            "Hash_Bytes" BLOB NOT NULL,

            CONSTRAINT "UQ__PackageIndexes"
                UNIQUE ("Component_Name", "Architecture_Name")
        );

        CREATE TABLE "Packages"
        (
            "PackageIndex_Id" INTEGER NOT NULL,
            "Package_Name" TEXT NOT NULL,
            "Package_Version" TEXT NOT NULL,
            "Control_Bytes" BLOB NOT NULL,
            "Filename_Text" TEXT NOT NULL,

            CONSTRAINT "PK__Packages"
                PRIMARY KEY ("PackageIndex_Id", "Package_Name", "Package_Version"),

            CONSTRAINT "FK__Packages__PackageIndexes"
                FOREIGN KEY ("PackageIndex_Id")
                REFERENCES "PackageIndexes" ("PackageIndex_Id")
        );
        """;
    }
}
