/*
 * Parses, prints, compares and hashes Conan versions of the form release[-prerelease][+build],
 * each section a dot-separated list of components. TryParse cuts the build at the first '+' before
 * looking for the first '-', so a '-' after '+' belongs to the build. Components must match
 * IsValidComponentRegex. ToString rebuilds the text and also serves as the normalized unique
 * string. CompareTo orders components numerically where both are numbers, ranks numbers above
 * words, and puts prereleases and builds before a bare release.
 */
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Text.RegularExpressions;

namespace Privobex.AlreFen.Feeds.Conan;

public sealed partial class ConanVersion : IComparable<ConanVersion>, IEquatable<ConanVersion>, IPackageVersion<ConanVersion>, IParsable<ConanVersion>
{
    private readonly string[] versionParts;
    /// <summary>
    /// Null means the section was absent; a parsed non-null array always holds at least one valid
    /// component, because an empty suffix fails the regex.
    /// </summary>
    private readonly string[]? prereleaseParts;
    private readonly string[]? buildParts;

    private ConanVersion(string[] versionParts, string[]? prereleaseParts, string[]? buildParts)
    {
        this.versionParts = versionParts;
        this.prereleaseParts = prereleaseParts;
        this.buildParts = buildParts;
    }

    bool IPackageVersion.IsPrerelease => this.prereleaseParts is not null;

    public static bool TryParse(string? s, [MaybeNullWhen(false)] out ConanVersion value)
    {
        value = null;
        if (string.IsNullOrWhiteSpace(s))
            return false;

        // Every dot-separated piece must match the component regex, so empty pieces from inputs
        // like 1..2 or 1.0. reject the whole version.
        bool tryParseParts(string s, out string[] parts)
        {
            parts = s.Split('.');
            if (parts.Length == 0)
                return false;

            foreach (var part in parts)
            {
                if (!IsValidComponentRegex().IsMatch(part))
                    return false;
            }

            return true;
        }

        string? bitsBuildSuffix;
        // Example: 1.2-rc.1+b.3 gives build b.3, then prerelease rc.1, then release 1.2.
        var bitsBuildPlusSign = s.IndexOf('+');
        if (bitsBuildPlusSign >= 0)
        {
            bitsBuildSuffix = s[(bitsBuildPlusSign + 1)..];
            s = s[..bitsBuildPlusSign];
        }
        else
        {
            bitsBuildSuffix = null;
        }

        string? bitsPrereleaseSuffix;
        var bitsPrereleaseDash = s.IndexOf('-');
        if (bitsPrereleaseDash >= 0)
        {
            bitsPrereleaseSuffix = s[(bitsPrereleaseDash + 1)..];
            s = s[..bitsPrereleaseDash];
        }
        else
        {
            bitsPrereleaseSuffix = null;
        }

        if (!tryParseParts(s, out var release))
            return false;

        string[]? prerelease = null;
        if (bitsPrereleaseSuffix != null && !tryParseParts(bitsPrereleaseSuffix, out prerelease))
            return false;

        string[]? build = null;
        if (bitsBuildSuffix != null && !tryParseParts(bitsBuildSuffix, out build))
            return false;

        value = new(release, prerelease, build);
        return true;
    }

    /// <summary>
    /// Throws on null input and FormatException when TryParse rejects the text.
    /// </summary>
    static ConanVersion IParsable<ConanVersion>.Parse(string s, IFormatProvider? provider)
    {
        ArgumentNullException.ThrowIfNull(s);

        if (!TryParse(s, out var value))
            throw new FormatException("Invalid Conan version.");

        return value;
    }
    static bool IParsable<ConanVersion>.TryParse(string? s, IFormatProvider? provider, [MaybeNullWhen(false)] out ConanVersion result)
        => TryParse(s, out result);

    string IPackageVersion.ToNormalizedUniqueString() => this.ToString();
    public override string ToString()
    {
        // Example: parts [1,2], [rc], [b] print as 1.2-rc+b.
        var versionString = string.Join('.', this.versionParts);
        if (this.prereleaseParts is not null)
        {
            versionString += '-';
            versionString += string.Join('.', this.prereleaseParts);
        }
        if (this.buildParts is not null)
        {
            versionString += '+';
            versionString += string.Join('.', this.buildParts);
        }

        return versionString;
    }

