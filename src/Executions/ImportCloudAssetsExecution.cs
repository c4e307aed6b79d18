/*
 * Copies every file under a source file system into an asset feed, mirroring its directory tree
 * beneath TargetRoot. ExecuteAsync first sums the source's total size. A recursive local function
 * then walks each directory: it creates the matching feed directory, imports the files and then
 * recurses into the subfolders. The private counters are updated during the walk and by the copy
 * callback, and GetProgress reads them to report file and overall percentages. The source is
 * disposed when the import ends, whether or not it succeeded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility.FileSystems;
using Privobex.IO;
using Privobex.AlreFen.Feeds.Assets;
using Privobex.Serialization;

namespace Privobex.AlreFen.Executions
{
    public sealed class ImportCloudAssetsExecution : ManualExecution
    {
        private string currentFile;
        private long currentCopied;
        private long currentLength;

        private long totalCopiedSize;
        private long totalSize;

        [Persistent]
        public int FeedId { get; set; }
        [Persistent]
        public FileSystem Source { get; set; }
        [Persistent]
        public string TargetRoot { get; set; }
        [Persistent]
        public bool Overwrite { get; set; }

        public override ActiveExecutionStatus GetProgress()
        {
            // Both percentages truncate toward zero. With 25 of 100 bytes copied the file shows
            // 25. With 300 finished bytes plus those 25 out of 1000, the overall value is 32. A
            // zero total leaves the overall value null.
            if (!string.IsNullOrEmpty(this.currentFile))
                return new ActiveExecutionStatus(new OperationStatus("Importing items...", null, (int?)null, Enumerable.Empty<OperationStatus>(), new StatementProgress((int?)(((double)this.currentCopied / this.currentLength) * 100), this.currentFile + " (" + AH.FormatSize(this.currentLength - this.currentCopied) + " remaining)")), this.totalSize > 0 ? ((int?)(((double)(this.totalCopiedSize + this.currentCopied) / this.totalSize) * 100)) : null);
            else
                return base.GetProgress();
        }
        public override async Task ExecuteAsync(IManualExecutionContext context)
        {
            using (var feed = AssetFeed.GetAssetFeed(this.FeedId))
            {
                if (feed == null)
                {
                    context.Log.LogError($"Asset feed (ID={this.FeedId}) not found.");
                    return;
                }

                if (this.Source == null)
                {
                    context.Log.LogError("Missing required argument \"Source\".");
                    return;
                }

                var source = this.Source;
                int filesImported;

                try
                {
                    filesImported = 0;
                    context.Log.LogInformation("Calculating amount of data to transfer...");
                    // A null size from the source becomes 0, which makes GetProgress omit the
                    // overall percentage.
                    this.totalSize = await source.GetDirectoryContentSizeAsync(string.Empty, true, context.CancellationToken) ?? 0;
                    context.Log.LogDebug($"Total amount of data: {this.totalSize}");
                    // The empty string is the source's root; a null TargetRoot imports into the
                    // feed's root.
                    await ImportDirectoryContentsAsync(string.Empty, this.TargetRoot ?? string.Empty);
                    context.Log.LogInformation($"Import complete: {filesImported} files imported.");
                }
                finally
                {
                    source?.Dispose();
                }

                async Task ImportDirectoryContentsAsync(string sourceRoot, string targetRoot)
                {
                    await feed.CreateDirectoryAsync(targetRoot);
                    var subfolders = new List<string>();
                    // Existing target items are keyed by name, so the overwrite check below is one
                    // lookup per file.
                    var existingItems = (await feed.ListItemsAsync(targetRoot)).ToDictionary(i => i.Name);

                    await foreach (var item in source.ListContentsAsync(sourceRoot))
                    {
                        if (item.IsDirectory)
                        {
                            subfolders.Add(item.Name);
                            continue;
                        }

                        // Skipped files still add their size to the running total, so the overall
                        // percentage can reach the full amount.
                        if (!this.Overwrite && existingItems.ContainsKey(item.Name))
                        {
                            context.Log.LogDebug($"{PathEx.Combine('/', sourceRoot, item.Name)} already exists.");
                            this.totalCopiedSize += item.Size ?? 0;
                            continue;
                        }

                        // Per-file counters are reset before the copy so GetProgress does not show
                        // the previous file's bytes.
                        this.currentFile = item.Name;
                        this.currentCopied = 0L;
                        this.currentLength = item.Size ?? 0;

                        context.Log.LogInformation($"Importing {PathEx.Combine('/', sourceRoot, item.Name)}...");
                        using var sourceStream = await source.OpenReadAsync(PathEx.Combine('/', sourceRoot, item.Name), FileAccessHints.SequentialScan, context.CancellationToken);
                        await feed.CreateFileAsync(PathEx.Combine('/', targetRoot, item.Name), this.Overwrite, sourceStream, reportProgress: this.ReportCopyProgress);
                        filesImported++;
                        this.totalCopiedSize += item.Size ?? 0;
                        this.currentCopied = 0;
                    }

                    // Subfolders are collected during the listing and visited only after every
                    // file in this directory is handled, so recursion happens outside the async
                    // enumeration.
                    foreach(var subfolderName in subfolders)
                    {
                        await ImportDirectoryContentsAsync(PathEx.Combine('/', sourceRoot, subfolderName), PathEx.Combine('/', targetRoot, subfolderName));
                    }
                }
            }
        }
        /// <summary>
        /// Callback handed to CreateFileAsync; it stores the bytes copied so far for the current
        /// file, which GetProgress turns into the file percentage.
        /// </summary>
        private void ReportCopyProgress(long bytesCopied)
        {
            this.currentCopied = bytesCopied;
        }
    }
}
