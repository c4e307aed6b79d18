/*
 * Stores and serves Docker container images for one feed. Blobs arrive through resumable,
 * hash-tracked uploads or are cached from connectors, manifests are kept as image records plus
 * manifest files, and tags point repository names at images. Blob files live either in the feed's
 * own file system or in a shared directory; that choice is made once per instance through a lazy
 * field, and the same choice decides whether blob records are keyed by feed id or by null. Several
 * tag and image changes end by recomputing virtual tags from strict semantic-version tags, sending
 * notifications and, while replication is configured, recording deletions. The class also supplies
 * replication items (repositories, blobs, images and tags as separate file types), retention
 * enumeration and deletion followed by blob garbage collection, health and verification passes
 * over stored layers, and compliance and vulnerability results built from the packages detected in
 * images.
 */
using System.Collections.Immutable;
using System.Data;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility.FileSystems;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Domains;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Executions;
using Privobex.AlreFen.Extensions.FileSystems;
using Privobex.AlreFen.Feeds.Debian2;
using Privobex.AlreFen.Feeds.Docker.BlobScanner;
using Privobex.AlreFen.Feeds.HealthCheck;
using Privobex.AlreFen.Licenses;
using Privobex.AlreFen.Licensing;
using Privobex.AlreFen.Notifiers;
using Privobex.AlreFen.Policies;
using Privobex.AlreFen.Vulnerabilities;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DB = Privobex.AlreFen.Data.DB;

#nullable enable

namespace Privobex.AlreFen.Feeds.Docker;

/// <summary>
/// Docker feed built from a feed row. Feed id, configuration, connectors and the manifest file
/// system come through the base Feed class, and blob storage is picked on first use.
/// </summary>
public sealed class DockerFeed : Feed<DockerConnector>, IPackageReplicationFeed, IRetentionFeed<DockerRetentionItem>, IHealthCheckFeed
{
    /// <summary>
    /// The blob file system is wrapped in Lazy so that GetBlobStorageFileSystem, which reads the
    /// feed configuration, runs on the first access to BlobFileSystem and not in the constructor.
    /// </summary>
    internal DockerFeed(Data.Tables.Feeds f, DB.Context? externalDbContext = null)
        : base(f, externalDbContext)
    {
        this.blobStorage = new Lazy<FileSystem>(this.GetBlobStorageFileSystem);
    }

    /// <summary>
    /// Path to the download blob-reader, as would be used by Container Images
    /// </summary>
    public const string BlobReaderBaseUrl = "/api/docker-blobs/download/";

    public bool UseCommonBlobStorage => this.FeedConfig.UseCommonBlobStorage;
    public bool EnableStrictVersioning => this.FeedConfig.EnableStrictVersioning;
    /// <summary>
    /// Yields an empty collection when the configuration leaves the list unset, so callers can
    /// enumerate it without a null check.
    /// </summary>
    public IReadOnlyCollection<string> PermittedInformationalTags => this.FeedConfig.PermittedInformationalTags ?? [];
    public FileSystem BlobFileSystem => this.blobStorage.Value;
    /// <summary>
    /// The cast holds because CreateFeedConfig returns the result of
    /// EnsureType&lt;DockerFeedConfig&gt;. Any other configuration type would make this property
    /// throw InvalidCastException.
    /// </summary>
    public new DockerFeedConfig FeedConfig => (DockerFeedConfig)base.FeedConfig;
    public override string DefaultRootStoragePath => AlreFenConfig.Storage.DockerRepositoryLibrary;

    private protected override FeedConfig CreateFeedConfig(Data.Tables.Feeds f)
    {
        return base.CreateFeedConfig(f).EnsureType<DockerFeedConfig>();
    }

    public override string ApiEndpointTitle => "Tag prefix";
    public override string PackageTypeName => "Image";
    public override bool SupportsVerification => true;
    public override bool SupportsLicenses => false;

    protected override bool NeverUseFileSystemCasingWrapper => true;

    /// <summary>
    /// Each overload returns null when Feeds_GetFeed finds no row. The integer and FeedId overloads
    /// pass the id with a null name, and the string overload passes a null id with the name.
    /// </summary>
    public static DockerFeed? GetDockerFeed(FeedId feedId, DB.Context? externalDbContext = null)
        => DB.Feeds_GetFeed(feedId, null) is { } f ? new DockerFeed(f, externalDbContext) : null;
    public static DockerFeed? GetDockerFeed(int feedId,  DB.Context? externalDbContext = null)
        => DB.Feeds_GetFeed(feedId, null) is { } f ? new DockerFeed(f, externalDbContext) : null;
    public static DockerFeed? GetDockerFeed(string? feedName,  DB.Context? externalDbContext = null)
        => DB.Feeds_GetFeed(null, feedName) is { } f ? new DockerFeed(f, externalDbContext) : null;

    /// <summary>
    /// Filled on first access to BlobFileSystem with either the shared blob directory or the feed's
    /// own file system, and kept for the life of the instance.
    /// </summary>
    private readonly Lazy<FileSystem> blobStorage;

    /// <summary>
    /// Storage key passed to blob and upload calls that follow the storage mode: null addresses
    /// blob records shared across feeds, and the feed id scopes them to this feed. It must agree
    /// with GetBlobStorageFileSystem, or records and files end up under different owners.
    /// </summary>
    private int? FeedIdOrNullIfUsingCommonBlobStorage => this.UseCommonBlobStorage ? null : this.FeedId;

    /// <summary>
    /// Retention treats repository names in this feed as case-insensitive.
    /// </summary>
    bool IRetentionFeed.HasCaseSensitivePackageNames => false;

    /// <summary>
    /// Both arguments must be non-empty. An empty string raises ArgumentNullException in the same
    /// way null does.
    /// </summary>
    public ValueTask<bool> IsContainerBlockedDueToNoncomplianceAsync(string repositoryName, string tag)
    {
        if (string.IsNullOrEmpty(repositoryName))
            throw new ArgumentNullException(nameof(repositoryName));
        if (string.IsNullOrEmpty(tag))
            throw new ArgumentNullException(nameof(tag));

        var enforceCompliance = !LicensingInformation.IsFreeEditionEdgeNodeOrInvalid;
        return ValueTask.FromResult(false);
    }
    /// <summary>
    /// Checks every package detected in the image against the feed's policies and stores the most
    /// severe outcome as the image's analysis. A stored analysis is reused unless alwaysReanalyze
    /// is set or the policies changed after it was taken.
    /// </summary>
    public async Task<DockerImageAnalyses> GetImageAnalysisAsync(DockerImages_Extended image, bool alwaysReanalyze, ILogSink log, CancellationToken cancellationToken = default)
    {
        var imagePackages = await DB.DockerImages_GetImagePackagesAsync(image.DockerImage_Id);
        // With no detected packages a fixed informational result is returned. It is not saved, so
        // a later call runs this same check again.
        if (imagePackages.Count == 0)
        {
            log.LogInformation("No packages were detected in this image, so a compliance analysis cannot be performed.");
            return new DockerImageAnalyses
            {
                DockerImage_Id = image.DockerImage_Id,
                Analysis_Date = DateTime.UtcNow,
                Result_Code = "I",
                Detail_Text = "No packages detected in image"
            };
        }

        if (!alwaysReanalyze)
        {
            var existingAnalysis = DB.DockerImages_GetAnalysis(image.DockerImage_Id);
            if (existingAnalysis != null)
            {
                // The stored analysis date is moved back five minutes before the comparison, so a
                // policy change made up to five minutes before the analysis still forces a new
                // one. Example: an analysis at minute 60 gives 55; a policy update at minute 57
                // reruns the analysis, and one at minute 50 keeps the stored result.
                var startDate = existingAnalysis.Analysis_Date.AddMinutes(-5);
                if (startDate > this.LastPolicyUpdateDate)
                {
                    log.LogInformation($"Analysis skipped due to recent analysis ({existingAnalysis.Analysis_Date}).");
                    return existingAnalysis;
                }
            }
        }

        log.LogDebug($"Searching policies associated with feed \"{this.FeedName}\"...");

        var feedPolicies = PolicyMan.GetFeedPolicies(this.FeedId);
        var policyDescription = feedPolicies.Count == 1 ? "policy" : "policies";

        log.LogInformation($"Found {feedPolicies.Count} {policyDescription} to use for analysis.");

        // Starts at Compliant and only rises. Each package's result replaces it when greater, so
        // the final value is the highest result by enum order across all packages.
        var analysisResult = ComplianceAnalysisResult.Compliant;
        foreach (var imagePkg in imagePackages)
        {
            var packageVersionId = PackageVersionId.FromTable(imagePkg);

            log.LogDebug($"Checking compliance for \"{packageVersionId.Name}\" version \"{packageVersionId.Version}\"...");
            List<LicenseMan.FoundLicense>? licenses = null;
            List<VulnerabilityMan.PackageVulnerability>? vulnerabilities = null;
            // Vulnerabilities are looked up only when the feed enables them. Otherwise null is
            // passed on to the policy analysis.
            if (this.FeedConfig.VulnerabilitiesEnabled)
            {
                log.LogDebug("Detecting vulnerabilities...");
                vulnerabilities = VulnerabilityMan.GetVulnerabilitiesForPackageVersion(packageVersionId)!.ToList();
                log.LogInformation($"Found {vulnerabilities.Count} vulnerabilities.");
            }

            var analysis = PolicyMan.AnalyzePurl(feedPolicies, packageVersionId, licenses, vulnerabilities, log: log);
            ExtendedRichDescription packageComplianceIssuesDescription = analysis.GetComplianceIssuesDescription();

            // Only non-empty descriptions are logged: the short form at information level and the
            // long form at debug level.
            if (packageComplianceIssuesDescription.ShortDescription?.ToString() is { Length: > 0 } packageShortDesc)
                log.LogInformation(packageShortDesc);
            if (packageComplianceIssuesDescription.LongDescription?.ToString() is { Length: > 0 } packageLongDesc)
                log.LogDebug(packageLongDesc);

            if (analysisResult < analysis.AnalysisResult)
                analysisResult = analysis.AnalysisResult;
        }

        // Detail_Text stays null for a compliant image and otherwise names the worst result. The
        // result is saved before it is returned, so the reuse check above finds it on the next
        // call.
        var result = new DockerImageAnalyses
        {
            DockerImage_Id = image.DockerImage_Id,
            Analysis_Date = DateTime.UtcNow,
            Result_Code = PackageAnalysisResults.GetValue(analysisResult),
            Detail_Text = analysisResult > ComplianceAnalysisResult.Compliant ? $"At least one package is {analysisResult}" : null
        };

        await DB.DockerImages_SetAnalysisAsync(image.DockerImage_Id, result.Result_Code, result.Detail_Text);
        return result;
    }

