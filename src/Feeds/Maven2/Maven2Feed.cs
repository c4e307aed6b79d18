/*
 * Serves a Maven 2 repository feed: artifacts are stored under group/name/version paths, package
 * URLs and versions are checked before adding, files can be imported in bulk from a drop folder,
 * and maven-metadata.xml documents are built for the release, snapshot and plugin-group levels.
 * Each metadata document is first built from the feed's own stored package rows. When connectors
 * are included, every connector's remote metadata is fetched and merged in. For release metadata
 * the newer values are kept and the versions are unioned. For snapshot metadata the newer snapshot
 * elements are copied into the result. Plugin metadata adds any remote plugins not already listed.
 */
using System.Globalization;
using System.Numerics;
using System.Xml.Linq;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.IO;
using Privobex.Net;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds;
using Privobex.Serialization;

using DB = Privobex.AlreFen.Data.DB;
using PG = Privobex.AlreFen.AlreFenConfig;

namespace Privobex.AlreFen.Feeds.Maven2;

/// <summary>
/// A Maven feed in which one package version can hold several files. The PUrl qualifiers tell those
/// files apart, which is why HasMultipleFilesPerPackage is true and the file-extension list holds
/// only an empty string.
/// </summary>
public sealed class Maven2Feed : StandardCanonicalPackageFeed<MavenFeedPackageVersions_Extended, Maven2Version, PomFile, IMaven2Artifact, Maven2Connector>, ISpecializedDropPathFeed
{
    /// <summary>
    /// The optional database context is passed through unchanged to the base feed.
    /// </summary>
    public Maven2Feed(Data.Tables.Feeds f, Data.DB.Context externalDbContext = null) : base(f, externalDbContext) { }

    /// <inheritdoc />
    public override IEnumerable<string> PackageFileExtensions => [""];
    /// <inheritdoc />
    public override string PUrlPackageType => "maven";
    /// <inheritdoc />
    public override bool SupportsPackageFileAccess => false;
    /// <inheritdoc />
    public override string DefaultRootStoragePath => PG.Storage.MavenArtifactLibrary;

    /// <inheritdoc />
    public new Maven2FeedConfig FeedConfig => (Maven2FeedConfig)base.FeedConfig;

    /// <inheritdoc />
    public override Type FeedDownloadExecutionType => typeof(Privobex.AlreFen.Executions.FeedDownloaders.Maven2FeedDownloadExecution);

    /// <inheritdoc />
    protected override bool HasMultipleFilesPerPackage => true;

    /// <summary>
    /// The FeedConfig property above casts the base configuration to Maven2FeedConfig, so the
    /// configuration created here goes through EnsureType&lt;Maven2FeedConfig&gt;.
    /// </summary>
    private protected override FeedConfig CreateFeedConfig(Data.Tables.Feeds f) => base.CreateFeedConfig(f).EnsureType<Maven2FeedConfig>();

    /// <summary>
    /// Wraps a stored row so that its POM bytes are reachable through IMaven2Artifact.
    /// </summary>
    protected override IMaven2Artifact GetLocalPackage(MavenFeedPackageVersions_Extended row) => new LocalMavenArtifact(row);

    /// <summary>
    /// The group is kept in dotted form here, unlike connector paths, which turn dots into slashes.
    /// For example, group "org.example", name "lib" and version "1.0" give "org.example/lib/1.0/"
    /// followed by the file name derived from the PUrl.
    /// </summary>
    protected override string GetStoragePath(PackageVersionId purl) => $"{purl.Name.Group}/{purl.Name.Name}/{purl.Version}/{IMaven2Artifact.GetFileNameFromPurl(purl)}";

    /// <summary>
    /// Returns null when no feed row matches the id.
    /// </summary>
    public static Maven2Feed GetMaven2Feed(int feedId) => DB.Feeds_GetFeed(feedId) is { } feed ? new Maven2Feed(feed) : null;
    /// <summary>
    /// Same lookup by feed name; returns null when no feed has that name.
    /// </summary>
    public static Maven2Feed GetMaven2Feed(string feedName) => DB.Feeds_GetFeed(null, feedName) is { } feed ? new Maven2Feed(feed) : null;

