/*
 * Serves a Conda channel by merging the feed's own packages with what each connector supplies. It
 * produces channel data and per-subdir repodata JSON. Package files are stored under a path built
 * from the subdir, name, version, build and archive type, and icons are written once per hash.
 * After indexing, the build number and icon details are recorded. Package ids are converted to and
 * from the AlreFen2022 replication shape, which folds the build into the version, uses the subdir
 * as the group and shortens the type to "C" or "B", and legacy Conda rows are imported through the
 * shared helper.
 */
using System.Text.Json;
using Privobex.ExecutionEngine;
using Privobex.IO;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds.Pypi;

namespace Privobex.AlreFen.Feeds.Conda;

public sealed class CondaFeed : StandardCanonicalPackageFeed<CondaFeedPackageVersions_Extended, PypiVersion, CondaPackageManifest, ICondaPackage, CondaConnector>, ILegacyImportableFeed
{
    public CondaFeed(Data.Tables.Feeds f, DB.Context? externalDbContext = null) : base(f, externalDbContext) 
    {
    }

    public override IEnumerable<string> PackageFileExtensions => [".tar.bz2", ".conda"];
    public override string PUrlPackageType => "conda";
    public override bool SupportsPackageFileAccess => false;
    public override string DefaultRootStoragePath => AlreFenConfig.Storage.CondaPackagesLibrary;
    /// <summary>
    /// The storage path includes build, subdir and type, so a single name and version can map to
    /// several files.
    /// </summary>
    protected override bool HasMultipleFilesPerPackage => true;

    public static CondaFeed? GetCondaFeed(int feedId)
    {
        // Looks up by id alone; the name argument is null. Returns null when no feed row is found.
        var f = DB.Feeds_GetFeed(feedId, null);
        return f == null ? null : new CondaFeed(f);
    }

    public static CondaFeed? GetCondaFeed(string feedName)
    {
        // Looks up by name alone; the id argument is null.
        var f = DB.Feeds_GetFeed(null, feedName);
        return f == null ? null : new CondaFeed(f);
    }

    public async ValueTask<DateTime?> GetLastUpdateDateWithConnectorsAsync(CancellationToken cancellationToken = default)
    {
        // A missing date becomes default(DateTime), which any real date beats. If local and every
        // connector value are missing, NullIf turns the result back into null. Example: local null
        // and one connector at T gives T.
        var modified = this.LastPackageUpdateDate ?? default;

        foreach (var connector in this.Connectors)
        {
            // A connector that throws is not caught here, so the exception reaches the caller.
            var connectorModified = (await connector.GetLastModifiedDateAsync(cancellationToken).ConfigureAwait(false)) ?? default;
            if (connectorModified > modified)
                modified = connectorModified;
        }

        return modified.NullIf(default);
    }