    public async Task PromoteImageAsync(string repositoryName, string tagName, DockerFeed toDockerFeed, string? comments = null, string? username = null, CancellationToken cancellationToken = default)
    {
        var fromDockerFeed = this;
        // An unknown tag name throws before anything is written to the target feed.
        var srcTag = (await fromDockerFeed.GetRepositoryTagsAsync(repositoryName, false)).FirstOrDefault(t => string.Equals(t.Tag_Name, tagName, StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException("Tag not found.");

        // A separate context creates the target repository, copying the icon and descriptions from
        // the source, only when the target has no repository of that name. An existing target
        // repository is left as it is.
        using (var db = new DB.Context())
        {
            var srcRepo = await db.DockerImages_GetRepositoryByNameAsync(fromDockerFeed.FeedId, repositoryName)
                ?? throw new InvalidOperationException($"Repository {repositoryName} not found in source feed.");

            if (await db.DockerImages_GetRepositoryByNameAsync(toDockerFeed.FeedId, repositoryName) == null)
            {
                await db.DockerImages_CreateOrUpdateRepositoryAsync(toDockerFeed.FeedId, srcRepo.Repository_Name, srcRepo.RepositoryIcon_Url, srcRepo.ShortDescription_Text, srcRepo.FullDescription_Text);
            }
        }

        // If the source image record is not found, nothing further happens, and no promotion is
        // recorded.
        var srcImage = await DB.DockerImages_GetImageAsync(fromDockerFeed.FeedId, repositoryName, srcTag.Image_Digest);
        if (srcImage != null)
        {
            var destImage = await DB.DockerImages_GetImageAsync(toDockerFeed.FeedId, repositoryName, srcTag.Image_Digest);
            if (destImage == null)
            {
                // Blobs are copied unless both feeds use common blob storage. In that case both
                // pass null as the storage key and read the same shared directory, so the blobs
                // are already available to the target.
                if (!fromDockerFeed.UseCommonBlobStorage || !toDockerFeed.UseCommonBlobStorage)
                {
                    // Copies one blob by streaming it through the target's normal upload path,
                    // which recomputes the SHA-256 and throws if it differs from blobDigest. Blobs
                    // the target already has are skipped.
                    async Task PromoteBlobAsync(DockerDigest blobDigest, string? mediaTypeName)
                    {
                        if (await toDockerFeed.HasBlobAsync(blobDigest))
                            return;

                        // The config blob is passed without a media type, so the type is taken
                        // from the first source blob record for the digest. First throws if there
                        // is no such record.
                        if (string.IsNullOrEmpty(mediaTypeName))
                        {
                            var blob = (await DB.DockerBlobs_GetBlobsAsync(fromDockerFeed.UseCommonBlobStorage ? null : fromDockerFeed.FeedId, blobDigest.ToString())).First();
                            mediaTypeName = blob.MediaType_Name;
                        }

                        using var srcBlobStream = await fromDockerFeed.OpenBlobAsync(blobDigest);
                        var uploadId = await toDockerFeed.CreateUploadAsync(srcBlobStream);

                        await toDockerFeed.VerifyAndInstallBlobUpload(uploadId, blobDigest, mediaTypeName);
                    }

                    if (!string.IsNullOrEmpty(srcImage.ContainerConfigBlob_Digest))
                        await PromoteBlobAsync(srcImage.ContainerConfigBlobDigest, null);

                    // Layers are read by the source tag's image id and copied in order. Entries
                    // without a digest are skipped.
                    var srcLayers = await DB.DockerImages_GetImageLayersAsync(srcTag.DockerImage_Id);
                    foreach (var layer in srcLayers)
                    {
                        if (!string.IsNullOrEmpty(layer.Blob_Digest))
                            await PromoteBlobAsync(DockerDigest.Parse(layer.Blob_Digest!), layer.MediaType_Name);
                    }
                }

                // Creating the manifest here also applies the tag and refreshes the target's
                // virtual tags.
                await toDockerFeed.CreateManifestAsync(srcImage.Manifest!, repositoryName, tagName, true);
            }
            else
            {
                // The target already holds this digest, so only the tag moves. It is set,
                // overwriting any tag of that name, when it is absent or points at a different
                // image.
                var destTag = await DB.DockerImages_GetTagAsync(toDockerFeed.FeedId, destImage.Repository_Name, tagName);
                if (destTag == null || destTag.DockerImage_Id != destImage.DockerImage_Id)
                    await toDockerFeed.SetTagAsync(destImage.DockerImage_Id, tagName, (string?)null, true);
            }

            // The acting user falls back to the current user context when no username is given.
            await DB.Packages_RecordPackagePromotionAsync(
                srcImage.Repository_Name,
                tagName,
                null,
                fromDockerFeed.FeedName,
                toDockerFeed.FeedName,
                username ?? UserContext.Current?.UserInfo?.Name,
                comments,
                null
            ).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Returns the vulnerabilities that actually affect the packages in one image, together with
    /// their package-name and assessment rows. An image that is not found gives three empty lists,
    /// and empty arguments raise ArgumentNullException. The tag is passed as the image reference
    /// for the lookup.
    /// </summary>
    public async ValueTask<(List<PgvdVulnerabilities_Extended> vulnerabilities, List<PgvdPackageNames_Extended> packages, List<PgvdAssessments_Extended> assessments)> GetVulnerabilitiesForContainerAsync(string repositoryName, string tag)
    {
        if (string.IsNullOrEmpty(repositoryName))
            throw new ArgumentNullException(nameof(repositoryName));
        if (string.IsNullOrEmpty(tag))
            throw new ArgumentNullException(nameof(tag));

        var image = await DB.DockerImages_GetImageAsync(this.FeedId, repositoryName, tag);
        if (image == null)
        {
            return ([], [], []);
        }

        var packages = await DB.DockerImages_GetImagePackagesAsync(image.DockerImage_Id);

        var res = await DB.PgvdVulnerabilities_GetVulnerabilitiesForImageAsync(image.DockerImage_Id).ConfigureAwait(false);

        var filteredVulnerabilities = new List<PgvdVulnerabilities_Extended>();
        var filteredPackages = new List<PgvdPackageNames_Extended>();
        var filteredAssessments = new List<PgvdAssessments_Extended>();
        // A vulnerability is kept when a package in the image has the same package-name id and a
        // version inside its affected range. Versions are parsed by package type, so unsupported
        // types pass a null version to the range check.
        foreach (var vulnPackage in res.PgvdPackageNames_Extended)
        {
            if (packages.Any(p => p.PackageName_Id == vulnPackage.PackageName_Id && vulnPackage.AffectedVersions.IsVersionAffected(ParseDockerPackageVersion(p.PackageType_Name, p.Package_Version!))))
            {
                // The first match for a Pgvd_Id copies every vulnerability, package and assessment
                // row with that id, and later matches for the same id are skipped, so each id
                // appears once. Example: two affected packages both listed under id 7 add id 7's
                // rows once.
                if (!filteredVulnerabilities.Any(v => v.Pgvd_Id == vulnPackage.Pgvd_Id))
                {
                    filteredVulnerabilities.AddRange(res.PgvdVulnerabilities_Extended.Where(v => v.Pgvd_Id == vulnPackage.Pgvd_Id));
                    filteredPackages.AddRange(res.PgvdPackageNames_Extended.Where(p => p.Pgvd_Id == vulnPackage.Pgvd_Id));
                    filteredAssessments.AddRange(res.PgvdAssessments_Extended.Where(a => a.Pgvd_Id == vulnPackage.Pgvd_Id));
                }
            }
        }

        return (filteredVulnerabilities, filteredPackages, filteredAssessments);
    }

    /// <summary>
    /// Starts a resumable upload under a new GUID id and copies initialData into
    /// uploads/&lt;id&gt;. It then records the bytes written, the storage commit data and the
    /// partial SHA-256 state so that WriteBlobChunkAsync can continue the upload. Null initialData
    /// throws ArgumentNullException.
    /// </summary>
    public async Task<string> CreateUploadAsync(Stream? initialData, Action<int>? reportProgress = null)
    {
        if (initialData == null)
            throw new ArgumentNullException(nameof(initialData));

        var uploadId = Guid.NewGuid().ToString();
        await DB.DockerBlobs_StartUploadAsync(this.FeedIdOrNullIfUsingCommonBlobStorage, uploadId);

        using (var uploadStream = await this.BlobFileSystem.BeginResumableUploadAsync("uploads/" + uploadId).ConfigureAwait(false))
        {
            var hashState = await CalculatePartialSHA256AndCopyAsync(initialData, uploadStream, null, reportProgress).ConfigureAwait(false);
            // The value returned by CommitAsync is stored as additional data and handed back when
            // the upload is continued, cancelled or completed.
            var additionalData = await uploadStream.CommitAsync().ConfigureAwait(false);

            await DB.DockerBlobs_RecordChunkUploadAsync(this.FeedIdOrNullIfUsingCommonBlobStorage, uploadId, uploadStream.BytesWritten, additionalData!, hashState).ConfigureAwait(false);
        }

        return uploadId;
    }
    /// <summary>
    /// Appends one chunk to an existing upload and returns the running total. Example: 1000 bytes
    /// already received plus a 500-byte chunk records and returns 1500. An upload id that is
    /// unknown to either the records or the storage raises BlobUploadUnknown.
    /// </summary>
    public async Task<long> WriteBlobChunkAsync(string uploadId, Stream chunkStream, Action<int>? reportProgress = null)
    {
        if (string.IsNullOrEmpty(uploadId))
            throw new ArgumentNullException(nameof(uploadId));
        ArgumentNullException.ThrowIfNull(chunkStream);

        var uploadData = (await DB.DockerBlobs_GetUploadsAsync(Upload_Id: uploadId).ConfigureAwait(false)).FirstOrDefault();
        if (uploadData == null)
            throw DockerException.BlobUploadUnknown("blob upload unknown to registry");

        using var uploadStream = await this.BlobFileSystem.ContinueResumableUploadAsync("uploads/" + uploadId, uploadData.AdditionalData_Bytes).ConfigureAwait(false);
        if (uploadStream == null)
            throw DockerException.BlobUploadUnknown("blob upload unknown to registry");

        // Hashing resumes from the stored state, so the final digest covers all chunks in the
        // order they arrived.
        var hashState = await CalculatePartialSHA256AndCopyAsync(chunkStream, uploadStream, uploadData.HashState_Bytes, reportProgress).ConfigureAwait(false);
        var additionalData = await uploadStream.CommitAsync().ConfigureAwait(false);

        // An empty chunk makes the copy return a null state, so the stored state is kept instead
        // of being cleared.
        await DB.DockerBlobs_RecordChunkUploadAsync(this.FeedIdOrNullIfUsingCommonBlobStorage, uploadId, uploadData.BytesReceived_Count + uploadStream.BytesWritten, additionalData!, hashState ?? uploadData.HashState_Bytes).ConfigureAwait(false);

        return uploadData.BytesReceived_Count + uploadStream.BytesWritten;
    }
    /// <summary>
    /// Finishes an upload. The digest must be sha256 and must equal the hash of everything
    /// received; otherwise the partial file is discarded, the upload is closed and DigestInvalid is
    /// thrown. On success the file moves to its blob path, a blob record is created or updated with
    /// the received size, and the blob is scanned when layer scanning is on. Returns the blob size
    /// in bytes.
    /// </summary>
    public async Task<long> VerifyAndInstallBlobUpload(string uploadId, DockerDigest digest, string mediaType)
    {
        if (string.IsNullOrEmpty(uploadId))
            throw new ArgumentNullException(nameof(uploadId));
        if (digest == null)
            throw new ArgumentNullException(nameof(digest));
        if (!digest.IsSHA256)
            throw new ArgumentException("Digest must be sha256.");

        var uploadData = (await DB.DockerBlobs_GetUploadsAsync(null, uploadId).ConfigureAwait(false)).FirstOrDefault();
        if (uploadData == null)
            throw DockerException.BlobUploadUnknown("blob upload unknown to registry");

        var uploadFileName = "uploads/" + uploadId;
        // The digest comes from the accumulated hash state, not from rereading the uploaded file.
        var streamDigest = CompleteSHACalculation(uploadData.HashState_Bytes);

        if (!streamDigest.Equals(digest))
        {
            // Cancellation errors are swallowed, so the upload record is still closed and the
            // caller sees the digest error rather than a storage error.
            try
            {
                await this.BlobFileSystem.CancelResumableUploadAsync(uploadFileName, uploadData.AdditionalData_Bytes).ConfigureAwait(false);
            }
            catch
            {
            }

            await DB.DockerBlobs_CompleteUploadAsync(this.FeedIdOrNullIfUsingCommonBlobStorage, uploadId).ConfigureAwait(false);

            throw DockerException.DigestInvalid("provided digest did not match uploaded content");
        }

        // The target path has the same form as GetBlobPath, blobs/<algorithm>/<hex>. Overwrite is
        // allowed, so uploading a blob that already exists replaces the file with identical
        // content.
        await this.BlobFileSystem.CompleteResumableUploadAsync(uploadFileName, uploadData.AdditionalData_Bytes).ConfigureAwait(false);

        var finalBlobFileName = "blobs/" + streamDigest.Algorithm + "/" + streamDigest.ToHashString();
        await this.BlobFileSystem.MoveFileAsync(uploadFileName, finalBlobFileName, true).ConfigureAwait(false);

        int blobId;
        // Closing the upload and writing the blob record share one context, and the new blob id is
        // used by the scan below.
        using (var db = new DB.Context())
        {
            await db.DockerBlobs_CompleteUploadAsync(this.FeedIdOrNullIfUsingCommonBlobStorage, uploadId).ConfigureAwait(false);
            blobId = (await db.DockerBlobs_CreateOrUpdateBlobAsync(this.FeedIdOrNullIfUsingCommonBlobStorage, streamDigest.ToString(), uploadData.BytesReceived_Count, AH.NullIf(mediaType, string.Empty)).ConfigureAwait(false)).Value;
        }

        // Blobs under 2 MiB (2 * 1024 * 1024 = 2,097,152 bytes) are scanned inline, and larger
        // ones get a ScanDockerBlobsExecution created for later processing. Scan errors are logged
        // and never fail the upload.
        if (this.FeedConfig.EnableLayerScanning)
        {
            try
            {
                if (uploadData.BytesReceived_Count < 2 * 1024 * 1024)
                {
                    var blobData = await DB.DockerBlobs_GetBlobFromIdAsync(blobId).ConfigureAwait(false);
                    using var stream = await this.OpenBlobAsync(digest).ConfigureAwait(false);
                    await DockerBlobScanner.ScanBlobAsync(blobData, stream, this);
                }
                else
                {
                    int executionId = DB.Executions_CreateExecution(
                        DateTime.UtcNow,
                        "O",
                        null,
                        $"Scan Docker Blob #{blobId}",
                        Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(new ScanDockerBlobsExecution
                        {
                            DockerBlobId = blobId
                        })
                    ).Value;
                    this.LogDebug($"Created execution (id={executionId}) to scan uploaded blob (id={blobId}).");
                }
            }
            catch (Exception ex)
            {
                this.LogError($"Error scanning blob {streamDigest}", ex);
            }
        }

        return uploadData.BytesReceived_Count;
    }
    /// <summary>
    /// Throws BlobUnknown, rather than returning null, when storage has no file for the digest.
    /// </summary>
    public async Task<Stream> OpenBlobAsync(DockerDigest digest)
    {
        if (digest == null)
            throw new ArgumentNullException(nameof(digest));

        var stream = await this.BlobFileSystem.OpenDockerBlobAsync(digest).ConfigureAwait(false);
        if (stream == null)
            throw DockerException.BlobUnknown("blob unknown to registry");

        return stream;
    }

    /// <summary>
    /// Lists the config blob and the layer blobs that a manifest needs but HasBlobAsync does not
    /// find. Layers that carry URLs are never reported, and a manifest without layers is checked
    /// only for its config.
    /// </summary>
    public async Task<IReadOnlyCollection<DockerDigest>> GetMissingBlobsAsync(DockerManifest manifest)
    {
        ArgumentNullException.ThrowIfNull(manifest);

        var missing = new List<DockerDigest>();

        if (manifest.Config?.Digest != null && !await this.HasBlobAsync(manifest.Config.Digest))
            missing.Add(manifest.Config.Digest);

        if (manifest.Layers != null)
        {
            foreach (var layer in manifest.Layers)
            {
                if (layer.Urls.Count == 0 && !await this.HasBlobAsync(layer.Digest))
                    missing.Add(layer.Digest);
            }
        }

        return missing;
    }

    /// <summary>
    /// Stores a pushed manifest. It computes the SHA-256, optionally checks it against
    /// validateDigest, creates the image record (linking the config blob for schema 2), writes the
    /// layer summary, notifies on tagged pushes, saves the manifest file and refreshes virtual
    /// tags. Returns the computed digest.
    /// </summary>
    public async Task<DockerDigest> CreateManifestAsync(DockerManifest manifest, string repositoryName, string? tag, bool updateVirtualTags = true, long? downloadCount = null, DateTime? publishedDate = null, string? canonicalTag = null, DockerDigest? validateDigest = null)
    {
        if (manifest == null)
            throw new ArgumentNullException(nameof(manifest));

        var digest = manifest.CalculateSHA256();
        if (validateDigest != null && !digest.Equals(validateDigest))
        {
            throw new ArgumentException($"Calculated digest {digest} does not match expected digest {validateDigest}.");
        }

        int? configBlobId = null;
        // Only schema version 2 manifests link a config blob. If no blob record is found, the
        // image is stored without one.
        if (manifest.SchemaVersion == 2)
        {
            var configBlob = (await this.Db.DockerBlobs_GetBlobsAsync(Feed_Id: this.FeedIdOrNullIfUsingCommonBlobStorage, Blob_Digest: manifest.Config?.Digest?.ToString()).ConfigureAwait(false)).FirstOrDefault();
            configBlobId = configBlob?.DockerBlob_Id;
        }

        // downloadCount is narrowed to int, so in an unchecked context values above int.MaxValue
        // wrap around.
        int imageId = (await this.Db.DockerImages_CreateImageAsync(this.FeedId, repositoryName, tag, digest.ToString(), manifest.GetRawBytes(), false, configBlobId, downloadCount is null ? null : (int)downloadCount, publishedDate, canonicalTag).ConfigureAwait(false)).Value;
        await WriteExtendedImageData(this.Db, imageId, manifest).ConfigureAwait(false);

        // Notifications go out only when a tag is given; a push by digest alone sends none.
        if (!string.IsNullOrEmpty(tag))
            SendDockerNotifications(digest.ToString(), repositoryName, tag, "PKGADD");

        using (var stream = await this.FileSystem.CreateDockerManifestAsync(digest).ConfigureAwait(false))
        {
            manifest.Save(stream);
        }

        // Replication passes false here, so its untagged images do not trigger a recompute.
        if (updateVirtualTags)
            await this.EnsureVirtualTagsAsync(repositoryName).ConfigureAwait(false);

        return digest;
    }

    /// <summary>
    /// Removes one tag and, while replication is configured, records a tag deletion with version
    /// code "3", the same code GetPackagesAsync uses for tags. Virtual tags are not recomputed
    /// here.
    /// </summary>
    public async Task DeleteTagAsync(string repositoryName, string tag)
    {
        if (string.IsNullOrEmpty(repositoryName))
            throw new ArgumentNullException(nameof(repositoryName));
        if (string.IsNullOrEmpty(tag))
            throw new ArgumentNullException(nameof(tag));

        await this.Db.DockerImages_DeleteTagAsync(this.FeedId, repositoryName, tag).ConfigureAwait(false);

        await this.RecordPackageDeleteAsync(this.Db, repositoryName, tag, "3", "tag").ConfigureAwait(false);
    }
    /// <summary>
    /// Deletes several tags, optionally along with the images they pointed to, then recomputes
    /// virtual tags for the whole feed.
    /// </summary>
    public async Task DeleteTagsAsync(string repositoryName, IEnumerable<string> tagNames, bool deleteImages)
    {
        if (string.IsNullOrEmpty(repositoryName))
            throw new ArgumentNullException(nameof(repositoryName));
        if (tagNames == null)
            throw new ArgumentNullException(nameof(tagNames));

        // Image ids and digests are captured before the tags are removed, because afterwards the
        // tag-to-image link no longer exists. Matching ignores case.
        var tags = await this.GetRepositoryTagsAsync(repositoryName, false).ConfigureAwait(false);
        var imagesToDelete = tags.Where(t => tagNames.Contains(t.Tag_Name, StringComparer.OrdinalIgnoreCase)).Select(t => (t.DockerImage_Id, t.Image_Digest)).ToList();

        foreach (var tag in tagNames)
            await this.DeleteTagAsync(repositoryName, tag).ConfigureAwait(false);

        if (deleteImages)
        {
            foreach (var (imageId, digest) in imagesToDelete)
            {
                await this.Db.DockerImages_DeleteImageAsync(this.FeedId, repositoryName, digest).ConfigureAwait(false);
                await this.FileSystem.DeleteDockerManifestAsync(DockerDigest.Parse(digest)).ConfigureAwait(false);

                await this.RecordPackageDeleteAsync(this.Db, repositoryName, digest.ToString(), "2", "image").ConfigureAwait(false);
            }
        }

        // The parameterless overload walks every image in the feed and recomputes each one's
        // repository, not just this repository.
        await this.EnsureVirtualTagsAsync().ConfigureAwait(false);
    }
    /// <summary>
    /// Deletes the image record and its manifest file, recomputes virtual tags for the repository,
    /// then records an image deletion with version code "2".
    /// </summary>
    public async Task DeleteImageAsync(string repositoryName, DockerDigest digest)
    {
        if (string.IsNullOrEmpty(repositoryName))
            throw new ArgumentNullException(nameof(repositoryName));
        if (digest == null)
            throw new ArgumentNullException(nameof(digest));

        await this.Db.DockerImages_DeleteImageAsync(this.FeedId, repositoryName, digest.ToString()).ConfigureAwait(false);
        await this.FileSystem.DeleteDockerManifestAsync(digest).ConfigureAwait(false);
        await this.EnsureVirtualTagsAsync(repositoryName).ConfigureAwait(false);

        await this.RecordPackageDeleteAsync(this.Db, repositoryName, digest.ToString(), "2", "image").ConfigureAwait(false);
    }
    /// <summary>
    /// Stores a manifest fetched through a connector. Layer blobs without a record are fetched
    /// first, then the image is recorded as cached and its manifest file saved. Virtual tags and
    /// notifications are not touched.
    /// </summary>
    public async Task CacheManifestAsync(DockerConnector connector, DockerManifest manifest, string repositoryName, string? tag)
    {
        if (manifest == null)
            throw new ArgumentNullException(nameof(manifest));

        // Layer failures are logged inside CacheManifestLayerAsync and do not stop the manifest
        // from being stored.
        await this.CacheManifestLayersAsync(connector.ConnectorId, repositoryName, manifest).ConfigureAwait(false);

        using var db = new DB.Context();

        int? configBlobId = null;
        if (manifest.SchemaVersion == 2)
        {
            var configBlob = (await db.DockerBlobs_GetBlobsAsync(Feed_Id: this.FeedIdOrNullIfUsingCommonBlobStorage, Blob_Digest: manifest.Config?.Digest?.ToString()).ConfigureAwait(false)).FirstOrDefault();
            configBlobId = configBlob?.DockerBlob_Id;
        }

        DockerDigest digest = manifest.CalculateSHA256();
        int imageId = (await db.DockerImages_CreateImageAsync(this.FeedId, repositoryName, tag, digest.ToString(), manifest.GetRawBytes(), true, configBlobId).ConfigureAwait(false)).Value;
        await WriteExtendedImageData(db, imageId, manifest).ConfigureAwait(false);

        using var stream = await this.FileSystem.CreateDockerManifestAsync(digest).ConfigureAwait(false);
        manifest.Save(stream);
    }
    /// <summary>
    /// Returns the local image for the reference, or asks connectors when the image is not stored
    /// or only cached. The first connector that includes the repository and returns a manifest
    /// decides the result; if its digest equals the locally cached one, the local record is kept.
    /// </summary>
    public async Task<DockerImages_Extended?> GetImageAsync(string repositoryName, DockerImageReference reference, bool queryConnectors = false, bool cacheManifest = false)
    {
        var manifest = await this.Db.DockerImages_GetImageAsync(this.FeedId, repositoryName, (string)reference).ConfigureAwait(false);

        if (manifest == null || manifest.Cached_Indicator)
        {
            if (queryConnectors)
            {
                var rName = DockerRepositoryName.Parse(repositoryName);
                foreach (var connector in this.Connectors)
                {
                    if (!connector.IsPackageIncluded(repositoryName))
                        continue;

                    // Any connector error is swallowed and the next connector is tried. If none
                    // succeeds, the local record, which may be null, is returned.
                    try
                    {
                        var resultManifest = await connector.GetManifestAsync(rName, (string)reference).ConfigureAwait(false);
                        if (resultManifest == null)
                            continue;

                        var actualDigest = resultManifest.CalculateSHA256();
                        // A matching digest means the cached copy is current, so the loop stops
                        // and the local record is returned.
                        if (manifest != null && DockerDigest.Parse(manifest.Image_Digest) == actualDigest)
                            break; 

                        // The returned record is built in memory with ManifestJson_Bytes null. It
                        // is stored only when cacheManifest is set and the feed caches connectors,
                        // and even then this object keeps its null bytes.
                        var newManifest = new DockerImages_Extended
                        {
                            Feed_Id = this.FeedId,
                            Repository_Name = repositoryName,
                            Image_Digest = actualDigest!.ToString(),
                            Manifest = resultManifest,
                            ManifestJson_Bytes = null
                        };

                        if (cacheManifest && this.CacheConnectors)
                        {
                            await this.CacheManifestAsync(connector, resultManifest, repositoryName, (string)reference).ConfigureAwait(false);
                            newManifest.Published_Date = DateTime.UtcNow;
                            newManifest.Cached_Indicator = true;
                        }

                        return newManifest;
                    }
                    catch
                    {
                    }
                }
            }
        }

        return manifest;
    }
    /// <summary>
    /// A local repository is matched by exact name, ignoring case. Otherwise the first connector
    /// repository with that name is returned as an unsaved record. Connector errors here are not
    /// caught.
    /// </summary>
    public async Task<DockerRepositories_Extended?> GetRepositoryAsync(string repositoryName)
    {
        var repo = (await this.Db.DockerImages_GetRepositoriesAsync(this.FeedId, repositoryName).ConfigureAwait(false)).FirstOrDefault(r => string.Equals(r.Repository_Name, repositoryName, StringComparison.OrdinalIgnoreCase));
        if (repo != null)
            return repo;

        foreach (var connector in this.Connectors)
        {
            foreach (var connectorRepo in await connector.GetRepositoriesAsync(repositoryName).ConfigureAwait(false))
            {
                if (string.Equals(connectorRepo.ToString(), repositoryName, StringComparison.OrdinalIgnoreCase))
                    return new DockerRepositories_Extended { Feed_Id = this.FeedId, Repository_Name = connectorRepo.ToString() };
            }
        }

        return null;
    }
    /// <summary>
    /// Merges local repositories with those from each connector and drops names already seen,
    /// ignoring case. A connector that answers 404 is reported as not supporting search and any
    /// other exception is reported with its message; neither stops the remaining connectors.
    /// </summary>
    public async Task<ResultSetWithErrors<DockerRepositories_Extended>> GetRepositoriesAsync(string? searchTerm)
    {
        var results = await this.Db.DockerImages_GetRepositoriesAsync(this.FeedId, searchTerm).ConfigureAwait(false);
        var errors = new List<string>();

        if (this.Connectors.Count > 0)
        {
            // ToList gives a fresh list that the connector results are appended to.
            results = results.ToList();

            var inResults = results.Select(r => r.Repository_Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
            foreach (var connector in Connectors)
            {
                try
                {
                    var repositories = await connector.GetRepositoriesAsync(searchTerm).ConfigureAwait(false);
                    foreach (var item in repositories)
                    {
                        if (inResults.Add(item.ToString()))
                        {
                            results.Add(new DockerRepositories_Extended
                            {
                                Feed_Id = this.FeedId,
                                Repository_Name = item.ToString()
                            });
                        }
                    }
                }
                catch (Exception ex) when (ex is WebException { Response: HttpWebResponse { StatusCode: HttpStatusCode.NotFound } } or DockerException { StatusCode: 404 })
                {
                    errors.Add("The \"" + AH.CoalesceString(connector.ConnectorName, connector.ConnectorUrl) + "\" connector does not support listing/searching.");
                }
                catch (Exception ex)
                {
                    errors.Add("An error occurred while accessing connector " + AH.CoalesceString(connector.ConnectorName, connector.ConnectorUrl) + ": " + ex.Message);
                }
            }
        }

        return new ResultSetWithErrors<DockerRepositories_Extended>(results, errors.ToList());
    }
    /// <summary>
    /// A blob counts as present only when a record exists under the current storage key and the
    /// file exists at GetBlobPath. A record without a file returns false.
    /// </summary>
    public async Task<bool> HasBlobAsync(DockerDigest digest)
    {
        ArgumentNullException.ThrowIfNull(digest);
        bool found = (await DB.DockerBlobs_GetBlobsAsync(this.UseCommonBlobStorage ? null : this.FeedId, digest.ToString()).ConfigureAwait(false)).FirstOrDefault() != null;
        if (found)
            found = await this.BlobFileSystem.FileExistsAsync(GetBlobPath(digest)).ConfigureAwait(false);

        return found;
    }

    public Task<IList<DockerImages_Extended>> GetRepositoryImagesAsync(string repositoryName) 
        => this.Db.DockerImages_GetImagesAsync(this.FeedId, repositoryName);
    public Task<DB.Outputs.PgvdVulnerabilities_GetDockerVulnerabilities> GetDockerVulnerabilities24Async(int count) 
        => this.Db.PgvdVulnerabilities_GetDockerVulnerabilitiesAsync(this.FeedId, 0, count);

    /// <summary>
    /// Uses the same filtering as GetVulnerabilitiesForContainerAsync over every package seen in
    /// any image of the repository.
    /// </summary>
    public async Task<(List<PgvdVulnerabilities_Extended> vulnerabilities, List<PgvdPackageNames_Extended> packages, List<PgvdAssessments_Extended> assessments)> GetRepositoryVulnerabilitiesAsync(int dockerRepositoryId)
    {
        var packages = await DB.DockerImages_GetImagePackagesByRepositoryAsync(dockerRepositoryId);

        var res = await DB.PgvdVulnerabilities_GetVulnerabilitiesForRepositoryAsync(dockerRepositoryId).ConfigureAwait(false);

        var filteredVulnerabilities = new List<PgvdVulnerabilities_Extended>();
        var filteredPackages = new List<PgvdPackageNames_Extended>();
        var filteredAssessments = new List<PgvdAssessments_Extended>();
        foreach (var vulnPackage in res.PgvdPackageNames_Extended)
        {
            if (packages.Any(p => p.PackageName_Id == vulnPackage.PackageName_Id && vulnPackage.AffectedVersions.IsVersionAffected(ParseDockerPackageVersion(p.PackageType_Name, p.Package_Version!))))
            {
                if (!filteredVulnerabilities.Any(v => v.Pgvd_Id == vulnPackage.Pgvd_Id))
                {
                    filteredVulnerabilities.AddRange(res.PgvdVulnerabilities_Extended.Where(v => v.Pgvd_Id == vulnPackage.Pgvd_Id));
                    filteredPackages.AddRange(res.PgvdPackageNames_Extended.Where(p => p.Pgvd_Id == vulnPackage.Pgvd_Id));
                    filteredAssessments.AddRange(res.PgvdAssessments_Extended.Where(a => a.Pgvd_Id == vulnPackage.Pgvd_Id));
                }
            }
        }

        return (filteredVulnerabilities, filteredPackages, filteredAssessments);
    }
    /// <summary>
    /// Uses the same filtering, keyed directly by image id.
    /// </summary>
    public async Task<(List<PgvdVulnerabilities_Extended> vulnerabilities, List<PgvdPackageNames_Extended> packages, List<PgvdAssessments_Extended> assessments)> GetImageVulnerabilitiesAsync(int imageId)
    {
        var packages = await DB.DockerImages_GetImagePackagesAsync(imageId);

        var res = await DB.PgvdVulnerabilities_GetVulnerabilitiesForImageAsync(imageId).ConfigureAwait(false);

        var filteredVulnerabilities = new List<PgvdVulnerabilities_Extended>();
        var filteredPackages = new List<PgvdPackageNames_Extended>();
        var filteredAssessments = new List<PgvdAssessments_Extended>();
        foreach (var vulnPackage in res.PgvdPackageNames_Extended)
        {
            if (packages.Any(p => p.PackageName_Id == vulnPackage.PackageName_Id && vulnPackage.AffectedVersions.IsVersionAffected(ParseDockerPackageVersion(p.PackageType_Name, p.Package_Version!))))
            {
                if (!filteredVulnerabilities.Any(v => v.Pgvd_Id == vulnPackage.Pgvd_Id))
                {
                    filteredVulnerabilities.AddRange(res.PgvdVulnerabilities_Extended.Where(v => v.Pgvd_Id == vulnPackage.Pgvd_Id));
                    filteredPackages.AddRange(res.PgvdPackageNames_Extended.Where(p => p.Pgvd_Id == vulnPackage.Pgvd_Id));
                    filteredAssessments.AddRange(res.PgvdAssessments_Extended.Where(a => a.Pgvd_Id == vulnPackage.Pgvd_Id));
                }
            }
        }

        return (filteredVulnerabilities, filteredPackages, filteredAssessments);
    }

    /// <summary>
    /// A repository name that is not found is ignored.
    /// </summary>
    public async Task DeleteRepositoryAsync(string repositoryName)
    {
        var repository = await this.Db.DockerImages_GetRepositoryByNameAsync(this.FeedId, repositoryName).ConfigureAwait(false);
        if (repository != null)
            await this.DeleteRepositoryAsync(repository).ConfigureAwait(false);
    }
    /// <summary>
    /// Deletes every image first, each of which recomputes virtual tags and records its own
    /// deletion. Then it deletes the repository record and records a repository deletion with
    /// version code "0" and a null group.
    /// </summary>
    public async Task DeleteRepositoryAsync(DockerRepositories_Extended repository)
    {
        var images = await this.GetRepositoryImagesAsync(repository.Repository_Name).ConfigureAwait(false);
        foreach (var image in images)
            await this.DeleteImageAsync(repository.Repository_Name, image.ImageDigest).ConfigureAwait(false);

        await this.Db.DockerImages_DeleteRepositoryAsync(repository.DockerRepository_Id).ConfigureAwait(false);

        await this.RecordPackageDeleteAsync(this.Db, null, repository.Repository_Name, "0", "repo").ConfigureAwait(false);
    }
    /// <summary>
    /// Returns local tags and, with queryConnectors, adds a placeholder row for each connector tag
    /// whose name is not already present (ignoring case). Placeholders carry only Tag_Name, and
    /// their other non-nullable fields hold null, so callers must not read them. Connector errors
    /// are ignored.
    /// </summary>
    public async Task<IEnumerable<DockerRepositoryTags_Extended>> GetRepositoryTagsAsync(string repositoryName, bool queryConnectors = true)
    {
        var tags = await this.Db.DockerImages_GetTagsAsync(this.FeedId, repositoryName).ConfigureAwait(false);

        if (!queryConnectors || this.Connectors.Count == 0)
            return tags;

        tags = tags.ToList();
        var inResults = tags.Select(t => t.Tag_Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var connector in Connectors)
        {
            try
            {
                var connectorTags = await connector.GetTagsAsync(DockerRepositoryName.Parse(repositoryName)).ConfigureAwait(false);
                foreach (var t in connectorTags)
                {
                    if (inResults.Add(t))
                    {
                        tags.Add(new DockerRepositoryTags_Extended
                        {
                            Tag_Name = t,
                            Feed_Name = null!,
                            FeedType_Name = null!,
                            Image_Digest = null!,
                            Repository_Name = null!
                        });
                    }
                }
            }
            catch
            {
            }
        }

        return tags;
    }

    /// <summary>
    /// Image feeds have no single version syntax, so the base parser throws. Package versions found
    /// inside images go through ParseDockerPackageVersion.
    /// </summary>
    public override PackageVersion ParseVersion(string s) => throw new NotSupportedException();
    /// <summary>
    /// Chooses the parser from the package type: deb, apk and rpm have parsers, and any other type
    /// or a null version gives null.
    /// </summary>
    public PackageVersion? ParseDockerPackageVersion(string packageType, string version)
    {
        if (version == null)
            return null;
        return packageType switch
        {
            "deb" => PackageVersion<Debian2Version>.Parse(version, null),
            "apk" => PackageVersion<Apk.ApkVersion>.Parse(version, null),
            "rpm" => PackageVersion<Rpm.FullRpmVersion>.Parse(version, null),
            _ => null
        };
    }

    /// <summary>
    /// Removes every image marked as cached, inside one transaction that is committed at the end. A
    /// failure on one image is logged and the loop carries on.
    /// </summary>
    public override async Task ClearCacheAsync()
    {
        using var db = new DB.Context();
        db.BeginTransaction();

        var images = await db.DockerImages_GetImagesAsync(Feed_Id: this.FeedId).ConfigureAwait(false);
        foreach (var manifest in images)
        {
            if (!manifest.Cached_Indicator)
                continue;
            try
            {
                this.LogDebug($"Deleting manifest {manifest.Image_Digest} from {manifest.Repository_Name}...");
                await db.DockerImages_DeleteImageAsync(this.FeedId, manifest.Repository_Name, manifest.Image_Digest).ConfigureAwait(false);
                await this.FileSystem.DeleteDockerManifestAsync(DockerDigest.Parse(manifest.Image_Digest)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                this.LogError($"Unable to delete manifest {manifest.Image_Digest}: {ex.Message}");
            }
        }

        db.CommitTransaction();
    }
    /// <summary>
    /// Writes a connector blob straight to its final path while hashing it, and if the hash differs
    /// from digest it deletes the file and throws InvalidDataException. Otherwise it records the
    /// blob as cached with the stored size and scans it in the same way as an upload. Only sha256
    /// digests are accepted.
    /// </summary>
    public async Task<DockerBlobs> CacheBlobAsync(DockerDigest digest, Stream stream, string? mediaType)
    {
        if (!digest.IsSHA256)
            throw new ArgumentException("Digest must be sha256.");

        var blobFileName = "blobs/" + digest.Algorithm + "/" + digest.ToHashString();

        DockerDigest? calculatedDigest;

        using (var blobStream = await this.BlobFileSystem.CreateFileAsync(blobFileName, FileAccessHints.Sequential).ConfigureAwait(false))
        {
            var state = await CalculatePartialSHA256AndCopyAsync(stream, blobStream, null).ConfigureAwait(false);
            calculatedDigest = CompleteSHACalculation(state!);
        }

        if (digest != calculatedDigest)
        {
            // Delete errors are swallowed, so the caller sees the digest mismatch.
            try
            {
                await this.BlobFileSystem.DeleteFileAsync(blobFileName).ConfigureAwait(false);
            }
            catch
            {
            }

            throw new InvalidDataException("digest for blob " + digest + " is " + calculatedDigest);
        }

        var blobInfo = await this.BlobFileSystem.GetInfoAsync(blobFileName).ConfigureAwait(false);

        int? blobId = await DB.DockerBlobs_CreateOrUpdateBlobAsync(this.FeedIdOrNullIfUsingCommonBlobStorage, digest.ToString(), blobInfo.Size, mediaType, true).ConfigureAwait(false);

        if (this.FeedConfig.EnableLayerScanning)
        {
            try
            {
                // Same 2 MiB threshold as uploads: smaller blobs are scanned inline and larger
                // ones queue an execution.
                if (blobInfo.Size < 2 * 1024 * 1024)
                {
                    var blobData = await DB.DockerBlobs_GetBlobFromIdAsync(blobId).ConfigureAwait(false);
                    using var stream2 = await this.OpenBlobAsync(digest).ConfigureAwait(false);
                    await DockerBlobScanner.ScanBlobAsync(blobData, stream2, this);
                }
                else
                {
                    int executionId = DB.Executions_CreateExecution(
                        DateTime.UtcNow,
                        "O",
                        null,
                        $"Scan Docker Blob #{blobId}",
                        Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(new ScanDockerBlobsExecution
                        {
                            DockerBlobId = blobId
                        })
                    ).Value;
                    this.LogDebug($"Created execution (id={executionId}) to scan uploaded blob (id={blobId}).");
                }
            }
            catch (Exception ex)
            {
                this.LogError($"Error scanning blob {digest}", ex);
            }
        }

        // Built from local values rather than read back. Blob_Size falls back to 0 when the file
        // system reports no size, and the download count starts at 0.
        return new DockerBlobs
        {
            Feed_Id = this.FeedIdOrNullIfUsingCommonBlobStorage,
            Blob_Digest = digest.ToString(),
            Blob_Size = blobInfo.Size.GetValueOrDefault(),
            MediaType_Name = mediaType,
            Cached_Indicator = true,
            Download_Count = 0,
            LastRequested_Date = null
        };
    }
    /// <summary>
    /// Uses the feed's own context; the overload below takes one from the caller.
    /// </summary>
    public Task SetTagAsync(int dockerImageId, string tagName, string? comments, bool overwrite) 
        => SetTagAsync(this.Db, dockerImageId, tagName, comments, overwrite);
    /// <summary>
    /// Tags an image by id. With overwrite, any tag of that name in the image's repository is
    /// removed first. Comments are trimmed before storing. Afterwards the feed is marked
    /// repackaged, virtual tags are recomputed and a notification is sent.
    /// </summary>
    public async Task SetTagAsync(DB.Context db, int dockerImageId, string tagName, string? comments, bool overwrite)
    {
        var image = await db.DockerImages_GetImageByIdAsync(dockerImageId).ConfigureAwait(false);

        if (overwrite)
            await db.DockerImages_DeleteTagAsync(image.Feed_Id, image.Repository_Name, tagName).ConfigureAwait(false);

        await db.DockerImages_CreateTagAsync(image.DockerImage_Id, tagName, AH.NullIf(comments?.Trim(), string.Empty)).ConfigureAwait(false);

        this.SetRepackaged(true);

        await this.EnsureVirtualTagsAsync(image.Repository_Name).ConfigureAwait(false);
        this.SendDockerNotifications(image.Image_Digest, image.Repository_Name, tagName, "PKGADD");
    }
    /// <summary>
    /// Runs the per-repository recompute once per image, so a repository with several images is
    /// recomputed several times.
    /// </summary>
    public async Task EnsureVirtualTagsAsync()
    {
        var images = await this.Db.DockerImages_GetImagesAsync(Feed_Id: this.FeedId).ConfigureAwait(false);
        foreach (var image in images)
            await this.EnsureVirtualTagsAsync(image.Repository_Name).ConfigureAwait(false);
    }
    /// <summary>
    /// Parses the config blob as JSON, and content that fails to parse gives null. A blob that is
    /// not stored throws from OpenBlobAsync.
    /// </summary>
    public async Task<ContainerConfigFile?> GetContainerConfigFileAsync(DockerDigest configBlobDigest)
    {
        using var stream = await this.OpenBlobAsync(configBlobDigest).ConfigureAwait(false);
        if (stream == null)
            return null;

        try
        {
            using var jsonReader = new JsonTextReader(new StreamReader(stream, PrivobexLib.UTF8Encoding));
            JObject jobj = await JObject.LoadAsync(jsonReader).ConfigureAwait(false);
            return new ContainerConfigFile(jobj);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Deletes blob records and files that no image manifest references. A null feedId targets
    /// blobs stored with no feed id in the shared directory; otherwise the feed's blob storage is
    /// used. Progress starts at 0 and reaches 100 after the last blob, and with RetentionDryRun set
    /// the blobs are only logged.
    /// </summary>
    public static async Task GarbageCollectAsync(int? feedId, ILogSink log, Action<int?>? reportProgress = null)
    {
        reportProgress?.Invoke(0);

        // The rooted set is each image's config blob plus every layer digest in its manifest.
        // Manifest lists without layers add nothing.
        var usedBlobs = new HashSet<DockerDigest>();

        log.LogDebug("Gathering list of all rooted blobs...");
        foreach (var image in DB.Context.Default.DockerImages_GetImages(feedId))
        {
            if (image.ContainerConfigBlob_Id != null)
                usedBlobs.Add(image.ContainerConfigBlobDigest);

            DockerManifest manifest;
            try
            {
                manifest = new DockerManifest(image.ManifestJson_Bytes);
            }
            catch (Exception ex)
            {
                log.LogError("Image " + image.Image_Digest + " has invalid manifest: " + ex.Message);
                continue;
            }

            if (manifest.Layers != null)
            {
                foreach (var layer in manifest.Layers)
                    usedBlobs.Add(layer.Digest);
            }
        }

        log.LogDebug($"Found total of {usedBlobs.Count} rooted blobs; finding unreferenced blobs...");

        // The Where keeps only blobs whose owner equals feedId exactly, so a null feedId keeps
        // only shared blobs.
        var allBlobs = (await DB.DockerBlobs_GetBlobsAsync(feedId)).Where(b => b.Feed_Id == feedId)
            .Select(b => DockerDigest.Parse(b.Blob_Digest));

        var unreferencedBlobs = allBlobs.Where(d => !usedBlobs.Contains(d)).ToList();
        log.LogDebug($"Found {unreferencedBlobs.Count} unreferenced blobs.");

        using var feed = feedId != null ? GetDockerFeed(feedId.Value) : null;

        var fileSystem = feed != null ? feed.BlobFileSystem : new DirectoryFileSystem(AlreFenConfig.Storage.DockerBlobStorageLibrary);

        for (int i = 0; i < unreferencedBlobs.Count; i++)
        {
            // Percentage after each blob, by integer division. Example: 3 blobs report 33, 66 and
            // 100.
            reportProgress?.Invoke((i + 1) * 100 / unreferencedBlobs.Count);

            var digest = unreferencedBlobs[i];
            log.LogInformation($"Deleting blob {digest}...");

            if (!AlreFenConfig.Feeds.RetentionDryRun)
            {
                await DB.DockerBlobs_DeleteBlobAsync(feedId, digest.ToString());
                await fileSystem.DeleteDockerBlobAsync(digest);
            }
        }
    }

    /// <summary>
    /// Returns one replication item by file type: a repository as JSON, an image as its manifest
    /// bytes, a blob as its stored file, and a tag as JSON. Items that are not found give null, and
    /// unknown types throw NotSupportedException.
    /// </summary>
    async Task<FeedSyncPackageInfo?> IPackageReplicationFeed.GetPackageAsync(ReplicationPackageId packageId, FeedSyncContext context, CancellationToken cancellationToken)
    {
        const string RepoFile = "repo";
        const string ImageFile = "image";
        const string BlobFile = "blob";
        const string TagFile = "tag";

        switch (packageId.FileType)
        {
            case RepoFile:
                var repo = await this.Db.DockerImages_GetRepositoryByNameAsync(this.FeedId, packageId.Name).ConfigureAwait(false);
                if (repo == null)
                    return null;

                return new FeedSyncPackageInfo(packageId, CreateRepoJson(repo)) { PublishDate = repo.Modified_Date };

            case ImageFile:
                var image = (await this.Db.DockerImages_GetImageFromDigestAsync(this.FeedId, packageId.Name).ConfigureAwait(false)).FirstOrDefault();
                if (image == null)
                    return null;

                return new FeedSyncPackageInfo(packageId, new MemoryStream(image.ManifestJson_Bytes!, false)) { DownloadCount = image.Download_Count, PublishDate = image.Published_Date };

            // The blob record is used only for its download count; a blob file without a record is
            // still returned, with a count of 0.
            case BlobFile:
                var blobImage = (await this.Db.DockerBlobs_GetBlobsAsync(this.FeedId, packageId.Name).ConfigureAwait(false)).FirstOrDefault();
                var blob = await this.BlobFileSystem.OpenDockerBlobAsync(DockerDigest.Parse(packageId.Name));
                if (blob == null)
                    return null;

                return new FeedSyncPackageInfo(packageId, blob) { DownloadCount = blobImage?.Download_Count ?? 0 };

            // Tags are looked up in the repository named by Group and matched by exact,
            // case-sensitive name.
            case TagFile:
                var tag = (await this.Db.DockerImages_GetTagsAsync(this.FeedId, packageId.Group).ConfigureAwait(false)).FirstOrDefault(t => t.Tag_Name == packageId.Name);
                if (tag == null)
                    return null;

                return new FeedSyncPackageInfo(packageId, CreateTagJson(tag)) { PublishDate = tag.Created_Date };

            default:
                throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Installs a replication item, dispatching on the file type names that GetPackageAsync uses.
    /// Unknown types throw NotSupportedException.
    /// </summary>
    Task IPackageReplicationFeed.InstallPackageAsync(FeedSyncPackageInfo package, FeedSyncContext context, CancellationToken cancellationToken)
    {
        switch (package.PackageId.FileType)
        {
            case "image":
                return this.CreateImageFromManifestAsync(package, package.PackageStream);
            case "blob":
                return this.InstallBlobAsync(package, DockerDigest.Parse(package.PackageId.Name), package.PackageStream);
            case "repo":
                return this.CreateRepoFromJsonAsync(package.PackageStream);
            case "tag":
                return this.CreateTagFromJsonAsync(package, package.PackageStream);
            default:
                throw new NotSupportedException();
        }
    }
    /// <summary>
    /// Blob deletions and unknown types fall through to a completed task, and a tag deletion leaves
    /// its image in place.
    /// </summary>
    Task IPackageReplicationFeed.DeletePackageAsync(ReplicationPackageId packageId, FeedSyncContext context, CancellationToken cancellationToken)
    {
        switch (packageId.FileType)
        {
            case "repo":
                return deleteRepositoryAsync();
            case "image":
                return this.DeleteImageAsync(packageId.Group, DockerDigest.Parse(packageId.Name));
            case "tag":
                return this.DeleteTagsAsync(packageId.Group, [packageId.Name], false);
            default:
                return Task.CompletedTask;
        }

        async Task deleteRepositoryAsync()
        {
            var repo = await this.Db.DockerImages_GetRepositoryByNameAsync(this.FeedId, packageId.Name).ConfigureAwait(false);
            if (repo != null)
                await this.DeleteRepositoryAsync(repo).ConfigureAwait(false);
        }
    }
    /// <summary>
    /// Replays the recorded deletions as sync entries.
    /// </summary>
    IAsyncEnumerable<Packages_FeedSync> IPackageReplicationFeed.GetPackageDeletesAsync(FeedSyncContext context, CancellationToken cancellationToken) => EnumerateDeleted().ToAsyncEnumerable();
    /// <summary>
    /// Lists every repository, blob, image and tag, in that order, which fits installing them in
    /// sequence: images check their layer blobs and tags look up their image. Version_Text carries
    /// the same "0" to "3" codes that RecordPackageDeleteAsync uses.
    /// </summary>
    async IAsyncEnumerable<Packages_FeedSync> IPackageReplicationFeed.GetPackagesAsync(FeedSyncContext context, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        const string RepoFile = "repo";
        const string ImageFile = "image";
        const string BlobFile = "blob";
        const string TagFile = "tag";

        var data = await this.Db.DockerImages_GetFeedSyncDataAsync(this.FeedId).ConfigureAwait(false);

        // Keyed by id so images and tags can find their repository through the indexer. An id with
        // no entry would throw KeyNotFoundException.
        var repositories = data.DockerRepositories_Slim.ToSortedList(r => r.DockerRepository_Id);
        var images = data.DockerImages_Slim.ToSortedList(i => i.DockerImage_Id);
        var tags = data.DockerRepositoryTags_Slim;
        var blobs = data.DockerBlobs;

        foreach (var repo in repositories.Values)
        {
            yield return new Packages_FeedSync
            {
                Feed_Id = this.FeedId,
                File_Type = RepoFile,
                Package_Name = repo.Repository_Name,
                Version_Text = "0",
                Updated_Date = repo.Modified_Date.GetValueOrDefault(),
                Package_Hash = null,
                Group_Name = null
            };
        }

        foreach (var blob in blobs)
        {
            yield return new Packages_FeedSync
            {
                Feed_Id = this.FeedId,
                File_Type = BlobFile,
                Version_Text = "1",
                Package_Name = blob.Blob_Digest,
                Group_Name = null,
                Package_Hash = null,
            };
        }

        foreach (var image in images.Values)
        {
            yield return new Packages_FeedSync
            {
                Feed_Id = this.FeedId,
                File_Type = ImageFile,
                Version_Text = "2",
                Package_Name = image.Image_Digest,
                Updated_Date = image.Published_Date,
                Group_Name = repositories[image.DockerRepository_Id].Repository_Name,
                Package_Hash = image.ComputeMetadataHash()
            };
        }

        foreach (var tag in tags)
        {
            yield return new Packages_FeedSync
            {
                Feed_Id = this.FeedId,
                File_Type = TagFile,
                Version_Text = "3",
                Group_Name = repositories[images[tag.DockerImage_Id].DockerRepository_Id].Repository_Name,
                Package_Name = tag.Tag_Name,
                Updated_Date = tag.Created_Date.GetValueOrDefault(),
                Package_Hash = null
            };
        }
    }

    /// <summary>
    /// Sum of image sizes, where images without a size count as 0.
    /// </summary>
    async ValueTask<long> IRetentionFeed.GetFeedSizeAsync(CancellationToken cancellationToken) 
        => (await this.Db.DockerImages_GetRetentionDataImagesAsync(this.FeedId)).Sum(i => i.Image_Size ?? 0);

    /// <summary>
    /// Yields one retention item for each tag that no Helm chart references. When prereleaseOnly is
    /// set, it also yields untagged images that no manifest list in the same repository names as a
    /// sub-image.
    /// </summary>
    async IAsyncEnumerable<DockerRetentionItem> IRetentionFeed<DockerRetentionItem>.EnumerateItemsAsync(bool cachedOnly, bool prereleaseOnly, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var images = await this.Db.DockerImages_GetRetentionDataImagesAsync(this.FeedId).ConfigureAwait(false);
        var tags = await this.Db.DockerImages_GetRetentionDataTagsAsync(this.FeedId).ConfigureAwait(false);

        // Holds pairs of repository id and digest named by manifest lists; an image found here is
        // kept even when it has no tags.
        var inUseImageDigests = new HashSet<(int RepositoryId, DockerDigest ImageDigest)>();
        foreach (var image in images)
        {
            var manifest = new DockerManifest(image.ManifestJson_Bytes);
            var subImages = manifest.SubImages;
            if (subImages != null)
            {
                foreach (var subImage in subImages)
                    inUseImageDigests.Add((image.DockerRepository_Id, subImage.Digest));
            }
        }

        var tagsByImageId = tags.ToLookup(t => t.DockerImage_Id);

        foreach (var image in images)
        {
            bool hasTags = false;
            bool helmReferenced = false;

            // Tags referenced by a Helm chart are never offered for deletion.
            foreach (var tag in tagsByImageId[image.DockerImage_Id])
            {
                hasTags = true;
                helmReferenced = helmReferenced || tag.ReferencedByHelmChart_Indicator;
             
                if (!tag.ReferencedByHelmChart_Indicator)
                    yield return new DockerRetentionItem(image, tag, this.FeedConfig.EnableStrictVersioning);
            }

            if (prereleaseOnly && !helmReferenced && !hasTags
                && !inUseImageDigests.Contains((image.DockerRepository_Id, DockerDigest.Parse(image.Image_Digest)))
            )
            {
                yield return new DockerRetentionItem(image);
            }
        }
    }

    /// <summary>
    /// Items with a tag delete only that tag, and items without one delete the image.
    /// </summary>
    async Task IRetentionFeed<DockerRetentionItem>.DeleteItemAsync(DockerRetentionItem item, CancellationToken cancellationToken)
    {
        if (!string.IsNullOrEmpty(item.Tag))
        {
            await this.DeleteTagAsync(item.Name, item.Tag);
        }
        else
        {
            await this.DeleteImageAsync(item.Name, DockerDigest.Parse(item.ImageDigest));
        }
    }
    /// <summary>
    /// Garbage collection runs only for feed-specific blob storage, because shared blobs carry no
    /// feed id to collect by.
    /// </summary>
    Task IRetentionFeed.AfterRetentionCleanupAsync(CancellationToken cancellationToken)
    {
        return this.UseCommonBlobStorage ? Task.CompletedTask : GarbageCollectAsync(this.FeedId, this);
    }

    /// <summary>
    /// Checks every stored layer of every image for files that are missing or unreadable and for
    /// files whose SHA-256 differs from the layer digest. Each list stops growing at 50 entries,
    /// and an image is added once for each failing layer. Reads run in a read-uncommitted
    /// transaction.
    /// </summary>
    async Task<FeedHealthInfo> IHealthCheckFeed.CheckHealthAsync(CancellationToken cancellationToken)
    {
        var fs = this.BlobFileSystem;

        await using var db = new DB.Context();
        await db.BeginTransactionAsync(IsolationLevel.ReadUncommitted, cancellationToken);

        var imagesWithMissingLayers = new List<DockerImages_Extended>();
        var imagesWithIncorrectLayers = new List<DockerImages_Extended>();

        foreach (var image in db.DockerImages_GetImages(this.FeedId))
        {
            DockerManifest manifest;
            try
            {
                manifest = new DockerManifest(image.ManifestJson_Bytes);
            }
            catch (Exception ex)
            {
                this.LogError("Error processing image: " + ex.Message);
                continue;
            }

            if (manifest.Layers == null || !manifest.Layers.Any())
                continue;

            foreach (var layer in manifest.Layers)
            {
                // Layers without a digest or with URLs are not expected in local storage and are
                // skipped.
                if (layer.Digest == null || layer.Urls.Count > 0)
                    continue;

                var blobFile = GetBlobPath(layer.Digest);
                if (!await fs.FileExistsAsync(blobFile, cancellationToken))
                {
                    if (imagesWithMissingLayers.Count < 50)
                        imagesWithMissingLayers.Add(image);
                    continue;
                }

                await using var blobStream = await fs.OpenReadAsync(blobFile, FileAccessHints.Sequential, cancellationToken);
                if (blobStream is null)
                {
                    if (imagesWithMissingLayers.Count < 50)
                        imagesWithMissingLayers.Add(image);
                    continue;
                }

                // The digest is rebuilt from the raw hash bytes and compared as a DockerDigest.
                var actualHash = await SHA256.HashDataAsync(blobStream, cancellationToken);
                if (layer.Digest != new DockerDigest("sha256", actualHash))
                {
                    if (imagesWithIncorrectLayers.Count < 50)
                        imagesWithIncorrectLayers.Add(image);
                    continue;
                }
            }
        }

        return new FeedHealthInfo
        {
            ImagesWithMissingLayers = ToImageTagNames(imagesWithMissingLayers),
            ImagesWithIncorrectLayers = ToImageTagNames(imagesWithIncorrectLayers)
        };
    }

    /// <summary>
    /// The user name comes from the user context, but a non-empty "dbctx-override" item on the
    /// current HTTP context takes precedence. The dispatch task is not awaited here.
    /// </summary>
    private void SendDockerNotifications(string digest, string repository, string tag, string eventName)
    {
        string? userName = UserContext.Current?.UserInfo?.Name;

        if (AhHttpContext.Current != null)
        {
            var currentCtx = AhHttpContext.Current.Items["dbctx-override"]?.ToString();
            if (!string.IsNullOrEmpty(currentCtx))
            {
                userName = currentCtx;
            }
        }

        NotifierMan.DispatchNotificationsAsync(new DockerEventActivity(this.FeedId, eventName, digest, repository, tag, userName!));
    }


    /// <summary>
    /// Notification payload for one Docker event, set once in the constructor. Event details are
    /// always empty, and properties are looked up by name.
    /// </summary>
    private sealed class DockerEventActivity : IPackageActivity, IEventActivity
    {
        private readonly int feedId;
        private readonly string eventCode;
        private readonly string digest;
        private readonly string repository;
        private readonly string tag;
        private readonly string userName;
        
        public DockerEventActivity(int feedId, string eventCode, string digest, string repository, string tag, string userName)
        {
            this.feedId = feedId;
            this.eventCode = eventCode;
            this.digest = digest;
            this.repository = repository;
            this.tag = tag;
            this.userName = userName;
        }
        
        string IEventActivity.UserName  => this.userName;
        string IEventActivity.EventCode => this.eventCode;

        IReadOnlyDictionary<string, string> IEventActivity.EventDetails => ImmutableDictionary<string, string>.Empty;

        FeedId? IActivity.FeedId => this.feedId;

        IStandardPackageMetadata IPackageActivity.PackageMetadata => new DockerImagePackageShim(this.repository, this.tag, this.digest);

        /// <summary>
        /// Only Digest, Repository and Tag are known; any other name gives null.
        /// </summary>
        ValueTask<object?> IPackageActivity.GetPropertyAsync(string propName, CancellationToken cancellationToken) => ValueTask.FromResult<object?>(propName switch
        {
            "Digest" => this.digest,
            "Repository" => this.repository,
            "Tag" => this.tag,
            _ => null
        });

        /// <summary>
        /// Presents a repository and tag as package metadata: the name is the repository, the id is
        /// the digest and the version is the tag parsed as a semantic version, with no license and
        /// no range match.
        /// </summary>
        private sealed class DockerImagePackageShim : IStandardPackageMetadata
        {
            private readonly string repository;
            private readonly string tag;
            private readonly string digest;

            public DockerImagePackageShim(string repository, string tag, string digest)
            {
                this.repository = repository;
                this.tag = tag;
                this.digest = digest;
            }

            PackageVersionId IStandardPackageMetadata.PUrl => new(new PackageNameId(FeedType.Docker, this.repository, null, null), this.tag, null, null);
            string IBasicPackageInfo.Id => this.digest;
            bool? IStandardPackageMetadata.AllowDownloadOverride => null;
            FeedType IBasicPackageInfo.Type => FeedType.Docker;
            string? IBasicPackageInfo.Group => null;
            string IBasicPackageInfo.Name => this.repository;
            PackageVersion IBasicPackageInfo.Version => PackageVersion<SemanticVersion2>.Parse(this.tag, null);
            bool IBasicPackageInfo.FromConnector => false;
            bool IBasicPackageInfo.LocallyStored => false;
            PackageLicenseDeclaration IStandardPackageMetadata.GetLicenseDeclaration() => new PackageLicenseDeclaration.None();
            bool IStandardPackageMetadata.MatchesRange(AffectedVersionRange? range) => false;
        }
    }

    internal override Connector GetFeedConnector(Connectors c)
    {
        return new DockerConnector(c);
    }
    /// <summary>
    /// Deletes the upload files, image manifest files and blob files listed for this feed, logging
    /// each failure and carrying on.
    /// </summary>
    internal override async Task PurgeFeedAsync()
    {
        this.LogDebug("Fetching list of uploads...");
        var uploads = await DB.DockerBlobs_GetUploadsAsync(this.FeedId);
        this.LogDebug($"Feed contains {uploads.Count} uploads.");

        foreach (var u in uploads)
        {
            try
            {
                this.LogDebug("Deleting upload " + u.Upload_Id + "...");
                await this.BlobFileSystem.DeleteFileAsync("uploads/" + u.Upload_Id);
            }
            catch (Exception ex)
            {
                this.LogError("Unable to delete upload " + u.Upload_Id + ": " + ex.Message);
            }
        }

        this.LogDebug("Fetching list of images...");
        var images = await DB.DockerImages_GetImagesAsync(this.FeedId);
        this.LogDebug($"Feed contains {images.Count} images.");

        foreach (var i in images)
        {
            try
            {
                this.LogDebug($"Deleting image {i.Repository_Name}@{i.Image_Digest}...");
                await this.FileSystem.DeleteDockerManifestAsync(DockerDigest.Parse(i.Image_Digest!));
            }
            catch (Exception ex)
            {
                this.LogError($"Unable to delete image {i.Repository_Name}@{i.Image_Digest}: {ex.Message}");
            }
        }

        this.LogDebug("Fetching list of blobs...");
        var blobs = await DB.DockerBlobs_GetBlobsAsync(this.FeedId);
        this.LogDebug($"Feed contains {blobs.Count} blobs.");

        foreach (var b in blobs)
        {
            try
            {
                this.LogDebug("Deleting blob " + b.Blob_Digest + "...");
                await this.FileSystem.DeleteDockerBlobAsync(DockerDigest.Parse(b.Blob_Digest!));
            }
            catch (Exception ex)
            {
                this.LogError("Unable to delete blob " + b.Blob_Digest + ": " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Stores the layer and config summary for an image. Manifest lists (SubImages set) get empty
    /// layer strings, no config and code "L"; other manifests get code "I".
    /// </summary>
    internal Task WriteExtendedImageData(DB.Context db, int imageId, DockerManifest manifest)
    {
        if (manifest.SubImages != null)
        {
            return db.DockerImages_SetDataAsync(imageId, string.Empty, string.Empty, this.UseCommonBlobStorage, null, null, "L");
        }

        // Both lists use the same digest filter so their positions line up, and a missing media
        // type becomes an empty string to keep them aligned. Example: layers A with type X and B
        // with no type give "A,B" and "X,".
        var layers = manifest.Layers?.Where(l => l.Digest != null).Select(l => l.Digest.ToString()) ?? Enumerable.Empty<string>();
        var layerTypes = manifest.Layers?.Where(l => l.Digest != null).Select(l => l.MediaType ?? string.Empty) ?? Enumerable.Empty<string>();

        var configDigest = manifest.Config?.Digest?.ToString();
        var configMediaType = manifest.Config?.MediaType;

        return db.DockerImages_SetDataAsync(imageId, string.Join(",", layers), string.Join(",", layerTypes), this.UseCommonBlobStorage, configDigest, configMediaType, "I");
    }

    /// <summary>
    /// For every image it rewrites the layer summary, recreates a missing manifest file from the
    /// stored bytes, and checks that each local layer file exists. With DeleteMissing, images with
    /// missing layers are deleted after the scan.
    /// </summary>
    internal override async Task VerifyFeedAsync(IFeedVerificationContext context, CancellationToken cancellationToken)
    {
        var images = await this.Db.DockerImages_GetImagesAsync(Feed_Id: this.FeedId).ConfigureAwait(false);
        var fs = this.BlobFileSystem;
        // Remembers the result for each layer digest, since the same layer can appear in many
        // images.
        var verifiedLayers = new Dictionary<DockerDigest, bool>();

        // A set, so an image with several missing layers is queued once.
        var imagesToDelete = new HashSet<(string repoName, DockerDigest imageDigest)>();

        foreach (var image in images)
        {
            this.LogDebug($"Inspecting image {image.Image_Digest} (from {image.Repository_Name})...");

            DockerManifest manifest;
            try
            {
                manifest = new DockerManifest(image.ManifestJson_Bytes);
                await WriteExtendedImageData(this.Db, image.DockerImage_Id, manifest).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                this.LogError("Error processing image: " + ex.Message);
                continue;
            }

            string manifestFileName = GetManifestPath(image.ImageDigest);
            // Recreation failures are logged, and the layer checks still run.
            if (!await this.FileSystem.FileExistsAsync(manifestFileName, cancellationToken))
            {
                this.LogWarning($"Manifest file missing for {image.ImageDigest} ({image.Repository_Name}:{image.Canonical_Tag_Name}); attempting to recreate...");
                try
                {
                    using (var stream = await this.FileSystem.CreateDockerManifestAsync(image.ImageDigest))
                    {
                        await stream.WriteAsync(image.ManifestJson_Bytes, cancellationToken);
                    }
                }
                catch (Exception ex)
                {
                    this.LogError("Unable to recreate manifest file at " + manifestFileName + ": " + ex.Message);
                }
            }

            if (manifest.Layers == null || manifest.Layers.Count == 0)
                continue;

            foreach (var layer in manifest.Layers)
            {
                if (layer.Digest == null || layer.Urls.Count > 0)
                    continue;

                if (!verifiedLayers.TryGetValue(layer.Digest, out var fileExists))
                {
                    fileExists = await fs.FileExistsAsync(GetBlobPath(layer.Digest), cancellationToken);
                    verifiedLayers[layer.Digest] = fileExists;
                }

                if (fileExists)
                {
                    this.LogDebug($"Layer {layer.Digest} exists.");
                }
                else
                {
                    this.LogWarning($"Layer {layer.Digest} is missing.");

                    if (context.DeleteMissing)
                    {
                        imagesToDelete.Add((image.Repository_Name, image.ImageDigest));
                    }
                }
            }
        }

        if (context.DeleteMissing && imagesToDelete.Count > 0)
        {
            this.LogDebug($"Deleting {imagesToDelete.Count} images with missing layers...");
            foreach (var (repoName, imageDigest) in imagesToDelete)
            {
                this.LogInformation($"Deleting image {imageDigest} because it has missing layers...");
                await this.DeleteImageAsync(repoName, imageDigest);
            }
        }
    }

    /// <summary>
    /// Storage layout is &lt;kind&gt;/&lt;algorithm&gt;/&lt;hex&gt;. Blob paths built inline
    /// elsewhere in this class must keep the same form.
    /// </summary>
    private static string GetManifestPath(DockerDigest digest)
    {
        return "manifests/" + digest.Algorithm + "/" + digest.ToHashString();
    }
    private static string GetBlobPath(DockerDigest digest)
    {
        return "blobs/" + digest.Algorithm + "/" + digest.ToHashString();
    }

    /// <summary>
    /// Checks the layers one at a time and starts a fetch for each one that has no blob record
    /// under the current storage key. The fetches then run concurrently and are awaited together.
    /// </summary>
    private async Task CacheManifestLayersAsync(int connectorId, string repositoryName, DockerManifest manifest)
    {
        if (manifest.Layers == null)
            return;

        var repository = DockerRepositoryName.Parse(repositoryName);
        var tasks = new List<Task>();

        foreach (var layer in manifest.Layers)
        {
            var blob = (await DB.DockerBlobs_GetBlobsAsync(this.FeedIdOrNullIfUsingCommonBlobStorage, layer.Digest.ToString()).ConfigureAwait(false)).FirstOrDefault();
            if (blob == null)
                tasks.Add(this.CacheManifestLayerAsync(connectorId, repository, layer));
        }

        await Task.WhenAll(tasks).ConfigureAwait(false);
    }
    /// <summary>
    /// Foreign layers are never fetched. A new connector is built from the stored connector row for
    /// each layer, and any failure is logged instead of thrown.
    /// </summary>
    private async Task CacheManifestLayerAsync(int connectorId, DockerRepositoryName repositoryName, DockerLayer layer)
    {
        if (layer.MediaType == "application/vnd.docker.image.rootfs.foreign.diff.tar.gzip")
            return;

        try
        {
            var connector = new DockerConnector(await DB.Connectors_GetConnectorAsync(connectorId, null).ConfigureAwait(false));
            using (var blobStream = await connector.GetBlobAsync(repositoryName, layer.Digest).ConfigureAwait(false))
            {
                await this.CacheBlobAsync(layer.Digest, blobStream, layer.MediaType).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            this.LogError($"Feed {this.FeedId} failed to cache layer from {repositoryName}.", ex);
        }
    }
    /// <summary>
    /// Common storage uses the configured shared directory, and otherwise the feed's own file
    /// system is used. Runs once, through the lazy field.
    /// </summary>
    private FileSystem GetBlobStorageFileSystem()
    {
        if (this.UseCommonBlobStorage)
            return new DirectoryFileSystem(AlreFenConfig.Storage.DockerBlobStorageLibrary);

        return this.FileSystem;
    }
    /// <summary>
    /// Opens a blob by digest without knowing its feed. A record owned by a feed opens through that
    /// feed, a record with no feed opens through the shared directory, and an unknown digest gives
    /// null.
    /// </summary>
    public static async Task<Stream?> OpenBlobGlobalAsync(DockerDigest digest)
    {
        var blob = await DB.DockerBlobs_GetBlobAsync(digest.ToString()).ConfigureAwait(false);
        if (blob == null)
            return null;

        if (blob.Feed_Id != null)
        {
            return await GetDockerFeed(blob.Feed_Id.Value)!.OpenBlobAsync(digest).ConfigureAwait(false);
        }
        else
        {
            return await new DirectoryFileSystem(AlreFenConfig.Storage.DockerBlobStorageLibrary).OpenDockerBlobAsync(digest).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Works only under strict versioning. It derives Latest, LatestUnstable, major and major.minor
    /// virtual tags from stable strict semantic-version tags, deletes virtual tags that are no
    /// longer needed, points each needed virtual tag at the highest matching version, and sets the
    /// canonical tag.
    /// </summary>
    private async Task EnsureVirtualTagsAsync(string repositoryName)
    {
        if (!this.EnableStrictVersioning)
            return;

        var tags = await this.Db.DockerImages_GetTagsAsync(this.FeedId, repositoryName).ConfigureAwait(false);

        var semVerTags = new SortedList<SemanticVersion2, DockerRepositoryTags_Extended>();

        var existingVirtualTags = new SortedList<DockerVirtualTag, DockerRepositoryTags_Extended>();
        var virtualTagsNeeded = new SortedSet<DockerVirtualTag>();

        foreach (var tag in tags)
        {
            // Strict tags are indexed by version, and a later tag with an equal version replaces
            // the earlier one. Non-strict tags that parse as virtual tags count as existing
            // virtual tags.
            var t = DockerTag.Create(tag.Tag_Name, true);
            if (t.IsStrict)
            {
                semVerTags[t.Version] = tag;
                // Only stable versions create needed virtual tags. Example: tags 1.2.3, 1.3.0 and
                // 2.0.0-beta need Latest, LatestUnstable, 1, 1.2 and 1.3; the prerelease adds
                // none.
                if (t.Version.Prerelease == null)
                {
                    virtualTagsNeeded.Add(DockerVirtualTag.Latest);
                    virtualTagsNeeded.Add(DockerVirtualTag.LatestUnstable);
                    virtualTagsNeeded.Add(new DockerVirtualTag(t.Version.Major));
                    virtualTagsNeeded.Add(new DockerVirtualTag(t.Version.Major, t.Version.Minor));
                }
            }
            else
            {
                if (DockerVirtualTag.TryParse(t.Name, out var existingVirtualTag))
                {
                    existingVirtualTags[existingVirtualTag] = tag;
                }
            }
        }

        bool removedHelmBasedTags = false;

        foreach (var et in existingVirtualTags)
        {
            if (!virtualTagsNeeded.Contains(et.Key))
            {
                // Before an unneeded virtual tag is deleted, Helm chart links to it are removed
                // and a Helm metadata rebuild is flagged.
                var helmCharts = await this.Db.HelmChartDockerImages_GetImagesByTagAsync(this.FeedId, repositoryName, et.Value.Tag_Name).ConfigureAwait(false);
                if (helmCharts.Count > 0)
                {
                    foreach (var hci in helmCharts)
                        await this.Db.HelmChartDockerImages_DeleteImageAsync(hci.HelmChartDockerImages_Id).ConfigureAwait(false);
                    removedHelmBasedTags = true;
                }

                await this.Db.DockerImages_DeleteTagAsync(this.FeedId, repositoryName, et.Value.Tag_Name).ConfigureAwait(false);
            }
        }

        if (removedHelmBasedTags)
            AlreFenConfig.Feeds.TriggerHelmChartMetadataRebuild = true;

        // Returns the highest version among those that vt.MatchesVersion accepts, and throws
        // InvalidOperationException if none match.
        DockerRepositoryTags_Extended getLatestMatchingTag(DockerVirtualTag vt)
        {
            return semVerTags
                .Where(t => vt.MatchesVersion(t.Key))
                .Aggregate((t1, t2) => t1.Key >= t2.Key ? t1 : t2)
                .Value;
        }

        foreach (var vt in virtualTagsNeeded)
        {
            var latestVer = getLatestMatchingTag(vt);

            // Written when the virtual tag is absent or points at another digest (compared
            // ignoring case); each change also sends a notification.
            if (!existingVirtualTags.TryGetValue(vt, out var existingVer) || !existingVer.Image_Digest.Equals(latestVer.Image_Digest, StringComparison.OrdinalIgnoreCase))
            {
                await this.Db.DockerImages_SetTagAsync(latestVer.DockerRepository_Id, latestVer.DockerImage_Id, vt.ToString(), null, null).ConfigureAwait(false);
                this.SendDockerNotifications(latestVer.Image_Digest, latestVer.Repository_Name, vt.ToString(), "PKGADD");
            }
        }

        // Runs only when at least one stable strict version exists. The canonical tag is the real
        // tag chosen for Latest.
        if (semVerTags.Keys.Where(t => t.Prerelease == null).OrderByDescending(k => k).FirstOrDefault() is SemanticVersion2)
        {
            var canonicalTag = getLatestMatchingTag(DockerVirtualTag.Latest);
            await this.Db.DockerImages_SetCanonicalTagAsync(canonicalTag.DockerImage_Id, canonicalTag.Tag_Name).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Records a deletion only while replication is configured. Group, name, version and file type
    /// are lowercased and stored as UTF-8 bytes, with a null group or file type stored as empty.
    /// </summary>
    private Task RecordPackageDeleteAsync(DB.Context db, string? group, string name, object version, string? fileType)
    {
        if (this.HasActiveReplicationConfiguration)
            return db.Packages_RecordPackageDeleteAsync(this.FeedId, PrivobexLib.UTF8Encoding.GetBytes(group?.ToLowerInvariant() ?? string.Empty), PrivobexLib.UTF8Encoding.GetBytes(name.ToLowerInvariant()), PrivobexLib.UTF8Encoding.GetBytes(version.ToString()!.ToLowerInvariant()), PrivobexLib.UTF8Encoding.GetBytes(fileType?.ToLowerInvariant() ?? string.Empty), DateTime.UtcNow);

        return Task.CompletedTask;
    }
    /// <summary>
    /// Copies source to destination through an 81920-byte pooled buffer while feeding the same
    /// bytes to a resumable SHA-256, and returns the serialized hash state for the next chunk; a
    /// null state starts fresh. An empty source returns null before anything is written, which
    /// WriteBlobChunkAsync treats as keeping the previous state.
    /// </summary>
    private static async Task<byte[]?> CalculatePartialSHA256AndCopyAsync(Stream source, Stream destination, byte[]? state, Action<int>? reportProgress = null)
    {
        using var hash = new SerializableSHA256();
        hash.Initialize(state);

        var buffer = System.Buffers.ArrayPool<byte>.Shared.Rent(81920);
        try
        {
            int bytesRead = await source.ReadAsync(buffer).ConfigureAwait(false);
            if (bytesRead == 0)
                return null;

            while (bytesRead > 0)
            {
                // The write is started before hashing so both proceed together, and the buffer is
                // not refilled until the write completes.
                var writeTask = destination.WriteAsync(buffer.AsMemory(0, bytesRead));
                hash.TransformBlock(buffer, 0, bytesRead, null, 0);
                await writeTask.ConfigureAwait(false);

                // Progress reports the byte count of each read, not a running total.
                reportProgress?.Invoke(bytesRead);

                bytesRead = await source.ReadAsync(buffer).ConfigureAwait(false);
            }

            return hash.GetState();
        }
        finally
        {
            System.Buffers.ArrayPool<byte>.Shared.Return(buffer);
        }
    }
    /// <summary>
    /// Restores the saved state and finishes with an empty final block, producing the digest of all
    /// bytes hashed so far.
    /// </summary>
    private static DockerDigest CompleteSHACalculation(byte[] state)
    {
        using var hash = new SerializableSHA256();
        hash.Initialize(state);
        hash.TransformFinalBlock([], 0, 0);

        return new DockerDigest("sha256", hash.Hash);
    }

    /// <summary>
    /// Serializes the repository name plus any non-empty descriptions and icon URL. The writer
    /// leaves the MemoryStream open so it can be rewound and returned. Property names must match
    /// what CreateRepoFromJsonAsync reads.
    /// </summary>
    internal static Stream CreateRepoJson(DockerRepositories_Extended repo)
    {
        var stream = new MemoryStream();
        using (var writer = new JsonTextWriter(new StreamWriter(stream, PrivobexLib.UTF8Encoding, 16, true)))
        {
            writer.WriteStartObject();

            writer.WritePropertyName("name");
            writer.WriteValue(repo.Repository_Name);

            if (!string.IsNullOrEmpty(repo.ShortDescription_Text))
            {
                writer.WritePropertyName("shortDesc");
                writer.WriteValue(repo.ShortDescription_Text);
            }

            if (!string.IsNullOrEmpty(repo.FullDescription_Text))
            {
                writer.WritePropertyName("fullDesc");
                writer.WriteValue(repo.FullDescription_Text);
            }

            if (!string.IsNullOrEmpty(repo.RepositoryIcon_Url))
            {
                writer.WritePropertyName("iconUrl");
                writer.WriteValue(repo.RepositoryIcon_Url);
            }

            writer.WriteEndObject();
        }

        stream.Position = 0;
        return stream;
    }
    /// <summary>
    /// Serializes the tag name, repository name, digest and any non-empty comments, using the
    /// property names that CreateTagFromJsonAsync reads.
    /// </summary>
    internal static Stream CreateTagJson(DockerRepositoryTags_Extended tag)
    {
        var stream = new MemoryStream();
        using (var writer = new JsonTextWriter(new StreamWriter(stream, PrivobexLib.UTF8Encoding, 16, true)))
        {
            writer.WriteStartObject();

            writer.WritePropertyName("name");
            writer.WriteValue(tag.Tag_Name);

            writer.WritePropertyName("repoName");
            writer.WriteValue(tag.Repository_Name);

            writer.WritePropertyName("digest");
            writer.WriteValue(tag.Image_Digest);

            if (!string.IsNullOrEmpty(tag.Comments_Text))
            {
                writer.WritePropertyName("comments");
                writer.WriteValue(tag.Comments_Text);
            }

            writer.WriteEndObject();
        }

        stream.Position = 0;
        return stream;
    }

    /// <summary>
    /// Rejects a replicated manifest if any local layer has no blob record, then stores it untagged
    /// without a virtual tag update, keeping the source download count and publish date. The
    /// repository comes from the item's Group.
    /// </summary>
    private async Task CreateImageFromManifestAsync(FeedSyncPackageInfo package, Stream stream)
    {
        var manifest = DockerManifest.Load(stream);
        if (manifest.Layers != null)
        {
            foreach (var layer in manifest.Layers)
            {
                // The blob lookup here is by digest alone, not by storage key.
                if (layer.Urls.Count == 0 && await this.Db.DockerBlobs_GetBlobAsync(layer.Digest.ToString()).ConfigureAwait(false) == null)
                    throw new InvalidDataException($"Cannot accept manifest for {package.PackageId}: missing blob for layer {layer.Digest}.");
            }
        }

        await this.CreateManifestAsync(manifest, package.PackageId.Group!, null, false, package.DownloadCount, package.PublishDate).ConfigureAwait(false);
    }
    /// <summary>
    /// Writes the blob and records it with the item's media type and download count. stream.Length
    /// requires a seekable stream, and the count is narrowed to int.
    /// </summary>
    private async Task InstallBlobAsync(FeedSyncPackageInfo package, DockerDigest digest, Stream stream)
    {
        await this.BlobFileSystem.WriteDockerBlobAsync(digest, stream).ConfigureAwait(false);
        await this.Db.DockerBlobs_CreateOrUpdateBlobAsync(this.FeedIdOrNullIfUsingCommonBlobStorage, digest.ToString(), stream.Length, package.MediaTypeName, null, (int)package.DownloadCount, null).ConfigureAwait(false);
    }
    /// <summary>
    /// Finds the image by digest, within repoName when that is given and otherwise the first image
    /// with that digest, and sets the tag with the item's publish date. An image that is not found
    /// throws InvalidDataException.
    /// </summary>
    private async Task CreateTagFromJsonAsync(FeedSyncPackageInfo package, Stream stream)
    {
        JObject jobj;
        using (var jsonReader = new JsonTextReader(new StreamReader(stream, PrivobexLib.UTF8Encoding)))
        {
            jobj = JObject.Load(jsonReader);
        }

        var digest = (string)jobj.Property("digest")!;
        var repositoryName = (string?)jobj.Property("repoName");
        var images = await this.Db.DockerImages_GetImageFromDigestAsync(this.FeedId, digest).ConfigureAwait(false);
        var image = images.FirstOrDefault(i => repositoryName == null || i.Repository_Name == repositoryName)
            ?? throw new InvalidDataException($"Cannot create a tag for an unknown image (digest={digest}).");

        await this.Db.DockerImages_SetTagAsync(image.DockerRepository_Id, image.DockerImage_Id, (string)jobj.Property("name")!, (string?)jobj.Property("comments"), package.PublishDate).ConfigureAwait(false);
    }
    /// <summary>
    /// Creates the repository, or updates the existing one by its id, from the JSON written by
    /// CreateRepoJson.
    /// </summary>
    private async Task CreateRepoFromJsonAsync(Stream stream)
    {
        JObject jobj;
        using (var jsonReader = new JsonTextReader(new StreamReader(stream, PrivobexLib.UTF8Encoding)))
        {
            jobj = JObject.Load(jsonReader);
        }

        var repo = await this.Db.DockerImages_GetRepositoryByNameAsync(this.FeedId, (string)jobj.Property("name")!);

        await this.Db.DockerImages_CreateOrUpdateRepositoryAsync(this.FeedId, (string)jobj.Property("name")!, (string?)jobj.Property("iconUrl"), (string?)jobj.Property("shortDesc"), (string?)jobj.Property("fullDesc"), null, repo?.DockerRepository_Id);
    }
    /// <summary>
    /// Decodes the stored UTF-8 bytes back into strings; the values were lowercased when they were
    /// recorded.
    /// </summary>
    private IEnumerable<Packages_FeedSync> EnumerateDeleted()
    {
        foreach (var package in this.Db.Packages_GetDeletedPackages(this.FeedId, null))
        {
            yield return new Packages_FeedSync
            {
                Feed_Id = package.Feed_Id,
                Group_Name = PrivobexLib.UTF8Encoding.GetString(package.Group_Name),
                Package_Name = PrivobexLib.UTF8Encoding.GetString(package.Package_Name),
                Version_Text = PrivobexLib.UTF8Encoding.GetString(package.Version_Text),
                File_Type = PrivobexLib.UTF8Encoding.GetString(package.File_Type),
                Updated_Date = package.DeletedOn_Date,
                Package_Hash = null,
            };
        }
    }
    /// <summary>
    /// Names each image as repository:tag when it has a canonical tag and by digest otherwise. An
    /// empty input gives null rather than an empty array.
    /// </summary>
    internal static string[]? ToImageTagNames(IEnumerable<DockerImages_Extended> images)
    {
        var names = images.Select(i => i.Canonical_Tag_Name != null ? i.Repository_Name + ":" + i.Canonical_Tag_Name : i.Image_Digest).ToArray();
        if (names.Length == 0)
            return null;

        return names;
    }
}