    /// <summary>
    /// Applies three Maven-specific checks before the base validation runs. Any failure throws
    /// InvalidPackageException.
    /// </summary>
    protected override Task ValidateManifestBeforeAddAsync(IStandardPackageMetadata manifest, PackageInstallContext context, InstallPackageOptions options, CancellationToken cancellationToken)
    {
        // A PUrl that has qualifiers but neither a "type" nor a "file" value cannot be mapped to a
        // file, so it is rejected.
        if (context?.PUrl is { Qualifier: { IsEmpty: false} q } && string.IsNullOrEmpty(q["type"]) && string.IsNullOrEmpty(q["file"]))
        {
            throw new InvalidPackageException($"An invalid PUrl was specified: {context.PUrl}");
        }
        // A "file" qualifier without a "type" marks a file with a nonstandard name. Such a file is
        // accepted only when AllowNonStandardFiles is explicitly true; null counts as not allowed.
        if (context?.PUrl is { Qualifier: { IsEmpty: false } q2 } && string.IsNullOrEmpty(q2["type"]) && !string.IsNullOrEmpty(q2["file"]) && this.FeedConfig.AllowNonStandardFiles != true)
        {
            throw new InvalidPackageException($"Cannot add {q2["file"]} to feed because it has a nonstandard name and \"{nameof(this.FeedConfig.AllowNonStandardFiles)}\" is not configured for this feed.");
        }
        // Cache installs skip the version check. Otherwise an unparsable version is accepted only
        // when AllowInvalidVersions is explicitly true.
        if (!options.HasFlag(InstallPackageOptions.Cache) && this.FeedConfig.AllowInvalidVersions != true && !manifest.Version.Valid)
        {
            throw new InvalidPackageException($"An invalid Version was specified: {manifest.Version.OriginalString}  and \"{nameof(this.FeedConfig.AllowInvalidVersions)}\" is not configured for this feed.");
        }

        return base.ValidateManifestBeforeAddAsync(manifest, context, options, cancellationToken);
    }

    /// <summary>
    /// Stores the release version per feed and per package name. GetReleaseElementAsync reads it
    /// back when UseClientManagedReleaseVersion is on.
    /// </summary>
    public Task SetReleaseVersionAsync(PackageNameId nameId, string version)
    {
        return DB.Maven_SetReleaseVersionAsync(this.FeedId, (nameId.EnsureDatabaseId()).Id, version);
    }
    /// <summary>
    /// Reads the stored release version. An empty result makes the release element be left out of
    /// the generated metadata.
    /// </summary>
    public Task<string> GetReleaseVersionAsync(PackageNameId nameId)
    {
        return DB.Maven_GetReleaseVersionAsync(this.FeedId, (nameId.EnsureDatabaseId()).Id);
    }

