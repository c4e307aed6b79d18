/*
 * Wraps System.Version as a VSIX package version with parsing, equality and ordering. The instance
 * methods and operators all go through the static Compare and Equals, which handle nulls. It never
 * reports prerelease, and its normalized string is the string form of the wrapped Version.
 */
using System.Diagnostics.CodeAnalysis;

namespace Privobex.AlreFen.Feeds.Vsix;

#pragma warning disable RS0030 // Do not use banned APIs
public sealed class VsixVersion(System.Version v) : IEquatable<VsixVersion>, IComparable<VsixVersion>, IPackageVersion<VsixVersion>, IParsable<VsixVersion>
{
    /// <summary>
    /// Passing a null Version to the primary constructor throws ArgumentNullException.
    /// </summary>
    private readonly Version v = v ?? throw new ArgumentNullException(nameof(v));

    public int Major => this.v.Major;
    public int Minor => this.v.Minor;
    public int Build => this.v.Build;
    public int Revision => this.v.Revision;

    bool IPackageVersion.IsPrerelease => false;

    /// <summary>
    /// Negative major or minor throws. A negative build gives a two-part version, e.g. (1, 2, -1,
    /// 5) gives "1.2". A negative revision gives three parts, e.g. (1, 2, 3, -1) gives "1.2.3".
    /// </summary>
    public static VsixVersion Create(int major, int minor, int build, int revision)
    {
        if (major < 0 || minor < 0)
            throw new ArgumentException("Invalid version number.");

        if (build < 0)
            return new VsixVersion(new Version(major, minor));
        else if (revision < 0)
            return new VsixVersion(new Version(major, minor, build));
        else
            return new VsixVersion(new Version(major, minor, build, revision));
    }

    /// <summary>
    /// Delegates to Version.Parse, which throws on null or malformed input.
    /// </summary>
    public static VsixVersion Parse(string s) => new(Version.Parse(s));

    public static bool TryParse([NotNullWhen(true)] string? s, [MaybeNullWhen(false)] out VsixVersion value)
    {
        if (Version.TryParse(s, out var version))
        {
            value = new VsixVersion(version);
            return true;
        }
        else
        {
            value = null;
            return false;
        }
    }

    /// <summary>
    /// Two nulls compare equal, and null sorts before any instance. Otherwise Version.CompareTo
    /// decides, and it treats an undefined component as -1, so "1.2" sorts before "1.2.0".
    /// </summary>
    public static int Compare(VsixVersion? v1, VsixVersion? v2)
    {
        if (object.ReferenceEquals(v1, v2))
            return 0;

        if (v1 is null)
            return -1;

        if (v2 is null)
            return 1;

        return v1.v.CompareTo(v2.v);
    }
    public static bool Equals(VsixVersion? v1, VsixVersion? v2)
    {
        if (object.ReferenceEquals(v1, v2))
            return true;

        if (v1 is null || v2 is null)
            return false;

        // Equality follows Version, so "1.2" and "1.2.0" are not equal.
        return v1.v.Equals(v2.v);
    }

    public bool Equals(VsixVersion? other) => Equals(this, other);
    public override bool Equals(object? obj) => this.Equals(obj as VsixVersion);
    /// <summary>
    /// The hash agrees with Equals because both use the wrapped Version.
    /// </summary>
    public override int GetHashCode() => this.v.GetHashCode();
    public override string ToString() => this.v.ToString();
    public int CompareTo(VsixVersion? other) => Compare(this, other);
    string IPackageVersion.ToNormalizedUniqueString() => this.ToString();

    /// <summary>
    /// The format provider is ignored.
    /// </summary>
    static VsixVersion IParsable<VsixVersion>.Parse(string s, IFormatProvider? provider) => Parse(s);
    static bool IParsable<VsixVersion>.TryParse([NotNullWhen(true)] string? s, IFormatProvider? provider, [MaybeNullWhen(false)] out VsixVersion result) => TryParse(s, out result);

    public static bool operator ==(VsixVersion? v1, VsixVersion? v2) => Equals(v1, v2);
    public static bool operator !=(VsixVersion? v1, VsixVersion? v2) => !Equals(v1, v2);
    public static bool operator <(VsixVersion? v1, VsixVersion? v2) => Compare(v1, v2) < 0;
    public static bool operator >(VsixVersion? v1, VsixVersion? v2) => Compare(v1, v2) > 0;
    public static bool operator <=(VsixVersion? v1, VsixVersion? v2) => Compare(v1, v2) <= 0;
    public static bool operator >=(VsixVersion? v1, VsixVersion? v2) => Compare(v1, v2) >= 0;
}
#pragma warning restore RS0030 // Do not use banned APIs
