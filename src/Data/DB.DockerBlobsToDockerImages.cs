/*
 * Docker blob, upload, image, repository and tag operations, each exposed as a synchronous method
 * and a task-returning twin that forward every argument, in order and unchanged, to the matching
 * method on Context.Default. No wrapper holds state, validates input or catches exceptions; the
 * wrappers add no logic of their own. Sync methods that return collections call ToList so callers
 * get an IList, while the async twins hand back Context's Task<IList<T>> directly. Optional
 * parameters default to null, so leaving them out sends null onward rather than any other default
 * value.
 */
using System;
using System.Collections.Generic;
using PrivobexVarBinary = Privobex.Data.VarBinaryInput;
using System.Threading.Tasks;
using System.Linq;
using Privobex.Data;
using static Privobex.AlreFen.Data.TableTypes;
using static Privobex.AlreFen.Data.Tables;
#nullable enable

namespace Privobex.AlreFen.Data;

public static partial class DB
{
    /// <summary>
    /// Both arguments are forwarded as given; Upload_Id is non-nullable by annotation only, because
    /// nothing here checks it before Context sees it.
    /// </summary>
    public static void DockerBlobs_CompleteUpload(int? Feed_Id, string Upload_Id)
    {
        Context.Default.DockerBlobs_CompleteUpload(Feed_Id, Upload_Id);
    }
    /// <summary>
    /// Returns Context's task without awaiting it, because this method is not async: an exception
    /// thrown before Context hands back its task reaches the caller at the call, not at the await.
    /// </summary>
    public static Task DockerBlobs_CompleteUploadAsync(int? Feed_Id, string Upload_Id)
    {
        return Context.Default.DockerBlobs_CompleteUploadAsync(Feed_Id, Upload_Id);
    }
    /// <summary>
    /// Only Feed_Id, Blob_Digest and Blob_Size are required; the four trailing optionals default to
    /// null. The int? result is whatever id Context returns, and it may be null.
    /// </summary>
    public static int? DockerBlobs_CreateOrUpdateBlob(int? Feed_Id, string Blob_Digest, long? Blob_Size, string? MediaType_Name = null, YNIndicator? Cached_Indicator = null, int? Download_Count = null, int? DockerBlob_Id = null)
    {
        return Context.Default.DockerBlobs_CreateOrUpdateBlob(Feed_Id, Blob_Digest, Blob_Size, MediaType_Name, Cached_Indicator, Download_Count, DockerBlob_Id);
    }
    /// <summary>
    /// Takes the same seven arguments in the same order as the sync form; neither signature calls
    /// the other, so both must change together when a parameter is added.
    /// </summary>
    public static Task<int?> DockerBlobs_CreateOrUpdateBlobAsync(int? Feed_Id, string Blob_Digest, long? Blob_Size, string? MediaType_Name = null, YNIndicator? Cached_Indicator = null, int? Download_Count = null, int? DockerBlob_Id = null)
    {
        return Context.Default.DockerBlobs_CreateOrUpdateBlobAsync(Feed_Id, Blob_Digest, Blob_Size, MediaType_Name, Cached_Indicator, Download_Count, DockerBlob_Id);
    }
    /// <summary>
    /// Keyed by feed and digest together; nothing is returned, so callers cannot tell from here
    /// whether a row matched.
    /// </summary>
    public static void DockerBlobs_DeleteBlob(int? Feed_Id, string Blob_Digest)
    {
        Context.Default.DockerBlobs_DeleteBlob(Feed_Id, Blob_Digest);
    }
    public static Task DockerBlobs_DeleteBlobAsync(int? Feed_Id, string Blob_Digest)
    {
        return Context.Default.DockerBlobs_DeleteBlobAsync(Feed_Id, Blob_Digest);
    }
    /// <summary>
    /// Feed_Id is optional here, unlike most feed-scoped calls in this file, and omitting it passes
    /// null to Context; ToList buffers the rows before returning.
    /// </summary>
    public static IList<DockerBlobs> DockerBlobs_GetAllBlobs(int? Feed_Id = null)
    {
        return Context.Default.DockerBlobs_GetAllBlobs(Feed_Id).ToList();
    }
    public static Task<IList<DockerBlobs>> DockerBlobs_GetAllBlobsAsync(int? Feed_Id = null)
    {
        return Context.Default.DockerBlobs_GetAllBlobsAsync(Feed_Id);
    }
    /// <summary>
    /// Looks up by digest alone with no feed argument, unlike DockerBlobs_GetBlobs; a null result
    /// is returned to the caller unchanged.
    /// </summary>
    public static DockerBlobs? DockerBlobs_GetBlob(string Blob_Digest)
    {
        return Context.Default.DockerBlobs_GetBlob(Blob_Digest);
    }
    public static Task<DockerBlobs?> DockerBlobs_GetBlobAsync(string Blob_Digest)
    {
        return Context.Default.DockerBlobs_GetBlobAsync(Blob_Digest);
    }
    /// <summary>
    /// A null id is not rejected here but forwarded to Context as is.
    /// </summary>
    public static DockerBlobs? DockerBlobs_GetBlobFromId(int? DockerBlob_Id)
    {
        return Context.Default.DockerBlobs_GetBlobFromId(DockerBlob_Id);
    }
    public static Task<DockerBlobs?> DockerBlobs_GetBlobFromIdAsync(int? DockerBlob_Id)
    {
        return Context.Default.DockerBlobs_GetBlobFromIdAsync(DockerBlob_Id);
    }
    /// <summary>
    /// Blob_Digest is optional, and when it is left out null is sent along with the feed id; the
    /// result is a list even when a single digest is given.
    /// </summary>
    public static IList<DockerBlobs> DockerBlobs_GetBlobs(int? Feed_Id, string? Blob_Digest = null)
    {
        return Context.Default.DockerBlobs_GetBlobs(Feed_Id, Blob_Digest).ToList();
    }
    public static Task<IList<DockerBlobs>> DockerBlobs_GetBlobsAsync(int? Feed_Id, string? Blob_Digest = null)
    {
        return Context.Default.DockerBlobs_GetBlobsAsync(Feed_Id, Blob_Digest);
    }
    /// <summary>
    /// Both filters are optional, so a call with no arguments forwards two nulls to Context.
    /// </summary>
    public static IList<DockerBlobUploads> DockerBlobs_GetUploads(int? Feed_Id = null, string? Upload_Id = null)
    {
        return Context.Default.DockerBlobs_GetUploads(Feed_Id, Upload_Id).ToList();
    }
    public static Task<IList<DockerBlobUploads>> DockerBlobs_GetUploadsAsync(int? Feed_Id = null, string? Upload_Id = null)
    {
        return Context.Default.DockerBlobs_GetUploadsAsync(Feed_Id, Upload_Id);
    }
    /// <summary>
    /// Keyed by feed and digest like DockerBlobs_DeleteBlob; nothing is returned, so to see the
    /// count, read the blob again, for example with DockerBlobs_GetBlob.
    /// </summary>
    public static void DockerBlobs_IncrementDownloadCount(int? Feed_Id, string Blob_Digest)
    {
        Context.Default.DockerBlobs_IncrementDownloadCount(Feed_Id, Blob_Digest);
    }
    public static Task DockerBlobs_IncrementDownloadCountAsync(int? Feed_Id, string Blob_Digest)
    {
        return Context.Default.DockerBlobs_IncrementDownloadCountAsync(Feed_Id, Blob_Digest);
    }
    /// <summary>
    /// The two PrivobexVarBinary values, an alias for Privobex.Data.VarBinaryInput, are passed
    /// through without being read here; BytesReceived_Count is a nullable long, so byte counts
    /// beyond the int range fit.
    /// </summary>
    public static void DockerBlobs_RecordChunkUpload(int? Feed_Id, string Upload_Id, long? BytesReceived_Count, PrivobexVarBinary AdditionalData_Bytes, PrivobexVarBinary HashState_Bytes)
    {
        Context.Default.DockerBlobs_RecordChunkUpload(Feed_Id, Upload_Id, BytesReceived_Count, AdditionalData_Bytes, HashState_Bytes);
    }
    public static Task DockerBlobs_RecordChunkUploadAsync(int? Feed_Id, string Upload_Id, long? BytesReceived_Count, PrivobexVarBinary AdditionalData_Bytes, PrivobexVarBinary HashState_Bytes)
    {
        return Context.Default.DockerBlobs_RecordChunkUploadAsync(Feed_Id, Upload_Id, BytesReceived_Count, AdditionalData_Bytes, HashState_Bytes);
    }
    /// <summary>
    /// The type argument is passed to Context explicitly so the IDockerBlobPackageEntry constraint
    /// carries through; the wrapper does not enumerate the sequence, so a lazy query is evaluated
    /// only when Context reads it.
    /// </summary>
    public static void DockerBlobs_RecordScanData<TDockerBlobPackageEntry>(int? DockerBlob_Id, string? BlobInfo_Configuration, IEnumerable<TDockerBlobPackageEntry> BlobPackages_Table)
    where TDockerBlobPackageEntry : IDockerBlobPackageEntry
    {
        Context.Default.DockerBlobs_RecordScanData<TDockerBlobPackageEntry>(DockerBlob_Id, BlobInfo_Configuration, BlobPackages_Table);
    }
    public static Task DockerBlobs_RecordScanDataAsync<TDockerBlobPackageEntry>(int? DockerBlob_Id, string? BlobInfo_Configuration, IEnumerable<TDockerBlobPackageEntry> BlobPackages_Table)
    where TDockerBlobPackageEntry : IDockerBlobPackageEntry
    {
        return Context.Default.DockerBlobs_RecordScanDataAsync<TDockerBlobPackageEntry>(DockerBlob_Id, BlobInfo_Configuration, BlobPackages_Table);
    }
    /// <summary>
    /// Forwards the feed and upload ids as given; the wrapper neither generates nor checks
    /// Upload_Id, so the caller must supply it.
    /// </summary>
    public static void DockerBlobs_StartUpload(int? Feed_Id, string Upload_Id)
    {
        Context.Default.DockerBlobs_StartUpload(Feed_Id, Upload_Id);
    }
    public static Task DockerBlobs_StartUploadAsync(int? Feed_Id, string Upload_Id)
    {
        return Context.Default.DockerBlobs_StartUploadAsync(Feed_Id, Upload_Id);
    }
    /// <summary>
    /// Seven leading parameters are required, including the nullable Cached_Indicator and
    /// ContainerConfigBlob_Id, which must be passed even when null; the four after them default to
    /// null, and the int? result comes straight from Context.
    /// </summary>
    public static int? DockerImages_CreateImage(int? Feed_Id, string Repository_Name, string Tag_Name, string Image_Digest, PrivobexVarBinary ManifestJson_Bytes, YNIndicator? Cached_Indicator, int? ContainerConfigBlob_Id, int? Download_Count = null, DateTime? Published_Date = null, string? Canonical_Tag_Name = null, int? DockerImage_Id = null)
    {
        return Context.Default.DockerImages_CreateImage(Feed_Id, Repository_Name, Tag_Name, Image_Digest, ManifestJson_Bytes, Cached_Indicator, ContainerConfigBlob_Id, Download_Count, Published_Date, Canonical_Tag_Name, DockerImage_Id);
    }
    public static Task<int?> DockerImages_CreateImageAsync(int? Feed_Id, string Repository_Name, string Tag_Name, string Image_Digest, PrivobexVarBinary ManifestJson_Bytes, YNIndicator? Cached_Indicator, int? ContainerConfigBlob_Id, int? Download_Count = null, DateTime? Published_Date = null, string? Canonical_Tag_Name = null, int? DockerImage_Id = null)
    {
        return Context.Default.DockerImages_CreateImageAsync(Feed_Id, Repository_Name, Tag_Name, Image_Digest, ManifestJson_Bytes, Cached_Indicator, ContainerConfigBlob_Id, Download_Count, Published_Date, Canonical_Tag_Name, DockerImage_Id);
    }
    /// <summary>
    /// Repository_Name is the only non-nullable text; the icon URL and both descriptions are
    /// required by position but may be null, while Modified_Date and DockerRepository_Id can be
    /// omitted.
    /// </summary>
    public static int? DockerImages_CreateOrUpdateRepository(int? Feed_Id, string Repository_Name, string? RepositoryIcon_Url, string? ShortDescription_Text, string? FullDescription_Text, DateTime? Modified_Date = null, int? DockerRepository_Id = null)
    {
        return Context.Default.DockerImages_CreateOrUpdateRepository(Feed_Id, Repository_Name, RepositoryIcon_Url, ShortDescription_Text, FullDescription_Text, Modified_Date, DockerRepository_Id);
    }
    public static Task<int?> DockerImages_CreateOrUpdateRepositoryAsync(int? Feed_Id, string Repository_Name, string? RepositoryIcon_Url, string? ShortDescription_Text, string? FullDescription_Text, DateTime? Modified_Date = null, int? DockerRepository_Id = null)
    {
        return Context.Default.DockerImages_CreateOrUpdateRepositoryAsync(Feed_Id, Repository_Name, RepositoryIcon_Url, ShortDescription_Text, FullDescription_Text, Modified_Date, DockerRepository_Id);
    }
    /// <summary>
    /// Identifies the image by digest within a feed and repository name, unlike
    /// DockerImages_CreateTag, which takes an image id; Comments_Text must be given, even as null,
    /// while Created_Date may be omitted.
    /// </summary>
    public static void DockerImages_CreateOrUpdateTag(int? Feed_Id, string Repository_Name, string Tag_Name, string Image_Digest, string? Comments_Text, DateTime? Created_Date = null)
    {
        Context.Default.DockerImages_CreateOrUpdateTag(Feed_Id, Repository_Name, Tag_Name, Image_Digest, Comments_Text, Created_Date);
    }
    public static Task DockerImages_CreateOrUpdateTagAsync(int? Feed_Id, string Repository_Name, string Tag_Name, string Image_Digest, string? Comments_Text, DateTime? Created_Date = null)
    {
        return Context.Default.DockerImages_CreateOrUpdateTagAsync(Feed_Id, Repository_Name, Tag_Name, Image_Digest, Comments_Text, Created_Date);
    }
    /// <summary>
    /// Takes only an image id, with no feed or repository, so the id alone has to locate the image.
    /// </summary>
    public static void DockerImages_CreateTag(int? DockerImage_Id, string Tag_Name, string? Comments_Text)
    {
        Context.Default.DockerImages_CreateTag(DockerImage_Id, Tag_Name, Comments_Text);
    }
    public static Task DockerImages_CreateTagAsync(int? DockerImage_Id, string Tag_Name, string? Comments_Text)
    {
        return Context.Default.DockerImages_CreateTagAsync(DockerImage_Id, Tag_Name, Comments_Text);
    }
    /// <summary>
    /// Scoped by feed, repository name and digest, all three forwarded; nothing comes back to
    /// confirm a match.
    /// </summary>
    public static void DockerImages_DeleteImage(int? Feed_Id, string Repository_Name, string Image_Digest)
    {
        Context.Default.DockerImages_DeleteImage(Feed_Id, Repository_Name, Image_Digest);
    }
    public static Task DockerImages_DeleteImageAsync(int? Feed_Id, string Repository_Name, string Image_Digest)
    {
        return Context.Default.DockerImages_DeleteImageAsync(Feed_Id, Repository_Name, Image_Digest);
    }
    /// <summary>
    /// Keyed by repository id only; compare DockerImages_GetRepositoryByName, which looks up a
    /// repository by feed and name.
    /// </summary>
    public static void DockerImages_DeleteRepository(int? DockerRepository_Id)
    {
        Context.Default.DockerImages_DeleteRepository(DockerRepository_Id);
    }
    public static Task DockerImages_DeleteRepositoryAsync(int? DockerRepository_Id)
    {
        return Context.Default.DockerImages_DeleteRepositoryAsync(DockerRepository_Id);
    }
    /// <summary>
    /// Keyed by tag name rather than digest; compare DockerImages_DeleteImage, which takes a digest
    /// with the same feed and repository.
    /// </summary>
    public static void DockerImages_DeleteTag(int? Feed_Id, string Repository_Name, string Tag_Name)
    {
        Context.Default.DockerImages_DeleteTag(Feed_Id, Repository_Name, Tag_Name);
    }
    public static Task DockerImages_DeleteTagAsync(int? Feed_Id, string Repository_Name, string Tag_Name)
    {
        return Context.Default.DockerImages_DeleteTagAsync(Feed_Id, Repository_Name, Tag_Name);
    }
    /// <summary>
    /// Returns Context's nullable result as is, so callers must handle null.
    /// </summary>
    public static DockerImageAnalyses? DockerImages_GetAnalysis(int? DockerImage_Id)
    {
        return Context.Default.DockerImages_GetAnalysis(DockerImage_Id);
    }
    public static Task<DockerImageAnalyses?> DockerImages_GetAnalysisAsync(int? DockerImage_Id)
    {
        return Context.Default.DockerImages_GetAnalysisAsync(DockerImage_Id);
    }
    /// <summary>
    /// ToList materializes the rows into a list before they are returned.
    /// </summary>
    public static IList<DockerImageStats_ForPublishing> DockerImages_GetEdgeNodeData(int? Feed_Id)
    {
        return Context.Default.DockerImages_GetEdgeNodeData(Feed_Id).ToList();
    }
    public static Task<IList<DockerImageStats_ForPublishing>> DockerImages_GetEdgeNodeDataAsync(int? Feed_Id)
    {
        return Context.Default.DockerImages_GetEdgeNodeDataAsync(Feed_Id);
    }
    /// <summary>
    /// Returns an Outputs type rather than a table row, and its declared type is not nullable,
    /// unlike the single-row lookups in this file.
    /// </summary>
    public static Outputs.DockerImages_GetFeedSyncData DockerImages_GetFeedSyncData(int? Feed_Id)
    {
        return Context.Default.DockerImages_GetFeedSyncData(Feed_Id);
    }
    public static Task<Outputs.DockerImages_GetFeedSyncData> DockerImages_GetFeedSyncDataAsync(int? Feed_Id)
    {
        return Context.Default.DockerImages_GetFeedSyncDataAsync(Feed_Id);
    }
    /// <summary>
    /// TagOrDigest_Name is passed on as one string; the wrapper does not decide whether it holds a
    /// tag or a digest and leaves that to Context.
    /// </summary>
    public static DockerImages_Extended? DockerImages_GetImage(int? Feed_Id, string Repository_Name, string TagOrDigest_Name)
    {
        return Context.Default.DockerImages_GetImage(Feed_Id, Repository_Name, TagOrDigest_Name);
    }
    public static Task<DockerImages_Extended?> DockerImages_GetImageAsync(int? Feed_Id, string Repository_Name, string TagOrDigest_Name)
    {
        return Context.Default.DockerImages_GetImageAsync(Feed_Id, Repository_Name, TagOrDigest_Name);
    }
    public static DockerImages_Extended? DockerImages_GetImageById(int? DockerImage_Id)
    {
        return Context.Default.DockerImages_GetImageById(DockerImage_Id);
    }
    public static Task<DockerImages_Extended?> DockerImages_GetImageByIdAsync(int? DockerImage_Id)
    {
        return Context.Default.DockerImages_GetImageByIdAsync(DockerImage_Id);
    }
    /// <summary>
    /// Follows the same pattern as DockerBlobs_RecordScanData: the generic entry type is forwarded
    /// explicitly, and the sync form buffers the returned Docker_Diffs with ToList.
    /// </summary>
    public static IList<Docker_Diffs> DockerImages_GetImageDiffs<TDockerImageDiffEntry>(int? Feed_Id, IEnumerable<TDockerImageDiffEntry> DockerImages_Table)
    where TDockerImageDiffEntry : IDockerImageDiffEntry
    {
        return Context.Default.DockerImages_GetImageDiffs<TDockerImageDiffEntry>(Feed_Id, DockerImages_Table).ToList();
    }
    public static Task<IList<Docker_Diffs>> DockerImages_GetImageDiffsAsync<TDockerImageDiffEntry>(int? Feed_Id, IEnumerable<TDockerImageDiffEntry> DockerImages_Table)
    where TDockerImageDiffEntry : IDockerImageDiffEntry
    {
        return Context.Default.DockerImages_GetImageDiffsAsync<TDockerImageDiffEntry>(Feed_Id, DockerImages_Table);
    }
    /// <summary>
    /// Takes a single digest but returns a list, not one nullable row, so callers must handle zero
    /// or more entries.
    /// </summary>
    public static IList<DockerImages_Extended> DockerImages_GetImageFromDigest(int? Feed_Id, string Image_Digest)
    {
        return Context.Default.DockerImages_GetImageFromDigest(Feed_Id, Image_Digest).ToList();
    }
    public static Task<IList<DockerImages_Extended>> DockerImages_GetImageFromDigestAsync(int? Feed_Id, string Image_Digest)
    {
        return Context.Default.DockerImages_GetImageFromDigestAsync(Feed_Id, Image_Digest);
    }
    /// <summary>
    /// The layer rows are buffered with ToList before returning.
    /// </summary>
    public static IList<DockerImageLayers_Extended> DockerImages_GetImageLayers(int? DockerImage_Id)
    {
        return Context.Default.DockerImages_GetImageLayers(DockerImage_Id).ToList();
    }
    public static Task<IList<DockerImageLayers_Extended>> DockerImages_GetImageLayersAsync(int? DockerImage_Id)
    {
        return Context.Default.DockerImages_GetImageLayersAsync(DockerImage_Id);
    }
    public static IList<DockerImages_Packages> DockerImages_GetImagePackages(int? DockerImage_Id)
    {
        return Context.Default.DockerImages_GetImagePackages(DockerImage_Id).ToList();
    }
    public static Task<IList<DockerImages_Packages>> DockerImages_GetImagePackagesAsync(int? DockerImage_Id)
    {
        return Context.Default.DockerImages_GetImagePackagesAsync(DockerImage_Id);
    }
    /// <summary>
    /// Returns the same row type as DockerImages_GetImagePackages, but is keyed by repository id
    /// instead of image id.
    /// </summary>
    public static IList<DockerImages_Packages> DockerImages_GetImagePackagesByRepository(int? DockerRepository_Id)
    {
        return Context.Default.DockerImages_GetImagePackagesByRepository(DockerRepository_Id).ToList();
    }
    public static Task<IList<DockerImages_Packages>> DockerImages_GetImagePackagesByRepositoryAsync(int? DockerRepository_Id)
    {
        return Context.Default.DockerImages_GetImagePackagesByRepositoryAsync(DockerRepository_Id);
    }
    /// <summary>
    /// Repository_Name is optional, and omitting it forwards null along with the feed id.
    /// </summary>
    public static IList<DockerImages_Extended> DockerImages_GetImages(int? Feed_Id, string? Repository_Name = null)
    {
        return Context.Default.DockerImages_GetImages(Feed_Id, Repository_Name).ToList();
    }
    public static Task<IList<DockerImages_Extended>> DockerImages_GetImagesAsync(int? Feed_Id, string? Repository_Name = null)
    {
        return Context.Default.DockerImages_GetImagesAsync(Feed_Id, Repository_Name);
    }
    /// <summary>
    /// All seven parameters are required by position, though each may be null; the feed ids arrive
    /// as one CSV string, and Skip_Count and Take_Count are forwarded unchecked, so negative or
    /// null values reach Context as given.
    /// </summary>
    public static IList<DockerRepositoryTags_Extended> DockerImages_GetLocalImages(string? FeedIds_Csv, string? RepositorySearch_Text, YNIndicator? Cached_Indicator, string? OrderBy_Name, YNIndicator? OrderByDesc_Indicator, int? Skip_Count, int? Take_Count)
    {
        return Context.Default.DockerImages_GetLocalImages(FeedIds_Csv, RepositorySearch_Text, Cached_Indicator, OrderBy_Name, OrderByDesc_Indicator, Skip_Count, Take_Count).ToList();
    }
    public static Task<IList<DockerRepositoryTags_Extended>> DockerImages_GetLocalImagesAsync(string? FeedIds_Csv, string? RepositorySearch_Text, YNIndicator? Cached_Indicator, string? OrderBy_Name, YNIndicator? OrderByDesc_Indicator, int? Skip_Count, int? Take_Count)
    {
        return Context.Default.DockerImages_GetLocalImagesAsync(FeedIds_Csv, RepositorySearch_Text, Cached_Indicator, OrderBy_Name, OrderByDesc_Indicator, Skip_Count, Take_Count);
    }
    /// <summary>
    /// Returns an Outputs type built by Context; the wrapper passes only the image id.
    /// </summary>
    public static Outputs.DockerImages_GetPotentialBaseImages DockerImages_GetPotentialBaseImages(int? DockerImage_Id)
    {
        return Context.Default.DockerImages_GetPotentialBaseImages(DockerImage_Id);
    }
    public static Task<Outputs.DockerImages_GetPotentialBaseImages> DockerImages_GetPotentialBaseImagesAsync(int? DockerImage_Id)
    {
        return Context.Default.DockerImages_GetPotentialBaseImagesAsync(DockerImage_Id);
    }
    /// <summary>
    /// SearchTerm_Text defaults to null when omitted.
    /// </summary>
    public static IList<DockerRepositories_Extended> DockerImages_GetRepositories(int? Feed_Id, string? SearchTerm_Text = null)
    {
        return Context.Default.DockerImages_GetRepositories(Feed_Id, SearchTerm_Text).ToList();
    }
    public static Task<IList<DockerRepositories_Extended>> DockerImages_GetRepositoriesAsync(int? Feed_Id, string? SearchTerm_Text = null)
    {
        return Context.Default.DockerImages_GetRepositoriesAsync(Feed_Id, SearchTerm_Text);
    }
    /// <summary>
    /// The parameter is named Repository_Id here, not DockerRepository_Id as in the delete and
    /// package calls, but it is forwarded the same way.
    /// </summary>
    public static DockerRepositories_Extended? DockerImages_GetRepository(int? Repository_Id)
    {
        return Context.Default.DockerImages_GetRepository(Repository_Id);
    }
    public static Task<DockerRepositories_Extended?> DockerImages_GetRepositoryAsync(int? Repository_Id)
    {
        return Context.Default.DockerImages_GetRepositoryAsync(Repository_Id);
    }
    /// <summary>
    /// Name-based counterpart of DockerImages_GetRepository, scoped by feed; a null result is
    /// passed back unchanged.
    /// </summary>
    public static DockerRepositories_Extended? DockerImages_GetRepositoryByName(int? Feed_Id, string Repository_Name)
    {
        return Context.Default.DockerImages_GetRepositoryByName(Feed_Id, Repository_Name);
    }
    public static Task<DockerRepositories_Extended?> DockerImages_GetRepositoryByNameAsync(int? Feed_Id, string Repository_Name)
    {
        return Context.Default.DockerImages_GetRepositoryByNameAsync(Feed_Id, Repository_Name);
    }
    /// <summary>
    /// Mirrors DockerImages_GetImageDiffs for repositories, with its own constraint on
    /// IDockerRepositoryDiffEntry and the same Docker_Diffs result type.
    /// </summary>
    public static IList<Docker_Diffs> DockerImages_GetRepositoryDiffs<TDockerRepositoryDiffEntry>(int? Feed_Id, IEnumerable<TDockerRepositoryDiffEntry> DockerRepos_Table)
    where TDockerRepositoryDiffEntry : IDockerRepositoryDiffEntry
    {
        return Context.Default.DockerImages_GetRepositoryDiffs<TDockerRepositoryDiffEntry>(Feed_Id, DockerRepos_Table).ToList();
    }
    public static Task<IList<Docker_Diffs>> DockerImages_GetRepositoryDiffsAsync<TDockerRepositoryDiffEntry>(int? Feed_Id, IEnumerable<TDockerRepositoryDiffEntry> DockerRepos_Table)
    where TDockerRepositoryDiffEntry : IDockerRepositoryDiffEntry
    {
        return Context.Default.DockerImages_GetRepositoryDiffsAsync<TDockerRepositoryDiffEntry>(Feed_Id, DockerRepos_Table);
    }
    public static IList<DockerImages_Retention> DockerImages_GetRetentionDataImages(int? Feed_Id)
    {
        return Context.Default.DockerImages_GetRetentionDataImages(Feed_Id).ToList();
    }
    public static Task<IList<DockerImages_Retention>> DockerImages_GetRetentionDataImagesAsync(int? Feed_Id)
    {
        return Context.Default.DockerImages_GetRetentionDataImagesAsync(Feed_Id);
    }
    /// <summary>
    /// Takes the same single Feed_Id argument as DockerImages_GetRetentionDataImages but returns
    /// tag rows; both sync forms buffer their rows with ToList.
    /// </summary>
    public static IList<DockerRepositoryTags_Retention> DockerImages_GetRetentionDataTags(int? Feed_Id)
    {
        return Context.Default.DockerImages_GetRetentionDataTags(Feed_Id).ToList();
    }
    public static Task<IList<DockerRepositoryTags_Retention>> DockerImages_GetRetentionDataTagsAsync(int? Feed_Id)
    {
        return Context.Default.DockerImages_GetRetentionDataTagsAsync(Feed_Id);
    }
    /// <summary>
    /// Looks up one tag by feed, repository and tag name, and returns the same row type as
    /// DockerImages_GetLocalImages, or null as Context gives it.
    /// </summary>
    public static DockerRepositoryTags_Extended? DockerImages_GetTag(int? Feed_Id, string Repository_Name, string Tag_Name)
    {
        return Context.Default.DockerImages_GetTag(Feed_Id, Repository_Name, Tag_Name);
    }
    public static Task<DockerRepositoryTags_Extended?> DockerImages_GetTagAsync(int? Feed_Id, string Repository_Name, string Tag_Name)
    {
        return Context.Default.DockerImages_GetTagAsync(Feed_Id, Repository_Name, Tag_Name);
    }
}
