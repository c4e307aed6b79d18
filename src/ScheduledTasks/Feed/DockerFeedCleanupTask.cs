/*
 * Finds and removes old Docker images, tags, repositories and unused storage from one Docker feed,
 * plugging into a shared cleanup base class. EnumeratePackages turns each image into candidate
 * entries: one per tag for tagged images, or a single prerelease entry keyed by digest for
 * untagged ones. DeletePackageAsync reads those entries back, relying on Prerelease meaning
 * untagged and Extra holding the image digest. DoFeedSpecificCleanupAsync then deletes orphaned
 * upload files and any blobs that no remaining image manifest refers to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex;
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds.Docker;

namespace Privobex.AlreFen.ScheduledTasks.Feed;

/// <summary>
/// Cleans old and obsolete packages from Docker feeds.
/// </summary>
internal sealed class DockerFeedCleanupTask : FeedCleanupTaskBase<DockerFeed>
{
    public DockerFeedCleanupTask(DockerFeed feed)
        : base(feed)
    {
    }

    /// <summary>
    /// Every pair of versions is treated as equal, so this comparison never orders one version
    /// ahead of another.
    /// </summary>
    protected override int CompareVersions(string version1, string version2) => 0;
    /// <summary>
    /// This string overload always throws; deletion goes through the TinyPackageVersion overload,
    /// which carries the digest in Extra.
    /// </summary>
    protected override Task DeletePackageAsync(string id, string version) => throw new NotSupportedException("unreachable");
    protected override async Task DeletePackageAsync(string id, TinyPackageVersion version)
    {
        using var db = new DB.Context();
        // A non-prerelease entry is one tag on an image. Only that tag is removed, and the image
        // survives while any other tag still points at its digest.
        if (!version.Prerelease)
        {
            await this.Feed.DeleteTagsAsync(id, [version.Version], false);

            // we should never have to delete a repository if we've deleted a tag on an image that's still there
            var tags = await db.DockerImages_GetTagsAsync(this.Feed.FeedId, id);
            if (tags.Any(t => t.Image_Digest == version.Extra)) // check for other tags that reference this digest; we've already deleted current one
                return;
        }

        // The image and its repository are read before the image is deleted, so the repository
        // record is still there to pass to DeleteRepositoryAsync.
        var image = await db.DockerImages_GetImageAsync(this.Feed.FeedId, id, version.Extra);
        var repository = await this.Feed.GetRepositoryAsync(image.Repository_Name);

        await this.Feed.DeleteImageAsync(id, DockerDigest.Parse(version.Extra));

        var remainingImagesInRepository = await db.DockerImages_GetImagesAsync(this.Feed.FeedId, repository.Repository_Name);
        // A repository is removed only after its last image is gone.
        if (remainingImagesInRepository.Count <= 0)
        {
            await this.Feed.DeleteRepositoryAsync(repository);
        }
    }
    protected override IEnumerable<TinyPackageInfo> EnumeratePackages(bool cachedOnly, bool prereleaseOnly)
    {
        // Blobs are indexed by parsed digest so that each image's layer digests can be turned into
        // blob sizes below.
        var blobs = new Dictionary<DockerDigest, DockerBlobs>();
        foreach (var blob in DB.DockerBlobs_GetBlobs(this.Feed.FeedId))
        {
            blobs[DockerDigest.Parse(blob.Blob_Digest)] = blob;
        }

        // Maps each (repository, image digest) pair to the set of tag names on it. Duplicate tag
        // rows collapse because the values are HashSets.
        var tags = new Dictionary<(string RepositoryName, DockerDigest ImageDigest), HashSet<string>>();
        foreach (var image in DB.DockerImages_GetTags(this.Feed.FeedId))
        {
            var key = (image.Repository_Name, DockerDigest.Parse(image.Image_Digest));
            if (!tags.TryGetValue(key, out var tagsForImage))
            {
                tagsForImage = [];
                tags.Add(key, tagsForImage);
            }

            tagsForImage.Add(image.Tag_Name);
        }

        var images = DB.DockerImages_GetImages(this.Feed.FeedId);

        // Each tagged manifest list passes its tags to its sub-images in the same repository, so
        // those sub-images also count as tagged. This happens in one pass, in the order the images
        // are returned.
        foreach (var image in images)
        {
            if (tags.TryGetValue((image.Repository_Name, DockerDigest.Parse(image.Image_Digest)), out var tagsForImage))
            {
                var manifest = new DockerManifest(image.ManifestJson_Bytes);
                if (manifest.SubImages != null)
                {
                    foreach (var subImageDigest in manifest.SubImages)
                    {
                        var key = (image.Repository_Name, subImageDigest.Digest);
                        if (!tags.TryGetValue(key, out var tagsForSubImage))
                        {
                            tagsForSubImage = [];
                            tags.Add(key, tagsForSubImage);
                        }

                        tagsForSubImage.UnionWith(tagsForImage);
                    }
                }
            }
        }

        foreach (var image in images)
        {
            if (cachedOnly && !image.Cached_Indicator)
                continue;

            var isTagged = tags.TryGetValue((image.Repository_Name, DockerDigest.Parse(image.Image_Digest)), out var imageTags);
            // With prereleaseOnly true, only untagged images go through; with it false, only
            // tagged images do.
            if (prereleaseOnly == isTagged)
                continue;

            var manifest = new DockerManifest(image.ManifestJson_Bytes);
            // Layers with no matching blob row in the feed are dropped, and a manifest without
            // layers gives an empty array.
            var blobs2 = manifest.Layers?.Select(l => blobs.GetValueOrDefault(l.Digest)).Where(b => b != null).ToArray() ?? [];
            // The size is the manifest length plus the layer blob sizes. For example, a 2,000-byte
            // manifest with layers of 10,000,000 and 5,000,000 bytes gives 15,002,000.
            long size = blobs2.Aggregate((long)image.ManifestJson_Bytes.Length, (long total, DockerBlobs blob) => total + blob.Blob_Size);

            var usageHistory = DB.ContainerUsage_GetUsage(this.Feed.FeedId, image.ContainerConfigBlob_Digest);
            var usages = usageHistory.Select(u =>
            {
                // A status code that does not parse (case-insensitive) becomes a null state rather
                // than throwing.
                var parsed = Enum.TryParse<Privobex.Extensibility.PackageContainerScanners.ContainerState>(
                    value: u.ContainerStatus_Code,
                    ignoreCase: true,
                    out Privobex.Extensibility.PackageContainerScanners.ContainerState a
                );
                return new
                {
                    ContainerState = parsed ? (Privobex.Extensibility.PackageContainerScanners.ContainerState?)a : null,
                    UpdatedDate = (DateTime?)u.Updated_Date
                };
            });

            // The image counts as running when any usage record is not Unhealthy, and records
            // whose state did not parse count here too.
            var containerRunning = usages.Any(u => u.ContainerState != Privobex.Extensibility.PackageContainerScanners.ContainerState.Unhealthy);

            var unhealthyUsages = usages.Where(u => u.ContainerState == Privobex.Extensibility.PackageContainerScanners.ContainerState.Unhealthy).ToList();
            // When at least one usage is Unhealthy, this takes the latest UpdatedDate across all
            // usages, not just the unhealthy ones; otherwise it is null.
            var containerLastUsed = unhealthyUsages.Count > 0 ? usages.Max(u => u?.UpdatedDate) : null;

            if (isTagged)
            {
                using var db = new DB.Context();
                // A tagged image that a Helm chart refers to by any of its tags produces no
                // entries at all, so it is never offered for deletion.
                if (imageTags.Any(tag => db.HelmChartDockerImages_GetImagesByTag(this.Feed.FeedId, image.Repository_Name, tag).Count() > 0))
                    continue;

                foreach (var tag in imageTags)
                {
                    // One entry is yielded per tag. The tag is the version, Prerelease is false,
                    // and Extra is the image digest that DeletePackageAsync reads.
                    var tagInfo = new TinyPackageInfo(image.Repository_Name, tag, (image.LastDownload_Date ?? image.Published_Date), size, image.Cached_Indicator, false, image.Download_Count, image.Image_Digest, containerLastUsed, containerRunning);
                    yield return tagInfo;
                }
            }
            else
            {
                // An untagged image uses its digest as both the version and Extra, and is marked
                // prerelease.
                var info = new TinyPackageInfo(image.Repository_Name, image.Image_Digest, (image.LastDownload_Date ?? image.Published_Date), size, image.Cached_Indicator, true, image.Download_Count, image.Image_Digest, containerLastUsed, containerRunning);
                yield return info;
            }
        }
    }

    protected override long GetFeedSize()
    {
        // The feed size is the sum of all blob sizes plus the byte length of every image manifest,
        // which matches how EnumeratePackages sizes each image.
        long total = DB.DockerBlobs_GetBlobs(this.Feed.FeedId).Aggregate(0L, (long total, DockerBlobs blob) => total + blob.Blob_Size);
        total += DB.DockerImages_GetImages(this.Feed.FeedId).Aggregate(0L, (long total, DockerImages_Extended image) => total + image.ManifestJson_Bytes.Length);
        return total;
    }

    protected internal override async Task DoFeedSpecificCleanupAsync()
    {
        using var db = new DB.Context();

        // Orphaned uploads are cleaned before garbage collection, and both steps share one
        // database context.
        this.StatusMessage = "Cleaning orphaned uploads...";
        await this.CleanOrphanedUploadsAsync(db);

        this.StatusMessage = "Deleting unreferenced blobs...";
        await this.GarbageCollectAsync(db);
    }

    private async Task CleanOrphanedUploadsAsync(DB.Context db)
    {
        this.PercentComplete = 0;

        try
        {
            this.LogDebug("Gathering list of all active uploads...");

            var activeUploads = await db.DockerBlobs_GetUploadsAsync(this.Feed.FeedId);
            // Upload IDs are compared case-insensitively against the file names in the uploads
            // store.
            var activeUploadIds = activeUploads.Select(u => u.Upload_Id).ToHashSet(StringComparer.OrdinalIgnoreCase);

            this.LogDebug("Finding orphaned uploads...");

            var orphanedUploads = (await this.Feed.FileSystem.ListDockerUploadsAsync()).Where(u => !activeUploadIds.Contains(u)).ToArray();
            for (int i = 0; i < orphanedUploads.Length; i++)
            {
                var orphanedUpload = orphanedUploads[i];

                // With three orphans this reports 33, 66 and 100. An empty array skips the loop,
                // so there is no division by zero.
                this.PercentComplete = (i + 1) * 100 / orphanedUploads.Length;
                try
                {
                    this.LogInformation($"Deleting orphaned upload {orphanedUpload}...");
                    await this.Feed.FileSystem.DeleteFileAsync("uploads/" + orphanedUpload);
                }
                catch (Exception ex)
                {
                    // A failure on one file is logged and the loop moves on to the rest; failures
                    // elsewhere reach the outer catch.
                    this.LogError($"Error deleting orphaned upload {orphanedUpload}: {ex}");
                }
            }

            this.LogDebug("Finished cleaning orphaned uploads.");
        }
        catch (Exception ex)
        {
            this.LogError("Unhandled exception cleaning orphaned uploads: " + ex);
        }
    }
    private async Task GarbageCollectAsync(DB.Context db)
    {
        this.PercentComplete = 0;

        var usedBlobs = new HashSet<DockerDigest>();

        this.LogDebug("Gathering list of all rooted blobs...");
        var images = await db.DockerImages_GetImagesAsync(this.Feed.FeedId);
        foreach (var image in images)
        {
            // A config blob digest is added only when the image has a config blob ID.
            if (image.ContainerConfigBlob_Id != null)
                usedBlobs.Add(image.ContainerConfigBlobDigest);

            DockerManifest manifest;

            try
            {
                manifest = new DockerManifest(image.ManifestJson_Bytes);
            }
            catch (Exception ex)
            {
                // An image whose manifest cannot be parsed is logged and skipped, and none of its
                // layers are added to the rooted set.
                this.LogError("Image " + image.Image_Digest + " has invalid manifest: " + ex.Message);
                continue;
            }

            if (manifest.Layers != null)
            {
                foreach (var layer in manifest.Layers)
                {
                    usedBlobs.Add(layer.Digest);
                }
            }
        }

        this.LogDebug($"Found total of {usedBlobs.Count} rooted blobs; finding unreferenced blobs...");

        // Every blob in the feed is checked, and any whose digest is not in the rooted set is
        // queued for deletion.
        var blobs = await db.DockerBlobs_GetBlobsAsync(this.Feed.FeedId, null);
        var unreferencedBlobs = blobs.Select(
            b => DockerDigest.Parse(b.Blob_Digest)
        ).Where(d => !usedBlobs.Contains(d)).ToList();
        this.LogDebug($"Found {unreferencedBlobs.Count} unreferenced blobs.");

        for (int i = 0; i < unreferencedBlobs.Count; i++)
        {
            this.PercentComplete = (i + 1) * 100 / unreferencedBlobs.Count;
            var digest = unreferencedBlobs[i];

            this.LogInformation($"Deleting blob {digest}...");

            // In dry-run mode each blob is only logged. Otherwise its database row is deleted
            // first, then its stored file.
            if (!AlreFenConfig.Feeds.RetentionDryRun)
            {
                await db.DockerBlobs_DeleteBlobAsync(this.Feed.FeedId, digest.ToString());
                await this.Feed.FileSystem.DeleteDockerBlobAsync(digest);
            }
        }
    }
}
