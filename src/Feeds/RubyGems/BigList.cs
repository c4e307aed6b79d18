/*
 * Stores items in fixed chunks of 8192 slots kept in a list, so the list grows by appending a new
 * chunk rather than copying one large array. Only the last chunk is partly filled, and arrayLength
 * counts its used slots. Count and every index are derived from the number of chunks and that
 * fill. Add is the only way to grow, and the indexer reads and writes positions that already
 * exist. Enumeration walks the full chunks and then the filled part of the last one, and Clear
 * returns to one empty chunk. The search, insert, remove and copy members throw
 * NotSupportedException.
 */
using System.Collections;
using Privobex.AlreFen.Feeds.RubyGems.Marshal;

namespace Privobex.AlreFen.Feeds.RubyGems;

internal sealed class BigList<T> : IReadOnlyList<T>, IList<T>, IList where T : class
{
    /// <summary>
    /// Must stay a power of two: the masks below and the shift by 13 in GetValueAt and SetValueAt
    /// assume 8192 = 2^13.
    /// </summary>
    private const int ArraySize = 8192;
    private const int ArrayIndexMask = ArraySize - 1;
    /// <summary>
    /// Keeps the bits above the low 13, which are the part of an index that selects the chunk.
    /// </summary>
    private const int ListIndexMask = ~ArrayIndexMask;

    /// <summary>
    /// Starts with one empty chunk, and the last chunk is always the one being filled, which Count
    /// and Add rely on.
    /// </summary>
    private readonly List<T[]> lists = [new T[ArraySize]];
    /// <summary>
    /// Number of used slots in the last chunk, from 0 to 8192; at 8192 the next Add starts a new
    /// chunk.
    /// </summary>
    private int arrayLength;

    public T this[int index]
    {
        get
        {
            // Checking against Count keeps reads away from the unused null slots at the end of the
            // last chunk.
            if (index < 0 || index >= this.Count)
                ThrowHelpers.ThrowIndexOutOfRangeException();

            return this.GetValueAt(index);
        }
        set
        {
            if (index < 0 || index >= this.Count)
                ThrowHelpers.ThrowIndexOutOfRangeException();

            this.SetValueAt(index, value);
        }
    }
    object? IList.this[int index]
    {
        get => this[index];
        set => this[index] = (T?)value!;
    }

    /// <summary>
    /// Every chunk but the last is full, e.g. three chunks with 5 slots used in the last give
    /// 2*8192+5 = 16389.
    /// </summary>
    public int Count => ((this.lists.Count - 1) * BigList<T>.ArraySize) + this.arrayLength;
    bool ICollection<T>.IsReadOnly => false;

    bool IList.IsReadOnly => false;
    bool IList.IsFixedSize => false;
    object ICollection.SyncRoot => null!;
    bool ICollection.IsSynchronized => false;

    public int Add(T item)
    {
        // A full last chunk is followed by a new one before writing, e.g. the 8193rd item finds
        // arrayLength 8192, gets a new chunk and lands at index 8192, which is chunk 1, slot 0.
        if (this.arrayLength >= BigList<T>.ArraySize)
        {
            this.lists.Add(new T[BigList<T>.ArraySize]);
            this.arrayLength = 0;
        }

        // Count is read before arrayLength is incremented, so it is the new item's index.
        var index = this.Count;
        this.SetValueAt(index, item);
        this.arrayLength++;
        return index;
    }
    void ICollection<T>.Add(T item)
    {
        this.Add(item);
    }

    /// <summary>
    /// The chunk is index &gt;&gt; 13 and the slot is the low 13 bits, e.g. index 10000 is chunk 1,
    /// slot 1808 (10000 - 8192).
    /// </summary>
    private T GetValueAt(int index) => this.lists[(index & ListIndexMask) >> 13][index & BigList<T>.ArrayIndexMask];
    private void SetValueAt(int index, T value) => this.lists[(index & ListIndexMask) >> 13][index & BigList<T>.ArrayIndexMask] = value;

    public IEnumerator<T> GetEnumerator()
    {
        // Full chunks are yielded whole and the last one only up to arrayLength, so unused slots
        // are never produced; the last chunk is recognised by reference.
        var lastList = this.lists[this.lists.Count - 1];

        foreach (var list in this.lists)
        {
            if (list == lastList) continue;
            foreach (var value in list)
            {
                yield return value;
            }
        }
        for (var i = 0; i < this.arrayLength; i++)
        {
            yield return lastList[i];
        }
    }
    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

    public int IndexOf(T item) => throw new NotSupportedException();
    int IList.IndexOf(object? value) => throw new NotSupportedException();
    void IList<T>.Insert(int index, T item) => throw new NotSupportedException();
    void IList<T>.RemoveAt(int index) => throw new NotSupportedException();
    void IList.RemoveAt(int index) => throw new NotSupportedException();

    public void Clear()
    {
        // Dropping all chunks releases them, and the fresh chunk restores the state of a new list
        // with Count 0.
        this.lists.Clear();
        this.lists.Add(new T[BigList<T>.ArraySize]);
        this.arrayLength = 0;
    }
    public bool Contains(T item) => throw new NotSupportedException();
    bool IList.Contains(object? value) => throw new NotSupportedException();
    public void CopyTo(T[] array, int arrayIndex) => throw new NotSupportedException();
    bool ICollection<T>.Remove(T item) => throw new NotSupportedException();

    int IList.Add(object? value)
    {
        this.Add((T?)value!);
        // Add already returns this index; Count - 1 after the add is the same position.
        return this.Count - 1;
    }
    void IList.Insert(int index, object? value) => throw new NotSupportedException();
    void IList.Remove(object? value) => throw new NotSupportedException();
    void ICollection.CopyTo(Array array, int index) => throw new NotSupportedException();
}
