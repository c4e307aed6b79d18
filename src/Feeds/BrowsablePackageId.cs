/*
 * Identifies a package by an optional group, a required name and a version. Equality, hashing and
 * ordering all use a per-instance string comparer that defaults to case-insensitive ordinal.
 * Equals and Compare treat a null group as empty. Both static helpers use the left-hand instance's
 * comparer, and the instance methods and operators inherit that choice.
 */
namespace Privobex.AlreFen.Feeds;

public sealed class BrowsablePackageId(string name, PackageVersion version, StringComparer? stringComparer = null) : 
    IEquatable<BrowsablePackageId>,
    IComparable<BrowsablePackageId>
{
    private readonly StringComparer stringComparer = stringComparer ?? StringComparer.OrdinalIgnoreCase;

    public BrowsablePackageId(string? group, string name, PackageVersion version, StringComparer? stringComparer = null)
        : this(name, version, stringComparer)
    {
        this.Group = group;
    }

    public static bool operator ==(BrowsablePackageId id1, BrowsablePackageId id2) => BrowsablePackageId.Equals(id1, id2);
    public static bool operator !=(BrowsablePackageId id1, BrowsablePackageId id2) => !BrowsablePackageId.Equals(id1, id2);

    /// <summary>
    /// Checked in the initializer: null throws ArgumentNullException and empty throws
    /// ArgumentException, but a whitespace-only name passes.
    /// </summary>
    public string Name { get; } = name is null ? throw new ArgumentNullException(nameof(name)) : name.Length == 0 ? throw new ArgumentException("The value cannot be an empty string.", nameof(name)) : name;
    public string? Group { get; }
    public PackageVersion Version { get; } = version;
    public string FullName
    {
        get
        {
            // A null or empty group yields only the name; group "tools" with name "lib" gives
            // "tools/lib".
            if (string.IsNullOrEmpty(this.Group))
                return this.Name;
            else
                return this.Group + "/" + this.Name;
        }
    }

    public static bool Equals(BrowsablePackageId? id1, BrowsablePackageId? id2)
    {
        if (id1 is null)
            return id2 is null;
        if (id2 is null)
            return false;

        return id1.stringComparer.Equals(id1.Name, id2.Name) && id1.stringComparer.Equals(id1.Group ?? "", id2.Group ?? "") && id1.Version == id2.Version;
    }

    public static int Compare(BrowsablePackageId? id1, BrowsablePackageId? id2)
    {
        if (ReferenceEquals(id1, id2))
            return 0;

        // Nulls sort before any instance; two nulls already returned 0 from the reference check
        // above.
        if (id1 is null)
            return -1;
        if (id2 is null)
            return 1;

        // Group is the primary key, then name, then version, so all packages of one group sort
        // together.
        int result = id1.stringComparer.Compare(id1.Group ?? "", id2.Group ?? "");
        if (result != 0)
            return result;

        result = id1.stringComparer.Compare(id1.Name, id2.Name);
        if (result != 0)
            return result;

        return PackageVersion.Compare(id1.Version, id2.Version);
    }

    public bool Equals(BrowsablePackageId? other) => BrowsablePackageId.Equals(this, other);
    public override bool Equals(object? obj) => this.Equals(obj as BrowsablePackageId);
    /// <summary>
    /// Group is left out of the hash, so ids that differ only by group share a hash but still
    /// compare unequal through Equals.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(this.stringComparer.GetHashCode(this.Name), this.Version);
    public override string ToString()
    {
        if (!string.IsNullOrEmpty(this.Group))
            return $"{this.Group}/{this.Name} {this.Version}";
        else
            return $"{this.Name} {this.Version}";
    }
    public int CompareTo(BrowsablePackageId? other) => BrowsablePackageId.Compare(this, other);
}
