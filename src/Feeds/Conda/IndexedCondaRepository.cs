/*
 * Keeps a local SQLite copy of a conda channel's index and answers package queries from it.
 * Channel-wide metadata goes in ChannelData, per-subdir build records go in RepoData, and
 * FetchInfo records when each part was last fetched. An update calls BeginChannelDataUpdate or
 * BeginRepoDataUpdate to lock and clear the old rows, then UpdateChannelIndex or UpdateRepoIndex
 * to stream the JSON feed into reusable insert commands. Queries join RepoData with ChannelData
 * and turn each row into a RemoteCondaPackage through ReadPackage. All of this runs over the
 * single connection held by the CachedIndexFile base.
 */
using System.Buffers;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Privobex.IO;
using Privobex.AlreFen.Feeds.Pypi;

#nullable enable

namespace Privobex.AlreFen.Feeds.Conda;

/// <summary>
/// Provides a connection to a cached conda channel index stored in a SQLite database.
/// </summary>
/// <remarks>
/// The way this file is used is heavily influenced by the file at https://conda.anaconda.org/conda-forge/.cache/indexes/indexed-conda-channel-5.sqlite.
/// </remarks>
internal sealed partial class IndexedCondaRepository : CachedIndexFile, ICachedIndexFile<IndexedCondaRepository, CondaConnector>
{
    /// <summary>
    /// Kept here as well as in the base so that ReadPackage can hand it to each RemoteCondaPackage
    /// it builds.
    /// </summary>
    private CondaConnector connector;

    /// <summary>
    /// Fetch info and the last fetch date are read once, here; later writes from WriteFetchInfo or
    /// SetLastFetchDate are not reflected in these properties on this instance.
    /// </summary>
    private IndexedCondaRepository(SQLiteConnection conn, Dictionary<string, string?> config, CondaConnector connector)
        : base(conn, config, connector)
    {
        (this.RepoFetchInfo, this.ChannelFetchInfo) = ReadFetchInfo(conn);
        this.connector = connector;

        // The value is stored as UTC ticks in text form by SetLastFetchDate; if the key is missing
        // or is not a whole number, LastFetchDate stays null.
        if (config.TryGetValue("LastFetchDate", out var lastFetchDateStr) && long.TryParse(lastFetchDateStr, out var lastFetchDateTicks))
        {
            this.LastFetchDate = new DateTime(lastFetchDateTicks, DateTimeKind.Utc);
        }
    }

    /// <summary>
    /// Rebuilt from the stored ticks with DateTimeKind.Utc, matching the DateTime.UtcNow value that
    /// was written.
    /// </summary>
    public DateTime? LastFetchDate { get; }
    /// <summary>
    /// Built from the FetchInfo row whose Subdir_Name is empty, which is the channel-level row
    /// written by UpdateChannelIndex.
    /// </summary>
    public CondaIndexFetchInfo? ChannelFetchInfo { get; }
    /// <summary>
    /// Keyed by subdir name, with one entry for each non-empty Subdir_Name row in FetchInfo.
    /// </summary>
    public IReadOnlyDictionary<string, CondaIndexFetchInfo> RepoFetchInfo { get; }
    /// <summary>
    /// Takes the latest publish date across the channel row and every subdir row.
    /// </summary>
    public DateTime? LastModifiedDate
    {
        get
        {
            // Starts from the channel's Modified value, or from default(DateTime) when there is no
            // channel row or it has no date.
            var mostRecent = this.ChannelFetchInfo?.Modified.GetValueOrDefault() ?? default;

            foreach (var fi in this.RepoFetchInfo.Values)
            {
                // A null Modified is never greater than a date, so subdirs without a publish date
                // are ignored.
                if (fi.Modified > mostRecent)
                    mostRecent = fi.Modified.GetValueOrDefault();
            }

            // If no row had a date, mostRecent is still default(DateTime), and that is passed to
            // NullIf.
            return mostRecent.NullIf(default(DateTime));
        }
    }

    /// <summary>
    /// Version of the table layout created by InitializeScript.
    /// </summary>
    static int ICachedIndexFile<IndexedCondaRepository, CondaConnector>.CurrentSchemaVersion => 1;
    static string? ICachedIndexFile<IndexedCondaRepository, CondaConnector>.InitializeScript => Scripts.CreateSchema;

    /// <summary>
    /// Wraps an already-open connection and its config dictionary in a new repository instance.
    /// </summary>
    static IndexedCondaRepository ICachedIndexFile<IndexedCondaRepository, CondaConnector>.Attach(SQLiteConnection connection, Dictionary<string, string?> config, CondaConnector connector) => new(connection, config, connector);

    /// <summary>
    /// Locks the repository for an update, and deletes all channel data.
    /// </summary>
    public bool BeginChannelDataUpdate()
    {
        // When the lock is not granted, this returns false and leaves ChannelData untouched.
        // BeginRepoDataUpdate throws in the same case instead.
        if (this.RequestExclusiveLock("Updating channel data"))
        {
            // This must run before UpdateChannelIndex, because ChannelData is keyed on
            // Package_Name and the insert has no conflict clause, so reinserting an existing
            // package would break the primary key.
            using var cmd = new SQLiteCommand("DELETE FROM ChannelData", this.Connection);
            cmd.ExecuteNonQuery();
            return true;
        }

        return false;
    }
    /// <summary>
    /// Locks the repository for an update, and deletes all data for the subdir.
    /// </summary>
    public void BeginRepoDataUpdate(string subdir)
    {
        // Unlike BeginChannelDataUpdate, a refused lock is an exception here, not a return value.
        if (!this.RequestExclusiveLock("Updating repo data for " + subdir))
            throw new InvalidOperationException("The index file could not be locked to update repo data for " + subdir + ".");

        // Only the given subdir's rows are removed, so the other subdirs keep their data while
        // this one is reloaded by UpdateRepoIndex.
        using var cmd = new SQLiteCommand("DELETE FROM RepoData WHERE Subdir_Name = @Subdir_Name", this.Connection);
        cmd.Parameters.AddWithValue("@Subdir_Name", subdir);
        cmd.ExecuteNonQuery();
    }
    /// <summary>
    /// Sets the last fetch date to the current time.
    /// </summary>
    /// <remarks>
    /// Does not save the changes.
    /// </remarks>
    public void SetLastFetchDate() => this.WriteConfigValue("LastFetchDate", DateTime.UtcNow.Ticks.ToString());