    /// <summary>
    /// Matching ignores case. The last clause also catches repository-specific copies such as
    /// "maven-metadata-central.xml".
    /// </summary>
    public static bool ShouldIgnoreFileForImport(string fileName)
    {
        return fileName.Equals("maven-metadata.xml", StringComparison.OrdinalIgnoreCase)
            || fileName.Equals("_remote.repositories", StringComparison.OrdinalIgnoreCase)
            || fileName.Equals("resolver-status.properties", StringComparison.OrdinalIgnoreCase)
            || (fileName.StartsWith("maven-metadata", StringComparison.OrdinalIgnoreCase) && fileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Walks every file under the drop folder and sorts each into one of four cases: metadata
    /// files, hash files, files whose path parses to a PUrl, and everything else. Metadata and hash
    /// files are deleted or ignored, PUrl files are added as packages, and the rest are ignored. A
    /// failure other than InvalidPackageException stops the whole import.
    /// </summary>
    async Task ISpecializedDropPathFeed.ImportItemsAsync(string dropPath, bool deleteAfterImport, bool allowOverwrite, CancellationToken cancellationToken)
    {
        foreach (var file in Directory.EnumerateFiles(dropPath, "*", SearchOption.AllDirectories))
        {
            var fileInfo = new FileInfo(file);

            // The drop folder prefix is cut from the full path and separators are normalized. For
            // example, drop "C:\drop" and file "C:\drop\org\x\1.0\x-1.0.jar" give
            // "/org/x/1.0/x-1.0.jar".
            var relativePath = new ParsedMavenPath(fileInfo.FullName[dropPath.Length..].Replace('\\', '/'));

            // Metadata files are tested first because they are never imported; the feed builds its
            // own metadata on request.
            if (ShouldIgnoreFileForImport(fileInfo.Name))
            {
                if (deleteAfterImport)
                {
                    this.LogDebug("Removing " + file + "...");
                    fileInfo.Delete();
                }
                else
                {
                    this.LogDebug("Ignoring " + file + "...");
                }
                continue;
            }
            else if (relativePath.HashExtension != null)
            {
                if (deleteAfterImport)
                {
                    this.LogDebug("Removing " + file  + ", hash files are generated by AlreFen...");
                    fileInfo.Delete();
                }
                else
                {
                    this.LogDebug("Ignoring " + file + "...");
                }
                continue;
            }
            else if (relativePath.TryGetPUrl(out var purl))
            {
                // Without allowOverwrite, an existing version is logged and skipped, so one
                // duplicate does not stop the rest of the import.
                if (!allowOverwrite && await this.GetPackageAsync(purl, true, cancellationToken) != null)
                {
                    this.LogWarning($"{purl.Name} {purl.Version} already exists and cannot overwrite.");
                    continue;
                }
                try
                {
                    this.LogInformation("Importing artifact " + file);
                    using var stream = fileInfo.OpenRead();
                    // The file name and parsed PUrl go into the install context, so the validation
                    // in ValidateManifestBeforeAddAsync sees the PUrl's qualifiers.
                    await this.AddPackageAsync(stream, allowOverwrite ? InstallPackageOptions.AllowOverwrite : InstallPackageOptions.None, new PackageInstallContext()
                    {
                        FileName = fileInfo.Name,
                        PUrl = purl,
                    }, cancellationToken: cancellationToken);
                    if (deleteAfterImport)
                    {
                        // The read stream is closed before the file is deleted; the later dispose
                        // from the using declaration then has nothing left to release.
                        stream.Dispose();
                        fileInfo.Delete();
                    }
                }
                catch (InvalidPackageException ex)
                {
                    // Only invalid-package errors are logged and skipped; the loop then moves on
                    // to the next file.
                    this.LogError("Error importing " + file + ": " + ex.Message, ex);
                }
            }
            else
            {
                // no Version detected
                this.LogDebug("Ignoring " + file + ", could not parse name and version.");
                continue;
            }
        }

        // After the import, directories left empty are removed, walking upward from each one.
        if (deleteAfterImport)
        {
            foreach (var directoryPath in Directory.EnumerateDirectories(dropPath, "*", SearchOption.AllDirectories))
            {
                var directory = new DirectoryInfo(directoryPath);
                // Delete any fully empty directories
                if (!directory.EnumerateFiles().Any() && !directory.EnumerateDirectories().Any())
                {
                    // Deletes a directory that has no files and no subdirectories, then checks its
                    // ancestors.
                    Directory.Delete(directoryPath);
                    var parentDir = directory.Parent;
                    // Walks upward, stopping at the drop folder, so the drop folder itself is
                    // never deleted. It also stops at the first ancestor that still has content.
                    // Both paths are made full and have any trailing separator trimmed before they are compared.
                    while (parentDir != null && Path.TrimEndingDirectorySeparator(parentDir.FullName) != Path.TrimEndingDirectorySeparator(Path.GetFullPath(dropPath)))
                    {
                        // if parent directory is empty, try to clean that up too
                        if (!parentDir.EnumerateFiles().Any() && !parentDir.EnumerateDirectories().Any())
                        {
                            // An ancestor that has just become empty is removed, and the walk
                            // moves one level up.
                            Directory.Delete(parentDir.FullName);
                            parentDir = parentDir.Parent;
                        }
                        else
                        {
                            // stop cleaning up folders once a non-empty folder is detected
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gets an XML object representing the /maven-metadata.xml content.
    /// </summary>
    /// <param name="nameId">The group and name of the Maven artifact.</param>
    /// <param name="includeConnectors">If true, artifacts from connectors are also returned.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>An XDocument if there were matching artifacts, otherwise null.</returns>
    public async Task<XDocument> GetMetadataXmlForReleaseAsync(PackageNameId nameId, bool includeConnectors = true, CancellationToken cancellationToken = default)
    {
        // Local metadata is built first. When it exists it stays the base document, and connector
        // values are merged into its versioning element.
        var metadataXml = await this.GetLocalMetadataXmlForReleaseAsync(nameId, cancellationToken).ConfigureAwait(false);
        if (!includeConnectors)
        {
            return metadataXml;
        }

        // With no local document, latest and release are null, lastUpdated is null and versions is
        // empty, so the first remote document supplies all the values.
        var (latest, release, lastUpdated, versions) = ParseReleaseMetadata(metadataXml);

        foreach (var connector in this.Connectors)
        {
            // The group's dots become slashes for the remote path. For example, "org.example" with
            // name "lib" gives "org/example/lib".
            var remoteXml = await connector.GetMetadataXmlAsync($"{nameId.Group?.Replace('.', '/')}/{nameId.Name}", cancellationToken).ConfigureAwait(false);
            if (remoteXml != null)
            {
                if (metadataXml == null)
                {
                    // The first remote document found becomes the base when nothing is stored
                    // locally; its own values are then merged into it unchanged.
                    metadataXml = remoteXml;
                }

                var (remoteLatest, remoteRelease, remoteLastUpdated, remoteVersions) = ParseReleaseMetadata(remoteXml);
                // The higher version wins across all sources; a null local value is always
                // replaced.
                if (latest == null || remoteLatest > latest)
                {
                    latest = remoteLatest;
                }
                if (release == null || remoteRelease > release)
                {
                    release = remoteRelease;
                }
                // lastUpdated is replaced when the local value is missing, or when the remote
                // value exists and is later.
                if (!lastUpdated.HasValue || (remoteLastUpdated.HasValue && remoteLastUpdated.GetValueOrDefault() > lastUpdated.GetValueOrDefault()))
                {
                    lastUpdated = remoteLastUpdated;
                }
                // Versions from every source are concatenated here. Duplicates are collapsed later
                // by the grouping in UpdateReleaseMetadataElements.
                versions = versions.Concat(remoteVersions);
            }
        }

        // The document is rewritten only when at least one connector exists; with none, the local
        // document is returned as built.
        if (metadataXml != null && this.Connectors.Count > 0)
        {
            // Writes the merged latest, release, lastUpdated and version list back into the base
            // document.
            UpdateReleaseMetadataElements(metadataXml, latest, release, lastUpdated, versions);
        }
        return metadataXml;
    }
    /// <summary>
    /// Gets an XML object representing the /[versionPrefix]-SNAPSHOT/maven-metadata.xml content.
    /// </summary>
    /// <param name="nameId">The group and name of the Maven artifact.</param>
    /// <param name="versionPrefix">The version of the artifact without the -SNAPSHOT suffix.</param>
    /// <param name="includeConnectors">If true, artifacts from connectors are also returned.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>An XDocument if there were matching artifacts, otherwise null.</returns>
    public async Task<XDocument> GetMetadataXmlForSnapshotsAsync(PackageNameId nameId, string versionPrefix, bool includeConnectors = true, CancellationToken cancellationToken = default)
    {
        // Builds or merges metadata for one snapshot version, addressed by the version without its
        // "-SNAPSHOT" suffix.
        var metadataXml = await this.GetLocalMetadataXmlForSnapshotsAsync(nameId, versionPrefix, cancellationToken).ConfigureAwait(false);
        if (!includeConnectors)
        {
            return metadataXml;
        }

        (DateTime? lastUpdated, DateTime? timestamp, BigInteger? buildNumber) = ParseSnapshotMetadata(metadataXml);

        foreach (var connector in this.Connectors)
        {
            // For example, group "org.example", name "lib" and prefix "1.0" request
            // "org/example/lib/1.0-SNAPSHOT".
            var remoteXml = await connector.GetMetadataXmlAsync($"{nameId.Group?.Replace('.', '/')}/{nameId.Name}/{versionPrefix}-SNAPSHOT", cancellationToken).ConfigureAwait(false);
            if (remoteXml != null)
            {
                // With no local snapshots, the first remote document found becomes the result.
                if (metadataXml == null)
                {
                    metadataXml = remoteXml;
                }

                (var remoteLastUpdated, DateTime? remoteTimestamp, BigInteger? remoteBuildNumber) = ParseSnapshotMetadata(remoteXml);
                // Comparing nullable DateTime values gives false when either side is null. A
                // remote lastUpdated is therefore copied only when both values exist and the
                // remote one is later.
                if (remoteLastUpdated > lastUpdated)
                {
                    lastUpdated = remoteLastUpdated;
                    // CopyMetadataElement changes nothing unless both documents already contain
                    // the element.
                    CopyMetadataElement(metadataXml, remoteXml, "lastUpdated");
                }
                // A remote snapshot wins on a later timestamp. On an equal timestamp it wins on a
                // higher build number. For example, local 20240115.093000 build 7 against remote
                // 20240115.093000 build 8 copies the remote snapshot and snapshotVersions.
                if (remoteTimestamp > timestamp || (remoteTimestamp == timestamp && remoteBuildNumber > buildNumber))
                {
                    timestamp = remoteTimestamp;
                    buildNumber = remoteBuildNumber;

                    // The snapshot and snapshotVersions elements are copied together so that the
                    // build shown and the file list describe the same build.
                    CopyMetadataElement(metadataXml, remoteXml, "snapshot");
                    CopyMetadataElement(metadataXml, remoteXml, "snapshotVersions");
                }
            }
        }
        return metadataXml;
    }
    /// <summary>
    /// Gets an XML object representing the /[groupName]/maven-metadata.xml content.
    /// </summary>
    /// <param name="groupName">The group name, in Maven format (e.g. "org.example.plugins").</param>
    /// <param name="includeConnectors">If true, artifacts from connectors are also returned.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>An XDocument if there were matching artifacts, otherwise null.</returns>
    public async Task<XDocument> GetMetadataXmlForPluginsAsync(string groupName, bool includeConnectors = true, CancellationToken cancellationToken = default)
    {
        // Plugin metadata for a group lists plugin prefixes and artifact ids, built from stored
        // POMs whose packaging is "maven-plugin".
        var metadataXml = this.GetLocalMetadataXmlForPlugins(groupName);
        if (!includeConnectors)
        {
            return metadataXml;
        }

        if (metadataXml == null)
        {
            // An empty skeleton gives remote plugins a place to go. As a result, with connectors
            // included, this method returns a document even when no plugin is found anywhere.
            metadataXml = new XDocument(new XElement("metadata", new XElement("plugins")));
        }

        foreach (var connector in this.Connectors)
        {
            // The group's dots become slashes for the remote path, as in the other metadata
            // requests.
            var remoteXml = await connector.GetMetadataXmlAsync(groupName.Replace('.', '/'), cancellationToken).ConfigureAwait(false);
            if (remoteXml != null)
            {
                if (remoteXml?.Root?.Element("plugins")?.Elements("plugin") is IEnumerable<XElement> pluginElements)
                {
                    // Remote plugins are added only when their artifactId, compared exactly
                    // including case, is not already listed. ToArray finishes the filtering before
                    // Add changes the plugins element being searched.
                    metadataXml.Root!.Element("plugins")!.Add(pluginElements.Where(remote => !metadataXml.Root.Element("plugins")!.Elements("plugin").Any(local => local.Element("artifactId")!.Value.Equals(remote.Element("artifactId")!.Value))).ToArray());
                }
            }
        }
        return metadataXml;
    }

    private async Task<XDocument?> GetLocalMetadataXmlForReleaseAsync(PackageNameId nameId, CancellationToken cancellationToken)
    {
        // Loads every stored version of the package; null is returned when there are none.
        var artifacts = await this.GetPackagesAsync(nameId, null, false, cancellationToken).ToListAsync(cancellationToken);
        if (artifacts.Count == 0)
        {
            return null;
        }

        // The most recently published artifact supplies the latest version and the lastUpdated
        // value. LINQ sorts a null Published value as the lowest, so it comes last here.
        var latestArtifact = artifacts.OrderByDescending(p => p.Published).First();

        return new XDocument(
            new XElement("metadata",
                new XElement("groupId", nameId.Group),
                new XElement("artifactId", nameId.Name),
                new XElement("versioning",
                    GetLatestReleaseElement(),
                    await GetReleaseElementAsync().ConfigureAwait(false),
                    new XElement("versions", GetMatchingArtifactVersions()),
                    GetLastUpdatedElement()
                )
            )
        );

        // A prerelease is cut at its first '-' and given "-SNAPSHOT". For example,
        // "1.0-20240115.093000-7" becomes "1.0-SNAPSHOT".
        XElement GetLatestReleaseElement()
        {
            var value = latestArtifact.Version.OriginalString;
            if (latestArtifact.Version.IsPrerelease)
            {
                value = value[..value.IndexOf('-')] + "-SNAPSHOT";
            }
            return new XElement("latest", value);
        }

        // Returns either the release set by clients or the newest published non-prerelease. It
        // returns null when neither exists, and the XElement constructor ignores that null
        // content, so no release element is written.
        async Task<XElement?> GetReleaseElementAsync()
        {
            if (this.FeedConfig.UseClientManagedReleaseVersion == true)
            {
                var version = await this.GetReleaseVersionAsync(nameId).ConfigureAwait(false);
                if (!string.IsNullOrEmpty(version))
                {
                    return new XElement("release", version);
                }
            }
            else
            {
                var newestRelease = artifacts.OrderByDescending(p => p.Published)
                    .Where(p => !p.Version.IsPrerelease)
                    .FirstOrDefault();
                if (newestRelease != null)
                {
                    return new XElement("release", newestRelease.Version.OriginalString);
                }
            }
            return null;
        }

        // Timestamped snapshots collapse into one entry through the set. For example,
        // "1.0-20240115.093000-7" and "1.0-20240116.100000-8" yield a single "1.0-SNAPSHOT". Other
        // versions are written as stored, once each because of Distinct.
        IEnumerable<XElement> GetMatchingArtifactVersions()
        {
            HashSet<string> snapshotVersions = new HashSet<string>();
            foreach (var version in artifacts.Select(v => (PackageVersion<Maven2Version>)v.Version).Distinct())
            {
                if (version.ParsedVersion != null && version.ParsedVersion.IsSnapshot)
                {
                    var value = version.OriginalString[..version.OriginalString.IndexOf('-')] + "-SNAPSHOT";
                    if (snapshotVersions.Add(value))
                    {
                        yield return new XElement("version", value);
                    }
                }
                else
                {
                    yield return new XElement("version", version.OriginalString);
                }
            }
        }

        // Uses Maven's compact timestamp form, for example 20240115093000. The element is left out
        // when the newest artifact has no publish date.
        XElement? GetLastUpdatedElement()
        {
            if (latestArtifact.Published.HasValue)
            {
                return new XElement("lastUpdated", latestArtifact.Published.Value.ToString("yyyyMMddHHmmss"));
            }
            else
            {
                return null;
            }
        }
    }
    /// <summary>
    /// Reads the merge inputs from a metadata document. Missing or unparsable latest and release
    /// become null, a missing lastUpdated becomes null through NullIf, and a missing versions list
    /// becomes empty.
    /// </summary>
    private static (PackageVersion<Maven2Version>? latest, PackageVersion<Maven2Version>? release, DateTime? lastUpdated, IEnumerable<PackageVersion<Maven2Version>> versions) ParseReleaseMetadata(XDocument? metadataXml)
    {
        if (!PackageVersion<Maven2Version>.TryParse(metadataXml?.Root?.Element("versioning")?.Element("latest")?.Value, out var latest))
        {
            latest = null;
        }
        if (!PackageVersion<Maven2Version>.TryParse(metadataXml?.Root?.Element("versioning")?.Element("release")?.Value, out var release))
        {
            release = null;
        }
        if (!DateTime.TryParseExact(metadataXml?.Root?.Element("versioning")?.Element("lastUpdated")?.Value, "yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var lastUpdated))
        {
            lastUpdated = default;
        }

        // Empty version elements are skipped before parsing; the list is materialized once so it
        // can be concatenated safely.
        var versions = (metadataXml?.Root?.Element("versioning")?.Element("versions")?.Elements("version") ?? Array.Empty<XElement>())
            .Where(v => !string.IsNullOrEmpty(v?.Value))
            .Select(v => PackageVersion<Maven2Version>.Parse(v.Value))
            .ToList();

        return new(latest, release, lastUpdated.NullIf(default), versions);
    }
    /// <summary>
    /// Writes the merged values into the versioning element, updating existing child elements or
    /// adding missing ones. Nothing is written when the document has no versioning element.
    /// </summary>
    private static void UpdateReleaseMetadataElements(XDocument metadataXml, PackageVersion<Maven2Version>? latest, PackageVersion<Maven2Version>? release, DateTime? lastUpdated, IEnumerable<PackageVersion<Maven2Version>> versions)
    {
        var element = metadataXml?.Root?.Element("versioning");
        if (element == null)
        {
            return;
        }

        if (latest != null)
        {
            var latestElem = element.Element("latest");
            if (latestElem != null)
            {
                latestElem.Value = latest.OriginalString;
            }
            else
            {
                // A newly added latest element uses the unresolved "-SNAPSHOT" form when the
                // version can give one. An existing element gets the original string.
                element.Add(new XElement("latest", latest.ParsedVersion?.GetUnresolvedSnapshot() ?? latest.OriginalString));
            }
        }
        if (release != null)
        {
            // A snapshot is never written as the release value.
            if (release.ParsedVersion?.IsSnapshot != true)
            {
                var releaseElem = element.Element("release");
                if (releaseElem != null)
                {
                    releaseElem.Value = release.OriginalString;
                }
                else
                {
                    element.Add(new XElement("release", release.OriginalString));
                }
            }
        }
        if (lastUpdated.HasValue)
        {
            var lastUpdatedElem = element.Element("lastUpdated");
            if (lastUpdatedElem != null)
            {
                lastUpdatedElem.Value = lastUpdated.Value.ToString("yyyyMMddHHmmss");
            }
            else
            {
                element.Add(new XElement("lastUpdated", lastUpdated.Value.ToString("yyyyMMddHHmmss")));
            }
        }

        var versionsElem = element.Element("versions");
        if (versionsElem == null)
        {
            versionsElem = new XElement("versions");
            element.Add(versionsElem);
        }
        // The version list is cleared and rebuilt from the merged sequence.
        versionsElem.RemoveAll();

        // Invalid versions sort first because false orders before true, and the rest follow in
        // version order. Grouping by the unresolved snapshot form removes duplicates from
        // different sources and folds timestamped snapshots into one "-SNAPSHOT" entry, in the
        // order each first appears.
        versionsElem.Add(versions.OrderBy(v => v.Valid).ThenBy(v => v).GroupBy(v => v.ParsedVersion?.GetUnresolvedSnapshot() ?? v.OriginalString).Select(distinctVers => new XElement("version", distinctVers.Key)));
    }
    /// <summary>
    /// Builds snapshot metadata from the feed's own snapshot artifacts for one version prefix. It
    /// returns null when none match.
    /// </summary>
    private async Task<XDocument?> GetLocalMetadataXmlForSnapshotsAsync(PackageNameId nameId, string versionPrefix, CancellationToken cancellationToken)
    {
        // Keeps only snapshot artifacts of this version, e.g. "1.0-20240115.093000-7" for the prefix "1.0".
        var artifacts = await this.GetPackagesAsync(nameId, null, false, cancellationToken).Where(p => (p.Version as PackageVersion<Maven2Version>)?.ParsedVersion?.GetUnresolvedSnapshot() == versionPrefix + "-SNAPSHOT").ToListAsync(cancellationToken);
        // No stored snapshot matches this prefix, so there is no local document to build.
        if (artifacts.Count == 0)
        {
            return null;
        }

        // The most recently published snapshot decides which timestamped build is described.
        var latestSnapshotVersion = artifacts.OrderByDescending(p => p.Published).First().Version;
        // Holds every stored file of that build, such as the POM plus any typed files. The query
        // is lazy and is run by both helpers below.
        var latestSnapshotArtifacts = artifacts.Where(p => p.Version == latestSnapshotVersion);

        return new XDocument(
            new XElement("metadata",
                new XElement("groupId", nameId.Group),
                new XElement("artifactId", nameId.Name),
                new XElement("version", versionPrefix + "-SNAPSHOT"),
                new XElement("versioning",
                    new XElement("snapshot", getSnapshotElements()),
                    GetSnapshotLastUpdatedElement(),
                    new XElement("snapshotVersions", getSnapshotVersionElements())
                )
            )
        );

        // Splits the build's qualifier into timestamp and buildNumber. Either element is left out
        // when it cannot be read from the version.
        IEnumerable<XElement> getSnapshotElements()
        {
            var latestArtifactVersion = (latestSnapshotVersion as PackageVersion<Maven2Version>)?.ParsedVersion;
            if (latestArtifactVersion == null)
            {
                yield break;
            }
            if (latestArtifactVersion.GetDateFromQualifier() is DateTime timestamp)
            {
                // Maven writes the snapshot timestamp with a dot, for example 20240115.093000.
                yield return new XElement("timestamp", timestamp.ToString("yyyyMMdd'.'HHmmss"));
            }
            if (latestArtifactVersion.GetBuildNumberFromQualifier() is BigInteger buildNumber)
            {
                yield return new XElement("buildNumber", buildNumber.ToString());
            }
        }
        // Writes one snapshotVersion per stored file of the latest build. A file with no
        // qualifiers is the POM. A file whose qualifiers lack a "type" is left out, because it has
        // no extension to report.
        IEnumerable<XElement> getSnapshotVersionElements()
        {
            foreach (var artifact in latestSnapshotArtifacts)
            {
                string ext;
                if (artifact.PUrl.Qualifier.IsEmpty)
                {
                    ext = ".pom";
                }
                else if (!artifact.PUrl.Qualifier.TryGetValue("type", out ext!))
                {
                    continue;
                }

                // Any leading dot in the type is removed, so ".jar" becomes "jar". The updated
                // element is left out for unpublished files.
                yield return new XElement("snapshotVersion",
                    new XElement("extension", ext.TrimStart('.')),
                    new XElement("value", artifact.Version.OriginalString),
                    artifact.Published == null ? null : new XElement("updated", artifact.Published.Value.ToString("yyyyMMddHHmmss"))
                );
            }
        }
        // Takes lastUpdated from the first file of the latest build; the element is left out when
        // that file has no publish date.
        XElement? GetSnapshotLastUpdatedElement()
        {
            if (latestSnapshotArtifacts.First() is not { Published: DateTime date })
            {
                return null;
            }

            return new XElement("lastUpdated", date.ToString("yyyyMMddHHmmss"));
        }
    }
    /// <summary>
    /// Missing or unparsable values come back as null. Because NullIf(default) is used, a build
    /// number of 0 also becomes null, as does a date equal to DateTime.MinValue.
    /// </summary>
    private static (DateTime? lastUpdated, DateTime? timestamp, BigInteger? buildNumber) ParseSnapshotMetadata(XDocument? metadataXml)
    {
        if (!DateTime.TryParseExact(metadataXml?.Root?.Element("versioning")?.Element("lastUpdated")?.Value, "yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var lastUpdated))
        {
            lastUpdated = default;
        }
        // The snapshot timestamp uses the dotted form "yyyyMMdd.HHmmss", unlike lastUpdated.
        if (!DateTime.TryParseExact(metadataXml?.Root?.Element("versioning")?.Element("snapshot")?.Element("timestamp")?.Value, "yyyyMMdd'.'HHmmss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var timestamp))
        {
            timestamp = default;
        }

        if (!BigInteger.TryParse(metadataXml?.Root?.Element("versioning")?.Element("snapshot")?.Element("buildNumber")?.Value, out var buildNumber))
        {
            buildNumber = default;
        }

        return new(lastUpdated.NullIf(default), timestamp.NullIf(default), buildNumber.NullIf(default));
    }
    /// <summary>
    /// Replaces a local versioning child with the remote one. The remote node is detached first so
    /// that Add moves it rather than copying it; the node then ends up last within the local
    /// versioning element. The remote document loses the element, and nothing happens unless both
    /// sides have it.
    /// </summary>
    private static void CopyMetadataElement(XDocument metadataXml, XDocument remoteXml, string name)
    {
        var local = metadataXml.Root?.Element("versioning")?.Element(name);
        var remote = remoteXml.Root?.Element("versioning")?.Element(name);

        if (local != null && remote != null)
        {
            remote.Remove();
            local.Parent?.Add(remote);
            local.Remove();
        }
    }

    /// <summary>
    /// Selects the group's primary POM rows only: rows with no qualifier text, a group name
    /// matching without regard to case, and packaging "maven-plugin".
    /// </summary>
    private XDocument? GetLocalMetadataXmlForPlugins(string groupName)
    {
        var pluginPoms = MavenFeedPackageVersions_Extended.EnumerateRows(this.FeedId, this.PUrlPackageType, null, groupName)
            .Where(r => r.Qualifier_Text == null && r.PackageGroup_Name?.Equals(groupName, StringComparison.OrdinalIgnoreCase) == true)
            .Select(this.GetLocalPackage)
            .Where(p => p.TryGetProperty("packaging", out var v) && string.Equals(v?.ToString(), "maven-plugin", StringComparison.OrdinalIgnoreCase))
            .ToList();
        if (pluginPoms.Count == 0)
        {
            return null;
        }

        return new XDocument(
            new XElement("metadata",
                new XElement("plugins",
                    pluginPoms.Select(pluginPom =>
                    {
                        // The POM's "name" property is used when present; otherwise the package
                        // name is used.
                        if (!pluginPom.TryGetProperty("name", out var name))
                        {
                            name = pluginPom.Name;
                        }
                        // Derives the plugin prefix from the artifact id. For example,
                        // "maven-surefire-plugin" becomes "surefire-plugin" and then "surefire",
                        // and "foo-maven-plugin" becomes "foo-maven" and then "foo".
                        var fixedName = pluginPom.PUrl.Name.Name.AsSpan();
                        if (fixedName.StartsWith("maven-", StringComparison.OrdinalIgnoreCase))
                        {
                            fixedName = fixedName[("maven-".Length)..];
                        }
                        if (fixedName.EndsWith("-plugin", StringComparison.OrdinalIgnoreCase))
                        {
                            fixedName = fixedName[..fixedName.IndexOf("-plugin")];
                        }
                        if (fixedName.EndsWith("-maven", StringComparison.OrdinalIgnoreCase))
                        {
                            fixedName = fixedName[..fixedName.IndexOf("-maven")];
                        }
        
                        return new XElement("plugin",
                            new XElement("name", name.ToString()),
                            new XElement("prefix", fixedName.ToString()),
                            new XElement("artifactId", pluginPom.PUrl.Name.Name)
                        );
                    }).ToArray()
                )
            )
        );
    }

    /// <summary>
    /// Exposes a stored feed row as a Maven artifact whose POM is read from the bytes stored on the
    /// row.
    /// </summary>
    private sealed class LocalMavenArtifact : StandardLocalPackageMetadata, IMaven2Artifact
    {
        public LocalMavenArtifact(MavenFeedPackageVersions_Extended row) : base(row) { }

        /// <summary>
        /// Prefers the row's own manifest bytes and falls back to the POM file's manifest bytes.
        /// </summary>
        private byte[]? PomFileBytes => this.Row.Manifest_Bytes ?? this.Row.PomFile_Manifest_Bytes;

        /// <summary>
        /// A new PomFile is built over a fresh memory stream on each access. The value is null when
        /// neither source of bytes exists.
        /// </summary>
        PomFile? IMaven2Artifact.PomFile => this.PomFileBytes == null ? null : new PomFile(new MemoryStream(this.PomFileBytes), this.PUrl);
    }
}
