using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Privobex;

#nullable enable

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// A semantic version with build number, used by composer to define custom schema versions.
/// </summary>
public sealed class ComposerVersion : IEquatable<ComposerVersion>, IComparable<ComposerVersion>, IComparable, IPackageVersion<ComposerVersion>, IPackageVersion, IParsable<ComposerVersion>
{
    /// <summary>
    /// All behavior is delegated to the struct. This class adds reference semantics and the
    /// interface implementations.
    /// </summary>
    private readonly ValueComposerVersion version;

    /// <summary>
    /// Instantiates a new instance of the <see cref="ComposerVersion"/> class using the specified <paramref name="major"/>, <paramref name="minor"/>,
    /// <paramref name="patch"/>, <paramref name="prerelease"/>, and <paramref name="build"/> parts.
    /// Build versions are ignored in version comparisons.
    /// </summary>
    /// <param name="major">Major version (required).</param>
    /// <param name="minor">Minor version (required).</param>
    /// <param name="patch">Patch version or null.</param>
    /// <param name="prerelease">Pre-release version or null.</param>
    /// <param name="build">Build metadata or null.</param>
    /// <exception cref="ArgumentNullException"><paramref name="major"/> is null.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="minor"/> is null.</exception>
    public ComposerVersion(BigInteger major, BigInteger minor, BigInteger? patch, string? prerelease, string? build) : this(new ValueComposerVersion(major, minor, patch, prerelease, build))
    {
    }
    /// <summary>
    /// Instantiates a new instance of the <see cref="ComposerVersion"/> class using the specified <paramref name="major"/>, <paramref name="minor"/>,
    /// <paramref name="patch"/> and <paramref name="prerelease"/> parts.
    /// </summary>
    /// <param name="major">Major version (required).</param>
    /// <param name="minor">Minor version (required).</param>
    /// <param name="patch">Patch version or null.</param>
    /// <param name="prerelease">Pre-release version or null.</param>
    /// <exception cref="ArgumentNullException"><paramref name="major"/> is null.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="minor"/> is null.</exception>
    public ComposerVersion(BigInteger major, BigInteger minor, BigInteger? patch, string? prerelease) : this (major, minor, patch, prerelease, null)
    {
    }
    /// <summary>
    /// Instantiates a new instance of the <see cref="ComposerVersion"/> class using the specified <paramref name="major"/>, <paramref name="minor"/>,
    /// and <paramref name="patch"/> parts.
    /// </summary>
    /// <param name="major">Major version (required).</param>
    /// <param name="minor">Minor version (required).</param>
    /// <param name="patch">Patch version or null.</param>
    /// <exception cref="ArgumentNullException"><paramref name="major"/> is null.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="minor"/> is null.</exception>
    public ComposerVersion(BigInteger major, BigInteger minor, BigInteger? patch) : this (major, minor, patch, null, null)
    {
    }

    private ComposerVersion(ValueComposerVersion version)
    {
        this.version = version;
    }

