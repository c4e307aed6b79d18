/*
 * Imports package files from a local directory into the feed chosen by FeedId. Feeds implementing
 * ISpecializedDropPathFeed receive the whole directory and handle it themselves. Other feeds
 * implementing IDropPathFeed go through ImportStandardFeedAsync, which lists the files, installs
 * those with a recognized package extension one by one, and can delete the ones installed. A feed
 * implementing neither interface is left untouched, and a missing import directory only logs a
 * warning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.Extensibility;
using Privobex.IO;
using Privobex.AlreFen.Feeds;
using Privobex.Serialization;

namespace Privobex.AlreFen.Executions
{
    public sealed class ImportFromPathExecuion : ManualExecution
    {
        [Persistent]
        public int FeedId { get; set; }
        [Persistent]
        public bool Overwrite { get; set; }
        [Persistent]
        public bool DeleteFiles { get; set; }
        [Persistent]
        public bool EnumerateSubDirectories { get; set; }
        [Persistent]
        public string ImportPath { get; set; }

        public override async Task ExecuteAsync(IManualExecutionContext context)
        {
            var log = context.Log;

            var feed = Feed.GetFeed(this.FeedId);
            if (feed == null)
            {
                log.LogError($"Feed (id={this.FeedId}) not found.");
                return;
            }

            feed.SetLogger(log);
            if (!Directory.Exists(this.ImportPath))
            {
                feed.LogWarning($"Import path {this.ImportPath} does not exist.");
                return;
            }

            await ExtensionsManager.WaitForInitializationAsync().ConfigureAwait(false);

            // The specialized path is not given EnumerateSubDirectories, so any recursion is up to
            // that feed.
            if (feed is ISpecializedDropPathFeed specializedFeed)
            {
                await specializedFeed.ImportItemsAsync(this.ImportPath, this.DeleteFiles, this.Overwrite, context.CancellationToken);
            }
            else if(feed is IDropPathFeed dropPathFeed)
            {
                await ImportStandardFeedAsync(feed, this.ImportPath, this.DeleteFiles, this.Overwrite, this.EnumerateSubDirectories, dropPathFeed);
            }
        }

        private static async Task ImportStandardFeedAsync(
            Feed feed,
            string importPath, 
            bool deleteFiles,
            bool allowOverwrite, 
            bool enumerateSubDirectories,
            IDropPathFeed dropPathFeed
        )
        {
            var filesProcessed = new List<string>();
            bool first = true;
            feed.LogDebug("Scanning for packages in " + importPath + "...");
            if (Directory.Exists(importPath))
            {
                // The feed may reorder the listing through SortBeforeImport before any install
                // happens. Nested folders are included only when enumerateSubDirectories is set.
                var filesToInstall = dropPathFeed.SortBeforeImport(Directory.EnumerateFiles(importPath, "*.*", enumerateSubDirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)).ToList();
                feed.LogDebug($"Importing {filesToInstall.Count} files from the drop path...");
                foreach (var fileName in filesToInstall)
                {
                    // Extension matching is case-insensitive, so "A.PKG" matches an extension
                    // ".pkg". Files with no matching extension are ignored without a log entry.
                    if (dropPathFeed.PackageFileExtensions.Any(e => fileName.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
                    {
                        // "first" becomes false once any package file is seen, which enables the
                        // deletion and summary block at the end.
                        if (first)
                        {
                            first = false;
                        }

                        feed.LogDebug("Found " + fileName);
                        try
                        {
                            // The file is opened read-only while letting others read or delete it,
                            // with a 4096-byte buffer and asynchronous I/O.
                            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, 
                                                               FileShare.Read | FileShare.Delete, 
                                                               4096, true))
                            {
                                // Only the file name, not its directory, is passed to the feed.
                                await dropPathFeed.InstallPackageAsync(PathEx.GetFileName(fileName), stream, allowOverwrite ? InstallPackageOptions.OverwriteExisting : InstallPackageOptions.DoNotOverwrite).ConfigureAwait(false);
                            }

                            feed.LogDebug("Package added.");
                            // Only files that installed without an exception are recorded, so
                            // failed or already present packages stay on disk even when
                            // deleteFiles is set.
                            filesProcessed.Add(fileName);
                        }
                        catch (PackageAlreadyExistsException ex)
                        {
                            feed.LogWarning($"The package {ex.PackageId}.{ex.PackageVersion} already exists and will not be installed because the current configuration does not support overwriting packages.");
                        }
                        catch (Exception ex)
                        {
                            // Any other failure is logged and the loop moves on to the next file.
                            feed.LogWarning("Error installing package: " + ex.Message);
                        }
                    }
                }
            }
            else
            {
                feed.LogWarning("Drop path " + importPath + " does not exist.");
            }

            if (!first)
            {
                if (deleteFiles)
                {
                    feed.LogDebug("Deleting files...");
                    foreach (string file in filesProcessed)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            // A failed delete is logged with the full exception text and does not
                            // stop the remaining deletions.
                            feed.LogWarning("Error deleting imported package " + file + " from bulk import path.", ex.ToString());
                        }
                    }
                }

                // The count covers installed packages only, not every matching file found.
                feed.LogDebug($"Indexed {filesProcessed.Count} packages in {feed.FeedName} feed.");
            }
        }
    }
}
