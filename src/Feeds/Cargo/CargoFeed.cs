/*
 * Serves Rust crates as a package feed, and makes sure each stored crate is a plain gzip tarball.
 * PrepareLocalPackageAsync looks at the first two bytes of a stream. If they are not the gzip
 * magic, it skips a length-prefixed header and a second 32-bit value, then copies the rest into a
 * new temporary stream. That helper is called from three places: before base.AddPackageAsync,
 * before tar entries are listed or opened, and in VerifyFeedAsync, which rewrites stored files
 * that still carry the header and records their new size. LocalPackage reads manifest data and
 * falls back to the plain description when the readme cannot be read from the tarball.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.IO;

namespace Privobex.AlreFen.Feeds.Cargo;

/// <summary>
/// Binds the JSON keys "dl", "api" and "auth-required" to properties. Absent keys leave the strings
/// null and the flag false.
/// </summary>
internal sealed class CargoIndexConfig
{
    [JsonPropertyName("dl")]
    public string? DownloadUrl { get; set; }
    [JsonPropertyName("api")]
    public string? ApiBaseUrl { get; set; }
    [JsonPropertyName("auth-required")]
    public bool AuthenticationRequired { get; set; }

}

public sealed class CargoFeed : StandardCanonicalPackageFeed<FeedPackageVersions_Extended, SemanticVersion2, CargoMetadata, ICargoPackage, CargoConnector>, IDropPathFeed
{
    /// <summary>
    /// All three extensions are accepted as crate files, although GetStoragePath always writes a
    /// ".crate" name.
    /// </summary>
    public override IEnumerable<string> PackageFileExtensions { get; } = [ ".crate", ".gz", ".tar.gz" ];
    
    public CargoFeed(Data.Tables.Feeds f, Data.DB.Context? externalDbContext = null) : base(f, externalDbContext)
    {
    }
    
    public override string PUrlPackageType => "cargo";

    public override bool IsDevFeedType => true;
    public override bool SupportsPackageFileAccess => true;
    public override bool SupportsUnlisting => true;
    public override bool SupportsUsage => true;
    public override bool SupportsLicenses => true;
    public override bool SupportsVulnerabilities => true;

    public override string DefaultRootStoragePath => AlreFenConfig.Storage.CargoPackagesLibrary;

    protected override bool HasMultipleFilesPerPackage => false;
    protected override bool RequiresCaseSensitiveFileSystem => true;
    /// <summary>
    /// The archive type matches what IsGzipHeader checks for, so any stream that passes through
    /// PrepareLocalPackageAsync can be read as tgz.
    /// </summary>
    protected override PackageFileArchiveType ArchiveType => PackageFileArchiveType.Tgz;
    public override string PackageTypeName => "Crate";

    /// <summary>
    /// Returns null when no feed row exists for the id, instead of building a feed around nothing.
    /// </summary>
    public static CargoFeed? GetCargoFeed(int feedId)
    {
        var dbFeed = DB.Feeds_GetFeed(feedId);
        if (dbFeed == null)
            return null;

        return new CargoFeed(dbFeed);
    }
    public static CargoFeed? GetCargoFeed(string feedName)
    {
        var dbFeed = DB.Feeds_GetFeed(Feed_Name: feedName);
        if (dbFeed == null)
            return null;

        return new CargoFeed(dbFeed);
    }
    protected override ICargoPackage? GetLocalPackage(FeedPackageVersions_Extended row) => new LocalPackage(row, this);

    /// <summary>
    /// One file per version, grouped in a folder named after the crate. For example, name "serde"
    /// and version "1.0.0" give "serde/serde-1.0.0.crate", and the exact case of the name is kept.
    /// </summary>
    protected override string GetStoragePath(PackageVersionId purl)
    {
        return $"{purl.Name.Name}/{purl.Name.Name}-{purl.Version}.crate";
    }

    /// <summary>
    /// The caller owns the returned stream, which is always a fresh TemporaryStream. A null input
    /// gives null.
    /// </summary>
    private async Task<Stream?> PrepareLocalPackageAsync(Stream? stream, CancellationToken cancellationToken = default)
    {
        if (stream == null)
        {
            return null;
        }

        // A non-seekable input is copied first, because IsGzipHeader and the header skip both move
        // Position. The copy is disposed when this method returns, which is safe because the data
        // is copied again at the end.
        await using var tempCopy = stream.CanSeek ? null : new TemporaryStream();
        Stream source;
        if (stream.CanSeek)
        {
            source = stream;
        }
        else
        {
            // if we can't seek, we can't remove the header, so make a temp stream
            source = tempCopy!;
            await stream.CopyToAsync(source, cancellationToken).ConfigureAwait(false);
            source.Position = 0;
        }

        // crates are tarballs, tarballs usually start with '1F 8B' as the Level 1 ID & Level 2 ID parts of the header
        // if they do not, then it's likely a crate that might have a JSON header at front of file...
        if (!IsGzipHeader(source))
        {
            // The reader is created with leaveOpen set to true, so disposing it does not close
            // source.
            using var reader = new BinaryReader(source, PrivobexLib.UTF8Encoding, true);
            // Reads a little-endian length. For example, a value of 10 read at position 0 leaves
            // Position at 4. The seek then moves to 14, and the second uint32 ends at 18, where
            // the copy begins.
            var headerLen = reader.ReadUInt32();
            // A length larger than the bytes remaining ends the call with EndOfStreamException
            // rather than seeking past the end.
            if (headerLen > source.Length - source.Position)
            {
                throw new EndOfStreamException();
            }

            source.Seek(headerLen, SeekOrigin.Current);
            _ = reader.ReadUInt32();
        }

        var memoryStream = new TemporaryStream();
        await source.CopyToAsync(memoryStream, cancellationToken).ConfigureAwait(false);
        memoryStream.Position = 0;
        return memoryStream;
    }
    private static bool IsGzipHeader(Stream stream)
    {
        // ReadExactly throws on a stream shorter than two bytes. Position is then reset to 0, not
        // to where it started, so callers must expect the stream to be rewound.
        Span<byte> bytes = stackalloc byte[2];
        stream.ReadExactly(bytes);
        stream.Position = 0;

        return bytes[0] == 0x1F && bytes[1] == 0x8B;
    }

    internal override async Task VerifyFeedAsync(IFeedVerificationContext context, CancellationToken cancellationToken)
    {
        this.LogDebug("Checking for packages that include a JSON header...");
        
        // The list is taken up front because files are rewritten and database rows updated while
        // looping.
        var packages = this.GetPackageVersions().ToList();
        int count = 0;
        foreach (var package in packages)
        {
            var path = GetStoragePath(package);
            await using var fileStream = await FileSystem.OpenReadAsync(path, cancellationToken: cancellationToken).ConfigureAwait(false);
            if (fileStream == null)
            {
                continue;
            }

            if (IsGzipHeader(fileStream))
            {
                // proper cargo package
                continue;
            }
            
            
            this.LogDebug($"Found JSON header in crate {package.Package_Name} {package.Package_Version}");
            // Rewinds the stream so PrepareLocalPackageAsync reads the header from the first byte.
            fileStream.Position = 0;

            await using var cleanedStream = await PrepareLocalPackageAsync(fileStream, cancellationToken).ConfigureAwait(false);
            if (cleanedStream == null)
            {
                continue;
            }
            
            // close original file stream and replace
            fileStream.Close();
            fileStream.Dispose();

            this.LogInformation($"Removing JSON header from crate {package.Package_Name} {package.Package_Version}...");
            await using (var dest = await FileSystem.CreateFileAsync(path, cancellationToken: cancellationToken).ConfigureAwait(false))
            {
                cleanedStream.Position = 0;
                await cleanedStream.CopyToAsync(dest, cancellationToken).ConfigureAwait(false);
            }
            
            // update local DB with new file size
            this.LogDebug("Removed headers and updates local file");

            // The stored size must match the rewritten file, which is smaller by the header bytes
            // that were dropped.
            DB.FeedPackageVersions_CreateOrUpdatePackageVersion(
                Feed_Id: this.FeedId,
                PackageVersion_Id: package.PackageVersion_Id,
                Package_Size: cleanedStream.Length
            );
            this.LogDebug("Updated package size.");
            count++;
        }
        
        this.LogDebug($"Found {count} crates with JSON headers.");

        // Header cleanup runs before the base verification, so base checks see the rewritten
        // files.
        await base.VerifyFeedAsync(context, cancellationToken);
    }

    public override async IAsyncEnumerable<SlimFileSystemInfo> ListFilesWithinPackageAsync(ICargoPackage package, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // NoVirtual is passed because the raw file is needed. The header is stripped next before
        // the tar entries are read.
        await using var s = await OpenLocalPackageAsync(package, OpenPackageOptions.NoVirtual, cancellationToken).ConfigureAwait(false);
        if (s == null)
        {
            yield break;
        }

        await using var ss = await PrepareLocalPackageAsync(s, cancellationToken).ConfigureAwait(false);

        if (ss == null)
        {
            yield break;
        }
        
        foreach (var f in PackageFileInfo.ListTgzEntries(ss))
        {
            yield return f;
        }
    }
    public override async Task<PackageFileInfo?> GetFileWithinPackageAsync(ICargoPackage package, string filePath, CancellationToken cancellationToken = default)
    {
        await using var fileStream = await OpenLocalPackageAsync(package, OpenPackageOptions.NoVirtual, cancellationToken).ConfigureAwait(false);
        Stream? cleanedStream = null;

        try
        {
            cleanedStream = await PrepareLocalPackageAsync(fileStream, cancellationToken).ConfigureAwait(false);

            if (cleanedStream == null)
            {
                return null;
            }

            // The cleaned stream is disposed here only when no entry matches or an exception is
            // thrown. When an entry is returned, the stream stays open.
            var file = PackageFileInfo.OpenTgzEntry(cleanedStream, filePath);
            if (file == null)
            {
                cleanedStream.Dispose();
            }
            return file;
        }
        catch
        {
            cleanedStream?.Dispose();
            throw;
        }
    }

    public override async Task<PackageVersionId> AddPackageAsync(Stream stream, InstallPackageOptions options = InstallPackageOptions.Default, PackageInstallContext? context = null, DateTime? publishDate = null, bool listed = true, CancellationToken cancellationToken = default)
    {
        // The stored copy never carries the header, which is why VerifyFeedAsync only finds files
        // stored without this step.
        using var cleanedStream = await PrepareLocalPackageAsync(stream, cancellationToken);
        // The null-forgiving operator covers only a null input stream, the one case where
        // PrepareLocalPackageAsync returns null.
        return await base.AddPackageAsync(cleanedStream!, options, context, publishDate, listed, cancellationToken);
    }

    private sealed class LocalPackage : StandardLocalPackageMetadata, ICargoPackage
    {
        private readonly CargoFeed feed;
        public LocalPackage(FeedPackageVersions_Extended row, CargoFeed feed) : base(row)
        {
            this.feed = feed;
        }

        CargoMetadata ICargoPackage.Manifest => this.Manifest;

        public override string? Summary => this.Manifest.Description;
        public FormattedText? Description => new FormattedText(this.Manifest.Description, TextFormat.Text);

        public async ValueTask<FormattedText?> GetDescriptionAsync(CancellationToken cancellationToken)
        {
            if (!string.IsNullOrWhiteSpace(Manifest?.Readme))
            {
                try
                {
                    // The readme is looked up under the tarball's top folder. For example, crate
                    // "serde" at "1.0.0" with readme "README.md" gives "serde-1.0.0/README.md".
                    using var fileInfo = await feed
                        .GetFileWithinPackageAsync(this, $"{Name}-{Version}/{Manifest.Readme}", cancellationToken);

                    using var fileStream = fileInfo?.Open();
                    if (fileStream != null)
                    {
                        using var reader = new StreamReader(fileStream, PrivobexLib.UTF8Encoding);
                        return new FormattedText(await reader.ReadToEndAsync(cancellationToken), TextFormat.Markdown);
                    }
                }
                catch
                {
                    // ignore
                }
            }

            // Used when there is no readme, or when the readme could not be read. It wraps the
            // manifest description as plain text.
            return this.Description;
        }
    }
    
    // https://doc.rust-lang.org/cargo/reference/registry-index.html#dependencies
    public enum CargoDependencyKind
    {
        normal,
        dev,
        build,
        target,
    }
}
