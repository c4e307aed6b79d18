using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using Privobex.Security;

namespace Privobex.AlreFen;

/// <summary>
/// Identifies a package version.
/// </summary>
public abstract class PackageVersion : IEquatable<PackageVersion>, IComparable<PackageVersion>, IComparisonOperators<PackageVersion, PackageVersion, bool>, IEqualityOperators<PackageVersion, PackageVersion, bool>
{
    /// <summary>
    /// Text used as the original string of each Unspecified version.
    /// </summary>
    public const string UnspecifiedString = "unspecified";

    /// <summary>
    /// Returns true if valid.
    /// </summary>
    public abstract bool Valid { get; }

    /// <summary>
    /// Gets value indicating whether or not the version is for a pre-release package.
    /// </summary>
    public abstract bool IsPrerelease { get; }
    /// <summary>
    /// Gets whether this instance represents "unspecified".
    /// </summary>
    public abstract bool IsUnspecified { get; }
    /// <summary>
    /// Gets the original, unparsed string.
    /// </summary>
    public string OriginalString { get; }

    /// <summary>
    /// Comparison, equality and parsing are left to the typed subclass, which knows its ecosystem's
    /// ordering rules.
    /// </summary>
    public abstract int CompareTo(PackageVersion? other);
    public abstract bool Equals(PackageVersion? other);
    public abstract override bool Equals(object? obj);
    public abstract override int GetHashCode();
    public abstract override string ToString();
    public abstract PackageVersion ParseOther(string s);
    public abstract bool IsInRange(AffectedVersionRange range);
    public abstract string ToNormalizedUniqueString();
    public abstract bool MajorMinorEquals(PackageVersion other);
    /// <summary>
    /// Only types in this assembly can derive, which keeps comparison limited to
    /// PackageVersion&lt;TVersion&gt;.
    /// </summary>
    private protected PackageVersion(string originalString)
    {
        this.OriginalString = originalString;
    }

    /// <summary>
    /// CompareTo override for <see cref="IComparisonOperators{TSelf, TOther, TResult}.op_GreaterThan(TSelf, TOther)"/>.
    /// </summary>
    public static bool operator >(PackageVersion left, PackageVersion right) => Compare(left, right) > 0;
    /// <summary>
    /// CompareTo override for <see cref="IComparisonOperators{TSelf, TOther, TResult}.op_GreaterThanOrEqual(TSelf, TOther)"/>.
    /// </summary>
    public static bool operator >=(PackageVersion left, PackageVersion right) => Compare(left, right) >= 0;
    /// <summary>
    /// CompareTo override for <see cref="IComparisonOperators{TSelf, TOther, TResult}.op_LessThan(TSelf, TOther)"/>.
    /// </summary>
    public static bool operator <(PackageVersion left, PackageVersion right) => Compare(left, right) < 0;
    /// <summary>
    /// CompareTo override for <see cref="IComparisonOperators{TSelf, TOther, TResult}.op_LessThanOrEqual(TSelf, TOther)"/>.
    /// </summary>
    public static bool operator <=(PackageVersion left, PackageVersion right) => Compare(left, right) <= 0;
    /// <summary>
    /// Equality operator, which uses <see cref="Equals(PackageVersion?, PackageVersion?)"/> for value-based comparison.
    /// </summary>
    public static bool operator ==(PackageVersion left, PackageVersion right) => Equals(left, right);
    /// <summary>
    /// Inequality operator, which uses <see cref="Equals(PackageVersion?, PackageVersion?)"/> for value-based comparison.
    /// </summary>
    public static bool operator !=(PackageVersion left, PackageVersion right) => !Equals(left, right);

    /// <summary>
    /// Uses value-based comparison to determine equality.
    /// </summary>
    public static bool Equals(PackageVersion? a, PackageVersion? b)
    {
        if (ReferenceEquals(a, b))
            return true;
        if (a is null)
            return false;

        // A null b is handled by the subclass Equals, which returns false.
        return a.Equals(b);
    }
    /// <summary>
    /// Uses value-based comparison to return whether A is less, equal or more than B.
    /// </summary>
    public static int Compare(PackageVersion? a, PackageVersion? b)
    {
        if (ReferenceEquals(a, b))
            return 0;
        // Null sorts before any non-null version; a null b is left to CompareTo, which treats it
        // as smaller.
        if (a is null)
            return -1;

        return a.CompareTo(b);
    }
}
