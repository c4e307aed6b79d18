using System.Diagnostics.CodeAnalysis;
using System.Numerics;

#pragma warning disable CS0660 // Type defines operator == or operator != but does not override Object.Equals(object o)
#pragma warning disable CS0661 // Type defines operator == or operator != but does not override Object.GetHashCode()

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Represents a Semantic Version 2.0 compliant version.
/// </summary>
/// <remarks>Unlike general purpose version systems, this is a class to preserve nulls.</remarks>
public sealed class SemanticVersion2 : IEquatable<SemanticVersion2>, IComparable<SemanticVersion2>, IComparable, IPackageVersion<SemanticVersion2>, IPackageVersion, IParsable<SemanticVersion2>
{
    /// <summary>
    /// All state lives in this value; the class only wraps it so that a missing version can be
    /// represented as null rather than as a default value.
    /// </summary>
    private readonly ValueSemanticVersion2 version;

    /// <summary>
    /// Initializes a new instance of the <see cref="SemanticVersion2"/> class.
    /// </summary>
    /// <param name="major">The major version number.</param>
    /// <param name="minor">The minor version number.</param>
    /// <param name="patch">The patch version number.</param>
    /// <param name="prerelease">The optional pre-release string.</param>
    /// <param name="build">The optional build string.</param>
    public SemanticVersion2(BigInteger major, BigInteger minor, BigInteger patch, string prerelease, string build)
        : this(new ValueSemanticVersion2(major, minor, patch, prerelease, build))
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="SemanticVersion2"/> class.
    /// </summary>
    /// <param name="major">The major version number.</param>
    /// <param name="minor">The minor version number.</param>
    /// <param name="patch">The patch version number.</param>
    /// <param name="prerelease">The optional pre-release string.</param>
    public SemanticVersion2(BigInteger major, BigInteger minor, BigInteger patch, string prerelease)
        : this(major, minor, patch, prerelease, null)
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="SemanticVersion2"/> class.
    /// </summary>
    /// <param name="major">The major version number.</param>
    /// <param name="minor">The minor version number.</param>
    /// <param name="patch">The patch version number.</param>
    public SemanticVersion2(BigInteger major, BigInteger minor, BigInteger patch)
        : this(major, minor, patch, null, null)
    {
    }

    /// <summary>
    /// Used by the parse methods to wrap an already-validated value without validating it again.
    /// </summary>
    private SemanticVersion2(ValueSemanticVersion2 version)
    {
        this.version = version;
    }

    /// <summary>
    /// These operators go through the static Equals and Compare, so null operands are allowed and
    /// never throw.
    /// </summary>
    public static bool operator ==(SemanticVersion2 a, SemanticVersion2 b) => Equals(a, b);
    public static bool operator !=(SemanticVersion2 a, SemanticVersion2 b) => !Equals(a, b);
    /// <summary>
    /// Null sorts below every version, so (null &lt; x) is true for any non-null x and (null &lt;=
    /// null) is true.
    /// </summary>
    public static bool operator <(SemanticVersion2 a, SemanticVersion2 b) => Compare(a, b) < 0;
    public static bool operator >(SemanticVersion2 a, SemanticVersion2 b) => Compare(a, b) > 0;
    public static bool operator <=(SemanticVersion2 a, SemanticVersion2 b) => Compare(a, b) <= 0;
    public static bool operator >=(SemanticVersion2 a, SemanticVersion2 b) => Compare(a, b) >= 0;

    /// <summary>
    /// Gets the major version number.
    /// </summary>
    public BigInteger Major => this.version.Major;
    /// <summary>
    /// Gets the minor version number.
    /// </summary>
    public BigInteger Minor => this.version.Minor;
    /// <summary>
    /// Gets the patch version number.
    /// </summary>
    public BigInteger Patch => this.version.Patch;
    /// <summary>
    /// Gets the pre-release string.
    /// </summary>
    public string Prerelease => this.version.Prerelease;
    /// <summary>
    /// Gets the build string.
    /// </summary>
    public string Build => this.version.Build;

    /// <summary>
    /// Both null and an empty pre-release string count as a stable release.
    /// </summary>
    bool IPackageVersion.IsPrerelease => !string.IsNullOrEmpty(this.Prerelease);

