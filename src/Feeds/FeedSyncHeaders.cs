/*
 * Names of the custom HTTP headers used for feed synchronization, each prefixed with X-AlreFen-.
 * They cover the sync token and request id, download count, publish date and listing, ranged
 * transfers, chunked upload, server and client sync modes, feed state, instance naming, tags,
 * per-format sync versions, and the details of the last execution.
 */
namespace Privobex.AlreFen.Feeds;

public static class FeedSyncHeaders
{
    public const string SyncToken = "X-AlreFen-SyncToken";
    public const string DownloadCount = "X-AlreFen-DownloadCount";
    public const string PublishDate = "X-AlreFen-PublishDate";
    public const string Unlisted = "X-AlreFen-Unlisted";
    public const string RequestRange = "X-AlreFen-Range";
    /// <summary>
    /// RequestRange and ResponseRange pair a requested range with the range returned, under header
    /// names distinct from the standard Range and Content-Range.
    /// </summary>
    public const string ResponseRange = "X-AlreFen-Content-Range";
    public const string RequestId = "X-AlreFen-Sync-RequestId";
    /// <summary>
    /// Several constant names differ from their header text. CompleteUpload sends UploadComplete,
    /// SupportsChunkedUpload sends ChunkedUpload, and the two instance category constants drop the
    /// Name suffix, so search traffic by the value rather than the constant name.
    /// </summary>
    public const string CompleteUpload = "X-AlreFen-UploadComplete";
    public const string SupportsChunkedUpload = "X-AlreFen-ChunkedUpload";
    public const string ServerSyncMode = "X-AlreFen-ServerSyncMode";
    public const string ClientSyncMode = "X-AlreFen-ClientSyncMode";
    public const string MediaType = "X-AlreFen-MediaType";
    public const string FeedState = "X-AlreFen-FeedState";
    public const string InstanceName = "X-AlreFen-InstanceName";
    public const string InstanceCategoryName = "X-AlreFen-InstanceCategory";
    public const string InstanceSubcategoryName = "X-AlreFen-InstanceSubcategory";
    public const string EventText = "X-AlreFen-EventText";
    public const string EdgeNode = "X-AlreFen-EdgeNode";
    public const string ExecutionLogUrl = "X-AlreFen-ExecutionLogUrl";
    public const string ReplicationComplete = "X-AlreFen-ReplicationComplete";
    public const string PackageTags = "X-AlreFen-PackageTags";
    /// <summary>
    /// Docker and NuGet each carry their own sync-version header.
    /// </summary>
    public const string DockerSyncVersion = "X-AlreFen-DockerSyncVersion";
    public const string NuGetSyncVersion = "X-AlreFen-NuGetSyncVersion";
    public const string LastExecutionId = "X-AlreFen-LastExecutionId";
    public const string LastExecutionState = "X-AlreFen-LastExecutionState";
    public const string LastExecutionStatus = "X-AlreFen-LastExecutionStatus";
    public const string LastExecutionRunDate = "X-AlreFen-LastExecutionRunDate";
}
