/*
 * Converts a legacy "Maven" feed into a "Maven2" feed in place. The feed is deactivated and its
 * type switched first. Its connectors are then moved to Maven2 connectors, and the file store is
 * walked to write a package-version row with four hashes for each artifact file. Finally the
 * latest versions are set and the feed is reactivated. Connector errors only log a warning. Any
 * other error in the metadata phase sets the type back to "Maven" and reactivates the feed.
 * Connector associations removed earlier are not restored.
 */
using System.Security.Cryptography;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.IO;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Maven2;
using Privobex.Serialization;
using static Privobex.IO.PathEx;

namespace Privobex.AlreFen.Executions;

public sealed class MigrateLegacyMavenFeedExecution : ManualExecution
{
    [Persistent]
    public int? FeedId { get; set; }

    public override async Task ExecuteAsync(IManualExecutionContext context)
    {
        var log = context.Log;
        var cancellationToken = context.CancellationToken;

        var feed = DB.Feeds_GetFeed(this.FeedId);
        // Only a feed whose type name is exactly "Maven" passes. A missing feed is logged with an
        // empty name and ends the run without changes.
        if (feed == null || feed.FeedType_Name != "Maven")
        {
            log.LogError($"Feed {feed?.Feed_Name} (ID={FeedId}) is not a Maven (Legacy) feed type and cannot be migrated.");
            return;
        }

        log.LogDebug($"Disabling {feed.Feed_Name} (ID={feed.Feed_Id}) Feed and Updating FeedType to Maven2...");

        // Must come before loading the Maven2 feed below, which reads the feed with its new type.
        DB.Feeds_SetFeedProperty(this.FeedId, Active_Indicator: false, FeedType_Name: "Maven2");

        // current IFeed instance won't be correct, so load a new one to be safe
        var mavenFeed = Maven2Feed.GetMaven2Feed(feed.Feed_Id)
            ?? throw new InvalidOperationException("Feed type was not changed to Maven2");

        try
        {
            // Existing Maven2 connectors, keyed by URL ignoring case, so a matching one is reused
            // instead of duplicated. Two Maven2 connectors whose URLs differ only by case make
            // ToDictionary throw before any association changes.
            var knownConnectors = DB.Connectors_GetConnectors()
                .Where(c => c.FeedType_Name == "Maven2")
                .ToDictionary(c => c.Connector_Url, StringComparer.OrdinalIgnoreCase);

            foreach (var connector in DB.Feeds_GetFeedConnectors(this.FeedId))
            {
                log.LogDebug($"Feed is associated with \"{connector.Connector_Name}\" connector (ID={connector.Connector_Id}). Removing association...");
                // The old association is removed before the replacement is added. If the next step
                // throws, the feed is left without that connector.
                DB.Feeds_DeleteFeedConnector(feed.Feed_Id, connector.Connector_Id);

                if (knownConnectors.TryGetValue(connector.Connector_Url, out var knownConnector))
                {
                    log.LogDebug($"The \"{knownConnector.Connector_Name}\" Maven2 connector appears to be the same; associating that....");
                    DB.Feeds_AddFeedConnector(feed.Feed_Id, knownConnector.Connector_Id);
                }
                else
                {
                    log.LogDebug($"Creating a new Maven2 connector to \"{connector.Connector_Url}\"....");
                    // The new connector copies the legacy connector's name, URL and configuration
                    // XML.
                    var newConnectorId = DB.Connectors_CreateOrUpdateConnector(
                        FeedType_Name: "Maven2",
                        Connector_Name: connector.Connector_Name,
                        Connector_Url: connector.Connector_Url,
                        ConnectorConfiguration_Xml: connector.ConnectorConfiguration_Xml
                    );
                    log.LogDebug($"Associating new connector (ID={newConnectorId}) to feed...");
                    DB.Feeds_AddFeedConnector(feed.Feed_Id, newConnectorId);
                }
            }
        }
        catch (Exception ex)
        {
            log.LogWarning("An unexpected error occurred while updating connectors: " + ex.Message);
            log.LogInformation("You can resolve this by going to feed's connectors page add/delete connectors as appropriate.");
        }

        try
        {
            var migratedNameIds = new HashSet<int>();
            int migratedVersions = 0;

            // Depth-first walk of the feed's file store, starting from the root path "".
            var paths = new Stack<string>(new[] { "" });
            var files = new List<string>();
            var visited = new HashSet<string>();

            string currentPath;
            while (paths.TryPop(out currentPath))
            {
                // Skips a directory path that has already been listed, so a path pushed twice is
                // only listed once.
                if (!visited.Add(currentPath))
                    continue;

                await foreach (var item in mavenFeed.FileSystem.ListContentsAsync(currentPath, cancellationToken).ConfigureAwait(false))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Root entries get no prefix. A directory "org" holding "example" yields "org"
                    // and then "org/example".
                    var path = string.IsNullOrEmpty(currentPath) ? item.Name : $"{currentPath}/{item.Name}";
                    if (item.IsDirectory)
                        paths.Push(path);
                    else
                        files.Add(path);
                }
            }

            // All file paths are collected before any is processed, so the listing finishes before
            // any database writes.
            foreach (var path in files)
            {
                currentPath = path;

                var fileName = GetFileName(currentPath);
                var parsedPath = new ParsedMavenPath(currentPath);
                // Ignored file names are skipped, as are files whose parsed path has a hash
                // extension. Only the remaining artifact files get rows.
                if (!Maven2Feed.ShouldIgnoreFileForImport(fileName) && parsedPath.HashExtension == null)
                {
                    if (!parsedPath.TryGetPUrl(out var purl))
                    {
                        log.LogDebug($"Ignoring {path}, could not parse name and version.");
                        continue;
                    }

                    log.LogInformation($"Migrating metadata for {path}");
                    Stream stream = null;
                    try
                    {
                        stream = await mavenFeed.FileSystem.OpenReadAsync(path, cancellationToken: cancellationToken).ConfigureAwait(false);
                        if (stream == null)
                        {
                            log.LogWarning($"Unable to open stream for {path}");
                            // The finally block still runs here, with a null stream.
                            continue;
                        }

                        using var md5 = MD5.Create();
                        using var sha1 = SHA1.Create();
                        using var sha256 = SHA256.Create();
                        using var sha512 = SHA512.Create();

                        byte[] pomBytes = null;
                        // A file with no qualifier is buffered in memory and read as a POM. Its
                        // bytes become the manifest, and the PomFile instance itself is discarded.
                        if (purl.Qualifier.IsEmpty)
                        {
                            var source = stream;
                            var memoryStream = new MemoryStream();
                            source.CopyTo(memoryStream);
                            // The source stream is disposed here, because the finally block only
                            // disposes whatever stream currently holds.
                            source.Dispose();
                            stream = memoryStream;
                            stream.Position = 0;

                            _ = new PomFile(stream, purl);
                            stream.Position = 0;
                            pomBytes = memoryStream.ToArray();
                            stream.Position = 0;
                        }

                        // Hashing and the Position and Length calls below need a seekable stream,
                        // so other streams are first copied to a temporary stream.
                        if (!stream.CanSeek)
                        {
                            var temp = new TemporaryStream();
                            await stream.CopyToAsync(temp, cancellationToken).ConfigureAwait(false);
                            stream.Dispose();
                            stream = temp;
                            stream.Position = 0;
                        }

                        // One pass over the stream fills all four hash objects, which are read
                        // back through their Hash properties below.
                        await MultiHasher.ComputeHashesAsync(stream, new HashAlgorithm[] { md5, sha1, sha256, sha512 }, cancellationToken).ConfigureAwait(false);
                        stream.Position = 0;

                        int nameId = DB.PackageNameIds_GetOrCreatePackageNameId(purl.Name.Type, purl.Name.Group, purl.Name.Name, true).Value;
                        // Name and version ids are created if they don't exist. `.Value` throws if
                        // none comes back, and that exception is caught by the outer catch.
                        int versionId = DB.PackageVersionIds_GetOrCreatePackageVersionId(nameId, purl.Version, (string?)purl.Qualifier, true).Value;
                        // Rows are written unlisted, uncached and with no publish date. The size
                        // is taken from the buffered or temporary stream.
                        DB.FeedPackageVersions_CreateOrUpdatePackageVersion(
                            Feed_Id: this.FeedId,
                            PackageVersion_Id: versionId,
                            Published_Date: null,
                            Package_Size: stream.Length,
                            Cached_Indicator: false,
                            Listed_Indicator: false,
                            Manifest_Bytes: pomBytes,
                            Hash_MD5_Bytes: md5.Hash,
                            Hash_SHA1_Bytes: sha1.Hash,
                            Hash_SHA256_Bytes: sha256.Hash,
                            Hash_SHA512_Bytes: sha512.Hash,
                            FileName_Text: fileName
                        );

                        // A set, so each package name gets its latest versions computed once,
                        // however many files it had.
                        migratedNameIds.Add(nameId);
                    }
                    catch (InvalidPackageException ex)
                    {
                        // Only InvalidPackageException skips a single file. Any other exception
                        // leaves the loop and reverts the whole feed.
                        log.LogError($"Error importing {path}: {ex.Message}", ex);
                        continue;
                    }
                    finally
                    {
                        stream?.Dispose();
                    }
                }
            }

            log.LogInformation($"Setting latest versions");
            foreach (var id in migratedNameIds)
            {
                // Reads back every version stored in this feed for the name, not only the files
                // migrated by this run.
                var versions = 
                    DB.FeedPackageVersions_GetPackageVersions(
                            Feed_Id: this.FeedId,
                            PackageName_Id: id
                        )
                        .Select(v => PackageVersion<Maven2Version>.Parse(v.Package_Version))
                        .ToList();

                // Counts database rows per migrated name, so the total can differ from the number
                // of files processed.
                migratedVersions += versions.Count;

                var latest = versions.Max();
                var latestRelease = versions.Where(v => !v.IsPrerelease).ToList();
                // If every version is a prerelease, the list is empty and the stable latest
                // version is saved as null.
                var latestReleaseVersion = latestRelease.Count > 0 ? latestRelease.Max() : null;

                DB.FeedPackages_SetLatestVersions(
                    Feed_Id: this.FeedId,
                    PackageName_Id: id,
                    Latest_Package_Version: latest.ToNormalizedUniqueString(),
                    LatestStable_Package_Version: latestReleaseVersion?.ToNormalizedUniqueString()
                );
            }

            log.LogDebug($"Reactivating {feed.Feed_Name} (ID={feed.Feed_Id})...");
            // Reached only after every file and every latest-version update succeeds.
            DB.Feeds_SetFeedProperty(this.FeedId, Active_Indicator: true);

            log.LogInformation($"Migrated {migratedVersions} artifacts {migratedNameIds.Count} packages");
        }
        catch (Exception ex)
        {
            log.LogError("An unexpected error occurred while migrating artifact metadata: " + ex.Message);
            log.LogInformation("This feed will be reverted to a legacy feed. Note that you will need to re-add any connectors that were removed from this feed.");
            // Restores the legacy type and reactivates the feed. Package rows already written are
            // not removed here.
            DB.Feeds_SetFeedProperty(this.FeedId, Active_Indicator: true, FeedType_Name: "Maven");
        }
    }
}
