/*
 * Packages the arguments for Docker blob storage calls. These cover recording, fetching, deleting
 * and counting downloads of blobs identified by feed and digest, tracking chunked uploads by an
 * upload id, and merging scan results into a blob. Each static method builds a fresh array and
 * shares no state. The summaries describe an upload as started, recorded chunk by chunk and then
 * completed, but these builders enforce no order, so that sequence is up to the callers. Digests
 * are declared as AnsiString of size 128 and upload ids as AnsiString of size 50 throughout, with
 * no length checks here.
 */
namespace Privobex.AlreFen.Data
{
    using Privobex.Data;
    using System;
    using System.Collections.Generic;

    partial class DB
    {
        partial class Context
        {
            private static partial class ArgFactory
            {
                /// <summary>
                /// Marks an in-progress chunked upload as complete.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerBlobs_CompleteUpload(
                    int? Feed_Id,
                    string Upload_Id)
                {
                    // Feed_Id and Upload_Id together identify the upload, matching the pair passed
                    // by the start and chunk-recording builders.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Upload_Id", System.Data.DbType.AnsiString, 50, System.Data.ParameterDirection.Input, Upload_Id)
                    };
                }

                /// <summary>
                /// Adds or updates a Docker layer to the database and adds the file reference.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerBlobs_CreateOrUpdateBlob(
                    int? Feed_Id,
                    string Blob_Digest,
                    long? Blob_Size,
                    string MediaType_Name = null,
                    Privobex.Data.YNIndicator? Cached_Indicator = null,
                    int? Download_Count = null,
                    int? DockerBlob_Id = null)
                {
                    // Only Feed_Id, Blob_Digest and Blob_Size are required. The four trailing
                    // arguments default to null but are still added, so the procedure always
                    // receives seven parameters. Blob_Size is Int64, which allows sizes past the
                    // Int32 limit of 2,147,483,647 bytes. DockerBlob_Id is InputOutput, so the
                    // procedure can return the blob's id to the caller.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Blob_Digest", System.Data.DbType.AnsiString, 128, System.Data.ParameterDirection.Input, Blob_Digest),
                        new Privobex.Data.GenericDbParameter("@Blob_Size", System.Data.DbType.Int64, -1, System.Data.ParameterDirection.Input, Blob_Size),
                        new Privobex.Data.GenericDbParameter("@MediaType_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, MediaType_Name),
                        new Privobex.Data.GenericDbParameter("@Cached_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, Cached_Indicator),
                        new Privobex.Data.GenericDbParameter("@Download_Count", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Download_Count),
                        new Privobex.Data.GenericDbParameter("@DockerBlob_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.InputOutput, DockerBlob_Id)
                    };
                }

                /// <summary>
                /// Deletes the specified blob
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerBlobs_DeleteBlob(
                    int? Feed_Id,
                    string Blob_Digest)
                {
                    // The blob is named by feed and digest rather than by DockerBlob_Id, so a
                    // caller holding only the numeric id cannot use this builder.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Blob_Digest", System.Data.DbType.AnsiString, 128, System.Data.ParameterDirection.Input, Blob_Digest)
                    };
                }

                /// <summary>
                /// Gets all the blobs
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerBlobs_GetAllBlobs(
                    int? Feed_Id = null)
                {
                    // Feed_Id is optional. Leaving it at null still sends a single @Feed_Id
                    // parameter whose value is null.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id)
                    };
                }

