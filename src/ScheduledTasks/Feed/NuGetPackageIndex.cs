/*
 * Indexes NuGet packages for one feed. Each validation call has the feed check the package,
 * records its id and version in a shared set under a lock, and raises PackageProcessed.
 * RemoveRemainingAsync then deletes, in one transaction, stored versions published before the
 * cutoff that were never recorded.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using static Privobex.AlreFen.Data.DB;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Extensibility.PackageStores;
using Privobex.AlreFen.Feeds.NuGet;

namespace Privobex.AlreFen.ScheduledTasks.Feed
{
    internal sealed class NuGetPackageIndex : PackageIndexBase<NuGetFeed>
    {
        /// <summary>
        /// Maps each package id to the first string instance seen for it, so every record of the
        /// same id shares that string; the default comparer here is case-sensitive.
        /// </summary>
        private Dictionary<string, string> packageIds = new Dictionary<string, string>();
        private HashSet<NuGetPackageImport> validatedPackages = new HashSet<NuGetPackageImport>();

        public NuGetPackageIndex(NuGetFeed feed)
            : base(feed)
        {
        }

        public override async Task<PackageStorePackageId> ValidatePackageWithInfoAsync(Stream packageStream)
        {
            if (packageStream == null)
                throw new ArgumentNullException(nameof(packageStream));

            try
            {
                var package = await this.Feed.ValidatePackageAsync(packageStream, false).ConfigureAwait(false);
                this.LogDebug($"Package validated as {package.Id} {package.Version}.");

                // The id map, the set, the counter and the event are all handled inside this lock,
                // so PackageProcessed handlers run while it is held.
                lock (this.packageIds)
                {
                    var id = this.packageIds.GetValueOrDefault(package.Id);
                    if (id == null)
                    {
                        id = package.Id;
                        this.packageIds.Add(id, id);
                    }

                    var version = package.Version;
                    this.validatedPackages.Add(new NuGetPackageImport(id, version, null));
                    Interlocked.Increment(ref this.packagesProcessed);
                    this.OnPackageProcessed(new PackageProcessedEventArgs(id, version));
                }

                // NuGet ids carry no group, so the group is null.
                return new PackageStorePackageId(null, package.Id, package.Version.ToString());
            }
            catch (Exception ex) when (!(ex is DbException))
            {
                this.LogError("Package failed validation: " + ex.ToString());
                return null;
            }
        }

        public override async Task RemoveRemainingAsync()
        {
            this.LogInformation("Checking for orphaned package index entries...");

            using (var db = new Context())
            {
                db.BeginTransaction();

                var packagesToDelete = new Queue<NuGetPackageImport>();
                // With a StartTime of 09:00 the cutoff is 08:30, and rows published at 08:30 or
                // later are skipped.
                var cutoff = this.StartTime.AddMinutes(-30);

                foreach (var package in db.NuGetPackages_GetPackages(this.Feed.FeedId, null))
                {
                    // don't delete anything added after we started validating
                    if (package.Published_Date >= cutoff)
                        continue;

                    // The stored row is rebuilt with the same null third argument used when
                    // recording validated packages, so Contains compares like with like.
                    var id = new NuGetPackageImport(package.Package_Id, NuGetVersion.Parse(package.Version_Text), null);
                    if (!this.validatedPackages.Contains(id))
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

                // Deletes start only after the scan, and CommitTransaction is reached only after
                // every delete completes.
                while (packagesToDelete.Count > 0)
                {
                    var package = packagesToDelete.Dequeue();

                    this.LogDebug($"Removing {package.ToString()} from index...");
                    await db.NuGetPackages_DeletePackageAsync(this.Feed.FeedId, package.Id, package.Version.ToString()).ConfigureAwait(false);
                }

                db.CommitTransaction();
            }
        }
    }
}
