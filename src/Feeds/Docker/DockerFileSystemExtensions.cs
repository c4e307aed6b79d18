/*
 * Maps Docker blobs, manifests and uploads onto paths in a FileSystem and opens, creates, deletes
 * or lists them there. The two GetDockerPathAsync overloads build blob and manifest paths as
 * type/algorithm/hash and upload paths as uploads/id, and they create the parent directory only
 * when a write follows. Opens and creates go through TryOpenStreamAsync, which turns a missing
 * file on read into null and retries other failures. The listing methods catch errors and return
 * whatever they could gather instead of throwing.
 */
using Privobex.Diagnostics;
using Privobex.Extensibility.FileSystems;

#nullable enable

namespace Privobex.AlreFen.Feeds.Docker
{
    public static class DockerFileSystemExtensions
    {
        /// <summary>
        /// Returns null when the upload file does not exist, and creates no directory because it
        /// only reads.
        /// </summary>
        public static async Task<Stream?> OpenDockerUploadAsync(this FileSystem fileSystem, string uploadId)
        {
            if (fileSystem == null)
                throw new ArgumentNullException(nameof(fileSystem));
            if (string.IsNullOrEmpty(uploadId))
                throw new ArgumentNullException(nameof(uploadId));

            return await TryOpenStreamAsync(
                fileSystem,
                await GetDockerPathAsync(fileSystem, uploadId, false).ConfigureAwait(false),
                false
                ).ConfigureAwait(false);
        }
        /// <summary>
        /// Creates blobs/&lt;algorithm&gt;/ first, then copies the whole source stream into a new
        /// file. The source stream is read to its end but left open for the caller to dispose.
        /// </summary>
        public static async Task WriteDockerBlobAsync(this FileSystem fileSystem, DockerDigest digest, Stream blobStream)
        {
            if (fileSystem == null)
                throw new ArgumentNullException(nameof(fileSystem));
            if (digest == null)
                throw new ArgumentNullException(nameof(digest));
            if (blobStream == null)
                throw new ArgumentNullException(nameof(blobStream));

            var path = await GetDockerPathAsync(fileSystem, "blobs", digest, true).ConfigureAwait(false);
            // Unlike the other opens, this create is not retried, so any failure from
            // CreateFileAsync propagates at once.
            using (var targetStream = await fileSystem.CreateFileAsync(path, FileAccessHints.RandomAccess).ConfigureAwait(false))
            {
                await blobStream.CopyToAsync(targetStream).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Reads go through the retrying helper with create false, so a missing blob yields null
        /// instead of an exception.
        /// </summary>
        public static async Task<Stream?> OpenDockerBlobAsync(this FileSystem fileSystem, DockerDigest digest)
        {
            if (fileSystem == null)
                throw new ArgumentNullException(nameof(fileSystem));
            if (digest == null)
                throw new ArgumentNullException(nameof(digest));

            return await TryOpenStreamAsync(
                fileSystem,
                await GetDockerPathAsync(fileSystem, "blobs", digest, false).ConfigureAwait(false),
                false
                ).ConfigureAwait(false);
        }
        /// <summary>
        /// Creates no directory and deletes only the file at blobs/&lt;algorithm&gt;/&lt;hash&gt;.
        /// </summary>
        public static async Task DeleteDockerBlobAsync(this FileSystem fileSystem, DockerDigest digest)
        {
            if (fileSystem == null)
                throw new ArgumentNullException(nameof(fileSystem));
            if (digest == null)
                throw new ArgumentNullException(nameof(digest));

            await fileSystem.DeleteFileAsync(
                await GetDockerPathAsync(fileSystem, "blobs", digest, false).ConfigureAwait(false)
                ).ConfigureAwait(false);
        }
        public static async Task<IEnumerable<string>> ListDockerUploadsAsync(this FileSystem fileSystem)
        {
            ArgumentNullException.ThrowIfNull(fileSystem);

            // Returns only file entries in uploads, by name. Any exception during listing yields
            // an empty list instead of propagating.
            try
            {
                return await fileSystem.ListContentsAsync("uploads")
                    .Where(i => !i.IsDirectory)
                    .Select(i => i.Name)
                    .ToListAsync()
                    .ConfigureAwait(false);
            }
            catch
            {
                return [];
            }
        }

        /// <summary>
        /// Creates manifests/&lt;algorithm&gt;/ and returns a new writable file there. With create
        /// true, a not-found error is retried like any other failure rather than turned into null.
        /// </summary>
        public static async Task<Stream?> CreateDockerManifestAsync(this FileSystem fileSystem, DockerDigest digest)
        {
            if (fileSystem == null)
                throw new ArgumentNullException(nameof(fileSystem));
            if (digest == null)
                throw new ArgumentNullException(nameof(digest));

            return await TryOpenStreamAsync(
                fileSystem,
                await GetDockerPathAsync(fileSystem, "manifests", digest, true).ConfigureAwait(false),
                true
                ).ConfigureAwait(false);
        }
        public static async Task<Stream?> OpenDockerManifestAsync(this FileSystem fileSystem, DockerDigest digest)
        {
            if (fileSystem == null)
                throw new ArgumentNullException(nameof(fileSystem));
            if (digest == null)
                throw new ArgumentNullException(nameof(digest));

            return await TryOpenStreamAsync(
                fileSystem,
                await GetDockerPathAsync(fileSystem, "manifests", digest, false).ConfigureAwait(false),
                false
                ).ConfigureAwait(false);
        }
        public static async Task DeleteDockerManifestAsync(this FileSystem fileSystem, DockerDigest digest)
        {
            if (fileSystem == null)
                throw new ArgumentNullException(nameof(fileSystem));
            if (digest == null)
                throw new ArgumentNullException(nameof(digest));

            await fileSystem.DeleteFileAsync(
                await GetDockerPathAsync(fileSystem, "manifests", digest, false).ConfigureAwait(false)
                ).ConfigureAwait(false);
        }
        /// <summary>
        /// Rebuilds digests from the file names in the two algorithm folders by putting the
        /// algorithm and a colon back in front. For example, file abc123 in manifests/sha256
        /// becomes sha256:abc123.
        /// </summary>
        public static async Task<IEnumerable<DockerDigest>> ListDockerManifestsAsync(this FileSystem fileSystem)
        {
            ArgumentNullException.ThrowIfNull(fileSystem);

            var results = new List<DockerDigest>();

            // If listing this folder fails part way, digests added before the failure are kept and
            // the next folder is still read.
            try
            {
                await foreach (var item in fileSystem.ListContentsAsync("manifests/sha256").ConfigureAwait(false))
                {
                    // A name that does not parse as a digest is skipped, so one stray file does
                    // not stop the listing.
                    try
                    {
                        results.Add(DockerDigest.Parse("sha256:" + item.Name));
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            try
            {
                await foreach (var item in fileSystem.ListContentsAsync("manifests/tarsum.v1+sha256").ConfigureAwait(false))
                {
                    try
                    {
                        results.Add(DockerDigest.Parse("tarsum.v1+sha256:" + item.Name));
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            return results;
        }

        /// <summary>
        /// Tries up to retryCount times and waits five seconds between attempts. With the default
        /// of 5, attempts 1 to 4 fail and each is followed by a delay; the fifth failure makes
        /// currentAttempt 5, which is not below 5, so that exception is rethrown. A missing file
        /// while reading returns null at once, without retrying.
        /// </summary>
        private static async Task<Stream?> TryOpenStreamAsync(FileSystem fileSystem, string fileName, bool create, int retryCount = 5, bool requireSeek = true, ILogSink? log = null)
        {
            int currentAttempt = 0;
            do
            {
                Exception lastException;
                try
                {
                    if (create)
                        return await fileSystem.CreateFileAsync(fileName).ConfigureAwait(false);
                    else
                        return await fileSystem.OpenReadAsync(fileName).ConfigureAwait(false);
                }
                catch (FileNotFoundException) when (!create)
                {
                    log?.LogDebug(fileName + " not found.");
                    return null;
                }
                catch (Exception ex)
                {
                    lastException = ex;
                    log?.LogWarning($"Unable to open file {fileName}: {ex}");
                    currentAttempt++;
                }

                // Waits only when another attempt follows, so the final failure is thrown without
                // a delay.
                if (currentAttempt < retryCount)
                {
                    log?.LogDebug("Failed to open file; will try again after 5 seconds...");
                    await Task.Delay(5000).ConfigureAwait(false);
                }
                else if (lastException != null)
                {
                    throw lastException;
                }
            }
            while (currentAttempt < retryCount);

            return null;
        }

        /// <summary>
        /// Places upload ids directly under uploads, with no further nesting by algorithm.
        /// </summary>
        private static async Task<string> GetDockerPathAsync(FileSystem fileSystem, string uploadId, bool createDirectory)
        {
            if (createDirectory)
                await fileSystem.CreateDirectoryAsync("uploads").ConfigureAwait(false);
            return "uploads/" + uploadId;
        }
        /// <summary>
        /// For example, type manifests with a sha256 digest gives manifests/sha256/&lt;hash
        /// string&gt;. Only the directory part is ever created, never the file.
        /// </summary>
        private static async Task<string> GetDockerPathAsync(FileSystem fileSystem, string type, DockerDigest digest, bool createDirectory)
        {
            var path = type + "/" + digest.Algorithm;
            if (createDirectory)
                await fileSystem.CreateDirectoryAsync(path).ConfigureAwait(false);

            return path + "/" + digest.ToHashString();
        }
    }
}