    /// <summary>
    /// Attempts to parse a semantic version 2 string.
    /// </summary>
    /// <param name="s">The version string to parse.</param>
    /// <returns>The parsed version or null if it could not be parsed.</returns>
    [return: NotNullIfNotNull(nameof(s))]
    public static SemanticVersion2 TryParse(string s)
    {
        // Null or empty input returns null rather than failing, which matches the NotNullIfNotNull
        // contract only for null; an empty string also yields null.
        if (string.IsNullOrEmpty(s))
            return null;

        // Malformed input returns null instead of throwing; callers must check the result.
        if (ValueSemanticVersion2.TryParse(s, out var value))
            return new SemanticVersion2(value);
        else
            return null;
    }
    /// <summary>
    /// Parses a semantic version 2 string.
    /// </summary>
    /// <param name="s">The version string to parse.</param>
    /// <returns>The parsed version.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="s"/> is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="s"/> is an empty string.</exception>
    /// <exception cref="FormatException"><paramref name="s"/> is malformed.</exception>
    public static SemanticVersion2 Parse(string s)
    {
        // Null and empty input are rejected here with argument exceptions; malformed text throws
        // FormatException from the value parser instead.
        ArgumentException.ThrowIfNullOrEmpty(s, nameof(s));
        return new SemanticVersion2(ValueSemanticVersion2.Parse(s));
    }

    /// <summary>
    /// Returns a value indicating whether two specified instances of <see cref="SemanticVersion2"/> are equal.
    /// </summary>
    /// <param name="a">The first version to compare.</param>
    /// <param name="b">The second version to compare.</param>
    /// <returns>True if <paramref name="a"/> and <paramref name="b"/> represent the same value; otherwise, false.</returns>
    public static bool Equals(SemanticVersion2 a, SemanticVersion2 b)
    {
        // A reference match also covers the case where both are null, so two nulls count as equal.
        if (object.ReferenceEquals(a, b))
            return true;

        // Exactly one null means the versions are not equal.
        if (a is null || b is null)
            return false;

        // Equality is decided by the wrapped value, so GetHashCode has to delegate to that same
        // value to stay consistent.
        return ValueSemanticVersion2.Equals(in a.version, in b.version);
    }
    /// <summary>
    /// Compares two specified instances of <see cref="SemanticVersion2"/> and returns an integer that indicates their relative position in the sort order.
    /// </summary>
    /// <param name="a">The first version to compare.</param>
    /// <param name="b">The second version to compare.</param>
    /// <returns>A signed integer that indicates the relative positions of a and b in the sort order.<br/><br/>
    /// <list type="table">
    /// <listheader><term>Return value</term><description>Description</description></listheader>
    /// <item><term>Less than zero</term><description>a is less than b.</description></item>
    /// <item><term>Zero</term><description>a equals b, or both a and b are null.</description></item>
    /// <item><term>Greater than zero</term><description>a is greater than b, or b is null.</description></item>
    /// </list>
    /// </returns>
    public static int Compare(SemanticVersion2 a, SemanticVersion2 b)
    {
        // The null ordering here must agree with Equals, so that Compare returning 0 and Equals
        // returning true happen together.
        if (object.ReferenceEquals(a, b))
            return 0;
        if (a is null)
            return -1;
        if (b is null)
            return 1;

        // The false argument is passed through to the value comparison unchanged; every operator
        // and CompareTo inherits whatever it selects.
        return ValueSemanticVersion2.Compare(in a.version, in b.version, false);
    }

