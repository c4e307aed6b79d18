/*
 * Scans one Docker layer blob as a gzip-compressed tar archive and collects the operating-system
 * release info and the installed packages from the package databases it recognises, then stores
 * both against the blob. Entries are read in archive order. Each non-directory entry is checked as
 * an os-release candidate until one is parsed, then offered to the package scanners, which read
 * the entry's content straight from the tar stream. If the walk fails, the error is logged as a
 * warning and the data gathered so far is still recorded.
 */
using System.IO.Compression;
using Privobex.Diagnostics;
using Privobex.IO;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using static Privobex.AlreFen.Data.TableTypes;
using Privobex.AlreFen.Feeds.Debian2;
using Privobex.Serialization;
using ICSharpCode.SharpZipLib.Tar;

#nullable enable

namespace Privobex.AlreFen.Feeds.Docker.BlobScanner;

internal static class DockerBlobScanner
{
    /// <summary>
    /// Scanners are tried in this order for each entry, and the first one that yields at least one
    /// package ends the search for that entry.
    /// </summary>
    private static readonly IBlobPackageScanner[] packageScanners =
    [
        new ApkScanner(),
        new DpkgScanner(),
        new RpmBdbScanner(),
        new RpmNdbScanner(),
        new RpmSqliteScanner()
    ];

    public static async Task ScanBlobAsync(DockerBlobs blobData, Stream blobStream, ILogSink log)
    {
        ArgumentNullException.ThrowIfNull(blobStream);
        ArgumentNullException.ThrowIfNull(log);

        var packages = new List<DockerBlobPackageEntry>();
        DockerBlobInfo? blobInfo = null;

        string? osReleaseLinkTarget = null;

        // This is a short label for log lines: the first 12 characters of the digest's hash string
        // plus the database id. A null digest leaves only the id part.
        var blobId = $"{blobData.Digest?.ToHashString()[..12]} (id={blobData.DockerBlob_Id})";

        log.LogDebug("Attempting to open blob " + blobId + "...");

        try
        {
            // tarEntry is the first entry, already read while probing the format. A null tar means
            // the stream could not be decoded as gzip tar.
            using var tar = TryOpenTar(blobStream, out var tarEntry);
            if (tar is null)
            {
                log.LogInformation("Blob " + blobId + " is not a .tar.gz file; nothing to scan.");
                return;
            }

            log.LogDebug("Successfully opened blob " + blobId + " as .tar.gz file. Starting scan...");

            while (tarEntry is not null)
            {
                if (tarEntry.IsDirectory)
                {
                    tarEntry = tar.GetNextEntry();
                    continue;
                }

                if (blobInfo is null)
                {
                    if (tarEntry.Name == "etc/os-release")
                    {
                        if (string.IsNullOrEmpty(tarEntry.TarHeader.LinkName))
                        {
                            log.LogInformation("Found etc/os-release file.");
                            blobInfo = DockerBlobInfo.FromOSReleaseFile(tar);
                        }
                        else
                        {
                            log.LogInformation("etc/os-release file is a symbolic link to " + tarEntry.TarHeader.LinkName + ".");
                            // A symbolic link is resolved relative to the link's own directory.
                            // For example, etc plus ../usr/lib/os-release gives
                            // usr/lib/os-release. That path is then compared against the names of
                            // the entries read after this one.
                            osReleaseLinkTarget = ResolveRelativePath(
                                PathEx.GetDirectoryName(tarEntry.Name) ?? string.Empty,
                                tarEntry.TarHeader.LinkName
                            );
                        }
                    }
                    else if (tarEntry.Name == osReleaseLinkTarget)
                    {
                        log.LogInformation("Found etc/os-release file from symbolic link at " + tarEntry.Name + ".");
                        blobInfo = DockerBlobInfo.FromOSReleaseFile(tar);
                    }
                }

                foreach (var scanner in packageScanners)
                {
                    int count = 0;
                    if (scanner.IsMaybePackageIndexFile(tarEntry.Name))
                    {
                        log.LogDebug($"Found potential {scanner.IndexTypeDisplayName} index at {tarEntry.Name}; opening entry...");
                        foreach (var packageId in scanner.GetInstalledPackages(tar))
                        {
                            log.LogDebug($"Found package: {packageId}");
                            count++;

                            // Packages are deduplicated on database path, compared
                            // case-insensitively, together with package version id. A file that
                            // lists the same version twice therefore adds one row, while count
                            // still counts both.
                            var dbId = (await packageId.EnsureDatabaseIdAsync().ConfigureAwait(false)).Id!.Value;
                            if (!packages.Any(p => p.DatabasePath_Text!.Equals(tarEntry.Name, StringComparison.OrdinalIgnoreCase) && p.PackageVersion_Id == dbId))
                            {
                                packages.Add(new DockerBlobPackageEntry { DatabasePath_Text = tarEntry.Name, PackageVersion_Id = dbId });
                            }
                        }

                        if (count > 0)
                        {
                            log.LogInformation($"Indexed {count} package references in {tarEntry.Name}.");
                        }
                        else
                        {
                            log.LogInformation($"No package references found in {tarEntry.Name}; file is probably not a valid {scanner.IndexTypeDisplayName} index.");
                        }

                    }

                    // index files are mutually exclusive, but may have similar names, so if we found at least one
                    // package, don't keep checking but it's OK to continue crawling the file.
                    if (count > 0)
                        break;
                }

                tarEntry = tar.GetNextEntry();
            }
        }
        catch (Exception ex)
        {
            // layers that fail to scan may just be prebuilt rootfs images or something else silly
            log.LogWarning($"Error scanning blob {blobId}: {ex.Message}");
        }

        // This runs after both a complete walk and a failed one, passing whatever was collected.
        // Release info is null when no os-release file was parsed.
        await DB.DockerBlobs_RecordScanDataAsync(
            blobData.DockerBlob_Id,
            blobInfo == null ? null : Persistence.SerializeToPersistedObjectXml(blobInfo),
            packages
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// Checks whether the stream is a gzip tar by reading its first entry. The GZipStream leaves
    /// the caller's stream open, so disposing the tar on failure does not close it. Any exception,
    /// whether from construction or the first read, becomes a null return with initialEntry left
    /// null.
    /// </summary>
    private static TarInputStream? TryOpenTar(Stream stream, out TarEntry? initialEntry)
    {
        initialEntry = null;
        try
        {
            var tar = new TarInputStream(new GZipStream(stream, CompressionMode.Decompress, leaveOpen: true), PrivobexLib.UTF8Encoding);
            try
            {
                initialEntry = tar.GetNextEntry();
                return tar;
            }
            catch
            {
                tar.Dispose();
                return null;
            }
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Joins a slash-separated relative path onto a directory path. "." segments are dropped, and
    /// each ".." pops one segment. Empty segments from leading, trailing or doubled slashes are
    /// ignored. A ".." with nothing left to pop throws ArgumentOutOfRangeException, which is caught
    /// by ScanBlobAsync's handler.
    /// </summary>
    private static string ResolveRelativePath(string current, string relative)
    {
        if (string.IsNullOrEmpty(relative))
            return current;

        var result = current.Split('/', StringSplitOptions.RemoveEmptyEntries).ToList();
        var parts = relative.Split('/', StringSplitOptions.RemoveEmptyEntries);
        foreach (var part in parts)
        {
            if (part == ".")
                continue;

            if (part == "..")
                result.RemoveAt(result.Count - 1);
            else
                result.Add(part);
        }

        return string.Join('/', result);
    }
}
