/*
 * Fetches connector content over HTTP and keeps a gzip-compressed copy through the data context,
 * keyed by the connector id and a SHA-256 hash of the normalized URL. GetCachedResponseAsync
 * serves a stored copy while it is younger than MetadataCachePeriod. Otherwise it fetches through
 * GetDirectResponseAsync and CreateWebRequestAsync, stores the body with
 * DirectResponse.AddToCacheAsync, and falls back to the stale copy if the fetch throws. Both kinds
 * of result share the abstract Response type. A response header can cause a licensing violation to
 * be recorded for free or invalid editions.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.IO;
using static Privobex.AlreFen.Data.DB;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Licensing;

namespace Privobex.AlreFen.Feeds
{
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public abstract class StrongConnector : Connector
    {
        internal StrongConnector(string url, FeedType feedType)
            : base(url, feedType)
        {
        }
        internal StrongConnector(Connectors data)
            : base(data)
        {
        }
        /// <summary>
        /// The caller owns the returned Response and should dispose it; with caching disabled it is
        /// an uncached DirectResponse.
        /// </summary>
        public async Task<Response> GetCachedResponseAsync(string url)
        {
            if (string.IsNullOrEmpty(url))
                throw new ArgumentNullException(nameof(url));

            if (!this.MetadataCacheEnabled)
                return await this.GetDirectResponseAsync(url).ConfigureAwait(false);

            byte[] urlHash = GetUrlHash(url);
            var match = await new Context(false).Connectors_GetCachedResponseAsync(this.ConnectorId, urlHash).ConfigureAwait(false);
            if (match != null)
            {
                // An entry is fresh while Populated_Date is no older than the cache period; with a
                // one-hour period, an entry stored at 10:00 UTC is served until 11:00 UTC.
                if (match.Populated_Date >= DateTime.UtcNow.Subtract(this.MetadataCachePeriod))
                {
                    return new CachedResponse(
                        match.Content_Type,
                        match.Content_Bytes,
                        match.Content_Length
                    );
                }
            }

            try
            {
                // AddToCacheAsync reads the whole body into a CachedResponse before the direct
                // response is disposed, so the returned object no longer needs the HTTP
                // connection.
                using (var directResponse = await this.GetDirectResponseAsync(url).ConfigureAwait(false))
                {
                    return await directResponse.AddToCacheAsync(
                        this.ConnectorId,
                        PrivobexLib.UTF8Encoding.GetBytes(url),
                        urlHash
                    ).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // A stale copy is used only when a row was found; otherwise the bare throw
                // rethrows the fetch error with its original stack.
                if (match != null)
                {
                    this.LogWarning("Unable to fetch connector data; using cached copy.", ex.ToString());
                    return new CachedResponse(
                        match.Content_Type,
                        match.Content_Bytes,
                        match.Content_Length
                    );
                }

                throw;
            }
        }
        /// <summary>
        /// The response is not disposed here; it is handed to DisposingStream with its content
        /// stream, which must stay readable after this method returns, and reads go through a 64
        /// KiB buffer.
        /// </summary>
        public new async Task<TextReader> GetCachedTextReaderAsync(string url)
        {
            var response = await this.GetCachedResponseAsync(url).ConfigureAwait(false);
            return
                new StreamReader(
                    stream: new BufferedStream(new DisposingStream(response.GetContentStream(), response), 64 * 1024),
                    encoding: PrivobexLib.UTF8Encoding
                );
        }
        /// <summary>
        /// Always fetches and stores, whether or not caching is enabled or an entry is fresh. Fetch
        /// errors propagate, but AddToCacheAsync swallows failures of the database write.
        /// </summary>
        public async Task UpdateCachedResponseAsync(string url)
        {
            if (string.IsNullOrEmpty(url))
                throw new ArgumentNullException(nameof(url));

            byte[] urlHash = GetUrlHash(url);

            using (var directResponse = await this.GetDirectResponseAsync(url).ConfigureAwait(false))
            {
                await directResponse.AddToCacheAsync(
                    this.ConnectorId,
                    PrivobexLib.UTF8Encoding.GetBytes(url),
                    urlHash
                ).ConfigureAwait(false);
            }
        }
        protected new virtual Task<HttpWebRequest> CreateWebRequestAsync(string url)
        {
            var req = WebRequest.CreateHttp(url);
            // Sends the assembly version and OS version as the user agent.
            req.UserAgent = $"AlreFen/{typeof(AlreFenConfig).Assembly.GetName().Version} ({Environment.OSVersion})";

            // Basic authentication is used only when a user name is set and the password is
            // non-null; otherwise the process's default credentials are sent.
            if (!string.IsNullOrEmpty(this.UserName) && this.Password != null)
                req.Headers.Add(HttpRequestHeader.Authorization, "Basic " + this.GetBasicAuthToken());
            else
                req.UseDefaultCredentials = true;

            if (LicensingInformation.IsFreeEditionOrInvalid)
                req.Headers.Add("X-AlreFen-Free", "1");

            // Timeouts under one second leave the request's default in place; 0.5 s is ignored,
            // while 30 s becomes 30000 ms.
            if (this.Timeout.TotalSeconds >= 1)
                req.Timeout = (int)this.Timeout.TotalMilliseconds;

            // The stream from GetResponseStream is already decompressed for gzip replies, which is
            // what AddToCacheAsync counts and recompresses.
            req.AutomaticDecompression = DecompressionMethods.GZip;

            return Task.FromResult(req);
        }
        protected virtual async Task<DirectResponse> GetDirectResponseAsync(string url)
        {
            var req = await this.CreateWebRequestAsync(url).ConfigureAwait(false);
            var response = (HttpWebResponse)await req.GetResponseAsync().ConfigureAwait(false);

            // The header only matters for free or invalid editions; the response is still returned
            // after the violation is recorded.
            if (!string.IsNullOrEmpty(response.Headers["X-AlreFen-NoFreeConnectors"]) && LicensingInformation.IsFreeEditionOrInvalid)
            {
                await this.RecordExternalLicensingViolationAsync(url).ConfigureAwait(false);
            }

            return new DirectResponse(response);
        }

        private async Task RecordExternalLicensingViolationAsync(string url)
        {
            // Without a feed id there is nothing to record against, so the call returns silently.
            if (!this.FeedId.HasValue)
                return;

            try
            {
                await new Context(false).AlreFenLicensingViolations_RecordViolationAsync(
                    this.FeedId,
                    AH.NullIf(this.ConnectorId, 0),
                    GetUrlHash(url),
                    url,
                    null,
                    null
                ).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Failures are logged rather than thrown so that recording a violation never
                // breaks the fetch.
                this.LogError("Unhandled exception recording license violation: " + ex.Message, ex);
            }
        }
        private static byte[] GetUrlHash(string url)
        {
            using (var algo = HashFactory.GetSHA256())
            {
                // Hashing the normalized form makes URLs that differ only in query parameter order
                // or empty parameters map to the same cache entry.
                return algo.ComputeHash(PrivobexLib.UTF8Encoding.GetBytes(NormalizeUrl(url)));
            }
        }
        private static string NormalizeUrl(string url)
        {
            var uri = new Uri(url);
            var path = uri.AbsolutePath;
            string query = uri.Query?.TrimStart('?');
            if (!string.IsNullOrEmpty(query))
            {
                query = string.Join(
                    "&",
                    query.Split('&').Where(t => !string.IsNullOrEmpty(t)).OrderBy(t => t)
                );
            }

            string normalizedUrl = path;
            if (!string.IsNullOrEmpty(query))
                normalizedUrl += '?' + query;

            return normalizedUrl;
        }

        /// <summary>
        /// Common shape for cached and live results; Dispose does nothing unless a subclass
        /// overrides Dispose(bool).
        /// </summary>
        public new abstract class Response : IDisposable
        {
            public abstract string ContentType { get; }
            public abstract long ContentLength { get; }
            public abstract Stream GetContentStream();

            internal Response()
            {
            }

            public void Dispose()
            {
                this.Dispose(true);
            }
            protected virtual void Dispose(bool disposing)
            {
            }
        }
        /// <summary>
        /// Holds the gzip-compressed body; ContentLength reports the uncompressed length given to
        /// the constructor.
        /// </summary>
        protected new sealed class CachedResponse : Response
        {
            private readonly byte[] compressedContent;

            public CachedResponse(string contentType, byte[] compressedContent, long uncompressedLength)
            {
                this.ContentType = contentType;
                this.compressedContent = compressedContent;
                this.ContentLength = uncompressedLength;
            }

            public override string ContentType { get; }
            public override long ContentLength { get; }
            public override Stream GetContentStream()
            {
                // Each call returns a new read-only decompressing stream over the same bytes, so
                // the content can be read more than once.
                return new GZipStream(
                    new MemoryStream(this.compressedContent, false),
                    CompressionMode.Decompress
                );
            }
        }
        /// <summary>
        /// Wraps a live HTTP response whose body can be consumed once, either through
        /// GetContentStream or through AddToCacheAsync.
        /// </summary>
        protected new sealed class DirectResponse : Response
        {
            private readonly HttpWebResponse response;

            public DirectResponse(HttpWebResponse response)
            {
                this.response = response;
            }

            public override string ContentType => this.response.ContentType;
            public override long ContentLength => this.response.ContentLength;
            public override Stream GetContentStream()
            {
                return this.response.GetResponseStream();
            }

            public async Task<CachedResponse> AddToCacheAsync(int connectorId, byte[] url, byte[] hash)
            {
                using (var buffer = new MemoryStream())
                {
                    int uncompressedLength;
                    // The gzip stream leaves the buffer open and is disposed before ToArray, so
                    // its final block is flushed into the buffer first.
                    using (var gzip = new GZipStream(buffer, CompressionLevel.Optimal, true))
                    using (var source = new PositionStream(this.response.GetResponseStream()))
                    {
                        await source.CopyToAsync(gzip).ConfigureAwait(false);
                        // PositionStream's position after the copy gives the number of
                        // uncompressed bytes read from the response.
                        uncompressedLength = (int)source.Position;
                    }

                    var compressedData = buffer.ToArray();
                    // A failed database write is ignored so the caller still receives the fetched
                    // content as a CachedResponse.
                    try
                    {
                        await new Context(false).Connectors_UpdateCachedResponseAsync(
                            connectorId,
                            hash,
                            url,
                            this.response.ContentType,
                            uncompressedLength,
                            compressedData
                        ).ConfigureAwait(false);
                    }
                    catch
                    {
                    }

                    return new CachedResponse(this.response.ContentType, compressedData, uncompressedLength);
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Releases the underlying HTTP response and its connection.
                    this.response.Dispose();
                }

                base.Dispose(disposing);
            }
        }
    }
}
