/*
 * Keeps an npm feed as tarballs in a per-feed folder on disk and as rows reached through stored
 * procedures, with optional upstream registry connectors. InstallPackage, CachePackage and
 * PullPackage all end in InstallPackageInternal. That method reads the tarball's metadata, writes
 * package.tgz under F{feedId}/name/version, hashes it, records the row and moves the "latest" tag
 * to that version. Lookups check local rows first and then each connector's registry metadata,
 * ignoring any connector that fails. Enumeration merges local and connector rows and keeps the
 * highest version of each name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Domains;
using Privobex.AlreFen.Data.StoredProcedures;
using Privobex.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Privobex.AlreFen.Data.Tables;
using Privobex.Data;

namespace Privobex.AlreFen.Npm
{
    /// <summary>
    /// The connector set is held by the base class; each connector keeps a back-reference to this
    /// feed.
    /// </summary>
    public sealed class NpmFeed : FeedBase<NpmConnector>
    {
        /// <summary>
        /// A null connector list is treated as empty. The feed type is checked only after the base
        /// constructor has run, so a non-npm feed still throws but no instance escapes.
        /// </summary>
        public NpmFeed(Feeds feed, IEnumerable<NpmFeedConnectors_Extended> connectors)
            : base(
                feed,
                (connectors ?? Enumerable.Empty<NpmFeedConnectors_Extended>()).Select(c => new NpmConnector(c))
            )
        {
            if (feed.FeedType_Code != FeedTypes.Npm)
                throw new ArgumentException("Feed must be an npm feed.");

            // This runs after base construction has filled Connectors; each connector is pointed
            // back at this feed.
            foreach (var c in this.Connectors)
                c.Feed = this;
        }

        /// <summary>
        /// Loads the feed row and its connectors in one stored procedure call. This overload passes
        /// the ID with a null name, and the name overload does the reverse. Either one throws
        /// ArgumentException when no feed row comes back.
        /// </summary>
        public static NpmFeed GetFeed(int feedId)
        {
            var results = StoredProcs.Feeds_GetNpmFeed(feedId, null).Execute();
            var f = results.Feeds.FirstOrDefault();
            if (f == null)
                throw new ArgumentException("Invalid feed ID.");

            return new NpmFeed(f, results.NpmFeedConnectors_Extended);
        }
        public static NpmFeed GetFeed(string feedName)
        {
            if (string.IsNullOrEmpty(feedName))
                throw new ArgumentNullException("feedName");

            var results = StoredProcs.Feeds_GetNpmFeed(null, feedName).Execute();
            var f = results.Feeds.FirstOrDefault();
            if (f == null)
                throw new ArgumentException("Invalid feed name.");

            return new NpmFeed(f, results.NpmFeedConnectors_Extended);
        }

        /// <summary>
        /// InstallPackage and CachePackage differ only in the flag handed to
        /// InstallPackageInternal, which is written to the database as a Y/N indicator.
        /// </summary>
        public void InstallPackage(Stream packageStream)
        {
            if (packageStream == null)
                throw new ArgumentNullException("packageStream");

            this.InstallPackageInternal(packageStream, false);
        }

        public void CachePackage(Stream packageStream)
        {
            if (packageStream == null)
                throw new ArgumentNullException("packageStream");

            this.InstallPackageInternal(packageStream, true);
        }
        /// <summary>
        /// When a registry URL is given, this downloads metadata for that exact version and follows
        /// its dist.tarball URL. It buffers the response and installs it as a regular, non-cached
        /// package.
        /// </summary>
        public void PullPackage(string packageName, NpmVersion packageVersion, string registryUrl)
        {
            if (string.IsNullOrEmpty(packageName))
                throw new ArgumentNullException("packageName");

            if (packageVersion == null)
                throw new ArgumentNullException("packageVersion");

            if (string.IsNullOrEmpty(registryUrl))
            {
                // With no registry given, each connector is tried in order and the first one that
                // succeeds wins. If no connector succeeds, an exception carrying the last failure
                // is thrown.
                Exception lastError = null;
                foreach (var c in this.Connectors)
                {
                    try
                    {
                        // The recursive call always passes a non-empty connector URL, so it takes
                        // the download path below instead of looping again. With no connectors at
                        // all, lastError stays null and the exception has no inner exception.
                        this.PullPackage(packageName, packageVersion, c.RegistryUrl);
                        return;
                    }
                    catch (Exception ex)
                    {
                        lastError = ex;
                    }
                }

                throw new InvalidOperationException("Package could not be pulled from any connector.", lastError);
            }

            var metadata = NpmRegistryClient.DownloadPackageMetadata(registryUrl, packageName, packageVersion);

            // A missing dist property and a dist value that isn't an object both give the same
            // error.
            var dist = metadata.Property("dist");
            if (dist == null)
                throw new InvalidDataException("Package has no dist property.");

            var distObj = dist.Value as JObject;
            if (distObj == null)
                throw new InvalidDataException("Package has no dist property.");

            var tarballUrl = (string)distObj["tarball"];
            if (string.IsNullOrEmpty(tarballUrl))
                throw new InvalidDataException("Package has no dist.tarball property.");

            var request = (HttpWebRequest)WebRequest.Create(tarballUrl);
            request.UserAgent = "alrefen/" + typeof(AlreFenConfig).Assembly.GetName().Version.ToString();
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var responseStream = response.GetResponseStream())
            using (var tempStream = TemporaryStream.Create(response.ContentLength))
            {
                responseStream.CopyTo(tempStream);
                // Rewinds so the install reads the tarball from its first byte;
                // InstallPackageInternal seeks the stream again itself.
                tempStream.Position = 0;

                this.InstallPackage(tempStream);
            }
        }

        /// <summary>
        /// The folder path is built from the name and version and must resolve inside the feed
        /// folder. A name such as "../x" that escapes is rejected before anything is deleted.
        /// </summary>
        public void DeletePackage(string packageName, NpmVersion packageVersion)
        {
            if (string.IsNullOrEmpty(packageName))
                throw new ArgumentNullException("packageName");

            if (packageVersion == null)
                throw new ArgumentNullException("packageVersion");

            var versionString = packageVersion.ToString();
            var feedFolder = Path.Combine(AlreFenConfig.NpmPackagesLibrary, "F" + this.FeedId);
            var packagePath = Path.Combine(feedFolder, packageName, versionString);
            if (!IsInsideFolder(feedFolder, packagePath))
                throw new ArgumentException("Invalid package name.", "packageName");

            try
            {
                // Deletes recursively. A folder that is already missing is ignored, so the
                // database row is still removed.
                Directory.Delete(packagePath, true);
            }
            catch (DirectoryNotFoundException)
            {
            }

            StoredProcs.NpmPackages_DeletePackage(this.FeedId, packageName, versionString).Execute();
        }

        /// <summary>
        /// Local rows come first: each stored version text is parsed and compared with == against
        /// the requested version. Failing that, each connector whose filters include the name is
        /// queried in order, and the first one with that version wins. Any connector error, such as
        /// a network failure, a missing versions or time property, or a failed cast, is swallowed
        /// and the next connector is tried. Returns null when nothing matches.
        /// </summary>
        public NpmPackage TryGetPackage(string packageName, NpmVersion packageVersion)
        {
            if (string.IsNullOrEmpty(packageName))
                throw new ArgumentNullException("packageName");

            if (packageVersion == null)
                throw new ArgumentNullException("packageVersion");

            var results = StoredProcs.NpmPackages_GetPackage(this.FeedId, packageName).Execute();
            var package = results.NpmPackages.FirstOrDefault();
            if (package != null)
            {
                var version = results.NpmPackageVersions.FirstOrDefault(p => NpmVersion.TryParse(p.Version_Text) == packageVersion);
                if (version != null)
                    return new NpmPackage(version, package);
            }

            foreach (var c in this.Connectors)
            {
                if (c.IsPackageIncluded(packageName))
                {
                    try
                    {
                        var m = NpmRegistryClient.DownloadPackageMetadata(c.RegistryUrl, packageName);
                        var versions = (JObject)m.Property("versions").Value;
                        var packageMetadata = versions.Properties().Where(p => NpmVersion.TryParse(p.Name) == packageVersion).Select(p => (JObject)p.Value).FirstOrDefault();
                        if (packageMetadata != null)
                        {
                            var times = (JObject)m.Property("time").Value;
                            // First() throws when the time object has no entry for this version,
                            // and the catch then moves on to the next connector.
                            var publishTime = times.Properties().Where(p => NpmVersion.TryParse(p.Name) == packageVersion).Select(p => (DateTime)p.Value).First();
                            return new NpmPackage(packageMetadata, publishTime);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Collects all local versions and, when includeConnectors is set, all connector versions
        /// into a HashSet, so duplicates are dropped by NpmPackage's equality. Returns null when
        /// the set ends up empty.
        /// </summary>
        public NpmPackageMetadata TryGetPackage(string packageName, bool includeConnectors)
        {
            if (string.IsNullOrEmpty(packageName))
                throw new ArgumentNullException("packageName");

            var packages = new HashSet<NpmPackage>();

            var results = StoredProcs.NpmPackages_GetPackage(this.FeedId, packageName).Execute();
            var package = results.NpmPackages.FirstOrDefault();
            if (package != null)
            {
                foreach (var version in results.NpmPackageVersions)
                    packages.Add(new NpmPackage(version, package));
            }

            if (includeConnectors)
            {
                foreach (var c in this.Connectors)
                {
                    if (c.IsPackageIncluded(packageName))
                    {
                        try
                        {
                            var m = NpmRegistryClient.DownloadPackageMetadata(c.RegistryUrl, packageName);
                            var versions = (JObject)m.Property("versions").Value;
                            // Keys that don't parse as versions are dropped, as are values that
                            // aren't objects.
                            var packageMetadata = versions.Properties().Select(p => new { Version = NpmVersion.TryParse(p.Name), Value = p.Value as JObject }).Where(p => p.Version != null && p.Value != null);
                            if (packageMetadata != null)
                            {
                                var times = (JObject)m.Property("time").Value;
                                // Time keys that don't parse as versions, or whose value gives no
                                // date, are dropped.
                                var publishTimes = times.Properties().Select(p => new { Version = NpmVersion.TryParse(p.Name), Value = (DateTime?)(JToken)p }).Where(p => p.Version != null && p.Value != null);
                                var readme = (string)m.Property("readme");

                                // The join keeps only versions that have both a metadata object
                                // and a publish time.
                                var connectorPackages = packageMetadata.Join(publishTimes, v => v.Version, t => t.Version, (v, t) => new NpmPackage(v.Value, t.Value.Value));
                                foreach (var connectorPackage in connectorPackages)
                                {
                                    // The package-level readme is copied into each version that
                                    // lacks its own readme property.
                                    if (!string.IsNullOrEmpty(readme) && connectorPackage.Metadata.Property("readme") == null)
                                        connectorPackage.Metadata["readme"] = readme;

                                    packages.Add(connectorPackage);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }

            if (packages.Count == 0)
                return null;

            return new NpmPackageMetadata(packages, null);
        }

        /// <summary>
        /// Local rows are filtered by a case-insensitive substring of the name; each connector is
        /// then queried with its allow and deny filters turned into LIKE patterns.
        /// </summary>
        public IEnumerable<NpmPackage> EnumerateLatestVersions(string searchTerm, DateTime? since, int? maxResults)
        {
            // start with local packages
            var packages = StoredProcs.NpmFeeds_GetLatestPackageVersions(this.FeedId, since)
                .Enumerate()
                .Where(p => string.IsNullOrWhiteSpace(searchTerm) || p.Package_Name.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(p => new NpmPackage(p))
                .ToHashSet();

            foreach (var connector in this.Connectors)
            {
                var allows = connector.AllowFilters;
                // The search term is added as an extra allow pattern matching any name that
                // contains it; because that can widen existing allow filters, names are also
                // checked against the term below.
                if (!string.IsNullOrWhiteSpace(searchTerm))
                    allows = allows.Union(new[] { "*" + searchTerm + "*" });

                // Without a search term, maxResults limits each connector query separately; the
                // overall limit is applied again after the merge.
                var connectedPackages = StoredProcs.NpmConnectors_GetPackages(connector.NpmConnectorId, GetFilterCsv(allows), GetFilterCsv(connector.DenyFilters), since, string.IsNullOrWhiteSpace(searchTerm) ? maxResults : null).Enumerate();

                foreach (var p in connectedPackages)
                {
                    var np = new NpmPackage(p);
                    if (string.IsNullOrWhiteSpace(searchTerm) || np.Name.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                        packages.Add(np);
                }
            }

            // Names are grouped case-insensitively, and the higher version is kept (on a tie, the
            // earlier one). Example: local "foo" 1.0.0 and connector "Foo" 1.2.0 give one entry,
            // 1.2.0. Local packages come first, newest published first, and then the overall cap
            // is applied.
            return packages
                .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .Select(p => p.Aggregate((v1, v2) => v1.Version >= v2.Version ? v1 : v2))
                .OrderByDescending(p => p.IsLocal)
                .ThenByDescending(p => p.Published)
                .Take(maxResults ?? int.MaxValue);
        }
        /// <summary>
        /// These overloads pass null for whatever they omit, so there is no date filter and no
        /// result cap.
        /// </summary>
        public IEnumerable<NpmPackage> EnumerateLatestVersions(string searchTerm, DateTime? since) => this.EnumerateLatestVersions(searchTerm, since, null);
        public IEnumerable<NpmPackage> EnumerateLatestVersions(string searchTerm) => this.EnumerateLatestVersions(searchTerm, null, null);
        public IEnumerable<NpmPackage> EnumerateLatestVersions() => this.EnumerateLatestVersions(null, null, null);

        /// <summary>
        /// Re-reads a tarball that is already on disk and records its metadata, SHA-1 and length.
        /// It does not copy the file or change tags. It passes null where InstallPackageInternal
        /// passes the publish time and the cache flag. FileShare.Delete lets the file be deleted
        /// while it is open here.
        /// </summary>
        internal void ValidateMetadata(string packageFileName)
        {
            using (var stream = new FileStream(packageFileName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete))
            {
                var metadata = NpmPackage.ReadMetadata(stream);

                var packageName = (string)metadata.Property("name");
                var packageVersion = NpmVersion.Parse((string)metadata.Property("version"));

                // Name and version are passed to the procedure separately. The remaining metadata
                // is serialized as UTF-8 without a byte order mark.
                metadata.Remove("name");
                metadata.Remove("version");

                byte[] metadataBytes;
                using (var metadataStream = new MemoryStream())
                {
                    // The writers are disposed before ToArray so the buffered JSON has been
                    // flushed into the memory stream; ToArray still works after the stream is
                    // closed.
                    using (var textStream = new StreamWriter(metadataStream, new UTF8Encoding(false)))
                    using (var writer = new JsonTextWriter(textStream))
                        metadata.WriteTo(writer);

                    metadataBytes = metadataStream.ToArray();
                }

                byte[] hash;
                using (var sha1 = HashFactory.GetSHA1())
                {
                    // Rewinds because ReadMetadata has already advanced the stream; the hash must
                    // cover the whole file.
                    stream.Position = 0;
                    hash = sha1.ComputeHash(stream);
                }

                StoredProcs.NpmPackages_CreateOrUpdatePackage(
                    this.FeedId,
                    packageName,
                    packageVersion.ToString(),
                    metadataBytes,
                    null,
                    null,
                    hash,
                    null,
                    stream.Length
                    ).Execute();
            }
        }

        /// <summary>
        /// Turns glob wildcards into SQL LIKE wildcards and joins them with commas. For example,
        /// "react-*" and "a?b" become "react-%,a_b".
        /// </summary>
        private static string GetFilterCsv(IEnumerable<string> filters)
        {
            return string.Join(",", filters.Select(f => f.Replace('*', '%').Replace('?', '_')));
        }
        /// <summary>
        /// Both paths are normalized with GetFullPath, and the base gets exactly one trailing
        /// separator so that "F1" does not match a sibling "F12". Example: base …/F1 and path
        /// …/F1/../F12/x resolve to …/F12/x, which does not start with "…/F1/", so the result is
        /// false. The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            var fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// The stream is read three times: once for metadata, once to copy and once to hash. It
        /// must therefore be seekable.
        /// </summary>
        private void InstallPackageInternal(Stream packageStream, bool installToCache)
        {
            var metadata = NpmPackage.ReadMetadata(packageStream);

            var packageName = (string)metadata.Property("name");
            var packageVersion = NpmVersion.Parse((string)metadata.Property("version"));

            // Name and version are stored in their own columns, so they are removed before the
            // rest of the metadata is serialized.
            metadata.Remove("name");
            metadata.Remove("version");

            byte[] metadataBytes;
            using (var metadataStream = new MemoryStream())
            {
                using (var textStream = new StreamWriter(metadataStream, new UTF8Encoding(false)))
                using (var writer = new JsonTextWriter(textStream))
                    metadata.WriteTo(writer);

                metadataBytes = metadataStream.ToArray();
            }

            var feedFolder = Path.Combine(AlreFenConfig.NpmPackagesLibrary, "F" + this.FeedId);
            Directory.CreateDirectory(feedFolder);

            // Files are stored at F{feedId}/{name}/{version}/package.tgz. The check below runs
            // before any package folder is created.
            var packageFolder = Path.Combine(feedFolder, packageName, packageVersion.ToString());
            if (!IsInsideFolder(feedFolder, packageFolder))
                throw new InvalidDataException("Invalid package name.");

            Directory.CreateDirectory(packageFolder);

            var outputFile = Path.Combine(packageFolder, "package.tgz");

            // File.Create overwrites any existing tarball for the same name and version.
            using (var output = File.Create(outputFile))
            {
                // Rewinds because ReadMetadata has consumed part of the stream.
                packageStream.Position = 0;
                packageStream.CopyTo(output);
            }

            byte[] hash;
            using (var sha1 = HashFactory.GetSHA1())
            {
                packageStream.Position = 0;
                hash = sha1.ComputeHash(packageStream);
            }

            // The publish time is the current UTC time, and the cache flag is converted through
            // YNIndicator to its string form.
            StoredProcs.NpmPackages_CreateOrUpdatePackage(
                this.FeedId,
                packageName,
                packageVersion.ToString(),
                metadataBytes,
                DateTime.UtcNow,
                null,
                hash,
                (string)(YNIndicator)installToCache,
                packageStream.Length
            ).Execute();

            // Every install, cached or not and whatever the version, moves the "latest" tag to the
            // version just installed.
            StoredProcs.NpmFeeds_SetTagVersion(this.FeedId, packageName, "latest", packageVersion.ToString()).Execute();
        }
    }
}