    /// <summary>
    /// Equality operator. Returns whether the left and right <see cref="ComposerVersion"/> are equal.
    /// </summary>
    /// <param name="a">Left side of comparison.</param>
    /// <param name="b">Right side of comparison.</param>
    /// <returns><c>true</c> if <paramref name="a"/> and <paramref name="b"/> are equal; otherwise <c>false</c>.</returns>
    public static bool operator ==(ComposerVersion? a, ComposerVersion? b) => Equals(a, b);
    /// <summary>
    /// Inequality operator. Returns whether the left and right <see cref="ComposerVersion"/> are not equal.
    /// </summary>
    /// <param name="a">Left side of comparison.</param>
    /// <param name="b">Right side of comparison.</param>
    /// <returns><c>true</c> if <paramref name="a"/> and <paramref name="b"/> are not equal; otherwise <c>false</c>.</returns>
    public static bool operator !=(ComposerVersion? a, ComposerVersion? b) => !Equals(a, b);
    /// <summary>
    /// Less-than operator. Returns whether the left is lower than the right <see cref="ComposerVersion"/>.
    /// </summary>
    /// <param name="a">Left side of comparison.</param>
    /// <param name="b">Right side of comparison.</param>
    /// <returns><c>true</c> if <paramref name="a"/> is lesser than <paramref name="b"/>; otherwise <c>false</c>.</returns>
    public static bool operator <(ComposerVersion? a, ComposerVersion? b) => Compare(a, b) < 0;
    /// <summary>
    /// Greater-than operator. Returns whether the left is greater than the right <see cref="ComposerVersion"/>.
    /// </summary>
    /// <param name="a">Left side of comparison.</param>
    /// <param name="b">Right side of comparison.</param>
    /// <returns><c>true</c> if <paramref name="a"/> is greater than <paramref name="b"/>; otherwise <c>false</c>.</returns>
    public static bool operator >(ComposerVersion? a, ComposerVersion? b) => Compare(a, b) > 0;
    /// <summary>
    /// Less-than or equals operator. Returns whether the left is lower than or equal to than the right <see cref="ComposerVersion"/>.
    /// </summary>
    /// <param name="a">Left side of comparison.</param>
    /// <param name="b">Right side of comparison.</param>
    /// <returns><c>true</c> if <paramref name="a"/> is lesser than or equal to <paramref name="b"/>; otherwise <c>false</c>.</returns>
    public static bool operator <=(ComposerVersion? a, ComposerVersion? b) => Compare(a, b) <= 0;
    /// <summary>
    /// Greater-than or equals operator. Returns whether the left is greater than or equal to the right <see cref="ComposerVersion"/>.
    /// </summary>
    /// <param name="a">Left side of comparison.</param>
    /// <param name="b">Right side of comparison.</param>
    /// <returns><c>true</c> if <paramref name="a"/> is greater than <paramref name="b"/>; otherwise <c>false</c>.</returns>
    public static bool operator >=(ComposerVersion? a, ComposerVersion? b) => Compare(a, b) >= 0;

    /// <summary>
    /// Gets the Major (breaking changes) part of this <see cref="ComposerVersion"/>.
    /// </summary>
    public BigInteger Major => this.version.Major;
    /// <summary>
    /// Gets the Minor (compatible API changes) part of this <see cref="ComposerVersion"/>.
    /// </summary>
    public BigInteger Minor => this.version.Minor;
    /// <summary>
    /// Gets the Patch (bug fix) part of this <see cref="ComposerVersion"/>.
    /// </summary>
    public BigInteger? Patch => this.version.Patch;
    /// <summary>
    /// Gets the Pre-release (pre-release version, denoted after a hyphen) part of this <see cref="ComposerVersion"/>.
    /// </summary>
    public string? Prerelease => this.version.Prerelease;
    /// <summary>
    /// Gets the Build (metadata) part of this <see cref="ComposerVersion"/>.
    /// </summary>
    public string? Build => this.version.Build;
    /// <summary>
    /// The constructor normalizes an empty prerelease to null, so any non-null value here marks a
    /// prerelease.
    /// </summary>
    bool IPackageVersion.IsPrerelease => !string.IsNullOrEmpty(this.Prerelease);

    /// <summary>
    /// Attempts to parse the passed <paramref name="s"/> into a <see cref="ComposerVersion"/>.
    /// Returns null if the string could not parse.
    /// </summary>
    /// <param name="s">String to parse.</param>
    /// <returns>The parsed <see cref="ComposerVersion"/> if <paramref name="s"/> was parseable; otherwise <c>null</c>.</returns>
    public static ComposerVersion? TryParse(string? s)
    {
        // Null and empty input give null without calling the parser.
        if (string.IsNullOrEmpty(s))
            return null;

        if (ValueComposerVersion.TryParse(s, out var value))
            return new ComposerVersion(value);

        return null;
    }
    /// <summary>
    /// Parses the passed <paramref name="s"/> into a <see cref="ComposerVersion"/>.
    /// </summary>
    /// <param name="s">String to parse.</param>
    /// <returns>The parsed <see cref="ComposerVersion"/>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="s"/> is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="s"/> is an empty string.</exception>
    /// <exception cref="FormatException"><paramref name="s"/> is not in a valid format.</exception>
    public static ComposerVersion Parse(string s)
    {
        ArgumentException.ThrowIfNullOrEmpty(s);

        var parsed = ValueComposerVersion.Parse(s);
        return new ComposerVersion(parsed);
    }
    /// <summary>
    /// Returns whether the specified versions are equal.
    /// </summary>
    /// <param name="a">Left side of comparison.</param>
    /// <param name="b">Right side of comparison.</param>
    /// <returns><c>true</c> if <paramref name="a"/> and <paramref name="b"/> are equal; otherwise <c>false</c>.</returns>
    public static bool Equals(ComposerVersion? a, ComposerVersion? b)
    {
        // Build metadata is ignored. For example, 1.2.3+a equals 1.2.3+b.
        if (ReferenceEquals(a, b))
            return true;
        if (a is null || b is null)
            return false;

        return ValueComposerVersion.Equals(a.version, b.version);
    }
    /// <summary>
    /// Returns an integer that indicates whether the <paramref name="a"/> is less than (negative),
    /// equal to (zero), or greater than (positive) the <paramref name="b"/>.
    /// </summary>
    /// <param name="a">Left side of comparison.</param>
    /// <param name="b">Right side of comparison.</param>
    /// <returns>A signed value that indicates the relative order of the instances being compared.</returns>
    public static int Compare(ComposerVersion? a, ComposerVersion? b)
    {
        if (ReferenceEquals(a, b))
            return 0;

        // Null sorts below every version.
        if (a is null)
            return -1;
        if (b is null)
            return 1;

        // Build metadata does not affect ordering here, because compareBuild keeps its default of
        // false.
        return ValueComposerVersion.Compare(a.version, b.version);
    }