                /// <summary>
                /// Gets the specified blob
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerBlobs_GetBlob(
                    string Blob_Digest)
                {
                    // This looks up by digest alone with no feed parameter, unlike the feed-scoped
                    // GetBlobs builder.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Blob_Digest", System.Data.DbType.AnsiString, 128, System.Data.ParameterDirection.Input, Blob_Digest)
                    };
                }

                /// <summary>
                /// Gets a blob from its ID
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerBlobs_GetBlobFromId(
                    int? DockerBlob_Id)
                {
                    // This uses the numeric id, the same kind of value that CreateOrUpdateBlob can
                    // hand back through its InputOutput DockerBlob_Id parameter.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@DockerBlob_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, DockerBlob_Id)
                    };
                }

                /// <summary>
                /// Gets blobs in the specified feed.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerBlobs_GetBlobs(
                    int? Feed_Id,
                    string Blob_Digest = null)
                {
                    // Blob_Digest defaults to null, so a call with just a feed id sends a null
                    // digest alongside it rather than omitting the parameter.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Blob_Digest", System.Data.DbType.AnsiString, 128, System.Data.ParameterDirection.Input, Blob_Digest)
                    };
                }

                /// <summary>
                /// Gets a list of uploads in progress, matching the specified criteria.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerBlobs_GetUploads(
                    int? Feed_Id = null,
                    string Upload_Id = null)
                {
                    // Both filters are optional and default to null. Each is always included, so a
                    // call with no arguments yields two parameters, both with null values.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Upload_Id", System.Data.DbType.AnsiString, 50, System.Data.ParameterDirection.Input, Upload_Id)
                    };
                }

                /// <summary>
                /// Increments the download count for the specified feed and blob
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerBlobs_IncrementDownloadCount(
                    int? Feed_Id,
                    string Blob_Digest)
                {
                    // The blob is identified by the same feed and digest pair as in the delete
                    // builder. Nothing is counted here; the array only carries the pair.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Blob_Digest", System.Data.DbType.AnsiString, 128, System.Data.ParameterDirection.Input, Blob_Digest)
                    };
                }

                /// <summary>
                /// Records information about an in-progress chunked upload.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerBlobs_RecordChunkUpload(
                    int? Feed_Id,
                    string Upload_Id,
                    long? BytesReceived_Count,
                    Privobex.Data.VarBinaryInput AdditionalData_Bytes,
                    Privobex.Data.VarBinaryInput HashState_Bytes)
                {
                    // BytesReceived_Count is Int64, so it can exceed the Int32 range, for example
                    // 3,000,000,000 bytes. Both byte arguments go through ToSqlValue before being
                    // stored, so the value passed on is whatever that conversion yields, not the
                    // VarBinaryInput itself. Both Binary parameters are declared with size -1.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Upload_Id", System.Data.DbType.AnsiString, 50, System.Data.ParameterDirection.Input, Upload_Id),
                        new Privobex.Data.GenericDbParameter("@BytesReceived_Count", System.Data.DbType.Int64, -1, System.Data.ParameterDirection.Input, BytesReceived_Count),
                        new Privobex.Data.GenericDbParameter("@AdditionalData_Bytes", System.Data.DbType.Binary, -1, System.Data.ParameterDirection.Input, AdditionalData_Bytes.ToSqlValue()),
                        new Privobex.Data.GenericDbParameter("@HashState_Bytes", System.Data.DbType.Binary, -1, System.Data.ParameterDirection.Input, HashState_Bytes.ToSqlValue())
                    };
                }

                /// <summary>
                /// Merges scan data into the specified DockerBlob record
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerBlobs_RecordScanData(
                    int? DockerBlob_Id,
                    string BlobInfo_Configuration,
                    System.Collections.IEnumerable BlobPackages_Table)
                {
                    // BlobInfo_Configuration is sent as Xml text. BlobPackages_Table uses the
                    // two-argument constructor with no DbType, size or direction, like the other
                    // table arguments in this code.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@DockerBlob_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, DockerBlob_Id),
                        new Privobex.Data.GenericDbParameter("@BlobInfo_Configuration", System.Data.DbType.Xml, -1, System.Data.ParameterDirection.Input, BlobInfo_Configuration),
                        new Privobex.Data.GenericDbParameter("@BlobPackages_Table", BlobPackages_Table)
                    };
                }

                /// <summary>
                /// Begins a chunked upload.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerBlobs_StartUpload(
                    int? Feed_Id,
                    string Upload_Id)
                {
                    // This carries the same feed and upload id pair that is later passed to the
                    // chunk-recording and completion builders.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Upload_Id", System.Data.DbType.AnsiString, 50, System.Data.ParameterDirection.Input, Upload_Id)
                    };
                }
            }
        }
    }
}
