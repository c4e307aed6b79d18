/*
 * Serves a Maven feed. Artifact files live in the feed file system under group/artifact/version
 * paths, while their hashes, cache flags and latest-version data are kept as records read and
 * written through a data context. Lookups try local records first and then the feed's connectors;
 * when CacheConnectors is set, connector downloads are written to storage and marked as cached.
 * Direct installs, cached connector downloads, replication, promotion and drop-path import all end
 * in InstallPackageInternalAsync, which hashes while copying, reads the POM name and description,
 * and recomputes the latest version. Version deletes go through
 * DeleteArtifactVersionInternalAsync, and GetStoragePath, which builds every storage location,
 * rejects ".." segments.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.Extensibility.FileSystems;
using Privobex.IO;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.DB;
using static Privobex.AlreFen.Data.Domains;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Executions.FeedDownloaders;
using Privobex.AlreFen.Feeds.Maven;
using Privobex.AlreFen.Licenses;
using Privobex.AlreFen.Policies;
using Privobex.AlreFen.Vulnerabilities;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using NuGet.Versioning;

#nullable enable

namespace Privobex.AlreFen.Feeds.Maven;

/// <summary>
/// Feed for Maven artifacts. A package here is one group/artifact/version, and each version can
/// hold several files that differ by file type, such as ".pom", ".jar" or "-sources.jar".
/// </summary>
public sealed class MavenFeed : Feed<MavenConnector>, IPackageReplicationFeed, IBrowsablePackageFeed, IComplianceAnalyzerFeed, IRetentionFeed<MavenRetentionArtifact>, IPromotionFeed, ISpecializedDropPathFeed
{
    /// <summary>
    /// Wraps an existing feed row. Storage, connectors and configuration come from the base Feed
    /// class.
    /// </summary>
    public MavenFeed(Data.Tables.Feeds feed)
        : base(feed)
    {
    }

    /// <summary>
    /// Usage tracking is turned off for this feed type, and items are shown with the type name
    /// "Artifact".
    /// </summary>
    public override bool SupportsUsage => false;
    public override bool IsDevFeedType => true;
    public override string PackageTypeName => "Artifact";
    public override Type FeedDownloadExecutionType => typeof(MavenFeedDownloadExecution);
    /// <summary>
    /// Storage root used when the feed has no explicit path, taken from the Maven artifact library
    /// setting.
    /// </summary>
    public override string DefaultRootStoragePath => AlreFenConfig.Storage.MavenArtifactLibrary;

    /// <summary>
    /// The browsing API endpoint is the feed's base URL itself.
    /// </summary>
    string IBrowsablePackageFeed.ApiEndpointUrl => this.AlreFenBaseUrl;

    /// <summary>
    /// Retention treats group and artifact names case-insensitively, which matches the
    /// OrdinalIgnoreCase comparison in MavenRetentionKey.
    /// </summary>
    bool IRetentionFeed.HasCaseSensitivePackageNames => false;

    /// <summary>
    /// Returns null when no feed row matches the id. Any row that comes back is wrapped as a
    /// MavenFeed.
    /// </summary>
    public static MavenFeed? GetMavenFeed(int feedId)
    {
        var feed = DB.Feeds_GetFeed(feedId);
        if (feed == null)
            return null;

        return new MavenFeed(feed);
    }

    /// <summary>
    /// Looks up by name, passing null in the id slot. It returns null when no row matches.
    /// </summary>
    public static MavenFeed? GetMavenFeed(string feedName)
    {
        var feed = DB.Feeds_GetFeed(null, feedName);
        if (feed == null)
            return null;

        return new MavenFeed(feed);
    }


    /// <summary>
    /// Maps a browse id to a name id: the browse Name becomes the artifact id and the browse Group
    /// becomes the group id.
    /// </summary>
    public PackageNameId GetPackageNameId(BrowsablePackageId id) => new(FeedType.Maven, id.Name, id.Group);

    /// <summary>
    /// Lists local artifacts only, with no connectors, in descending order of download count. It
    /// uses the shared default context, so nothing is disposed here, and the ordering and
    /// projection run only when the caller enumerates.
    /// </summary>
    public IEnumerable<MavenArtifact> EnumerateTopDownloads()
    {
        return Context.Default.MavenArtifacts_GetArtifacts(this.FeedId, null, null)
            .OrderByDescending(a => a.Download_Count)
            .Select(a => new MavenArtifact(a, null, null));
    }

    /// <summary>
    /// Both instance pools are shared by every MavenArtifact built in this call; the other call
    /// sites pass null pools. When two records produce equal MavenArtifact values, the HashSet
    /// keeps only the first.
    /// </summary>
    public ISet<MavenArtifact> GetLocalArtifacts()
    {
        var groupIds = new InstancePool<string>();
        var groupIdParts = new InstancePool<string>();
        var artifacts = new HashSet<MavenArtifact>();

        // All rows are read and wrapped inside the using block, so the returned set does not
        // depend on the disposed context.
        using (var db = new Context())
        {
            foreach (var artifact in db.MavenArtifacts_GetArtifacts(this.FeedId, null, null))
                artifacts.Add(new MavenArtifact(artifact, groupIds, groupIdParts));
        }

        return artifacts;
    }

    /// <summary>
    /// Searches local records and every connector, then ranks the merged set. An empty or null term
    /// throws ArgumentNullException.
    /// </summary>
    public async Task<IEnumerable<MavenArtifact>> SearchAsync(string searchTerm)
    {
        // A whitespace-only term is not rejected here, unlike the other lookups in this class,
        // which use IsNullOrWhiteSpace.
        if (string.IsNullOrEmpty(searchTerm))
            throw new ArgumentNullException(nameof(searchTerm));

        HashSet<MavenArtifact> matches;

        using (var db = new Context())
        {
            // Every artifact record of the feed is loaded and filtered in memory.
            var allArtifacts = await db.MavenArtifacts_GetArtifactsAsync(this.FeedId, null, null);

            // IndexOf(string) compares with the current culture and is case-sensitive, so the term
            // "Junit" does not match "junit" at this stage. The exact-match ranking below ignores
            // case. Records whose MavenArtifact values are equal are grouped and folded into one
            // merged artifact through the two-argument constructor.
            matches = allArtifacts
                .Where(a => a.ArtifactId_Text.IndexOf(searchTerm) >= 0 || a.GroupId_Text.IndexOf(searchTerm) >= 0)
                .Select(a => new { record = a, artifact = new MavenArtifact(a, null, null) })
                .GroupBy(a => a.artifact, a => a.artifact)
                .Select(grouped => grouped.Aggregate((a, b) => new MavenArtifact(a, b)))
                .ToHashSet();
        }

        // All connectors are searched at once through Task.WhenAll, so one failing connector
        // faults the whole search. HashSet.Add keeps an existing equal element, so a local
        // artifact is kept over the same artifact returned by a connector.
        foreach (var additional in await Task.WhenAll(from c in this.Connectors select c.SearchAsync(searchTerm)).ConfigureAwait(false))
        {
            foreach (var a in additional)
                matches.Add(a);
        }

        // The ranking order is exact artifact id (ignoring case), then exact group id, then local
        // before remote, then download count. For example, searching "guava" puts artifact "guava"
        // ahead of "guava-testlib" even when the latter has more downloads. The nested anonymous
        // types mean a.a.a is the artifact.
        return matches
            .Select(a => new { a, exactArtifactId = string.Equals(a.ArtifactId, searchTerm, StringComparison.OrdinalIgnoreCase) })
            .Select(a => new { a, exactGroupId = string.Equals(a.a.GroupId, searchTerm, StringComparison.OrdinalIgnoreCase) })
            .OrderByDescending(a => a.a.exactArtifactId)
            .ThenByDescending(a => a.exactGroupId)
            .ThenByDescending(a => a.a.a.IsLocal)
            .ThenByDescending(a => a.a.a.Downloads)
            .Select(a => a.a.a);
    }

    /// <summary>
    /// Resolution order is the first local record, then each connector's GetArtifactAsync in turn,
    /// then a second pass over the connectors with GetArtifactDirectAsync. The first non-null
    /// result wins. Connector exceptions are not caught in this method.
    /// </summary>
    public async Task<MavenArtifact?> GetArtifactAsync(string groupId, string artifactId)
    {
        if (string.IsNullOrWhiteSpace(groupId))
            throw new ArgumentNullException(nameof(groupId));
        if (string.IsNullOrWhiteSpace(artifactId))
            throw new ArgumentNullException(nameof(artifactId));

        var artifactData = (await DB.MavenArtifacts_GetArtifactsAsync(this.FeedId, groupId, artifactId).ConfigureAwait(false)).FirstOrDefault();
        if (artifactData != null)
            return new MavenArtifact(artifactData, null, null);

        foreach (var c in this.Connectors)
        {
            var a = await c.GetArtifactAsync(groupId, artifactId).ConfigureAwait(false);
            if (a != null)
                return a;
        }

        foreach (var c in this.Connectors)
        {
            var a = await c.GetArtifactDirectAsync(groupId, artifactId).ConfigureAwait(false);
            if (a != null)
                return a;
        }

        return null;
    }

    /// <summary>
    /// Returns the full description of one version. Local files are used when any exist; otherwise
    /// connectors are tried one by one and the first non-null answer is returned.
    /// </summary>
    public async Task<FullMavenArtifactVersionInfo?> GetArtifactVersionAsync(string groupId, string artifactId, string version)
    {
        if (string.IsNullOrWhiteSpace(groupId))
            throw new ArgumentNullException(nameof(groupId));
        if (string.IsNullOrWhiteSpace(artifactId))
            throw new ArgumentNullException(nameof(artifactId));
        if (string.IsNullOrWhiteSpace(version))
            throw new ArgumentNullException(nameof(version));

        if (version != null)
        {
            using (var db = new Context())
            {
                // The file list decides whether the version exists locally. The artifact row is
                // then loaded only to combine its data with those files.
                var info = await db.MavenArtifacts_GetArtifactFilesAsync(this.FeedId, groupId, artifactId, version).ConfigureAwait(false);
                if (info.Any())
                {
                    var group = await db.MavenArtifacts_GetArtifactsAsync(this.FeedId, groupId, artifactId).ConfigureAwait(false);
                    return await FullMavenArtifactVersionInfo.LoadAsync(group.FirstOrDefault(), info).ConfigureAwait(false);
                }
            }
        }

        // Select is lazy, so each connector request starts only when the loop reaches it.
        // Connectors run one after another, and later ones are never contacted once an earlier one
        // returns a result.
        var tasks = this.Connectors.Select(c => c.GetArtifactVersionAsync(groupId, artifactId, version!)); // null checked earlier
        foreach (var t in tasks)
        {
            try
            {
                var info = await t.ConfigureAwait(false);
                if (info != null)
                    return info;
            }
            catch
            {
                // ignore connector issues on upstream requests; connectors log all their errors internally
                continue;
            }
        }

        return null;
    }

    /// <summary>
    /// Merges local and upstream version lists. The result is null only when there is no local
    /// artifact row and no connector returns a list.
    /// </summary>
    public async Task<MavenArtifactVersions?> GetAllArtifactVersionsAsync(string groupId, string artifactId)
    {
        if (string.IsNullOrWhiteSpace(groupId))
            throw new ArgumentNullException(nameof(groupId));
        if (string.IsNullOrWhiteSpace(artifactId))
            throw new ArgumentNullException(nameof(artifactId));

        MavenArtifactVersions? allVersions = null;

        using (var db = new Context())
        {
            var artifacts = await db.MavenArtifacts_GetArtifactsAsync(this.FeedId, groupId, artifactId).ConfigureAwait(false);
            var artifactInfo = artifacts.FirstOrDefault();
            if (artifactInfo != null)
            {
                // Each stored version text is parsed with MavenVersion.Parse. The release version
                // is parsed only when its text is not blank, otherwise it is null. The update date
                // comes from the artifact row.
                var artifactVersions = await db.MavenArtifacts_GetArtifactVersionsAsync(this.FeedId, groupId, artifactId).ConfigureAwait(false);
                allVersions = new MavenArtifactVersions(
                    groupId,
                    artifactId,
                    artifactVersions.Select(v => MavenVersion.Parse(v.Version_Text)),
                    artifactInfo.Updated_Date,
                    !string.IsNullOrWhiteSpace(artifactInfo.ReleaseVersion_Text) ? MavenVersion.Parse(artifactInfo.ReleaseVersion_Text) : null
                );
            }
        }

        // Connectors are queried concurrently, and their lists are merged in connector order with
        // MavenArtifactVersions.Union. A connector that returns null is skipped, but one that
        // throws faults the whole call through WhenAll.
        foreach (var parsed in await Task.WhenAll(this.Connectors.Select(c => c.GetAllArtifactVersionsAsync(groupId, artifactId))).ConfigureAwait(false))
        {
            if (parsed != null)
            {
                if (allVersions != null)
                    allVersions = MavenArtifactVersions.Union(allVersions, parsed);
                else
                    allVersions = parsed;
            }
        }

        return allVersions;
    }

    /// <summary>
    /// The package argument is the file-type suffix, and fileNameOverride picks the base file name.
    /// For example, group "org.x", artifact "lib", version "1.0", stored file name "lib-1.0" and
    /// package ".jar" resolve to "org.x/lib/1.0/lib-1.0.jar".
    /// </summary>
    public async Task<Stream?> OpenFileAsync(string groupId, string artifactId, string version, string package, string? fileNameOverride = null)
    {
        if (string.IsNullOrWhiteSpace(groupId))
            throw new ArgumentNullException(nameof(groupId));
        if (string.IsNullOrWhiteSpace(artifactId))
            throw new ArgumentNullException(nameof(artifactId));
        if (string.IsNullOrWhiteSpace(version))
            throw new ArgumentNullException(nameof(version));
        if (string.IsNullOrWhiteSpace(package))
            throw new ArgumentNullException(nameof(package));

        var fileInfo = (await DB.MavenArtifacts_GetArtifactFilesAsync(this.FeedId, groupId, artifactId, version, package, fileNameOverride).ConfigureAwait(false)).FirstOrDefault();
        if (fileInfo != null)
            return await this.FileSystem.OpenReadAsync(GetStoragePath(groupId, artifactId, version, fileInfo.FileName_Text + package)).ConfigureAwait(false);

        // Connectors are tried in order. The first call that completes without throwing supplies
        // the result, whatever it returns, and failing connectors are skipped.
        foreach (var c in this.Connectors)
        {
            try
            {
                var stream = await c.OpenFileAsync(groupId, artifactId, version, package, fileNameOverride).ConfigureAwait(false);

                // When caching is on, the upstream stream is written to storage and replaced by a
                // stream read from storage. The base name defaults to artifactId-version, such as
                // "lib-1.0".
                if (this.CacheConnectors)
                    stream = await this.CacheConnectorPackageAsync(groupId, artifactId, version, package, fileNameOverride ?? (artifactId + '-' + version), stream).ConfigureAwait(false);

                return stream;
            }
            catch
            {
                // ignore connector issues on upstream requests; connectors log all their errors internally
                continue;
            }
        }

        return null;
    }

    /// <summary>
    /// Opens a stored file straight from an already loaded file record, without another record
    /// lookup.
    /// </summary>
    public Task<Stream?> OpenFileAsync(MavenArtifactFiles_Extended file)
    {
        return this.FileSystem.OpenReadAsync(GetStoragePath(file.GroupId_Text, file.ArtifactId_Text, file.Version_Text, file.FileName_Text + file.File_Type));
    }

    /// <summary>
    /// Runs policy analysis for one artifact version and returns the mapped result together with
    /// the long issue description, which can be null.
    /// </summary>
    public Task<(ComplianceAnalysisResult, string?)> GetComplianceAnalysisAsync(FullMavenArtifactVersionInfo fullArtifact, ILogSink log, CancellationToken cancellationToken = default)
    {
        // The package name used for license, vulnerability and policy lookups is the POM name when
        // present, otherwise the artifact id.
        var name = fullArtifact.Name ?? fullArtifact.ArtifactId;
        var packageVersionId = new PackageVersionId(new PackageNameId(FeedType.Maven, name, fullArtifact.GroupId), fullArtifact.Version.ToString());

        var license = LicenseMan.FindLicenseFromPurl(packageVersionId);
        if (license == null)
        {
            // Blank names are filtered out, so the null-forgiving operator only silences the
            // element type.
            string[] spdx = fullArtifact.Licenses.Select(l => l.Name).Where(l => !string.IsNullOrWhiteSpace(l)).ToArray()!;
            if (spdx.Length > 0)
            {
                var match = LicenseMan.AllLicenseData.LicenseSpdxIds.FirstOrDefault(s => spdx.Contains(s.SpdxId_Text, StringComparer.OrdinalIgnoreCase));
                if (match != null)
                    license = new LicenseMan.FoundLicense(packageVersionId, "S", LicenseMan.GetLicenseDefinition(match.License_Id) , null, match.SpdxId_Text);
            }
        }

        // Vulnerabilities are looked up only when the feed enables them; otherwise an empty array
        // goes to the analysis.
        var vulnerabilities = !this.FeedConfig.VulnerabilitiesEnabled
            ? Array.Empty<VulnerabilityMan.PackageVulnerability>()
            : VulnerabilityMan.GetVulnerabilitiesForPackageVersion(new PackageVersionId(new PackageNameId(FeedType.Maven, name, fullArtifact.GroupId), fullArtifact.Version.ToString()));

        var policies = PolicyMan.GetFeedPolicies(this.FeedId);

        // Feed policies are applied to the package URL with at most one license, so an empty
        // license list is passed when none was found.
        var report = PolicyMan.AnalyzePurl(
            policies,
            packageVersionId,
            license != null ? [license] : [],
            vulnerabilities,
            log: log
        );

        var result = report.AnalysisResultCode;
        var findings = report.GetComplianceIssuesDescription().LongDescription?.ToString();

        // All the work above is synchronous, so the result is returned as an already completed
        // task.
        return Task.FromResult((PackageAnalysisResults.ToComplianceResult(result), findings));
    }

    /// <summary>
    /// Returns the stored hash of one file, computing the SHA-256 and SHA-512 values on demand. For
    /// versions not stored locally it falls back to connectors.
    /// </summary>
    public async Task<byte[]?> GetArtifactHashAsync(string groupId, string artifactId, string version, string package, MavenArtifactHashAlgorithm algorithm, string? fileNameOverride = null)
    {
        if (string.IsNullOrWhiteSpace(groupId))
            throw new ArgumentNullException(nameof(groupId));
        if (string.IsNullOrWhiteSpace(artifactId))
            throw new ArgumentNullException(nameof(artifactId));
        if (string.IsNullOrWhiteSpace(version))
            throw new ArgumentNullException(nameof(version));
        if (string.IsNullOrWhiteSpace(package))
            throw new ArgumentNullException(nameof(package));

        var fileInfo = (await DB.MavenArtifacts_GetArtifactFilesAsync(this.FeedId, groupId, artifactId, version, package, fileNameOverride).ConfigureAwait(false)).FirstOrDefault();
        if (fileInfo != null)
        {
            // Any algorithm value other than SHA1, SHA256 or SHA512 returns the MD5 bytes.
            byte[]? hash = algorithm switch
            {
                MavenArtifactHashAlgorithm.SHA1 => fileInfo.File_SHA1_Bytes,
                MavenArtifactHashAlgorithm.SHA256 => fileInfo.File_SHA256_Bytes,
                MavenArtifactHashAlgorithm.SHA512 => fileInfo.File_SHA512_Bytes,
                _ => fileInfo.File_MD5_Bytes,
            };

            // Only the SHA-256 and SHA-512 values are filled in when missing. A missing SHA-1 or
            // MD5 value is returned as null.
            if (hash == null && algorithm is MavenArtifactHashAlgorithm.SHA256 or MavenArtifactHashAlgorithm.SHA512)
            {
                using var sha256 = HashFactory.GetSHA256();
                using var sha512 = HashFactory.GetSHA512();
                // The stored file is reopened using its own record values (file type as package,
                // file name as override), and both digests are computed in one pass. This way a
                // later request for the other algorithm finds it stored.
                await MultiHasher.ComputeHashesAsync(await this.OpenFileAsync(fileInfo.GroupId_Text, fileInfo.ArtifactId_Text, fileInfo.Version_Text, fileInfo.File_Type, fileInfo.FileName_Text).ConfigureAwait(false), sha256, sha512).ConfigureAwait(false);
                var sha256Bytes = sha256.Hash;
                var sha512Bytes = sha512.Hash;
                hash = algorithm == MavenArtifactHashAlgorithm.SHA256 ? sha256Bytes : sha512Bytes;

                // The artifact row is read so that its description and latest version are passed
                // back unchanged in the update below.
                var artifactInfo = (await DB.MavenArtifacts_GetArtifactsAsync(this.FeedId, groupId, artifactId).ConfigureAwait(false)).FirstOrDefault();

                // Rewrites the file record with every field taken from the existing record except
                // the two SHA hashes, which are replaced by the freshly computed values.
                await DB.MavenArtifacts_CreateOrUpdateArtifactAsync(
                        this.FeedId,
                        fileInfo.GroupId_Text,
                        fileInfo.ArtifactId_Text,
                        fileInfo.Version_Text,
                        fileInfo.File_Type,
                        fileInfo.FileName_Text,
                        fileInfo.File_SHA1_Bytes,
                        sha256Bytes,
                        sha512Bytes,
                        fileInfo.File_MD5_Bytes,
                        fileInfo.File_Size,
                        fileInfo.Updated_Date,
                        fileInfo.Cached_Indicator,
                        fileInfo.FileName_Text,
                        artifactInfo!.Description_Text, // cannot be null since GetArtifactFiles wouldn't return anything
                        artifactInfo.LatestVersion_Text
                    )
                    .ConfigureAwait(false);
            }

            return hash;
        }

        // As with OpenFileAsync, the first connector that does not throw decides the answer, even
        // when that answer is null.
        foreach (var c in this.Connectors)
        {
            try
            {
                return await c.GetArtifactHashAsync(groupId, artifactId, version, package, algorithm, fileNameOverride).ConfigureAwait(false);
            }
            catch
            {
                // ignore connector issues on upstream requests; connectors log all their errors internally
                continue;
            }
        }

        return null;
    }

    /// <summary>
    /// Uses the default base file name artifactId-version, for example "lib-1.0" for artifact "lib"
    /// at version "1.0".
    /// </summary>
    public Task InstallPackageAsync(string groupId, string artifactId, string version, string package, Stream packageStream) =>
        this.InstallPackageAsync(groupId, artifactId, version, package, artifactId + '-' + version, packageStream);
    /// <summary>
    /// Installs the file, then calls Packages_RecordPackageDeleteAsync with a null deletion date
    /// for the version with no file type. Unlike RecordPackageDeleteAsync, this call does not
    /// depend on replication being configured.
    /// </summary>
    public async Task InstallPackageAsync(string groupId, string artifactId, string version, string package, string baseFileName, Stream packageStream)
    {
        using (var db = new Context())
        {
            await this.InstallPackageInternalAsync(db, groupId, artifactId, version, package, baseFileName, packageStream, InstallPackageOptions.Default).ConfigureAwait(false);
            await this.DeletePackageDeletionRecordAsync(db, groupId, artifactId, version, null).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Takes ownership of the upstream stream and disposes it once it has been copied. The caller
    /// gets a new stream opened on the stored file, which it must dispose.
    /// </summary>
    private async Task<Stream> CacheConnectorPackageAsync(
        string groupId,
        string artifactId,
        string version,
        string package,
        string baseFileName,
        Stream packageStream
    )
    {
        using (packageStream)
        using (var db = new Context())
        {
            // The Cache option marks the record as cached, which ClearCacheAsync, replication and
            // retention all check.
            await this.InstallPackageInternalAsync(db, groupId, artifactId, version, package, baseFileName, packageStream, InstallPackageOptions.Cache).ConfigureAwait(false);
        }

        return await this.FileSystem.OpenReadAsync(GetStoragePath(groupId, artifactId, version, baseFileName + package)).ConfigureAwait(false);
    }

    /// <summary>
    /// The single install routine: it validates every argument, copies the stream into storage
    /// while hashing it, reads the POM metadata, recomputes the latest version and writes the file
    /// record. The caller supplies and owns the context.
    /// </summary>
    internal async Task InstallPackageInternalAsync(Context db, string groupId, string artifactId, string version, string package, string baseFileName, Stream packageStream, InstallPackageOptions options)
    {
        if (string.IsNullOrWhiteSpace(groupId))
            throw new ArgumentNullException(nameof(groupId));
        if (string.IsNullOrWhiteSpace(artifactId))
            throw new ArgumentNullException(nameof(artifactId));
        if (string.IsNullOrWhiteSpace(version))
            throw new ArgumentNullException(nameof(version));
        if (string.IsNullOrWhiteSpace(package))
            throw new ArgumentNullException(nameof(package));
        if (string.IsNullOrWhiteSpace(baseFileName))
            throw new ArgumentNullException(nameof(baseFileName));
        if (packageStream == null)
            throw new ArgumentNullException(nameof(packageStream));

        // The storage file is created before hashing starts, so a version with ".." segments
        // throws here before anything is written.
        var packageFile = await this.FileSystem.CreateFileAsync(GetStoragePath(groupId, artifactId, version, baseFileName + package)).ConfigureAwait(false);
        // The copy goes through this wrapper, and its Position after the copy is taken as the file
        // length.
        using (var packageFileStream = new PositionStream(packageFile))
        {
            Stream? streamToScrapePomMetadata = null;
            // POM files are parsed after the copy, so their content must be readable a second
            // time. A seekable input is reused as is, and a non-seekable one is buffered in memory
            // and that buffer becomes the copy source.
            if (string.Equals(package, ".pom", StringComparison.OrdinalIgnoreCase))
            {
                if (packageStream.CanSeek)
                {
                    streamToScrapePomMetadata = packageStream;
                }
                else
                {
                    // The buffer is rewound after CopyTo so that the hashing copy below starts at
                    // its first byte.
                    streamToScrapePomMetadata = new MemoryStream();
                    packageStream.CopyTo(streamToScrapePomMetadata);
                    packageStream = streamToScrapePomMetadata;
                    packageStream.Position = 0;
                }
            }

            byte[] sha1Bytes, sha256Bytes, sha512Bytes, md5Bytes;
            long fileLength;

            using (var sha1 = HashFactory.GetSHA1())
            using (var sha256 = HashFactory.GetSHA256())
            using (var sha512 = HashFactory.GetSHA512())
            using (var md5 = HashFactory.GetMD5())
            {
                // One pass over the input writes the storage file and feeds all four hash
                // algorithms.
                await MultiHasher.CopyAndComputeHashesAsync(packageStream, packageFileStream, sha1, sha256, sha512, md5).ConfigureAwait(false);
                sha1Bytes = sha1.Hash!;
                sha256Bytes = sha256.Hash!;
                sha512Bytes = sha512.Hash!;
                md5Bytes = md5.Hash!;
                fileLength = packageFileStream.Position;
            }

            // read additional metadata from the POM file
            byte[]? descriptionText = null;
            string? nameText = null;
            if (streamToScrapePomMetadata != null)
            {
                // The stream is rewound because the copy consumed it. Elements are looked up in
                // the root's own namespace, so POMs with and without the Maven namespace both
                // resolve. Any parse error is swallowed, which leaves name and description null
                // while the already written file is still recorded.
                try
                {
                    streamToScrapePomMetadata.Position = 0;
                    var xml = XDocument.Load(streamToScrapePomMetadata);
                    var nsp = xml.Root!.Name.Namespace;
                    var project = xml.Element(nsp + "project");
                    if (project != null)
                    {
                        var name = (string?)project.Element(nsp + "name");
                        if (!string.IsNullOrWhiteSpace(name))
                            nameText = name.Trim();

                        // The description is stored as trimmed UTF-8 bytes without a byte order
                        // mark, while the name is kept as a trimmed string. Blank values stay
                        // null.
                        var description = (string?)project.Element(nsp + "description");
                        if (!string.IsNullOrWhiteSpace(description))
                            descriptionText = new UTF8Encoding(false).GetBytes(description.Trim());
                    }
                }
                catch
                {
                }
            }

            // The versions are read before this file is recorded, so the version being installed
            // is added to them before the latest is picked.
            var versions = await db.MavenArtifacts_GetArtifactVersionsAsync(this.FeedId, groupId, artifactId).ConfigureAwait(false);
            // The highest parsed version is picked. For example, with 1.0 and 1.2 stored,
            // installing 1.1 keeps 1.2 as latest. Reinstalling a stored version just adds a
            // duplicate that cannot change the maximum. The stored original text of the winner is
            // what gets recorded.
            var latestVersion = versions.Select(v => MavenVersion.Parse(v.Version_Text)).Append(MavenVersion.Parse(version)).OrderByDescending(v => v).First();
            // The upload date is set to the current UTC time, and the cached flag comes from the
            // options.
            await db.MavenArtifacts_CreateOrUpdateArtifactAsync(
                this.FeedId,
                groupId,
                artifactId,
                version,
                package,
                baseFileName,
                sha1Bytes,
                sha256Bytes,
                sha512Bytes,
                md5Bytes,
                fileLength,
                DateTime.UtcNow,
                options.HasFlag(InstallPackageOptions.Cache) ? YNIndicator.Yes : YNIndicator.No,
                nameText,
                descriptionText,
                latestVersion.OriginalString
            ).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Deletes the version through the shared routine, then writes a replication delete record when
    /// replication is active.
    /// </summary>
    public async Task DeleteArtifactVersionAsync(string groupId, string artifactId, string version)
    {
        using (var db = new Context())
        {
            await this.DeleteArtifactVersionInternalAsync(db, groupId, artifactId, version).ConfigureAwait(false);
            await this.RecordPackageDeleteAsync(db, groupId, artifactId, version, null).ConfigureAwait(false);
        }
    }
    /// <summary>
    /// Removes every record of one version and its storage directory. Replication deletes and
    /// public deletes both use this routine.
    /// </summary>
    internal async Task DeleteArtifactVersionInternalAsync(Context db, string groupId, string artifactId, string version)
    {
        // Picks the new latest version from the remaining ones, excluding the deleted version by a
        // case-insensitive match on its original text. For example, with 1.0, 1.1 and 2.0 stored,
        // deleting "2.0" yields "1.1". The value is null when no other version remains.
        var allVersions = (await db.MavenArtifacts_GetArtifactVersionsAsync(this.FeedId, groupId, artifactId).ConfigureAwait(false))
            .Select(v => new { v, parsed = MavenVersion.Parse(v.Version_Text) })
            .Where(a => !string.Equals(a.parsed.OriginalString, version, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(a => a.parsed)
            .Select(a => a.parsed.OriginalString)
            .FirstOrDefault();

        // The null file type here covers the version as a whole, while ClearCacheAsync passes one
        // specific file type.
        await db.MavenArtifacts_DeleteArtifactAsync(
            this.FeedId,
            groupId,
            artifactId,
            version,
            null,
            allVersions
        ).ConfigureAwait(false);

        try
        {
            // The path built with an empty file name ends in "/". TrimEnd turns it into
            // "group/artifact/version" for the recursive delete. A storage failure is only logged,
            // after the records are already gone.
            await this.FileSystem.DeleteDirectoryAsync(GetStoragePath(groupId, artifactId, version, string.Empty).TrimEnd('/'), true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            this.LogWarning("Could not remove package file: " + ex.Message, ex.ToString());
        }
    }

    public override PackageVersion ParseVersion(string s) => PackageVersion<MavenVersion>.Parse(s);

    /// <summary>
    /// Replication sends only files that are not cached, as produced by GetLocalPackages.
    /// </summary>
    IAsyncEnumerable<Data.Tables.Packages_FeedSync> IPackageReplicationFeed.GetPackagesAsync(FeedSyncContext context, CancellationToken cancellationToken) => this.GetLocalPackages().ToAsyncEnumerable();
    internal override Connector GetFeedConnector(Connectors c) => new MavenConnector(c);
    /// <summary>
    /// There is nothing to purge, so this completes immediately.
    /// </summary>
    internal override Task PurgeFeedAsync() => Task.CompletedTask;

    /// <summary>
    /// Removes every cached file of the feed. The records are deleted in one transaction, and the
    /// storage files are removed afterwards.
    /// </summary>
    public override async Task ClearCacheAsync()
    {
        List<(MavenArtifactFiles_Extended file, string otherVersions)> cachedPackages;

        using (var db = new Context())
        {
            // All record deletes are committed together at the end, before any storage file is
            // touched.
            db.BeginTransaction();

            var allArtifacts = await db.MavenArtifacts_GetArtifactFilesAsync(this.FeedId, null, null, null, null, null).ConfigureAwait(false);
            // Files are grouped by exact group and artifact text. Each cached file is paired with
            // the highest version of its group by MavenVersion order, which is computed over every
            // file in the group and passed as the latest version on delete.
            cachedPackages = allArtifacts
                .GroupBy(v => (groupId: v.GroupId_Text, artifactId: v.ArtifactId_Text))
                .SelectMany(p => p, (p, pv) => new { p, pv })
                .Where(a => a.pv.Cached_Indicator == YNIndicator.Yes)
                .Select(a => (
                    a.pv,
                    otherVersions: a.p.OrderBy(lv => (lv.Cached_Indicator == YNIndicator.No) ? 1 : 0).OrderByDescending(lv => MavenVersion.Parse(lv.Version_Text)).Select(lv => lv.Version_Text).FirstOrDefault()
                ))
                .ToList();

            foreach (var (file, otherVersions) in cachedPackages)
            {
                // Each cached file is deleted by its own file type, so other file types of the
                // same version remain.
                await db.MavenArtifacts_DeleteArtifactAsync(this.FeedId, file.GroupId_Text, file.ArtifactId_Text, file.Version_Text, file.File_Type, otherVersions).ConfigureAwait(false);
            }

            db.CommitTransaction();
        }

        // Storage deletes run after the commit, and each failure is only logged so the loop
        // continues.
        foreach (var (file, _) in cachedPackages)
        {
            try
            {
                await this.FileSystem.DeleteFileAsync(GetStoragePath(file.GroupId_Text, file.ArtifactId_Text, file.Version_Text, file.FileName_Text + file.File_Type)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                this.LogWarning("Could not delete artifact file: " + ex.Message, ex.ToString());
            }
        }
    }

    /// <summary>
    /// Standard metadata exists only for versions that have a ".pom" file record, and that record
    /// backs the shim.
    /// </summary>
    public override async Task<IStandardPackageMetadata?> GetStandardPackageMetadataAsync(PackageVersionId packageId)
    {
        var file = (await DB.MavenArtifacts_GetArtifactFilesAsync(this.FeedId, packageId.Name.Group, packageId.Name.Name, packageId.Version, ".pom", null).ConfigureAwait(false)).FirstOrDefault();
        if (file != null)
            return new MavenPackageShim(file);

        return null;
    }

    /// <summary>
    /// Yields one replication entry per file that is not cached. Package_Hash reuses the SHA-1
    /// bytes.
    /// </summary>
    private IEnumerable<Data.Tables.Packages_FeedSync> GetLocalPackages()
    {
        foreach (var file in Db.MavenArtifacts_GetArtifactFiles(this.FeedId, null, null, null, null, null))
        {
            if (file.Cached_Indicator != YNIndicator.Yes)
            {
                yield return new Data.Tables.Packages_FeedSync
                {
                    Feed_Id = file.Feed_Id,
                    Group_Name = file.GroupId_Text,
                    Package_Name = file.ArtifactId_Text,
                    Version_Text = file.Version_Text,
                    File_Type = file.File_Type,
                    Updated_Date = file.Updated_Date,
                    Package_Hash = file.File_SHA1_Bytes,
                    MD5 = file.File_MD5_Bytes,
                    SHA1 = file.File_SHA1_Bytes,
                    SHA256 = file.File_SHA256_Bytes,
                    SHA512 = file.File_SHA512_Bytes
                };
            }
        }
    }

    /// <summary>
    /// Deletion records store their text as UTF-8 bytes, which are decoded back into strings.
    /// Deleted entries carry no hash.
    /// </summary>
    private IEnumerable<Data.Tables.Packages_FeedSync> GetDeletedPackages()
    {
        foreach (var deleted in Db.Packages_GetDeletedPackages(this.FeedId, null))
        {
            yield return new Data.Tables.Packages_FeedSync
            {
                Feed_Id = deleted.Feed_Id,
                Group_Name = PrivobexLib.UTF8Encoding.GetString(deleted.Group_Name),
                Package_Name = PrivobexLib.UTF8Encoding.GetString(deleted.Package_Name),
                Version_Text = PrivobexLib.UTF8Encoding.GetString(deleted.Version_Text),
                File_Type = PrivobexLib.UTF8Encoding.GetString(deleted.File_Type),
                Updated_Date = deleted.DeletedOn_Date,
                Package_Hash = null
            };
        }
    }

    /// <summary>
    /// Identifies one artifact version for retention. Group and artifact compare ignoring case and
    /// versions compare with ==, so "Org.X:Lib:1.0" and "org.x:lib:1.0" are one key.
    /// </summary>
    private readonly struct MavenRetentionKey(string groupId, string artifactId, PackageVersion<MavenVersion> version) : IEquatable<MavenRetentionKey>
    {
        public string GroupId { get; } = groupId;
        public string ArtifactId { get; } = artifactId;
        public PackageVersion<MavenVersion> Version { get; } = version;

        public bool Equals(MavenRetentionKey other)
        {
            return string.Equals(this.GroupId, other.GroupId, StringComparison.OrdinalIgnoreCase)
                && string.Equals(this.ArtifactId, other.ArtifactId, StringComparison.OrdinalIgnoreCase)
                && this.Version == other.Version;
        }

        public override bool Equals([NotNullWhen(true)] object? obj)
        {
            return obj is MavenRetentionKey key && this.Equals(key);
        }

        /// <summary>
        /// The hash uses the same case-insensitive comparer as Equals, so keys that are equal also
        /// hash alike. Null members hash as empty or zero.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(
                StringComparer.OrdinalIgnoreCase.GetHashCode(this.GroupId ?? string.Empty),
                StringComparer.OrdinalIgnoreCase.GetHashCode(this.ArtifactId ?? string.Empty),
                this.Version?.GetHashCode() ?? 0
            );
        }
    }

    /// <summary>
    /// Presents one stored file record as standard package metadata for license and compliance
    /// checks.
    /// </summary>
    private sealed class MavenPackageShim : IStandardPackageMetadata
    {
        private readonly MavenArtifactFiles_Extended artifact;

        public MavenPackageShim(MavenArtifactFiles_Extended artifact)
        {
            this.artifact = artifact;
            // The package URL carries a qualifier that GetQualifier derives from the file type.
            this.PUrl = new PackageVersionId(
                new PackageNameId(Privobex.AlreFen.Feeds.FeedType.Maven, artifact.ArtifactId_Text, artifact.GroupId_Text),
                artifact.Version_Text,
                GetQualifier(artifact)
            );
        }

        public PackageVersionId PUrl { get; }

        public bool? AllowDownloadOverride => null;
        /// <summary>
        /// The id joins group and name with a colon, for example "org.x:lib".
        /// </summary>
        public string Id => this.Group + ":" + this.Name;
        FeedType IBasicPackageInfo.Type => FeedType.Maven;
        public string Group => this.PUrl.Name.Group;
        public string Name => this.PUrl.Name.Name;
        public PackageVersion Version => PackageVersion<MavenVersion>.Parse(this.PUrl.Version);

        /// <summary>
        /// A file counts as coming from a connector exactly when its record is marked as cached.
        /// </summary>
        public bool FromConnector => this.artifact.Cached_Indicator == YNIndicator.Yes;
        public bool LocallyStored => true;
        public PackageLicenseDeclaration GetLicenseDeclaration() => new PackageLicenseDeclaration.None();
        public Task<object?> GetPropertyAsync(string name, CancellationToken cancellationToken) => Task.FromResult<object?>(null);

        bool IStandardPackageMetadata.MatchesRange(AffectedVersionRange range) => ((PackageVersion<MavenVersion>)this.Version).IsInRange(range);

        /// <summary>
        /// Splits the file type at its last dot into classifier and type. ".pom" gives "type=pom",
        /// "-sources.jar" gives "classifier=-sources&amp;type=jar", and a file type without a dot
        /// gives null.
        /// </summary>
        private static string? GetQualifier(MavenArtifactFiles_Extended artifact)
        {
            var i = artifact.File_Type.LastIndexOf('.');
            if (i < 0)
                return null;

            var classifier = artifact.File_Type[..i];
            var type = artifact.File_Type[(i + 1)..];

            return string.IsNullOrEmpty(classifier)
                ? "type=" + Uri.EscapeDataString(type)
                : "classifier=" + Uri.EscapeDataString(classifier) + "&type=" + Uri.EscapeDataString(type);
        }
    }

    /// <summary>
    /// Per-file metadata written at the head of each replication zip entry so the receiving feed
    /// can restore dates, counts and the exact file type.
    /// </summary>
    [SlimSerializable]
    private sealed class FeedSyncData
    {
        [SlimSerializable]
        public DateTime UpdatedDate { get; set; }
        [SlimSerializable]
        public int DownloadCount { get; set; }
        [SlimSerializable]
        public DateTime? LastDownloadedDate { get; set; }
        [SlimSerializable]
        public string? FileType { get; set; }
    }

    /// <summary>
    /// Builds one zip for a version. Each entry is named file name plus file type and holds a
    /// length-prefixed serialized FeedSyncData followed by the raw file bytes.
    /// </summary>
    async Task<FeedSyncPackageInfo> IPackageReplicationFeed.GetPackageAsync(ReplicationPackageId packageId, FeedSyncContext context, CancellationToken cancellationToken)
    {
        using (var db = new Context())
        {
            var files = await db.MavenArtifacts_GetArtifactFilesAsync(this.FeedId, packageId.Group, packageId.Name, packageId.Version).ConfigureAwait(false);
            // The zip is opened with leaveOpen true, so this stream survives the archive's
            // disposal, is rewound, and passes to FeedSyncPackageInfo.
            var stream = TemporaryStream.Create(0);
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                // False sorts before true, so ".pom" entries come first and the receiving side
                // installs the POM before the other files.
                foreach (var file in files.OrderBy(f => !string.Equals(f.File_Type, ".pom", StringComparison.OrdinalIgnoreCase)))
                {
                    var entry = zip.CreateEntry(file.FileName_Text + file.File_Type);
                    using (var fileStream = entry.Open())
                    {
                        var dataBytes = SlimBinaryFormatter.SerializeToByteArray(new FeedSyncData
                        {
                            UpdatedDate = file.Updated_Date,
                            DownloadCount = file.Download_Count,
                            LastDownloadedDate = file.LastDownloaded_Date,
                            FileType = file.File_Type
                        });
                        // The length prefix lets the reader separate the metadata bytes from the
                        // file content that follows in the same entry.
                        SlimBinaryFormatter.WriteLength(fileStream, dataBytes.Length);
                        await fileStream.WriteAsync(dataBytes, cancellationToken).ConfigureAwait(false);

                        using (var packageFileStream = await this.FileSystem.OpenReadAsync(GetStoragePath(packageId.Group, packageId.Name, packageId.Version, file.FileName_Text + file.File_Type), cancellationToken: cancellationToken))
                        {
                            await packageFileStream.CopyToAsync(fileStream).ConfigureAwait(false);
                        }
                    }
                }
            }
            stream.Position = 0;

            return new FeedSyncPackageInfo(packageId, stream, null);
        }
    }

    /// <summary>
    /// Unpacks a replication zip. Each entry is installed through the shared routine, and its
    /// original dates and counts are then restored.
    /// </summary>
    async Task IPackageReplicationFeed.InstallPackageAsync(FeedSyncPackageInfo package, FeedSyncContext context, CancellationToken cancellationToken)
    {
        using (var db = new Context())
        {
            using (var zip = new ZipArchive(package.PackageStream, ZipArchiveMode.Read, true))
            {
                foreach (var file in zip.Entries)
                {
                    string fileName, fileType;
                    FeedSyncData data;

                    using (var fileStream = file.Open())
                    {
                        // Reads exactly the prefixed number of metadata bytes; the rest of the
                        // entry stream is the file content.
                        var dataBytes = new byte[SlimBinaryFormatter.ReadLength(fileStream)];
                        await fileStream.ReadExactlyAsync(dataBytes, cancellationToken).ConfigureAwait(false);
                        data = (FeedSyncData)SlimBinaryFormatter.DeserializeFromByteArray(dataBytes);

                        // Without a recorded file type, the name is split at its last dot, so
                        // "lib-1.0-sources.jar" becomes "lib-1.0-sources" and ".jar". With a file
                        // type of "-sources.jar", the suffix is cut off instead, giving "lib-1.0".
                        if (string.IsNullOrEmpty(data.FileType))
                        {
                            var dot = file.FullName.LastIndexOf('.');
                            fileName = file.FullName[..dot];
                            fileType = file.FullName[dot..];
                        }
                        else
                        {
                            fileType = data.FileType;
                            fileName = file.FullName[..(file.FullName.Length - fileType.Length)];
                        }
                        // The rest of the entry stream is installed as the file content, and the
                        // install stamps the current time.
                        await this.InstallPackageInternalAsync(db, package.PackageId.Group, package.PackageId.Name, package.PackageId.Version, fileType, fileName, fileStream, InstallPackageOptions.Default).ConfigureAwait(false);
                    }

                    // Runs after the install so that the sender's update date, download count and
                    // last download date replace the values the install wrote.
                    await db.MavenArtifacts_SetFilePropertiesAsync(this.FeedId, package.PackageId.Group, package.PackageId.Name, package.PackageId.Version, fileType, fileName, data.UpdatedDate, data.DownloadCount, data.LastDownloadedDate).ConfigureAwait(false);
                }
            }
        }
    }

    /// <summary>
    /// Replication deletes remove records and storage but write no new delete record.
    /// </summary>
    async Task IPackageReplicationFeed.DeletePackageAsync(ReplicationPackageId packageId, FeedSyncContext context, CancellationToken cancellationToken)
    {
        using (var db = new Context())
        {
            await this.DeleteArtifactVersionInternalAsync(db, packageId.Group, packageId.Name, packageId.Version).ConfigureAwait(false);
        }
    }
    IAsyncEnumerable<Data.Tables.Packages_FeedSync> IPackageReplicationFeed.GetPackageDeletesAsync(FeedSyncContext context, CancellationToken cancellationToken) => this.GetDeletedPackages().ToAsyncEnumerable();

    /// <summary>
    /// A blank query lists local artifacts by downloads; otherwise the combined local and connector
    /// search runs. The result is cut to maxCount after projection and reports no errors.
    /// </summary>
    async Task<ResultSetWithErrors<BrowsablePackageInfo>> IBrowsablePackageFeed.SearchPackagesAsync(string query, int maxCount, bool includePrerelease)
    {
        IEnumerable<MavenArtifact> results;
        if (string.IsNullOrWhiteSpace(query))
            results = this.EnumerateTopDownloads();
        else
            results = await this.SearchAsync(query).ConfigureAwait(false);

        return new ResultSetWithErrors<BrowsablePackageInfo>(
            results.Select(p => new BrowsableMavenPackageInfo(this, p)).Take(maxCount).ToList(),
            Array.Empty<string>()
        );
    }
    /// <summary>
    /// Details may come from a connector when the version is not stored locally.
    /// </summary>
    async Task<BrowsablePackageInfo?> IBrowsablePackageFeed.GetPackageDetailsAsync(BrowsablePackageId id)
    {
        var a = await this.GetArtifactVersionAsync(id.Group, id.Name, id.Version.ToString()).ConfigureAwait(false);
        if (a != null)
            return new BrowsableMavenPackageInfo(this, a);

        return null;
    }

    /// <summary>
    /// Each version is wrapped with no further details. The null-forgiving operator assumes
    /// GetAllArtifactVersionsAsync found the artifact.
    /// </summary>
    async Task<IReadOnlyCollection<BrowsablePackageVersionInfo>> IBrowsablePackageFeed.ListPackageVersionsAsync(BrowsablePackageId id)
    {
        return (await this.GetAllArtifactVersionsAsync(id.Group, id.Name).ConfigureAwait(false))!.Versions.Select(v => new BrowsablePackageVersionInfo(new PackageVersion<MavenVersion>(v), null, null, false, false)).ToList();
    }
    /// <summary>
    /// A single delete uses the version's normalized unique string. Deleting all versions loops
    /// over the stored version texts, and each one records its own replication delete.
    /// </summary>
    async Task IBrowsablePackageFeed.DeletePackageAsync(BrowsablePackageId id, bool deleteAllVersions)
    {
        if (!deleteAllVersions)
        {
            await this.DeleteArtifactVersionAsync(id.Group, id.Name, id.Version.ToNormalizedUniqueString()).ConfigureAwait(false);
        }
        else
        {
            var allVersions = await DB.MavenArtifacts_GetArtifactVersionsAsync(this.FeedId, id.Group, id.Name).ConfigureAwait(false);
            foreach (var version in allVersions)
                await this.DeleteArtifactVersionAsync(id.Group, id.Name, version.Version_Text).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Only ".pom" file records are analyzed, so each version with a POM yields one entry with the
    /// licenses found for it.
    /// </summary>
    async IAsyncEnumerable<ComplianceAnalyzerInfo> IComplianceAnalyzerFeed.GetComplianceAnalyzerInfos([EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var jars = await DB.MavenArtifacts_GetArtifactFilesAsync(this.FeedId, null, null, null, ".pom", null);
        foreach (var jar in jars)
        {
            var shim = new MavenPackageShim(jar);
            var licenses = await LicenseMan.FindLicensesAsync(shim, null, cancellationToken).ToListAsync(cancellationToken);

            yield return new ComplianceAnalyzerInfo(shim, licenses);
        }
    }

    IAsyncEnumerable<MavenRetentionArtifact> IRetentionFeed<MavenRetentionArtifact>.EnumerateItemsAsync(bool cachedOnly, bool prereleaseOnly, CancellationToken cancellationToken) => EnumerateItems(cachedOnly, prereleaseOnly).ToAsyncEnumerable();
    /// <summary>
    /// Yields one retention item per group, artifact and parsed version.
    /// </summary>
    private IEnumerable<MavenRetentionArtifact> EnumerateItems(bool cachedOnly, bool prereleaseOnly)
    {
        var artifacts = DB.MavenArtifacts_GetArtifactFiles(this.FeedId, null, null, null, null, null);
        var grouped = artifacts
            .GroupBy(f => new MavenRetentionKey(f.GroupId_Text, f.ArtifactId_Text, PackageVersion<MavenVersion>.Parse(f.Version_Text)));

        // cachedOnly keeps only versions whose every file is cached; a version with one uploaded
        // file is kept out.
        if (cachedOnly)
            grouped = grouped.Where(v => v.All(f => f.Cached_Indicator == YNIndicator.Yes));

        // prereleaseOnly keeps versions that IsPrerelease accepts.
        if (prereleaseOnly)
            grouped = grouped.Where(v => IsPrerelease(v.Key.Version));

        foreach (var v in grouped)
        {
            // Downloads and size are summed over the version's files. LastUsed is the latest
            // per-file value of last download, or of update date when a file was never downloaded.
            yield return new MavenRetentionArtifact()
            {
                GroupId = v.Key.GroupId,
                ArtifactId = v.Key.ArtifactId,
                Version = v.Key.Version,
                Cached = v.All(f => f.Cached_Indicator == YNIndicator.Yes),
                Downloads = v.Sum(f => f.Download_Count),
                Size = v.Sum(f => f.File_Size),
                LastUsed = v.Max(f => f.LastDownloaded_Date ?? f.Updated_Date)
            };
        }
    }
    /// <summary>
    /// Only versions parsed as StandardVersion with a non-empty qualifier count as prerelease;
    /// every other parsed form does not.
    /// </summary>
    internal static bool IsPrerelease(PackageVersion<MavenVersion> version) => (version.ParsedVersion is MavenVersion.StandardVersion v) && !string.IsNullOrEmpty(v.Qualifier);

    /// <summary>
    /// Retention deletes go through the public delete, so a replication delete record is written
    /// when replication is active.
    /// </summary>
    Task IRetentionFeed<MavenRetentionArtifact>.DeleteItemAsync(MavenRetentionArtifact item, CancellationToken cancellationToken) => this.DeleteArtifactVersionAsync(item.GroupId, item.ArtifactId, item.Version.ToString());

    /// <summary>
    /// The feed size is the sum of all file sizes, cached ones included, computed synchronously.
    /// </summary>
    ValueTask<long> IRetentionFeed.GetFeedSizeAsync(CancellationToken cancellationToken) => ValueTask.FromResult(Db.MavenArtifacts_GetArtifactFiles(this.FeedId, null, null, null, null, null).Sum(f => f.File_Size));

    /// <summary>
    /// Copies every file of one version into the target feed, then records the promotion. The
    /// target must be a MavenFeed, or the cast throws.
    /// </summary>
    async Task IPromotionFeed.PromotePackageAsync(PromotionOptions options, Feed toFeed, CancellationToken cancellationToken)
    {
        var targetFeed = (MavenFeed)toFeed;
        // The source lookup can fall back to connectors. A version found nowhere throws
        // ArgumentException.
        var artifact = await this.GetArtifactVersionAsync(options.PackageId.Group, options.PackageId.Name, options.PackageId.Version.ToNormalizedUniqueString()) ?? throw new ArgumentException("Package not found in source feed.");

        // Each file keeps its file type and base file name in the target feed.
        foreach (var pkg in artifact.Packages)
        {
            using var src = await this.OpenFileAsync(artifact.GroupId, artifact.ArtifactId, artifact.Version.ToString(), pkg.Type, pkg.FileName);
            await targetFeed.InstallPackageAsync(artifact.GroupId, artifact.ArtifactId, artifact.Version.ToString(), pkg.Type, pkg.FileName, src);
        }

        await DB.Packages_RecordPackagePromotionAsync(
            Package_Name: options.PackageId.Name,
            Version_Text: options.PackageId.Version.ToNormalizedUniqueString(),
            Group_Name: options.PackageId.Group,
            From_Feed_Name: this.FeedName,
            To_Feed_Name: toFeed.FeedName,
            PromotedBy_User_Name: options.PromotedBy,
            Comments_Text: options.Comments
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// Imports artifacts from a directory tree, driven by POM files. Every other file in a POM's
    /// directory is installed as part of that POM's version.
    /// </summary>
    async Task ISpecializedDropPathFeed.ImportItemsAsync(string dropPath, bool deleteAfterImport, bool allowOverwrite, CancellationToken cancellationToken)
    {
        var importedFiles = new List<string>();

        // At most 1000 POM files are taken per run, searched through all subdirectories.
        var filesInRoot = Directory.EnumerateFiles(dropPath, "*.pom", SearchOption.AllDirectories).Take(1000).ToList();
        this.LogDebug($"Found {filesInRoot.Count} .pom files from the drop path...");

        foreach (var pomFilePath in filesInRoot)
        {
            // Cancellation stops only between POM files. Deletion of imported files and the final
            // logging still run.
            if (cancellationToken.IsCancellationRequested)
                break;

            var pomFile = new SlimFileInfo(pomFilePath);
            this.LogDebug("Found " + pomFile.Name);

            try // try/catch per file to avoid failing because of a single bad actor
            {
                var artifact = new ArtifactPomHolder();
                // Drops the ".pom" suffix, so "lib-1.0.pom" gives the base name "lib-1.0" used
                // below.
                var fileNameWithoutExtension = pomFile.Name[..^4];

                // FileShare.Delete allows the file to be deleted while this stream is still open.
                using var fileStream = new FileStream(pomFilePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete, 4096, FileOptions.SequentialScan | FileOptions.Asynchronous);

                var xml = XDocument.Load(fileStream);
                var nsp = xml.Root!.Name.Namespace;

                var project = xml.Element(nsp + "project");
                if (project == null)
                    throw new InvalidDataException("Missing project element in POM file.");


                var parent = project.Element(nsp + "parent");
                // The project's and the parent's groupId are both passed to CoalesceString, and a
                // blank result rejects the file.
                var groupId = AH.CoalesceString((string?)project.Element(nsp + "groupId"), (string?)parent?.Element(nsp + "groupId"));
                if (string.IsNullOrWhiteSpace(groupId))
                    throw new InvalidDataException("Missing groupId element in POM file.");

                artifact.artifactId = (string?)project.Element(nsp + "artifactId");
                if (string.IsNullOrWhiteSpace(artifact.artifactId))
                    throw new InvalidDataException("Missing artifactId element in POM file.");

                // Version gets the same treatment as groupId, using the parent's version as the
                // second value.
                artifact.version = AH.CoalesceString((string?)project.Element(nsp + "version"), (string?)parent?.Element(nsp + "version"));
                if (string.IsNullOrWhiteSpace(artifact.version))
                    throw new InvalidDataException("Missing version element in POM file.");

                // Versions containing "-SNAPSHOT" are skipped with a warning. Their files stay in
                // the drop path and appear in the final list of remaining files.
                if (artifact.version.Contains("-SNAPSHOT"))
                {
                    this.LogWarning($"SNAPSHOT versions are not supported.  Cannot import { fileNameWithoutExtension }");
                    continue;
                }

                // The existence check can also consult connectors, since GetArtifactVersionAsync
                // falls back to them.
                var fullArtifact = await this.GetArtifactVersionAsync(groupId, artifact.artifactId, artifact.version!);

                // Only an existing ".pom" named artifactId-version, such as "lib-1.0", blocks the
                // import when overwriting is off. Other existing files of that version do not.
                if (fullArtifact?.Packages?.Any(artifact.IsTargetPackage) == true && !allowOverwrite)
                    throw new PackageAlreadyExistsException($"{fullArtifact.GroupId}/{fullArtifact.Name}", artifact.version);

                // The stream is rewound because parsing consumed it. The POM is then stored under
                // the default base name artifactId-version, whatever the drop file was called.
                fileStream.Position = 0;
                await this.InstallPackageAsync(groupId, artifact.artifactId, artifact.version!, ".pom", fileStream);

                importedFiles.Add(pomFilePath);
                this.LogDebug("POM File added.");

                // Every non-POM file in the POM's directory is installed into this version. The
                // package suffix is the file name with the POM base name removed, so
                // "lib-1.0-sources.jar" becomes "-sources.jar" and "lib-1.0.jar" becomes ".jar".
                var primaryFiles = Directory.GetFiles(pomFile.DirectoryName);
                foreach (var primaryFilePath in primaryFiles)
                {
                    if (primaryFilePath.EndsWith(".pom", StringComparison.OrdinalIgnoreCase))
                        continue;

                    var primaryFile = new SlimFileInfo(primaryFilePath);
                    this.LogDebug("Found " + primaryFile.Name);

                    using var primaryFileStream = new FileStream(primaryFilePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete, 4096, FileOptions.SequentialScan | FileOptions.Asynchronous);

                    await this.InstallPackageAsync(groupId, artifact.artifactId, artifact.version!, primaryFile.Name.Replace(fileNameWithoutExtension, ""), primaryFileStream);

                    importedFiles.Add(primaryFilePath);

                    this.LogDebug("Artifact File added.");
                }

                this.LogDebug($"Added Maven Package {groupId}{(string.IsNullOrWhiteSpace(groupId) ? string.Empty : "/")}{artifact.artifactId} {artifact.version}.");
            }
            catch (Exception ex)
            {
                // A failure skips the rest of this POM's files. Files already installed stay
                // installed, and only files that completed are listed for deletion.
                this.LogWarning($"Error importing file \"{pomFilePath}\": " + ex.Message);
            }

        }

        // Only files that were imported successfully are deleted, and then directories left empty
        // are pruned.
        if (deleteAfterImport)
        {
            foreach (var file in importedFiles)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    this.LogWarning("Error deleting imported file " + file + " from bulk import path.", ex.ToString());
                }
            }
            MavenFeed.DeleteEmptyDirs(dropPath);
        }

        // Lists up to 1000 files still present in the drop path, which includes skipped, failed
        // and non-imported files.
        var remainingFiles = Directory.EnumerateFiles(dropPath, "*", SearchOption.AllDirectories).Take(1000).ToList();
        foreach (var remainingFile in remainingFiles)
        {
            this.LogDebug($"Could not add file \"{remainingFile}\".  There was not matching pom file.");
        }

        this.LogDebug($"Imported {importedFiles.Count} files in {this.FeedName} feed.");
    }

    /// <summary>
    /// Holds the POM's artifact id and version so IsTargetPackage can be passed as a predicate.
    /// </summary>
    private struct ArtifactPomHolder
    {
        public string? artifactId;
        public string? version;

        /// <summary>
        /// Matches the stored POM file for this version, for example file name "lib-1.0" with type
        /// ".pom".
        /// </summary>
        public bool IsTargetPackage(FullMavenArtifactVersionInfo.MavenArtifactFileInfo package) => package.FileName == $"{artifactId}-{version}" && package.Type == ".pom";
    }

    /// <summary>
    /// Walks depth-first, so child directories are emptied and removed before their parent is
    /// checked. The start directory itself is never deleted.
    /// </summary>
    internal static void DeleteEmptyDirs(string startLocation)
    {

        foreach (var directory in Directory.EnumerateDirectories(startLocation))
        {
            DeleteEmptyDirs(directory);
            if (Directory.GetFiles(directory).Length == 0 &&
                Directory.GetDirectories(directory).Length == 0)
            {
                // The non-recursive delete removes only a directory that was found empty just
                // above.
                Directory.Delete(directory, false);
            }
        }
    }

    /// <summary>
    /// Writes a delete record with a null deletion date. Values are lowercased and UTF-8 encoded,
    /// and a null group or file type becomes an empty byte array.
    /// </summary>
    private Task DeletePackageDeletionRecordAsync(Context db, string group, string name, object version, string fileType)
    {
        return db.Packages_RecordPackageDeleteAsync(
            this.FeedId,
            Group_Name: (group != null) ? Encoding.UTF8.GetBytes(group.ToLowerInvariant()) : Array.Empty<byte>(),
            Package_Name: Encoding.UTF8.GetBytes(name.ToLowerInvariant()),
            Version_Text: Encoding.UTF8.GetBytes(version.ToString().ToLowerInvariant()),
            File_Type: (fileType != null) ? Encoding.UTF8.GetBytes(fileType.ToLowerInvariant()) : Array.Empty<byte>(),
            DeletedOn_Date: null
        );
    }
    /// <summary>
    /// Writes a delete record dated now, but only when replication is configured; otherwise it does
    /// nothing. Lowercasing makes "Org.X" and "org.x" produce the same record.
    /// </summary>
    private Task RecordPackageDeleteAsync(Context db, string group, string name, object version, string fileType)
    {
        if (this.HasActiveReplicationConfiguration)
        {
            return db.Packages_RecordPackageDeleteAsync(
                this.FeedId,
                Group_Name: (group != null) ? Encoding.UTF8.GetBytes(group.ToLowerInvariant()) : Array.Empty<byte>(),
                Package_Name: Encoding.UTF8.GetBytes(name.ToLowerInvariant()),
                Version_Text: Encoding.UTF8.GetBytes(version.ToString().ToLowerInvariant()),
                File_Type: (fileType != null) ? Encoding.UTF8.GetBytes(fileType.ToLowerInvariant()) : Array.Empty<byte>(),
                DeletedOn_Date: DateTime.UtcNow
            );
        }
        else
        {
            return Task.CompletedTask;
        }
    }

     /// <summary>
     /// Builds "group/name/version/fileName", for example "org.x/lib/1.0/lib-1.0.jar", after
     /// checking that no part contains a ".." segment.
     /// </summary>
     private static string GetStoragePath(string group, string name, string version, string fileName)
    {
        EnsureNoParentSegments(group, nameof(group));
        EnsureNoParentSegments(name, nameof(name));
        EnsureNoParentSegments(version, nameof(version));
        EnsureNoParentSegments(fileName, nameof(fileName));
        return $"{group}/{name}/{version}/{fileName}";
    }

    private static void EnsureNoParentSegments(string? value, string paramName)
    {
        // Segments are split on both slash kinds and must equal ".." exactly. So "a/../b" throws,
        // while "1..2" passes, and a null value passes unchecked.
        if (value != null && value.Split('/', '\\').Any(s => s == ".."))
            throw new ArgumentException("Invalid path segment in " + paramName + ".", paramName);
    }
}
