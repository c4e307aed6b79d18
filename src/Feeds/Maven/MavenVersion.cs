using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Text.RegularExpressions;

namespace Privobex.AlreFen.Feeds.Maven;

/// <summary>
/// A legacy Maven feed's artifact version: a <see cref="StandardVersion"/> (major[.minor[.incremental]][-qualifier])
/// or, for any other text, a <see cref="NonstandardVersion"/>. A timestamped snapshot (e.g. "1.0-20240115.093000-7")
/// knows its generic "-SNAPSHOT" form through <see cref="GenericSnapshot"/>.
/// </summary>
public abstract partial class MavenVersion : IPackageVersion<MavenVersion>, IParsable<MavenVersion>, IEquatable<MavenVersion>, IComparable<MavenVersion>, IComparable
{
    private MavenVersion(string originalString)
    {
        this.OriginalString = originalString;
    }

    public string OriginalString { get; }
    public abstract bool IsPrerelease { get; }
    /// <summary>
    /// For a timestamped snapshot, the version whose timestamp part is replaced by "SNAPSHOT"; otherwise null.
    /// </summary>
    public MavenVersion? GenericSnapshot
    {
        get
        {
            var match = TimestampRegex().Match(this.OriginalString);
            if (!match.Success)
                return null;

            return Parse(this.OriginalString[..match.Index] + "SNAPSHOT");
        }
    }

    public static bool operator ==(MavenVersion? a, MavenVersion? b) => Equals(a, b);
    public static bool operator !=(MavenVersion? a, MavenVersion? b) => !Equals(a, b);
    public static bool operator <(MavenVersion? a, MavenVersion? b) => Compare(a, b) < 0;
    public static bool operator >(MavenVersion? a, MavenVersion? b) => Compare(a, b) > 0;
    public static bool operator <=(MavenVersion? a, MavenVersion? b) => Compare(a, b) <= 0;
    public static bool operator >=(MavenVersion? a, MavenVersion? b) => Compare(a, b) >= 0;

    /// <summary>
    /// Every non-blank text gives a version: a standard one if it has the standard form, else a nonstandard one.
    /// </summary>
    public static MavenVersion Parse(string s)
    {
        if (string.IsNullOrWhiteSpace(s))
            throw new ArgumentNullException(nameof(s));

        var match = StandardRegex().Match(s);
        if (!match.Success)
            return new NonstandardVersion(s);

        return new StandardVersion(
            s,
            BigInteger.Parse(match.Groups[1].Value),
            match.Groups[2].Success ? BigInteger.Parse(match.Groups[2].Value) : null,
            match.Groups[3].Success ? BigInteger.Parse(match.Groups[3].Value) : null,
            match.Groups[4].Success && match.Groups[4].Value.Length > 0 ? match.Groups[4].Value : null
        );
    }

    /// <summary>
    /// Standard versions compare by major, minor and incremental (missing parts count as 0), then by qualifier: a
    /// version without a qualifier is above one with a qualifier, numeric qualifiers compare as numbers, others as text
    /// ignoring case. Nonstandard versions sort below standard ones and among themselves by text.
    /// </summary>
    public static int Compare(MavenVersion? a, MavenVersion? b)
    {
        if (ReferenceEquals(a, b))
            return 0;
        if (a is null)
            return -1;
        if (b is null)
            return 1;

        if (a is StandardVersion sa && b is StandardVersion sb)
        {
            int c = sa.Major.CompareTo(sb.Major);
            if (c != 0)
                return c;
            c = (sa.Minor ?? 0).CompareTo(sb.Minor ?? 0);
            if (c != 0)
                return c;
            c = (sa.Incremental ?? 0).CompareTo(sb.Incremental ?? 0);
            if (c != 0)
                return c;

            if (sa.Qualifier is null || sb.Qualifier is null)
                return sa.Qualifier is null ? (sb.Qualifier is null ? 0 : 1) : -1;

            if (BigInteger.TryParse(sa.Qualifier, out var qa) && BigInteger.TryParse(sb.Qualifier, out var qb))
                return qa.CompareTo(qb);

            return string.Compare(sa.Qualifier, sb.Qualifier, StringComparison.OrdinalIgnoreCase);
        }

        if (a is StandardVersion)
            return 1;
        if (b is StandardVersion)
            return -1;

        return string.Compare(a.OriginalString, b.OriginalString, StringComparison.OrdinalIgnoreCase);
    }
    public static bool Equals(MavenVersion? a, MavenVersion? b)
    {
        if (ReferenceEquals(a, b))
            return true;
        if (a is null || b is null)
            return false;

        return Compare(a, b) == 0;
    }

    public bool Equals(MavenVersion? other) => Equals(this, other);
    public override bool Equals(object? obj) => Equals(this, obj as MavenVersion);
    public abstract override int GetHashCode();
    public int CompareTo(MavenVersion? other) => Compare(this, other);
    int IComparable.CompareTo(object? obj) => Compare(this, obj as MavenVersion);
    public override string ToString() => this.OriginalString;
    public string ToNormalizedUniqueString() => this.OriginalString;

    public bool MajorMinorEquals(MavenVersion other) => this is StandardVersion a && other is StandardVersion b && a.Major == b.Major && (a.Minor ?? 0) == (b.Minor ?? 0);

    static MavenVersion IParsable<MavenVersion>.Parse(string s, IFormatProvider? provider) => Parse(s);
    static bool IParsable<MavenVersion>.TryParse([NotNullWhen(true)] string? s, IFormatProvider? provider, [MaybeNullWhen(false)] out MavenVersion result)
    {
        if (string.IsNullOrWhiteSpace(s))
        {
            result = null;
            return false;
        }

        result = Parse(s);
        return true;
    }

    [GeneratedRegex(@"^([0-9]+)(?:\.([0-9]+))?(?:\.([0-9]+))?(?:-(.*))?$", RegexOptions.CultureInvariant)]
    private static partial Regex StandardRegex();
    [GeneratedRegex(@"\d{8}\.\d{6}-\d+$", RegexOptions.CultureInvariant)]
    private static partial Regex TimestampRegex();

    /// <summary>
    /// major[.minor[.incremental]][-qualifier]; a version with a qualifier (e.g. "-SNAPSHOT", "-beta1") is a prerelease.
    /// </summary>
    public sealed class StandardVersion : MavenVersion
    {
        internal StandardVersion(string originalString, BigInteger major, BigInteger? minor, BigInteger? incremental, string? qualifier)
            : base(originalString)
        {
            this.Major = major;
            this.Minor = minor;
            this.Incremental = incremental;
            this.Qualifier = qualifier;
        }

        public BigInteger Major { get; }
        public BigInteger? Minor { get; }
        public BigInteger? Incremental { get; }
        public string? Qualifier { get; }
        public override bool IsPrerelease => !string.IsNullOrEmpty(this.Qualifier);

        public override int GetHashCode() => HashCode.Combine(this.Major, this.Minor ?? 0, this.Incremental ?? 0, StringComparer.OrdinalIgnoreCase.GetHashCode(this.Qualifier ?? string.Empty));
    }

    /// <summary>
    /// Any other version text; compared as text, ignoring case.
    /// </summary>
    public sealed class NonstandardVersion : MavenVersion
    {
        internal NonstandardVersion(string originalString)
            : base(originalString)
        {
        }

        public override bool IsPrerelease => false;
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.OriginalString);
    }
}
