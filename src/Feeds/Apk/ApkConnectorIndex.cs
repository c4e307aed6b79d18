/*
 * Keeps a local SQLite cache of APK package metadata and lets callers look packages up by name,
 * version, architecture or file name, or search them by name. Open reuses an existing database
 * only when its OtherData table reports schema version 1; otherwise it deletes the file and builds
 * the schema again. Update upserts a batch of packages together with the feed's ETag and
 * LastModified values in one transaction. Every query method builds a parameterized command and
 * streams rows through ReadPackages. The config snapshot is read only at Open, and the instance
 * owns the connection until Dispose.
 */
using System.Data;
using System.Data.SQLite;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.IO;

namespace Privobex.AlreFen.Feeds.Apk;

/// <summary>
/// Encapsulates a SQLite database used for indexing and searching
/// APK feeds on the local filesystem.
/// </summary>
internal sealed class ApkConnectorIndex : IDisposable
{
    /// <summary>
    /// Shared by every command in the class. Lazy query results keep a reader open on it until they
    /// are fully enumerated, so it must outlive any enumeration in progress.
    /// </summary>
    private readonly SQLiteConnection connection;
    private readonly ApkConnector connector;
    /// <summary>
    /// Snapshot of OtherData taken when the database was opened; it is empty for a freshly created
    /// file. Update writes to the table but never refreshes this dictionary, so ETag and
    /// LastModified keep their opening values.
    /// </summary>
    private readonly Dictionary<string, string> config;

    private ApkConnectorIndex(SQLiteConnection connection, ApkConnector connector, Dictionary<string, string> config)
    {
        this.connection = connection;
        this.connector = connector;
        this.config = config;
    }

    /// <summary>
    /// Returns null when the key is absent, which is always the case for a newly created database.
    /// </summary>
    public string? ETag => this.config.TryGetValue("ETag", out var etag) ? etag : null;

    public string? LastModified => this.config.TryGetValue("LastModified", out var modified) ? modified : null;

    /// <summary>
    /// Opens or creates a SQLite index database.
    /// </summary>
    /// <param name="fileName">SQLite database file to open or create.</param>
    /// <param name="connector">Connector associated with the index.</param>
    /// <returns>A new <see cref="ApkConnectorIndex"/> instance.</returns>
    public static ApkConnectorIndex Open(string fileName, ApkConnector connector)
    {
        // FailIfMissing is false, so opening a path that does not exist creates an empty database
        // file there.
        var builder = new SQLiteConnectionStringBuilder
        {
            DataSource = fileName,
            FailIfMissing = false
        };

        if (FileEx.Exists(fileName))
        {
            SQLiteConnection? connection = null;

            try
            {
                // The second argument is true only for paths that begin with a backslash, such as
                // UNC network paths.
                connection = new SQLiteConnection(builder.ToString(), fileName.StartsWith('\\'));
                connection.Open();

                var config = ReadConfig(connection);
                // Only the exact version 1 is accepted. A missing key, another number, or text
                // that int.Parse rejects all fall through to deleting and rebuilding the file; a
                // parse exception reaches the empty catch.
                if (config.TryGetValue("SchemaVersion", out var schemaVersion) && int.Parse(schemaVersion!) == 1)
                    return new ApkConnectorIndex(connection, connector, config!);
            }
            catch { }

            // Reached after any failure, including a corrupt file or a missing OtherData table in
            // ReadConfig. The connection is closed before the delete so the file is not held open.
            connection?.Dispose();

            // Discards every cached package. The index stays empty until the next Update refills
            // it.
            FileEx.Delete(fileName);
        }
        else
        {
            // SQLite creates the database file but not its folders, so the parent directory is
            // created first.
            DirectoryEx.Create(PathEx.GetDirectoryName(fileName));
        }

        var conn = new SQLiteConnection(builder.ToString(), fileName.StartsWith('\\'));
        conn.Open();

        using var script = new SQLiteCommand
        (
            Scripts.CreateSchemaScript,
            conn
        );

        // Creates both tables, seeds SchemaVersion 1 so a later Open accepts the file, and adds
        // the file-name index.
        script.ExecuteNonQuery();

        // Empty config, so both ETag and LastModified read as null on this instance.
        return new ApkConnectorIndex(conn, connector, []);
    }

