/*
 * Wraps an IComparablePackageVersion so versions can be sorted and tested for equality even when
 * no version is present. A null raw version counts as invalid: it equals only another null, sorts
 * before every non-null version, hashes to zero and prints as an empty string. Every operator and
 * both interface overloads go through the static Equals and Compare, which check reference
 * identity first, then null, and only then defer to the wrapped version.
 */
using static Privobex.AlreFen.Data.Domains;
using static Privobex.AlreFen.Data.TableTypes;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds;

public readonly struct BrowsablePackageVersion : IEquatable<BrowsablePackageVersion>, IComparable<BrowsablePackageVersion>, IComparablePackageVersion
{
    public BrowsablePackageVersion(IComparablePackageVersion version)
    {
        this.RawVersion = version;
    }

    public static bool operator ==(BrowsablePackageVersion v1, BrowsablePackageVersion v2) => Equals(v1, v2);
    public static bool operator !=(BrowsablePackageVersion v1, BrowsablePackageVersion v2) => !Equals(v1, v2);
    public static bool operator <(BrowsablePackageVersion v1, BrowsablePackageVersion v2) => Compare(v1, v2) < 0;
    public static bool operator >(BrowsablePackageVersion v1, BrowsablePackageVersion v2) => Compare(v1, v2) > 0;
    public static bool operator <=(BrowsablePackageVersion v1, BrowsablePackageVersion v2) => Compare(v1, v2) <= 0;
    public static bool operator >=(BrowsablePackageVersion v1, BrowsablePackageVersion v2) => Compare(v1, v2) >= 0;

    public IComparablePackageVersion RawVersion { get; }
    public bool IsPrerelease => this.RawVersion?.IsPrerelease ?? false;
    public bool IsValid => this.RawVersion != null;

    public static bool Equals(BrowsablePackageVersion v1, BrowsablePackageVersion v2)
    {
        // Identity also covers two null raw versions, as in two default structs, so these compare
        // equal.
        if (ReferenceEquals(v1.RawVersion, v2.RawVersion))
            return true;
        if (v1.RawVersion == null || v2.RawVersion == null)
            return false;

        return v1.RawVersion.Equals(v2.RawVersion);
    }
    public static int Compare(BrowsablePackageVersion v1, BrowsablePackageVersion v2)
    {
        // Two nulls give 0 and a null sorts below any non-null version, so invalid entries come
        // first in ascending order.
        if (ReferenceEquals(v1.RawVersion, v2.RawVersion))
            return 0;
        if (v1.RawVersion == null)
            return -1;
        if (v2.RawVersion == null)
            return 1;

        return v1.RawVersion.CompareTo(v2.RawVersion);
    }

    public bool Equals(BrowsablePackageVersion other) => Equals(this, other);
    public override bool Equals(object? obj)
    {
        return obj is BrowsablePackageVersion version && this.Equals(version);
    }
    /// <summary>
    /// Consistent with Equals: a null raw version hashes to 0, otherwise the raw version's hash is
    /// used.
    /// </summary>
    public override int GetHashCode() => this.RawVersion?.GetHashCode() ?? 0;
    public int CompareTo(BrowsablePackageVersion other) => Compare(this, other);
    public override string ToString() => this.RawVersion?.ToString() ?? string.Empty;
    public string ToNormalizedUniqueString() => this.RawVersion?.ToNormalizedUniqueString() ?? string.Empty;

    /// <summary>
    /// A wrapper argument gets the wrapper rules; otherwise the raw version compares itself, and a
    /// null raw version gives 0 against null and -1 against anything else.
    /// </summary>
    public int CompareTo(IComparablePackageVersion? other) => other is BrowsablePackageVersion b ? Compare(this, b) : this.RawVersion?.CompareTo(other) ?? (other == null ? 0 : -1);
    /// <summary>
    /// A null raw version equals only a null argument; otherwise the raw version decides.
    /// </summary>
    public bool Equals(IComparablePackageVersion? other) => other is BrowsablePackageVersion b ? Equals(this, b) : this.RawVersion?.Equals(other) ?? (other == null);
}
