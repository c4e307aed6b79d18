/*
 * Exposes named database commands as typed methods on the shared Context, each usually in a
 * blocking and an awaitable form. Every method builds its arguments with the matching ArgFactory
 * call and passes the command name and those arguments to a base helper chosen by result shape.
 * ExecuteRow returns one nullable row, EnumerateTable and ExecuteTableAsync return a table,
 * ExecuteScalar returns an int? value, and ExecuteNonQuery returns nothing.
 * Dashboards_GetDashboardInfo and DockerImages_GetFeedSyncData instead open a data reader and read
 * several result sets, in a fixed order, into one Outputs object. No method here holds state of
 * its own between calls.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Web;

namespace Privobex.AlreFen.Data;

#nullable enable

#pragma warning disable IDE1006 // Naming Styles

public static partial class DB
{
    public sealed partial class Context : AlreFenDatabaseContext
    {
        /// <summary>
        /// Awaits a single row for one custom language id. The result type is nullable, so callers
        /// must handle a null row instead of expecting an exception when nothing matches.
        /// </summary>
        public Task<Tables.CustomLanguages_Extended?> CustomLanguages_GetLanguageAsync(int? CustomLanguage_Id)
            => this.ExecuteRowAsync<Tables.CustomLanguages_Extended>("CustomLanguages_GetLanguage",
                ArgFactory.CustomLanguages_GetLanguage(CustomLanguage_Id)
            );
        /// <summary>
        /// Lists every custom language in the slim row shape, with no filter arguments. The
        /// blocking form returns an IEnumerable from EnumerateTable, while the awaitable form
        /// returns an IList, so only the awaitable result guarantees Count and indexing.
        /// </summary>
        public IEnumerable<Tables.CustomLanguages_Slim> CustomLanguages_GetLanguages()
            => this.EnumerateTable<Tables.CustomLanguages_Slim>("CustomLanguages_GetLanguages",
                ArgFactory.CustomLanguages_GetLanguages()
            );
        /// <summary>
        /// Awaitable form of the language list. It sends the same command name and the same
        /// argument set as the blocking form, so the two return identical rows.
        /// </summary>
        public Task<IList<Tables.CustomLanguages_Slim>> CustomLanguages_GetLanguagesAsync()
            => this.ExecuteTableAsync<Tables.CustomLanguages_Slim>("CustomLanguages_GetLanguages",
                ArgFactory.CustomLanguages_GetLanguages()
            );
        /// <summary>
        /// Reads dashboard feed rows through the command that combines blob storage. The rows use
        /// the same Tables.DashboardFeeds type that appears as the second result set of
        /// Dashboards_GetDashboardInfo.
        /// </summary>
        public IEnumerable<Tables.DashboardFeeds> DashboardFeeds_GetWithCombinedBlobStorage()
            => this.EnumerateTable<Tables.DashboardFeeds>("DashboardFeeds_GetWithCombinedBlobStorage",
                ArgFactory.DashboardFeeds_GetWithCombinedBlobStorage()
            );
        /// <summary>
        /// Awaitable form of the combined-blob-storage feed query, returning a list of
        /// DashboardFeeds rows.
        /// </summary>
        public Task<IList<Tables.DashboardFeeds>> DashboardFeeds_GetWithCombinedBlobStorageAsync()
            => this.ExecuteTableAsync<Tables.DashboardFeeds>("DashboardFeeds_GetWithCombinedBlobStorage",
                ArgFactory.DashboardFeeds_GetWithCombinedBlobStorage()
            );
        /// <summary>
        /// Returns two tables from one round trip rather than two separate calls.
        /// IncludeInactive_Indicator defaults to null when omitted, and ArgFactory receives that
        /// null as it stands.
        /// </summary>
        public DB.Outputs.Dashboards_GetDashboardInfo Dashboards_GetDashboardInfo(
            int? Packages_Count,
            YNIndicator? IncludeInactive_Indicator = default)
        {
            // Holds the argument set in a local because the same object goes to Execute and, after
            // reading, to CopyOutputValues.
            var args = ArgFactory.Dashboards_GetDashboardInfo(Packages_Count, IncludeInactive_Indicator);
            // Asks for a DataReader return type so that several result sets can be walked in turn.
            // The using block disposes the reader on return or on an exception raised while
            // reading.
            using (var __reader = this.Execute("Dashboards_GetDashboardInfo", args, Privobex.Data.DatabaseCommandReturnType.DataReader))
            {
                // Reads the first result set as DashboardPackages_Latest and moves the reader on
                // to the next set. This order must match the order in which the command emits its
                // sets; swapping these two lines would map the feed columns onto the package type.
                var DashboardPackages_Latest = ReadAndAdvance<Tables.DashboardPackages_Latest>(__reader);
                var DashboardFeeds = ReadAndAdvance<Tables.DashboardFeeds>(__reader);
                // Runs only after both sets have been consumed, so the reader has reached its end
                // before values are copied back into args.
                __reader.CopyOutputValues(args);
                // Builds the outputs object from the two lists read above, while the reader is
                // still inside its using block.
                return new DB.Outputs.Dashboards_GetDashboardInfo()
                {
                    DashboardPackages_Latest = DashboardPackages_Latest,
                    DashboardFeeds = DashboardFeeds,
                };
            }
        }
        /// <summary>
        /// Awaitable form of the two-table dashboard read, with the same parameters, defaults and
        /// set order as the blocking method.
        /// </summary>
        public async Task<DB.Outputs.Dashboards_GetDashboardInfo> Dashboards_GetDashboardInfoAsync(
            int? Packages_Count,
            YNIndicator? IncludeInactive_Indicator = default)
        {
            var args = ArgFactory.Dashboards_GetDashboardInfo(Packages_Count, IncludeInactive_Indicator);
            // ConfigureAwait(false) on this and each later await means the continuations do not
            // resume on a captured synchronization context.
            using (var __reader = await this.ExecuteAsync("Dashboards_GetDashboardInfo", args, Privobex.Data.DatabaseCommandReturnType.DataReader).ConfigureAwait(false))
            {
                // Awaits each set in turn. The second read depends on the first having advanced
                // the reader, so these awaits must stay sequential and must not be started in
                // parallel.
                var DashboardPackages_Latest = await ReadAndAdvanceAsync<Tables.DashboardPackages_Latest>(__reader).ConfigureAwait(false);
                var DashboardFeeds = await ReadAndAdvanceAsync<Tables.DashboardFeeds>(__reader).ConfigureAwait(false);
                __reader.CopyOutputValues(args);
                return new DB.Outputs.Dashboards_GetDashboardInfo()
                {
                    DashboardPackages_Latest = DashboardPackages_Latest,
                    DashboardFeeds = DashboardFeeds,
                };
            }
        }
        /// <summary>
        /// Returns the largest packages for one feed. Max_Count is optional and is passed as null
        /// when the caller leaves it out.
        /// </summary>
        public IEnumerable<Tables.DashboardPackages_Largest> Dashboards_GetLargestPackages(
            int? Feed_Id,
            int? Max_Count = default)
            => this.EnumerateTable<Tables.DashboardPackages_Largest>("Dashboards_GetLargestPackages",
                ArgFactory.Dashboards_GetLargestPackages(Feed_Id, Max_Count)
            );
        /// <summary>
        /// Awaitable form of the largest-packages query, with the same optional Max_Count.
        /// </summary>
        public Task<IList<Tables.DashboardPackages_Largest>> Dashboards_GetLargestPackagesAsync(
            int? Feed_Id,
            int? Max_Count = default)
            => this.ExecuteTableAsync<Tables.DashboardPackages_Largest>("Dashboards_GetLargestPackages",
                ArgFactory.Dashboards_GetLargestPackages(Feed_Id, Max_Count)
            );
        /// <summary>
        /// Reads one extended database information row. The nullable return covers the case where
        /// the command yields no row.
        /// </summary>
        public Tables.DatabaseInfo_Extended? Database_GetInfo()
            => this.ExecuteRow<Tables.DatabaseInfo_Extended>("Database_GetInfo",
                ArgFactory.Database_GetInfo()
            );
        /// <summary>
        /// Awaitable form of the database information read.
        /// </summary>
        public Task<Tables.DatabaseInfo_Extended?> Database_GetInfoAsync()
            => this.ExecuteRowAsync<Tables.DatabaseInfo_Extended>("Database_GetInfo",
                ArgFactory.Database_GetInfo()
            );
        /// <summary>
        /// Runs a statistics update command that takes no arguments and returns no rows, so callers
        /// learn about failures only through exceptions.
        /// </summary>
        public void Database_UpdateStats()
            => this.ExecuteNonQuery("Database_UpdateStats",
                ArgFactory.Database_UpdateStats()
            );
        /// <summary>
        /// Awaitable form of the statistics update. The returned Task completes when the command
        /// finishes.
        /// </summary>
        public Task Database_UpdateStatsAsync()
            => this.ExecuteNonQueryAsync("Database_UpdateStats",
                ArgFactory.Database_UpdateStats()
            );
        /// <summary>
        /// Marks an upload as complete for a feed. The upload is identified by the pair of Feed_Id
        /// and Upload_Id, the same pair used by the start and chunk-record methods.
        /// </summary>
        public void DockerBlobs_CompleteUpload(
            int? Feed_Id,
            string? Upload_Id)
            => this.ExecuteNonQuery("DockerBlobs_CompleteUpload",
                ArgFactory.DockerBlobs_CompleteUpload(Feed_Id, Upload_Id)
            );
        /// <summary>
        /// Awaitable form of upload completion.
        /// </summary>
        public Task DockerBlobs_CompleteUploadAsync(
            int? Feed_Id,
            string? Upload_Id)
            => this.ExecuteNonQueryAsync("DockerBlobs_CompleteUpload",
                ArgFactory.DockerBlobs_CompleteUpload(Feed_Id, Upload_Id)
            );
        /// <summary>
        /// Creates or updates a blob row and returns an int? scalar. MediaType_Name,
        /// Cached_Indicator, Download_Count and DockerBlob_Id are optional and are passed as null
        /// when omitted. The trailing literal 6 goes to ExecuteScalar unchanged and matches the
        /// value in the awaitable form.
        /// </summary>
        public int? DockerBlobs_CreateOrUpdateBlob(
            int? Feed_Id,
            string? Blob_Digest,
            long? Blob_Size,
            string? MediaType_Name = null,
            YNIndicator? Cached_Indicator = default,
            int? Download_Count = default,
            int? DockerBlob_Id = default)
            => this.ExecuteScalar<int?>("DockerBlobs_CreateOrUpdateBlob",
                ArgFactory.DockerBlobs_CreateOrUpdateBlob(Feed_Id, Blob_Digest, Blob_Size, MediaType_Name, Cached_Indicator, Download_Count, DockerBlob_Id),
                6
            );
        /// <summary>
        /// Awaitable form of blob create-or-update. It passes the same trailing 6, and the two
        /// forms must keep that value equal to behave alike.
        /// </summary>
        public Task<int?> DockerBlobs_CreateOrUpdateBlobAsync(
            int? Feed_Id,
            string? Blob_Digest,
            long? Blob_Size,
            string? MediaType_Name = null,
            YNIndicator? Cached_Indicator = default,
            int? Download_Count = default,
            int? DockerBlob_Id = default)
            => this.ExecuteScalarAsync<int?>("DockerBlobs_CreateOrUpdateBlob",
                ArgFactory.DockerBlobs_CreateOrUpdateBlob(Feed_Id, Blob_Digest, Blob_Size, MediaType_Name, Cached_Indicator, Download_Count, DockerBlob_Id),
                6
            );
        /// <summary>
        /// Deletes a blob addressed by feed and digest. Nothing is returned, so a digest with no
        /// matching row raises no error from this method.
        /// </summary>
        public void DockerBlobs_DeleteBlob(
            int? Feed_Id,
            string? Blob_Digest)
            => this.ExecuteNonQuery("DockerBlobs_DeleteBlob",
                ArgFactory.DockerBlobs_DeleteBlob(Feed_Id, Blob_Digest)
            );
        /// <summary>
        /// Awaitable form of blob deletion.
        /// </summary>
        public Task DockerBlobs_DeleteBlobAsync(
            int? Feed_Id,
            string? Blob_Digest)
            => this.ExecuteNonQueryAsync("DockerBlobs_DeleteBlob",
                ArgFactory.DockerBlobs_DeleteBlob(Feed_Id, Blob_Digest)
            );
        /// <summary>
        /// Lists blobs, optionally limited to one feed. Feed_Id defaults to null when the caller
        /// gives no feed.
        /// </summary>
        public IEnumerable<Tables.DockerBlobs> DockerBlobs_GetAllBlobs(int? Feed_Id = default)
            => this.EnumerateTable<Tables.DockerBlobs>("DockerBlobs_GetAllBlobs",
                ArgFactory.DockerBlobs_GetAllBlobs(Feed_Id)
            );
        /// <summary>
        /// Awaitable form of the all-blobs listing.
        /// </summary>
        public Task<IList<Tables.DockerBlobs>> DockerBlobs_GetAllBlobsAsync(int? Feed_Id = default)
            => this.ExecuteTableAsync<Tables.DockerBlobs>("DockerBlobs_GetAllBlobs",
                ArgFactory.DockerBlobs_GetAllBlobs(Feed_Id)
            );
        /// <summary>
        /// Looks up a blob by digest alone, with no feed argument, unlike DockerBlobs_GetBlobs,
        /// which takes a feed. The result is null when no row comes back.
        /// </summary>
        public Tables.DockerBlobs? DockerBlobs_GetBlob(string? Blob_Digest)
            => this.ExecuteRow<Tables.DockerBlobs>("DockerBlobs_GetBlob",
                ArgFactory.DockerBlobs_GetBlob(Blob_Digest)
            );
        /// <summary>
        /// Awaitable form of the digest-only blob lookup.
        /// </summary>
        public Task<Tables.DockerBlobs?> DockerBlobs_GetBlobAsync(string? Blob_Digest)
            => this.ExecuteRowAsync<Tables.DockerBlobs>("DockerBlobs_GetBlob",
                ArgFactory.DockerBlobs_GetBlob(Blob_Digest)
            );
        /// <summary>
        /// Looks up a blob by its numeric id and returns the same DockerBlobs row shape as the
        /// digest lookup.
        /// </summary>
        public Tables.DockerBlobs? DockerBlobs_GetBlobFromId(int? DockerBlob_Id)
            => this.ExecuteRow<Tables.DockerBlobs>("DockerBlobs_GetBlobFromId",
                ArgFactory.DockerBlobs_GetBlobFromId(DockerBlob_Id)
            );
        /// <summary>
        /// Awaitable form of the blob lookup by id.
        /// </summary>
        public Task<Tables.DockerBlobs?> DockerBlobs_GetBlobFromIdAsync(int? DockerBlob_Id)
            => this.ExecuteRowAsync<Tables.DockerBlobs>("DockerBlobs_GetBlobFromId",
                ArgFactory.DockerBlobs_GetBlobFromId(DockerBlob_Id)
            );
        /// <summary>
        /// Lists blobs for a feed. Blob_Digest is optional, and the return type is a sequence, so
        /// callers should expect zero or more rows.
        /// </summary>
        public IEnumerable<Tables.DockerBlobs> DockerBlobs_GetBlobs(
            int? Feed_Id,
            string? Blob_Digest = null)
            => this.EnumerateTable<Tables.DockerBlobs>("DockerBlobs_GetBlobs",
                ArgFactory.DockerBlobs_GetBlobs(Feed_Id, Blob_Digest)
            );
        /// <summary>
        /// Awaitable form of the per-feed blob listing.
        /// </summary>
        public Task<IList<Tables.DockerBlobs>> DockerBlobs_GetBlobsAsync(
            int? Feed_Id,
            string? Blob_Digest = null)
            => this.ExecuteTableAsync<Tables.DockerBlobs>("DockerBlobs_GetBlobs",
                ArgFactory.DockerBlobs_GetBlobs(Feed_Id, Blob_Digest)
            );
        /// <summary>
        /// Lists upload rows. Both Feed_Id and Upload_Id are optional and default to null.
        /// </summary>
        public IEnumerable<Tables.DockerBlobUploads> DockerBlobs_GetUploads(
            int? Feed_Id = default,
            string? Upload_Id = null)
            => this.EnumerateTable<Tables.DockerBlobUploads>("DockerBlobs_GetUploads",
                ArgFactory.DockerBlobs_GetUploads(Feed_Id, Upload_Id)
            );
        /// <summary>
        /// Awaitable form of the upload listing.
        /// </summary>
        public Task<IList<Tables.DockerBlobUploads>> DockerBlobs_GetUploadsAsync(
            int? Feed_Id = default,
            string? Upload_Id = null)
            => this.ExecuteTableAsync<Tables.DockerBlobUploads>("DockerBlobs_GetUploads",
                ArgFactory.DockerBlobs_GetUploads(Feed_Id, Upload_Id)
            );
        /// <summary>
        /// Updates a blob's download count, addressed by feed and digest. It is a separate command
        /// from DockerBlobs_CreateOrUpdateBlob, which can also set Download_Count directly.
        /// </summary>
        public void DockerBlobs_IncrementDownloadCount(
            int? Feed_Id,
            string? Blob_Digest)
            => this.ExecuteNonQuery("DockerBlobs_IncrementDownloadCount",
                ArgFactory.DockerBlobs_IncrementDownloadCount(Feed_Id, Blob_Digest)
            );
        /// <summary>
        /// Awaitable form of the download-count update.
        /// </summary>
        public Task DockerBlobs_IncrementDownloadCountAsync(
            int? Feed_Id,
            string? Blob_Digest)
            => this.ExecuteNonQueryAsync("DockerBlobs_IncrementDownloadCount",
                ArgFactory.DockerBlobs_IncrementDownloadCount(Feed_Id, Blob_Digest)
            );
        /// <summary>
        /// Records one chunk of an in-progress upload, keyed by feed and upload id. It carries
        /// BytesReceived_Count, additional data and hash state as VarBinaryInput values. These two
        /// byte parameters are not nullable and have no defaults, so every call must supply them.
        /// </summary>
        public void DockerBlobs_RecordChunkUpload(
            int? Feed_Id,
            string? Upload_Id,
            long? BytesReceived_Count,
            VarBinaryInput AdditionalData_Bytes,
            VarBinaryInput HashState_Bytes)
            => this.ExecuteNonQuery("DockerBlobs_RecordChunkUpload",
                ArgFactory.DockerBlobs_RecordChunkUpload(Feed_Id, Upload_Id, BytesReceived_Count, AdditionalData_Bytes, HashState_Bytes)
            );
        /// <summary>
        /// Awaitable form of chunk recording, with the same required byte inputs.
        /// </summary>
        public Task DockerBlobs_RecordChunkUploadAsync(
            int? Feed_Id,
            string? Upload_Id,
            long? BytesReceived_Count,
            VarBinaryInput AdditionalData_Bytes,
            VarBinaryInput HashState_Bytes)
            => this.ExecuteNonQueryAsync("DockerBlobs_RecordChunkUpload",
                ArgFactory.DockerBlobs_RecordChunkUpload(Feed_Id, Upload_Id, BytesReceived_Count, AdditionalData_Bytes, HashState_Bytes)
            );
        /// <summary>
        /// Stores scan results for a blob id as a configuration string plus a table of package
        /// entries. The generic parameter lets callers pass any sequence whose element type
        /// implements IDockerBlobPackageEntry, checked at compile time, without first converting it
        /// to one concrete type.
        /// </summary>
        public void DockerBlobs_RecordScanData<TDockerBlobPackageEntry>(
            int? DockerBlob_Id,
            string? BlobInfo_Configuration,
            IEnumerable<TDockerBlobPackageEntry>? BlobPackages_Table)
            where TDockerBlobPackageEntry : TableTypes.IDockerBlobPackageEntry
            => this.ExecuteNonQuery("DockerBlobs_RecordScanData",
                ArgFactory.DockerBlobs_RecordScanData(DockerBlob_Id, BlobInfo_Configuration, BlobPackages_Table)
            );
        /// <summary>
        /// Awaitable form of scan-data recording, with the same element-type constraint.
        /// </summary>
        public Task DockerBlobs_RecordScanDataAsync<TDockerBlobPackageEntry>(
            int? DockerBlob_Id,
            string? BlobInfo_Configuration,
            IEnumerable<TDockerBlobPackageEntry>? BlobPackages_Table)
            where TDockerBlobPackageEntry : TableTypes.IDockerBlobPackageEntry
            => this.ExecuteNonQueryAsync("DockerBlobs_RecordScanData",
                ArgFactory.DockerBlobs_RecordScanData(DockerBlob_Id, BlobInfo_Configuration, BlobPackages_Table)
            );
        /// <summary>
        /// Starts an upload for a feed under the given Upload_Id. The later chunk and completion
        /// calls use that same pair of feed and upload id.
        /// </summary>
        public void DockerBlobs_StartUpload(
            int? Feed_Id,
            string? Upload_Id)
            => this.ExecuteNonQuery("DockerBlobs_StartUpload",
                ArgFactory.DockerBlobs_StartUpload(Feed_Id, Upload_Id)
            );
        /// <summary>
        /// Awaitable form of upload start.
        /// </summary>
        public Task DockerBlobs_StartUploadAsync(
            int? Feed_Id,
            string? Upload_Id)
            => this.ExecuteNonQueryAsync("DockerBlobs_StartUpload",
                ArgFactory.DockerBlobs_StartUpload(Feed_Id, Upload_Id)
            );
        /// <summary>
        /// Creates an image row and returns an int? scalar. Everything through
        /// ContainerConfigBlob_Id must be supplied; Download_Count, Published_Date,
        /// Canonical_Tag_Name and DockerImage_Id are optional and are null when omitted. The
        /// trailing 10 is passed to ExecuteScalar unchanged.
        /// </summary>
        public int? DockerImages_CreateImage(
            int? Feed_Id,
            string? Repository_Name,
            string? Tag_Name,
            string? Image_Digest,
            VarBinaryInput ManifestJson_Bytes,
            YNIndicator? Cached_Indicator,
            int? ContainerConfigBlob_Id,
            int? Download_Count = default,
            DateTime? Published_Date = default,
            string? Canonical_Tag_Name = null,
            int? DockerImage_Id = default)
            => this.ExecuteScalar<int?>("DockerImages_CreateImage",
                ArgFactory.DockerImages_CreateImage(Feed_Id, Repository_Name, Tag_Name, Image_Digest, ManifestJson_Bytes, Cached_Indicator, ContainerConfigBlob_Id, Download_Count, Published_Date, Canonical_Tag_Name, DockerImage_Id),
                10
            );
        /// <summary>
        /// Awaitable form of image creation. Its parameter list and trailing 10 must stay in step
        /// with the blocking form.
        /// </summary>
        public Task<int?> DockerImages_CreateImageAsync(
            int? Feed_Id,
            string? Repository_Name,
            string? Tag_Name,
            string? Image_Digest,
            VarBinaryInput ManifestJson_Bytes,
            YNIndicator? Cached_Indicator,
            int? ContainerConfigBlob_Id,
            int? Download_Count = default,
            DateTime? Published_Date = default,
            string? Canonical_Tag_Name = null,
            int? DockerImage_Id = default)
            => this.ExecuteScalarAsync<int?>("DockerImages_CreateImage",
                ArgFactory.DockerImages_CreateImage(Feed_Id, Repository_Name, Tag_Name, Image_Digest, ManifestJson_Bytes, Cached_Indicator, ContainerConfigBlob_Id, Download_Count, Published_Date, Canonical_Tag_Name, DockerImage_Id),
                10
            );
        /// <summary>
        /// Creates or updates a repository's icon and description texts and returns an int? scalar.
        /// Modified_Date and DockerRepository_Id are optional, and the trailing 6 matches the
        /// awaitable form.
        /// </summary>
        public int? DockerImages_CreateOrUpdateRepository(
            int? Feed_Id,
            string? Repository_Name,
            string? RepositoryIcon_Url,
            string? ShortDescription_Text,
            string? FullDescription_Text,
            DateTime? Modified_Date = default,
            int? DockerRepository_Id = default)
            => this.ExecuteScalar<int?>("DockerImages_CreateOrUpdateRepository",
                ArgFactory.DockerImages_CreateOrUpdateRepository(Feed_Id, Repository_Name, RepositoryIcon_Url, ShortDescription_Text, FullDescription_Text, Modified_Date, DockerRepository_Id),
                6
            );
        /// <summary>
        /// Awaitable form of repository create-or-update.
        /// </summary>
        public Task<int?> DockerImages_CreateOrUpdateRepositoryAsync(
            int? Feed_Id,
            string? Repository_Name,
            string? RepositoryIcon_Url,
            string? ShortDescription_Text,
            string? FullDescription_Text,
            DateTime? Modified_Date = default,
            int? DockerRepository_Id = default)
            => this.ExecuteScalarAsync<int?>("DockerImages_CreateOrUpdateRepository",
                ArgFactory.DockerImages_CreateOrUpdateRepository(Feed_Id, Repository_Name, RepositoryIcon_Url, ShortDescription_Text, FullDescription_Text, Modified_Date, DockerRepository_Id),
                6
            );
        /// <summary>
        /// Creates or updates a tag, addressing the image by feed, repository name and digest.
        /// DockerImages_CreateTag addresses it by image id instead. Created_Date is optional.
        /// </summary>
        public void DockerImages_CreateOrUpdateTag(
            int? Feed_Id,
            string? Repository_Name,
            string? Tag_Name,
            string? Image_Digest,
            string? Comments_Text,
            DateTime? Created_Date = default)
            => this.ExecuteNonQuery("DockerImages_CreateOrUpdateTag",
                ArgFactory.DockerImages_CreateOrUpdateTag(Feed_Id, Repository_Name, Tag_Name, Image_Digest, Comments_Text, Created_Date)
            );
        /// <summary>
        /// Awaitable form of tag create-or-update.
        /// </summary>
        public Task DockerImages_CreateOrUpdateTagAsync(
            int? Feed_Id,
            string? Repository_Name,
            string? Tag_Name,
            string? Image_Digest,
            string? Comments_Text,
            DateTime? Created_Date = default)
            => this.ExecuteNonQueryAsync("DockerImages_CreateOrUpdateTag",
                ArgFactory.DockerImages_CreateOrUpdateTag(Feed_Id, Repository_Name, Tag_Name, Image_Digest, Comments_Text, Created_Date)
            );
        /// <summary>
        /// Adds a tag to an image chosen by DockerImage_Id, with no feed or repository arguments.
        /// </summary>
        public void DockerImages_CreateTag(
            int? DockerImage_Id,
            string? Tag_Name,
            string? Comments_Text)
            => this.ExecuteNonQuery("DockerImages_CreateTag",
                ArgFactory.DockerImages_CreateTag(DockerImage_Id, Tag_Name, Comments_Text)
            );
        /// <summary>
        /// Awaitable form of tag creation by image id.
        /// </summary>
        public Task DockerImages_CreateTagAsync(
            int? DockerImage_Id,
            string? Tag_Name,
            string? Comments_Text)
            => this.ExecuteNonQueryAsync("DockerImages_CreateTag",
                ArgFactory.DockerImages_CreateTag(DockerImage_Id, Tag_Name, Comments_Text)
            );
        /// <summary>
        /// Deletes an image chosen by feed, repository name and digest, rather than by tag.
        /// </summary>
        public void DockerImages_DeleteImage(
            int? Feed_Id,
            string? Repository_Name,
            string? Image_Digest)
            => this.ExecuteNonQuery("DockerImages_DeleteImage",
                ArgFactory.DockerImages_DeleteImage(Feed_Id, Repository_Name, Image_Digest)
            );
        /// <summary>
        /// Awaitable form of image deletion.
        /// </summary>
        public Task DockerImages_DeleteImageAsync(
            int? Feed_Id,
            string? Repository_Name,
            string? Image_Digest)
            => this.ExecuteNonQueryAsync("DockerImages_DeleteImage",
                ArgFactory.DockerImages_DeleteImage(Feed_Id, Repository_Name, Image_Digest)
            );
        /// <summary>
        /// Deletes a repository by its numeric id alone, unlike the image and tag deletes, which
        /// take names.
        /// </summary>
        public void DockerImages_DeleteRepository(int? DockerRepository_Id)
            => this.ExecuteNonQuery("DockerImages_DeleteRepository",
                ArgFactory.DockerImages_DeleteRepository(DockerRepository_Id)
            );
        /// <summary>
        /// Awaitable form of repository deletion.
        /// </summary>
        public Task DockerImages_DeleteRepositoryAsync(int? DockerRepository_Id)
            => this.ExecuteNonQueryAsync("DockerImages_DeleteRepository",
                ArgFactory.DockerImages_DeleteRepository(DockerRepository_Id)
            );
        /// <summary>
        /// Deletes one tag chosen by feed, repository name and tag name.
        /// </summary>
        public void DockerImages_DeleteTag(
            int? Feed_Id,
            string? Repository_Name,
            string? Tag_Name)
            => this.ExecuteNonQuery("DockerImages_DeleteTag",
                ArgFactory.DockerImages_DeleteTag(Feed_Id, Repository_Name, Tag_Name)
            );
        /// <summary>
        /// Awaitable form of tag deletion.
        /// </summary>
        public Task DockerImages_DeleteTagAsync(
            int? Feed_Id,
            string? Repository_Name,
            string? Tag_Name)
            => this.ExecuteNonQueryAsync("DockerImages_DeleteTag",
                ArgFactory.DockerImages_DeleteTag(Feed_Id, Repository_Name, Tag_Name)
            );
        /// <summary>
        /// Reads the analysis row for an image id, or null when there is none.
        /// </summary>
        public Tables.DockerImageAnalyses? DockerImages_GetAnalysis(int? DockerImage_Id)
            => this.ExecuteRow<Tables.DockerImageAnalyses>("DockerImages_GetAnalysis",
                ArgFactory.DockerImages_GetAnalysis(DockerImage_Id)
            );
        /// <summary>
        /// Awaitable form of the analysis read.
        /// </summary>
        public Task<Tables.DockerImageAnalyses?> DockerImages_GetAnalysisAsync(int? DockerImage_Id)
            => this.ExecuteRowAsync<Tables.DockerImageAnalyses>("DockerImages_GetAnalysis",
                ArgFactory.DockerImages_GetAnalysis(DockerImage_Id)
            );
        /// <summary>
        /// Returns DockerImageStats_ForPublishing rows for one feed.
        /// </summary>
        public IEnumerable<Tables.DockerImageStats_ForPublishing> DockerImages_GetEdgeNodeData(int? Feed_Id)
            => this.EnumerateTable<Tables.DockerImageStats_ForPublishing>("DockerImages_GetEdgeNodeData",
                ArgFactory.DockerImages_GetEdgeNodeData(Feed_Id)
            );
        /// <summary>
        /// Awaitable form of the edge-node data query.
        /// </summary>
        public Task<IList<Tables.DockerImageStats_ForPublishing>> DockerImages_GetEdgeNodeDataAsync(int? Feed_Id)
            => this.ExecuteTableAsync<Tables.DockerImageStats_ForPublishing>("DockerImages_GetEdgeNodeData",
                ArgFactory.DockerImages_GetEdgeNodeData(Feed_Id)
            );
        /// <summary>
        /// Reads four result sets for a feed in one round trip: repositories, images, repository
        /// tags and blobs. Like the dashboard read, it copies output values only after every set
        /// has been consumed.
        /// </summary>
        public DB.Outputs.DockerImages_GetFeedSyncData DockerImages_GetFeedSyncData(int? Feed_Id)
        {
            var args = ArgFactory.DockerImages_GetFeedSyncData(Feed_Id);
            using (var __reader = this.Execute("DockerImages_GetFeedSyncData", args, Privobex.Data.DatabaseCommandReturnType.DataReader))
            {
                // The four reads below must stay in this exact order, because each ReadAndAdvance
                // consumes the current set and moves on. Reordering them would bind the columns of
                // one set to the wrong row type.
                var DockerRepositories_Slim = ReadAndAdvance<Tables.DockerRepositories_Slim>(__reader);
                var DockerImages_Slim = ReadAndAdvance<Tables.DockerImages_Slim>(__reader);
                var DockerRepositoryTags_Slim = ReadAndAdvance<Tables.DockerRepositoryTags_Slim>(__reader);
                var DockerBlobs = ReadAndAdvance<Tables.DockerBlobs>(__reader);
                __reader.CopyOutputValues(args);
                return new DB.Outputs.DockerImages_GetFeedSyncData()
                {
                    DockerRepositories_Slim = DockerRepositories_Slim,
                    DockerImages_Slim = DockerImages_Slim,
                    DockerRepositoryTags_Slim = DockerRepositoryTags_Slim,
                    DockerBlobs = DockerBlobs,
                };
            }
        }
        /// <summary>
        /// Awaitable form of the four-set feed sync read, with the same set order and the same
        /// position for CopyOutputValues.
        /// </summary>
        public async Task<DB.Outputs.DockerImages_GetFeedSyncData> DockerImages_GetFeedSyncDataAsync(int? Feed_Id)
        {
            var args = ArgFactory.DockerImages_GetFeedSyncData(Feed_Id);
            using (var __reader = await this.ExecuteAsync("DockerImages_GetFeedSyncData", args, Privobex.Data.DatabaseCommandReturnType.DataReader).ConfigureAwait(false))
            {
                // Each awaited read must finish before the next one starts, because all four share
                // one reader positioned set by set.
                var DockerRepositories_Slim = await ReadAndAdvanceAsync<Tables.DockerRepositories_Slim>(__reader).ConfigureAwait(false);
                var DockerImages_Slim = await ReadAndAdvanceAsync<Tables.DockerImages_Slim>(__reader).ConfigureAwait(false);
                var DockerRepositoryTags_Slim = await ReadAndAdvanceAsync<Tables.DockerRepositoryTags_Slim>(__reader).ConfigureAwait(false);
                var DockerBlobs = await ReadAndAdvanceAsync<Tables.DockerBlobs>(__reader).ConfigureAwait(false);
                __reader.CopyOutputValues(args);
                return new DB.Outputs.DockerImages_GetFeedSyncData()
                {
                    DockerRepositories_Slim = DockerRepositories_Slim,
                    DockerImages_Slim = DockerImages_Slim,
                    DockerRepositoryTags_Slim = DockerRepositoryTags_Slim,
                    DockerBlobs = DockerBlobs,
                };
            }
        }
        /// <summary>
        /// Finds one image by feed and repository, where a single TagOrDigest_Name argument carries
        /// either a tag or a digest. The result is null when no row matches.
        /// </summary>
        public Tables.DockerImages_Extended? DockerImages_GetImage(
            int? Feed_Id,
            string? Repository_Name,
            string? TagOrDigest_Name)
            => this.ExecuteRow<Tables.DockerImages_Extended>("DockerImages_GetImage",
                ArgFactory.DockerImages_GetImage(Feed_Id, Repository_Name, TagOrDigest_Name)
            );
        /// <summary>
        /// Awaitable form of the image lookup by tag or digest.
        /// </summary>
        public Task<Tables.DockerImages_Extended?> DockerImages_GetImageAsync(
            int? Feed_Id,
            string? Repository_Name,
            string? TagOrDigest_Name)
            => this.ExecuteRowAsync<Tables.DockerImages_Extended>("DockerImages_GetImage",
                ArgFactory.DockerImages_GetImage(Feed_Id, Repository_Name, TagOrDigest_Name)
            );
        /// <summary>
        /// Finds one extended image row by its numeric id.
        /// </summary>
        public Tables.DockerImages_Extended? DockerImages_GetImageById(int? DockerImage_Id)
            => this.ExecuteRow<Tables.DockerImages_Extended>("DockerImages_GetImageById",
                ArgFactory.DockerImages_GetImageById(DockerImage_Id)
            );
        /// <summary>
        /// Awaitable form of the image lookup by id.
        /// </summary>
        public Task<Tables.DockerImages_Extended?> DockerImages_GetImageByIdAsync(int? DockerImage_Id)
            => this.ExecuteRowAsync<Tables.DockerImages_Extended>("DockerImages_GetImageById",
                ArgFactory.DockerImages_GetImageById(DockerImage_Id)
            );
        /// <summary>
        /// Sends a caller-supplied table of image entries for a feed and returns Docker_Diffs rows.
        /// The generic constraint accepts any element type that implements IDockerImageDiffEntry.
        /// </summary>
        public IEnumerable<Tables.Docker_Diffs> DockerImages_GetImageDiffs<TDockerImageDiffEntry>(
            int? Feed_Id,
            IEnumerable<TDockerImageDiffEntry>? DockerImages_Table)
            where TDockerImageDiffEntry : TableTypes.IDockerImageDiffEntry
            => this.EnumerateTable<Tables.Docker_Diffs>("DockerImages_GetImageDiffs",
                ArgFactory.DockerImages_GetImageDiffs(Feed_Id, DockerImages_Table)
            );
        /// <summary>
        /// Awaitable form of the image diff query, returning a list.
        /// </summary>
        public Task<IList<Tables.Docker_Diffs>> DockerImages_GetImageDiffsAsync<TDockerImageDiffEntry>(
            int? Feed_Id,
            IEnumerable<TDockerImageDiffEntry>? DockerImages_Table)
            where TDockerImageDiffEntry : TableTypes.IDockerImageDiffEntry
            => this.ExecuteTableAsync<Tables.Docker_Diffs>("DockerImages_GetImageDiffs",
                ArgFactory.DockerImages_GetImageDiffs(Feed_Id, DockerImages_Table)
            );
        /// <summary>
        /// Looks up images by feed and digest. Unlike DockerImages_GetImage, it returns a sequence
        /// of extended rows, so callers must handle zero, one or several results.
        /// </summary>
        public IEnumerable<Tables.DockerImages_Extended> DockerImages_GetImageFromDigest(
            int? Feed_Id,
            string? Image_Digest)
            => this.EnumerateTable<Tables.DockerImages_Extended>("DockerImages_GetImageFromDigest",
                ArgFactory.DockerImages_GetImageFromDigest(Feed_Id, Image_Digest)
            );
    }
}