    /// <summary>
    /// Returns whether the <paramref name="other"/> is equal to this instance.
    /// </summary>
    /// <param name="other">Version to compare for equality.</param>
    /// <returns><c>true</c> if the specified <paramref name="other"/> is the same value as this instance; otherwise <c>false</c>.</returns>
    public bool Equals(ComposerVersion? other) => Equals(this, other);
    /// <summary>
    /// Returns whether the <paramref name="obj"/> is equal to this instance.
    /// </summary>
    /// <param name="obj">Version to compare for equality.</param>
    /// <returns><c>true</c> if the specified <paramref name="obj"/> is the same value as this instance; otherwise <c>false</c>.</returns>
    public override bool Equals(object? obj) => this.Equals(obj as ComposerVersion);
    /// <summary>
    /// Returns the hashcode for this instance.
    /// </summary>
    /// <returns>A 32-bit signed integer hash code.</returns>
    public override int GetHashCode() => this.version.GetHashCode();
    /// <summary>
    /// Returns the string representation of this <see cref="ComposerVersion"/>.
    /// </summary>
    /// <returns>String in the format major.minor.path-prerelease+build.</returns>
    public override string ToString() => this.version.ToString();
    /// <summary>
    /// Returns the string representation of this <see cref="ComposerVersion"/>, using the specified format.
    /// </summary>
    /// <param name="format"><c>G</c> to include build metadata, or <c>U</c> to exclude it.</param>
    /// <returns>String in the format major.minor.path-prerelease+build.</returns>
    /// <exception cref="ArgumentException">The specified format is not the string: G or U.</exception>
    public string ToString(string format) => this.version.ToString(format);

    /// <summary>
    /// Returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the <paramref name="other"/> object.
    /// </summary>
    /// <param name="other">Object to compare to current instance.</param>
    /// <returns>A signed value that indicates the relative order of the instances being compared.</returns>
    public int CompareTo(ComposerVersion? other) => Compare(this, other);
    /// <summary>
    /// A non-ComposerVersion argument becomes null and so compares as greater than it, instead of
    /// throwing.
    /// </summary>
    int IComparable.CompareTo(object? obj) => CompareTo(obj as ComposerVersion);

    /// <summary>
    /// The unique form leaves out build metadata. This matches equality, which also ignores the
    /// build.
    /// </summary>
    string IPackageVersion.ToNormalizedUniqueString() => this.ToString("U");
    /// <summary>
    /// Gets the string representation of this instance in legacy format (i.e. four-part version).
    /// </summary>
    /// <returns>String with major.minor.patch.0-prerelease format.</returns>
    public string ToLegacyVersionString()
        => $"{this.Major}.{this.Minor}.{this.Patch ?? BigInteger.Zero}.0{(this.Prerelease != null ? "-" + this.Prerelease : string.Empty)}";

    static ComposerVersion IParsable<ComposerVersion>.Parse(string s, IFormatProvider? provider)
        => Parse(s);
    static bool IParsable<ComposerVersion>.TryParse(string? s, IFormatProvider? provider, [MaybeNullWhen(false)] out ComposerVersion result)
    {
        // A non-null result is the success signal, matching the contract of the interface method.
        result = TryParse(s);
        return result is not null;
    }
    bool IPackageVersion<ComposerVersion>.MajorMinorEquals(ComposerVersion other)
        => this.Major == other.Major && this.Minor == other.Minor;
}

