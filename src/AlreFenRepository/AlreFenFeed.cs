using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.NuGet;
#if AlreFenCore
using Privobex.AlreFen.Plugins;
#else
using Privobex.AlreFen.Extensions.Feeds;
#endif

namespace Privobex.AlreFen.AlreFenRepository
{
    /// <summary>
    /// Represents a AlreFen or BuildMaster feed.
    /// </summary>
    public sealed class AlreFenFeed : FeedBase<AlreFenConnector>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AlreFenFeed"/> class.
        /// </summary>
        /// <param name="feed">The T-SQL entity for the feed whose content is to be wrapped.</param>
        public AlreFenFeed(Privobex.AlreFen.Data.Tables.Feeds feed)
            : base(feed, Enumerable.Empty<AlreFenConnector>())
        {
        }

        /// <summary>
        /// Returns a list of all group names within the specified parent group.
        /// </summary>
        /// <param name="parentGroup">Group name within which to enumerate subgroups, or null to enumerate top
        /// level groups.</param>
        /// <returns>Collection of <see cref="System.String"/> objects representing group names.</returns>
        /// <exception cref="InvalidOperationException">Feed has not been selected.</exception>
        /// <remarks>
        /// <para>
        /// Use <see cref="EnumerateGroups()"/> to provide null in place of a <paramref name="parentGroup"/> argument, which
        /// will return all top-level groups.
        /// </para>
        /// <para>
        /// Passing in group names will return only the direct children of that group. For example, if List() is
        /// called with a parent group name of &quot;TestGroup&quot;, and the package group &quot;TestGroup.SubGroup.TestSubGroup&quot;
        /// existed, &quot;SubGroup&quot; would be the only group returned.
        /// </para>
        /// </remarks>
        public IEnumerable<string> EnumerateGroups(string parentGroup)
        {
            using (var db = new DB.Context())
            {
                if (string.IsNullOrEmpty(parentGroup))
                {
                    return db.AlreFenPackages_GetPackages(FeedId, null)
                        .Where(p => !string.IsNullOrEmpty(p.Group_Name))
                        .Select(p => GetFirstGroup(p.Group_Name))
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .ToList();
                }
                else
                {
                    return db.AlreFenPackages_GetPackages(FeedId, null)
                        .Where(p => !string.IsNullOrEmpty(p.Group_Name))
                        .Select(p => GetFirstGroup(p.Group_Name, parentGroup))
                        .Where(g => g != null)
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .ToList();
                }
            }
        }
        /// <summary>
        /// Returns a list of all top level group names.
        /// </summary>
        /// <returns>Collection of <see cref="System.String"/> objects representing group names.</returns>
        /// <exception cref="InvalidOperationException">Feed has not been selected.</exception>
        public IEnumerable<string> EnumerateGroups() => this.EnumerateGroups(null);

