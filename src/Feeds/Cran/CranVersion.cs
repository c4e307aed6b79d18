#nullable enable

using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Text.RegularExpressions;

namespace Privobex.AlreFen.Feeds.Cran;

/// <summary>
/// Represents a Cran package version.
/// </summary>
public sealed partial class CranVersion : IEquatable<CranVersion>, IComparable<CranVersion>, IPackageVersion<CranVersion>, IParsable<CranVersion>
{
    private CranVersion(string raw) => this.Raw = raw;

    public static bool operator ==(CranVersion? a, CranVersion? b) => Equals(a, b);
    public static bool operator !=(CranVersion? a, CranVersion? b) => !Equals(a, b);
    public static bool operator <(CranVersion? a, CranVersion? b) => Compare(a, b) < 0;
    public static bool operator >(CranVersion? a, CranVersion? b) => Compare(a, b) > 0;
    public static bool operator <=(CranVersion? a, CranVersion? b) => Compare(a, b) <= 0;
    public static bool operator >=(CranVersion? a, CranVersion? b) => Compare(a, b) >= 0;

    public string Raw { get; }
    /// <summary>
    /// Versions of this kind never count as prereleases.
    /// </summary>
    bool IPackageVersion.IsPrerelease => false;

    /// <summary>
    /// Creates a CranVersion from a string.
    /// </summary>
    /// <param name="s">The string to parse.</param>
    /// <returns>The Cran version parsed from the string.</returns>
    public static CranVersion Parse(string s)
    {
        if (!TryParse(s, out var value))
            throw new FormatException("Invalid Cran version.");

        return value;
    }

    /// <summary>
    /// Attempts to create a CranVersion from a string.
    /// </summary>
    /// <param name="s">The string to parse.</param>
    /// <param name="value">The Cran version.</param>
    /// <returns>True if the version was successfully parsed; otherwise false.</returns>
    public static bool TryParse(string? s, [MaybeNullWhen(false)] out CranVersion value)
    {
        // Null or empty input fails here and never reaches the regex.
        if (!string.IsNullOrEmpty(s) && VersionRegex().IsMatch(s))
        {
            value = new CranVersion(s);
            return true;
        }

        value = null;
        return false;
    }

    /// <summary>
    /// Compares two Cran versions.
    /// </summary>
    /// <param name="a">The first version to compare.</param>
    /// <param name="b">The second version to compare.</param>
    /// <returns>A value indicating the relative order of the version.</returns>
    public static int Compare(CranVersion? a, CranVersion? b)
    {
        // Null sorts before every version, and two nulls are equal.
        if (ReferenceEquals(a, b))
            return 0;
        else if (a is null)
            return -1;
        else if (b is null)
            return 1;

        var aRest = a.Raw.AsSpan();
        var bRest = b.Raw.AsSpan();

        while (!aRest.IsEmpty && !bRest.IsEmpty)
        {
            // Parts are compared numerically as BigInteger, so "1.10" sorts above "1.9" and parts
            // of any length cannot overflow; a part that fails to parse makes this side the
            // lesser.
            if (TryGetNextDigit(ref aRest, out var aDigit, out var aSeparator))
            {
                if (TryGetNextDigit(ref bRest, out var bDigit, out var bSeparator))
                {
                    var c = aDigit.CompareTo(bDigit);
                    if (c == 0)
                        c = aSeparator.CompareTo(bSeparator);
                    if (c != 0)
                        return c;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                // Raw always matches VersionRegex, so this path and the one above are not expected
                // for constructed instances.
                return -1;
            }
        }

        // This is reached only when both spans run out together, because a '\0' separator means
        // that side is exhausted and any other separator would already have returned a difference.
        return 0;
    }

    /// <summary>
    /// Compares two Cran versions for equality.
    /// </summary>
    /// <param name="a">The first version to compare.</param>
    /// <param name="b">The second version to compare.</param>
    /// <returns>True if the versions are equal; otherwise, false.</returns>
    public static bool Equals(CranVersion? a, CranVersion? b)
    {
        if (ReferenceEquals(a, b))
            return true;
        else if (a is null || b is null)
            return false;

        // Matching ignores case, so the hash code below must use the same comparer to keep
        // dictionary lookups consistent.
        return string.Equals(a.Raw, b.Raw, StringComparison.OrdinalIgnoreCase);
    }

    /// <inheritdoc/>
    public bool Equals(CranVersion? other) => Equals(this, other);
    /// <inheritdoc/>
    public override bool Equals(object? obj) => this.Equals(obj as CranVersion);
    /// <inheritdoc/>
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.Raw);
    /// <inheritdoc/>
    public int CompareTo(CranVersion? other) => Compare(this, other);
    /// <inheritdoc/>
    public override string ToString() => this.Raw;

    private static bool TryGetNextDigit(ref ReadOnlySpan<char> source, out BigInteger digit, out char separator)
    {
        digit = default;
        separator = '\0';

        if (source.IsEmpty)
            return false;

        var index = source.IndexOfAny('.', '-');
        // An index of 0 means an empty part, which is rejected rather than read as zero.
        if (index > 0 && BigInteger.TryParse(source[..index], out digit))
        {
            // Keep the separator so Compare can tell "1-2" from "1.2".
            separator = source[index];
            source = source[(index + 1)..];
            return true;
        }
        else if (index < 0 && BigInteger.TryParse(source, out digit))
        {
            // The final part has no separator; emptying the span ends the loop in Compare.
            source = default;
            return true;
        }

        return false;
    }

    /// <summary>
    /// One or more digit runs joined by single '.' or '-', with no sign, space, or leading or
    /// trailing separator; "1.2-3" passes, "1..2" and ".1" fail.
    /// </summary>
    [GeneratedRegex(@"^\d+([\.\-]\d+)*$", RegexOptions.ExplicitCapture | RegexOptions.Compiled)]
    private static partial Regex VersionRegex();

    string IPackageVersion.ToNormalizedUniqueString() => this.Raw;

    static CranVersion IParsable<CranVersion>.Parse(string s, IFormatProvider? provider) => Parse(s);
    static bool IParsable<CranVersion>.TryParse(string? s, IFormatProvider? provider, [MaybeNullWhen(false)] out CranVersion result) => TryParse(s, out result);
}
