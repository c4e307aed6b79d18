/*
 * Stores Composer packages as one zip per version and builds the feed's package view from database
 * rows. The lookups by id or name return null when no feed row is found. Bulk import walks a drop
 * folder, takes group, name and version from each zip's relative path, and hands the stream to the
 * shared add-package logic. It can then delete imported files and prune folders left empty. A
 * package's long description is read lazily from a readme inside its stored zip, falling back to
 * the manifest description.
 */
using System.IO.Compression;
using System.Text.RegularExpressions;
using Privobex.Diagnostics;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Composer;

namespace Privobex.AlreFen.Feeds.Composer;

public sealed partial class ComposerFeed : StandardCanonicalPackageFeed<FeedPackageVersions_Extended, ComposerVersion, ComposerManifest, IComposerPackage, ComposerConnector>, ISpecializedDropPathFeed
{
    public override IEnumerable<string> PackageFileExtensions { get; } = [".zip"];

    public ComposerFeed(Data.Tables.Feeds f, Data.DB.Context? externalDbContext = null) : base(f, externalDbContext) { }

    public static ComposerFeed? GetComposerFeed(int feedId)
    {
        var f = Privobex.AlreFen.Data.DB.Feeds_GetFeed(feedId);
        if (f is null)
            return null;

        return new ComposerFeed(f);
    }
    public static ComposerFeed? GetComposerFeed(string feedName)
    {
        var f = Privobex.AlreFen.Data.DB.Feeds_GetFeed(null, feedName);
        if (f is null)
            return null;

        return new ComposerFeed(f);
    }

    public override string PUrlPackageType => "composer";

    public override bool IsDevFeedType => true;

    public override bool SupportsPackageFileAccess => true;

    public override bool SupportsUnlisting => false;

    public override bool SupportsUsage => true;

    public override bool SupportsLicenses => true;

    public override bool SupportsVulnerabilities => true;

    public override string DefaultRootStoragePath => AlreFenConfig.Storage.ComposerPackagesLibrary;

    protected override bool HasMultipleFilesPerPackage => false;
    protected override PackageFileArchiveType ArchiveType => PackageFileArchiveType.Zip;

    protected override IComposerPackage GetLocalPackage(FeedPackageVersions_Extended row) => new LocalPackage(row, this);

    /// <summary>
    /// Group and name form the folders and the name is repeated in the file name, so group "acme",
    /// name "tools" and version "1.2.0" give "acme/tools/tools-1.2.0.zip".
    /// </summary>
    protected override string GetStoragePath(PackageVersionId purl) => $"{purl.Name.Group}/{purl.Name.Name}/{purl.Name.Name}-{purl.Version}.zip";

