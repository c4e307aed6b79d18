/*
 * Parses Alpine version strings into number components, an optional letter, suffix ranks with
 * their numbers, and a revision. It keeps the original text for display. All comparisons and
 * equality go through Compare. Compare orders the parts in this sequence: numbers, then component
 * count, then letter, then suffixes, then revision.
 */
using System.Diagnostics.CodeAnalysis;
using System.Numerics;

namespace Privobex.AlreFen.Feeds.Apk;

/// <summary>
/// An Alpine package version, number{.number}[letter]{_suffix[number]}[-r#], ordered as apk orders them.
/// </summary>
public sealed class ApkVersion : IEquatable<ApkVersion>, IComparable<ApkVersion>, IPackageVersion<ApkVersion>, IParsable<ApkVersion>
{
    // Pre-release suffixes sort before a version without suffix, the others after it.
    private static readonly string[] Suffixes = ["alpha", "beta", "pre", "rc", "", "cvs", "svn", "git", "hg", "p"];
    /// <summary>
    /// The index of the empty entry in Suffixes. It stands for "no suffix here" when the suffix
    /// lists of two versions are compared.
    /// </summary>
    private const int NoSuffix = 4;

    private readonly BigInteger[] numbers;
    private readonly char letter;
    /// <summary>
    /// Rank is the suffix's index in Suffixes, so comparing ranks gives the suffix order directly.
    /// </summary>
    private readonly (int Rank, BigInteger Number)[] suffixes;
    /// <summary>
    /// Zero when the string has no "-r" part.
    /// </summary>
    private readonly BigInteger revision;

    private ApkVersion(string original, BigInteger[] numbers, char letter, (int, BigInteger)[] suffixes, BigInteger revision)
    {
        this.OriginalString = original;
        this.numbers = numbers;
        this.letter = letter;
        this.suffixes = suffixes;
        this.revision = revision;
    }

    public static bool operator ==(ApkVersion? a, ApkVersion? b) => Compare(a, b) == 0;
    public static bool operator !=(ApkVersion? a, ApkVersion? b) => Compare(a, b) != 0;
    public static bool operator <(ApkVersion? a, ApkVersion? b) => Compare(a, b) < 0;
    public static bool operator >(ApkVersion? a, ApkVersion? b) => Compare(a, b) > 0;
    public static bool operator <=(ApkVersion? a, ApkVersion? b) => Compare(a, b) <= 0;
    public static bool operator >=(ApkVersion? a, ApkVersion? b) => Compare(a, b) >= 0;

    public string OriginalString { get; }
    /// <summary>
    /// True when any suffix ranks below NoSuffix, such as "1.0_rc1"; "1.0_p1" is not a prerelease.
    /// </summary>
    bool IPackageVersion.IsPrerelease => this.suffixes.Any(s => s.Rank < NoSuffix);

