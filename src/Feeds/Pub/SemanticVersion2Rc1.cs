/*
 * Wraps a ValueSemanticVersion2 as the reference-type version used by the pub feed. Parsing and
 * ordering are delegated to the wrapped value. Equality is computed here from the major, minor and
 * patch numbers and the prerelease and build strings, and the hash code uses the same fields so it
 * agrees with Equals. The generic, non-generic and IParsable entry points all route to the same
 * Parse, TryParse and CompareTo.
 */
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using static Privobex.AlreFen.Data.Tables;

#pragma warning disable CS8603

namespace Privobex.AlreFen.Feeds.Pub;

public sealed class SemanticVersion2Rc1 : IEquatable<SemanticVersion2Rc1>, IComparable<SemanticVersion2Rc1>, IComparable, IPackageVersion<SemanticVersion2Rc1>, IParsable<SemanticVersion2Rc1>
{
    private readonly ValueSemanticVersion2 v;

    private SemanticVersion2Rc1(ValueSemanticVersion2 v)
    {
        this.v = v;
    }

    public BigInteger Major => this.v.Major;
    public BigInteger Minor => this.v.Minor;
    public BigInteger Patch => this.v.Patch;
    public string Prerelease => this.v.Prerelease;
    public string Build => this.v.Build;
    /// <summary>
    /// True whenever the wrapped prerelease string is not null.
    /// </summary>
    public bool IsPrerelease => this.Prerelease is not null;

    public static SemanticVersion2Rc1 Parse(string s)
    {
        return new SemanticVersion2Rc1(ValueSemanticVersion2.Parse(s));
    }
    /// <summary>
    /// On failure the out value is null, which the MaybeNullWhen(false) attribute allows.
    /// </summary>
    public static bool TryParse([NotNullWhen(true)] string? s, [MaybeNullWhen(false)] out SemanticVersion2Rc1 result)
    {
        if (ValueSemanticVersion2.TryParse(s, out var v))
        {
            result = new SemanticVersion2Rc1(v);
            return true;
        }
        else
        {
            result = null;
            return false;
        }
    }
    static SemanticVersion2Rc1 IParsable<SemanticVersion2Rc1>.Parse(string s, IFormatProvider? provider) => Parse(s);
    static bool IParsable<SemanticVersion2Rc1>.TryParse(string? s, IFormatProvider? provider, [MaybeNullWhen(false)] out SemanticVersion2Rc1 result) => TryParse(s, out result);

    /// <summary>
    /// A null argument sorts below any instance, and the same reference compares equal without
    /// reaching the wrapped comparison.
    /// </summary>
    public int CompareTo(SemanticVersion2Rc1? other)
    {
        if (other is null)
            return 1;
        if (ReferenceEquals(this, other))
            return 0;

        return ValueSemanticVersion2.Compare(this.v, other.v, true);
    }
    public bool Equals([NotNullWhen(true)] SemanticVersion2Rc1? other)
    {
        if (other is null)
            return false;
        if (ReferenceEquals(this, other))
            return true;

        // Prerelease and build strings compare ignoring case, so 1.0.0-RC.1 equals 1.0.0-rc.1;
        // unlike some semver comparisons, the build string is also included.
        return this.Major == other.Major
            && this.Minor == other.Minor
            && this.Patch == other.Patch
            && string.Equals(this.Prerelease, other.Prerelease, StringComparison.OrdinalIgnoreCase)
            && string.Equals(this.Build, other.Build, StringComparison.OrdinalIgnoreCase);
    }
    public override bool Equals([NotNullWhen(true)] object? obj) => this.Equals(obj as SemanticVersion2Rc1);
    /// <summary>
    /// The hash uses case-insensitive string hashes with null mapped to empty, so values that
    /// Equals treats as equal hash the same.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(this.Major, this.Minor, this.Patch, StringComparer.OrdinalIgnoreCase.GetHashCode(this.Prerelease ?? string.Empty), StringComparer.OrdinalIgnoreCase.GetHashCode(this.Build ?? string.Empty));
    public override string ToString() => this.v.ToString("G");

    /// <summary>
    /// An object of another type becomes null here and so compares as greater, returning 1.
    /// </summary>
    int IComparable.CompareTo(object? obj) => this.CompareTo(obj as SemanticVersion2Rc1);
    string IPackageVersion.ToNormalizedUniqueString() => this.ToString();
    /// <summary>
    /// Ignores the patch number and labels, so 2.3.0 and 2.3.9 match.
    /// </summary>
    bool IPackageVersion<SemanticVersion2Rc1>.MajorMinorEquals(SemanticVersion2Rc1 other) => this.Major == other.Major && this.Minor == other.Minor;
}