    /// <summary>
    /// Each file has its own try, so a bad file is logged and the loop moves on. A file is deleted
    /// only after its add completes, since any exception skips the delete. With allowOverwrite
    /// false, an existing version fails through ThrowIfExists, is logged and leaves the file in
    /// place.
    /// </summary>
    async Task ISpecializedDropPathFeed.ImportItemsAsync(string dropPath, bool deleteAfterImport, bool allowOverwrite, CancellationToken cancellationToken)
    {
        var packageFiles = Directory.EnumerateFiles(dropPath, "*", SearchOption.AllDirectories);

        foreach (var file in packageFiles)
        {
            try
            {
                var fileInfo = new FileInfo(file);
                // The path is made relative to the drop folder and backslashes become slashes, so
                // "acme\tools-1.2.0.zip" yields "acme/tools" and "1.2.0". The greedy first group
                // ends at the last hyphen followed by digits.digits.digits, so
                // "acme/my-lib-2.0.0-beta.zip" gives "acme/my-lib" and "2.0.0-beta".
                var match = FileNameRegex().Match(fileInfo.FullName[dropPath.Length..].TrimStart('\\').TrimStart('/').Replace('\\', '/'));

                if (match.Success)
                {
                    // Splitting into at most two parts puts the first folder in the group and
                    // everything after it in the name. A zip lying directly in the drop folder has
                    // no slash and is skipped.
                    var fullName = match.Groups[1].Value.Split('/', 2);
                    if (fullName.Length != 2)
                    {
                        this.LogDebug($"Ignoring {file}, could not extract name and version from file name.  Ensure files are named \"<GROUP>/<NAME>-<VERSION>.zip>\".");
                        continue;
                    }

                    var ver = match.Groups[2].Value;
                    this.LogInformation("Importing artifact " + file);
                    using (var stream = fileInfo.OpenRead())
                    {
                        // The identifier takes name then group, the same order the manifest uses
                        // when it builds its own.
                        await this.AddPackageAsync(
                            stream,
                            allowOverwrite ? InstallPackageOptions.Overwrite : InstallPackageOptions.ThrowIfExists,
                            new PackageInstallContext
                            {
                                FileName = fileInfo.Name,
                                PUrl = new PackageVersionId(new PackageNameId(FeedType.Composer, fullName[1], fullName[0]), ver)
                            },
                            cancellationToken: cancellationToken
                        );
                    }

                    if (deleteAfterImport)
                    {
                        File.Delete(fileInfo.FullName);
                    }
                }
                else
                {
                    this.LogDebug($"Ignoring {file}, could not extract name and version from file name.  Ensure files are named \"<GROUP>/<NAME>-<VERSION>.zip>\".");
                }
            }
            catch (Exception ex)
            {
                this.LogError("Error importing " + file + ": " + ex.Message, ex);
            }
        }

        // Only folders now holding neither files nor folders are removed, so folders that still
        // contain skipped or failed files stay.
        if (deleteAfterImport)
        {
            var directories = Directory.EnumerateDirectories(dropPath, "*", SearchOption.AllDirectories);
            foreach (var directory in directories)
            {
                var dir = new DirectoryInfo(directory);

                if (!dir.EnumerateFiles().Any() && !dir.EnumerateDirectories().Any())
                {
                    Directory.Delete(directory);
                    
                    var parent = dir.Parent;
                    // Walks up removing parents that became empty, stopping at the drop folder so
                    // the drop folder itself is never deleted. Both paths are made full and have
                    // any trailing separator trimmed before they are compared.
                    while (parent != null && Path.TrimEndingDirectorySeparator(parent.FullName) != Path.TrimEndingDirectorySeparator(Path.GetFullPath(dropPath)))
                    {
                        if (parent.EnumerateFiles().Any() || parent.EnumerateDirectories().Any())
                            break;

                        Directory.Delete(parent.FullName);

                        parent = parent.Parent;
                    }
                }
            }
        }
    }

    // .NET Core version to allow compile-time rather than runtime-regex
    [GeneratedRegex("(?<1>.+)-(?<2>[0-9]+\\.[0-9]+\\.[0-9]+.*)\\.zip", RegexOptions.ExplicitCapture)]
    private static partial Regex FileNameRegex();

    /// <summary>
    /// Summary and Description both come from the manifest's description text; the feed is kept
    /// only to open the stored zip.
    /// </summary>
    private sealed class LocalPackage(FeedPackageVersions_Extended row, ComposerFeed feed) : StandardLocalPackageMetadata(row), IComposerPackage
    {
        ComposerManifest? IComposerPackage.Manifest => Manifest;
        public override string Summary => Manifest?.Description;

        public FormattedText Description => new(Manifest?.Description);

        /// <summary>
        /// Returns as Markdown the first zip entry, in archive order, whose full path ends with the
        /// manifest's readme value or "README.md", ignoring case. Any exception, a null stream or
        /// no matching entry falls back to Description.
        /// </summary>
        public async ValueTask<FormattedText> GetDescriptionAsync(CancellationToken cancellationToken)
        {
            try
            {
                using var stream = await feed.OpenLocalPackageAsync(this, OpenPackageOptions.Default, cancellationToken);
                if (stream != null)
                {
                    // leaveOpen stops the archive from disposing the stream; the outer using
                    // disposes it instead.
                    using var archive = new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: true);
                    var readme = archive.Entries.FirstOrDefault(e => e.FullName.EndsWith(Manifest?.Readme ?? "README.md", StringComparison.OrdinalIgnoreCase));
                    if (readme != null)
                    {
                        using var readmeStream = readme.Open();
                        using var reader = new StreamReader(readmeStream);
                        return new(await reader.ReadToEndAsync(), TextFormat.Markdown);
                    }
                }
            }
            catch
            {
            }

            return Description;
        }
    }
}
