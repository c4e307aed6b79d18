/*
 * A generic package version that pairs the original string with a parsed TVersion, where a missing
 * parsed value marks the version as invalid. When both sides are valid, comparison and equality
 * use TVersion. Otherwise they fall back to a case-insensitive comparison of the original strings.
 * A shared Unspecified instance sorts below every other version. The base-typed overrides accept
 * only the same TVersion: CompareTo throws for any other type, and Equals returns false.
 */
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using Privobex.AlreFen.Feeds.Apk;
using Privobex.AlreFen.Feeds.Cran;
using Privobex.AlreFen.Feeds.Debian2;
using Privobex.AlreFen.Feeds.Maven;
using Privobex.AlreFen.Feeds.NuGet;
using Privobex.AlreFen.Feeds.Pypi;
using Privobex.AlreFen.Feeds.Rpm;
using Privobex.AlreFen.Feeds.RubyGems;
using Privobex.AlreFen.Feeds.Vsix;
using Privobex.Security;

namespace Privobex.AlreFen;

/// <summary>
/// Generic represenation of package versions.
/// </summary>
public sealed partial class PackageVersion<TVersion> : PackageVersion, IParsable<PackageVersion<TVersion>>, IEquatable<PackageVersion<TVersion>>, IComparable<PackageVersion<TVersion>>, IComparisonOperators<PackageVersion<TVersion>, PackageVersion<TVersion>, bool>, IEqualityOperators<PackageVersion<TVersion>, PackageVersion<TVersion>, bool>
    where TVersion : IPackageVersion<TVersion>, IParsable<TVersion>, IEquatable<TVersion>, IComparable<TVersion>
{
    /// <summary>
    /// Constructor.
    /// </summary>
    public PackageVersion(TVersion parsedVersion)
        : base(parsedVersion.ToString())
    {
        // OriginalString is taken from parsedVersion.ToString(), so it holds the parsed form's
        // text rather than any raw input.
        this.ParsedVersion = parsedVersion;
    }
    /// <summary>
    /// Constructor, which has a separate parsed and original string. This assumes that the separation is intentional; there is no validation.
    /// </summary>
    private PackageVersion(string originalString, TVersion parsedVersion)
        : base(originalString)
    {
        // The original text and the parsed value are stored independently, so ToString can return
        // the raw input while comparisons use the parsed value.
        this.ParsedVersion = parsedVersion;
    }

    /// <summary>
    /// CompareTo override for <see cref="IComparisonOperators{TSelf, TOther, TResult}.op_GreaterThan(TSelf, TOther)"/>.
    /// </summary>
    public static bool operator >(PackageVersion<TVersion> left, PackageVersion<TVersion> right) => Compare(left, right) > 0;
    /// <summary>
    /// CompareTo override for <see cref="IComparisonOperators{TSelf, TOther, TResult}.op_GreaterThanOrEqual(TSelf, TOther)"/>.
    /// </summary>
    public static bool operator >=(PackageVersion<TVersion> left, PackageVersion<TVersion> right) => Compare(left, right) >= 0;
    /// <summary>
    /// CompareTo override for <see cref="IComparisonOperators{TSelf, TOther, TResult}.op_LessThan(TSelf, TOther)"/>.
    /// </summary>
    public static bool operator <(PackageVersion<TVersion> left, PackageVersion<TVersion> right) => Compare(left, right) < 0;
    /// <summary>
    /// CompareTo override for <see cref="IComparisonOperators{TSelf, TOther, TResult}.op_LessThanOrEqual(TSelf, TOther)"/>.
    /// </summary>
    public static bool operator <=(PackageVersion<TVersion> left, PackageVersion<TVersion> right) => Compare(left, right) <= 0;
    /// <summary>
    /// Equality operator, which uses <see cref="Equals(PackageVersion?, PackageVersion?)"/> for value-based comparison.
    /// </summary>
    public static bool operator ==(PackageVersion<TVersion> left, PackageVersion<TVersion> right) => Equals(left, right);
    /// <summary>
    /// Inequality operator, which uses <see cref="Equals(PackageVersion?, PackageVersion?)"/> for value-based comparison.
    /// </summary>
    public static bool operator !=(PackageVersion<TVersion> left, PackageVersion<TVersion> right) => !Equals(left, right);

    /// <summary>
    /// An invalid version is never reported as a prerelease.
    /// </summary>
    public override bool IsPrerelease => this.ParsedVersion?.IsPrerelease ?? false;

    /// <summary>
    /// Gets the parsed version or null if invalid.
    /// </summary>
    public TVersion? ParsedVersion { get; }
    /// <summary>
    /// This attribute lets Equals, CompareTo and MajorMinorEquals dereference ParsedVersion without
    /// null checks once both sides are Valid.
    /// </summary>
    [MemberNotNullWhen(true, nameof(ParsedVersion))]
    public override bool Valid => this.ParsedVersion != null;
    /// <summary>
    /// The check goes through Equals. When TVersion is a reference type, Unspecified holds no
    /// parsed value, so any other invalid instance whose original text is "unspecified" in any
    /// casing also counts.
    /// </summary>
    public override bool IsUnspecified => this == PackageVersion<TVersion>.Unspecified;

    /// <summary>
    /// An invalid version falls back to its original string.
    /// </summary>
    public override string ToNormalizedUniqueString() => this.ParsedVersion?.ToNormalizedUniqueString() ?? this.OriginalString;
    /// <summary>
    /// A version of a different TVersion never matches.
    /// </summary>
    public override bool MajorMinorEquals(PackageVersion other)
    {
        return other is PackageVersion<TVersion> typedOther && MajorMinorEquals(typedOther);
    }
    /// <summary>
    /// If either side is invalid, the result is false, even when the original strings are
    /// identical.
    /// </summary>
    public bool MajorMinorEquals(PackageVersion<TVersion> other)
    {
        if (this.Valid && other.Valid)
            return this.ParsedVersion.MajorMinorEquals(other.ParsedVersion);

        return false;
    }

    /// <summary>
    /// Only null or "" returns false. Any other string returns true once Parse returns, so whether
    /// it parsed is read from Valid on the result.
    /// </summary>
    public static bool TryParse([NotNullWhen(true)] string? s, IFormatProvider? provider, [MaybeNullWhen(false)] out PackageVersion<TVersion> result)
    {
        if (string.IsNullOrEmpty(s))
        {
            result = null;
            return false;
        }

        result = Parse(s, provider);
        return true;
    }
    /// <summary>
    /// Null sorts below this instance, and Unspecified sorts below everything else. When either
    /// side is invalid, ordering falls back to text: "1.10" and "1.9" then compare as strings, and
    /// "1.10" sorts first because '1' &lt; '9'.
    /// </summary>
    public int CompareTo(PackageVersion<TVersion>? other)
    {
        if(other is null)
            return 1;
        if(this.IsUnspecified)
            return other.IsUnspecified ? 0 : -1;
        if(other.IsUnspecified)
            return 1;

        if (this.Valid && other.Valid)
            return this.ParsedVersion.CompareTo(other.ParsedVersion);
        else
            return string.Compare(this.OriginalString, other.OriginalString, StringComparison.OrdinalIgnoreCase);
    }
    public static bool Equals(PackageVersion<TVersion>? a, PackageVersion<TVersion>? b)
    {
        if (ReferenceEquals(a, b))
            return true;
        if (a is null)
            return false;

        return a.Equals(b);
    }
    /// <summary>
    /// A null a sorts first, and two nulls compare as 0.
    /// </summary>
    public static int Compare(PackageVersion<TVersion>? a, PackageVersion<TVersion>? b)
    {
        if (ReferenceEquals(a, b))
            return 0;
        if (a is null)
            return -1;

        return a.CompareTo(b);
    }

    /// <summary>
    /// The same fallback as CompareTo applies: a valid and an invalid version are compared by their
    /// original strings.
    /// </summary>
    public bool Equals([NotNullWhen(true)] PackageVersion<TVersion>? other)
    {
        if (ReferenceEquals(other, this))
            return true;
        if (other is null)
            return false;

        if(this.Valid && other.Valid)
           return this.ParsedVersion.Equals(other.ParsedVersion);
        else
            return string.Equals(this.OriginalString, other.OriginalString, StringComparison.OrdinalIgnoreCase);
    }
    /// <summary>
    /// An object of another TVersion becomes null through the as cast and yields false.
    /// </summary>
    public override bool Equals([NotNullWhen(true)] object? obj) => this.Equals(obj as PackageVersion<TVersion>);
    public override string ToString() => this.OriginalString;
    /// <summary>
    /// Valid versions use TVersion's hash and invalid ones use a case-insensitive string hash,
    /// matching the two Equals branches.
    /// </summary>
    public override int GetHashCode()
    {
        return this.ParsedVersion != null ? this.ParsedVersion.GetHashCode() : StringComparer.OrdinalIgnoreCase.GetHashCode(this.OriginalString);
    }

    /// <summary>
    /// A non-null, non-unspecified version of another TVersion throws ArgumentException. A
    /// different-typed Unspecified still returns 1 without throwing.
    /// </summary>
    public override int CompareTo(PackageVersion? other)
    {
        if(other is null || other.IsUnspecified && !this.IsUnspecified)
            return 1;

        if(other is not PackageVersion<TVersion> typedOther)
            throw new ArgumentException("other is not the same type as this instance.");

        return this.CompareTo(typedOther);
    }
    /// <summary>
    /// Unlike CompareTo, a different TVersion here gives false rather than an exception.
    /// </summary>
    public override bool Equals(PackageVersion? other) => this.Equals(other as PackageVersion<TVersion>);
    /// <summary>
    /// The decision belongs entirely to the range, which receives this instance.
    /// </summary>
    public override bool IsInRange(AffectedVersionRange range)
    {
        return range.IsVersionAffected(this);
    }
    /// <summary>
    /// The new string is parsed with this instance's TVersion, so the result can be compared with
    /// this instance through the base type.
    /// </summary>
    public override PackageVersion ParseOther(string s) => Parse(s, null);
    /// <summary>
    /// A single shared instance per TVersion, with text "unspecified" and a default parsed value.
    /// IsUnspecified and the CompareTo special cases test against it.
    /// </summary>
    public static PackageVersion<TVersion> Unspecified { get; } = new PackageVersion<TVersion>("unspecified", default!);
}
