/*
 * Scans Docker blob contents with DockerBlobScanner. It scans either the single blob given by
 * DockerBlobId or every blob, optionally limited to FeedId. A blob tied to a feed is read through
 * that feed's storage, and one without a feed is read from global storage. The volatile fields
 * feed GetProgress while the loop runs.
 */
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using static Privobex.AlreFen.Data.DB;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds.Docker;
using Privobex.AlreFen.Feeds.Docker.BlobScanner;
using Privobex.Serialization;

namespace Privobex.AlreFen.Executions;

public sealed class ScanDockerBlobsExecution : ManualExecution
{
    private volatile int totalBlobs;
    private volatile int blobIndex;
    private volatile string? blobName;

    [Persistent]
    public int? DockerBlobId { get; set; }
    [Persistent]
    public int? FeedId { get; set; }

    public override ActiveExecutionStatus? GetProgress()
    {
        // This also covers single-blob mode and an empty blob list, where the total is never set
        // above zero.
        if (this.totalBlobs == 0)
            return new ActiveExecutionStatus("Getting blobs...", null);

        var index = this.blobIndex;
        var total = this.totalBlobs;
        var name = this.blobName;
        // For example, blob 3 of 12 gives 0.25 and reports 25 percent.
        var progress = index / (double)total;
        return new ActiveExecutionStatus($"Scanning {name}...", (int)(progress * 100));
    }

    public override async Task ExecuteAsync(IManualExecutionContext context)
    {
        if (this.DockerBlobId != null)
        {
            var blob = await DockerBlobs_GetBlobFromIdAsync(this.DockerBlobId);
            if (blob == null)
            {
                context.Log.LogWarning($"Blob (id={this.DockerBlobId}) not found.");
                return;
            }
            await ScanBlobAsync(context, blob);
        }
        else
        {
            var blobs = await DockerBlobs_GetAllBlobsAsync(this.FeedId);
            context.Log.LogInformation($"Found {blobs.Count} blobs");

            this.totalBlobs = blobs.Count;
            foreach (var blob in blobs)
            {
                // The label shows the first 12 hash characters, or nothing before the id when the
                // digest is null.
                this.blobName = $"{blob.Digest?.ToHashString().Substring(0, 12)} (id={blob.DockerBlob_Id})";

                // The index is raised before scanning, so the last blob already shows 100 percent
                // while it is being scanned.
                this.blobIndex++;

                await ScanBlobAsync(context, blob);
            }
        }
    }

    private static async Task ScanBlobAsync(IManualExecutionContext context, DockerBlobs blob)
    {
        if (blob.Feed_Id != null)
        {
            // The feed lookup is assumed to succeed; its logger is set so the feed writes to this
            // execution's log.
            using var feed = DockerFeed.GetDockerFeed(blob.Feed_Id!.Value)!;
            feed.SetLogger(context.Log);

            using var blobStream = await feed.OpenBlobAsync(blob.Digest!);
            await DockerBlobScanner.ScanBlobAsync(blob, blobStream, context.Log);
        }
        else
        {
            // A blob with no feed id is opened from global storage by digest alone.
            using var blobStream = await DockerFeed.OpenBlobGlobalAsync(blob.Digest!);
            await DockerBlobScanner.ScanBlobAsync(blob, blobStream, context.Log);
        }
    }
}
