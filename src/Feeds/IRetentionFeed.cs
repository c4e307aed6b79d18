/*
 * Defines how retention cleanup works with a feed: it reads the feed size, enumerates items
 * (optionally only cached or only prerelease ones), deletes single items, and runs a final cleanup
 * hook. The generic variant lets a feed use its own item type. Its default implementations bridge
 * to the non-generic members by re-yielding each typed item and by casting items on delete.
 */
using System.Runtime.CompilerServices;
using Privobex.AlreFen.Packages;

namespace Privobex.AlreFen.Feeds;

public interface IRetentionFeed
{
    int FeedId { get; }

    bool HasCaseSensitivePackageNames { get; }

    ValueTask<long> GetFeedSizeAsync(CancellationToken cancellationToken = default);

    IAsyncEnumerable<IRetentionItem> EnumerateItemsAsync(bool cachedOnly, bool prereleaseOnly, CancellationToken cancellationToken = default);
    Task DeleteItemAsync(IRetentionItem item, CancellationToken cancellationToken = default);

    /// <summary>
    /// Called after all <see cref="IRetentionItem"/>s have been deleted.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A task that completes when the package feed's cleanup operations have completed.</returns>
    Task AfterRetentionCleanupAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
}

internal interface IRetentionFeed<TRetentionItem> : IRetentionFeed
    where TRetentionItem : IRetentionItem
{
    IAsyncEnumerable<TRetentionItem> EnumerateItemsAsync(bool cachedOnly, bool prereleaseOnly, CancellationToken cancellationToken = default);
    Task DeleteItemAsync(TRetentionItem item, CancellationToken cancellationToken = default);

    /// <summary>
    /// Each typed item is yielded again as IRetentionItem. EnumeratorCancellation also hands a
    /// token given to GetAsyncEnumerator on to the typed enumeration.
    /// </summary>
    async IAsyncEnumerable<IRetentionItem> IRetentionFeed.EnumerateItemsAsync(bool cachedOnly, bool prereleaseOnly, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await foreach (var item in this.EnumerateItemsAsync(cachedOnly, prereleaseOnly, cancellationToken).ConfigureAwait(false))
        {
            yield return item;
        }
    }

    Task IRetentionFeed.DeleteItemAsync(IRetentionItem item, CancellationToken cancellationToken)
    {
        // The cast throws InvalidCastException when the item passed is not a TRetentionItem.
        return this.DeleteItemAsync((TRetentionItem)item, cancellationToken);
    }
}