    public async Task<IEnumerable<CondaChannelPackageInfo>> GetChannelDataAsync(CancellationToken cancellationToken)
    {
        // Each latest row is one file of a package. Rows are grouped by name, and the first row of
        // each group supplies the metadata. The subdirs come from every row in the group, sorted,
        // one entry per row.
        var allRows = await DB.Conda_GetLatestPackagesAsync(this.FeedId).ConfigureAwait(false);
        var builder = new ChannelDataBuilder(
            allRows.GroupBy(p => p.Package_Name).Select(g => new CondaChannelPackageInfo(
                metadata: CondaPackageManifest.ReadMetadataFromDataRow(g.First()),
                subdirs: [.. g.OrderBy(p => p.GetSubdir()).Select(p => p.GetSubdir())]
            ))
        );

        foreach (var connector in this.Connectors)
        {
            try
            {
                // Connectors add to the same builder. A failure is logged and skipped, so local
                // data and other connectors' results are still returned.
                await connector.GetChannelDataAsync(builder, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                this.LogError($"Error fetching channeldata: {ex.Message}", ex);
            }
        }

        return builder.GetChannelData();
    }
    public async Task WriteRepoDataAsync(string subdir, Stream output, CancellationToken cancellationToken)
    {
        // Repodata lists .tar.bz2 files under "packages" and .conda files under "packages.conda",
        // so each format needs its own builder.
        using var tarBz2Writer = new RepoDataBuilder(subdir, CondaArchiveFormat.TarBz2);
        using var condaWriter = new RepoDataBuilder(subdir, CondaArchiveFormat.Conda);
        
        foreach (var p in DB.Context.Default.Conda_GetPackages(this.FeedId, null, null))
        {
            var purl = new PUrlQualifier(p.Qualifier_Text);
            // The subdir is read from the stored qualifier text and compared case-insensitively.
            // Packages for other platforms are dropped.
            if (!subdir.Equals(purl["subdir"], StringComparison.OrdinalIgnoreCase))
                continue;

            // Only an exact "tar.bz2" type goes to the tar.bz2 builder; any other type goes to the
            // conda builder.
            if (purl["type"] == "tar.bz2")
                tarBz2Writer.Write(new LocalPackage(p));
            else
                condaWriter.Write(new LocalPackage(p));
        }

        foreach (var connector in this.Connectors)
        {
            try
            {
                await connector.WriteRepoDataAsync(tarBz2Writer, cancellationToken).ConfigureAwait(false);
                // If the first call throws, the second is skipped for that connector.
                await connector.WriteRepoDataAsync(condaWriter, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                this.LogError($"Error fetching repodata: {ex.Message}", ex);
            }
        }

        // The outer object is written as raw UTF-8 so each builder can stream its package map
        // straight into the output. Disposing the Utf8JsonWriter flushes it before the next raw
        // fragment. Result shape:
        // {"info":{"subdir":"linux-64"},"packages":…,"packages.conda":…,"repodata_version":1}.
        output.Write("{\"info\":"u8);
        using (var infoWriter = new Utf8JsonWriter(output))
        {
            infoWriter.WriteStartObject();
            infoWriter.WriteString("subdir", subdir);
            infoWriter.WriteEndObject();
        }

        output.Write(",\"packages\":"u8);
        tarBz2Writer.Complete(output);

        output.Write(",\"packages.conda\":"u8);
        condaWriter.Complete(output);

        output.Write(",\"repodata_version\":1}"u8);
    }

    protected override ICondaPackage GetLocalPackage(CondaFeedPackageVersions_Extended row) => new LocalPackage(row);
    /// <summary>
    /// Example: numpy 1.26.0, build py311_0, subdir linux-64, type conda gives
    /// "linux-64/numpy-1.26.0-py311_0.conda".
    /// </summary>
    protected override string GetStoragePath(PackageVersionId purl) => $"{purl.Qualifier["subdir"]}/{purl.Name.Name}-{purl.Version}-{purl.Qualifier["build"]}.{purl.Qualifier["type"]}";
    protected override async Task AfterPackageCopiedAsync(CondaPackageManifest manifest, PackageInstallContext context, CancellationToken cancellationToken)
    {
        // Both the icon bytes and their hash are needed; with either missing, nothing is written.
        if (manifest.Icon != null && manifest.IconHash != null)
        {
            // Icons are keyed by hash, so packages sharing an icon share one file. The existence
            // check means it is written only once.
            var iconPath = PathEx.Combine('/', "icons", $"{manifest.IconHash.FormatHex()}.png");
            if (!await this.FileSystem.FileExistsAsync(iconPath, cancellationToken).ConfigureAwait(false))
            {
                using var target = await this.FileSystem.CreateFileAsync(iconPath, Privobex.Extensibility.FileSystems.FileAccessHints.SequentialWrite, cancellationToken).ConfigureAwait(false);
                await target.WriteAsync(manifest.Icon, cancellationToken).ConfigureAwait(false);
            }
        }
    }
    protected override Task AfterPackageIndexedAsync(DB.Context db, int packageNameId, int packageVersionId, CondaPackageManifest manifest, PackageInstallContext context, CancellationToken cancellationToken)
    {
        // Stores fields only Conda has. Icon_Size is null when the manifest has no icon.
        return db.Conda_CreateOrUpdatePackageVersionAsync(
            Feed_Id: this.FeedId,
            PackageVersion_Id: packageVersionId,
            Build_Number: manifest.BuildNumber,
            IconHash_Bytes: manifest.IconHash,
            Icon_Size: manifest.Icon?.Length
        );
    }

    protected override void TranslateToAlreFen2022(Packages_FeedSync p, CondaFeedPackageVersions_Extended? versionRow)
    {
        // Example: File_Type "build=py311_0&subdir=linux-64&type=conda" with version "1.26.0"
        // becomes Group "linux-64", Version "1.26.0-py311_0" and File_Type "C". Any other type
        // becomes "B".
        PUrlQualifier qualifiers = new PUrlQualifier(p.File_Type);
        string build = qualifiers["build"];
        string subdir = qualifiers["subdir"];
        string type = qualifiers["type"] == "conda" ? "C" : "B";

        p.Group_Name = subdir;
        p.Version_Text = p.Version_Text + '-' + build;
        p.File_Type = type;
        // The hash is taken from the version row when one is given, otherwise it is null.
        p.Package_Hash = versionRow != null ? versionRow.Hash_SHA256_Bytes : null;
    }
    protected override ReplicationPackageId TranslateFromAlreFen2022(ReplicationPackageId packageId)
    {
        // Splits only at the first '-', so a build string containing hyphens stays whole. Example:
        // "1.26.0-py311_0" gives version "1.26.0" and build "py311_0".
        string[] parts = packageId.Version.Split(['-'], 2);
        string version = parts[0];
        string build = parts[1];
        string subdir = packageId.Group!;
        // Any file type other than "C" is read as "tar.bz2", matching the "B" written in
        // TranslateToAlreFen2022.
        string type = packageId.FileType == "C" ? "conda" : "tar.bz2";

        // The qualifier is built in the same order and escaping as CreatePUrl, so it matches ids
        // created locally.
        return new ReplicationPackageId(
            null, packageId.Name, version,
            $"build={Uri.EscapeDataString(build)}&subdir={Uri.EscapeDataString(subdir)}&type={type}"
        );
    }

    /// <summary>
    /// Creates a Package-URL for a given Conda package.
    /// </summary>
    /// <param name="name">Name of the Conda package.</param>
    /// <param name="version">Version of the Conda package.</param> 
    /// <param name="build">Build string of the Conda package.</param>
    /// <param name="subdir">Supported platform.</param>
    /// <param name="format">Archive type format.</param>
    /// <exception cref="FormatException">Thrown if the <paramref name="format"/> value is invalid.</exception>
    public static PackageVersionId CreatePUrl(string name, string version, string build, string subdir, CondaArchiveFormat format)
    {
        var type = format switch
        {
            CondaArchiveFormat.TarBz2 => "tar.bz2",
            CondaArchiveFormat.Conda => "conda",
            _ => throw new FormatException("Invalid package type.")
        };

        // Escaping keeps an '&' or '=' inside a build or subdir from breaking the key=value list.
        return new (
            new(FeedType.Conda, name),
            version,
            $"build={Uri.EscapeDataString(build)}&subdir={Uri.EscapeDataString(subdir)}&type={type}"
        );
    }

    async Task ILegacyImportableFeed.ImportLegacyPackageDataAsync(ImportLegacyPackageDataContext context, CancellationToken cancellationToken)
    {
        // Rows are handed to the shared import helper, which calls the lambda once per row. The
        // lambda returns the new version id, the parsed version and the download count.
        var packages = await this.Db.Legacy_GetCondaPackagesAsync(this.FeedId).ConfigureAwait(false);

        await this.ImportLegacyPackageDataAsync(context, packages, async old =>
        {
            // Archive code "C" means .conda and anything else means .tar.bz2, the same convention
            // used for replication.
            var pUrl = CreatePUrl(old.Package_Name, old.Version_Text, old.Build_Text, old.Subdir_Name, old.ArchiveType_Code == "C" ? CondaArchiveFormat.Conda : CondaArchiveFormat.TarBz2);
            if (context.VerboseLogging)
                this.LogInformation($"Importing {pUrl}...");

            var legacyVersionId = await this.Db.Conda_ImportPackageVersionAsync(
                Feed_Id: this.FeedId, 
                PackageType_Name: pUrl.Name.Type, 
                PackageGroup_Name: pUrl.Name.Group, 
                Package_Name: pUrl.Name.Name, 
                Package_Version: pUrl.Version,
                Qualifier_Text: pUrl.Qualifier,

                Published_Date: old.Published_Date, 
                Package_Size: old.Package_Size,
                Download_Count: old.Download_Count,
                LastDownloaded_Date: old.LastDownloaded_Date, 
                Cached_Indicator: old.Cached_Indicator,

                Manifest_Bytes: old.Metadata_Bytes,
                Hash_MD5_Bytes: old.MD5Hash_Bytes,
                Hash_SHA1_Bytes: old.SHA1Hash_Bytes,
                Hash_SHA256_Bytes: old.SHA256Hash_Bytes,
                Hash_SHA512_Bytes: null,

                Build_Number: old.Build_Number,
                IconHash_Bytes: old.IconHash_Bytes,
                Icon_Size: old.Icon_Size
            ).ConfigureAwait(false);

            // The version is parsed from Version_Text alone; the build is not part of it.
            return (legacyVersionId.Value, PackageVersion<PypiVersion>.Parse(old.Version_Text), (long)old.Download_Count);
        }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Wraps a stored version row as a Conda package and takes the summary from its manifest.
    /// </summary>
    private sealed class LocalPackage(CondaFeedPackageVersions_Extended row) : StandardLocalPackageMetadata(row), ICondaPackage
    {
        public override string? Summary => Manifest.Summary;
    }
}
