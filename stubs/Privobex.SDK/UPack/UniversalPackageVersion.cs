// Stand-in for the maker's SDK: Privobex.UPack.UniversalPackageVersion, a semantic version 2.0 (written from its callers in src/).
using System.Numerics;
using System.Text.RegularExpressions;

namespace Privobex.UPack;

/// <summary>A universal package version: major.minor.patch[-prerelease][+build], compared by semver 2.0 precedence.</summary>
public sealed partial class UniversalPackageVersion : IEquatable<UniversalPackageVersion>, IComparable<UniversalPackageVersion>, IComparable
{
    public UniversalPackageVersion(BigInteger major, BigInteger minor, BigInteger patch, string? prerelease = null, string? build = null)
    {
        this.Major = major;
        this.Minor = minor;
        this.Patch = patch;
        this.Prerelease = string.IsNullOrEmpty(prerelease) ? null : prerelease;
        this.Build = string.IsNullOrEmpty(build) ? null : build;
    }

    public BigInteger Major { get; }
    public BigInteger Minor { get; }
    public BigInteger Patch { get; }
    public string? Prerelease { get; }
    public string? Build { get; }

    public static UniversalPackageVersion Parse(string s) => TryParse(s) ?? throw new FormatException($"\"{s}\" is not a valid universal package version.");

    /// <summary>Returns null when the string is not a semantic version.</summary>
    public static UniversalPackageVersion? TryParse(string? s)
    {
        var m = VersionRegex().Match(s?.Trim() ?? string.Empty);
        if (!m.Success)
            return null;
        return new UniversalPackageVersion(BigInteger.Parse(m.Groups[1].ValueSpan), BigInteger.Parse(m.Groups[2].ValueSpan), BigInteger.Parse(m.Groups[3].ValueSpan), m.Groups[4].Value, m.Groups[5].Value);
    }

    public static bool Equals(UniversalPackageVersion? a, UniversalPackageVersion? b) => Compare(a, b) == 0;

    /// <summary>Semver precedence: build metadata is ignored, a prerelease sorts before its release.</summary>
    public static int Compare(UniversalPackageVersion? a, UniversalPackageVersion? b)
    {
        if (ReferenceEquals(a, b))
            return 0;
        if (a is null)
            return -1;
        if (b is null)
            return 1;

        int c = a.Major.CompareTo(b.Major);
        if (c == 0) c = a.Minor.CompareTo(b.Minor);
        if (c == 0) c = a.Patch.CompareTo(b.Patch);
        if (c != 0)
            return c;

        if (a.Prerelease == null || b.Prerelease == null)
            return (a.Prerelease == null ? 1 : 0) - (b.Prerelease == null ? 1 : 0);

        var x = a.Prerelease.Split('.');
        var y = b.Prerelease.Split('.');
        for (int i = 0; i < Math.Min(x.Length, y.Length); i++)
        {
            bool xn = BigInteger.TryParse(x[i], out var xi) && x[i].All(char.IsAsciiDigit);
            bool yn = BigInteger.TryParse(y[i], out var yi) && y[i].All(char.IsAsciiDigit);
            c = xn && yn ? xi.CompareTo(yi) : xn ? -1 : yn ? 1 : string.CompareOrdinal(x[i], y[i]);
            if (c != 0)
                return c;
        }

        return x.Length.CompareTo(y.Length);
    }

    public static bool operator ==(UniversalPackageVersion? a, UniversalPackageVersion? b) => Equals(a, b);
    public static bool operator !=(UniversalPackageVersion? a, UniversalPackageVersion? b) => !Equals(a, b);
    public static bool operator <(UniversalPackageVersion? a, UniversalPackageVersion? b) => Compare(a, b) < 0;
    public static bool operator >(UniversalPackageVersion? a, UniversalPackageVersion? b) => Compare(a, b) > 0;
    public static bool operator <=(UniversalPackageVersion? a, UniversalPackageVersion? b) => Compare(a, b) <= 0;
    public static bool operator >=(UniversalPackageVersion? a, UniversalPackageVersion? b) => Compare(a, b) >= 0;

    public bool Equals(UniversalPackageVersion? other) => Equals(this, other);
    public override bool Equals(object? obj) => Equals(this, obj as UniversalPackageVersion);
    public override int GetHashCode() => HashCode.Combine(this.Major, this.Minor, this.Patch, this.Prerelease);
    public int CompareTo(UniversalPackageVersion? other) => Compare(this, other);
    int IComparable.CompareTo(object? obj) => Compare(this, (UniversalPackageVersion?)obj);

    public override string ToString()
    {
        var s = $"{this.Major}.{this.Minor}.{this.Patch}";
        if (this.Prerelease != null)
            s += "-" + this.Prerelease;
        if (this.Build != null)
            s += "+" + this.Build;
        return s;
    }

    [GeneratedRegex(@"^(0|[1-9][0-9]*)\.(0|[1-9][0-9]*)\.(0|[1-9][0-9]*)(?:-((?:0|[1-9][0-9]*|[0-9]*[A-Za-z-][0-9A-Za-z-]*)(?:\.(?:0|[1-9][0-9]*|[0-9]*[A-Za-z-][0-9A-Za-z-]*))*))?(?:\+([0-9A-Za-z-]+(?:\.[0-9A-Za-z-]+)*))?$")]
    private static partial Regex VersionRegex();
}