    /// <summary>
    /// Null sections compare as empty; since parsed sections are never empty, this amounts to
    /// comparing their presence as well as their components.
    /// </summary>
    public bool Equals(ConanVersion? other)
    {
        if (other is null)
            return false;
        if (object.ReferenceEquals(this, other))
            return true;

        if (!this.versionParts.AsSpan().SequenceEqual(other.versionParts))
            return false;
        if (!(this.prereleaseParts ?? []).AsSpan().SequenceEqual(other.prereleaseParts ?? []))
            return false;
        return (this.buildParts ?? []).AsSpan().SequenceEqual(other.buildParts ?? []);
    }
    public override bool Equals([NotNullWhen(true)] object? obj) => this.Equals(obj as ConanVersion);
    public override int GetHashCode()
    {
        // Component 0 is mixed in twice, which is harmless: equal versions still hash equally
        // because every component feeds the hash in order.
        var hash = HashCode.Combine(this.versionParts[0]);
        for (int i = 0; i < this.versionParts.Length; i++)
            hash = HashCode.Combine(hash, this.versionParts[i]);
        if (this.prereleaseParts is not null)
        {
            foreach (var part in this.prereleaseParts)
                hash = HashCode.Combine(hash, part);
        }
        if (this.buildParts is not null)
        {
            foreach (var part in this.buildParts)
                hash = HashCode.Combine(hash, part);
        }
        return hash;
    }

    public int CompareTo(ConanVersion? other)
    {
        // A null other makes this version sort first, so nulls end up last.
        if (other is null)
            return -1;
        if (object.ReferenceEquals(this, other))
            return 0;

        // Walks only the common prefix; both numeric compare as BigInteger so 10 > 9, a number
        // beats a word, and two words use culture-sensitive string comparison.
        static int compare(string[] left, string[] right)
        {
            for (int i = 0; i < Math.Min(left.Length, right.Length); i++)
            {
                if (BigInteger.TryParse(left[i], out var leftNum) && BigInteger.TryParse(right[i], out var rightNum))
                {
                    int c = leftNum.CompareTo(rightNum);
                    if (c != 0)
                        return c;
                }
                else if (BigInteger.TryParse(left[i], out _))
                {
                    return 1;
                }
                else if (BigInteger.TryParse(right[i], out _))
                {
                    return -1;
                }
                else
                {
                    int c = left[i].CompareTo(right[i]);
                    if (c != 0)
                        return c;
                }
            }

            return 0;
        }

        var comp = compare(this.versionParts, other.versionParts);
        if (comp != 0)
            return comp;

        // With equal common components the longer release is greater, so 1.0.0 > 1.0.
        comp = this.versionParts.Length.CompareTo(other.versionParts.Length);
        if (comp != 0)
            return comp;

        // A release without a prerelease sorts after one with a prerelease, as in the usual
        // semantic version order.
        if (this.prereleaseParts is null && other.prereleaseParts is not null)
            return 1;
        if (this.prereleaseParts is not null && other.prereleaseParts is null)
            return -1;
        
        if (this.prereleaseParts is not null && other.prereleaseParts is not null)
        {
            comp = compare(this.prereleaseParts, other.prereleaseParts);
            if (comp != 0)
                return comp;

            // With equal common parts the shorter prerelease sorts first: 1.0-a is less than
            // 1.0-a.b.
            comp = this.prereleaseParts.Length.CompareTo(other.prereleaseParts.Length);
            if (comp != 0)
                return comp;
        }
        
        // As with prereleases, having build parts sorts before having none, so 1.0+b < 1.0.
        if (this.buildParts is null && other.buildParts is not null)
            return 1;
        if (this.buildParts is not null && other.buildParts is null)
            return -1;

        if (this.buildParts is not null && other.buildParts is not null)
        {
            comp = compare(this.buildParts, other.buildParts);
            if (comp != 0)
                return comp;

            comp = this.buildParts.Length.CompareTo(other.buildParts.Length);
            if (comp != 0)
                return comp;
        }

        return 0;
    }

    /// <summary>
    /// Accepts digits without a leading zero, a lone 0, or lowercase letters only, so 01, rc1 and
    /// RC are rejected.
    /// </summary>
    [GeneratedRegex("^((?!0)[0-9]+|0|[a-z]+)$", RegexOptions.ExplicitCapture)]
    private static partial Regex IsValidComponentRegex();

    /// <summary>
    /// Compares the first two release components by text; if either version has one component, only
    /// the first is compared, so 1 matches 1.5.
    /// </summary>
    bool IPackageVersion<ConanVersion>.MajorMinorEquals(ConanVersion other)
    {
        var len = Math.Min(Math.Min(this.versionParts.Length, other.versionParts.Length), 2);
        for (int i = 0; i < len; i++)
        {
            if (this.versionParts[i] != other.versionParts[i])
                return false;
        }
        return true;
    }
}
