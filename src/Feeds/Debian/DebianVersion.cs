/*
 * Wraps a Debian2Version so that the legacy Debian feed type has its own version type. Parsing,
 * comparison, hashing and text all pass through to the wrapped value, so the two types agree on
 * order and validity.
 */
using System.Diagnostics.CodeAnalysis;
using Privobex.AlreFen.Feeds.Debian2;

namespace Privobex.AlreFen.Feeds.Debian;

/// <summary>
/// A Debian package version of the legacy Debian feed type; parsing and ordering are dpkg's, shared with <see cref="Debian2Version"/>.
/// </summary>
public sealed class DebianVersion : IEquatable<DebianVersion>, IComparable<DebianVersion>, IPackageVersion<DebianVersion>, IParsable<DebianVersion>
{
    private readonly Debian2Version version;

    private DebianVersion(Debian2Version version) => this.version = version;

    /// <summary>
    /// The operators go through Compare, which accepts nulls: two nulls are equal, and null sorts
    /// below any version, e.g. null &lt; v is true.
    /// </summary>
    public static bool operator ==(DebianVersion? a, DebianVersion? b) => Compare(a, b) == 0;
    public static bool operator !=(DebianVersion? a, DebianVersion? b) => Compare(a, b) != 0;
    public static bool operator <(DebianVersion? a, DebianVersion? b) => Compare(a, b) < 0;
    public static bool operator >(DebianVersion? a, DebianVersion? b) => Compare(a, b) > 0;
    public static bool operator <=(DebianVersion? a, DebianVersion? b) => Compare(a, b) <= 0;
    public static bool operator >=(DebianVersion? a, DebianVersion? b) => Compare(a, b) >= 0;

    public string OriginalString => this.version.OriginalString;
    /// <summary>
    /// This is an explicit implementation, visible only through IPackageVersion. The wrapped value
    /// counts an upstream version containing '~' as a prerelease.
    /// </summary>
    bool IPackageVersion.IsPrerelease => ((IPackageVersion)this.version).IsPrerelease;

    public static DebianVersion Parse(string s) => new(Debian2Version.Parse(s));
    public static bool TryParse([NotNullWhen(true)] string? s, [MaybeNullWhen(false)] out DebianVersion result)
    {
        result = Debian2Version.TryParse(s, out var v) ? new DebianVersion(v) : null;
        return result is not null;
    }

    public static int Compare(DebianVersion? a, DebianVersion? b) => Debian2Version.Compare(a?.version, b?.version);

    public int CompareTo(DebianVersion? other) => Compare(this, other);
    public bool Equals(DebianVersion? other) => Compare(this, other) == 0;
    public override bool Equals(object? obj) => obj is DebianVersion v && this.Equals(v);
    public override int GetHashCode() => this.version.GetHashCode();
    public override string ToString() => this.version.ToString();

    /// <summary>
    /// The normalized string is the original text given to Parse, untrimmed, not rebuilt from its
    /// parts.
    /// </summary>
    string IPackageVersion.ToNormalizedUniqueString() => this.OriginalString;
    /// <summary>
    /// The format provider is ignored.
    /// </summary>
    static DebianVersion IParsable<DebianVersion>.Parse(string s, IFormatProvider? provider) => Parse(s);
    static bool IParsable<DebianVersion>.TryParse([NotNullWhen(true)] string? s, IFormatProvider? provider, [MaybeNullWhen(false)] out DebianVersion result) => TryParse(s, out result);
}
