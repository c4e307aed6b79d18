/*
 * Keeps one shared, lazily built Debian Release snapshot for each feed and distro pair, and
 * rebuilds it when the feed reports a changed state. GetReleaseAsync gets or creates the pair's
 * entry and checks the snapshot without locking. If the snapshot is stale, it rebuilds it under
 * the entry's write lock. It then returns the snapshot wrapped with a held read lock. Callers must
 * dispose the result; until then, no rebuild can release the snapshot they are reading.
 */
#nullable enable

using Privobex.Threading;

namespace Privobex.AlreFen.Feeds.Debian2;

public sealed class DebianIndexCache
{
    public static DebianIndexCache Instance { get; } = new();

    /// <summary>
    /// Guarded by locking the dictionary itself. Entries are added but never removed.
    /// </summary>
    private readonly Dictionary<IndexKey, IndexValue> indexes = [];

    public async ValueTask<AcquiredIndex?> GetReleaseAsync(Debian2Feed feed, string distro, CancellationToken cancellationToken = default)
    {
        IndexValue? i;
        lock (this.indexes)
        {
            // Get-or-create happens under the lock, so concurrent callers for one key share a
            // single IndexValue and its lock.
            if (!this.indexes.TryGetValue(new(feed.FeedId, distro), out i))
            {
                i = new();
                this.indexes[new(feed.FeedId, distro)] = i;
            }
        }

        var index = i!.ReleaseIndex;
        // Fast path: the check runs without the write lock, so a valid snapshot costs only the
        // read-lock wait below.
        var rebuild = index == null || !await index.IsValidAsync(feed).ConfigureAwait(false);

        if (rebuild)
        {
            await i.Lock.AcquireWriteAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Re-checked after taking the write lock, because another caller may have finished
                // a rebuild while this one waited.
                if (i.ReleaseIndex != null && await i.ReleaseIndex.IsValidAsync(feed).ConfigureAwait(false))
                    rebuild = false;

                if (rebuild)
                {
                    try
                    {
                        // Any exception from releasing the old snapshot is ignored, so the rebuild
                        // still goes ahead.
                        i.ReleaseIndex?.Release();
                    }
                    catch
                    {
                    }

                    i.ReleaseIndex = await DebianReleaseFile.BuildAsync(feed, distro).ConfigureAwait(false);
                    index = i.ReleaseIndex;
                }
            }
            finally
            {
                i.Lock.ReleaseWrite();
            }
        }

        // The index is read after the read lock is granted, so it may be a newer build than the
        // one made above. The lock stays held until AcquiredIndex is disposed.
        var reader = await i.Lock.AcquireReadAsync(cancellationToken).ConfigureAwait(false);
        return new AcquiredIndex(reader, i.ReleaseIndex!);
    }

    /// <summary>
    /// Disposing releases the read lock. Index must not be used after that, since a rebuild may
    /// then release it.
    /// </summary>
    public readonly struct AcquiredIndex(AhReaderWriterLock.AcquiredReader reader, DebianReleaseFile index) : IDisposable
    {
        public DebianReleaseFile Index { get; } = index;

        public void Dispose() => reader.Dispose();
    }

    /// <summary>
    /// Distro compares and hashes case-insensitively, so "Stable" and "stable" share one entry.
    /// </summary>
    private readonly struct IndexKey(int feedId, string distro) : IEquatable<IndexKey>
    {
        public int FeedId { get; } = feedId;
        public string Distro { get; } = distro;

        public bool Equals(IndexKey other)
        {
            return this.FeedId == other.FeedId && string.Equals(this.Distro, other.Distro, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object? obj) => obj is IndexKey k && this.Equals(k);
        public override int GetHashCode() => HashCode.Combine(this.FeedId, StringComparer.OrdinalIgnoreCase.GetHashCode(this.Distro));
    }

    private sealed class IndexValue
    {
        public AhReaderWriterLock Lock { get; } = new();
        public DebianReleaseFile? ReleaseIndex { get; set; }
    }
}
