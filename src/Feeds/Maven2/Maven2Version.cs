/*
 * Parses Maven version strings into numeric major, minor and incremental parts plus an optional
 * free-text qualifier, and defines equality, ordering and hashing over them. TryParse matches the
 * whole string with VersionRegex and builds an instance that keeps the original text, which
 * ToString returns. Equals and Compare treat a missing minor or incremental as 0 and a missing
 * qualifier as "0", so "1" equals "1.0.0". Snapshot details (timestamp, build number and the
 * unresolved "-SNAPSHOT" form) come from one lazily computed match of the qualifier against
 * SnapshotQualifierRegex, cached per instance.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Numerics;
using System.Text.RegularExpressions;

namespace Privobex.AlreFen.Feeds.Maven2;

/// <summary>
/// Represents a Maven2 artifact version. Format:
///  (major)(.minor)?(.incremental)?(-qualifier)?
///  (1)      (2)       (3)           (4)
/// * major is a non-negative number
/// * minor is a non-negative number
/// * incremental is a non-negative number
/// * qualifier may be text, number, date time, snapshot, prerelease indication
///   </summary>
public sealed partial class Maven2Version : IEquatable<Maven2Version>, IComparable<Maven2Version>, IPackageVersion<Maven2Version>, IParsable<Maven2Version>
{
    /// <summary>
    /// Caches the qualifier's match against SnapshotQualifierRegex. It is computed on first use by
    /// IsSnapshot or the Get methods, and is Match.Empty, which never succeeds, when there is no
    /// qualifier.
    /// </summary>
    private readonly Lazy<Match> snapshotMatch;

    private Maven2Version(string originalString, BigInteger major, BigInteger? minor, BigInteger? incremental, string? qualifier)
    {
        this.OriginalString = originalString;
        this.Major = major;
        this.Minor = minor;
        this.Incremental = incremental;
        this.Qualifier = qualifier;
        this.snapshotMatch = new Lazy<Match>(() => this.Qualifier != null ? SnapshotQualifierRegex().Match(this.Qualifier) : Match.Empty);
    }

    public string OriginalString { get; }
    public BigInteger Major { get; }
    public BigInteger? Minor { get; }
    public BigInteger? Incremental { get; }
    public string? Qualifier { get; }
    /// <summary>
    /// Only a timestamped qualifier makes this true: eight digits, a dot, six digits, a dash and a
    /// build number. A bare "SNAPSHOT" qualifier does not match the regex, so it returns false.
    /// </summary>
    public bool IsSnapshot => !string.IsNullOrEmpty(this.Qualifier) && this.snapshotMatch.Value.Success;

    public DateTime? GetDateFromQualifier()
    {
        // Joins group 2 (eight digits) and group 3 (six digits) into a 14-digit yyyyMMddHHmmss
        // string and reads it as UTC. It returns null for a non-snapshot qualifier, or when the
        // digits form no valid date, such as month 13.
        if (this.snapshotMatch.Value.Success && DateTime.TryParseExact(this.snapshotMatch.Value.Groups[2].Value + this.snapshotMatch.Value.Groups[3].Value, "yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date))
            return date;

        return null;
    }

    public BigInteger? GetBuildNumberFromQualifier()
    {
        // Group 4 holds the digits after the last dash, so a qualifier ending in "-7" gives 7.
        if (this.snapshotMatch.Value.Success && BigInteger.TryParse(this.snapshotMatch.Value.Groups[4].Value, out var num))
            return num;

        return null;
    }

    public string? GetUnresolvedSnapshot()
    {
        if (this.snapshotMatch.Value.Success)
        {
            // Swaps the matched qualifier for its optional prefix (group 1, which keeps its
            // trailing dash) plus "SNAPSHOT". For example, "1.0-<stamp>-3" becomes "1.0-SNAPSHOT",
            // and "1.0-beta-<stamp>-3" becomes "1.0-beta-SNAPSHOT".
            return this.OriginalString.Replace(this.snapshotMatch.Value.Value, this.snapshotMatch.Value.Groups[1].Value + "SNAPSHOT");
        }

        return null;
    }

    #region Operators + Equality

    public static bool operator ==(Maven2Version? v1, Maven2Version? v2) => Equals(v1, v2);
    public static bool operator !=(Maven2Version? v1, Maven2Version? v2) => !Equals(v1, v2);
    public static bool operator <(Maven2Version? v1, Maven2Version? v2) => Compare(v1, v2) < 0;
    public static bool operator >(Maven2Version? v1, Maven2Version? v2) => Compare(v1, v2) > 0;
    public static bool operator <=(Maven2Version? v1, Maven2Version? v2) => Compare(v1, v2) <= 0;
    public static bool operator >=(Maven2Version? v1, Maven2Version? v2) => Compare(v1, v2) >= 0;

    /// <summary>
    /// Prerelease status here follows IsSnapshot alone, so qualifiers such as "alpha-1" or a bare
    /// "SNAPSHOT" do not count, even though Compare sorts them as pre-release.
    /// </summary>
    bool IPackageVersion.IsPrerelease => this.IsSnapshot;

    /// <summary>
    /// Missing parts count as zero and qualifiers compare case-insensitively, so "1.0-RC1" equals
    /// "1-rc1". "1-0" also equals "1", because an absent qualifier stands in as "0".
    /// </summary>
    public static bool Equals(Maven2Version? v1, Maven2Version? v2)
    {
        if (ReferenceEquals(v1, v2))
            return true;

        if (v1 is null || v2 is null)
            return false;

        return v1.Major == v2.Major
            && (v1.Minor ?? 0) == (v2.Minor ?? 0)
            && (v1.Incremental ?? 0) == (v2.Incremental ?? 0)
            && string.Equals(v1.Qualifier ?? "0", v2.Qualifier ?? "0", StringComparison.OrdinalIgnoreCase);
    }
    /// <summary>
    /// Null sorts below any instance. After that, the parts are compared in order (major, minor,
    /// incremental, pre-release flag, qualifier), and the first difference decides.
    /// </summary>
    public static int Compare(Maven2Version? v1, Maven2Version? v2)
    {
        if (ReferenceEquals(v1, v2))
            return 0;

        if (v1 is null)
            return -1;

        if (v2 is null)
            return 1;

        int comparison;

        comparison = v1.Major.CompareTo(v2.Major);
        if (comparison != 0)
            return comparison;
        
        comparison = (v1.Minor ?? 0).CompareTo(v2.Minor ?? 0);
        if (comparison != 0)
            return comparison;
        
        comparison = (v1.Incremental ?? 0).CompareTo(v2.Incremental ?? 0);
        if (comparison != 0)
            return comparison;

        // A pre-release qualifier (alpha, beta, milestone, rc/cr, or a plain or timestamped snapshot)
        // sorts below any other, so 1.0-SNAPSHOT and 1.0-alpha-1 come before the release 1.0.
        comparison = IsPreReleaseQualifier(v2).CompareTo(IsPreReleaseQualifier(v1));
        // bool.CompareTo ranks false below true, and the arguments are swapped here. A pre-release
        // v1 against a release v2 therefore gives -1. When both or neither are pre-release, the
        // qualifiers decide below; numeric qualifiers such as "10" against "9" compare as 10 > 9.
        if (comparison != 0)
            return comparison;

        // NOTE: Qualifiers are compared numerically when both are integers,
        //       otherwise case-insensitively as text.
        if (int.TryParse(v1.Qualifier ?? "0", out var num1) && int.TryParse(v2.Qualifier ?? "0", out var num2))
            return num1.CompareTo(num2);

        // Text comparison is ordinal, so "10a" sorts before "9a", alpha < beta < milestone < rc <
        // snapshot, and an absent qualifier ("0") sorts before other text such as "sp1".
        return string.Compare(v1.Qualifier ?? "0", v2.Qualifier ?? "0", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Matches a timestamped snapshot, or a qualifier that starts with a pre-release word not
    /// followed by a letter. "beta-2", "RC1" and "M2" match; "android" does not, because a single
    /// a, b or m must be followed by a digit.
    /// </summary>
    private static bool IsPreReleaseQualifier(Maven2Version v) => v.IsSnapshot || (v.Qualifier != null && PreReleaseQualifierRegex().IsMatch(v.Qualifier));

    bool IEquatable<Maven2Version>.Equals(Maven2Version? other) => Equals(this, other);
    int IComparable<Maven2Version>.CompareTo(Maven2Version? other) => Compare(this, other);
    /// <summary>
    /// The as-cast yields null for any other type, so such objects never compare equal.
    /// </summary>
    public sealed override bool Equals(object? obj) => Equals(this, obj as Maven2Version);

    #endregion

    /// <summary>
    /// Returns the original, parsed version string.
    /// </summary>
    /// <returns>Original, parsed version string.</returns>
    public sealed override string ToString() => this.OriginalString;
    /// <summary>
    /// Returns the hash code associated with this instance.
    /// </summary>
    /// <returns>Suitable hash code for use in hash-table based data structures.</returns>
    public sealed override int GetHashCode() => this.Major.GetHashCode() ^ this.Minor.GetHashCode() ^ this.Incremental.GetValueOrDefault().GetHashCode() ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.Qualifier ?? "0");
    /// <summary>
    /// Returns the original text unchanged, so "1.0" and "1.0.0" give different strings even though
    /// Equals treats them as equal.
    /// </summary>
    string IPackageVersion.ToNormalizedUniqueString() => this.ToString();

    /// <summary>
    /// Throws FormatException with the reason from TryParse ("Empty string" or "Invalid format").
    /// The format provider is ignored.
    /// </summary>
    static Maven2Version IParsable<Maven2Version>.Parse(string s, IFormatProvider? _) => TryParse(s, out var a, out var e) ? a : throw new FormatException("Invalid Maven version: " + e);
    static bool IParsable<Maven2Version>.TryParse(string? s, IFormatProvider? provider, [NotNullWhen(true)] out Maven2Version? result) => TryParse(s, out result, out var _);
    /// <summary>
    /// Returns false with a reason for null, empty or non-matching input. Otherwise error is null
    /// and a version is always produced.
    /// </summary>
    private static bool TryParse(string? maybeVersion, [NotNullWhen(true)] out Maven2Version? version, out string? error)
    {
        if (string.IsNullOrEmpty(maybeVersion))
        {
            error = "Empty string";
            version = null;
            return false;
        }
        
        var match = VersionRegex().Match(maybeVersion);
        if (!match.Success)
        {
            error = "Invalid format";
            version = null;
            return false;
        }

        error = null;
        var originalString = maybeVersion;
        // Parse cannot fail here, because group 1 matched only digits; BigInteger accepts numbers
        // of any length. Absent optional groups yield empty strings, which TryParse rejects,
        // leaving minor or incremental null.
        var major = BigInteger.Parse(match.Groups[1].Value);
        var minor = BigInteger.TryParse(match.Groups[2].Value, out var parsed) ? parsed : default(BigInteger?);
        var incremental = BigInteger.TryParse(match.Groups[3].Value, out var parsed2) ? parsed2 : default(BigInteger?);
        var qualifier = match.Groups[4].Value.NullIf(string.Empty);
        version = new Maven2Version(originalString, major, minor, incremental, qualifier);
        return true;
    }

    /// <summary>
    /// A missing minor counts as 0, so "2" and "2.0.5" share major and minor.
    /// </summary>
    bool IPackageVersion<Maven2Version>.MajorMinorEquals(Maven2Version other) => this.Major == other.Major && (this.Minor ?? 0) == (other.Minor ?? 0);

    /// <summary>
    /// ExplicitCapture makes only the named groups capture, so group numbers 1 to 4 refer exactly
    /// to major, minor, incremental and qualifier.
    /// </summary>
    [GeneratedRegex(@"^(?<1>[0-9]+)(\.(?<2>[0-9]+))?(\.(?<3>[0-9]+))?(-(?<4>.*))?$", RegexOptions.ExplicitCapture | RegexOptions.Compiled)]
    private static partial Regex VersionRegex();
    /// <summary>
    /// Group 1 is an optional prefix ending in a dash, groups 2 and 3 are the date and time digits,
    /// and group 4 is the build number.
    /// </summary>
    [GeneratedRegex(@"^(?<1>.*-)?(?<2>\d{8})\.(?<3>\d{6})-(?<4>\d+)$", RegexOptions.ExplicitCapture | RegexOptions.Compiled)]
    private static partial Regex SnapshotQualifierRegex();
    /// <summary>
    /// Matches a qualifier that starts with a pre-release word, e.g. "SNAPSHOT", "alpha-1", "RC1" or "M2".
    /// </summary>
    [GeneratedRegex(@"^(alpha|beta|milestone|rc|cr|snapshot|[abm](?=[0-9]))(?![a-z])", RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex PreReleaseQualifierRegex();
}
