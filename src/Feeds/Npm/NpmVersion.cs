/*
 * Wraps a ValueSemanticVersion2 value and hands parsing, equality, ordering, hashing and
 * formatting to it. All comparison operators and interface methods go through the static Equals
 * and Compare, which deal with nulls before reaching the wrapped value. Through
 * IComparablePackageVersion it exposes a prerelease flag and a unique string.
 */
using System.Numerics;

namespace Privobex.AlreFen.Feeds.Npm;

public sealed class NpmVersion : IEquatable<NpmVersion>, IComparable<NpmVersion>, IComparable, IComparablePackageVersion
{
    private readonly ValueSemanticVersion2 semanticVersion;

    private NpmVersion(ValueSemanticVersion2 semanticVersion)
    {
        this.semanticVersion = semanticVersion;
    }
    /// <summary>
    /// The public constructors chain down to the private one, and the shorter overloads pass null
    /// for the missing prerelease and build.
    /// </summary>
    public NpmVersion(BigInteger major, BigInteger minor, BigInteger patch, string prerelease, string build)
        : this(new(major, minor, patch, prerelease, build))
    {
    }
    public NpmVersion(BigInteger major, BigInteger minor, BigInteger patch, string prerelease)
        : this(major, minor, patch, prerelease, null)
    {
    }
    public NpmVersion(BigInteger major, BigInteger minor, BigInteger patch)
        : this(major, minor, patch, null, null)
    {
    }

    public static bool operator ==(NpmVersion a, NpmVersion b) => Equals(a, b);
    public static bool operator !=(NpmVersion a, NpmVersion b) => !Equals(a, b);
    public static bool operator <(NpmVersion a, NpmVersion b) => Compare(a, b) < 0;
    public static bool operator >(NpmVersion a, NpmVersion b) => Compare(a, b) > 0;
    public static bool operator <=(NpmVersion a, NpmVersion b) => Compare(a, b) <= 0;
    public static bool operator >=(NpmVersion a, NpmVersion b) => Compare(a, b) >= 0;

    public BigInteger Major => this.semanticVersion.Major;
    public BigInteger Minor => this.semanticVersion.Minor;
    public BigInteger Patch => this.semanticVersion.Patch;
    public string Prerelease => this.semanticVersion.Prerelease;
    public string Build => this.semanticVersion.Build;
    /// <summary>
    /// Uses the wrapped value's "U" format, which also serves as the normalized unique string
    /// below.
    /// </summary>
    public string UniquePart => this.semanticVersion.ToString("U");

    /// <summary>
    /// Both a null and an empty Prerelease count as a release version.
    /// </summary>
    bool IComparablePackageVersion.IsPrerelease => !string.IsNullOrEmpty(this.Prerelease);

    /// <summary>
    /// Returns null rather than failing on unparseable text, while Parse leaves failure handling to
    /// ValueSemanticVersion2.Parse.
    /// </summary>
    public static NpmVersion TryParse(string s)
    {
        if (ValueSemanticVersion2.TryParse(s, out var v))
            return new NpmVersion(v);
        return null;
    }
    public static NpmVersion Parse(string s) => new(ValueSemanticVersion2.Parse(s));

    public static bool Equals(NpmVersion a, NpmVersion b)
    {
        if (ReferenceEquals(a, b))
            return true;

        // Two nulls were already caught by ReferenceEquals, so if exactly one side is null the
        // versions are unequal.
        if (a is null | b is null)
            return false;

        return ValueSemanticVersion2.Equals(a.semanticVersion, b.semanticVersion);
    }
    /// <summary>
    /// Null sorts before every version: Compare(null, v) is -1, Compare(v, null) is 1, and
    /// Compare(null, null) is 0.
    /// </summary>
    public static int Compare(NpmVersion a, NpmVersion b)
    {
        if (ReferenceEquals(a, b))
            return 0;
        if (a is null)
            return -1;
        if (b is null)
            return 1;

        return ValueSemanticVersion2.Compare(a.semanticVersion, b.semanticVersion);
    }

    public bool Equals(NpmVersion other) => Equals(this, other);
    public override bool Equals(object obj) => Equals(this, obj as NpmVersion);
    public override int GetHashCode() => this.semanticVersion.GetHashCode();
    public override string ToString() => this.semanticVersion.ToString();

    public int CompareTo(NpmVersion other) => Compare(this, other);
    /// <summary>
    /// A non-NpmVersion argument becomes null through "as", so this instance sorts after it and the
    /// result is 1.
    /// </summary>
    int IComparable.CompareTo(object obj) => Compare(this, obj as NpmVersion);

    string IComparablePackageVersion.ToNormalizedUniqueString() => this.UniquePart;
    /// <summary>
    /// The explicit cast throws InvalidCastException when other is a different
    /// IComparablePackageVersion implementation.
    /// </summary>
    int IComparable<IComparablePackageVersion>.CompareTo(IComparablePackageVersion other) => this.CompareTo((NpmVersion)other);
    bool IEquatable<IComparablePackageVersion>.Equals(IComparablePackageVersion other) => this.Equals((NpmVersion)other);
}
