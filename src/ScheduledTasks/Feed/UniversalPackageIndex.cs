/*
 * Indexes universal packages for one feed. Each successful validation records the version under a
 * key made from group and name, in a case-insensitive map of version sets guarded by a lock, then
 * bumps the count and raises PackageProcessed. RemoveRemainingAsync maps each stored package row's
 * numeric id to that same key and walks every stored version. In one transaction it deletes those
 * published before the cutoff whose key or version was never recorded.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.Diagnostics;
using static Privobex.AlreFen.Data.DB;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Extensibility.PackageStores;
using Privobex.AlreFen.Feeds.Universal;

namespace Privobex.AlreFen.ScheduledTasks.Feed
{
    internal sealed class UniversalPackageIndex : PackageIndexBase<UniversalFeed>
    {
        /// <summary>
        /// The key is group:name, or just the name when there is no group; each set holds version
        /// strings, and both comparisons ignore case.
        /// </summary>
        private Dictionary<string, HashSet<string>> validatedPackages = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        public UniversalPackageIndex(UniversalFeed feed)
            : base(feed)
        {
        }

        public override async Task<PackageStorePackageId> ValidatePackageWithInfoAsync(Stream packageStream)
        {
            if (packageStream == null)
                throw new ArgumentNullException(nameof(packageStream));

            try
            {
                var package = await this.Feed.ValidatePackageAsync(packageStream).ConfigureAwait(false);
                // The feed may report a package as invalid by returning null; that is passed on as
                // a failed validation without logging an error.
                if (package == null)
                    return null;

                var id = GetId(package.Group, package.Name);
                this.LogDebug($"Package validated as {id}:{package.Version}.");

                // This dictionary and its sets are mutated under this lock, because validation
                // calls may run concurrently.
                lock (this.validatedPackages)
                {
                    var versions = this.validatedPackages.GetValueOrDefault(id);
                    if (versions == null)
                    {
                        versions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        this.validatedPackages.Add(id, versions);
                    }

                    versions.Add(package.Version.ToString());
                }

                Interlocked.Increment(ref this.packagesProcessed);
                this.OnPackageProcessed(new PackageProcessedEventArgs(id, package.Version));

                return new PackageStorePackageId(package.Group, package.Name, package.Version.ToString());
            }
            catch (Exception ex) when (!(ex is DbException))
            {
                this.LogError("Package failed validation: " + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Builds the key shared by validation and removal: group "tools" and name "app" give
        /// "tools:app", while an empty or null group gives "app".
        /// </summary>
        private static string GetId(string group, string name)
        {
            if (string.IsNullOrEmpty(group))
                return name;

            return $"{group}:{name}";
        }

        public override async Task RemoveRemainingAsync()
        {
            this.LogInformation("Checking for orphaned package index entries...");

            using (var db = new Context())
            {
                db.BeginTransaction();

                // Maps each package row id to its key, so each version row below can find the key
                // of its package.
                var addedPackages = new SortedList<int, string>();
                foreach (var package in db.AlreFenPackages_GetPackages(this.Feed.FeedId, null, null))
                    addedPackages[package.AlreFenPackage_Id] = GetId(package.Group_Name, package.Package_Name);

                var packagesToDelete = new Queue<DeletedPackage>();
                var cutoff = this.StartTime.AddMinutes(-30);

                foreach (var package in db.AlreFenPackages_GetPackageVersions(this.Feed.FeedId, null, null, null))
                {
                    // don't delete anything added after we started validating
                    if (package.Published_Date >= cutoff)
                        continue;

                    // A key with no recorded set means no version of that package was validated,
                    // so each of its versions before the cutoff is deleted; otherwise only
                    // versions missing from its set are deleted.
                    var id = addedPackages[package.AlreFenPackage_Id];
                    var versions = this.validatedPackages.GetValueOrDefault(id);
                    if (versions == null)
                    {
                        packagesToDelete.Enqueue(new DeletedPackage(id, package.Version_Text));
                    }
                    else if (!versions.Contains(package.Version_Text))
                    {
                        packagesToDelete.Enqueue(new DeletedPackage(id, package.Version_Text));
                    }
                }

                // clear some memory
                this.validatedPackages = null;
                addedPackages = null;

                if (packagesToDelete.Count == 0)
                {
                    this.LogDebug("No orphaned package entries found.");
                    return; // ditch the transaction
                }

                this.LogDebug($"Found {packagesToDelete.Count} orphaned package entries.");

                // Deletes start only after both scans and run within the one transaction; the
                // group is passed as an empty string when the key has no colon.
                while (packagesToDelete.Count > 0)
                {
                    var package = packagesToDelete.Dequeue();

                    this.LogDebug($"Removing {package.ToString()} from index...");
                    await db.AlreFenPackages_DeletePackageAsync(this.Feed.FeedId, package.Group, package.Name, package.Version, null).ConfigureAwait(false);
                }

                db.CommitTransaction();
            }
        }

        /// <summary>
        /// Holds the key and version of a stored version to remove, and splits the key back into
        /// group and name at its first colon.
        /// </summary>
        private sealed class DeletedPackage
        {
            private readonly string id;

            public DeletedPackage(string id, string version)
            {
                this.id = id;
                this.Version = version;
            }

            public string Group
            {
                get
                {
                    var separator = this.id.IndexOf(':');
                    // For "tools:app" this gives "tools"; for "app" it gives an empty string.
                    return separator < 0 ? "" : this.id.Substring(0, separator);
                }
            }
            public string Name
            {
                get
                {
                    var separator = this.id.IndexOf(':');
                    // For "tools:app" this gives "app"; with no colon the whole key is the name.
                    return separator < 0 ? this.id : this.id.Substring(separator + 1);
                }
            }
            public string Version { get; }

            public override string ToString()
            {
                return this.id + this.Version;
            }
        }
    }
}
