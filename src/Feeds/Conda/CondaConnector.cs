/*
 * Connects to a Conda channel over HTTP and answers package queries from a local index file that
 * is refreshed on demand. Each query method first runs UpdateIndexAsync, which skips the work when
 * the last fetch is recent. Otherwise it downloads channeldata.json with If-Modified-Since, then
 * fetches each subdir's repodata (bzip2 first, plain JSON on 404) and loads it into the index. The
 * query then opens a new index handle, reads rows and drops names the connector's inclusion filter
 * rejects. Package archives are streamed straight from the channel, and a 404 yields null.
 */
using System.Collections.Immutable;
using System.Net;
using System.Runtime.CompilerServices;
using Privobex.Diagnostics;
using Privobex.IO;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Web;
using Privobex.Threading;
using SharpCompress.Compressors.BZip2;

namespace Privobex.AlreFen.Feeds.Conda;
public sealed class CondaConnector : StandardCanonicalConnector<Pypi.PypiVersion>, IStandardConnector<ICondaPackage, CondaConnector>, ILocalIndexFileConnector
{
    public const string MainCondaRepoUrl = "https://repo.anaconda.com/pkgs/main/";
    public const string CondaForgeUrl = "https://conda.anaconda.org/conda-forge/";

    public CondaConnector(Data.Tables.Connectors data) : base(data)
    {
    }
    public CondaConnector(string url) : base(url, FeedType.Conda)
    {
    }

    /// <summary>
    /// Minimum age of the last fetch before UpdateIndexAsync contacts the channel again. A
    /// configured value is read as minutes, so 30 gives 30 minutes; without one, public
    /// repositories wait 60 minutes and others 10.
    /// </summary>
    public TimeSpan MinUpdateTime
    {
        get
        {
            if (Config.CondaMinCachePeriod.HasValue)
                return new TimeSpan(0, Config.CondaMinCachePeriod.Value, 0);

            return new TimeSpan(0, this.IsPublicRepository ? 60 : 10, 0);
        }
    }
    /// <summary>
    /// Matches by substring, so any connector URL containing either host text counts as public,
    /// whatever its path.
    /// </summary>
    public override bool IsPublicRepository => ConnectorUrl.Contains("repo.anaconda.com") || ConnectorUrl.Contains("anaconda.org");
    public override bool SupportsMetadataCaching => false;

    static CondaConnector IStandardConnector<ICondaPackage, CondaConnector>.Create(string url, FeedType feedType) => new(url);
    static CondaConnector IStandardConnector<ICondaPackage, CondaConnector>.Create(Data.Tables.Connectors data) => new(data);

