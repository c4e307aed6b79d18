/*
 * Gathers unrelated extension helpers that share no state: cancellable wrappers for
 * HttpWebRequest's async calls, cache header setup for responses, selection of the items that
 * share the largest key, a version-range check, string truncation, and a wrapper for async
 * sequences that can swallow exceptions and end the sequence early.
 */
using System.Collections.Concurrent;
using System.Net;
using Privobex.Data;
using Privobex.AlreFen.Data;
using Privobex.Security;
using Privobex.Web;

namespace Privobex.AlreFen;

public static class GlobalExtensions
{
    public static async Task<Stream> GetRequestStreamAsync(this HttpWebRequest request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Cancellation aborts the request; the registration is disposed when the call returns, so
        // a cancel after that no longer aborts it.
        using (cancellationToken.Register(request.Abort, false))
        {
            try
            {
                return await request.GetRequestStreamAsync().ConfigureAwait(false);
            }
            catch (WebException e) when (cancellationToken.IsCancellationRequested)
            {
                // Only a WebException caught after cancellation was requested becomes
                // OperationCanceledException; other failures pass through unchanged.
                throw new OperationCanceledException(e.Message, e, cancellationToken);
            }
        }
    }
    public static async Task<HttpWebResponse> GetResponseAsync(this HttpWebRequest request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);

        using (cancellationToken.Register(request.Abort, false))
        {
            try
            {
                return (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false);
            }
            catch (WebException e) when (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException(e.Message, e, cancellationToken);
            }
        }
    }

    public static void AddCacheResponseHeaders(this AhHttpResponse response, HttpCacheability cacheability, int? expires = null)
    {
        if (cacheability == HttpCacheability.NoCache)
        {
            response.Cache.SetCacheability(HttpCacheability.NoCache);
            response.Cache.AppendCacheExtension("no-store, must-revalidate, max-age=0");
            response.AppendHeader("pragma", "no-cache");
            return;
        }

        response.Cache.SetCacheability(cacheability);
        if (expires != null)
        {
            // expires feeds max-age directly and Expires after integer division by 60, so 300
            // gives max-age=300 and Expires 5, while 45 gives Expires 0.
            response.Cache.AppendCacheExtension($"max-age={expires}");
            response.Expires = expires.Value / 60;
        }
    }

    /// <summary>
    /// Returns every item whose key equals the largest key, in source order; for keys 3, 5, 5, 2 it
    /// returns the two items keyed 5.
    /// </summary>
    public static IEnumerable<T> MaxByGroup<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
    {
        var output = new List<T>();

        // maxKey starts at default(TKey), so an item is kept only if its key is at least that
        // default: with int keys, a source with only negative keys returns an empty list.
        var maxKey = default(TKey)!;
        foreach (var item in source)
        {
            var key = keySelector(item);
            var comparison = Comparer<TKey>.Default.Compare(maxKey, key);
            if (comparison < 0) // maxKey < key
            {
                output.Clear();
                output.Add(item);
                maxKey = key;
            }
            else if (comparison == 0)
            {
                output.Add(item);
            }
        }

        return output;
    }

    /// <summary>
    /// Determines if the specified version is affected by the instance of <see cref="AffectedVersionRange"/>.
    /// </summary>
    /// <param name="range"><see cref="AffectedVersionRange"/> instance containing version range rules.</param>
    /// <param name="version">Version to check.</param>
    /// <returns>True if <paramref name="version"/> is in <paramref name="range"/>; otherwise false.</returns>
    public static bool IsVersionAffected(this AffectedVersionRange range, PackageVersion version)
    {
        // A null version is never reported as affected.
        if (version == null)
            return false;

        return version.IsInRange(range);
    }

    /// <summary>
    /// The handler's result decides: true rethrows, while false or a null handler swallows the
    /// exception and ends the sequence.
    /// </summary>
    public static IAsyncEnumerable<T> WithExceptionHandling<T>(this IAsyncEnumerable<T> source, Func<Exception, bool> handleException = null)
    {
        ArgumentNullException.ThrowIfNull(source);

        return new ExceptionHandlingAsyncEnumerable<T>(source, handleException);
    }

    public static string? Truncate(this string? val, int length)
    {
        if (val == null)
            return null;

        // length counts characters, so "abcdef" with 5 gives "abcde"; a negative length makes the
        // range slice throw.
        return (val.Length > length)
            ? val[..length]
            : val;
    }

    private sealed class ExceptionHandlingAsyncEnumerable<T> : IAsyncEnumerable<T>
    {
        private readonly IAsyncEnumerable<T> source;
        private readonly Func<Exception, bool> handler;

        public ExceptionHandlingAsyncEnumerable(IAsyncEnumerable<T> source, Func<Exception, bool> handler)
        {
            this.source = source;
            this.handler = handler;
        }

        public IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default)
        {
            try
            {
                return new ExceptionHandlingAsyncEnumerator(source.GetAsyncEnumerator(cancellationToken), handler);
            }
            catch (Exception ex)
            {
                // A failure while creating the enumerator follows the same rule as one during
                // iteration, and a swallowed one yields an empty sequence.
                if (handler?.Invoke(ex) == true)
                    throw;

                return System.Linq.AsyncEnumerable.Empty<T>().GetAsyncEnumerator(cancellationToken);
            }
        }

        private sealed class ExceptionHandlingAsyncEnumerator : IAsyncEnumerator<T>
        {
            private readonly IAsyncEnumerator<T> source;
            private readonly Func<Exception, bool> handler;

            public ExceptionHandlingAsyncEnumerator(IAsyncEnumerator<T> source, Func<Exception, bool> handler)
            {
                this.source = source;
                this.handler = handler;
            }

            public T Current => this.source.Current;

            public ValueTask DisposeAsync() => this.source.DisposeAsync();

            public async ValueTask<bool> MoveNextAsync()
            {
                try
                {
                    return await this.source.MoveNextAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    if (this.handler?.Invoke(ex) == true)
                        throw;

                    // After a swallowed exception the wrapper reports the end of the sequence; the
                    // source enumerator is still disposed through DisposeAsync.
                    return false;
                }
            }
        }
    }
}