        /// <summary>
        /// Returns all of the packages in the specified group.
        /// </summary>
        /// <param name="parentGroup">The group to list packages from.</param>
        /// <returns>Collection of <see cref="AlreFenPackageInfo"/> objects.</returns>
        /// <exception cref="InvalidOperationException">Feed has not been selected.</exception>
        /// <remarks>
        /// Calling <see cref="EnumeratePackages()"/> is the same as calling this method with a null <paramref name="parentGroup"/>,
        /// which will list top level packages with no group membership.
        /// </remarks>
        public IEnumerable<AlreFenPackageInfo> EnumeratePackages(string parentGroup)
        {
            using (var db = new DB.Context())
            {
                return db.AlreFenPackages_GetPackages(FeedId, parentGroup ?? string.Empty)
                    .Select(p => new AlreFenPackageInfo(p))
                    .ToList();
            }
        }
        /// <summary>
        /// Returns all top level packages, packages without group membership.
        /// </summary>
        /// <returns>Collection of <see cref="AlreFenPackageInfo"/> objects.</returns>
        /// <exception cref="InvalidOperationException">Feed has not been selected.</exception>
        public IEnumerable<AlreFenPackageInfo> EnumeratePackages() => this.EnumeratePackages(null);
        /// <summary>
        /// Returns a collection of the package versions in a specified group.
        /// </summary>
        /// <param name="groupName">Group where the package is located.</param>
        /// <param name="packageName">Package name.</param>
        /// <returns>Collection of <see cref="AlreFenPackageVersionInfo"/> objects.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="packageName"/> is null or empty.</exception>
        /// <exception cref="InvalidOperationException">Feed has not been selected.</exception>
        public IEnumerable<AlreFenPackageVersionInfo> EnumeratePackageVersions(string groupName, string packageName)
        {
            using (var db = new DB.Context())
            {
                return db.AlreFenPackages_GetPackageVersions(FeedId, groupName, packageName, null)
                    .Select(v => new AlreFenPackageVersionInfo(groupName, packageName, v))
                    .ToList();
            }
        }
        /// <summary>
        /// Attempts to return a specific information about a package version using it's specified name and version.
        /// </summary>
        /// <param name="groupName">Group where the package is located.</param>
        /// <param name="packageName">Package name.</param>
        /// <param name="version">Package version.</param>
        /// <returns><see cref="AlreFenPackageVersionInfo"/> object when found; otherwise null.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="packageName"/> and <paramref name="version"/> are 
        /// either null or empty.</exception>
        /// <exception cref="InvalidOperationException">Feed has not been selected.</exception>
        public AlreFenPackageVersionInfo TryGetPackageVersion(string groupName, string packageName, AlreFenPackageVersion version)
        {
            if (string.IsNullOrEmpty(packageName))
                throw new ArgumentNullException(nameof(packageName));

            if (version == null)
                throw new ArgumentNullException(nameof(version));

            var pkg = DB.AlreFenPackages_GetPackageVersions(FeedId, groupName ?? string.Empty, packageName, version.ToString()).FirstOrDefault();
            if (pkg != null)
                return new AlreFenPackageVersionInfo(groupName, packageName, pkg);

            return null;
        }
        /// <summary>
        /// Attempts to return a specific package in a specific group and feed.
        /// </summary>
        /// <param name="groupName">Group where the package is located.</param>
        /// <param name="packageName">Package name.</param>
        /// <returns><see cref="AlreFenPackageInfo"/> object when found; or null.</returns>
        /// <exception cref="InvalidOperationException">Feed has not been selected.</exception>
        public AlreFenPackageInfo TryGetPackage(string groupName, string packageName)
        {
            return EnumeratePackages(groupName).FirstOrDefault(p => string.Equals(p.Name, packageName, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Returns a collection of all packages in the feed, in all support package groups.
        /// </summary>
        /// <returns>Collection of <see cref="AlreFenPackageInfo"/> objects.</returns>
        /// <exception cref="InvalidOperationException">Feed has not been selected.</exception>
        public IEnumerable<AlreFenPackageInfo> EnumerateAllPackages()
        {
            using (var db = new DB.Context())
            {
                return StoredProcs.AlreFenPackages_GetPackages(FeedId, null)
                    .Enumerate()
                    .Select(p => new AlreFenPackageInfo(p))
                    .ToList();
            }
        }

        /// <summary>
        /// Asynchronously installs a package to the feed.
        /// </summary>
        /// <param name="packageStream">Input NuGet package stream.</param>
        /// <returns>The <see cref="Task"/> representing this operation.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="packageStream"/> is null.</exception>
        /// <exception cref="InvalidOperationException">Feed has not been selected.</exception>
        public Task InstallPackageAsync(Stream packageStream)
        {
            if (packageStream == null)
                throw new ArgumentNullException(nameof(packageStream));

            return this.InstallPackageInternalAsync(packageStream, false);
        }
        /// <summary>
        /// Caches package in alrefen database.
        /// </summary>
        /// <param name="packageStream">Input NuGet package stream.</param>
        /// <returns>The <see cref="Task"/> representing this operation.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="packageStream"/> is null.</exception>
        /// <exception cref="InvalidOperationException">Feed has not been selected.</exception>
        public Task CachePackageAsync(Stream packageStream)
        {
            if (packageStream == null)
                throw new ArgumentNullException(nameof(packageStream));

            return this.InstallPackageInternalAsync(packageStream, true);
        }
        /// <summary>
        /// Deletes a package in a feed.
        /// </summary>
        /// <param name="groupName">Group name where the package is located.</param>
        /// <param name="packageName">Name of the package.</param>
        /// <param name="packageVersion">Version of the package.</param>
        /// <exception cref="ArgumentNullException"><paramref name="packageName"/> is null or empty or
        /// <paramref name="packageVersion"/> is null.</exception>
        /// <exception cref="InvalidOperationException">Feed has not been selected.</exception>
        public void DeletePackage(string groupName, string packageName, AlreFenPackageVersion packageVersion)
        {
            if (string.IsNullOrEmpty(packageName))
                throw new ArgumentNullException(nameof(packageName));

            if (packageVersion == null)
                throw new ArgumentNullException(nameof(packageVersion));

            string v = packageVersion.ToString();
            string storagePath = this.StoragePath;
            if (!string.IsNullOrWhiteSpace(groupName))
                storagePath = System.IO.Path.Combine(storagePath, groupName.Replace('/', System.IO.Path.DirectorySeparatorChar));
            storagePath = Path.Combine(
                storagePath,
                packageName,
                string.Format("{0}-{1}.zip", packageName, packageVersion)
            );

            if (!IsWithinStoragePath(this.StoragePath, storagePath))
                throw new ArgumentException("Invalid package group or name.");

            try { System.IO.File.Delete(storagePath); } catch (DirectoryNotFoundException) { }

            StoredProcs.AlreFenPackages_DeletePackage(FeedId, groupName, packageName, v).Execute();
        }

        /// <summary>
        /// Attempts to return the specified feed.
        /// </summary>
        /// <param name="feedId">ID of feed to return.</param>
        /// <returns>The specified feed.</returns>
        /// <exception cref="ArgumentException">Invalid feed ID.</exception>
        public static AlreFenFeed GetFeed(int feedId)
        {
            var feed = StoredProcs.Feeds_GetFeed(feedId, null).Execute();
            if (feed == null)
                throw new ArgumentException("Invalid feed ID.");

            return new AlreFenFeed(feed);
        }
        /// <summary>
        /// Attempts to return the specified feed.
        /// </summary>
        /// <param name="feedName">Name of feed to return.</param>
        /// <returns>The specified feed.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="feedName"/> is null or empty.</exception>
        /// <exception cref="ArgumentException">Invalid feed name.</exception>
        public static AlreFenFeed GetFeed(string feedName)
        {
            if (string.IsNullOrEmpty(feedName))
                throw new ArgumentNullException(nameof(feedName));

            var feed = StoredProcs.Feeds_GetFeed(null, feedName).Execute();
            if (feed == null)
                throw new ArgumentException("Invalid feed name.");

            return new AlreFenFeed(feed);
        }

        private static bool IsWithinStoragePath(string storageRoot, string path)
        {
            string rootFull = Path.GetFullPath(string.IsNullOrEmpty(storageRoot) ? "." : storageRoot);
            if (!rootFull.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                rootFull += Path.DirectorySeparatorChar;

            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(rootFull, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetFirstGroup(string groupName)
        {
            int i = groupName.IndexOf('.');
            if (i < 0) return groupName;

            return groupName.Substring(0, i);
        }
        private static string GetFirstGroup(string groupName, string parentGroupName)
        {
            if (!groupName.StartsWith(parentGroupName, StringComparison.OrdinalIgnoreCase))
                return null;
            else if (groupName.Length <= parentGroupName.Length + 1)
                return null;

            if (groupName[parentGroupName.Length] != '.')
                return null;

            int i = groupName.IndexOf('.', parentGroupName.Length + 1);
            if (i < 0) return groupName.Substring(parentGroupName.Length + 1);

            return groupName.Substring(parentGroupName.Length + 1, i - parentGroupName.Length - 1);
        }

        private async Task InstallPackageInternalAsync(Stream packageStream, bool installToCache)
        {
            AlreFenPackageMetadata metadata = AlreFenPackageMetadata.ReadMetadataFromPackage(packageStream);

            string root = StoragePath;

            if (!Directory.Exists(root))
                Directory.CreateDirectory(root);

            var basePath = root;
            if (!string.IsNullOrWhiteSpace(metadata.Group))
                basePath = Path.Combine(basePath, metadata.Group.Replace('/', Path.DirectorySeparatorChar));

            basePath = Path.Combine(basePath, metadata.Name);

            if (!IsWithinStoragePath(root, basePath))
                throw new FormatException("Invalid package group or name.");

            if (!Directory.Exists(basePath))
                Directory.CreateDirectory(basePath);

            string pkgFile = Path.Combine(
                basePath,
                string.Format("{0}-{1}.zip", metadata.Name, metadata.Version)
                );

            if (!IsWithinStoragePath(root, pkgFile))
                throw new FormatException("Invalid package name or version.");

            byte[] nugetHash;

            using (FileStream fileStream = File.Create(pkgFile))
            {
                packageStream.Position = 0;
                await packageStream.CopyToAsync(fileStream).ConfigureAwait(false);
            }

            using (var sha1 = HashFactory.GetSHA1())
            {
                packageStream.Position = 0;
                nugetHash = sha1.ComputeHash(packageStream);
            }

            using (var db = new DB.Context())
            {
                var latest = db.AlreFenPackages_GetPackageVersions(this.FeedId, metadata.Group, metadata.Name, null)
                    .Select(v => AlreFenPackageVersion.Parse(v.Version_Text))
                    .Concat(new[] { metadata.Version })
                    .Max();

                db.AlreFenPackages_CreateOrUpdatePackage(
                    this.FeedId,
                    metadata.Group,
                    metadata.Name,
                    metadata.Version.ToString(),
                    metadata.GetCompactMetadata(),
                    DateTime.UtcNow,
                    nugetHash,
                    installToCache,
                    packageStream.Length,
                    metadata.Title,
                    metadata.Description,
                    metadata.IconUrl,
                    latest.ToString()
                );
            }
        }
    }
}
