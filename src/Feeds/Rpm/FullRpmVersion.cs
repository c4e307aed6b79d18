using System.Text;
using System.Text.RegularExpressions;

namespace Privobex.AlreFen.Feeds.Rpm;

/// <summary>
/// Represents an RPM version line
/// </summary>
public sealed partial class FullRpmVersion : IComparable<FullRpmVersion>, IEquatable<FullRpmVersion>, IPackageVersion<FullRpmVersion>, IParsable<FullRpmVersion>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FullRpmVersion"/> class.
    /// </summary>
    /// <param name="version">Package version.</param>
    /// <param name="release">Release value for the package.</param>
    /// <param name="epoch">Optional epoch value.</param>
    public FullRpmVersion(string version, string release, uint epoch = 0)
    {
        this.Epoch = epoch;
        this.Version = new RpmVersionPart(version);
        this.Release = new RpmVersionPart(release);
    }

    /// <summary>
    /// Gets an optional epoch value, defaulting to 0.
    /// </summary>
    public uint Epoch { get; }
    /// <summary>
    /// Gets the part of the package that defines the versioning of the current forked development model, including the version, release, and alpha or beta lifecycle indicators.
    /// </summary>
    public RpmVersionPart Version { get; }
    /// <summary>
    /// Gets the part of the package that defines the versioning of the built artifacts, for example the number of times the package has been repackaged or any platform-specific details.
    /// </summary>
    public RpmVersionPart Release { get; }
    bool IPackageVersion.IsPrerelease => false;

    /// <summary>
    /// Parses a raw version string.
    /// </summary>
    /// <param name="s">String to parse.</param>
    /// <returns>Parsed instance.</returns>
    public static FullRpmVersion Parse(string s)
    {
        // A null or empty string yields a version with a null Version and a null Release, not an
        // exception.
        if (string.IsNullOrEmpty(s))
            return new FullRpmVersion(null, null, 0);

        uint epoch = 0;
        var m = EpochRegex().Match(s);
        if (m.Success)
        {
            // The epoch prefix "N:" is stripped before splitting. For example, "2:1.4-3" gives
            // epoch 2, version "1.4" and release "3".
            epoch = uint.Parse(m.Groups[1].ValueSpan);
            s = s[m.Length..];
        }

        // Only the first hyphen splits the string, so "1.0-3-el9" gives version "1.0" and release
        // "3-el9".
        var parts = s.Split('-', 2);
        return new FullRpmVersion(parts[0], parts.Length > 1 ? parts[1] : null, epoch);
    }

    /// <summary>
    /// Compares two <see cref="FullRpmVersion"/> instances.
    /// </summary>
    /// <param name="a">First instance.</param>
    /// <param name="b">Second instance.</param>
    /// <returns>Result of comparison.</returns>
    public static int Compare(FullRpmVersion a, FullRpmVersion b)
    {
        if (ReferenceEquals(a, b))
        {
            return 0;
        }
        else if (a is null)
        {
            return -1;
        }
        else if (b is null)
        {
            return 1;
        }

        // The epoch orders first, as rpm orders versions.
        var cmp = a.Epoch.CompareTo(b.Epoch);
        if (cmp != 0)
            return cmp;

        cmp = a.Version.CompareTo(b.Version);
        if (cmp != 0)
            return cmp;

        return a.Release.CompareTo(b.Release);
    }
    public static bool Equals(FullRpmVersion a, FullRpmVersion b) => Compare(a, b) == 0;
    public int CompareTo(FullRpmVersion? other) => Compare(this, other);
    public bool Equals(FullRpmVersion? other) => Equals(this, other);
    public override bool Equals(object? obj) => obj is FullRpmVersion v && this.Equals(v);
    /// <summary>
    /// A constant hash keeps hashing consistent with Equals, which goes through comparison, at the
    /// cost of every instance landing in the same hash bucket.
    /// </summary>
    public override int GetHashCode() => 0;
    public override string ToString()
    {
        var sb = new StringBuilder();
        if (this.Epoch != 0)
            sb.Append($"{this.Epoch}:");
        sb.Append(this.Version.Value ?? string.Empty);
        if (!string.IsNullOrEmpty(this.Release.Value))
        {
            sb.Append('-');
            sb.Append(this.Release.Value ?? string.Empty);
        }
        return sb.ToString();
    }
    public string ToUniqueString()
    {
        if (this.Epoch == 0)
        {
            if (string.IsNullOrEmpty(this.Release.Value))
                return this.Version.ToUniqueString();
            else
                return $"{this.Version:U}-{this.Release:U}";
        }
        else
        {
            if (string.IsNullOrEmpty(this.Release.Value))
                return $"{this.Epoch}:{this.Version:U}";
            else
                return $"{this.Epoch}:{this.Version:U}-{this.Release:U}";
        }
    }
    public string ToString(string? format, IFormatProvider? formatProvider)
    {
        return format switch
        {
            "G" or "" or null => this.ToString(),
            "U" => this.ToUniqueString(),
            _ => throw new ArgumentException("Invalid format."),
        };
    }

    [GeneratedRegex("^(?<1>[0-9]+):", RegexOptions.ExplicitCapture)]
    private static partial Regex EpochRegex();

    string IPackageVersion.ToNormalizedUniqueString() => this.ToUniqueString();

    static FullRpmVersion IParsable<FullRpmVersion>.Parse(string s, IFormatProvider? provider) => Parse(s);

    static bool IParsable<FullRpmVersion>.TryParse(string? s, IFormatProvider? provider, out FullRpmVersion result)
    {
        result = Parse(s);
        return true;
    }
}
