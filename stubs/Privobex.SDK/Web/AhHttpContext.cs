// Stand-in for the maker's SDK: Privobex.Web request types (AhHttpContext, AhHttpRequest, AhHttpResponse, AhCache, AhHttpCachePolicy, HttpCacheability, AhHostingEnvironment; written from their callers in src/). There is no web server here: the host that handles a request creates the context and sets Current.
using System.Collections;
using System.Collections.Specialized;
using System.IO.Compression;
using System.Web;
using Privobex.Diagnostics;

namespace Privobex.Web;

/// <summary>
/// One HTTP request being handled. <see cref="Current"/> flows with the async calls made while
/// handling it and is null outside a request.
/// </summary>
public sealed class AhHttpContext(AhHttpRequest request, AhHttpResponse response)
{
    private static readonly AsyncLocal<AhHttpContext?> current = new();

    public static AhHttpContext? Current
    {
        get => current.Value;
        set => current.Value = value;
    }

    public AhHttpRequest Request { get; } = request;
    public AhHttpResponse Response { get; } = response;
    /// <summary>
    /// Values kept for the length of the request; a missing key reads as null.
    /// </summary>
    public IDictionary Items { get; } = new Hashtable(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// The application-wide cache.
    /// </summary>
    public AhCache Cache => AhCache.Instance;

    /// <summary>
    /// The response body, compressed with gzip or brotli when the request accepts it (the
    /// Content-Encoding header is set to match). Dispose the stream to finish the body.
    /// </summary>
    public Stream GetOutputStreamWithCompression()
    {
        var accepted = (this.Request.Headers["Accept-Encoding"] ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(e => e.Split(';')[0].Trim().ToLowerInvariant())
            .ToHashSet();
        if (accepted.Contains("br"))
        {
            this.Response.AppendHeader("Content-Encoding", "br");
            return new BrotliStream(this.Response.OutputStream, CompressionLevel.Fastest, true);
        }
        if (accepted.Contains("gzip"))
        {
            this.Response.AppendHeader("Content-Encoding", "gzip");
            return new GZipStream(this.Response.OutputStream, CompressionLevel.Fastest, true);
        }
        return new UnclosingStream(this.Response.OutputStream);
    }

    private sealed class UnclosingStream(Stream inner) : Stream
    {
        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() => inner.Flush();
        public override Task FlushAsync(CancellationToken cancellationToken) => inner.FlushAsync(cancellationToken);
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);
        public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default) => inner.WriteAsync(buffer, cancellationToken);
    }
}

public sealed class AhHttpRequest
{
    private readonly Stream body;

    public AhHttpRequest(string httpMethod, Uri url, NameValueCollection? headers = null, Stream? body = null)
    {
        this.HttpMethod = httpMethod ?? throw new ArgumentNullException(nameof(httpMethod));
        this.Url = url ?? throw new ArgumentNullException(nameof(url));
        this.Headers = headers ?? [];
        this.QueryString = HttpUtility.ParseQueryString(url.Query);
        this.body = body ?? Stream.Null;
    }

    public string HttpMethod { get; }
    public Uri Url { get; }
    /// <summary>
    /// Request headers, matched case-insensitively; a missing header reads as null.
    /// </summary>
    public NameValueCollection Headers { get; }
    public NameValueCollection QueryString { get; }
    public string? ContentType => this.Headers["Content-Type"];
    public string? UserAgent => this.Headers["User-Agent"];

    /// <summary>
    /// The request body, read as it arrives.
    /// </summary>
    public Stream GetBufferlessInputStream() => this.body;
}

public sealed class AhHttpResponse(Stream outputStream)
{
    public Stream OutputStream { get; } = outputStream ?? throw new ArgumentNullException(nameof(outputStream));
    public int StatusCode { get; set; } = 200;
    public string? StatusDescription { get; set; }
    public string? ContentType { get; set; }
    public NameValueCollection Headers { get; } = [];
    public AhHttpCachePolicy Cache { get; } = new();
    /// <summary>
    /// Minutes until the response expires.
    /// </summary>
    public int? Expires { get; set; }

    public void AppendHeader(string name, string value) => this.Headers.Add(name, value);
}

public enum HttpCacheability
{
    NoCache,
    Private,
    Public
}

/// <summary>
/// Builds the Cache-Control header of a response.
/// </summary>
public sealed class AhHttpCachePolicy
{
    private readonly List<string> extensions = [];
    private HttpCacheability? cacheability;

    public void SetCacheability(HttpCacheability cacheability) => this.cacheability = cacheability;
    public void AppendCacheExtension(string extension) => this.extensions.Add(extension);

    public string? GetCacheControl()
    {
        var parts = new List<string>();
        if (this.cacheability is { } c)
            parts.Add(c switch { HttpCacheability.NoCache => "no-cache", HttpCacheability.Public => "public", _ => "private" });
        parts.AddRange(this.extensions.Where(e => !string.IsNullOrWhiteSpace(e)));
        return parts.Count > 0 ? string.Join(", ", parts) : null;
    }
}

/// <summary>
/// The application-wide cache of named values.
/// </summary>
public sealed class AhCache
{
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, object> items = new(StringComparer.Ordinal);

    internal static AhCache Instance { get; } = new();

    public object? this[string key]
    {
        get => this.items.TryGetValue(key, out var value) ? value : null;
        set
        {
            if (value == null)
                this.items.TryRemove(key, out _);
            else
                this.items[key] = value;
        }
    }

    public object? Remove(string key) => this.items.TryRemove(key, out var value) ? value : null;
}

/// <summary>
/// Runs work in the background of the application, outside the request that queued it.
/// </summary>
public static class AhHostingEnvironment
{
    private static readonly CancellationTokenSource shutdown = new();

    static AhHostingEnvironment() => AppDomain.CurrentDomain.ProcessExit += (_, _) => shutdown.Cancel();

    public static void QueueBackgroundWorkItem(Func<CancellationToken, Task> workItem)
    {
        ArgumentNullException.ThrowIfNull(workItem);
        _ = Task.Run(async () =>
        {
            try
            {
                await workItem(shutdown.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (shutdown.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                Logger.Log(MessageLevel.Error, "Background work item failed: " + ex.Message, "Web", ex.ToString(), ex);
            }
        });
    }
}
