using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Privobex.AlreFen.Feeds.Docker
{
    /// <summary>
    /// Describes a store for blobs and manifests.
    /// </summary>
    public interface IDockerPackageStore
    {
        /// <summary>
        /// Creates a new upload.
        /// </summary>
        /// <param name="uploadId">ID of the upload.</param>
        /// <returns>Writable stream for the upload's content.</returns>
        Task<Stream> CreateUploadAsync(string uploadId);
        /// <summary>
        /// Continues an existing upload.
        /// </summary>
        /// <param name="uploadId">ID of the upload.</param>
        /// <returns>Writable stream for the upload's content.</returns>
        Task<Stream> ContinueUploadAsync(string uploadId);
        /// <summary>
        /// Open an upload for reading.
        /// </summary>
        /// <param name="uploadId">ID of the upload.</param>
        /// <returns>Seekable readable stream for the upload's content.</returns>
        Task<Stream> OpenUploadAsync(string uploadId);
        /// <summary>
        /// Completes an upload and creates a new blob from the uploaded content.
        /// </summary>
        /// <param name="uploadId">ID of the upload.</param>
        /// <param name="digest">Digest of the uploaded content.</param>
        /// <returns>Length of the uploaded content.</returns>
        Task<long> CompleteUploadAsync(string uploadId, DockerDigest digest);
        /// <summary>
        /// Opens a blob for reading.
        /// </summary>
        /// <param name="digest">Digest of the blob content.</param>
        /// <returns>Seekable readable stream for the blob's content.</returns>
        Task<Stream> OpenBlobAsync(DockerDigest digest);
        /// <summary>
        /// Deletes a blob.
        /// </summary>
        /// <param name="digest">Digest of the blob content.</param>
        Task DeleteBlobAsync(DockerDigest digest);
        /// <summary>
        /// Lists active upload IDs.
        /// </summary>
        /// <returns>Upload IDs.</returns>
        Task<IEnumerable<string>> ListUploadsAsync();

        /// <summary>
        /// Replaces a manifest with new content.
        /// </summary>
        /// <param name="digest">Digest of the new content.</param>
        /// <returns>Writable stream for the manifest's content.</returns>
        Task<Stream> CreateManifestAsync(DockerDigest digest);
        /// <summary>
        /// Opens a manifest for reading.
        /// </summary>
        /// <param name="digest">Digest of the manifest content.</param>
        /// <returns>Seekable readable stream for the manifest's content.</returns>
        Task<Stream> OpenManifestAsync(DockerDigest digest);
        /// <summary>
        /// Deletes a manifest.
        /// </summary>
        /// <param name="digest">Digest of the manifest content.</param>
        Task DeleteManifestAsync(DockerDigest digest);
        /// <summary>
        /// Lists manifest digests.
        /// </summary>
        /// <returns>Manifest digests.</returns>
        Task<IEnumerable<DockerDigest>> ListManifestsAsync();
    }
}
