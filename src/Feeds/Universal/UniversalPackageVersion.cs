using System.Numerics;
using Privobex.Feeds;
using Privobex.UPack;

namespace Privobex.AlreFen.Feeds.Universal;

/// <summary>
/// Represents a Universal Package version.
/// </summary>
public sealed class UniversalPackageVersion : IEquatable<UniversalPackageVersion>, IComparable<UniversalPackageVersion>, IComparable, IComparablePackageVersion, IComparable<IComparablePackageVersion>, IEquatable<IComparablePackageVersion>
{
    /// <summary>
    /// All state lives in this wrapped value. Equality, ordering, hashing and formatting all
    /// delegate to it, so this class adds only null handling and reference-type behavior.
    /// </summary>
    private readonly ValueSemanticVersion2 semanticVersion;

    /// <summary>
    /// Parse and TryParse use this to wrap an already-parsed value. The public constructors use it
    /// after building one from components.
    /// </summary>
    private UniversalPackageVersion(ValueSemanticVersion2 semanticVersion)
    {
        this.semanticVersion = semanticVersion;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="UniversalPackageVersion"/> class.
    /// </summary>
    /// <param name="major">Major component.</param>
    /// <param name="minor">Minor component.</param>
    /// <param name="patch">Patch component.</param>
    /// <param name="prerelease">Prelease component.</param>
    /// <param name="build">Build metadata component.</param>
    public UniversalPackageVersion(BigInteger major, BigInteger minor, BigInteger patch, string prerelease, string build)
        : this(new ValueSemanticVersion2(major, minor, patch, prerelease, build))
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="UniversalPackageVersion"/> class.
    /// </summary>
    /// <param name="major">Major component.</param>
    /// <param name="minor">Minor component.</param>
    /// <param name="patch">Patch component.</param>
    /// <param name="prerelease">Prelease component.</param>
    public UniversalPackageVersion(BigInteger major, BigInteger minor, BigInteger patch, string prerelease)
        : this(major, minor, patch, prerelease, null)
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="UniversalPackageVersion"/> class.
    /// </summary>
    /// <param name="major">Major component.</param>
    /// <param name="minor">Minor component.</param>
    /// <param name="patch">Patch component.</param>
    public UniversalPackageVersion(BigInteger major, BigInteger minor, BigInteger patch)
        : this(major, minor, patch, null, null)
    {
    }

    /// <summary>
    /// Casts an instance of <see cref="UPack.UniversalPackageVersion"/> to an instance of <see cref="UniversalPackageVersion"/>.
    /// </summary>
    /// <param name="v">Version to cast.</param>
    public static implicit operator UniversalPackageVersion(UPack.UniversalPackageVersion v) => new(v.Major, v.Minor, v.Patch, v.Prerelease, v.Build);

    /// <summary>
    /// Tests two universal versions for value equality.
    /// </summary>
    /// <param name="a">First version.</param>
    /// <param name="b">Second version.</param>
    /// <returns>True if the versions are equal; otherwise false.</returns>
    public static bool operator ==(UniversalPackageVersion a, UniversalPackageVersion b) => Equals(a, b);
    /// <summary>
    /// Tests tow universal versions for value inequality.
    /// </summary>
    /// <param name="a">First version.</param>
    /// <param name="b">Second version.</param>
    /// <returns>True if the versions are not equal; otherwise false.</returns>
    public static bool operator !=(UniversalPackageVersion a, UniversalPackageVersion b) => !Equals(a, b);
    /// <summary>
    /// Returns true if one version is less than another according to semver precedence rules.
    /// </summary>
    /// <param name="a">First version.</param>
    /// <param name="b">Second version.</param>
    /// <returns>True if the first version is less than the second; otherwise false.</returns>
    /// <seealso href="https://semver.org/spec/v2.0.0.html#semantic-versioning-specification-semver"/>
    public static bool operator <(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) < 0;
    /// <summary>
    /// Returns true if one version is greater than another according to semver precedence rules.
    /// </summary>
    /// <param name="a">First version.</param>
    /// <param name="b">Second version.</param>
    /// <returns>True if the first version is greater than the second; otherwise false.</returns>
    /// <seealso href="https://semver.org/spec/v2.0.0.html#semantic-versioning-specification-semver"/>
    public static bool operator >(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) > 0;
    /// <summary>
    /// Returns true if one version is less or equal to than another according to semver precedence rules.
    /// </summary>
    /// <param name="a">First version.</param>
    /// <param name="b">Second version.</param>
    /// <returns>True if the first version is less or equal to the second; otherwise false.</returns>
    /// <seealso href="https://semver.org/spec/v2.0.0.html#semantic-versioning-specification-semver"/>
    public static bool operator <=(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) <= 0;
    /// <summary>
    /// Returns true if one version is greater than or equal to another according to semver precedence rules.
    /// </summary>
    /// <param name="a">First version.</param>
    /// <param name="b">Second version.</param>
    /// <returns>True if the first version is greater than or equal to the second; otherwise false.</returns>
    /// <seealso href="https://semver.org/spec/v2.0.0.html#semantic-versioning-specification-semver"/>
    public static bool operator >=(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) >= 0;

    /// <summary>
    /// Gets the major component.
    /// </summary>
    public BigInteger Major => this.semanticVersion.Major;
    /// <summary>
    /// Gets the minor component.
    /// </summary>
    public BigInteger Minor => this.semanticVersion.Minor;
    /// <summary>
    /// Gets the patch component.
    /// </summary>
    public BigInteger Patch => this.semanticVersion.Patch;
    /// <summary>
    /// Gets the version pre-release.
    /// </summary>
    public string Prerelease => this.semanticVersion.Prerelease;
    /// <summary>
    /// Gets the version build metadata.
    /// </summary>
    public string Build => this.semanticVersion.Build;

    /// <summary>
    /// A null and an empty prerelease both count as a release version.
    /// </summary>
    bool IComparablePackageVersion.IsPrerelease => !string.IsNullOrEmpty(this.Prerelease);

    /// <summary>
    /// Returns a Universal Package version if the specified string is a valid representation.
    /// </summary>
    /// <param name="s">String to parse.</param>
    /// <returns>UniversalPackageVersion instance or null reference if it cannot be parsed..</returns>
    public static UniversalPackageVersion TryParse(string s) => ValueSemanticVersion2.TryParse(s, out var r) ? new(r) : null;
    /// <summary>
    /// Parses a Universal Package version string.
    /// </summary>
    /// <param name="s">String to parse.</param>
    /// <returns>UniversalPackageVersion instance.</returns>
    public static UniversalPackageVersion Parse(string s) => new(ValueSemanticVersion2.Parse(s));

    /// <summary>
    /// Compares two versions for value equality.
    /// </summary>
    /// <param name="a">First version.</param>
    /// <param name="b">Second version.</param>
    /// <returns>True if the versions are equal; otherwise false.</returns>
    public static bool Equals(UniversalPackageVersion a, UniversalPackageVersion b)
    {
        // The same reference, including both null, is equal without comparing values.
        if (ReferenceEquals(a, b))
            return true;
        // At most one side can be null here, because both-null returned above.
        if (a is null || b is null)
            return false;

        // Whether build metadata takes part in equality is decided by the wrapped value, not here.
        return ValueSemanticVersion2.Equals(a.semanticVersion, b.semanticVersion);
    }
    /// <summary>
    /// Compares the precedence of two different universal package versions according to semantic versioning rules.
    /// </summary>
    /// <param name="a">First version.</param>
    /// <param name="b">Second version.</param>
    /// <returns>A negative value if the first version has lower precedence, 0 if they are equal, or a positive value if the first has higher precedence.</returns>
    /// <seealso href="https://semver.org/#spec-item-4"/>
    public static int Compare(UniversalPackageVersion a, UniversalPackageVersion b)
    {
        // Null ranks below every version. For example, Compare(null, 1.0.0) is -1 and
        // Compare(null, null) is 0, so nulls sort first.
        if (ReferenceEquals(a, b))
            return 0;
        else if (a is null)
            return -1;
        else if (b is null)
            return 1;

        // Precedence rules come entirely from the wrapped value.
        return ValueSemanticVersion2.Compare(a.semanticVersion, b.semanticVersion);
    }

    /// <summary>
    /// Compares whether the current instance equals another version.
    /// </summary>
    /// <param name="other">Version to compare against.</param>
    /// <returns>True if the versions are equal; otherwise false.</returns>
    public bool Equals(UniversalPackageVersion other) => Equals(this, other);
    /// <summary>
    /// Compares whether the current instance equals another.
    /// </summary>
    /// <param name="obj">Object to compare against.</param>
    /// <returns>True if the objects are equal; otherwise false.</returns>
    public override bool Equals(object obj) => this.Equals(obj as UniversalPackageVersion);
    /// <summary>
    /// Serves as a hash function for a particular type.
    /// </summary>
    /// <returns>A hash code for the current Object.</returns>
    public override int GetHashCode() => this.semanticVersion.GetHashCode();
    /// <summary>
    /// Returns a <see cref="string" /> that represents the current <see cref="UniversalPackageVersion" />.
    /// </summary>
    /// <returns>
    /// A <see cref="string" /> that represents the current <see cref="UniversalPackageVersion" />.
    /// </returns>
    public override string ToString() => this.semanticVersion.ToString();
    /// <summary>
    /// Returns a <see cref="string" /> that represents the package version that is usable for uniquely identifying it.
    /// </summary>
    /// <returns>
    /// A <see cref="string" /> that represents the package version that is usable for uniquely identifying it.
    /// </returns>
    public string ToUniqueString() => this.semanticVersion.ToString("U");
    /// <summary>
    /// Compares the precedence of the current instance with another version.
    /// </summary>
    /// <param name="other">Version to compare against.</param>
    /// <returns>A negative value, 0, or a positive value according to semantic versioning precedence.</returns>
    public int CompareTo(UniversalPackageVersion other) => Compare(this, other);
    /// <summary>
    /// The "as" cast turns null and any other type into null. That ranks this instance higher
    /// instead of throwing ArgumentException.
    /// </summary>
    int IComparable.CompareTo(object obj) => this.CompareTo(obj as UniversalPackageVersion);
    /// <summary>
    /// The unique string is the wrapped value's "U" format.
    /// </summary>
    string IComparablePackageVersion.ToNormalizedUniqueString() => this.ToUniqueString();
    /// <summary>
    /// This direct cast throws InvalidCastException for any other implementation of the interface.
    /// A null argument passes the cast and ranks below this instance.
    /// </summary>
    int IComparable<IComparablePackageVersion>.CompareTo(IComparablePackageVersion other) => this.CompareTo((UniversalPackageVersion)other);
    /// <summary>
    /// The "as" cast makes other implementations of the interface compare unequal rather than
    /// throw.
    /// </summary>
    bool IEquatable<IComparablePackageVersion>.Equals(IComparablePackageVersion other) => this.Equals(other as UniversalPackageVersion);
}