    public static ApkVersion Parse(string s) => TryParse(s, out var v) ? v : throw new FormatException($"Invalid APK version: {s}");
    public static bool TryParse([NotNullWhen(true)] string? s, [MaybeNullWhen(false)] out ApkVersion result)
    {
        result = null;
        if (string.IsNullOrWhiteSpace(s))
            return false;

        int i = 0;
        var numbers = new List<BigInteger>();
        do
        {
            // Skips the '.' that ended the loop, for every component after the first.
            if (numbers.Count > 0)
                i++;
            int start = i;
            while (i < s.Length && char.IsAsciiDigit(s[i]))
                i++;
            // An empty component fails, as in "1..2", ".1" or "1.".
            if (i == start)
                return false;
            // Leading zeros vanish here, so "1.02" and "1.2" compare as equal.
            numbers.Add(BigInteger.Parse(s.AsSpan(start, i - start)));
        }
        while (i < s.Length && s[i] == '.');

        char letter = '\0';
        // At most one lowercase letter is taken; a second one fails the later checks.
        if (i < s.Length && char.IsAsciiLetterLower(s[i]))
            letter = s[i++];

        var suffixes = new List<(int, BigInteger)>();
        while (i < s.Length && s[i] == '_')
        {
            int start = ++i;
            while (i < s.Length && char.IsAsciiLetterLower(s[i]))
                i++;
            // The name must be one of the listed suffixes. A bare "_" finds the empty entry and is
            // rejected. "_rc2" gives rank 3, number 2.
            int rank = Array.IndexOf(Suffixes, s[start..i]);
            if (rank < 0 || rank == NoSuffix)
                return false;
            start = i;
            while (i < s.Length && char.IsAsciiDigit(s[i]))
                i++;
            // A suffix with no digits counts as number 0, so "_rc" equals "_rc0".
            suffixes.Add((rank, i > start ? BigInteger.Parse(s.AsSpan(start, i - start)) : BigInteger.Zero));
        }

        BigInteger revision = 0;
        if (i < s.Length)
        {
            // Whatever is left must be "-r" followed only by digits. NumberStyles.None rejects
            // signs and spaces, so "1.2-r" and "1.2-r+3" fail.
            if (!s.AsSpan(i).StartsWith("-r") || s.Length == i + 2 || !BigInteger.TryParse(s.AsSpan(i + 2), System.Globalization.NumberStyles.None, null, out revision))
                return false;
        }

        result = new ApkVersion(s, [.. numbers], letter, [.. suffixes], revision);
        return true;
    }

    public static int Compare(ApkVersion? a, ApkVersion? b)
    {
        if (ReferenceEquals(a, b))
            return 0;
        // A null version sorts before any non-null one, and two nulls are equal.
        if (a is null)
            return -1;
        if (b is null)
            return 1;

        for (int i = 0; i < Math.Min(a.numbers.Length, b.numbers.Length); i++)
        {
            int c = a.numbers[i].CompareTo(b.numbers[i]);
            if (c != 0)
                return c;
        }

        // With a common prefix, more components is greater, so "1.2" < "1.2.0". An absent letter
        // is '\0', so "1.2" < "1.2a".
        if (a.numbers.Length != b.numbers.Length)
            return a.numbers.Length.CompareTo(b.numbers.Length);
        if (a.letter != b.letter)
            return a.letter.CompareTo(b.letter);

        // The shorter suffix list is padded with NoSuffix. So "1.0_rc1" < "1.0" (rank 3 vs 4) and
        // "1.0" < "1.0_p1" (rank 4 vs 9).
        for (int i = 0; i < Math.Max(a.suffixes.Length, b.suffixes.Length); i++)
        {
            var sa = i < a.suffixes.Length ? a.suffixes[i] : (NoSuffix, BigInteger.Zero);
            var sb = i < b.suffixes.Length ? b.suffixes[i] : (NoSuffix, BigInteger.Zero);
            int c = sa.Item1 != sb.Item1 ? sa.Item1.CompareTo(sb.Item1) : sa.Item2.CompareTo(sb.Item2);
            if (c != 0)
                return c;
        }

        return a.revision.CompareTo(b.revision);
    }

    public int CompareTo(ApkVersion? other) => Compare(this, other);
    public bool Equals(ApkVersion? other) => Compare(this, other) == 0;
    public override bool Equals(object? obj) => obj is ApkVersion v && this.Equals(v);
    /// <summary>
    /// Uses only parts that equal versions share. numbers[0] always exists because parsing needs at
    /// least one component.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(this.numbers.Length, this.numbers[0], this.letter, this.revision);
    public override string ToString() => this.OriginalString;

    string IPackageVersion.ToNormalizedUniqueString() => this.OriginalString;
    static ApkVersion IParsable<ApkVersion>.Parse(string s, IFormatProvider? provider) => Parse(s);
    static bool IParsable<ApkVersion>.TryParse([NotNullWhen(true)] string? s, IFormatProvider? provider, [MaybeNullWhen(false)] out ApkVersion result) => TryParse(s, out result);
}
