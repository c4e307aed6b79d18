/*
 * Rebuilds the links between Helm charts and the container images named in their values. It walks
 * every Helm feed and each locally stored chart. For each chart with images, it deletes the
 * chart's old link rows and then creates new ones. An image whose repository name starts with this
 * server's host is resolved to a stored Docker image; any other image is stored with just its name
 * and tag.
 */
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using static Privobex.AlreFen.Data.DB;
using Privobex.AlreFen.Feeds.Helm;

namespace Privobex.AlreFen.Executions;

public sealed class RebuildHelmChartMetadataExecution : ManualExecution
{
    public override async Task ExecuteAsync(IManualExecutionContext context)
    {
        // Without a base URL, nothing is rebuilt at all and existing links stay as they are.
        if (string.IsNullOrEmpty(AlreFenConfig.Web.BaseUrl))
        {
            context.Log.LogWarning("Web.BaseUrl not configured. Container images will not be scanned and linked.");
            return;
        }

        using var _ = new Context();

        // Feeds are selected by comparing the type name with the exact string "Helm".
        var feeds = (await _.Feeds_GetFeedsAsync(false))
            .Where(f => f.FeedType_Name == "Helm")
            .ToList();

        context.Log.LogDebug($"Beginning rebuild of helm charts metadata from {feeds.Count} feeds...");

        foreach (var dbFeed in feeds)
        {
            using var feed = new HelmFeed(dbFeed);

            foreach (var chart in feed.EnumerateAllLocalCharts())
            {
                try
                {
                    context.Log.LogDebug($"Scanning helm chart {chart.Name} {chart.Version}...");
                    await ProcessChartAsync(feed, chart, context.CancellationToken);
                }
                catch (Exception ex)
                {
                    // One failing chart is logged and the scan moves on to the next chart.
                    context.Log.LogError($"Error processing chart {chart.Name} {chart.Version}: {ex.Message}", ex);
                }
            }

            context.Log.LogInformation($"Helm charts metadata rebuild for feed {dbFeed.Feed_Name} complete.");
        }

        static async Task ProcessChartAsync(HelmFeed feed, IHelmChart chart, CancellationToken cancellationToken)
        {
            var containerImages = await feed.GetContainerImagesFromValuesYamlAsync(chart, cancellationToken);
            // A chart with no images returns before the delete step, so its existing links are
            // left untouched.
            if (containerImages.Count == 0)
                return;

            // Old link rows for this chart are all removed before the new ones are written.
            var images = await HelmChartDockerImages_GetImagesAsync(feed.FeedId, chart.PUrl.Id);
            foreach (var image in images)
                await HelmChartDockerImages_DeleteImageAsync(image.HelmChartDockerImages_Id);

            var alrefenHost = !string.IsNullOrWhiteSpace(AlreFenConfig.Web.BaseUrl) ? new Uri(AlreFenConfig.Web.BaseUrl).Host : null;

            // Entries with a blank repository name get no link row.
            foreach (var image in containerImages.Where(ci => !string.IsNullOrWhiteSpace(ci.RepositoryName)))
            {
                // With no tag in the values, the chart's AppVersion is used, and the tag can still
                // end up null.
                var tag = image.Tag ?? chart.Manifest?.AppVersion;

                var dockerImage = await TryGetImageAsync().ConfigureAwait(false);

                // A resolved image supplies its stored repository name and ids; otherwise the raw
                // name is saved and both ids are null.
                await HelmChartDockerImages_CreateImageAsync(
                    dockerImage?.Repository_Name ?? image.RepositoryName,
                    tag,
                    dockerImage?.Feed_Id,
                    dockerImage?.DockerRepository_Id,
                    feed.FeedId,
                    chart.PUrl.Id
                );

                async Task<Data.Tables.DockerImages_Extended?> TryGetImageAsync()
                {
                    // Only names that start with this server's host, ignoring case, are looked up
                    // locally.
                    if (alrefenHost == null || !image.RepositoryName.StartsWith(alrefenHost, StringComparison.OrdinalIgnoreCase))
                        return null;

                    // Everything up to the first slash is dropped, so "host/feedA/lib/app" gives
                    // feedName "feedA" and repoName "lib/app".
                    var repoPath = image.RepositoryName[(image.RepositoryName.IndexOf('/') + 1)..]
                        .Split('/');

                    var feedName = repoPath[0];
                    var repoName = string.Join("/", repoPath, 1, repoPath.Length - 1);
                    var containerFeed = Privobex.AlreFen.Feeds.Feed.GetFeed(feedName);
                    // An unknown feed name leaves the image unresolved rather than failing.
                    if (containerFeed == null)
                        return null;

                    return await DockerImages_GetImageAsync(containerFeed.FeedId, repoName, tag).ConfigureAwait(false);
                }
            }
        }
    }
}
