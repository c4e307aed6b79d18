using System.Diagnostics.CodeAnalysis;
using System.Numerics;

namespace Privobex.AlreFen.Feeds.RubyGems;

/// <summary>
/// Represents a version string loaded from a RubyGem, used for sorting and comparison.
/// </summary>
public abstract class RubyGemVersion : IEquatable<RubyGemVersion>, IComparable<RubyGemVersion>, IComparable, IPackageVersion<RubyGemVersion>, ISpanFormattable, IParsable<RubyGemVersion>
{
    /// <summary>
    /// The constructor is private, so StandardRubyVersion and SimpleRubyVersion are the only
    /// subclasses, and every comparison only has to handle those two.
    /// </summary>
    private RubyGemVersion()
    {
    }

    /// <summary>
    /// Gets the version number as specified when the package was parsed.
    /// </summary>
    public abstract string RawVersion { get; }

    /// <summary>
    /// Gets a value indicating whether this is a prerelease version.
    /// </summary>
    public abstract bool IsPrerelease { get; }

    /// <summary>
    /// Determines if the current package version is equal to the specified package version.
    /// </summary>
    /// <param name="other">Package version to compare.</param>
    /// <returns>True if the versions are equal; otherwise, false.</returns>
    public abstract bool Equals(RubyGemVersion? other);

    /// <summary>
    /// Gets a hash code for the version.
    /// </summary>
    /// <returns>Hash code value.</returns>
    public abstract override int GetHashCode();

    /// <summary>
    /// Compares this instance to a specified version and returns an integer that indicates whether the instance precedes, follows, or appears in the same position in the packages sort order as the specified version.
    /// </summary>
    /// <param name="other">Other instance of this package version.</param>
    /// <returns>A 32-bit signed integer that indicates whether the instance precedes, follows, or appears in the same position in the packages sort order as the <paramref name="other"/> parameter.</returns>
    public abstract int CompareTo(RubyGemVersion? other);

    /// <summary>
    /// Tries to format the value of the current instance into the provided span of characters.
    /// </summary>
    /// <param name="destination">When this method returns, contains the formatted span of characters.</param>
    /// <param name="charsWritten">When this method returns, contains the number of characters that were written in <paramref name="destination"/>.</param>
    /// <param name="format">A span containing the characters that represent a format string.</param>
    /// <param name="provider">An object that provides culture-specific formatting information.</param>
    /// <returns>True if the formatting was successful; otherwise, false.</returns>
    public abstract bool TryFormat(Span<char> destination, out int charsWritten, ReadOnlySpan<char> format, IFormatProvider? provider);

    /// <summary>
    /// Determines if two package versions differ only in the patch or metadata (compatible releases). This is used to
    /// determine if downloaded versions are compatible when they differ only in those areas.
    /// </summary>
    /// <param name="other">Other package version to compare.</param>
    /// <returns>True if the versions are semantically compatible; otherwise, false.</returns>
    public virtual bool MajorMinorEquals(RubyGemVersion other)
    {
        // Both strings are split the same way, so "1.2" and "1.2.9" count as compatible, while a
        // single-part version such as "1" never matches.
        var thisPieces = this.RawVersion.Split('.');
        var otherPieces = other.RawVersion.Split('.');
        return thisPieces.Length >= 2
            && otherPieces.Length >= 2
            && thisPieces[0].Equals(otherPieces[0], StringComparison.OrdinalIgnoreCase)
            && thisPieces[1].Equals(otherPieces[1], StringComparison.OrdinalIgnoreCase);
    }

    /// <inheritdoc cref="IEquatable{T}.Equals(T)" />
    public sealed override bool Equals(object? obj) => this.Equals(obj as RubyGemVersion);

    /// <summary>
    /// Compares two versions for equality.
    /// </summary>
    public static bool operator ==(RubyGemVersion? v1, RubyGemVersion? v2) => Equals(v1, v2);
    /// <summary>
    /// Compares two versions for inequality.
    /// </summary>
    public static bool operator !=(RubyGemVersion? v1, RubyGemVersion? v2) => !Equals(v1, v2);
    /// <summary>
    /// Returns a value indicating whether the first version precedes the second.
    /// </summary>
    public static bool operator <(RubyGemVersion? v1, RubyGemVersion? v2) => Compare(v1, v2) < 0;
    /// <summary>
    /// Returns a value indicating whether the first version follows the second.
    /// </summary>
    public static bool operator >(RubyGemVersion? v1, RubyGemVersion? v2) => Compare(v1, v2) > 0;
    /// <summary>
    /// Returns a value indicating whether the first version precedes or equals the second.
    /// </summary>
    public static bool operator <=(RubyGemVersion? v1, RubyGemVersion? v2) => Compare(v1, v2) <= 0;
    /// <summary>
    /// Returns a value indicating whether the first version follows or equals the second.
    /// </summary>
    public static bool operator >=(RubyGemVersion? v1, RubyGemVersion? v2) => Compare(v1, v2) >= 0;

