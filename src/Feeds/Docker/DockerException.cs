using System;
using Newtonsoft.Json;

namespace Privobex.AlreFen.Feeds.Docker
{
    /// <summary>
    /// Represents a well-defined Docker exception.
    /// </summary>
    public partial class DockerException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DockerException"/> class.
        /// </summary>
        /// <param name="statusCode">Status code.</param>
        /// <param name="errorCode">Error code.</param>
        /// <param name="message">Exception message.</param>
        public DockerException(int statusCode, string errorCode, string message)
            : base(message)
        {
            // StatusCode is the HTTP status to report. ErrorCode is the Docker registry error code
            // string, such as "MANIFEST_UNKNOWN".
            this.StatusCode = statusCode;
            this.ErrorCode = errorCode;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="DockerException"/> class.
        /// </summary>
        /// <param name="statusCode">Status code.</param>
        /// <param name="errorCode">Error code.</param>
        /// <param name="message">Exception message.</param>
        /// <param name="innerException">Inner exception.</param>
        public DockerException(int statusCode, string errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            // Same as the three-argument constructor, but keeps the inner exception.
            this.StatusCode = statusCode;
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// Gets the HTTP status code that corresponds to this exception.
        /// </summary>
        public int StatusCode { get; }
        /// <summary>
        /// Gets the Docker error code for this exception.
        /// </summary>
        public string ErrorCode { get; }
        
        /// <summary>
        /// Creates a new <see cref="DockerException"/> with the code <code>UNKNOWN</code> and 500 status code.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <returns><see cref="DockerException"/> with the code <code>UNKNOWN</code> and 500 status code.</returns>
        public static DockerException Unknown(string message) => new DockerException(500, "UNKNOWN", message);
        /// <summary>
        /// Creates a new <see cref="DockerException"/> with the code <code>UNAUTHORIZED</code> and 403 status code.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <returns><see cref="DockerException"/> with the code <code>UNAUTHORIZED</code> and 403 status code.</returns>
        public static DockerException Unauthorized(string message = "access to the requested resource is not authorized") => new DockerException(403, "UNAUTHORIZED", message);
        /// <summary>
        /// Creates a new <see cref="DockerException"/> with the code <code>DIGEST_INVALID</code> and 400 status code.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <returns><see cref="DockerException"/> with the code <code>DIGEST_INVALID</code> and 400 status code.</returns>
        public static DockerException DigestInvalid(string message = "provided digest did not match uploaded content") => new DockerException(400, "DIGEST_INVALID", message);
        /// <summary>
        /// Creates a new <see cref="DockerException"/> with the code <code>SIZE_INVALID</code> and 400 status code.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <returns><see cref="DockerException"/> with the code <code>SIZE_INVALID</code> and 400 status code.</returns>
        public static DockerException SizeInvalid(string message = "provided length did not match content length") => new DockerException(400, "SIZE_INVALID", message);
        /// <summary>
        /// Creates a new <see cref="DockerException"/> with the code <code>NAME_INVALID</code> and 400 status code.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <returns><see cref="DockerException"/> with the code <code>NAME_INVALID</code> and 400 status code.</returns>
        public static DockerException NameInvalid(string message = "invalid repository name") => new DockerException(400, "NAME_INVALID", message);
        /// <summary>
        /// Creates a new <see cref="DockerException"/> with the code <code>TAG_INVALID</code> and 400 status code.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <returns><see cref="DockerException"/> with the code <code>TAG_INVALID</code> and 400 status code.</returns>
        public static DockerException TagInvalid(string message = "manifest tag did not match URI") => new DockerException(400, "TAG_INVALID", message);
        /// <summary>
        /// Creates a new <see cref="DockerException"/> with the code <code>NAME_UNKNOWN</code> and 400 status code.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <returns><see cref="DockerException"/> with the code <code>NAME_UNKNOWN</code> and 400 status code.</returns>
        public static DockerException NameUnknown(string message = "repository name not known to registry") => new DockerException(400, "NAME_UNKNOWN", message);
        /// <summary>
        /// Creates a new <see cref="DockerException"/> with the code <code>MANIFEST_UNKNOWN</code> and 404 status code.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <returns><see cref="DockerException"/> with the code <code>MANIFEST_UNKNOWN</code> and 404 status code.</returns>
        public static DockerException ManifestUnknown(string message = "manifest unknown") => new DockerException(404, "MANIFEST_UNKNOWN", message);
        /// <summary>
        /// Creates a new <see cref="DockerException"/> with the code <code>MANIFEST_INVALID</code> and 400 status code.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <returns><see cref="DockerException"/> with the code <code>MANIFEST_INVALID</code> and 400 status code.</returns>
        public static DockerException ManifestInvalid(string message = "manifest invalid") => new DockerException(400, "MANIFEST_INVALID", message);
        /// <summary>
        /// Creates a new <see cref="DockerException"/> with the code <code>MANIFEST_UNVERIFIED</code> and 400 status code.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <returns><see cref="DockerException"/> with the code <code>MANIFEST_UNVERIFIED</code> and 400 status code.</returns>
        public static DockerException ManifestUnverified(string message = "manifest failed signature verification") => new DockerException(400, "MANIFEST_UNVERIFIED", message);
        /// <summary>
        /// Creates a new <see cref="DockerException"/> with the code <code>BLOB_UNKNOWN</code> and 404 status code.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <returns><see cref="DockerException"/> with the code <code>BLOB_UNKNOWN</code> and 404 status code.</returns>
        public static DockerException BlobUnknown(string message = "blob unknown to registry") => new DockerException(404, "BLOB_UNKNOWN", message);
        /// <summary>
        /// Creates a new <see cref="DockerException"/> with the code <code>BLOB_UPLOAD_UNKNOWN</code> and 400 status code.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <returns><see cref="DockerException"/> with the code <code>BLOB_UPLOAD_UNKNOWN</code> and 400 status code.</returns>
        public static DockerException BlobUploadUnknown(string message = "blob upload unknown to registry") => new DockerException(400, "BLOB_UPLOAD_UNKNOWN", message);
        /// <summary>
        /// Creates a new <see cref="DockerException"/> with the code <code>BLOB_UPLOAD_INVALID</code> and 400 status code.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <returns><see cref="DockerException"/> with the code <code>BLOB_UPLOAD_INVALID</code> and 400 status code.</returns>
        public static DockerException BlobUploadInvalid(string message = "blob upload invalid") => new DockerException(400, "BLOB_UPLOAD_INVALID", message);
        /// <summary>
        /// Creates a new <see cref="DockerException"/> with the code <code>DENIED</code> and 403 status code.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <returns><see cref="DockerException"/> with the code <code>DENIED</code> and 403 status code.</returns>
        public static DockerException Denied(string message = "requested access to the resource is denied") => new DockerException(403, "DENIED", message);
        /// <summary>
        /// Creates a new <see cref="DockerException"/> with the code <code>UNSUPPORTED</code> and 405 status code.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <returns><see cref="DockerException"/> with the code <code>UNSUPPORTED</code> and 405 status code.</returns>
        public static DockerException Unsupported(string message = "the operation is unsupported") => new DockerException(405, "UNSUPPORTED", message);
        /// <summary>
        /// Uses the same 405 status and UNSUPPORTED code as Unsupported, so clients cannot tell it
        /// apart by code. Only the message differs.
        /// </summary>
        public static DockerException BlockedDueToNoncompliance(string message = "this image cannot be downloaded because it has noncompliant packages.") => new DockerException(405, "UNSUPPORTED", message);
    }
}