/// <summary>
/// Struct version of <see cref="ComposerVersion"/>, which isn't public because it's more difficult to
/// work with due to lack of ability to inherit interfaces implementations.
/// </summary>
/// <param name="Major">Major version (required).</param>
/// <param name="Minor">Minor version (required).</param>
/// <param name="Patch">Patch version or null.</param>
/// <param name="Prerelease">Pre-release version or null.</param>
/// <param name="Build">Build metadata or null.</param>
internal readonly partial struct ValueComposerVersion :
    IEquatable<ValueComposerVersion>,
    IComparable<ValueComposerVersion>,
    IComparable
{
    public ValueComposerVersion(BigInteger major, BigInteger minor, BigInteger? patch = null, string? prerelease = null, string? build = null)
    {
        this.Major = major;
        this.Minor = minor;
        this.Patch = patch;
        // An empty string is normalized to null, so "" and null behave the same in equality,
        // ordering, hashing and formatting.
        this.Prerelease = AH.NullIf(prerelease, string.Empty);
        this.Build = AH.NullIf(build, string.Empty);
    }

    public static bool operator ==(in ValueComposerVersion a, in ValueComposerVersion b) => Equals(in a, in b);
    public static bool operator !=(in ValueComposerVersion a, in ValueComposerVersion b) => !Equals(in a, in b);
    public static bool operator <(in ValueComposerVersion a, in ValueComposerVersion b) => Compare(in a, in b) < 0;
    public static bool operator >(in ValueComposerVersion a, in ValueComposerVersion b) => Compare(in a, in b) > 0;
    public static bool operator <=(in ValueComposerVersion a, in ValueComposerVersion b) => Compare(in a, in b) <= 0;
    public static bool operator >=(in ValueComposerVersion a, in ValueComposerVersion b) => Compare(in a, in b) >= 0;

    /// <summary>
    /// Gets the Major (breaking changes) part of this <see cref="ValueComposerVersion"/>.
    /// </summary>
    public BigInteger Major { get; }
    /// <summary>
    /// Gets the Minor (compatible API changes) part of this <see cref="ValueComposerVersion"/>.
    /// </summary>
    public BigInteger Minor { get; }
    /// <summary>
    /// Gets the Patch (bug fix) part of this <see cref="ValueComposerVersion"/>.
    /// </summary>
    public BigInteger? Patch { get; }
    /// <summary>
    /// Gets the Pre-release (pre-release version, denoted after a hyphen) part of this <see cref="ValueComposerVersion"/>.
    /// </summary>
    public string? Prerelease { get; }
    /// <summary>
    /// Gets the Build (metadata) part of this <see cref="ValueComposerVersion"/>.
    /// </summary>
    public string? Build { get; }

    /// <summary>
    /// Parses the passed <paramref name="s"/> into a <see cref="ValueComposerVersion"/>.
    /// </summary>
    /// <param name="s">String to parse.</param>
    /// <returns>The parsed <see cref="ValueComposerVersion"/>.</returns>
    /// <exception cref="FormatException"><paramref name="s"/> is not in a valid format.</exception>
    public static ValueComposerVersion Parse(string s)
    {
        ParseInternal(s, out var error, out var value);
        if (error != null)
            throw new FormatException(error);

        return value;
    }
    /// <summary>
    /// Attempts to parse the passed <paramref name="s"/> into a <see cref="ValueComposerVersion"/>.
    /// </summary>
    /// <param name="s">String to parse.</param>
    /// <param name="value">Parsed <see cref="ValueComposerVersion"/> if parsing succeeded; otherwise the default value.</param>
    /// <returns><c>true</c> if <paramref name="s"/> parsed successfully; otherwise <c>false</c>.</returns>
    public static bool TryParse([NotNullWhen(true)] string? s, out ValueComposerVersion value)
    {
        ParseInternal(s, out var error, out value);
        return error == null;
    }
    /// <summary>
    /// Returns whether the specified versions are equal.
    /// </summary>
    /// <param name="a">Left side of comparison.</param>
    /// <param name="b">Right side of comparison.</param>
    /// <returns><c>true</c> if <paramref name="a"/> and <paramref name="b"/> are equal; otherwise <c>false</c>.</returns>
    public static bool Equals(in ValueComposerVersion a, in ValueComposerVersion b)
    {
        // A missing patch equals patch 0, so 1.2 == 1.2.0. The prerelease is compared without
        // regard to case, and the build is not compared.
        return a.Major == b.Major
            && a.Minor == b.Minor
            && (a.Patch ?? BigInteger.Zero) == (b.Patch ?? BigInteger.Zero)
            && string.Equals(a.Prerelease, b.Prerelease, StringComparison.OrdinalIgnoreCase);
    }
    /// <summary>
    /// Returns an integer that indicates whether the <paramref name="a"/> is less than (negative),
    /// equal to (zero), or greater than (positive) the <paramref name="b"/>.
    /// </summary>
    /// <param name="a">Left side of comparison.</param>
    /// <param name="b">Right side of comparison.</param>
    /// <returns>A signed value that indicates the relative order of the instances being compared.</returns>
    public static int Compare(in ValueComposerVersion a, in ValueComposerVersion b, bool compareBuild = false)
    {
        static int compareString(string? o, string? p, int nullOrder)
        {
            // Both values are absent, so they compare as equal.
            if (o == null && p == null)
                return 0;
            // nullOrder decides where an absent value sorts. With 1 for prerelease, a version
            // without a prerelease is higher, so 1.0.0 > 1.0.0-alpha. With -1 for build, a version
            // without a build is lower.
            if (o == null && p != null)
                return nullOrder;
            if (o != null && p == null)
                return -nullOrder;

            var partsO = o!.Split('.');
            var partsP = p!.Split('.');
            for (int i = 0; ; i++)
            {
                var iO = i < partsO.Length ? partsO[i] : null;
                var iP = i < partsP.Length ? partsP[i] : null;

                if (iO == null && iP == null)
                {
                    break;
                }
                else if (iO == null)
                {
                    // When the shared parts are equal, the side with fewer parts is lower. For
                    // example, alpha < alpha.1.
                    return -1;
                }
                else if (iP == null)
                {
                    return 1;
                }

                // Numeric identifiers compare by value, so 2 < 10. BigInteger avoids overflow on
                // long digit runs.
                bool oNumeric = BigInteger.TryParse(iO, out var oNum);
                bool pNumeric = BigInteger.TryParse(iP, out var pNum);
                if (oNumeric && pNumeric)
                {
                    int oneStep = oNum.CompareTo(pNum);
                    if (oneStep != 0)
                    {
                        return oneStep;
                    }
                }
                else
                {
                    if (!oNumeric && pNumeric)
                    {
                        // A numeric identifier sorts below an alphanumeric one. For example, 1 <
                        // beta.
                        return 1;
                    }
                    else if (oNumeric && !pNumeric)
                    {
                        return -1;
                    }

                    // Text identifiers compare ordinally without regard to case, which is
                    // consistent with Equals.
                    int oneStep = string.Compare(iO, iP, StringComparison.OrdinalIgnoreCase);
                    if (oneStep != 0)
                    {
                        return oneStep;
                    }
                }
            }

            return 0;
        }

        int step = a.Major.CompareTo(b.Major);
        if (step != 0)
            return step;

        step = a.Minor.CompareTo(b.Minor);
        if (step != 0)
            return step;

        // A missing patch counts as 0, which is consistent with Equals and GetHashCode.
        step = (a.Patch ?? 0).CompareTo(b.Patch ?? 0);
        if (step != 0)
            return step;

        step = compareString(a.Prerelease, b.Prerelease, 1);
        if (step != 0)
            return step;

        // Build metadata counts only when the caller asks for it. The default keeps Compare
        // consistent with Equals.
        if (compareBuild)
            return compareString(a.Build, b.Build, -1);

        return 0;
    }

    /// <summary>
    /// Returns whether the <paramref name="other"/> is equal to this instance.
    /// </summary>
    /// <param name="other">Version to compare for equality.</param>
    /// <returns><c>true</c> if the specified <paramref name="other"/> is the same value as this instance; otherwise <c>false</c>.</returns>
    public bool Equals(ValueComposerVersion other) => Equals(this, other);
    /// <summary>
    /// Returns whether the <paramref name="obj"/> is equal to this instance.
    /// </summary>
    /// <param name="obj">Version to compare for equality.</param>
    /// <returns><c>true</c> if the specified <paramref name="obj"/> is the same value as this instance; otherwise <c>false</c>.</returns>
    public override bool Equals([NotNullWhen(true)] object? obj) => obj is ValueComposerVersion o && Equals(this, o);
    /// <summary>
    /// Returns the hashcode for this instance.
    /// </summary>
    /// <returns>A 32-bit signed integer hash code.</returns>
    public override int GetHashCode() => HashCode.Combine(this.Major, this.Minor, this.Patch ?? BigInteger.Zero, StringComparer.OrdinalIgnoreCase.GetHashCode(this.Prerelease ?? string.Empty));
    /// <summary>
    /// Returns the string representation of this <see cref="ValueComposerVersion"/>.
    /// </summary>
    /// <returns>String in the format major.minor.path-prerelease+build.</returns>
    public override string ToString() => ToString("G");
    /// <summary>
    /// Returns the string representation of this <see cref="ValueComposerVersion"/>, using the specified format.
    /// </summary>
    /// <param name="format"><c>G</c> to include build metadata, or <c>U</c> to exclude it.</param>
    /// <returns>String in the format major.minor.path-prerelease+build.</returns>
    /// <exception cref="ArgumentException">The specified format is not the string: G or U.</exception>
    public string ToString(string format)
    {
        // "G" is the general format and includes the build. "U" leaves out the build, giving the
        // unique form.
        if (format != "U" && format != "G")
            throw new ArgumentException("Invalid string format specification. Only U or G are valid.");

        var sb = new StringBuilder(50);
        sb.Append(this.Major);
        sb.Append('.');
        sb.Append(this.Minor);
        // The patch is written only when present, so 1.2 round-trips as "1.2" rather than "1.2.0".
        if (this.Patch != null)
        {
            sb.Append('.');
            sb.Append(this.Patch);
        }

        if (this.Prerelease != null)
        {
            sb.Append('-');
            sb.Append(this.Prerelease);
        }

        if (this.Build != null && format != "U")
        {
            sb.Append('+');
            sb.Append(this.Build);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the <paramref name="other"/> object.
    /// </summary>
    /// <param name="other">Object to compare to current instance.</param>
    /// <returns>A signed value that indicates the relative order of the instances being compared.</returns>
    public int CompareTo(ValueComposerVersion other) => Compare(this, other);
    int IComparable.CompareTo(object? obj)
    {
        // A null or non-ValueComposerVersion argument throws here instead of being ordered.
        var other = (ValueComposerVersion)obj!;
        return Compare(in this, in other);
    }

    private static void ParseInternal(string? s, out string? error, out ValueComposerVersion value)
    {
        // Leading 'v' characters are stripped, so "v1.2.3" parses. Null becomes empty and fails
        // the match.
        var m = SemanticVersionRegex().Match(s?.TrimStart('v') ?? string.Empty);
        if (!m.Success)
        {
            error = "String is not a valid semantic version.";
            value = default;
            return;
        }

        var major = BigInteger.Parse(m.Groups[1].ValueSpan, System.Globalization.NumberStyles.Integer);
        var minor = BigInteger.Parse(m.Groups[2].ValueSpan, System.Globalization.NumberStyles.Integer);
        // Group 3 includes its leading dot, which is sliced off before parsing. For example, ".3"
        // becomes 3.
        BigInteger? patch = m.Groups[3].ValueSpan.Length > 0 ? BigInteger.Parse(m.Groups[3].ValueSpan[1..], System.Globalization.NumberStyles.Integer) : null;
        var prerelease = AH.NullIf(m.Groups[4].Value, string.Empty);
        var build = AH.NullIf(m.Groups[5].Value, string.Empty);
        error = null;
        value = new(major, minor, patch, prerelease, build);
    }

    /// <summary>
    /// Major and minor are required and the patch is optional. The prerelease follows '-' and the
    /// build follows '+', and both allow only letters, digits, dots and hyphens. Whitespace, and
    /// anything else outside the pattern, fails the match.
    /// </summary>
    [GeneratedRegex(@"^(?<1>[0-9]+)\.(?<2>[0-9]+)(?<3>\.[0-9]+)?(-(?<4>[0-9a-zA-Z\.-]+))?(\+(?<5>[0-9a-zA-Z\.-]+))?$", RegexOptions.ExplicitCapture | RegexOptions.Compiled)]
    private static partial Regex SemanticVersionRegex();
}