    /// <summary>
    /// Parses a version from its string representation.
    /// </summary>
    /// <param name="s">Version string to parse; cannot be null.</param>
    /// <returns>Version instance.</returns>
    public static RubyGemVersion Parse(string s)
    {
        ArgumentNullException.ThrowIfNull(s);

        // Versions of up to three plain integer parts become the compact SimpleRubyVersion.
        // Anything else, including the empty string, keeps its raw text as StandardRubyVersion.
        if (TryParseSimple(s, out var v))
            return v;
        else
            return new StandardRubyVersion(s);
    }

    /// <summary>
    /// Parses a version from its string representation.
    /// </summary>
    /// <param name="s">Version string to parse.</param>
    /// <returns>Version instance.</returns>
    public static RubyGemVersion Parse(ReadOnlySpan<char> s)
    {
        if (TryParseSimple(s, out var v))
            return v;
        else
            return new StandardRubyVersion(s);
    }

    /// <summary>
    /// Returns the full version string representation.
    /// </summary>
    /// <returns>Version string representation.</returns>
    public override string ToString() => this.RawVersion;

    /// <summary>
    /// Compares two versions for equality.
    /// </summary>
    /// <param name="v1">First version.</param>
    /// <param name="v2">Second version.</param>
    /// <returns>True if versions are equal, and false otherwise.</returns>
    public static bool Equals(RubyGemVersion? v1, RubyGemVersion? v2)
    {
        if (ReferenceEquals(v1, v2))
        {
            return true;
        }
        else if (v1 is null || v2 is null)
        {
            return false;
        }
        else
        {
            return v1.Equals(v2);
        }
    }

    /// <summary>
    /// Compares two versions.
    /// </summary>
    /// <param name="v1">First version.</param>
    /// <param name="v2">Second version.</param>
    /// <returns>A value indicating whether <paramref name="v1"/> precedes, follows, or appears in the same position in the sort order as <paramref name="v2"/>.</returns>
    public static int Compare(RubyGemVersion? v1, RubyGemVersion? v2)
    {
        if (ReferenceEquals(v1, v2))
        {
            return 0;
        }
        else if (v1 is null)
        {
            return -1;
        }
        else if (v2 is null)
        {
            return 1;
        }

        return v1.CompareTo(v2);
    }

    /// <inheritdoc cref="IComparable.CompareTo(object)" />
    int IComparable.CompareTo(object? obj) => CompareTo((RubyGemVersion?)obj);

    /// <inheritdoc cref="IPackageVersion.ToNormalizedUniqueString" />
    string IPackageVersion.ToNormalizedUniqueString() => this.ToString();

    /// <inheritdoc cref="IFormattable.ToString(string?, IFormatProvider?)" />
    string IFormattable.ToString(string? format, IFormatProvider? formatProvider) => this.ToString();

    /// <inheritdoc cref="IParsable{RubyGemVersion}.Parse(string, IFormatProvider?)" />
    static RubyGemVersion IParsable<RubyGemVersion>.Parse(string s, IFormatProvider? provider) => Parse(s);

    /// <inheritdoc cref="IParsable{RubyGemVersion}.TryParse(string?, IFormatProvider?, out RubyGemVersion)" />
    static bool IParsable<RubyGemVersion>.TryParse(string? s, IFormatProvider? provider, [MaybeNullWhen(false)] out RubyGemVersion result)
    {
        // This always succeeds for non-null input, because Parse falls back to a raw-string
        // version instead of rejecting the text.
        ArgumentNullException.ThrowIfNull(s);

        result = Parse(s);
        return true;
    }

    private static bool TryParseSimple(ReadOnlySpan<char> s, [MaybeNullWhen(false)] out SimpleRubyVersion? v)
    {
        if (s.IsEmpty)
        {
            v = null;
            return false;
        }

        // A -1 marks a part that is absent, so "1.2" is stored as (1, 2, -1). RawVersion and
        // TryFormat then stop writing at the first negative part.
        Span<int> parts = [-1, -1, -1];
        var next = s;
        for (int i = 0; i < parts.Length; i++)
        {
            if (next.IsEmpty || !TryParsePart(ref next, out parts[i]))
                break;
        }

        if (next.IsEmpty)
        {
            v = new SimpleRubyVersion(parts[0], parts[1], parts[2]);
            return true;
        }

        v = null;
        return false;
    }
    /// <summary>
    /// Any part that is not a valid int counts as prerelease, such as "beta" or "rc1". A number too
    /// large for int also counts.
    /// </summary>
    private static bool IsPrereleasePart(string p) => !int.TryParse(p, out _);

