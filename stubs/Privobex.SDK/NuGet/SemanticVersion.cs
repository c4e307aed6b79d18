// Stand-in for the maker's SDK: Privobex.NuGet.SemanticVersion, NuGetVersionRange and FrameworkIdentifier (written from their callers in
// src/); parsing, ordering, ranges and framework compatibility are handed on to the served NuGet.Versioning and NuGet.Frameworks packages.
using NuGet.Frameworks;
using NuGet.Versioning;

namespace Privobex.NuGet;

/// <summary>
/// A NuGet package version (up to four numeric parts, an optional prerelease label and build metadata), ordered by NuGet's rules.
/// ToString gives the normalized form; OriginalString the text it was parsed from.
/// </summary>
public sealed class SemanticVersion : IEquatable<SemanticVersion>, IComparable<SemanticVersion>, IComparable
{
    internal SemanticVersion(NuGetVersion version) => this.Value = version ?? throw new ArgumentNullException(nameof(version));

    internal NuGetVersion Value { get; }

    /// <summary>The prerelease label without its leading dash; empty for a release version.</summary>
    public string SpecialVersion => this.Value.Release ?? string.Empty;
    public string OriginalString => this.Value.OriginalVersion ?? this.Value.ToNormalizedString();

    public static SemanticVersion Parse(string version) => new(NuGetVersion.Parse(version));

    public static int Compare(SemanticVersion? a, SemanticVersion? b) => VersionComparer.Default.Compare(a?.Value, b?.Value);

    public static bool operator ==(SemanticVersion? a, SemanticVersion? b) => Compare(a, b) == 0;
    public static bool operator !=(SemanticVersion? a, SemanticVersion? b) => Compare(a, b) != 0;
    public static bool operator <(SemanticVersion? a, SemanticVersion? b) => Compare(a, b) < 0;
    public static bool operator >(SemanticVersion? a, SemanticVersion? b) => Compare(a, b) > 0;
    public static bool operator <=(SemanticVersion? a, SemanticVersion? b) => Compare(a, b) <= 0;
    public static bool operator >=(SemanticVersion? a, SemanticVersion? b) => Compare(a, b) >= 0;

    public bool Equals(SemanticVersion? other) => Compare(this, other) == 0;
    public override bool Equals(object? obj) => obj is SemanticVersion v && this.Equals(v);
    public override int GetHashCode() => VersionComparer.Default.GetHashCode(this.Value);
    public int CompareTo(SemanticVersion? other) => Compare(this, other);
    int IComparable.CompareTo(object? obj) => Compare(this, (SemanticVersion?)obj);
    public override string ToString() => this.Value.ToNormalizedString();
}

/// <summary>A NuGet version range such as "1.0", "[1.0,2.0)" or "(,3.0]".</summary>
public sealed class NuGetVersionRange
{
    private readonly VersionRange range;

    public NuGetVersionRange(string range) => this.range = VersionRange.Parse(range);

    public bool ContainsVersion(SemanticVersion version) => version is not null && this.range.Satisfies(version.Value);

    public override string ToString() => this.range.ToNormalizedString();
}

/// <summary>A target framework ("net45", ".NETFramework,Version=v4.5", "netstandard2.0", ...).</summary>
public sealed class FrameworkIdentifier : IEquatable<FrameworkIdentifier>
{
    private static readonly FrameworkReducer Reducer = new();

    private FrameworkIdentifier(NuGetFramework framework) => this.Framework = framework;

    internal NuGetFramework Framework { get; }

    /// <summary>Returns null when the text names no known framework.</summary>
    public static FrameworkIdentifier? TryParse(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return null;

        NuGetFramework framework;
        try
        {
            framework = NuGetFramework.Parse(name.Trim());
        }
        catch (ArgumentException)
        {
            return null;
        }

        return framework.IsUnsupported ? null : new FrameworkIdentifier(framework);
    }

    /// <summary>
    /// Of the given frameworks (those a package was built for), returns the one a project targeting this framework
    /// would reference, or null when none of them is compatible.
    /// </summary>
    public FrameworkIdentifier? GetBestIdentifierWhichCanBeReferenced(IEnumerable<FrameworkIdentifier> candidates)
    {
        ArgumentNullException.ThrowIfNull(candidates);
        var list = candidates.Where(c => c is not null).ToList();
        var nearest = Reducer.GetNearest(this.Framework, list.Select(c => c.Framework));
        return nearest is null ? null : list.First(c => c.Framework.Equals(nearest));
    }

    public bool Equals(FrameworkIdentifier? other) => other is not null && this.Framework.Equals(other.Framework);
    public override bool Equals(object? obj) => this.Equals(obj as FrameworkIdentifier);
    public override int GetHashCode() => this.Framework.GetHashCode();
    public override string ToString() => this.Framework.GetShortFolderName();
}