    public async Task<Stream?> DownloadPackageAsync(string subdir, string name, string version, string build, CondaArchiveFormat format, CancellationToken cancellationToken = default)
    {
        // Only the two archive formats map to a file suffix; any other enum value throws before a
        // request is made.
        var suffix = format switch
        {
            CondaArchiveFormat.TarBz2 => ".tar.bz2",
            CondaArchiveFormat.Conda => ".conda",
            _ => throw new ArgumentOutOfRangeException(nameof(format))
        };

        // Each part is escaped on its own so characters in a name or build cannot split the path;
        // subdir linux-64, name foo, version 1.2, build py0 and TarBz2 resolve to
        // linux-64/foo-1.2-py0.tar.bz2 relative to the channel URL.
        var url = this.ResolveUrl($"{Uri.EscapeDataString(subdir)}/{Uri.EscapeDataString(name)}-{Uri.EscapeDataString(version)}-{Uri.EscapeDataString(build)}{suffix}");

        var request = await this.CreateWebRequestAsync(url).ConfigureAwait(false);
        
        // Turns off read buffering so a large archive streams instead of being held in memory.
        request.AllowReadStreamBuffering = false;

        try
        {
            var response = await request.GetResponseAsync().ConfigureAwait(false);

            // Disposing the returned stream also disposes the response, and Content-Length is
            // passed along to the outer wrapper.
            return new PositionStream(new DisposingStream(response.GetResponseStream(), response), response.ContentLength);
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse response && response.StatusCode == HttpStatusCode.NotFound)
        {
        }

        // Reached only on 404, so a missing archive yields null while other web errors propagate
        // to the caller.
        return null;

    }
    Task<Stream?> IStandardConnector<ICondaPackage, CondaConnector>.DownloadPackageAsync(ICondaPackage package, CancellationToken cancellationToken)
    {
        // Uses the version's original string so the rebuilt file name keeps the channel's own
        // spelling.
        return this.DownloadPackageAsync(package.Manifest.Subdir, package.Manifest.Name, package.Manifest.Version.OriginalString, package.Manifest.Build, package.Manifest.Format, cancellationToken);
    }
    async Task<ICondaPackage?> IStandardConnector<ICondaPackage, CondaConnector>.GetPackageAsync(PackageVersionId purl, CancellationToken cancellationToken)
    {
        // The index narrows by name and version, then an exact package URL match picks one entry,
        // since more than one entry can share a name and version.
        await foreach (var package in this.GetPackagesAsync(purl.Name, purl.Version, cancellationToken).ConfigureAwait(false))
        {
            if (package.PUrl == purl)
                return package;
        }

        return null;
    }
    public async IAsyncEnumerable<ICondaPackage> GetPackagesAsync(PackageNameId? name, string? version = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Refreshes the index before opening a read handle; the using handle is disposed when
        // enumeration finishes or is abandoned.
        await this.UpdateIndexAsync(cancellationToken).ConfigureAwait(false);

        using var index = this.GetIndex();

        // A null name lists the latest entries with no count limit; otherwise the index is asked
        // for that name, optionally narrowed to a version.
        foreach (var package in name == null
            ? index.GetLatestPackages(int.MaxValue)
            : index.GetPackage(name.Name, version))
        {
            if (!this.IsPackageIncluded(package.Manifest.Name))
                continue;

            yield return package;
        }
    }
    async IAsyncEnumerable<ICondaPackage> IStandardConnector<ICondaPackage, CondaConnector>.SearchPackagesAsync(string query, int? maxCount, int? skip, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await this.UpdateIndexAsync(cancellationToken).ConfigureAwait(false);

        using var index = this.GetIndex();

        // A blank query takes latest packages capped at maxCount; the inclusion filter runs after
        // the cap, so fewer than maxCount may be yielded.
        foreach (var package in string.IsNullOrWhiteSpace(query)
            ? index.GetLatestPackages(maxCount ?? int.MaxValue)
            : index.SearchPackages(query))
        {
            if (!this.IsPackageIncluded(package.Manifest.Name))
                continue;

            yield return package;
        }
    }
    public async ValueTask<DateTime?> GetLastModifiedDateAsync(CancellationToken cancellationToken = default)
    {
        await this.UpdateIndexAsync(cancellationToken).ConfigureAwait(false);

        using var index = this.GetIndex();

        return index.LastModifiedDate;
    }
    public async Task UpdateIndexAsync(CancellationToken cancellationToken = default)
    {
        // The handle stays open for the whole update, so the lock state tested by the catch filter
        // belongs to it.
        using var index = this.GetIndex();

        try
        {
            // Example: with MinUpdateTime of 10 minutes and a last fetch 4 minutes ago the update
            // is skipped; a handle with no fetch date passes this check.
            if (index.LastFetchDate != null && (DateTime.UtcNow - index.LastFetchDate.Value) < this.MinUpdateTime)
                return;

            var url = this.ResolveUrl("channeldata.json");

            var request = await this.CreateWebRequestAsync(url).ConfigureAwait(false);

            request.AllowReadStreamBuffering = false;

            // Sends the stored channel timestamp so an unchanged channel answers 304 and the
            // stored subdir list is reused below.
            if (index.ChannelFetchInfo?.Modified is { } channelModified)
                request.IfModifiedSince = channelModified;

            using var response = await GetResponseWith304Async(request).ConfigureAwait(false);

            IEnumerable<string>? subdirs;

            if (response.StatusCode != HttpStatusCode.NotModified)
            {
                using var stream = response.GetResponseStream();

                // If the channel update cannot begin, the method returns without touching any
                // subdir.
                if (!index.BeginChannelDataUpdate())
                    return;

                // Parses the new channel data, stores its Last-Modified in UTC and returns the
                // subdirs to refresh.
                subdirs = index.UpdateChannelIndex(stream, response.LastModified.ToUniversalTime(), cancellationToken);
            }
            else
            {
                subdirs = index.GetSubdirs();
            }

            // Subdirs are checked even when channel data was unchanged, because each subdir's own
            // timestamp decides whether its repodata changed.
            foreach (var subdir in subdirs)
            {
                index.UpdateStatus($"Updating {subdir} directory");

                // A failure in one subdir is logged and the loop moves on, so the remaining
                // subdirs still update.
                try
                {
                    var fetchInfo = index.RepoFetchInfo.TryGetValue(subdir, out var fetchInfoValue) ? fetchInfoValue : null;

                    // Null here means the server answered 304 for this subdir, so its stored index
                    // is left as is.
                    var repoDataResponse = await this.GetRepoDataAsync(subdir, fetchInfo?.Modified).ConfigureAwait(false);

                    if (repoDataResponse != null)
                    {
                        try
                        {
                            index.BeginRepoDataUpdate(subdir);
                            index.UpdateRepoIndex(subdir, repoDataResponse.Stream, repoDataResponse.LastModified?.ToUniversalTime(), cancellationToken);
                        }
                        finally
                        {
                            // The stream's wrapper owns the HTTP response, so this closes the
                            // connection even when indexing throws.
                            repoDataResponse.Stream.Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.LogError($"Error indexing {subdir} repo: {ex.Message}", ex);
                }
            }

            index.UpdateStatus($"Update Complete");
            // Runs only after every subdir has been tried, so a run that throws earlier does not
            // record a new fetch date.
            index.SetLastFetchDate();

            // Passes true on this success path and false in the failure path below.
            index.ReleaseExclusiveLock(true);
        }
        catch when (index.LockTaken)
        {
            index.ReleaseExclusiveLock(false);
            throw;
        }
    }
    internal async Task GetChannelDataAsync(ChannelDataBuilder channelDataBuilder, CancellationToken cancellationToken = default)
    {
        await this.UpdateIndexAsync(cancellationToken).ConfigureAwait(false);

        using var index = this.GetIndex();

        foreach (var package in index.GetChannelData())
        {
            if (!this.IsPackageIncluded(package.Name))
                continue;

            channelDataBuilder.Add(package);
        }
    }
    internal async Task WriteRepoDataAsync(RepoDataBuilder repoDataBuilder, CancellationToken cancellationToken)
    {
        await this.UpdateIndexAsync(cancellationToken).ConfigureAwait(false);

        using var index = this.GetIndex();

        // Rows come from the index for the builder's subdir and format; the key's name drives
        // filtering and the value is written unchanged.
        foreach (var package in index.GetRepoData(repoDataBuilder.Subdir, repoDataBuilder.Format))
        {
            if (!this.IsPackageIncluded(package.Key.Name))
                continue;

            repoDataBuilder.Write(package.Value);
        }
    }

    /// <summary>
    /// Each call opens a new handle through the shared index file manager; callers dispose it with
    /// using.
    /// </summary>
    private IndexedCondaRepository GetIndex() => CachedIndexFileMan.OpenIndexFile<CondaConnector, IndexedCondaRepository>(this);

    private async Task<RepoDataResponse?> GetRepoDataAsync(string subdir, DateTime? ifModifiedSince)
    {
        // Records which URL answered, since only the .bz2 body needs decompressing.
        bool compressed = true;

        var url = this.ResolveUrl(subdir + "/repodata.json.bz2");

        var request = await this.CreateWebRequestAsync(url).ConfigureAwait(false);

        request.AllowReadStreamBuffering = false;

        if (ifModifiedSince != null)
            request.IfModifiedSince = ifModifiedSince.Value;

        HttpWebResponse? response = null;

        try
        {
            try
            {
                response = await GetResponseWith304Async(request).ConfigureAwait(false);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response2 && response2.StatusCode == HttpStatusCode.NotFound)
            {
                // Disposes the 404 response before retrying with uncompressed repodata.json,
                // carrying over the same If-Modified-Since.
                response2.Dispose();

                compressed = false;
                url = this.ResolveUrl(subdir + "/repodata.json");

                request = await this.CreateWebRequestAsync(url).ConfigureAwait(false);
                request.AllowReadStreamBuffering = false;

                if (ifModifiedSince != null)
                    request.IfModifiedSince = ifModifiedSince.Value;

                response = await GetResponseWith304Async(request).ConfigureAwait(false);
            }

            // Returns null on 304 so the caller keeps its stored data; the response is disposed
            // here because no stream is handed out.
            if (response.StatusCode == HttpStatusCode.NotModified)
            {
                response.Dispose();
                return null;
            }

            var stream = response.GetResponseStream();

            try
            {
                if (compressed)
                    stream = new BZip2Stream(stream, SharpCompress.Compressors.CompressionMode.Decompress, false);

                // Ownership passes to the returned wrapper, which disposes the response together
                // with the stream.
                return new RepoDataResponse(new DisposingStream(stream, response), response.LastModified);
            }
            catch
            {
                // If wrapping fails, the raw stream is disposed here and the outer catch disposes
                // the response.
                stream.Dispose();
                throw;
            }
        }
        catch
        {
            response?.Dispose();
            throw;
        }
    }

    /// <summary>
    /// HttpWebRequest raises WebException for 304 because it is not a success status; this returns
    /// that response instead so callers can test StatusCode.
    /// </summary>
    private static async Task<HttpWebResponse> GetResponseWith304Async(HttpWebRequest request)
    {
        try
        {
            return (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false);
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse response && response.StatusCode == HttpStatusCode.NotModified)
        {
            return response;
        }
    }

    /// <summary>
    /// Carries the readable repodata stream plus the Last-Modified value the caller stores for the
    /// subdir.
    /// </summary>
    private sealed class RepoDataResponse(Stream stream, DateTime? lastModified)
    {
        public Stream Stream { get; } = stream;
        public DateTime? LastModified { get; } = lastModified;
    }
}