    internal static bool TryParsePart(ref ReadOnlySpan<char> s, out int n)
    {
        if (s.IsEmpty)
        {
            n = -1;
            return false;
        }

        // A leading sign is rejected so that a part never parses to a negative value, since
        // negatives are reserved for the "absent" marker.
        if (s[0] == '-')
        {
            n = 0;
            return false;
        }
        

        // A leading zero such as "01" is rejected so the raw text round-trips exactly. A lone "0",
        // or "0" followed by a dot, is still accepted.
        if (s.Length > 1 && s[0] == '0' && s[1] != '.')
        {
            n = 0;
            return false;
        }

        var dotIndex = s.IndexOf('.');
        if (dotIndex < 0)
        {
            if (int.TryParse(s, out n))
            {
                s = ReadOnlySpan<char>.Empty;
                return true;
            }
            else
            {
                return false;
            }
        }
        else if (dotIndex > 0)
        {
            if (int.TryParse(s[..dotIndex], out n))
            {
                s = s[(dotIndex + 1)..];
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            // A dot at the start means an empty part, as in "1..2", and this is rejected.
            n = 0;
            return false;
        }
    }

    private sealed class StandardRubyVersion : RubyGemVersion
    {
        private readonly string raw;

        public StandardRubyVersion(string raw)
        {
            this.raw = raw;
        }
        public StandardRubyVersion(ReadOnlySpan<char> raw)
        {
            this.raw = raw.ToString();
        }

        public override string RawVersion => this.raw;
        public override bool IsPrerelease => this.IsPrereleaseVersion();

        public override bool Equals(RubyGemVersion? other)
        {
            if (ReferenceEquals(this, other))
                return true;
            if (other is null)
                return false;

            if (other is not StandardRubyVersion v)
                return false;

            return this.raw == v.raw;
        }
        public override int GetHashCode()
        {
            return this.raw.GetHashCode();
        }
        public override int CompareTo(RubyGemVersion? other)
        {
            if (ReferenceEquals(this, other))
                return 0;
            if (other is null)
                return 1;

            // Mixed comparisons are always delegated to SimpleRubyVersion, and the result is
            // negated, so both orderings of the same pair give opposite signs.
            if (other is SimpleRubyVersion)
                return -((SimpleRubyVersion)other).CompareTo(this);

            string[] thisParts = this.raw.Split('.');
            string[] thatParts = other.RawVersion.Split('.');
            for (int i = 0; i < thisParts.Length; i++)
            {
                // This version has extra parts. A trailing prerelease part sorts it first, so
                // "1.0.a" < "1.0", while a numeric one sorts it later, so "1.0.1" > "1.0".
                if (i >= thatParts.Length)
                {
                    if (IsPrereleasePart(thisParts[i]))
                        return -1;
                    else
                        return 1;
                }

                var thisPart = thisParts[i].ParseInt();
                var thatPart = thatParts[i].ParseInt();
                if (thisPart is not null && thatPart is not null)
                {
                    var partCmp = thisPart.Value.CompareTo(thatPart.Value);
                    if (partCmp != 0)
                        return partCmp;
                }
                else if (thisPart is null && thatPart is null)
                {
                    // When both parts are non-numeric they are compared as strings using the
                    // current culture, not ordinally.
                    var partCmp = thisParts[i].CompareTo(thatParts[i]);
                    if (partCmp != 0)
                        return partCmp;
                }
                else if (thisPart is null)
                {
                    // A non-numeric part sorts before a numeric one at the same position, so "1.a"
                    // < "1.0".
                    return -1;
                }
                else
                {
                    return 1;
                }
            }

            // The other version has extra parts, and this mirrors the rule above with the sign
            // flipped.
            if (thatParts.Length > thisParts.Length)
            {
                if (IsPrereleasePart(thatParts[thisParts.Length]))
                    return 1;
                else
                    return -1;
            }

            return 0;
        }

        public override bool TryFormat(Span<char> destination, out int charsWritten, ReadOnlySpan<char> format, IFormatProvider? provider)
        {
            if (destination.Length < this.raw.Length)
            {
                charsWritten = 0;
                return false;
            }

            this.raw.CopyTo(destination);
            charsWritten = this.raw.Length;
            return true;
        }

        private bool IsPrereleaseVersion()
        {
            ReadOnlySpan<char> val = this.raw;
            for (int i = 0; i < val.Length; i++)
            {
                // Any character other than a digit or a dot marks the version as prerelease, for
                // example "1.0.pre".
                if (val[i] != '.' && val[i] is not (>= '0' and <= '9'))
                    return true;
            }

            return false;
        }
    }

    private sealed class SimpleRubyVersion : RubyGemVersion
    {
        private readonly int v1;
        private readonly int v2;
        private readonly int v3;

        public SimpleRubyVersion(int v1, int v2, int v3)
        {
            this.v1 = v1;
            this.v2 = v2;
            this.v3 = v3;
        }

        public override string RawVersion
        {
            get
            {
                // Negative parts are the absent marker and are left out, so (1, 2, -1) prints as
                // "1.2".
                if (this.v2 < 0)
                    return this.v1.ToString();
                else if (this.v3 < 0)
                    return $"{this.v1}.{this.v2}";
                else
                    return $"{this.v1}.{this.v2}.{this.v3}";
            }
        }

        public override bool IsPrerelease => false;

        public override bool Equals(RubyGemVersion? other)
        {
            if (ReferenceEquals(this, other))
                return true;
            if (other is null)
                return false;

            if (other is not SimpleRubyVersion v)
                return false;

            return this.v1 == v.v1 && this.v2 == v.v2 && this.v3 == v.v3;
        }
        public override int GetHashCode()
        {
            return HashCode.Combine(this.v1, this.v2, this.v3);
        }
        public override int CompareTo(RubyGemVersion? other)
        {
            if (ReferenceEquals(this, other))
                return 0;
            if (other is null)
                return 1;

            if (other is SimpleRubyVersion v)
            {
                var cmpNum = this.v1.CompareTo(v.v1);
                if (cmpNum == 0)
                {
                    cmpNum = this.v2.CompareTo(v.v2);
                    if (cmpNum == 0)
                    {
                        // Absent parts are -1, so they sort below any real number, which gives
                        // "1.2" < "1.2.0". Equality between them fails for the same reason.
                        cmpNum = this.v3.CompareTo(v.v3);
                    }
                }

                return cmpNum;
            }

            // The other side here is always a StandardRubyVersion. Only its first three parts are
            // compared against the stored ints.
            string[] thatParts = other.RawVersion.Split('.');
            if (thatParts.Length == 0)
                return 1;

            var cmp = ComparePart(this.v1, thatParts[0]);
            if (cmp == 0 && thatParts.Length > 1)
            {
                cmp = ComparePart(this.v2, thatParts[1]);
                if (cmp == 0 && thatParts.Length > 2)
                {
                    cmp = ComparePart(this.v3, thatParts[2]);
                    if (cmp == 0 && thatParts.Length > 3)
                    {
                        // A fourth part decides only when the first three parts are equal. A
                        // prerelease fourth part puts the other version lower, as in "1.2.3.a" <
                        // "1.2.3".
                        if (IsPrereleasePart(thatParts[3]))
                            return 1;
                        else
                            return -1;
                    }
                }
            }
            return cmp;
        }

        public override bool TryFormat(Span<char> destination, out int charsWritten, ReadOnlySpan<char> format, IFormatProvider? provider)
        {
            if (!this.v1.TryFormat(destination, out charsWritten))
                return false;

            if (this.v2 < 0)
                return true;

            var subdest = destination[charsWritten..];
            if (subdest.IsEmpty)
                return false;

            subdest[0] = '.';
            charsWritten++;
            subdest = subdest[1..];
            if (!this.v2.TryFormat(subdest, out var n))
                return false;

            charsWritten += n;

            if (this.v3 < 0)
                return true;

            subdest = subdest[n..];
            if (subdest.IsEmpty)
                return false;

            subdest[0] = '.';
            charsWritten++;
            subdest = subdest[1..];
            if (!this.v3.TryFormat(subdest, out n))
                return false;

            charsWritten += n;

            return true;
        }

        public override bool MajorMinorEquals(RubyGemVersion other)
        {
            if (other is SimpleRubyVersion v)
                return this.v1 == v.v1 && this.v2 == v.v2;

            return base.MajorMinorEquals(other);
        }

        private static int ComparePart(int v, string p)
        {
            // BigInteger is used so that numeric parts too large for int still compare
            // numerically. Any non-numeric part sorts below this version's part.
            if (BigInteger.TryParse(p, out var vp))
            {
                return new BigInteger(v).CompareTo(vp);
            }
            else
            {
                return 1;
            }
        }
    }
}
