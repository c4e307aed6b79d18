/*
 * Holds a SemVer 2.0.0 version as an immutable value with arbitrarily large numeric parts, ordered
 * by major, minor, patch, then prerelease. Parse and TryParse share ParseInternal, which reports
 * failure through an error string rather than throwing, so only Parse raises FormatException.
 * Equality, hashing, CompareTo and the operators all ignore Build. Prerelease text is compared
 * case-insensitively, so 1.0.0-RC.1 equals 1.0.0-rc.1+x.
 */
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

namespace Privobex.AlreFen.Feeds;

#nullable enable

#pragma warning disable CA1067

/// <summary>
/// SemVer implementation that complies with SemVer 2.0.0.
/// </summary>
internal readonly partial struct ValueSemanticVersion2 : IEquatable<ValueSemanticVersion2>, IComparable<ValueSemanticVersion2>, IComparable
{
    public ValueSemanticVersion2(BigInteger major, BigInteger minor, BigInteger patch, string? prerelease = null, string? build = null)
    {
        this.Major = major;
        this.Minor = minor;
        this.Patch = patch;
        // ToString and compareString treat only null as absent, so an empty prerelease or build is
        // passed through NullIf with string.Empty.
        this.Prerelease = prerelease.NullIf(string.Empty);
        this.Build = build.NullIf(string.Empty);
    }

    /// <summary>
    /// The operators take in parameters, so the struct is passed by readonly reference. Each one
    /// routes to Equals or to Compare with build comparison off.
    /// </summary>
    public static bool operator ==(in ValueSemanticVersion2 a, in ValueSemanticVersion2 b)
    {
        return Equals(in a, in b);
    }
    public static bool operator !=(in ValueSemanticVersion2 a, in ValueSemanticVersion2 b)
    {
        return !Equals(in a, in b);
    }
    public static bool operator <(in ValueSemanticVersion2 a, in ValueSemanticVersion2 b)
    {
        return Compare(in a, in b, false) < 0;
    }
    public static bool operator >(in ValueSemanticVersion2 a, in ValueSemanticVersion2 b)
    {
        return Compare(in a, in b, false) > 0;
    }
    public static bool operator <=(in ValueSemanticVersion2 a, in ValueSemanticVersion2 b)
    {
        return Compare(in a, in b, false) <= 0;
    }
    public static bool operator >=(in ValueSemanticVersion2 a, in ValueSemanticVersion2 b)
    {
        return Compare(in a, in b, false) >= 0;
    }

    public BigInteger Major { get; }
    public BigInteger Minor { get; }
    public BigInteger Patch { get; }
    public string? Prerelease { get; }
    public string? Build { get; }

    public static ValueSemanticVersion2 Parse(string s)
    {
        ParseInternal(s, out var error, out var result);
        if (error != null)
            throw new FormatException(error);
        return result;
    }

    /// <summary>
    /// On failure, value is default and false is returned.
    /// </summary>
    public static bool TryParse([NotNullWhen(true)] string? s, out ValueSemanticVersion2 value)
    {
        ParseInternal(s, out var error, out value);
        return error == null;
    }

    public static bool Equals(in ValueSemanticVersion2 a, in ValueSemanticVersion2 b)
    {
        // Build is left out here, which matches Compare with compareBuild false, so Equals and
        // CompareTo agree.
        return a.Major == b.Major && a.Minor == b.Minor && a.Patch == b.Patch && string.Equals(a.Prerelease, b.Prerelease, StringComparison.OrdinalIgnoreCase);
    }
    public static int Compare(in ValueSemanticVersion2 a, in ValueSemanticVersion2 b, bool compareBuild = false)
    {
        // nullOrder is the result when only o is null. Prerelease passes 1, since 1.0.0 outranks
        // 1.0.0-alpha. Build passes -1, so a version without build metadata sorts first.
        static int compareString(string? o, string? p, int nullOrder)
        {
            // prerelease with a non-null value has less precedence than one with a null value
            if (o == null && p == null)
                return 0;
            if (o == null && p != null)
                return nullOrder;
            if (o != null && p == null)
                return -nullOrder;

            var os = o!.Split('.');
            var ps = p!.Split('.');

            // Walks the dot-separated identifiers pairwise. The loop exits only through a return,
            // either at the first difference or when both lists run out.
            for (int i = 0; true; i++)
            {
                var oc = i < os.Length ? os[i] : null;
                var pc = i < ps.Length ? ps[i] : null;

                if (oc == null && pc == null)
                    return 0;
                // A list that matches so far but is shorter sorts lower, so alpha < alpha.1.
                if (oc == null)
                    return -1;
                if (pc == null)
                    return 1;

                // segments consisting only of digits compare as numeric values
                var onumeric = BigInteger.TryParse(oc, out var obi);
                // For example, rc.2 against rc.10 compares 2 with 10 numerically, so rc.2 sorts
                // first even though "10" < "2" as text.
                var pnumeric = BigInteger.TryParse(pc, out var pbi);
                if (onumeric && pnumeric)
                {
                    var bicomp = obi.CompareTo(pbi);
                    if (bicomp != 0)
                        return bicomp;
                    else
                        continue;
                }

                // segments with letters are compared as ASCII values; numeric segments have lower precedence than strings
                if (!onumeric && pnumeric)
                    return 1;
                if (onumeric && !pnumeric)
                    return -1;

                // Two textual identifiers fall back to case-insensitive ordinal order. Equal ones
                // move on to the next pair.
                var ccomp = string.Compare(oc, pc, StringComparison.OrdinalIgnoreCase);
                if (ccomp != 0)
                    return ccomp;
            }
        }

        var comp = a.Major.CompareTo(b.Major);
        if (comp != 0)
            return comp;

        comp = a.Minor.CompareTo(b.Minor);
        if (comp != 0)
            return comp;

        comp = a.Patch.CompareTo(b.Patch);
        if (comp != 0)
            return comp;

        comp = compareString(a.Prerelease, b.Prerelease, 1);
        if (comp != 0)
            return comp;

        // Build is compared only on request. The operators, CompareTo and IComparable.CompareTo
        // all pass false.
        if (compareBuild)
            comp = compareString(a.Build, b.Build, -1);

        return comp;
    }
    public bool Equals(ValueSemanticVersion2 other)
    {
        return Equals(in this, in other);
    }
    public override bool Equals([NotNullWhen(true)] object? obj)
    {
        return obj is ValueSemanticVersion2 sv && Equals(in this, in sv);
    }
    public override int GetHashCode()
    {
        // Prerelease is hashed case-insensitively and Build is omitted, so values that Equals
        // treats as equal get equal hashes.
        return HashCode.Combine(this.Major, this.Minor, this.Patch, StringComparer.OrdinalIgnoreCase.GetHashCode(this.Prerelease ?? string.Empty));
    }
    public override string ToString()
    {
        return ToString("G");
    }
    public string ToString(string? format)
    {
        // "G" appends +build when present and "U" omits it, so 1.2.3-beta+sha.5 gives 1.2.3-beta
        // under "U".
        if (format != "U" && format != "G")
            throw new ArgumentException("Invalid string format specification. Only U or G are valid.");

        var sb = new StringBuilder(50);
        sb.Append(this.Major);
        sb.Append('.');
        sb.Append(this.Minor);
        sb.Append('.');
        sb.Append(this.Patch);

        if (this.Prerelease != null)
        {
            sb.Append('-');
            sb.Append(this.Prerelease);
        }

        if (this.Build is not null && format != "U")
        {
            sb.Append('+');
            sb.Append(this.Build);
        }

        return sb.ToString();
    }

    public int CompareTo(ValueSemanticVersion2 other)
    {
        return Compare(in this, in other, false); // comparing build is not allowed by spec
    }
    int IComparable.CompareTo(object? obj)
    {
        // Unboxing throws NullReferenceException for null and InvalidCastException for any other
        // type.
        return Compare(in this, (ValueSemanticVersion2)obj!, false); // comparing build is not allowed by spec
    }

    private static void ParseInternal(string? s, out string? error, out ValueSemanticVersion2 value)
    {
        // case-sensitive regex based off of semver.org BNF spec
        var match = SemanticVersionRegex().Match(s ?? string.Empty);
        if (!match.Success)
        {
            error = "String is not a valid semantic version.";
            value = default;
            return;
        }

        // The regex admits only digits into groups 1 to 3, so these Parse calls cannot fail.
        // BigInteger keeps numbers of any length, such as 99999999999999999999.
        var major = BigInteger.Parse(match.Groups[1].ValueSpan);
        var minor = BigInteger.Parse(match.Groups[2].ValueSpan);
        var patch = BigInteger.Parse(match.Groups[3].ValueSpan);
        var prerelease = match.Groups[4].Value.NullIf(string.Empty);
        var build = match.Groups[5].Value.NullIf(string.Empty);

        error = null;
        value = new ValueSemanticVersion2(major, minor, patch, prerelease, build);
    }

    /// <summary>
    /// ExplicitCapture stops the unnamed optional groups around - and + from capturing, so
    /// Groups[4] and Groups[5] stay fixed. A missing part yields an empty Value.
    /// </summary>
    [GeneratedRegex(@"^(?<1>[0-9]+)\.(?<2>[0-9]+)\.(?<3>[0-9]+)(-(?<4>[0-9a-zA-Z\.-]+))?(\+(?<5>[0-9a-zA-Z\.-]+))?$", RegexOptions.Compiled | RegexOptions.ExplicitCapture)]
    private static partial Regex SemanticVersionRegex();
}
