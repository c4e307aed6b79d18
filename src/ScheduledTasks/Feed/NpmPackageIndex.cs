/*
 * Indexes npm packages for one feed in two phases. Each validation reads the package's JSON
 * metadata, stores the rest of it with a hash and the length of the whole stream through a
 * create-or-update call, and adds the scope, name and version to a shared set under a lock.
 * RemoveRemainingAsync then deletes, in one transaction, stored versions published before the
 * cutoff that are not in the set. It also releases the pools and the set, so it must run after
 * every validation.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.IO;
using static Privobex.AlreFen.Data.DB;
using Privobex.AlreFen.Extensibility.PackageStores;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Npm;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.ScheduledTasks.Feed
{
    internal sealed class NpmPackageIndex : PackageIndexBase<NpmFeed>
    {
        private InstancePool<string> groups = new InstancePool<string>();
        private InstancePool<string> names = new InstancePool<string>();
        private InstancePool<string> versions = new InstancePool<string>();
        private readonly object syncLock = new object();
        /// <summary>
        /// Used as a set of the packages validated in this run; RemoveRemainingAsync keeps any
        /// stored version found here.
        /// </summary>
        private Dictionary<ValidatedPackage, ValidatedPackage> validatedPackages = new Dictionary<ValidatedPackage, ValidatedPackage>(); 

        public NpmPackageIndex(NpmFeed feed)
            : base(feed)
        {
        }

        public override async Task<PackageStorePackageId> ValidatePackageWithInfoAsync(Stream packageStream)
        {
            if (packageStream == null)
                throw new ArgumentNullException(nameof(packageStream));

            // Database exceptions reach the caller; any other failure, such as unparsable
            // metadata, is logged and returned as null, which ValidatePackageAsync turns into
            // false.
            try
            {
                var package = await this.ValidateMetadataAsync(packageStream).ConfigureAwait(false);
                this.LogDebug($"Package validated as {package.ToString()}.");

                // The indexer assignment tolerates duplicates. As in the NuGet index, this
                // dictionary is written under a lock.
                lock (this.syncLock)
                {
                    this.validatedPackages[package] = package;
                }

                Interlocked.Increment(ref this.packagesProcessed);

                return new PackageStorePackageId(package.Group, package.Name, package.Version);
            }
            catch (Exception ex) when (!(ex is DbException))
            {
                this.LogError("Package failed validation: " + ex.ToString());
                return null;
            }
        }

        public override async Task RemoveRemainingAsync()
        {
            // After this, Intern would fail on a null pool, so this must run only once all
            // validation has finished.
            this.groups = null;
            this.names = null;
            this.versions = null;

            this.LogInformation("Checking for orphaned package index entries...");

            using (var db = new Context())
            {
                db.BeginTransaction();

                var packagesToDelete = new Queue<ValidatedPackage>();
                // For a StartTime of 12:00 the cutoff is 11:30, so a row published at 11:45 is
                // kept even if it was never validated.
                var cutoff = this.StartTime.AddMinutes(-30);

                foreach (var package in db.NpmFeeds_GetAllPackageVersions(this.Feed.FeedId))
                {
                    // don't delete anything added after we started validating
                    if (package.Published_Date >= cutoff)
                        continue;

                    var id = new ValidatedPackage(package.Scope_Name, package.Package_Name, package.Version_Text);
                    if (!this.validatedPackages.ContainsKey(id))
                        packagesToDelete.Enqueue(id);
                }

                // clear some memory
                this.validatedPackages = null;

                if (packagesToDelete.Count == 0)
                {
                    this.LogDebug("No orphaned package entries found.");
                    return; // ditch the transaction
                }

                this.LogDebug($"Found {packagesToDelete.Count} orphaned package entries.");

                // Deletes start only after the scan and all run in one transaction;
                // CommitTransaction is reached only if every delete completes.
                while (packagesToDelete.Count > 0)
                {
                    var package = packagesToDelete.Dequeue();

                    this.LogDebug($"Removing {package.ToString()} from index...");
                    await db.NpmPackages_DeletePackageAsync(this.Feed.FeedId, package.Name, package.Group ?? string.Empty, package.Version).ConfigureAwait(false);
                }

                db.CommitTransaction();
            }
        }

        private async Task<ValidatedPackage> ValidateMetadataAsync(Stream packageStream)
        {
            var metadata = NpmPackage.ReadMetadata(packageStream);
            var id = NpmPackageId.Parse((string)metadata.Property("name"));
            var version = NpmVersion.Parse((string)metadata.Property("version"));

            // Name and version go to the database as separate arguments, so they are removed from
            // the JSON that is stored.
            metadata.Remove("name");
            metadata.Remove("version");

            byte[] serializedMetadata;
            // Disposing the writers first flushes all JSON text into the MemoryStream, and ToArray
            // still works after that stream is closed.
            using (var ms = new MemoryStream())
            {
                using (var sw = new StreamWriter(ms, PrivobexLib.UTF8Encoding))
                using (var jw = new JsonTextWriter(sw))
                {
                    metadata.WriteTo(jw);
                }

                serializedMetadata = ms.ToArray();
            }

            byte[] hash;
            using (var md5 = HashFactory.GetSHA1())
            {
                // Rewinding lets the hash cover the whole package however far metadata reading
                // moved the stream; this and Length need a seekable stream.
                packageStream.Position = 0;
                hash = md5.ComputeHash(packageStream);
            }

            await new Context(false).NpmPackages_CreateOrUpdatePackageAsync(
                this.Feed.FeedId,
                id.Name,
                id.Scope,
                version.ToString(),
                serializedMetadata,
                PackageHash_Hash: hash,
                PackageHash_Length: packageStream.Length
            ).ConfigureAwait(false);

            // The pools are shared by all calls, so interning takes the same lock that guards
            // validatedPackages.
            lock (this.syncLock)
            {
                return new ValidatedPackage(
                    this.groups.Intern(id.Scope),
                    this.names.Intern(id.Name),
                    this.versions.Intern(version.ToString())
                );
            }
        }

        /// <summary>
        /// Identity of one validated package; equality ignores letter case in all three parts, so a
        /// stored row that differs only in case counts as validated.
        /// </summary>
        private struct ValidatedPackage : IEquatable<ValidatedPackage>
        {
            public ValidatedPackage(string group, string name, string version)
            {
                this.Group = group;
                this.Name = name;
                this.Version = version;
            }

            public string Group { get; }
            public string Name { get; }
            public string Version { get; }

            public bool Equals(ValidatedPackage other)
            {
                return string.Equals(this.Group, other.Group, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(this.Version, other.Version, StringComparison.OrdinalIgnoreCase);
            }

            public override bool Equals(object obj)
            {
                return obj is ValidatedPackage && this.Equals((ValidatedPackage)obj);
            }

            public override int GetHashCode()
            {
                // Null parts hash as an empty string so this never throws, and parts that are
                // equal ignoring case give equal hashes.
                return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Group ?? "")
                    ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name ?? "")
                    ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.Version ?? "");
            }

            public override string ToString()
            {
                // For example, scope "ui", name "button" and version "1.0.0" print as "ui/button
                // 1.0.0"; with no scope the result is "button 1.0.0".
                return string.IsNullOrEmpty(this.Group) ? $"{this.Name} {this.Version}" : $"{this.Group}/{this.Name} {this.Version}";
            }
        }
    }
}
