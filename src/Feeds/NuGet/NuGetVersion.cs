using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using NV = global::NuGet.Versioning;

namespace Privobex.AlreFen.Feeds.NuGet;

/// <summary>
/// A NuGet package version in one of three forms: <see cref="SemVer2NuGetVersion"/> (SemVer 2.0 rules, the default),
/// <see cref="LegacyNuGetVersion"/> (the older four-part rules with a single prerelease label, for feeds that use legacy
/// versioning), or <see cref="InvalidNuGetVersion"/> (text that neither form accepts; kept as written).
/// Parsing and ordering of the valid forms hand on to NuGet.Versioning.
/// </summary>
public abstract class NuGetVersion : IPackageVersion<NuGetVersion>, IParsable<NuGetVersion>, IEquatable<NuGetVersion>, IComparable<NuGetVersion>, IComparable
{
    private protected NuGetVersion(string originalString)
    {
        this.OriginalString = originalString;
    }

    public string OriginalString { get; }
    public abstract bool IsPrerelease { get; }
    /// <summary>
    /// The original text without build metadata (the part after '+'), which does not tell versions apart.
    /// </summary>
    public string OriginalUniquePart
    {
        get
        {
            int index = this.OriginalString.IndexOf('+');
            return index >= 0 ? this.OriginalString[..index] : this.OriginalString;
        }
    }

    public static bool operator ==(NuGetVersion? a, NuGetVersion? b) => Equals(a, b);
    public static bool operator !=(NuGetVersion? a, NuGetVersion? b) => !Equals(a, b);
    public static bool operator <(NuGetVersion? a, NuGetVersion? b) => Compare(a, b) < 0;
    public static bool operator >(NuGetVersion? a, NuGetVersion? b) => Compare(a, b) > 0;
    public static bool operator <=(NuGetVersion? a, NuGetVersion? b) => Compare(a, b) <= 0;
    public static bool operator >=(NuGetVersion? a, NuGetVersion? b) => Compare(a, b) >= 0;

    /// <summary>
    /// Parses with SemVer 2.0 rules; text that is not a version gives an <see cref="InvalidNuGetVersion"/>.
    /// </summary>
    public static NuGetVersion Parse(string s) => Parse(s, false);
    /// <summary>
    /// Parses with legacy rules when <paramref name="legacy"/> is true, else with SemVer 2.0 rules; text that is not a
    /// version gives an <see cref="InvalidNuGetVersion"/>.
    /// </summary>
    public static NuGetVersion Parse(string s, bool legacy)
    {
        if (string.IsNullOrWhiteSpace(s))
            throw new ArgumentNullException(nameof(s));

        return TryParse(s, legacy) ?? new InvalidNuGetVersion(s);
    }
    /// <summary>
    /// Returns null when <paramref name="s"/> is not a valid version.
    /// </summary>
    public static NuGetVersion? TryParse(string? s) => TryParse(s, false);
    /// <summary>
    /// Returns null when <paramref name="s"/> is not a valid version under the chosen rules.
    /// </summary>
    public static NuGetVersion? TryParse(string? s, bool legacy)
    {
        if (string.IsNullOrWhiteSpace(s))
            return null;

        s = s.Trim();
        if (legacy)
            return LegacyNuGetVersion.TryParseLegacy(s);

        return NV.NuGetVersion.TryParse(s, out var v) ? new SemVer2NuGetVersion(s, v) : null;
    }

    public static int Compare(NuGetVersion? a, NuGetVersion? b)
    {
        if (ReferenceEquals(a, b))
            return 0;
        if (a is null)
            return -1;
        if (b is null)
            return 1;

        var va = a.Parsed;
        var vb = b.Parsed;
        if (va is not null && vb is not null)
            return NV.VersionComparer.Default.Compare(va, vb);

        // An invalid version sorts below every valid one; two invalid ones by text.
        if (va is not null)
            return 1;
        if (vb is not null)
            return -1;

        return string.Compare(a.OriginalString, b.OriginalString, StringComparison.OrdinalIgnoreCase);
    }
    public static bool Equals(NuGetVersion? a, NuGetVersion? b)
    {
        if (ReferenceEquals(a, b))
            return true;
        if (a is null || b is null)
            return false;

        return Compare(a, b) == 0;
    }