    /// <summary>
    /// Updates the index with package metadata
    /// </summary>
    /// <param name="packages">Packages to write to the index.</param>
    /// <param name="etag">ETag received from the feed, if the feed received one.</param>
    /// <param name="modified">Modified timestamp received from the feed, if the feed received one.</param>
    public void Update(IEnumerable<IndexedApkConnectorPackage> packages, string? etag, string? modified)
    {
        // All package upserts and both config writes commit together. If anything throws before
        // Commit, disposing the transaction rolls the whole batch back.
        using (var transaction = this.connection.BeginTransaction())
        using (var script = new SQLiteCommand(Scripts.InsertPackageScript, this.connection, transaction))
        {
            // The four parameters are created once and reused for every package. They are
            // addressed by position 0 to 3 in exactly this order.
            script.Parameters.Add("@Package_Name", DbType.String);
            script.Parameters.Add("@Package_Version", DbType.String);
            script.Parameters.Add("@Architecture_Name", DbType.String);
            script.Parameters.Add("@PkgInfo_Bytes", DbType.Binary);

            // Upserts one row per package. For name zlib and version 1.3-r0, the SQL stores the
            // file name zlib-1.3-r0.apk; a repeated name, version and architecture only replaces
            // PkgInfo.
            foreach (var pkg in packages)
            {
                script.Parameters[0].Value = pkg.Name;
                script.Parameters[1].Value = pkg.Version;
                script.Parameters[2].Value = pkg.Arch;
                script.Parameters[3].Value = pkg.PkgInfo;

                script.ExecuteNonQuery();
            }

            // Empty strings become null, so UpdateConfigValue deletes the key instead of storing
            // an empty value.
            UpdateConfigValue("ETag", AH.NullIf(etag, string.Empty), transaction);
            UpdateConfigValue("LastModified", AH.NullIf(modified, string.Empty), transaction);

            transaction.Commit();
        }
    }

    /// <summary>
    /// Gets the number of unique packages in the index.
    /// </summary>
    /// <returns>A package count.</returns>
    public long GetPackageCount()
    {
        using var cmd = new SQLiteCommand
        (
            """
            SELECT COUNT(DISTINCT "Package_Name") FROM "Packages";
            """,
            this.connection
        );

        // Counts distinct names: a package indexed under three versions counts once. SQLite
        // returns the count as a 64-bit integer, which is why it is cast to long.
        return (long)cmd.ExecuteScalar()!;
    }

    /// <summary>
    /// Gets all packages with the specified name from the database.
    /// </summary>
    /// <param name="name">Name for which to search.</param>
    /// <returns>Sequence of <see cref="IndexedApkConnectorPackage"/> instances.</returns>
    public IEnumerable<IndexedApkConnectorPackage> GetPackages(string name)
    {
        // The method is an iterator, so the query only runs once the caller starts enumerating.
        // The command and reader are disposed when enumeration ends or the enumerator is disposed.
        using var command = new SQLiteCommand
        (
            """
            SELECT * FROM "Packages" WHERE "Package_Name" = @Package_Name;
            """,
            this.connection
        );

        command.Parameters.AddWithValue("@Package_Name", name);
        foreach (var package in ReadPackages(command))
            yield return package;
    }

    /// <summary>
    /// Gets all packages with the specified name and version from the database.
    /// </summary>
    /// <param name="name">Name for which to search.</param>
    /// <param name="version">Version for which to search.</param>
    /// <returns>Sequence of <see cref="IndexedApkConnectorPackage"/> instances.</returns>
    public IEnumerable<IndexedApkConnectorPackage> GetPackages(string name, string version)
    {
        // This can yield several rows, one per architecture, because architecture is part of the
        // primary key.
        using var command = new SQLiteCommand
        (
            """
            SELECT * FROM "Packages" WHERE "Package_Name" = @Package_Name AND "Package_Version" = @Package_Version;
            """,
            this.connection
        );

        command.Parameters.AddWithValue("@Package_Name", name);
        command.Parameters.AddWithValue("@Package_Version", version);
        foreach (var package in ReadPackages(command))
            yield return package;
    }

    /// <summary>
    /// Gets all packages for the specified architecture from the database.
    /// </summary>
    /// <param name="arch">Architecture for which to search.</param>
    /// <returns>Sequence of <see cref="IndexedApkConnectorPackage"/> instances.</returns>
    public IEnumerable<IndexedApkConnectorPackage> GetPackagesForArch(string arch)
    {
        // Returns every name and version stored for the architecture, in whatever order SQLite
        // produces.
        using var command = new SQLiteCommand
        (
            """
            SELECT * FROM "Packages" WHERE "Architecture_Name" = @Architecture_Name;
            """,
            this.connection
        );

        command.Parameters.AddWithValue("@Architecture_Name", arch);
        foreach (var package in ReadPackages(command))
            yield return package;
    }

