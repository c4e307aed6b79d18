/*
 * Identifies a feed by id, by name or by both, and fills in the missing half through FeedCache
 * when it is asked for. Because Id and Name may call into the cache, hashing, ordering and some
 * equality cases may do so on each access. An id of zero or less, or a blank name, counts as
 * absent.
 */
using System;

namespace Privobex.AlreFen;

public readonly struct FeedId : IEquatable<FeedId>, IComparable<FeedId>
{
    private readonly int rawId;
    private readonly string? rawName;

    public FeedId(int id)
    {
        this.rawId = id;
        this.rawName = null;
    }
    public FeedId(string name)
    {
        this.rawName = name;
        this.rawId = 0;
    }
    public FeedId(int id, string name)
    {
        this.rawId = id;
        this.rawName = name;
    }

    /// <summary>
    /// A null id becomes 0, and an Id of 0 converts back to null.
    /// </summary>
    public static implicit operator FeedId(int? id) => new(id ?? 0);
    public static implicit operator int?(FeedId id) => AH.NullIf(id.Id, 0);

    public static bool operator ==(FeedId a, FeedId b) => FeedId.Equals(a, b);
    public static bool operator !=(FeedId a, FeedId b) => !FeedId.Equals(a, b);

    public int Id
    {
        get
        {
            if (this.rawId > 0)
                return this.rawId;
            if (!string.IsNullOrWhiteSpace(this.rawName))
            {
                return FeedCache.GetFeed(this.rawName)?.Feed_Id ?? 0;
            }
            return 0;
        }
    }
    public string? Name
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(this.rawName))
                return this.rawName;
            if (this.rawId > 0)
            {
                return FeedCache.GetFeed(this.rawId)?.Feed_Name;
            }
            return null;
        }
    }

    public override string? ToString() => this.Name;
    public override bool Equals(object? obj) => (obj is FeedId id) ? this.Equals(id) : false;
    /// <summary>
    /// Hashes the resolved Id, so a name-only value for an unknown feed hashes as 0.
    /// </summary>
    public override int GetHashCode() => this.Id.GetHashCode();

    public static bool Equals(FeedId a, FeedId b)
    {
        // When both sides have names, only the names are compared and the ids are ignored: (5,
        // "a") equals (9, "A").
        if (a.rawName != null && b.rawName != null)
            return string.Equals(a.rawName, b.rawName, StringComparison.OrdinalIgnoreCase);
        else if (a.rawId > 0 && b.rawId > 0)
            return a.rawId == b.rawId;
        else if (a.rawId > 0)
            return a.rawId == b.Id;
        else if (a.rawName != null)
            return a.rawName.Equals(b.Name, StringComparison.OrdinalIgnoreCase);
        else
            return a.rawId == b.rawId && a.rawName == b.rawName;
    }

    public bool Equals(FeedId other) => FeedId.Equals(this, other);

    /// <summary>
    /// Orders by resolved name ignoring case; a name that cannot be resolved is null and sorts
    /// before every other name.
    /// </summary>
    public int CompareTo(FeedId other) => StringComparer.OrdinalIgnoreCase.Compare(this.Name, other.Name);
}
