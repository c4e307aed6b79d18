using System.Collections;

namespace Privobex.AlreFen.Feeds.NuGet;

/// <summary>
/// One page of a larger result: the items at hand and, when the source reported it, the count of all results.
/// </summary>
public sealed class SimpleResultSet<T> : ISequenceSubset<T>
{
    private readonly IReadOnlyList<T> items;

    public SimpleResultSet(IEnumerable<T> items, int? totalCount)
    {
        ArgumentNullException.ThrowIfNull(items);
        this.items = items.ToList();
        this.TotalCount = totalCount;
    }

    public int? TotalCount { get; }

    public IEnumerator<T> GetEnumerator() => this.items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
}
