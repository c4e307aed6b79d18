// Stand-in for the maker's SDK: Privobex.Extensibility.ExtensionVersion (written from its callers in src/).
using System.Numerics;

namespace Privobex.Extensibility;

/// <summary>
/// A semantic version of an extension package. A prerelease version sorts before its release;
/// prerelease labels compare ordinally.
/// </summary>
public sealed class ExtensionVersion(BigInteger major, BigInteger minor, BigInteger patch, string? prerelease, string? build) : IComparable<ExtensionVersion>
{
    public BigInteger Major { get; } = major;
    public BigInteger Minor { get; } = minor;
    public BigInteger Patch { get; } = patch;
    public string? Prerelease { get; } = string.IsNullOrEmpty(prerelease) ? null : prerelease;
    public string? Build { get; } = string.IsNullOrEmpty(build) ? null : build;

    public int CompareTo(ExtensionVersion? other)
    {
        if (other is null)
            return 1;
        int c = this.Major.CompareTo(other.Major);
        if (c == 0) c = this.Minor.CompareTo(other.Minor);
        if (c == 0) c = this.Patch.CompareTo(other.Patch);
        if (c == 0 && this.Prerelease != other.Prerelease)
            c = this.Prerelease == null ? 1 : other.Prerelease == null ? -1 : string.CompareOrdinal(this.Prerelease, other.Prerelease);
        return c;
    }

    public static bool operator <(ExtensionVersion? a, ExtensionVersion? b) => a is null ? b is not null : a.CompareTo(b) < 0;
    public static bool operator >(ExtensionVersion? a, ExtensionVersion? b) => b < a;

    public override string ToString() => $"{this.Major}.{this.Minor}.{this.Patch}" + (this.Prerelease != null ? "-" + this.Prerelease : "") + (this.Build != null ? "+" + this.Build : "");
}
