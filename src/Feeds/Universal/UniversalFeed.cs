/*
 * Serves the Universal package feed: it reads package versions and packages from the database and
 * merges in results from the feed's connectors, builds and caches virtual packages, stages
 * uploaded files into a new package, rewrites manifests when repackaging, and imports legacy rows.
 * Most read paths query the local database first, then ask each connector in turn and ignore any
 * connector that throws. Finally they pass the result through ApplyPackageFilter. Package bytes
 * are found by storage paths built from group, name and the version's unique string. Connector
 * downloads can be installed back into the feed as cached copies.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Extensibility.FileSystems;
using Privobex.IO;
using static Privobex.AlreFen.Data.DB;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Executions.FeedDownloaders;
using Privobex.AlreFen.Feeds.WebHooks;
using Privobex.AlreFen.WebApplication;
using Newtonsoft.Json.Linq;
using Context = Privobex.AlreFen.Data.DB.Context;
using IPackageIdentifier = Privobex.Feeds.IPackageIdentifier;

namespace Privobex.AlreFen.Feeds.Universal
{
    /// <summary>
    /// Plugs Universal packages into the generic feed base class by supplying the row type, version
    /// type and connector type. It also implements the repackaging, replication and legacy-import
    /// contracts.
    /// </summary>
    public sealed class UniversalFeed : StandardPackageFeed<UniversalFeedPackageVersions_Extended, UniversalPackageVersion, UniversalConnector>, IRepackageFeed, IPackageReplicationFeed, ILegacyImportableFeed
    {
        public UniversalFeed(Privobex.AlreFen.Data.Tables.Feeds feed) : base(feed) { }

        /// <summary>
        /// Capability flags the base class reads: packages are single .upack files, file browsing,
        /// access rules, filters and unlisting are on, and vulnerability and license filtering are
        /// off.
        /// </summary>
        public override IEnumerable<string> PackageFileExtensions => new[] { ".upack" };
        public override bool SupportsPackageFileAccess => true;
        public override bool SupportsVulnerabilities => false;
        public override bool SupportsLicenseFilters => false;
        public override bool SupportsPackageAccessRules => true;
        public override bool SupportsPackageFilters => true;
        public override bool SupportsUnlisting => true;
        public override Type FeedDownloadExecutionType => typeof(UpackFeedDownloadExecution);
        public override string PUrlPackageType => "upack";

        /// <summary>
        /// The cast holds because CreateFeedConfig below forces the config to UniversalFeedConfig.
        /// </summary>
        public UniversalFeedConfig FeedConfig => (UniversalFeedConfig)base.FeedConfig;

        private protected override FeedConfig CreateFeedConfig(Privobex.AlreFen.Data.Tables.Feeds f) => base.CreateFeedConfig(f).EnsureType<UniversalFeedConfig>();
        public bool CacheConstructedVirtualPackages { get; }
        protected override bool HasMultipleFilesPerPackage => false;

        /// <summary>
        /// Builds the package identity used by DeletePackageAsync and the legacy import. Type is
        /// "upack", the version is its unique string, and no qualifier is set.
        /// </summary>
        public static PackageVersionId CreatePUrl(string group, string name, UniversalPackageVersion version)
            => new(new PackageNameId("upack", name, group, null), version.ToUniqueString(), default, null);


        /// <summary>
        /// Returns every known version of one package: first the local database rows, then
        /// connector versions whose group, name and version are not already in the list. A
        /// connector that throws contributes nothing. The combined list goes through the package
        /// filter.
        /// </summary>
        public async Task<IList<UniversalPackageVersionInfo>> GetPackageVersionsAsync(string groupName, string packageName)
        {
            var packages = new List<UniversalPackageVersionInfo>();

            using (var db = new Context())
            {
                foreach (var p in await db.Universal_GetPackageVersionsAsync(this.FeedId, groupName, packageName).ConfigureAwait(false))
                {
                    // The stored manifest bytes are parsed, and then the database columns
                    // overwrite group, name, version, download count, publish date and size, so
                    // the database wins over the manifest's own values. Group is only written when
                    // non-empty.
                    var j = JObject.Load(new Newtonsoft.Json.JsonTextReader(new StreamReader(new MemoryStream(p.Manifest_Bytes, false), PrivobexLib.UTF8Encoding)));
                    if (!string.IsNullOrEmpty(p.PackageGroup_Name))
                        j["group"] = p.PackageGroup_Name;
                    j["name"] = p.Package_Name;
                    j["version"] = p.Package_Version;
                    j["downloads"] = p.Download_Count;
                    j["published"] = p.Published_Date;
                    j["size"] = p.Package_Size;
                    packages.Add(new UniversalPackageVersionInfo(j, null, p.Cached_Indicator, p.Virtual_Indicator, p.Listed_Indicator, p.Allow_Indicator, p.Hash_SHA1_Bytes) { PublishedBy = p.PublishedBy_User_Name });
                }
            }

            foreach (var connector in this.Connectors)
            {
                try
                {
                    foreach (var version in await connector.TryGetPackageVersionsAsync(groupName, packageName).ConfigureAwait(false))
                    {
                        // This linear scan keeps a local entry ahead of a connector entry with the
                        // same identity, and it keeps the first connector's entry ahead of later
                        // ones.
                        if(!packages.Any(info => info.Group == version.Group && info.Name == version.Name && info.Version == version.Version))
                            packages.Add(version);
                    }
                }
                catch { }
            }

            return this.ApplyPackageFilter(packages);
        }
        /// <summary>
        /// Looks up a single version. A local database row wins outright. Otherwise the connectors
        /// are tried in order, and the first non-null answer is returned. Failures are skipped, and
        /// null is returned if nothing matches. A null group is treated as empty.
        /// </summary>
        public async Task<UniversalPackageVersionInfo?> TryGetPackageVersionAsync(string groupName, string packageName, UniversalPackageVersion version, bool includeConnectors = true)
        {
            if (string.IsNullOrEmpty(packageName))
                throw new ArgumentNullException(nameof(packageName));
            if (version is null)
                throw new ArgumentNullException(nameof(version));

            using (var db = new Context())
            {
                var p = (await db.Universal_GetPackageVersionsAsync(this.FeedId, groupName ?? string.Empty, packageName, version.ToString()).ConfigureAwait(false)).FirstOrDefault();
                if (p != null)
                {
                    var j = JObject.Load(new Newtonsoft.Json.JsonTextReader(new StreamReader(new MemoryStream(p.Manifest_Bytes, false), PrivobexLib.UTF8Encoding)));
                    if (!string.IsNullOrEmpty(p.PackageGroup_Name))
                        j["group"] = p.PackageGroup_Name;
                    j["name"] = p.Package_Name;
                    // The version is written from the requested value rather than the row's text.
                    j["version"] = version.ToString();
                    j["downloads"] = p.Download_Count;
                    j["published"] = p.Published_Date;
                    j["size"] = p.Package_Size;
                    return this.ApplyPackageFilter(new UniversalPackageVersionInfo(j, null, p.Cached_Indicator, p.Virtual_Indicator, p.Listed_Indicator, p.Allow_Indicator, p.Hash_SHA1_Bytes));
                }
            }

            foreach (var connector in this.Connectors)
            {
                try
                {
                    var package = await connector.TryGetPackageVersionAsync(groupName, packageName, version).ConfigureAwait(false);
                    if (package != null)
                        return this.ApplyPackageFilter(package);
                }
                catch { }
            }

            return null;
        }

        /// <summary>
        /// Copies the stored package for oldVersion into the caller's stream. It rewrites
        /// upack.json inside that stream with newVersion and appends a repackageHistory entry. Then
        /// it rewinds the stream and marks the feed as having repackaged content. The stream must
        /// be readable, writable and seekable, because it is reopened as a zip in update mode.
        /// </summary>
        public async Task RepackageAsync(
            Stream stream,
            string groupName,
            string packageName,
            UniversalPackageVersion oldVersion,
            UniversalPackageVersion newVersion,
            DateTimeOffset? repackageDate = null,
            string? repackageReason = null,
            string? repackageUsing = null,
            string? repackageBy = null,
            string? repackageUrl = null)
        {
            // NoVirtual makes OpenPackageAsync return null for a virtual package, so repackaging a
            // virtual package ends in the "No such package" exception below.
            using (var packageStream = await this.OpenPackageAsync(groupName, packageName, oldVersion, OpenPackageOptions.NoVirtual).ConfigureAwait(false))
            {
                if (packageStream == null)
                    throw new ArgumentException($"No such package: '{groupName}:{packageName}' version '{oldVersion}' in feed '{this.FeedName}'");

                await packageStream.CopyToAsync(stream).ConfigureAwait(false);
            }

            // leaveOpen is true, so disposing the archive writes the zip back into the caller's
            // stream without closing it.
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Update, true))
            {
                // upack.json is assumed to exist. Without it, entry is null and Open throws.
                var entry = archive.GetEntry("upack.json")!;
                JObject manifest;
                using (var packageStream = entry.Open())
                {
                    manifest = await JObject.LoadAsync(new Newtonsoft.Json.JsonTextReader(new StreamReader(packageStream, PrivobexLib.UTF8Encoding))).ConfigureAwait(false);
                }

                var repackageHistoryItem = new JObject
                {
                    ["id"] = $"{groupName}:{packageName}:{oldVersion}".TrimStart(':'),
                    ["using"] = ("AlreFen/" + SDK.ProductVersion.ToString(3) + " " + repackageUsing).Trim()
                };
                if (repackageDate != null)
                    repackageHistoryItem["date"] = repackageDate?.ToString("yyyy-MM-ddTHH:mm:ssZ");
                if (!string.IsNullOrEmpty(repackageReason))
                    repackageHistoryItem["reason"] = repackageReason;
                if (!string.IsNullOrEmpty(repackageBy))
                    repackageHistoryItem["by"] = repackageBy;
                if (!string.IsNullOrEmpty(repackageUrl))
                    repackageHistoryItem["url"] = repackageUrl;
                
                manifest["version"] = newVersion.ToString();
                // An existing history array is kept and extended, so every repackage adds one more
                // entry.
                if (!manifest.ContainsKey("repackageHistory"))
                    manifest["repackageHistory"] = new JArray();

                ((JArray)manifest["repackageHistory"]!).Add(repackageHistoryItem);

                using (var packageStream = entry.Open())
                {
                    // The entry is truncated before writing. Otherwise a shorter new manifest
                    // would leave the tail of the old JSON after it.
                    packageStream.SetLength(0);

                    using (var writer = new Newtonsoft.Json.JsonTextWriter(new StreamWriter(packageStream, PrivobexLib.UTF8Encoding)))
                    {
                        await manifest.WriteToAsync(writer).ConfigureAwait(false);
                    }
                }
            }

            // Rewound so the caller can read the finished package from the start.
            stream.Position = 0;

            this.SetRepackaged(true);
        }
        /// <summary>
        /// Builds the summary of one package from the highest locally stored version, chosen by
        /// parsed version order and not by string order. Each connector's answer is then folded in:
        /// with no local entry the first connector answer becomes the base, and later answers wrap
        /// it in Merged. For example, local plus two connector answers gives Merged(Merged(local,
        /// c1), c2).
        /// </summary>
        public async Task<UniversalPackageInfo?> TryGetPackageAsync(string groupName, string packageName)
        {
            UniversalPackageInfo? info = null;

            var dbPackage = this.GetPackageVersions(new PackageNameId("upack", packageName, groupName)).MaxBy(v => UniversalPackageVersion.Parse(v.Package_Version));
            if (dbPackage != null)
                info = new UniversalPackageInfo.Local(dbPackage);

            foreach (var connector in this.Connectors)
            {
                try
                {
                    var package = await connector.TryGetPackageAsync(groupName, packageName).ConfigureAwait(false);
                    if (package != null)
                       info = info is null ? package : new UniversalPackageInfo.Merged(info, package);
                }
                catch { }
            }

            return info;
        }
        /// <summary>
        /// Searches local packages with a SQL LIKE pattern that wraps the term in % on both sides.
        /// A blank term returns an empty list without touching the database. Connector searches run
        /// concurrently.
        /// </summary>
        public async Task<IList<UniversalPackageInfo>> SearchPackagesAsync(string searchTerm)
        {
            if (string.IsNullOrWhiteSpace(searchTerm))
                return Array.Empty<UniversalPackageInfo>();

            var dbPackages = await Privobex.AlreFen.Data.DB.Universal_SearchPackagesAsync(this.FeedId, $"%{searchTerm}%").ConfigureAwait(false);
            var localPackages = dbPackages.Select(p => new UniversalPackageInfo.Local(p)).ToList<UniversalPackageInfo>();

            if (this.Connectors.Count > 0)
            {
                var searchTasks = new List<Task<IList<UniversalPackageInfo>>>(this.Connectors.Count);
                foreach (var connector in this.Connectors)
                {
                    try
                    {
                        // The try catches connectors that throw before returning a task, and
                        // IgnoreConnectorFailureAsync turns a faulted task into an empty list.
                        // Either way, one bad connector does not fail the whole search.
                        searchTasks.Add(IgnoreConnectorFailureAsync(connector.SearchAsync(searchTerm)));
                    }
                    catch { }
                }

                if (searchTasks.Count > 0)
                {
                    var connectorPackages = (await Task.WhenAll(searchTasks).ConfigureAwait(false)).SelectMany(p => p);

                    // Local packages come first, so Distinct keeps the local entry when a
                    // connector returns a package that is equal under
                    // UniversalPackageInfo.Comparer.
                    return localPackages.Concat(connectorPackages).Distinct(UniversalPackageInfo.Comparer).ToList();
                }
            }

            return localPackages;
        }
        /// <summary>
        /// Returns popular packages. When connectors exist, entries equal under the comparer are
        /// merged, sorted by download count and cut to count. With no connectors, the database
        /// result is returned as it stands.
        /// </summary>
        public async Task<IList<UniversalPackageInfo>> GetPopularPackagesAsync(int? count)
        {
            var dbPackages = await Privobex.AlreFen.Data.DB.Universal_GetPopularPackagesAsync(this.FeedId, count).ConfigureAwait(false);
            var localPackages = dbPackages.Select(p => new UniversalPackageInfo.Local(p)).ToList<UniversalPackageInfo>();

            if (this.Connectors.Count > 0)
            {
                var searchTasks = new List<Task<IList<UniversalPackageInfo>>>(this.Connectors.Count);
                foreach (var connector in this.Connectors)
                {
                    try
                    {
                        searchTasks.Add(IgnoreConnectorFailureAsync(connector.GetPopularPackagesAsync(count)));
                    }
                    catch { }
                }

                if (searchTasks.Count > 0)
                {
                    var connectorPackages =
                        (await Task.WhenAll(searchTasks).ConfigureAwait(false))
                        .SelectMany(p => p);

                    // Each group of equal packages is folded into nested Merged objects, and the
                    // sort is done on the merged download count. A null count returns the whole
                    // list.
                    var packages =
                        localPackages.Concat(connectorPackages)
                        .GroupBy(p => p, UniversalPackageInfo.Comparer)
                        .Select(p => p.Aggregate((p1, p2) => new UniversalPackageInfo.Merged(p1, p2)))
                        .OrderByDescending(p => p.DownloadCount);

                    return count == null
                        ? packages.ToList()
                        : packages.Take(count.GetValueOrDefault()).ToList();
                }
            }

            return localPackages;
        }

        /// <summary>
        /// Lists the packages in a group. Local rows are grouped by name ignoring case, so "Tool"
        /// and "tool" become one package, and only the highest parsed version of each is kept.
        /// Connector results are then merged, sorted and trimmed the same way as in
        /// GetPopularPackagesAsync.
        /// </summary>
        public async Task<IList<UniversalPackageInfo>> GetPackagesByGroupAsync(string groupName, int? count = null)
        {
            var dbPackages = await Universal_GetPackageVersionsAsync(this.FeedId, groupName).ConfigureAwait(false);

            var localPackages = dbPackages
                .GroupBy(p => p.Package_Name, StringComparer.OrdinalIgnoreCase)
                .Select(g => (UniversalPackageInfo)new UniversalPackageInfo.Local(g.MaxBy(p => UniversalPackageVersion.Parse(p.Package_Version))))
                .ToList();
            if (this.Connectors.Count > 0)
            {
                var searchTasks = new List<Task<IList<UniversalPackageInfo>>>(this.Connectors.Count);
                foreach (var connector in this.Connectors)
                {
                    try
                    {
                        searchTasks.Add(IgnoreConnectorFailureAsync(connector.GetPackagesByGroupAsync(groupName, count)));
                    }
                    catch { }
                }

                if (searchTasks.Count > 0)
                {
                    var connectorPackages =
                        (await Task.WhenAll(searchTasks).ConfigureAwait(false))
                        .SelectMany(p => p);

                    var packages =
                        localPackages.Concat(connectorPackages)
                        .GroupBy(p => p, UniversalPackageInfo.Comparer)
                        .Select(p => p.Aggregate((p1, p2) => new UniversalPackageInfo.Merged(p1, p2)))
                        .OrderByDescending(p => p.DownloadCount);

                    return count == null
                        ? packages.ToList()
                        : packages.Take(count.GetValueOrDefault()).ToList();
                }
            }

            return localPackages;
        }

        /// <summary>
        /// Returns two counts from the same query: one with includeVirtual No and one with Yes. A
        /// null count from the database becomes 0.
        /// </summary>
        public async Task<UniversalFeedInfo> GetFeedInfo()
        {
            using (var db = new Context())
            {
                var packageCount = await db.Universal_GetPackageCountAsync(this.FeedId, includeVirtual: YNIndicator.No).ConfigureAwait(false) ?? 0;
                var connectorPackageCount = await db.Universal_GetPackageCountAsync(this.FeedId, includeVirtual: YNIndicator.Yes).ConfigureAwait(false) ?? 0;

                return new UniversalFeedInfo(packageCount, connectorPackageCount);
            }
        }

        /// <summary>
        /// Turns a staged upload into a real package. The stored metadata file becomes
        /// upload.json's content as upack.json, and every file under the upload directory is added
        /// beneath "package/". The in-memory zip is then installed. It throws if there is no
        /// metadata. If more than one metadata file exists, it deletes them all and then throws.
        /// </summary>
        public async Task AssembleTempPackageAsync(string groupName, string packageName, UniversalPackageVersion version, CancellationToken cancellationToken = default)
        {
            // The temporary file key is a PUrl string with the type "Universal".
            // UploadFilesToTempAsync and DeleteTempPackageAsync must build the same key and path
            // for the three methods to find each other's data.
            var tempFileId = new PUrl("Universal", packageName, version.ToString(), groupName).ToString();
            var uploadPath = GetUploadStoragePath(groupName, packageName, version);

            var dbFiles = await TemporaryFiles_GetFilesAsync(tempFileId).ConfigureAwait(false);
            if (dbFiles.Count > 1)
            {
                await TemporaryFiles_DeleteFileAsync(tempFileId).ConfigureAwait(false);
                throw new InvalidOperationException("Multiple metadata files exist.");
            }

            var metadataFile = dbFiles.SingleOrDefault();
            if (metadataFile == null)
                throw new FileNotFoundException("Could not find package metadata.");

            using var packageStream = new MemoryStream();
            ZipArchive package;
            // package is declared outside the using so the local addFilesAsync can add entries to
            // it. That function is only called while the archive is still open. leaveOpen keeps
            // packageStream usable after disposal writes the zip's central directory.
            using (package = new ZipArchive(packageStream, ZipArchiveMode.Create, true))
            {
                var metaEntry = package.CreateEntry("upack.json");
                using (var metaStream = metaEntry.Open())
                {
                    await metaStream.WriteAsync(metadataFile.Content_Bytes, cancellationToken).ConfigureAwait(false);
                }

                if (await this.FileSystem.DirectoryExistsAsync(uploadPath, cancellationToken))
                    await addFilesAsync(uploadPath);
            }

            // The zip is complete only after the archive is disposed, so the stream is rewound
            // here and not inside the using.
            packageStream.Position = 0;

            await this.InstallPackageAsync(packageStream, InstallPackageOptions.Default).ConfigureAwait(false);

            // Walks the upload directory recursively, and each file becomes a zip entry with the
            // same relative path.
            async Task addFilesAsync(string path)
            {
                await foreach (var item in this.FileSystem.ListContentsAsync(path, cancellationToken))
                {
                    if (item.IsDirectory)
                    {
                        await addFilesAsync(PathEx.Combine(path, item.Name)).ConfigureAwait(false);
                        continue;
                    }

                    // The entry name is the path below uploadPath, put under "package" and
                    // normalised to forward slashes. For example, uploadPath
                    // "uploads/tool/tool-1.0" with the file "bin/a.dll" gives "package/bin/a.dll".
                    var entry = package.CreateEntry(PathEx.MakeCanonical(PathEx.Combine("package", path.Replace(uploadPath, string.Empty).TrimStart('/', '\\'), item.Name),'/'));
                    using (var entryStream = entry.Open())
                    using (var fileStream = await this.FileSystem.OpenReadAsync(PathEx.Combine(path, item.Name), cancellationToken: cancellationToken).ConfigureAwait(false))
                    {
                        await fileStream.CopyToAsync(entryStream, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
        }
        /// <summary>
        /// Removes a staged upload: the metadata temp file and the whole upload directory. Then it
        /// removes the package directory, and the group directory when there is one, as long as
        /// those directories are now empty.
        /// </summary>
        public async Task DeleteTempPackageAsync(string groupName, string packageName, UniversalPackageVersion version, CancellationToken cancellationToken = default)
        {
            var tempFileId = new PUrl("Universal", packageName, version.ToString(), groupName).ToString();
            await TemporaryFiles_DeleteFileAsync(tempFileId).ConfigureAwait(false);

            var uploadPath = GetUploadStoragePath(groupName, packageName, version);
            await this.FileSystem.DeleteDirectoryAsync(uploadPath, true, cancellationToken).ConfigureAwait(false);

            // delete directories if empty; this assumes empty directories can be deleted
            if (string.IsNullOrWhiteSpace(groupName))
            {
                var packagePath = string.Join("/", "uploads", packageName);
                // The directory is deleted non-recursively and only when listing it yields no
                // items, so other staged versions of the same package are left in place.
                if (await this.FileSystem.ListContentsAsync(packagePath, cancellationToken).CountAsync().ConfigureAwait(false) <= 0)
                    await this.FileSystem.DeleteDirectoryAsync(packagePath, false, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                var packagePath = string.Join("/", "uploads", groupName, packageName);
                if (await this.FileSystem.ListContentsAsync(packagePath, cancellationToken).CountAsync().ConfigureAwait(false) <= 0)
                    await this.FileSystem.DeleteDirectoryAsync(packagePath, false, cancellationToken).ConfigureAwait(false);

                var groupPath = string.Join("/", "uploads", groupName);
                if (await this.FileSystem.ListContentsAsync(groupPath, cancellationToken).CountAsync().ConfigureAwait(false) <= 0)
                    await this.FileSystem.DeleteDirectoryAsync(groupPath, false, cancellationToken).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Stores one uploaded file under the staging directory for this package version, creating
        /// that directory first if needed. A path or file name with a ".." segment is rejected
        /// before anything is written. A null path puts the file directly in the staging root.
        /// </summary>
        public async Task UploadFilesToTempAsync(string groupName, string packageName, UniversalPackageVersion version, string path, string filename, Stream contents, CancellationToken cancellationToken = default)
        {
            if (HasParentSegment(path))
                throw new ArgumentException("Path may not contain parent directory segments.", nameof(path));
            if (HasParentSegment(filename))
                throw new ArgumentException("File name may not contain parent directory segments.", nameof(filename));

            var uploadPath = GetUploadStoragePath(groupName, packageName, version);
            if (!await this.FileSystem.DirectoryExistsAsync(uploadPath, cancellationToken).ConfigureAwait(false))
                await this.FileSystem.CreateDirectoryAsync(uploadPath, cancellationToken).ConfigureAwait(false);

            using (var newFile = await FileSystem.CreateFileAsync(PathEx.Combine(uploadPath, path ?? string.Empty, filename), cancellationToken: cancellationToken).ConfigureAwait(false))
            {
                await contents.CopyToAsync(newFile).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Installs through the base class's AddPackageAsync, passing null for the third argument.
        /// </summary>
        public Task InstallPackageAsync(Stream packageStream, InstallPackageOptions options)
        {
            return this.AddPackageAsync(
                packageStream,
                options,
                null
            );
        }

        /// <summary>
        /// Deletes through the base class, using the identity built by CreatePUrl.
        /// </summary>
        public Task DeletePackageAsync(string groupName, string packageName, UniversalPackageVersion packageVersion, bool purged = false) => this.DeletePackageAsync(CreatePUrl(groupName, packageName, packageVersion), purged);

        /// <summary>
        /// Resolves the package bytes in this order: a virtual package is built or taken from the
        /// constructed cache, then the stored .upack file is read, and then connectors are tried
        /// unless DoNotUseConnectors is set. A null result means nothing was found. NoVirtual on a
        /// virtual package returns null straight away, without consulting connectors.
        /// </summary>
        public async Task<Stream?> OpenPackageAsync(string groupName, string packageName, UniversalPackageVersion packageVersion, OpenPackageOptions options, bool includeUnlisted = false, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(packageName))
                throw new ArgumentNullException(nameof(packageName));
            ArgumentNullException.ThrowIfNull(packageVersion);

            // Rows are matched on the version's unique string. includeUnlisted lets internal
            // callers such as OpenAllPackagesAsync reach unlisted versions.
            var dbPackages = await Universal_GetPackageVersionsAsync(this.FeedId, groupName ?? string.Empty, packageName, packageVersion.ToUniqueString(), includeUnlisted).ConfigureAwait(false);
            var dbPackage = dbPackages.FirstOrDefault();

            Stream? stream = null;
            var storagePath = GetStoragePath(groupName, packageName, packageVersion);

            if (dbPackage != null)
            {
                var metadata = new UniversalPackageMetadata(dbPackage);

                // A package counts as virtual when either its contents list or its metacontents
                // list is non-empty and every entry in that list is valid.
                if ((metadata.Contents.Count > 0 && metadata.Contents.All(p => p.IsValid)) || (metadata.Metacontents.Count > 0 && metadata.Metacontents.All(p => p.IsValid)))
                {
                    if (options.HasFlag(OpenPackageOptions.NoVirtual))
                        return null;

                    var constructedStoragePath = storagePath + ".constructed";
                    // The cached build is used only if it was built at or after the latest publish
                    // date, so republishing makes the old build stale. The build file must also
                    // still exist.
                    if (this.FeedConfig.CacheConstructedVirtualPackages && dbPackage.Constructed_Date >= dbPackage.Published_Date && await FileSystem.FileExistsAsync(constructedStoragePath, cancellationToken).ConfigureAwait(false))
                    {
                        storagePath = constructedStoragePath;
                    }
                    else
                    {
                        // The virtual package is built into a temporary stream. If the build
                        // fails, that stream is disposed before the exception propagates, so only
                        // a successful build is returned.
                        var tempStream = new TemporaryStream();
                        try
                        {
                            await VirtualPackageFetcher.BuildVirtualPackageAsync(tempStream, this, metadata).ConfigureAwait(false);
                            tempStream.Position = 0;
                            stream = tempStream;
                        }
                        catch
                        {
                            tempStream.Dispose();
                            throw;
                        }

                        // Caching is best-effort. If copying to the .constructed file or recording
                        // the construction date fails, the partial file is deleted, and the
                        // freshly built stream is still returned.
                        if (this.FeedConfig.CacheConstructedVirtualPackages)
                        {
                            try
                            {
                                using (var cachedStream = await FileSystem.CreateFileAsync(constructedStoragePath, FileAccessHints.Sequential, cancellationToken).ConfigureAwait(false))
                                {
                                    await tempStream.CopyToAsync(cachedStream, cancellationToken).ConfigureAwait(false);
                                    await Universal_SetConstructedAsync(dbPackage.Feed_Id, dbPackage.PackageVersion_Id, DateTime.UtcNow).ConfigureAwait(false);
                                }
                            }
                            catch
                            {
                                try
                                {
                                    await FileSystem.DeleteFileAsync(constructedStoragePath).ConfigureAwait(false);
                                }
                                catch { }
                            }

                            // The copy to the cache file moved the position to the end, so it is
                            // rewound before the stream is returned.
                            tempStream.Position = 0;
                        }
                    }
                }

                // Reached for non-virtual packages and for a virtual package whose constructed
                // cache was chosen. In the cached case, storagePath now points at the .constructed
                // file.
                if (stream == null && await FileSystem.FileExistsAsync(storagePath, cancellationToken).ConfigureAwait(false))
                {
                    stream = await FileSystem.OpenReadAsync(
                        storagePath,
                        FileAccessHints.Sequential | (options.HasFlag(OpenPackageOptions.RandomAccess) ? FileAccessHints.Random : FileAccessHints.None),
                        cancellationToken
                    ).ConfigureAwait(false);

                    // Random access wraps the file stream in a buffer of 32 * 1024 = 32768 bytes.
                    if (options.HasFlag(OpenPackageOptions.RandomAccess))
                        stream = new RandomAccessBufferedStream(stream, 32 * 1024);
                }
            }

            if (stream == null && !options.HasFlag(OpenPackageOptions.DoNotUseConnectors))
            {
                foreach (var connector in this.Connectors)
                {
                    // Connectors are asked in order, and the first non-null stream wins. An
                    // exception here is not caught and propagates to the caller.
                    stream = await connector.OpenPackageAsync(groupName, packageName, packageVersion).ConfigureAwait(false);
                    if (stream != null)
                    {
                        // The download is returned without storing a copy when connector caching
                        // is off or the caller passed DoNotCache.
                        if (!this.CacheConnectors || options.HasFlag(OpenPackageOptions.DoNotCache))
                            break;

                        try
                        {
                            // Stores the download as a cached copy. CreateOnly is passed, and an
                            // install failure is ignored so the caller still gets the stream. The
                            // stream is rewound afterwards because installing read it.
                            await this.InstallPackageAsync(stream, InstallPackageOptions.CreateOnly | InstallPackageOptions.Cache).ConfigureAwait(false);
                        }
                        catch { }
                        stream.Position = 0;
                        break;
                    }
                }
            }

            return stream;
        }

        /// <summary>
        /// Lists the zip entries of a locally stored package only, since connectors are excluded.
        /// It returns null when there is no local copy.
        /// </summary>
        public override async Task<IEnumerable<SlimFileSystemInfo>?> ListPackageFilesAsync(string packageId, string packageVersion, string packageGroup)
        {
            var stream = await this.OpenPackageAsync(packageGroup, packageId, UniversalPackageVersion.Parse(packageVersion), OpenPackageOptions.DoNotUseConnectors | OpenPackageOptions.RandomAccess).ConfigureAwait(false);
            if (stream == null)
                return null;

            return PackageFileInfo.ListZipEntries(stream);
        }
        /// <summary>
        /// Returns the parsed metadata of the first matching database row, or null when there is
        /// none. Connectors are not consulted.
        /// </summary>
        public async Task<UniversalPackageMetadata?> GetPackageMetadataAsync(string packageId, string packageVersion, string packageGroup)
        {
            var packages = await Universal_GetPackageVersionsAsync(this.FeedId, packageGroup, packageId, packageVersion).ConfigureAwait(false);
            var row = packages.FirstOrDefault();
            if (row == null)
                return null;
            return new UniversalPackageMetadata(row);
        }
        /// <summary>
        /// Opens one file inside a local package. When the entry is missing, the package stream is
        /// disposed here. Otherwise it is left open for the returned info.
        /// </summary>
        public override async Task<PackageFileInfo?> GetPackageFileAsync(string packageId, string packageVersion, string packageGroup, string filePath)
        {
            var stream = await this.OpenPackageAsync(packageGroup, packageId, UniversalPackageVersion.Parse(packageVersion), OpenPackageOptions.DoNotUseConnectors | OpenPackageOptions.RandomAccess).ConfigureAwait(false);
            if (stream == null)
                return null;

            var info = PackageFileInfo.OpenZipEntry(stream, filePath);
            if (info == null)
                stream.Dispose();

            return info;
        }

        /// <summary>
        /// Loads the feed row by id and wraps it, returning null when no row exists.
        /// </summary>
        public static UniversalFeed? GetUniversalFeed(int feedId)
        {
            var f = Feeds_GetFeed(feedId, null);
            if (f == null)
                return null;

            return new UniversalFeed(f);
        }
        /// <summary>
        /// Loads the feed row by name. An empty name throws, and a missing feed returns null.
        /// </summary>
        public static UniversalFeed? GetUniversalFeed(string feedName)
        {
            if (string.IsNullOrEmpty(feedName))
                throw new ArgumentNullException(nameof(feedName));
            var f = Feeds_GetFeed(null, feedName);
            if (f == null)
                return null;

            return new UniversalFeed(f);
        }

        /// <summary>
        /// Turns a faulted connector task into an empty list, so Task.WhenAll in the merge methods
        /// does not fail because of one connector.
        /// </summary>
        private static async Task<IList<UniversalPackageInfo>> IgnoreConnectorFailureAsync(Task<IList<UniversalPackageInfo>> task)
        {
            try
            {
                return await task.ConfigureAwait(false);
            }
            catch
            {
                return Array.Empty<UniversalPackageInfo>();
            }
        }

        /// <summary>
        /// Detects a ".." segment with either slash kind, trimming spaces around each segment. For
        /// example, "a/ ../b" is rejected, but "a..b" is accepted. Null or empty input is accepted.
        /// </summary>
        private static bool HasParentSegment(string? value)
        {
            return !string.IsNullOrEmpty(value) && value.Split('/', '\\').Any(s => s.Trim() == "..");
        }

        /// <summary>
        /// Staging directory for uploads. For example, group "grp", name "tool" gives
        /// "uploads/grp/tool/tool-" followed by the version's unique string. With a blank group,
        /// the group segment is left out.
        /// </summary>
        private static string GetUploadStoragePath(string? group, string name, UniversalPackageVersion version)
        {
            return string.IsNullOrWhiteSpace(group)
                ? string.Join("/", "uploads", name, name + "-" + version.ToUniqueString())
                : string.Join("/", "uploads", group, name, name + "-" + version.ToUniqueString());
        }
        internal override Connector GetFeedConnector(Connectors c) => new UniversalConnector(c);
        /// <summary>
        /// Storage path of a .upack file, such as "grp/tool/tool-" plus the unique version string
        /// plus ".upack". A blank group drops that segment. OpenPackageAsync appends ".constructed"
        /// to this path for cached virtual builds.
        /// </summary>
        private static string GetStoragePath(string? group, string name, UniversalPackageVersion version)
        {
            return string.IsNullOrWhiteSpace(group)
                ? string.Join("/", name, name + "-" + version.ToUniqueString() + ".upack")
                : string.Join("/", group, name, name + "-" + version.ToUniqueString() + ".upack");
        }

        /// <summary>
        /// Resolves connectorUrl to a configured connector with the exact same URL, or else to a
        /// new connector for that URL. An empty URL yields null, which makes the overload below try
        /// every configured connector.
        /// </summary>
        public Task PullPackageAsync(string groupName, string packageName, UniversalPackageVersion packageVersion, string connectorUrl)
        {
            if (packageName == null)
                throw new ArgumentNullException(nameof(packageName));
            if (packageVersion == null)
                throw new ArgumentNullException(nameof(packageVersion));

            var connector = !string.IsNullOrEmpty(connectorUrl)
                ? this.Connectors.FirstOrDefault(c => c.ConnectorUrl == connectorUrl) ?? new UniversalConnector(connectorUrl)
                : null;

            return this.PullPackageAsync(groupName, packageName, packageVersion, connector);
        }

        /// <summary>
        /// With a connector, it downloads from that connector and installs with default options,
        /// and any failure propagates.
        /// </summary>
        public async Task PullPackageAsync(string groupName, string packageName, UniversalPackageVersion packageVersion, UniversalConnector? connector)
        {
            if (packageName == null)
                throw new ArgumentNullException(nameof(packageName));
            if (packageVersion == null)
                throw new ArgumentNullException(nameof(packageVersion));

            if (connector != null)
            {
                using (var packageStream = await connector.OpenPackageAsync(groupName, packageName, packageVersion).ConfigureAwait(false))
                {
                    await this.InstallPackageAsync(packageStream, InstallPackageOptions.Default).ConfigureAwait(false);
                }
            }
            else
            {
                Exception? lastError = null;
                foreach (var c in this.Connectors)
                {
                    // The first connector that installs without error ends the loop. If every one
                    // fails, an exception carrying the last failure is thrown.
                    try
                    {
                        await this.PullPackageAsync(groupName, packageName, packageVersion, c).ConfigureAwait(false);
                        return;
                    }
                    catch (Exception ex)
                    {
                        lastError = ex;
                    }
                }

                // When the feed has no connectors, the loop never runs, so this exception is
                // thrown with a null inner exception.
                throw new InvalidOperationException("Package could not be pulled from any connector.", lastError);
            }
        }

        /// <summary>
        /// A blank query lists popular packages up to maxCount. Otherwise it runs a full-text
        /// search. No errors are ever reported in the result set.
        /// </summary>
        public override async Task<ResultSetWithErrors<BrowsablePackageInfo>> SearchPackagesAsync(string query, int maxCount, bool includePrerelease)
        {
            var packages = await (string.IsNullOrWhiteSpace(query) ? this.GetPopularPackagesAsync(maxCount) : this.SearchPackagesAsync(query)).ConfigureAwait(false);
            return new(packages.Select(p => new BrowsableUniversalPackageInfo(this, p)), Array.Empty<string>());
        }
        public override async Task<BrowsablePackageInfo?> GetPackageDetailsAsync(BrowsablePackageId id)
        {
            // The raw version is cast to UniversalPackageVersion. The lookup includes connectors
            // by default.
            var pkg = await this.TryGetPackageVersionAsync(id.Group, id.Name, (UniversalPackageVersion)id.Version.RawVersion).ConfigureAwait(false);
            if (pkg == null)
                return null;

            return new BrowsableUniversalPackageInfo(this, pkg);
        }
        public override async Task<IReadOnlyCollection<CommonPackageVersionInfo>> ListPackageVersionsAsync(BrowsablePackageId id)
        {
            var versions = await this.GetPackageVersionsAsync(id.Group, id.Name).ConfigureAwait(false);
            // The listed flag is inverted to fill the unlisted argument, and the connector name is
            // null for local versions.
            return versions.Select(v => new CommonPackageVersionInfo(v.Version, v.DownloadCount, v.Connector?.ConnectorName, !v.IsListed, false)).ToList();
        }

        /// <summary>
        /// Repackages into a new temporary stream. Only comments and the repackager name from the
        /// options reach the history entry. The stream is disposed if anything throws, and returned
        /// rewound on success.
        /// </summary>
        async Task<RepackagedOutput> IRepackageFeed.RepackageAsync(RepackageOptions options, CancellationToken cancellationToken)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            options.ValidateArguments();

            var output = new TemporaryStream();
            try
            {
                await RepackageAsync(
                    output,
                    options.Group,
                    options.Name,
                    UniversalPackageVersion.Parse(options.OriginalVersion),
                    UniversalPackageVersion.Parse(options.NewVersion),
                    repackageReason: options.Comments,
                    repackageBy: options.RepackagedBy
                ).ConfigureAwait(false);

                output.Position = 0;

                return output;
            }
            catch
            {
                output.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Overrides the base class needs: version parsing, the storage path from a package
        /// identity, and metadata from a database row.
        /// </summary>
        protected override UniversalPackageVersion ParseVersion23(string s) => UniversalPackageVersion.Parse(s);
        protected override string GetStoragePath(PackageVersionId purl) => GetStoragePath(purl.Name.Group, purl.Name.Name, UniversalPackageVersion.Parse(purl.Version));
        protected override IStandardPackageMetadata ReadPackageMetadata(UniversalFeedPackageVersions_Extended row) => new UniversalPackageMetadata(row);
        /// <summary>
        /// Reads metadata from a full package first. If that throws, the stream is rewound and read
        /// as a bare manifest. If both fail, it throws InvalidPackageException. The stream must be
        /// seekable for the rewind. Any invalid virtual content definition also rejects the
        /// package, and only the first error message is reported.
        /// </summary>
        protected override (IStandardPackageMetadata manifest, byte[] compactManifest) ReadPackageMetadata(Stream packageStream, PackageInstallContext context)
        {
            UniversalPackageMetadata? metadata;
            try
            {
                metadata = UniversalPackageMetadata.ReadMetadataFromPackage(packageStream);
            }
            catch
            {
                packageStream.Position = 0;
                try
                {
                    metadata = UniversalPackageMetadata.ReadMetadata(packageStream);
                }
                catch
                {
                    metadata = null;
                }
            }

            if (metadata == null)
                throw new InvalidPackageException("Failed to read upack.json from package.");

            var errors = metadata.Contents.Concat(metadata.Metacontents).Where(p => !p.IsValid).Select(p => p.ErrorMessage).ToList();
            if (errors.Count > 0)
                throw new InvalidPackageException($"Invalid virtual package definition: {errors.First()}");

            return (metadata, metadata.GetCompactMetadata());
        }

        /// <summary>
        /// Records the Universal-specific version row after indexing. The version is marked virtual
        /// only when its contents list is non-empty, whatever its metacontents.
        /// </summary>
        protected override Task AfterPackageIndexedAsync(Context db, int packageNameId, int packageVersionId, IStandardPackageMetadata manifest, PackageInstallContext context, CancellationToken cancellationToken)
        {
            var metadata = (UniversalPackageMetadata)manifest;
 
            return db.Universal_CreateOrUpdatePackageVersionAsync(this.FeedId, packageVersionId, isVirtual: metadata.Contents.Count > 0);
        }
        /// <summary>
        /// Carries the SHA-1 hash of the version row into the sync record, or null when the row is
        /// null.
        /// </summary>
        protected override void TranslateToAlreFen2022(Packages_FeedSync p, UniversalFeedPackageVersions_Extended versionRow)
        {
            p.Package_Hash = versionRow?.Hash_SHA1_Bytes;
        }

        /// <summary>
        /// Both lookups use the caller's database context when given, and otherwise the feed's own.
        /// A null name lists every version in the feed.
        /// </summary>
        protected override IEnumerable<UniversalFeedPackageVersions_Extended> GetPackageVersions(PackageNameId packageNameId = null, Context db = null) => (db ?? this.Db).Universal_GetPackageVersions(this.FeedId, packageNameId?.Group, packageNameId?.Name);
        protected override UniversalFeedPackageVersions_Extended GetPackageVersion(PackageVersionId packageVersionId, Context db = null) => (db ?? this.Db).Universal_GetPackageVersions(this.FeedId, packageVersionId.Name.Group, packageVersionId.Name.Name, packageVersionId.Version).FirstOrDefault();

        /// <summary>
        /// Yields exactly one item, the package opened with default options and with unlisted
        /// versions included. It can be null when nothing is found.
        /// </summary>
        protected override async IAsyncEnumerable<OpenPackage> OpenAllPackagesAsync(PackageNameId packageName, UniversalPackageVersion packageVersion, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            yield return await this.OpenPackageAsync(packageName.Group, packageName.Name, packageVersion, OpenPackageOptions.Default, true, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Wraps webhook package info with a SHA-1 hash. It always reports the package as stored
        /// locally and not from a connector, and it gives no hash for any other algorithm.
        /// </summary>
        private sealed class UniversalPackageInfoWithHash : IWebhookPackageInfo, IPackageIdentifier, IExtendedPackageIdentifier
        {
            private readonly IWebhookPackageInfo package;
            private readonly byte[] sha1;
            public UniversalPackageInfoWithHash(IWebhookPackageInfo package, byte[] sha1)
            {
                this.package = package;
                this.sha1 = sha1;
            }
            public UniversalPackageInfoWithHash(UniversalPackageVersionInfo package)
            {
                this.package = package;
                this.sha1 = package.Hash;
            }
            string IWebhookPackageInfo.Id => package.Id;
            string IPackageIdentifier.Name => package.Name;
            string IPackageIdentifier.Group => package.Group;
            object IPackageIdentifier.Version => package.Version;
            bool IPackageIdentifier.FromConnector => false;
            bool IPackageIdentifier.LocallyStored => true;
            DateTimeOffset? IExtendedPackageIdentifier.Modified => null;
            byte[] IExtendedPackageIdentifier.GetPackageHash(PackageHashAlgorithm algorithm) => algorithm == PackageHashAlgorithm.SHA1 ? this.sha1 : null;
            Task<object> IWebhookPackageInfo.GetPropertyAsync(string name, CancellationToken cancellationToken) => package.GetPropertyAsync(name, cancellationToken);
        }

        /// <summary>
        /// Imports legacy rows by joining each old version to its package on the package id. Each
        /// joined row is written with its original dates, counts, flags, metadata and hash. The
        /// callback returns the new version id, the parsed version and the download count to the
        /// shared import routine.
        /// </summary>
        async Task ILegacyImportableFeed.ImportLegacyPackageDataAsync(ImportLegacyPackageDataContext context, CancellationToken cancellationToken)
        {
            var oldPackages = await this.Db.Legacy_GetUniversalPackagesAsync(this.FeedId).ConfigureAwait(false);
            await this.ImportLegacyPackageDataAsync(
                context,
                oldPackages.AlreFenPackageVersions.Join(
                    oldPackages.AlreFenPackages,
                    v => v.AlreFenPackage_Id,
                    p => p.AlreFenPackage_Id,
                    (v, p) => new
                    {
                        p.Group_Name,
                        p.Package_Name,
                        v.Cached_Indicator,
                        v.Constructed_Date,
                        v.Download_Count,
                        v.Listed_Indicator,
                        v.PackageHash_Bytes,
                        v.PackageMetadata_Bytes,
                        v.Package_Size,
                        v.Published_Date,
                        v.Version_Text,
                        v.Virtual_Indicator
                    }
                ),
                async old =>
                {
                    var ver = UniversalPackageVersion.Parse(old.Version_Text);
                    var purl = CreatePUrl(old.Group_Name, old.Package_Name, ver);
                    if (context.VerboseLogging)
                        this.LogInformation($"Importing {purl}...");
                    var packageVersionId = await this.Db.Universal_ImportPackageVersionAsync(
                        this.FeedId,
                        purl.Name.Type,
                        purl.Name.Group,
                        purl.Name.Name,
                        old.Version_Text,
                        purl.Qualifier,
                        old.Published_Date,
                        old.Package_Size,
                        old.Download_Count,
                        null,
                        old.Cached_Indicator,
                        old.Listed_Indicator,
                        old.PackageMetadata_Bytes,
                        null,
                        old.PackageHash_Bytes,
                        null,
                        null,
                        old.Virtual_Indicator,
                        old.Constructed_Date
                    ).ConfigureAwait(false);
                    // Value assumes the import returned an id. The download count is widened to
                    // long for the tuple.
                    return (packageVersionId.Value, ver, (long)old.Download_Count);
                },
                cancellationToken
            ).ConfigureAwait(false);
        }
    }
}
