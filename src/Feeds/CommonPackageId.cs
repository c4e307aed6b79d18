/*
 * Identifies a package by an optional group, a name and a version, and gives it equality, ordering
 * and hashing. Group and name are compared with a string comparer that can be passed in and is
 * case-insensitive ordinal by default, while versions follow their own rules. Two constructors
 * wrap a raw comparable version in a CommonPackageVersion and delegate to the other two, which
 * store the values. Equality and ordering treat a null group as empty and use the comparer of the
 * left-hand id.
 */
using System;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Establishes a common ID for packages from all feed types.
/// </summary>
public sealed class CommonPackageId : IEquatable<CommonPackageId>, IComparable<CommonPackageId>
{
    /// <summary>
    /// Used for name and group in equality, ordering and hashing; with the default, "Foo" and "foo"
    /// count as the same name.
    /// </summary>
    private readonly StringComparer stringComparer;
    public CommonPackageId(string name, IComparablePackageVersion version, StringComparer stringComparer = null)
        : this(name, new CommonPackageVersion(version), stringComparer)
    {
    }
    public CommonPackageId(string name, CommonPackageVersion version, StringComparer stringComparer = null)
    {
        // Null and empty names are both rejected and both reported as ArgumentNullException; the
        // group is not checked here, so it may be null.
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));
        this.Name = name;
        this.Version = version;
        this.stringComparer = stringComparer ?? StringComparer.OrdinalIgnoreCase;
    }
    public CommonPackageId(string group, string name, CommonPackageVersion version, StringComparer stringComparer = null)
    {
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));
        this.Name = name;
        this.Group = group;
        this.Version = version;
        this.stringComparer = stringComparer ?? StringComparer.OrdinalIgnoreCase;
    }
    public CommonPackageId(string group, string name, IComparablePackageVersion version, StringComparer stringComparer = null)
        : this(group, name, new CommonPackageVersion(version), stringComparer)
    {
    }

    public string Name { get; }
    public string Group { get; }
    public CommonPackageVersion Version { get; }
    public string FullName
    {
        get
        {
            if (string.IsNullOrEmpty(this.Group))
                return this.Name;
            else
                return this.Group + "/" + this.Name;
        }
    }

    /// <summary>
    /// Checks name, then group with null treated as empty, then version through
    /// CommonPackageVersion's == operator; with the default comparer, (null, "Foo", 1.0) equals
    /// ("", "foo", 1.0).
    /// </summary>
    public static bool Equals(CommonPackageId id1, CommonPackageId id2)
    {
        if (ReferenceEquals(id1, id2))
            return true;

        if (id1 is null || id2 is null)
            return false;

        if (id1.stringComparer.Equals(id1.Name, id2.Name) 
            && id1.stringComparer.Equals(id1.Group ?? string.Empty, id2.Group ?? string.Empty))
        {
            return id1.Version == id2.Version;
        }

        return false;
    }
    public static bool operator ==(CommonPackageId id1, CommonPackageId id2) => Equals(id1, id2);
    public static bool operator !=(CommonPackageId id1, CommonPackageId id2) => !Equals(id1, id2);

    /// <summary>
    /// Null sorts first, then ids order by group, name and version in that order; with the default
    /// comparer an ungrouped id (null or "" group) sorts before any grouped one.
    /// </summary>
    public static int Compare(CommonPackageId id1, CommonPackageId id2)
    {
        if (ReferenceEquals(id1, id2))
            return 0;
        if (id1 is null)
            return -1;
        if (id2 is null)
            return 1;

        int result = id1.stringComparer.Compare(id1.Group ?? string.Empty, id2.Group ?? string.Empty);
        if (result != 0)
            return result;

        result = id1.stringComparer.Compare(id1.Name, id2.Name);
        if (result != 0)
            return result;

        return id1.Version.CompareTo(id2.Version);
    }

    public bool Equals(CommonPackageId other) => Equals(this, other);
    public override bool Equals(object obj) => this.Equals(obj as CommonPackageId);
    /// <summary>
    /// The group is left out of the hash, so ids that differ only in group get the same hash and
    /// are still unequal.
    /// </summary>
    public override int GetHashCode() => this.stringComparer.GetHashCode(this.Name) ^ this.Version.GetHashCode();
    /// <summary>
    /// For group "g", name "n" and version 1.0 this gives "g/n 1.0"; without a group it gives "n
    /// 1.0".
    /// </summary>
    public override string ToString()
    {
        if (!string.IsNullOrEmpty(this.Group))
            return $"{this.Group}/{this.Name} {this.Version}";
        else
            return $"{this.Name} {this.Version}";
    }
    public int CompareTo(CommonPackageId other) => Compare(this, other);
}