    /// <summary>
    /// Gets a unique package from the specified name, version, and architecture.
    /// </summary>
    /// <param name="name">Name of the package.</param>
    /// <param name="version">Version of the package.</param>
    /// <param name="arch">Architecture of the package.</param>
    /// <returns>New <see cref="IndexedApkConnectorPackage"/> instance, or null if the package was not found.</returns>
    public IndexedApkConnectorPackage? GetPackage(string name, string version, string arch)
    {
        // Name, version and architecture together form the primary key, so at most one row
        // matches. FirstOrDefault returns null when none does.
        using var command = new SQLiteCommand
        (
            """
            SELECT * FROM "Packages" WHERE "Package_Name" = @Package_Name AND "Package_Version" = @Package_Version AND "Architecture_Name" = @Architecture_Name;
            """,
            this.connection
        );

        command.Parameters.AddWithValue("@Package_Name", name);
        command.Parameters.AddWithValue("@Package_Version", version);
        command.Parameters.AddWithValue("@Architecture_Name", arch);

        return ReadPackages(command).FirstOrDefault();
    }

    /// <summary>
    /// Matches the FileName_Text value composed at insert time and uses IX__Packages__FileName. It
    /// returns the first matching row, or null when there is none.
    /// </summary>
    public IndexedApkConnectorPackage? GetPackageFromFileName(string arch, string fileName)
    {
        using var command = new SQLiteCommand
        (
            """
            SELECT * FROM "Packages" WHERE "Architecture_Name" = @Architecture_Name AND "FileName_Text" = @FileName_Text;
            """,
            this.connection
        );

        command.Parameters.AddWithValue("@Architecture_Name", arch);
        command.Parameters.AddWithValue("@FileName_Text", fileName);

        return ReadPackages(command).FirstOrDefault();
    }

    /// <summary>
    /// Searches the database for keywords.
    /// </summary>
    /// <param name="searchTerm">Search term.</param>
    /// <param name="maxResults">Maximum number of packages to return.</param>
    /// <returns>Sequence of matching <see cref="IndexedApkConnectorPackage"/> instances.</returns>
    public IEnumerable<IndexedApkConnectorPackage> SearchPackages(string searchTerm, int maxResults)
    {
        // maxResults limits distinct package names, not rows. A name with several versions or
        // architectures therefore returns several rows before the grouping narrows each name by
        // Version.
        using var cmd = this.CreateSearchCommand(searchTerm, maxResults);
        var packages = ReadPackages(cmd)
            .GroupBy(p => p.Name) // take latest per package name
            .SelectMany(g => g.MaxByGroup(p => p.Version));
        foreach (var package in packages)
            yield return package;
    }

    /// <summary>
    /// Columns are read by position and rely on the table's column order: name, version,
    /// architecture, PkgInfo. The fifth column, FileName_Text, is ignored. The version text is
    /// parsed with PackageVersion&lt;ApkVersion&gt;.Parse.
    /// </summary>
    private static IEnumerable<IndexedApkConnectorPackage> ReadPackages(SQLiteCommand cmd)
    {
        using var packages = cmd.ExecuteReader();
        while (packages.Read())
        {
            yield return new IndexedApkConnectorPackage(
                packages.GetString(0),
                PackageVersion<ApkVersion>.Parse(packages.GetString(1), null),
                packages.GetString(2),
                (byte[])packages.GetValue(3)
            );
        }
    }

    public void Dispose() => this.connection.Dispose();

