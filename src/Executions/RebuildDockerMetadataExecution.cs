/*
 * Rebuilds the extended metadata of every stored Docker image by parsing its saved manifest JSON
 * and passing it to the image's feed. Feeds are opened once per feed id and kept in a cache. All
 * cached feeds are disposed in the finally block, whether the loop completes or throws.
 */
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using static Privobex.AlreFen.Data.DB;
using Privobex.AlreFen.Feeds.Docker;

namespace Privobex.AlreFen.Executions;

public sealed class RebuildDockerMetadataExecution : ManualExecution
{
    /// <summary>
    /// Holds feeds keyed by id, so images from the same feed share one instance until the run ends.
    /// </summary>
    private readonly SortedList<int, DockerFeed> feeds = [];

    public override async Task ExecuteAsync(IManualExecutionContext context)
    {
        try
        {
            using var db = new Context();

            var images = await db.DockerImages_GetImagesAsync(null);

            foreach (var image in images)
            {
                context.Log.LogDebug($"Inspecting image {image.Image_Digest} (from {image.Repository_Name})...");
                try
                {
                    var manifest = new DockerManifest(image.ManifestJson_Bytes);
                    var feed = GetFeed(image.Feed_Id);
                    await feed.WriteExtendedImageData(db, image.DockerImage_Id, manifest);
                }
                catch (Exception ex)
                {
                    // A failing image is logged and skipped, and the remaining images are still
                    // processed.
                    context.Log.LogError($"Error processing image: {ex.Message}");
                }
            }
        }
        finally
        {
            foreach (var feed in this.feeds.Values)
                feed.Dispose();
        }
    }

    private DockerFeed? GetFeed(int feedId)
    {
        // A feed found in the cache is reused as is.
        if (this.feeds.TryGetValue(feedId, out var feed))
            return feed;

        feed = DockerFeed.GetDockerFeed(feedId, null);
        // Newly opened feeds go into the cache, and the finally block in ExecuteAsync disposes
        // them.
        this.feeds.Add(feedId, feed);
        return feed;
    }
}
