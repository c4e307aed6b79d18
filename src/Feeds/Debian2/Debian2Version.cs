/*
 * Parses dpkg version strings into epoch, upstream version and revision, and orders them by dpkg's
 * rules. Compare checks the epoch numerically, then the upstream parts, then the revisions. It
 * uses CompareParts, which walks both strings in alternating non-digit and digit runs and ranks
 * single characters with Order. Equality, CompareTo and the operators all go through Compare, so
 * differing strings such as "01" and "1" are equal.
 */
using System.Diagnostics.CodeAnalysis;

namespace Privobex.AlreFen.Feeds.Debian2;

/// <summary>
/// A Debian package version, [epoch:]upstream_version[-debian_revision], ordered as dpkg orders them.
/// </summary>
public sealed class Debian2Version : IEquatable<Debian2Version>, IComparable<Debian2Version>, IPackageVersion<Debian2Version>, IParsable<Debian2Version>
{
    private Debian2Version(string original, uint epoch, string upstream, string revision)
    {
        this.OriginalString = original;
        this.Epoch = epoch;
        this.UpstreamVersion = upstream;
        this.DebianRevision = revision;
    }

    public static bool operator ==(Debian2Version? a, Debian2Version? b) => Compare(a, b) == 0;
    public static bool operator !=(Debian2Version? a, Debian2Version? b) => Compare(a, b) != 0;
    public static bool operator <(Debian2Version? a, Debian2Version? b) => Compare(a, b) < 0;
    public static bool operator >(Debian2Version? a, Debian2Version? b) => Compare(a, b) > 0;
    public static bool operator <=(Debian2Version? a, Debian2Version? b) => Compare(a, b) <= 0;
    public static bool operator >=(Debian2Version? a, Debian2Version? b) => Compare(a, b) >= 0;

    public string OriginalString { get; }
    public uint Epoch { get; }
    public string UpstreamVersion { get; }
    public string DebianRevision { get; }
    bool IPackageVersion.IsPrerelease => this.UpstreamVersion.Contains('~');

    public static Debian2Version Parse(string s) => TryParse(s, out var v) ? v : throw new FormatException($"Invalid Debian version: {s}");
    /// <summary>
    /// "2:1.2.3-1ubuntu1" gives epoch 2, upstream "1.2.3" and revision "1ubuntu1". The epoch ends
    /// at the first colon and the revision starts after the last hyphen, so "1.2-3-4" keeps
    /// upstream "1.2-3" and revision "4".
    /// </summary>
    public static bool TryParse([NotNullWhen(true)] string? s, [MaybeNullWhen(false)] out Debian2Version result)
    {
        result = null;
        if (string.IsNullOrWhiteSpace(s))
            return false;

        var rest = s.Trim();
        uint epoch = 0;
        int colon = rest.IndexOf(':');
        if (colon >= 0)
        {
            if (!uint.TryParse(rest.AsSpan(0, colon), out epoch))
                return false;
            rest = rest[(colon + 1)..];
        }

        // Without a hyphen the revision is empty, so "1.0" sorts below "1.0-1" but above "1.0-~1".
        var revision = string.Empty;
        int hyphen = rest.LastIndexOf('-');
        if (hyphen >= 0)
        {
            revision = rest[(hyphen + 1)..];
            rest = rest[..hyphen];
        }

        // The upstream part must start with a digit. Colons and hyphens may appear inside it
        // because only the first colon and the last hyphen were split off.
        if (rest.Length == 0 || !char.IsAsciiDigit(rest[0]) || !rest.All(c => char.IsAsciiLetterOrDigit(c) || c is '.' or '+' or '~' or '-' or ':'))
            return false;
        if (!revision.All(c => char.IsAsciiLetterOrDigit(c) || c is '.' or '+' or '~'))
            return false;

        result = new Debian2Version(s, epoch, rest, revision);
        return true;
    }

    public static int Compare(Debian2Version? a, Debian2Version? b)
    {
        if (ReferenceEquals(a, b))
            return 0;
        if (a is null)
            return -1;
        if (b is null)
            return 1;

        // The epoch decides first, so "1:0.5" sorts above "2.0".
        int c = a.Epoch.CompareTo(b.Epoch);
        if (c == 0)
            c = CompareParts(a.UpstreamVersion, b.UpstreamVersion);
        if (c == 0)
            c = CompareParts(a.DebianRevision, b.DebianRevision);
        return c;
    }

    public int CompareTo(Debian2Version? other) => Compare(this, other);
    public bool Equals(Debian2Version? other) => Compare(this, other) == 0;
    public override bool Equals(object? obj) => obj is Debian2Version v && this.Equals(v);
    public override int GetHashCode() => HashCode.Combine(this.Epoch, this.UpstreamVersion.TrimStart('0'), this.DebianRevision.TrimStart('0'));
    public override string ToString() => this.OriginalString;

    string IPackageVersion.ToNormalizedUniqueString() => this.OriginalString;
    static Debian2Version IParsable<Debian2Version>.Parse(string s, IFormatProvider? provider) => Parse(s);
    static bool IParsable<Debian2Version>.TryParse([NotNullWhen(true)] string? s, IFormatProvider? provider, [MaybeNullWhen(false)] out Debian2Version result) => TryParse(s, out result);

    // dpkg's ordering: alternate non-digit runs (compared character by character, '~' before everything,
    // even the end of the string, letters before other characters) and digit runs (compared as numbers).
    private static int CompareParts(string a, string b)
    {
        int i = 0, j = 0;
        // Trace of "1.0~rc1" against "1.0": the digit runs 1 and 1 tie, "." ties with ".", and 0
        // ties with 0. Then '~' ranks -1 against the end of "1.0" at 0, so "1.0~rc1" is lower.
        while (i < a.Length || j < b.Length)
        {
            while ((i < a.Length && !char.IsAsciiDigit(a[i])) || (j < b.Length && !char.IsAsciiDigit(b[j])))
            {
                int ac = Order(a, i), bc = Order(b, j);
                if (ac != bc)
                    return ac - bc;
                i++;
                j++;
            }

            // Leading zeros are skipped, so "007" and "7" compare as equal numbers.
            while (i < a.Length && a[i] == '0')
                i++;
            while (j < b.Length && b[j] == '0')
                j++;

            int firstDiff = 0;
            // Digits are compared in step and the first difference is kept. A run that continues
            // after the other has ended is longer and thus larger, so "10" beats "9" even though
            // '1' < '9'.
            while (i < a.Length && char.IsAsciiDigit(a[i]) && j < b.Length && char.IsAsciiDigit(b[j]))
            {
                if (firstDiff == 0)
                    firstDiff = a[i] - b[j];
                i++;
                j++;
            }

            if (i < a.Length && char.IsAsciiDigit(a[i]))
                return 1;
            if (j < b.Length && char.IsAsciiDigit(b[j]))
                return -1;
            if (firstDiff != 0)
                return firstDiff;
        }

        return 0;
    }

    /// <summary>
    /// Ranks one character: end of string and digits get 0, '~' gets -1, letters get their code,
    /// and anything else gets its code plus 256. Letters therefore sort before '+' or '.', e.g. 'a'
    /// at 97 against '.' at 302.
    /// </summary>
    private static int Order(string s, int i)
    {
        if (i >= s.Length || char.IsAsciiDigit(s[i]))
            return 0;
        char c = s[i];
        if (char.IsAsciiLetter(c))
            return c;
        if (c == '~')
            return -1;
        return c + 256;
    }
}