    /// <summary>
    /// A non-null value upserts the key and a null value deletes it. Both commands run inside the
    /// caller's transaction, so they commit or roll back with the package batch.
    /// </summary>
    private void UpdateConfigValue(string key, string? value, SQLiteTransaction transaction)
    {
        if (value != null)
        {
            using var cmd = new SQLiteCommand(Scripts.UpdateOtherData, this.connection, transaction);
            cmd.Parameters.AddWithValue("@Key_Name", key);
            cmd.Parameters.AddWithValue("@Value_Text", value);
            cmd.ExecuteNonQuery();
        }
        else
        {
            using var cmd = new SQLiteCommand(Scripts.DeleteOtherData, this.connection, transaction);
            cmd.Parameters.AddWithValue("@Key_Name", key);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Loads every key, keeping SQL NULL values as null. It throws if the OtherData table does not
    /// exist, and Open catches that to trigger a rebuild.
    /// </summary>
    private static Dictionary<string, string?> ReadConfig(SQLiteConnection conn)
    {
        using var cmd = new SQLiteCommand("SELECT Key_Name, Value_Text FROM OtherData", conn);
        using var reader = cmd.ExecuteReader();

        var table = new Dictionary<string, string?>();
        while (reader.Read())
        {
            var key = reader.GetString(0);
            var value = reader.IsDBNull(1) ? null : reader.GetString(1);
            table[key] = value;
        }

        return table;
    }

    /// <summary>
    /// A null, empty or whitespace-only term lists the first maxResults package names in
    /// alphabetical order. Any other term matches names that contain it as a substring.
    /// </summary>
    private SQLiteCommand CreateSearchCommand(string? searchTerm, int maxResults)
    {
        SQLiteCommand cmd;

        if (string.IsNullOrWhiteSpace(searchTerm))
        {
            cmd = new SQLiteCommand(
                """
                SELECT *
                  FROM "Packages"
                 WHERE "Package_Name" IN (SELECT DISTINCT "Package_Name"
                                            FROM "Packages"
                                           ORDER BY "Package_Name"
                                           LIMIT @Max_Count);
                """,
                this.connection
            );
            cmd.Parameters.AddWithValue("@Max_Count", maxResults);
        }
        else
        {
            cmd = new SQLiteCommand(
                """
                SELECT *
                  FROM "Packages"
                 WHERE "Package_Name" IN (SELECT DISTINCT "Package_Name"
                                            FROM "Packages"
                                           WHERE "Package_Name" LIKE @SearchTerm_Text
                                           ORDER BY "Package_Name"
                                           LIMIT @Max_Count);
                """,
                this.connection
            );
            // The term is wrapped in % on both sides, so "ssl" matches both "openssl" and
            // "libssl3".
            cmd.Parameters.AddWithValue("@SearchTerm_Text", "%" + searchTerm + "%");
            cmd.Parameters.AddWithValue("@Max_Count", maxResults);
        }

        return cmd;
    }

    /// <summary>
    /// Contains scripts for interacting with the contained database.
    /// </summary>
    private static class Scripts
    {
        /// <summary>
        /// The composite primary key is the conflict target that the ON CONFLICT clause in
        /// InsertPackageScript relies on. The index covers GetPackageFromFileName's lookup.
        /// </summary>
        public const string CreateSchemaScript =
            """
            CREATE TABLE "OtherData"
            (
                "Key_Name" TEXT PRIMARY KEY NOT NULL,
                "Value_Text" TEXT
            );

            INSERT INTO "OtherData" ("Key_Name", "Value_Text") VALUES ('SchemaVersion', '1');

            CREATE TABLE "Packages"
            (
                "Package_Name" TEXT NOT NULL,
                "Package_Version" TEXT NOT NULL,
                "Architecture_Name" TEXT NOT NULL,
                "PkgInfo_Bytes" BINARY,
                "FileName_Text" TEXT NOT NULL,

                CONSTRAINT "PK__Packages"
                    PRIMARY KEY ("Package_Name", "Package_Version", "Architecture_Name")
            );

            CREATE INDEX "IX__Packages__FileName"
                ON "Packages" ("Architecture_Name", "FileName_Text");
            """;

        /// <summary>
        /// FileName_Text is built in SQL from the name and version parameters. On a key conflict
        /// only PkgInfo_Bytes is overwritten, so the stored file name stays as first written.
        /// </summary>
        public const string InsertPackageScript =
            """
            INSERT INTO "Packages"
            (
                "Package_Name",
                "Package_Version",
                "Architecture_Name",
                "PkgInfo_Bytes",
                "FileName_Text"
            )
            VALUES
            (
                @Package_Name,
                @Package_Version,
                @Architecture_Name,
                @PkgInfo_Bytes,
                @Package_Name || '-' || @Package_Version || '.apk'
            )
            ON CONFLICT DO UPDATE SET "PkgInfo_Bytes" = @PkgInfo_Bytes;
            """;

        /// <summary>
        /// Same text as the query that CreateSearchCommand builds for a blank search term.
        /// </summary>
        public const string SelectAllPackages =
            """
            SELECT *
              FROM "Packages"
             WHERE "Package_Name" IN (SELECT DISTINCT "Package_Name"
                                        FROM "Packages"
                                       ORDER BY "Package_Name"
                                       LIMIT @Max_Count);
            """;

        /// <summary>
        /// Same text as the query that CreateSearchCommand builds for a non-blank search term.
        /// </summary>
        public const string SearchAllPackages =
            """
            SELECT *
              FROM "Packages"
             WHERE "Package_Name" IN (SELECT DISTINCT "Package_Name"
                                        FROM "Packages"
                                       WHERE "Package_Name" LIKE @SearchTerm_Text
                                       ORDER BY "Package_Name"
                                       LIMIT @Max_Count);
            """;

        /// <summary>
        /// Key_Name is the primary key, so writing an existing key replaces its value instead of
        /// failing.
        /// </summary>
        public const string UpdateOtherData =
            """
            INSERT INTO "OtherData"
            (
                "Key_Name",
                "Value_Text"
            )
            VALUES
            (
                @Key_Name,
                @Value_Text
            )
            ON CONFLICT DO UPDATE SET "Value_Text" = @Value_Text;
            """;

        /// <summary>
        /// Deleting a key that is not present affects no rows and does not raise an error.
        /// </summary>
        public const string DeleteOtherData =
            """
            DELETE FROM "OtherData"
             WHERE "Key_Name" = @Key_Name;
            """;
    }
}