    /// <summary>
    /// Lists each subdir that has at least one RepoData row, so a subdir known only from
    /// ChannelData's Subdirs_Csv is not included.
    /// </summary>
    public IReadOnlyList<string> GetSubdirs()
    {
        using var cmd = new SQLiteCommand("SELECT DISTINCT Subdir_Name FROM RepoData", this.Connection);
        using var reader = cmd.ExecuteReader();

        var results = new List<string>();

        while (reader.Read())
        {
            results.Add(reader.GetString(0));
        }

        // Sorted with the default string comparer, giving a stable order whatever order SQLite
        // returns.
        results.Sort();

        return results;
    }
    /// <summary>
    /// This is an iterator, so the query only runs when enumeration starts, and the command and
    /// reader stay open until enumeration ends or is disposed. The connection must stay open that
    /// long.
    /// </summary>
    public IEnumerable<RemoteCondaPackage> SearchPackages(string searchTerm)
    {
        // RD.* comes first so that RepoData columns keep their table positions (MD5 at 8, SHA256
        // at 9, size at 10), which ReadPackage reads by number. Joining on both name and version
        // keeps only the builds whose version equals the one recorded in ChannelData for that
        // package. SQLite LIKE treats % and _ in the search term as wildcards.
        using var cmd = new SQLiteCommand("""
            SELECT RD.*,
                   CD.Flags_Value,
            	   CD.Description_Text,
            	   CD.DevUrl_Text,
            	   CD.DocSourceUrl_Text,
            	   CD.DocUrl_Text,
            	   CD.Home_Text,
            	   CD.Icon_Hash,
            	   CD.Icon_Url,
            	   CD.RunExports_Json,
            	   CD.SourceGitUrl_Text,
            	   CD.SourceUrl_Text,
            	   CD.Summary_Text
              FROM (SELECT Package_Name, Version_Text
                      FROM RepoData
                     GROUP BY Package_Name, Version_Text) AS RD_MAX
            		INNER JOIN RepoData RD
            		        ON RD.Package_Name = RD_MAX.Package_Name
            			   AND RD.Version_Text = RD_MAX.Version_Text
                   INNER JOIN ChannelData AS CD
            	           ON CD.Package_Name = RD.Package_Name
            			  AND CD.Version_Text = RD.Version_Text
              WHERE CD.Package_Name LIKE '%' || @SearchTerm_Text || '%'
                 OR CD.Summary_Text LIKE '%' || @SearchTerm_Text || '%'
             	 OR CD.Description_Text LIKE '%' || @SearchTerm_Text || '%'
            """, this.Connection);

        cmd.Parameters.AddWithValue("@SearchTerm_Text", searchTerm);

        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            yield return this.ReadPackage(reader);
        }
    }

    /// <summary>
    /// Reads the current row of any query that starts with RD.*, because the ordinals below are
    /// RepoData's column order.
    /// </summary>
    private RemoteCondaPackage ReadPackage(SQLiteDataReader reader)
    {
        // The manifest is built from the same current row, so the reader must not be advanced
        // before the hashes and size are read.
        var manifest = new CondaPackageManifest(reader);
        // Ordinals 8 and 9 are MD5_Hash and SHA256_Hash, stored as binary by WriteRepoPackageData.
        var md5Hash = ReadByteArray(reader, 8);
        var sha256Hash = ReadByteArray(reader, 9);
        var size = reader.GetInt64(10);

        return new RemoteCondaPackage(manifest, this.connector, md5Hash, sha256Hash, size);
    }

    /// <summary>
    /// Limits package versions, not result rows. The maxCount newest ChannelData rows by
    /// Timestamp_Value are chosen, and then every RepoData build of each one is returned. For
    /// example, maxCount 2 with three builds each yields six packages.
    /// </summary>
    public IEnumerable<RemoteCondaPackage> GetLatestPackages(int maxCount)
    {
        using var cmd = new SQLiteCommand("""
            SELECT RD.*,
                   CD.Flags_Value,
            	   CD.Description_Text,
            	   CD.DevUrl_Text,
            	   CD.DocSourceUrl_Text,
            	   CD.DocUrl_Text,
            	   CD.Home_Text,
            	   CD.Icon_Hash,
            	   CD.Icon_Url,
            	   CD.RunExports_Json,
            	   CD.SourceGitUrl_Text,
            	   CD.SourceUrl_Text,
            	   CD.Summary_Text
              FROM (SELECT Package_Name, Version_Text
                      FROM RepoData
                     GROUP BY Package_Name, Version_Text) AS RD_MAX
            		INNER JOIN RepoData RD
            		        ON RD.Package_Name = RD_MAX.Package_Name
            			   AND RD.Version_Text = RD_MAX.Version_Text
                   INNER JOIN (SELECT * FROM ChannelData ORDER BY Timestamp_Value DESC LIMIT @MaxResults_Count) AS CD
            	           ON CD.Package_Name = RD.Package_Name
            			  AND CD.Version_Text = RD.Version_Text
            """, this.Connection);
        // In SQLite, ORDER BY ... DESC puts rows with a NULL timestamp last, so they are only
        // picked when fewer dated rows exist.
        cmd.Parameters.AddWithValue("@MaxResults_Count", maxCount);

        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            yield return this.ReadPackage(reader);
        }
    }
    /// <summary>
    /// The join is on Package_Name alone, so every RepoData build of the name is returned together
    /// with that name's single ChannelData row.
    /// </summary>
    public IEnumerable<RemoteCondaPackage> GetPackage(string name, string? version = null)
    {
        using var cmd = new SQLiteCommand("""
            SELECT RD.*,
                   CD.Flags_Value,
            	   CD.Description_Text,
            	   CD.DevUrl_Text,
            	   CD.DocSourceUrl_Text,
            	   CD.DocUrl_Text,
            	   CD.Home_Text,
            	   CD.Icon_Hash,
            	   CD.Icon_Url,
            	   CD.RunExports_Json,
            	   CD.SourceGitUrl_Text,
            	   CD.SourceUrl_Text,
            	   CD.Summary_Text
              FROM RepoData RD
                   INNER JOIN ChannelData AS CD
            	           ON CD.Package_Name = RD.Package_Name
             WHERE RD.Package_Name = @Package_Name
            """, this.Connection);

        cmd.Parameters.AddWithValue("@Package_Name", name);

        using var reader = cmd.ExecuteReader();
        // A null or empty version disables the filter. Any other text is parsed once, before the
        // loop, as a PypiVersion-based PackageVersion.
        var versionNumber = string.IsNullOrEmpty(version) ? null : PackageVersion<PypiVersion>.Parse(version, null);

        while (reader.Read())
        {
            var result = this.ReadPackage(reader);
            // The version filter runs in memory after each row is read, not in SQL, so all builds
            // of the package are still read from the database.
            if (versionNumber != null && result.Manifest.Version != versionNumber)
                continue;

            yield return result;
        }
    }
    /// <summary>
    /// Streams every ChannelData row as it is stored, with no join to RepoData.
    /// </summary>
    public IEnumerable<CondaChannelPackageInfo> GetChannelData()
    {
        using var cmd = new SQLiteCommand("SELECT * FROM ChannelData", this.Connection);

        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            yield return new CondaChannelPackageInfo(reader);
        }
    }
    /// <summary>
    /// Yields one entry per RepoData row of the subdir in the requested archive format. The key is
    /// built from name, version and build, and the value is the full package.
    /// </summary>
    public IEnumerable<KeyValuePair<RepoDataBuilder.RepoDataIdentifier, ICondaPackage>> GetRepoData(string subdir, CondaArchiveFormat format)
    {
        using var cmd = new SQLiteCommand("""
            SELECT RD.*,
                   CD.Flags_Value,
            	   CD.Description_Text,
            	   CD.DevUrl_Text,
            	   CD.DocSourceUrl_Text,
            	   CD.DocUrl_Text,
            	   CD.Home_Text,
            	   CD.Icon_Hash,
            	   CD.Icon_Url,
            	   CD.RunExports_Json,
            	   CD.SourceGitUrl_Text,
            	   CD.SourceUrl_Text,
            	   CD.Summary_Text
              FROM RepoData RD
                   INNER JOIN ChannelData AS CD
            	           ON CD.Package_Name = RD.Package_Name
             WHERE RD.Subdir_Name = @Subdir_Name
               AND RD.ArchiveType_Code = @ArchiveType_Code
            """, this.Connection);

        cmd.Parameters.AddWithValue("@Subdir_Name", subdir);
        // The enum is stored as its integer value, the same way WriteRepoPackageData writes
        // ArchiveType_Code.
        cmd.Parameters.AddWithValue("@ArchiveType_Code", (int)format);

        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            // Ordinals 0, 2 and 3 are Package_Name, Version_Text and Build_Text in RepoData's
            // column order. Subdir (1) and archive type (4) are left out because the query already
            // fixes both.
            var rdi = new RepoDataBuilder.RepoDataIdentifier(
                reader.GetString(0),
                PackageVersion<PypiVersion>.Parse(reader.GetString(2), null),
                reader.GetString(3)
            );
            yield return new KeyValuePair<RepoDataBuilder.RepoDataIdentifier, ICondaPackage>(
                rdi,
                this.ReadPackage(reader)
            );
        }
    }

    /// <summary>
    /// Updates the index file with the channel data.
    /// </summary>
    /// <remarks>
    /// If <paramref name="publishDate"/> is <see langword="null"/>, the previous published date will not be stored and little caching will be possible.
    ///
    /// The sorted names of all subdirs referenced by the channel data are returned.
    /// </remarks>
    public IReadOnlyCollection<string> UpdateChannelIndex(Stream channelData, DateTime? publishDate, CancellationToken cancellationToken)
    {
        // One prepared insert is reused for every package, and only its parameter values change
        // between rows.
        using var insertCmd = CreateInsertChannelDataCommand(this.Connection);
        // A 32 KB buffer sits in front of the stream so the JSON reader does not pull it in small
        // reads.
        using var reader = new Utf8JsonStreamReader(new BufferedStream(channelData, 32768));

        var subdirs = new HashSet<string>();

        // Skips tokens until a property named "packages" is reached, at any depth. If none exists,
        // the reader hits the end, nothing is inserted, and an empty list is returned after the
        // fetch info is written.
        while (reader.Read() && (reader.TokenType != JsonTokenType.PropertyName || !reader.ValueTextEquals("packages"u8)))
        {

        }

        // Only an object value is processed. Any other value under "packages" is ignored.
        if (reader.Read() && reader.TokenType == JsonTokenType.StartObject)
        {
            // Each pass handles one package entry, and the loop stops at the EndObject that closes
            // "packages".
            while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
            {
                // Checked between packages. Rows already inserted before the throw are not removed
                // here.
                cancellationToken.ThrowIfCancellationRequested();

                // Moves forward to the next property name, which is the package name in the
                // channel JSON.
                while (reader.TokenType != JsonTokenType.PropertyName && reader.Read())
                {

                }

                var packageName = reader.GetString()!;
                // Reads the whole value object of this package into a JsonElement, which the
                // Write* helpers query by property name.
                var packageObject = reader.ParseValue();

                WriteChannelPackageData(packageName, packageObject, insertCmd, subdirs);
            }
        }

        // The empty subdir name marks this as the channel-level FetchInfo row, which is read back
        // as ChannelFetchInfo.
        this.WriteFetchInfo(string.Empty, publishDate, DateTime.UtcNow);

        // The HashSet removes duplicates across packages, and sorting gives callers a stable
        // order, for example linux-64 before osx-64.
        var subdirList = subdirs.ToList();
        subdirList.Sort();

        return subdirList;
    }
    /// <summary>
    /// Updates the index file with the repo data for a subdir.
    /// </summary>
    /// <remarks>
    /// If <paramref name="publishDate"/> is <see langword="null"/>, the previous published date will not be stored and little caching will be possible.
    /// </remarks>
    public void UpdateRepoIndex(string subdir, Stream repoData, DateTime? publishDate, CancellationToken cancellationToken)
    {
        // Expects BeginRepoDataUpdate for this subdir to have run first, since RepoData's
        // composite primary key rejects a second copy of a build.
        using var cmd = CreateInsertRepoDataCommand(this.Connection);

        // Disposed in a finally block instead of with a using declaration, because the local
        // function takes the reader by ref, and a using variable cannot be passed by ref.
        var reader = new Utf8JsonStreamReader(new BufferedStream(repoData, 32768));
        try
        {
            while (reader.Read())
            {
                if (reader.TokenType != JsonTokenType.PropertyName)
                    continue;

                // The two maps are told apart only by their property names, which decide the
                // archive format stored with each build. Properties with other names are skipped
                // by the outer loop.
                if (reader.ValueTextEquals("packages"u8))
                {
                    ReadObject(ref reader, CondaArchiveFormat.TarBz2);
                }
                else if (reader.ValueTextEquals("packages.conda"u8))
                {
                    ReadObject(ref reader, CondaArchiveFormat.Conda);
                }
            }
        }
        finally
        {
            reader.Dispose();
        }

        // Called with the reader on the property name of a map. Its first Read lands on
        // StartObject, which the PropertyName check skips. An empty map ends at once on EndObject.
        void ReadObject(ref Utf8JsonStreamReader reader, CondaArchiveFormat format)
        {
            while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Each property name here is a file name. It is not stored, because the package
                // name comes from the "name" field inside the value.
                if (reader.TokenType != JsonTokenType.PropertyName)
                    continue;

                // Reading the value moves past the whole package object, so the next Read yields
                // the next file name or the closing EndObject.
                var packageObject = reader.ParseValue();

                WriteRepoPackageData(subdir, format, packageObject, cmd);
            }
        }

        // Written only after the stream is read to the end, so a failed or cancelled read leaves
        // this subdir's previous FetchInfo row in place.
        this.WriteFetchInfo(subdir, publishDate, DateTime.UtcNow);
    }

    /// <summary>
    /// Copies a BLOB column into a new array of exactly its length. A zero-length value gives an
    /// empty array.
    /// </summary>
    private static byte[]? ReadByteArray(SQLiteDataReader reader, int ordinal)
    {
        using var stream = reader.GetStream(ordinal);

        var length = (int)stream.Length;
        if (length == 0)
            return Array.Empty<byte>();

        var hash = new byte[length];
        var i = 0;

        int nRead;
        // Stream.Read may return fewer bytes than asked, so reading repeats until the array is
        // full or the stream returns 0.
        while ((nRead = stream.Read(hash, i, length - i)) > 0)
        {
            i += nRead;
        }

        return hash;
    }
    /// <summary>
    /// Writes one package's ChannelData row and adds its subdirs to the caller's shared set. The
    /// parameter numbers below must match the order in CreateInsertChannelDataCommand.
    /// </summary>
    private static void WriteChannelPackageData(string name, JsonElement obj, SQLiteCommand cmd, HashSet<string> subdirs)
    {
        // Each script or prefix property counts only when its JSON value is true. False, missing
        // or any other value leaves its bit clear.
        var flags = ChannelFlags.None;
        SetFlag(ref flags, obj, "activate.d"u8, ChannelFlags.ActivateD);
        SetFlag(ref flags, obj, "deactivate.d"u8, ChannelFlags.DeactivateD);
        SetFlag(ref flags, obj, "post-link"u8, ChannelFlags.PostLink);
        SetFlag(ref flags, obj, "pre-link"u8, ChannelFlags.PreLink);
        SetFlag(ref flags, obj, "pre-unlink"u8, ChannelFlags.PreUnlink);
        SetFlag(ref flags, obj, "binary_prefix"u8, ChannelFlags.BinaryPrefix);
        SetFlag(ref flags, obj, "text_prefix"u8, ChannelFlags.TextPrefix);

        // Kept as re-serialized JSON bytes, not parsed into columns.
        var runExports = CopyToBytes(obj, "run_exports"u8);

        var subdirList = new List<string>();
        // GetProperty throws KeyNotFoundException when a package has no "subdirs" property, so
        // every package in the feed must list its subdirs.
        foreach (var sd in obj.GetProperty("subdirs"u8).EnumerateArray())
        {
            subdirList.Add(sd.GetString()!);
        }
        // Sorting before the join makes Subdirs_Csv deterministic: ["osx-64","linux-64"] is stored
        // as "linux-64,osx-64".
        subdirList.Sort();
        subdirs.UnionWith(subdirList);

        // Either a single URL string or an array of them is accepted. An array is joined with
        // commas below, so ["a","b"] becomes "a,b".
        var devUrls = ToList(obj, "dev_url"u8);
        var sourceUrls = ToList(obj, "source_url"u8);

        cmd.Parameters[0].Value = name;
        cmd.Parameters[1].Value = (int)flags;
        cmd.Parameters[2].Value = StringProp(obj, "version"u8);
        cmd.Parameters[3].Value = StringProp(obj, "description"u8);
        cmd.Parameters[4].Value = string.Join(',', devUrls);
        cmd.Parameters[5].Value = StringProp(obj, "doc_source_url"u8);
        cmd.Parameters[6].Value = StringProp(obj, "doc_url"u8);
        cmd.Parameters[7].Value = StringProp(obj, "home"u8);
        cmd.Parameters[8].Value = StringProp(obj, "icon_hash"u8);
        cmd.Parameters[9].Value = StringProp(obj, "icon_url"u8);
        cmd.Parameters[10].Value = StringProp(obj, "license"u8);
        cmd.Parameters[11].Value = runExports;
        cmd.Parameters[12].Value = StringProp(obj, "source_git_url"u8);
        cmd.Parameters[13].Value = string.Join(',', sourceUrls);
        cmd.Parameters[14].Value = StringProp(obj, "summary"u8);
        cmd.Parameters[15].Value = Int64Prop(obj, "timestamp"u8);
        cmd.Parameters[16].Value = string.Join(',', subdirList);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Re-serializes one property to UTF-8 JSON bytes so it can be stored as a BLOB. For example,
    /// "depends": ["python"] becomes the bytes of ["python"]. A missing or JSON null property gives
    /// null, which is stored as NULL.
    /// </summary>
    private static byte[]? CopyToBytes(JsonElement obj, ReadOnlySpan<byte> propertyName)
    {
        if (obj.TryGetProperty(propertyName, out var element) && element.ValueKind != JsonValueKind.Null)
        {
            using var buffer = new MemoryStream();
            // The writer is disposed in its own block so it flushes into the buffer before ToArray
            // reads it.
            using (var writer = new Utf8JsonWriter(buffer))
            {
                element.WriteTo(writer);
            }

            return buffer.ToArray();
        }

        return null;
    }
    /// <summary>
    /// Returns null unless the property is a JSON number. GetInt64 throws if that number is not a
    /// whole value that fits in a long.
    /// </summary>
    private static long? Int64Prop(JsonElement obj, ReadOnlySpan<byte> propertyName)
    {
        return obj.TryGetProperty(propertyName, out var element) && element.ValueKind == JsonValueKind.Number
            ? element.GetInt64()
            : null;
    }

    /// <summary>
    /// Non-string values, such as numbers or arrays, are treated like a missing property and give
    /// null.
    /// </summary>
    private static string? StringProp(JsonElement obj, ReadOnlySpan<byte> propertyName)
    {
        return obj.TryGetProperty(propertyName, out var element) && element.ValueKind == JsonValueKind.String
            ? element.GetString()
            : null;
    }
    /// <summary>
    /// Only ORs bits in, so the flags start at None and collect each property that is true.
    /// </summary>
    private static void SetFlag(ref ChannelFlags flags, JsonElement obj, ReadOnlySpan<byte> propertyName, ChannelFlags flag)
    {
        if (obj.TryGetProperty(propertyName, out var element) && element.ValueKind == JsonValueKind.True)
        {
            flags |= flag;
        }
    }
    /// <summary>
    /// Any other value kind, and a missing property, give an empty list. Array items are read with
    /// GetString, which throws for a non-string item other than null.
    /// </summary>
    private static List<string> ToList(JsonElement obj, ReadOnlySpan<byte> propertyName)
    {
        if (obj.TryGetProperty(propertyName, out var element))
        {
            if (element.ValueKind == JsonValueKind.String)
            {
                var str = element.GetString()!;
                return [str];
            }
            else if (element.ValueKind == JsonValueKind.Array)
            {
                var result = new List<string>();

                foreach (var subElement in element.EnumerateArray())
                {
                    result.Add(subElement.GetString()!);
                }

                return result;
            }
        }

        return [];
    }
    /// <summary>
    /// Writes one RepoData row for a build in the given subdir and archive format. The parameter
    /// numbers below must match the order in CreateInsertRepoDataCommand.
    /// </summary>
    private static void WriteRepoPackageData(string subdir, CondaArchiveFormat format, JsonElement obj, SQLiteCommand cmd)
    {
        var dependencies = CopyToBytes(obj, "depends"u8);
        var constraints = CopyToBytes(obj, "constrains"u8);

        byte[]? iconHash = null;
        var icon = StringProp(obj, "icon"u8);

        // The icon hash is taken from an icon file name made only of hex digits plus ".png". For
        // example, "3f2a.png" gives the bytes 0x3F 0x2A. Any other name leaves the hash null.
        if (!string.IsNullOrWhiteSpace(icon))
        {
            var iconMatch = IconHashRegex().Match(icon);
            if (iconMatch.Success)
            {
                // FromHexString throws a FormatException on an odd number of digits, so "abc.png"
                // matches the regex but fails here.
                iconHash = Convert.FromHexString(iconMatch.Groups[1].ValueSpan);
            }
        }

        cmd.Parameters[0].Value = StringProp(obj, "name"u8);
        cmd.Parameters[1].Value = subdir;
        cmd.Parameters[2].Value = StringProp(obj, "version"u8);
        cmd.Parameters[3].Value = StringProp(obj, "build"u8);
        cmd.Parameters[4].Value = (int)format;
        // A missing or non-numeric build_number is stored as 0, because the column is NOT NULL.
        cmd.Parameters[5].Value = Int64Prop(obj, "build_number"u8).GetValueOrDefault();
        cmd.Parameters[6].Value = StringProp(obj, "license"u8);
        cmd.Parameters[7].Value = StringProp(obj, "license_family"u8);
        // Both hashes must be present as hex strings. StringProp returns null for a missing field,
        // and FromHexString then throws, which stops the whole subdir update.
        cmd.Parameters[8].Value = Convert.FromHexString(StringProp(obj, "md5"u8)!);
        cmd.Parameters[9].Value = Convert.FromHexString(StringProp(obj, "sha256"u8)!);
        // Package_Size is NOT NULL in the schema, so a build without a numeric size makes the
        // insert fail.
        cmd.Parameters[10].Value = Int64Prop(obj, "size"u8);
        cmd.Parameters[11].Value = Int64Prop(obj, "timestamp"u8);
        cmd.Parameters[12].Value = dependencies;
        cmd.Parameters[13].Value = StringProp(obj, "app_entry"u8);
        cmd.Parameters[14].Value = StringProp(obj, "app_type"u8);
        cmd.Parameters[15].Value = StringProp(obj, "type"u8);
        cmd.Parameters[16].Value = StringProp(obj, "summary"u8);
        cmd.Parameters[17].Value = iconHash;
        cmd.Parameters[18].Value = constraints;

        cmd.ExecuteNonQuery();
    }
    /// <summary>
    /// Upserts the fetch row for one subdir, or for the channel when subdir is empty. Both dates
    /// are stored as ticks, and a null modified date is stored as NULL.
    /// </summary>
    private void WriteFetchInfo(string subdir, DateTime? modified, DateTime fetch)
    {
        using var cmd = new SQLiteCommand(Scripts.InsertFetchInfo, this.Connection);

        cmd.Parameters.AddWithValue("@Subdir_Name", subdir);
        cmd.Parameters.AddWithValue("@Modified_Date", modified?.Ticks);
        cmd.Parameters.AddWithValue("@Fetch_Date", fetch.Ticks);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Loads the OtherData key/value table. If a key appears more than once, the last row read
    /// wins, and NULL values are kept as null.
    /// </summary>
    private static Dictionary<string, string?> ReadConfig(SQLiteConnection conn)
    {
        using var cmd = new SQLiteCommand("SELECT Key_Name, Value_Text FROM OtherData", conn);
        using var reader = cmd.ExecuteReader();

        var config = new Dictionary<string, string?>();
        while (reader.Read())
        {
            var key = reader.GetString(0);
            string? value = reader.IsDBNull(1) ? null : reader.GetString(1);

            config[key] = value;
        }

        return config;
    }
    /// <summary>
    /// Splits FetchInfo into the channel row (empty or null name) and per-subdir rows. The stored
    /// ticks become UTC DateTimes.
    /// </summary>
    private static (Dictionary<string, CondaIndexFetchInfo> RepoInfo, CondaIndexFetchInfo? ChannelInfo) ReadFetchInfo(SQLiteConnection conn)
    {
        using var cmd = new SQLiteCommand("SELECT Subdir_Name, Modified_Date, Fetch_Date FROM FetchInfo", conn);
        using var reader = cmd.ExecuteReader();

        var repoInfo = new Dictionary<string, CondaIndexFetchInfo>();
        CondaIndexFetchInfo? channelInfo = null;

        while (reader.Read())
        {
            var key = reader.GetString(0);
            DateTime? modified = reader.IsDBNull(1) ? null : new DateTime(reader.GetInt64(1), DateTimeKind.Utc);
            var fetch = new DateTime(reader.GetInt64(2), DateTimeKind.Utc);

            if (string.IsNullOrEmpty(key))
                channelInfo = new(modified, fetch);
            else
                repoInfo[key] = new(modified, fetch);
        }

        return (repoInfo, channelInfo);
    }
    /// <summary>
    /// Builds the reusable insert with its parameters in a fixed order. WriteRepoPackageData sets
    /// them by position, not by name, so adding or reordering a parameter means changing both
    /// places. The caller owns and disposes the command.
    /// </summary>
    private static SQLiteCommand CreateInsertRepoDataCommand(SQLiteConnection conn)
    {
        var cmd = new SQLiteCommand(Scripts.InsertRepoData, conn);
        cmd.Parameters.Add("@Package_Name", DbType.String);
        cmd.Parameters.Add("@Subdir_Name", DbType.String);
        cmd.Parameters.Add("@Version_Text", DbType.String);
        cmd.Parameters.Add("@Build_Text", DbType.String);
        cmd.Parameters.Add("@ArchiveType_Code", DbType.Int32);
        cmd.Parameters.Add("@Build_Number", DbType.Int32);
        cmd.Parameters.Add("@License_Text", DbType.String);
        cmd.Parameters.Add("@LicenseFamily_Text", DbType.String);
        cmd.Parameters.Add("@MD5_Hash", DbType.Binary);
        cmd.Parameters.Add("@SHA256_Hash", DbType.Binary);
        cmd.Parameters.Add("@Package_Size", DbType.Int64);
        cmd.Parameters.Add("@Timestamp_Value", DbType.Int64);
        cmd.Parameters.Add("@Dependencies_Json", DbType.Binary);
        cmd.Parameters.Add("@AppEntry_Text", DbType.String);
        cmd.Parameters.Add("@AppType_Text", DbType.String);
        cmd.Parameters.Add("@Type_Text", DbType.String);
        cmd.Parameters.Add("@Summary_Text", DbType.String);
        cmd.Parameters.Add("@Icon_Hash", DbType.Binary);
        cmd.Parameters.Add("@Constraints_Json", DbType.Binary);
        return cmd;
    }
    /// <summary>
    /// Parameter order here is the position order WriteChannelPackageData relies on, which differs
    /// from the column order in CreateSchema.
    /// </summary>
    private static SQLiteCommand CreateInsertChannelDataCommand(SQLiteConnection conn)
    {
        var cmd = new SQLiteCommand(Scripts.InsertChannelData, conn);
        cmd.Parameters.Add("@Package_Name", DbType.String);
        cmd.Parameters.Add("@Flags_Value", DbType.Int64);
        cmd.Parameters.Add("@Version_Text", DbType.String);
        cmd.Parameters.Add("@Description_Text", DbType.String);
        cmd.Parameters.Add("@DevUrl_Text", DbType.String);
        cmd.Parameters.Add("@DocSourceUrl_Text", DbType.String);
        cmd.Parameters.Add("@DocUrl_Text", DbType.String);
        cmd.Parameters.Add("@Home_Text", DbType.String);
        cmd.Parameters.Add("@Icon_Hash", DbType.String);
        cmd.Parameters.Add("@Icon_Url", DbType.String);
        cmd.Parameters.Add("@License_Text", DbType.String);
        cmd.Parameters.Add("@RunExports_Json", DbType.Binary);
        cmd.Parameters.Add("@SourceGitUrl_Text", DbType.String);
        cmd.Parameters.Add("@SourceUrl_Text", DbType.String);
        cmd.Parameters.Add("@Summary_Text", DbType.String);
        cmd.Parameters.Add("@Timestamp_Value", DbType.Int64);
        cmd.Parameters.Add("@Subdirs_Csv", DbType.String);
        return cmd;
    }

    /// <summary>
    /// ExplicitCapture limits capturing to named groups, so the hex part is given the explicit
    /// number 1 to make Groups[1] hold it.
    /// </summary>
    [GeneratedRegex(@"^(?<1>[0-9a-fA-F]+)\.png$", RegexOptions.Compiled | RegexOptions.ExplicitCapture)]
    private static partial Regex IconHashRegex();

    /// <summary>
    /// SQL text for this class. The $$ raw strings contain no {{ }} holes, so each constant is
    /// plain SQL.
    /// </summary>
    private static class Scripts
    {
        /// <summary>
        /// Used once, through InitializeScript, to create the three tables. RepoData's primary key
        /// makes one row per name, version, subdir, build and archive format, and FetchInfo has one
        /// row per subdir name.
        /// </summary>
        public const string CreateSchema =
            $$"""
            CREATE TABLE FetchInfo
            (
                Subdir_Name TEXT PRIMARY KEY NOT NULL,
                Modified_Date INTEGER,
                Fetch_Date INTEGER NOT NULL
            );

            CREATE TABLE ChannelData
            (
                Package_Name TEXT PRIMARY KEY NOT NULL,
                Flags_Value INTEGER NOT NULL,
                Description_Text TEXT,
                DevUrl_Text TEXT,
                DocSourceUrl_Text TEXT,
                DocUrl_Text TEXT,
                Home_Text TEXT,
                Icon_Hash TEXT,
                Icon_Url TEXT,
                License_Text TEXT,
                RunExports_Json BLOB,
                SourceGitUrl_Text TEXT,
                SourceUrl_Text TEXT,
                Summary_Text TEXT,
                Timestamp_Value INTEGER,
                Version_Text TEXT NOT NULL,
                Subdirs_Csv TEXT NOT NULL
            );

            CREATE TABLE RepoData
            (
                Package_Name TEXT NOT NULL,
                Subdir_Name TEXT NOT NULL,
                Version_Text TEXT NOT NULL,
                Build_Text TEXT NOT NULL,
                ArchiveType_Code INTEGER NOT NULL,
                Build_Number INTEGER NOT NULL,
                License_Text TEXT,
                LicenseFamily_Text TEXT,
                MD5_Hash BLOB,
                SHA256_Hash BLOB,
                Package_Size INTEGER NOT NULL,
                Timestamp_Value INTEGER,
                Dependencies_Json BLOB,
                AppEntry_Text TEXT,
                AppType_Text TEXT,
                Type_Text TEXT,
                Summary_Text TEXT,
                Icon_Hash BLOB,
                Constraints_Json BLOB,

                PRIMARY KEY (Package_Name, Version_Text, Subdir_Name, Build_Text, ArchiveType_Code)
            );
            """;

        /// <summary>
        /// Same text as the query inlined in GetLatestPackages: the newest ChannelData rows by
        /// timestamp, joined to RepoData on name and version.
        /// </summary>
        public const string GetLatestPackages =
            $$"""
              SELECT RD.*,
                     CD.Flags_Value,
              	   CD.Description_Text,
              	   CD.DevUrl_Text,
              	   CD.DocSourceUrl_Text,
              	   CD.DocUrl_Text,
              	   CD.Home_Text,
              	   CD.Icon_Hash,
              	   CD.Icon_Url,
              	   CD.RunExports_Json,
              	   CD.SourceGitUrl_Text,
              	   CD.SourceUrl_Text,
              	   CD.Summary_Text
                FROM (SELECT Package_Name, Version_Text
                        FROM RepoData
                       GROUP BY Package_Name, Version_Text) AS RD_MAX
              		INNER JOIN RepoData RD
              		        ON RD.Package_Name = RD_MAX.Package_Name
              			   AND RD.Version_Text = RD_MAX.Version_Text
                     INNER JOIN (SELECT * FROM ChannelData ORDER BY Timestamp_Value DESC LIMIT @MaxResults_Count) AS CD
              	           ON CD.Package_Name = RD.Package_Name
              			  AND CD.Version_Text = RD.Version_Text
              """;
        /// <summary>
        /// Same text as the query inlined in GetPackage, joining on package name only.
        /// </summary>
        public const string GetPackage =
            $$"""
              SELECT RD.*,
                     CD.Flags_Value,
              	   CD.Description_Text,
              	   CD.DevUrl_Text,
              	   CD.DocSourceUrl_Text,
              	   CD.DocUrl_Text,
              	   CD.Home_Text,
              	   CD.Icon_Hash,
              	   CD.Icon_Url,
              	   CD.RunExports_Json,
              	   CD.SourceGitUrl_Text,
              	   CD.SourceUrl_Text,
              	   CD.Summary_Text
                FROM RepoData RD
                     INNER JOIN ChannelData AS CD
              	           ON CD.Package_Name = RD.Package_Name
               WHERE RD.Package_Name = @Package_Name
              """;
        /// <summary>
        /// Same text as the query inlined in GetRepoData, filtered to one subdir and one archive
        /// format code.
        /// </summary>
        public const string GetRepoData =
            $$"""
              SELECT RD.*,
                     CD.Flags_Value,
              	   CD.Description_Text,
              	   CD.DevUrl_Text,
              	   CD.DocSourceUrl_Text,
              	   CD.DocUrl_Text,
              	   CD.Home_Text,
              	   CD.Icon_Hash,
              	   CD.Icon_Url,
              	   CD.RunExports_Json,
              	   CD.SourceGitUrl_Text,
              	   CD.SourceUrl_Text,
              	   CD.Summary_Text
                FROM RepoData RD
                     INNER JOIN ChannelData AS CD
              	           ON CD.Package_Name = RD.Package_Name
               WHERE RD.Subdir_Name = @Subdir_Name
                 AND RD.ArchiveType_Code = @ArchiveType_Code
              """;
        /// <summary>
        /// Column list for the channel insert. The parameter names here must match those added in
        /// CreateInsertChannelDataCommand.
        /// </summary>
        public const string InsertChannelData =
            $$"""
            INSERT INTO ChannelData
            (
            	Package_Name,
            	Flags_Value,
            	Version_Text,
            	Description_Text,
            	DevUrl_Text,
            	DocSourceUrl_Text,
            	DocUrl_Text,
            	Home_Text,
            	Icon_Hash,
            	Icon_Url,
            	License_Text,
            	RunExports_Json,
            	SourceGitUrl_Text,
            	SourceUrl_Text,
            	Summary_Text,
            	Timestamp_Value,
            	Subdirs_Csv
            )
            VALUES
            (
            	@Package_Name,
            	@Flags_Value,
            	@Version_Text,
            	@Description_Text,
            	@DevUrl_Text,
            	@DocSourceUrl_Text,
            	@DocUrl_Text,
            	@Home_Text,
            	@Icon_Hash,
            	@Icon_Url,
            	@License_Text,
            	@RunExports_Json,
            	@SourceGitUrl_Text,
            	@SourceUrl_Text,
            	@Summary_Text,
            	@Timestamp_Value,
            	@Subdirs_Csv
            )
            """;
        /// <summary>
        /// ON CONFLICT turns a second write for the same subdir into an update, so FetchInfo never
        /// holds more than one row per subdir.
        /// </summary>
        public const string InsertFetchInfo =
            $$"""
            INSERT INTO FetchInfo
            (
            	Subdir_Name,
            	Modified_Date,
            	Fetch_Date
            )
            VALUES
            (
            	@Subdir_Name,
            	@Modified_Date,
            	@Fetch_Date
            )
            ON CONFLICT(Subdir_Name) DO UPDATE SET Modified_Date = @Modified_Date, Fetch_Date = @Fetch_Date
            """;
        /// <summary>
        /// Plain insert with no conflict clause. Rows for a subdir must be cleared first by
        /// BeginRepoDataUpdate.
        /// </summary>
        public const string InsertRepoData =
            $$"""
            INSERT INTO RepoData
            (
            	Package_Name,
            	Subdir_Name,
            	Version_Text,
            	Build_Text,
            	ArchiveType_Code,
            	Build_Number,
            	License_Text,
            	LicenseFamily_Text,
            	MD5_Hash,
            	SHA256_Hash,
            	Package_Size,
            	Timestamp_Value,
            	Dependencies_Json,
            	AppEntry_Text,
            	AppType_Text,
            	Type_Text,
            	Summary_Text,
            	Icon_Hash,
            	Constraints_Json
            )
            VALUES
            (
            	@Package_Name,
            	@Subdir_Name,
            	@Version_Text,
            	@Build_Text,
            	@ArchiveType_Code,
            	@Build_Number,
            	@License_Text,
            	@LicenseFamily_Text,
            	@MD5_Hash,
            	@SHA256_Hash,
            	@Package_Size,
            	@Timestamp_Value,
            	@Dependencies_Json,
            	@AppEntry_Text,
            	@AppType_Text,
            	@Type_Text,
            	@Summary_Text,
            	@Icon_Hash,
            	@Constraints_Json
            )
            """;
        /// <summary>
        /// Same text as the query inlined in SearchPackages: a substring match on name, summary or
        /// description, limited to the version recorded in ChannelData.
        /// </summary>
        public const string SearchPackages =
            $$"""
            SELECT RD.*,
                   CD.Flags_Value,
            	   CD.Description_Text,
            	   CD.DevUrl_Text,
            	   CD.DocSourceUrl_Text,
            	   CD.DocUrl_Text,
            	   CD.Home_Text,
            	   CD.Icon_Hash,
            	   CD.Icon_Url,
            	   CD.RunExports_Json,
            	   CD.SourceGitUrl_Text,
            	   CD.SourceUrl_Text,
            	   CD.Summary_Text
              FROM (SELECT Package_Name, Version_Text
                      FROM RepoData
                     GROUP BY Package_Name, Version_Text) AS RD_MAX
            		INNER JOIN RepoData RD
            		        ON RD.Package_Name = RD_MAX.Package_Name
            			   AND RD.Version_Text = RD_MAX.Version_Text
                   INNER JOIN ChannelData AS CD
            	           ON CD.Package_Name = RD.Package_Name
            			  AND CD.Version_Text = RD.Version_Text
              WHERE CD.Package_Name LIKE '%' || @SearchTerm_Text || '%'
                 OR CD.Summary_Text LIKE '%' || @SearchTerm_Text || '%'
             	 OR CD.Description_Text LIKE '%' || @SearchTerm_Text || '%'
            """;
    }
}