    /// <summary>
    /// Returns a value indicating whether this instance is equal to another instance.
    /// </summary>
    /// <param name="other">The version to compare with this instance.</param>
    /// <returns>True if this instance and all of the components of <paramref name="other"/> are equal; otherwise, false.</returns>
    public bool Equals(SemanticVersion2 other)
    {
        return Equals(this, other);
    }
    /// <summary>
    /// Returns a value indicating whether this instance is equal to a specified object.
    /// </summary>
    /// <param name="obj">The object to compare with this instance.</param>
    /// <returns>True if <paramref name="obj"/> is an instance of <see cref="SemanticVersion2"/> and equals the value of this instance; otherwise, false.</returns>
    public override bool Equals(object obj)
    {
        // An object of any other type becomes null after the cast, so it compares unequal instead
        // of throwing.
        return this.Equals(obj as SemanticVersion2);
    }
    /// <summary>
    /// Returns the hash code for this instance.
    /// </summary>
    /// <returns>A 32-bit signed integer hash code.</returns>
    public override int GetHashCode()
    {
        // Equal versions produce equal hash codes only because Equals also delegates to the
        // wrapped value.
        return this.version.GetHashCode();
    }
    /// <summary>
    /// Converts the value of this instance to its equivalent string representation.
    /// </summary>
    /// <returns>The string representation of the values of the major, minor, path, prerelease, and build components of this instance, as depicted in the following format: [major].[minor].[patch]-[prerelease]+[build]</returns>
    public override string ToString()
    {
        return this.version.ToString();
    }
    /// <summary>
    /// Converts the value of this instance to its equivalent string representation.
    /// </summary>
    /// <param name="format">A <see cref="string"/> including format specifiers that define the desired output format of the returned <see cref="string"/>.</param>
    /// <returns>The string representation of the values of the major, minor, path, prerelease, and build components of this instance, as depicted in the following format: [major].[minor].[patch]-[prerelease]+[build]</returns>
    /// <exception cref="FormatException">Unrecognized <paramref name="format"/> string.</exception>
    /// <remarks>
    /// <para>When this method is passed no format string (or an empty string), it defaults to the "C" styled format.</para>
    /// <para>Available formats are "C" for the "canonical" version string, and "U" which is all lower-case and suitable for version comparisons.</para>
    /// </remarks>
    public string ToString(string format)
    {
        // Only C, U, null or empty are documented as valid; any other format throws
        // FormatException from the value type.
        return this.version.ToString(format);
    }
    /// <summary>
    /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
    /// </summary>
    /// <param name="other">An object to compare with this instance.</param>
    /// <returns>A value that indicates the relative order of the objects being compared. The return value has these meanings:<br/><br/>
    /// <list type="table">
    /// <listheader><term>Value</term><description>Meaning</description></listheader>
    /// <item><term>Less than zero</term><description>This instance precedes <paramref name="other"/> in the sort order.</description></item>
    /// <item><term>Zero</term><description>This instance is equal too <paramref name="other"/>.</description></item>
    /// <item><term>Greater than zero</term><description>This instance follows <paramref name="other"/> in the sort order.</description></item>
    /// </list>
    /// </returns>
    public int CompareTo(SemanticVersion2 other)
    {
        return Compare(this, other);
    }
    /// <summary>
    /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
    /// </summary>
    /// <param name="obj">An object to compare with this instance.</param>
    /// <returns>A value that indicates the relative order of the objects being compared. The return value has these meanings:<br/><br/>
    /// <list type="table">
    /// <listheader><term>Value</term><description>Meaning</description></listheader>
    /// <item><term>Less than zero</term><description>This instance precedes <paramref name="obj"/> in the sort order.</description></item>
    /// <item><term>Zero</term><description>This instance is equal too <paramref name="obj"/>.</description></item>
    /// <item><term>Greater than zero</term><description>This instance follows <paramref name="obj"/> in the sort order.</description></item>
    /// </list>
    /// </returns>
    int IComparable.CompareTo(object obj)
    {
        // A non-version argument becomes null and sorts before this instance instead of throwing
        // ArgumentException.
        return this.CompareTo(obj as SemanticVersion2);
    }

    /// <summary>
    /// The lower-case U form gives versions that differ only in letter case the same unique string.
    /// </summary>
    string IPackageVersion.ToNormalizedUniqueString()
    {
        return this.ToString("U");
    }
    static SemanticVersion2 IParsable<SemanticVersion2>.Parse(string s, IFormatProvider provider) => Parse(s);
    static bool IParsable<SemanticVersion2>.TryParse(string s, IFormatProvider provider, out SemanticVersion2 result)
    {
        // The provider is ignored; parsing does not depend on culture.
        result = TryParse(s);
        return result is not null;
    }

    /// <summary>
    /// Pre-release, patch and build are ignored here. The other version must not be null, because
    /// its members are read directly.
    /// </summary>
    bool IPackageVersion<SemanticVersion2>.MajorMinorEquals(SemanticVersion2 other)
    {
        return this.Major == other.Major && this.Minor == other.Minor;
    }
}