    /// <summary>
    /// Parses <paramref name="s"/> with the same rules (legacy or SemVer 2.0) as this version.
    /// </summary>
    public NuGetVersion ParseSame(string s) => Parse(s, this is LegacyNuGetVersion);

    /// <summary>
    /// The normalized text (e.g. "1.0" gives "1.0.0"), without build metadata; invalid versions give their text.
    /// </summary>
    public virtual string ToNormalizedString() => this.Parsed?.ToNormalizedString() ?? this.OriginalString;
    public string ToNormalizedUniqueString() => this.ToNormalizedString();
    public override string ToString() => this.OriginalString;

    public bool Equals(NuGetVersion? other) => Equals(this, other);
    public override bool Equals(object? obj) => Equals(this, obj as NuGetVersion);
    public override int GetHashCode()
    {
        var v = this.Parsed;
        return v is not null ? NV.VersionComparer.Default.GetHashCode(v) : StringComparer.OrdinalIgnoreCase.GetHashCode(this.OriginalString);
    }
    public int CompareTo(NuGetVersion? other) => Compare(this, other);
    int IComparable.CompareTo(object? obj) => Compare(this, obj as NuGetVersion);

    public bool MajorMinorEquals(NuGetVersion other)
    {
        var a = this.Parsed;
        var b = other?.Parsed;
        return a is not null && b is not null && a.Major == b.Major && a.Minor == b.Minor;
    }

    static NuGetVersion IParsable<NuGetVersion>.Parse(string s, IFormatProvider? provider) => Parse(s);
    /// <summary>
    /// Fails for invalid text, so a <see cref="PackageVersion{TVersion}"/> of it is not valid.
    /// </summary>
    static bool IParsable<NuGetVersion>.TryParse([NotNullWhen(true)] string? s, IFormatProvider? provider, [MaybeNullWhen(false)] out NuGetVersion result)
    {
        result = TryParse(s);
        return result is not null;
    }

    private protected abstract NV.NuGetVersion? Parsed { get; }
}

/// <summary>
/// A version under SemVer 2.0 rules (dot-separated prerelease labels, build metadata).
/// </summary>
public sealed class SemVer2NuGetVersion : NuGetVersion
{
    private readonly NV.NuGetVersion version;

    internal SemVer2NuGetVersion(string originalString, NV.NuGetVersion version)
        : base(originalString)
    {
        this.version = version;
    }

    public override bool IsPrerelease => this.version.IsPrerelease;
    private protected override NV.NuGetVersion? Parsed => this.version;
}

/// <summary>
/// A version under the older rules: two to four numeric parts and at most one prerelease label, no build metadata.
/// </summary>
public sealed partial class LegacyNuGetVersion : NuGetVersion
{
    private readonly NV.NuGetVersion version;

    private LegacyNuGetVersion(string originalString, NV.NuGetVersion version)
        : base(originalString)
    {
        this.version = version;
    }

    public override bool IsPrerelease => this.version.IsPrerelease;
    private protected override NV.NuGetVersion? Parsed => this.version;

    internal static LegacyNuGetVersion? TryParseLegacy(string s)
    {
        if (!LegacyRegex().IsMatch(s))
            return null;

        return NV.NuGetVersion.TryParse(s, out var v) ? new LegacyNuGetVersion(s, v) : null;
    }

    [GeneratedRegex(@"^\d+(\.\d+){1,3}(-[0-9A-Za-z-]+)?$", RegexOptions.CultureInvariant)]
    private static partial Regex LegacyRegex();
}

/// <summary>
/// Text that is not a valid version; it keeps its text, is never prerelease, and sorts below valid versions.
/// </summary>
public sealed class InvalidNuGetVersion : NuGetVersion
{
    internal InvalidNuGetVersion(string originalString)
        : base(originalString)
    {
    }

    public override bool IsPrerelease => false;
    private protected override NV.NuGetVersion? Parsed => null;
}
