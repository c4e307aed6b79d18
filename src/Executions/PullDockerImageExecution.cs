/*
 * Pulls a Docker image from the feed's connectors into the feed's own storage. ExecuteAsync
 * resolves the feed and repository name and hands off to PullManifestAsync. That method takes the
 * first manifest any connector returns, pulls the config and layer blobs through that connector,
 * recurses by digest into sub-images, and then writes the manifest. PullBlobAsync skips blobs the
 * feed already holds and uploads the rest. The two byte counters are updated and read with
 * Interlocked so that GetProgress can report a percentage while the pull is running.
 */
using System.Threading;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using static Privobex.AlreFen.Data.DB;
using Privobex.AlreFen.Feeds.Docker;
using Privobex.Serialization;

namespace Privobex.AlreFen.Executions;

public sealed class PullDockerImageExecution : ManualExecution
{
    /// <summary>
    /// Grows once per manifest that has a layer list, by that manifest's config size plus the sizes
    /// of layers with a digest, so sub-images add to it as they are reached.
    /// </summary>
    private long totalBytes;
    /// <summary>
    /// Only bytes that are actually uploaded are counted here; blobs that already exist add
    /// nothing.
    /// </summary>
    private long bytesReceived;

    [Persistent]
    public int FeedId { get; set; }
    [Persistent]
    public string? Repository { get; set; }
    [Persistent]
    public string? Tag { get; set; }

    public override ActiveExecutionStatus? GetProgress()
    {
        long total = Interlocked.Read(ref this.totalBytes);
        // Stays zero until the first manifest with layers is read, and the null result means no
        // percentage is available yet.
        if (total == 0)
            return null;
        long received = Interlocked.Read(ref this.bytesReceived);

        // For example, 50 received of 200 gives 25; 300 of 200 would give 150, which the clamp
        // limits to 100.
        return new ActiveExecutionStatus("Pulling image...", (int)Math.Clamp((received * 100) / total, 0, 100));
    }

    public override async Task ExecuteAsync(IManualExecutionContext context)
    {
        using var feed = DockerFeed.GetDockerFeed(this.FeedId)
            ?? throw new ExecutionFailureException($"Feed (id={this.FeedId}) not found.");

        var repositoryName = DockerRepositoryName.Parse(this.Repository!);

        await this.PullManifestAsync(feed, repositoryName, this.Tag!, context.Log, context.CancellationToken);
    }

    private async Task PullManifestAsync(DockerFeed feed, DockerRepositoryName repositoryName, string tagOrDigest, ManualExecutionLogScope log, CancellationToken cancellationToken)
    {
        log.LogInformation($"Pulling manifest {repositoryName}:{tagOrDigest}...");

        // Connectors are tried in order, and the first one that returns a manifest ends the loop
        // through the return below.
        foreach (var connector in feed.Connectors)
        {
            var manifest = await TryGetManifestAsync(connector);
            if (manifest != null)
            {
                long size = 0;
                if (manifest.Config != null)
                {
                    size += manifest.Config.Size ?? 0;
                    await this.PullBlobAsync(feed, connector, repositoryName, manifest.Config.Digest, log, cancellationToken);
                }
                if (manifest.Layers != null)
                {
                    // Only layers with a digest are counted, which matches the layers pulled in
                    // the second loop.
                    foreach (var layer in manifest.Layers)
                        if (layer.Digest != null)
                            size += layer.Size ?? 0;

                    // The total is added before any layer is downloaded, so the percentage has its
                    // denominator first.
                    Interlocked.Add(ref this.totalBytes, size);

                    foreach (var layer in manifest.Layers)
                    {
                        if (layer.Digest != null)
                            await this.PullBlobAsync(feed, connector, repositoryName, layer.Digest, log, cancellationToken);
                    }
                }
                if (manifest.SubImages != null)
                {
                    foreach (var subImage in manifest.SubImages)
                    {
                        // Each sub-image goes back through every connector by its digest, so it
                        // may come from a different connector than its index.
                        await this.PullManifestAsync(feed, repositoryName, subImage.Digest.ToString(), log, cancellationToken);
                    }
                }

                // The manifest is written only after all its blobs are installed; a repeat pull
                // replaces an existing tag. One pulled by digest (an index's sub-image) gets no tag.
                await feed.CreateManifestAsync(manifest, repositoryName.ToString(), ((DockerImageReference)tagOrDigest).IsTag ? tagOrDigest : null).ConfigureAwait(false);

                return;
            }

            // Any exception from a connector counts as "no manifest", so the loop moves on to the
            // next connector.
            async Task<DockerManifest?> TryGetManifestAsync(DockerConnector c)
            {
                try
                {
                    return await c.GetManifestAsync(repositoryName, tagOrDigest);
                }
                catch
                {
                    return null;
                }
            }
        }

        // This runs only when every connector returned null or threw, and it logs the failure
        // without throwing.
        log.LogError($"Manifest {repositoryName}:{tagOrDigest} was not found.");
    }

    private async Task PullBlobAsync(DockerFeed feed, DockerConnector connector, DockerRepositoryName repositoryName, DockerDigest digest, ManualExecutionLogScope log, CancellationToken cancellationToken)
    {
        // An existing blob is neither downloaded again nor counted in the received bytes.
        if (await feed.HasBlobAsync(digest).ConfigureAwait(false))
        {
            log.LogInformation($"Layer {digest.ToHashString(8)} already exists.");
            return;
        }

        // Cancellation is only checked before each new blob download.
        cancellationToken.ThrowIfCancellationRequested();

        log.LogInformation($"Pulling layer {digest.ToHashString(8)}...");

        var (inputStream, contentType) = await connector.GetBlobAndMediaTypeAsync(repositoryName, digest).ConfigureAwait(false);
        try
        {
            log.LogDebug($"Size: {inputStream.Length} bytes");

            // The callback adds each reported byte count to the running total that GetProgress
            // reads.
            var uploadId = await feed.CreateUploadAsync(inputStream, bytesReceived => Interlocked.Add(ref this.bytesReceived, bytesReceived)).ConfigureAwait(false);
            await feed.VerifyAndInstallBlobUpload(uploadId, digest, contentType).ConfigureAwait(false);
            log.LogInformation($"Layer {digest.ToHashString(8)} complete.");
        }
        finally
        {
            // The stream is released even when the upload or the verification throws.
            inputStream?.Dispose();
        }
    }
}
