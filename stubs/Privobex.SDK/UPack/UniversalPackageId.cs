// Stand-in for the maker's SDK: Privobex.UPack.UniversalPackageId, UniversalPackageDependency and UniversalPackageVersionRange (written from their callers in src/).
namespace Privobex.UPack;

/// <summary>A universal package's group and name; written "group/name" (the group may itself hold slashes).</summary>
public sealed class UniversalPackageId : IEquatable<UniversalPackageId>
{
    public UniversalPackageId(string? group, string name)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);
        this.Group = string.IsNullOrEmpty(group) ? null : group.Trim('/');
        this.Name = name;
    }
    public string? Group { get; }
    public string Name { get; }

    /// <summary>Parses "name", "group/name" or "group:name" (the name follows the last separator).</summary>
    public static UniversalPackageId Parse(string s)
    {
        ArgumentException.ThrowIfNullOrEmpty(s);
        int i = s.LastIndexOfAny(['/', ':']);
        return i < 0 ? new UniversalPackageId(null, s) : new UniversalPackageId(s[..i], s[(i + 1)..]);
    }

    public bool Equals(UniversalPackageId? other) => other is not null && string.Equals(this.Group, other.Group, StringComparison.OrdinalIgnoreCase) && string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
    public override bool Equals(object? obj) => this.Equals(obj as UniversalPackageId);
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name);
    public override string ToString() => this.Group == null ? this.Name : this.Group + "/" + this.Name;
}

/// <summary>A dependency entry of upack.json: "group/name[:versionRange]".</summary>
public sealed class UniversalPackageDependency
{
    public UniversalPackageDependency(string? group, string name, UniversalPackageVersionRange versionRange)
    {
        this.Group = string.IsNullOrEmpty(group) ? null : group;
        this.Name = name;
        this.VersionRange = versionRange;
    }

    public string? Group { get; }
    public string Name { get; }
    public UniversalPackageVersionRange VersionRange { get; }

    public static UniversalPackageDependency Parse(string s)
    {
        ArgumentException.ThrowIfNullOrEmpty(s);
        int colon = s.IndexOf(':');
        var id = UniversalPackageId.Parse(colon < 0 ? s : s[..colon]);
        return new UniversalPackageDependency(id.Group, id.Name, UniversalPackageVersionRange.Parse(colon < 0 ? null : s[(colon + 1)..]));
    }

    public override string ToString() => new UniversalPackageId(this.Group, this.Name) + (this.VersionRange.IsAny ? string.Empty : ":" + this.VersionRange);
}

/// <summary>A version range: "*" (any), a single version (exactly it), or an interval such as "[1.0.0,2.0.0)".</summary>
public sealed class UniversalPackageVersionRange
{
    public static readonly UniversalPackageVersionRange Any = new(null, false, null, false);

    public UniversalPackageVersionRange(UniversalPackageVersion? lowerBound, bool lowerExclusive, UniversalPackageVersion? upperBound, bool upperExclusive)
    {
        this.LowerBound = lowerBound;
        this.LowerExclusive = lowerExclusive;
        this.UpperBound = upperBound;
        this.UpperExclusive = upperExclusive;
    }

    public UniversalPackageVersion? LowerBound { get; }
    public bool LowerExclusive { get; }
    public UniversalPackageVersion? UpperBound { get; }
    public bool UpperExclusive { get; }
    public bool IsAny => this.LowerBound is null && this.UpperBound is null;

    public static UniversalPackageVersionRange Parse(string? s)
    {
        s = s?.Trim();
        if (string.IsNullOrEmpty(s) || s == "*")
            return Any;

        if (s[0] is '[' or '(' && s[^1] is ']' or ')')
        {
            var parts = s[1..^1].Split(',');
            if (parts.Length == 1)
            {
                var v = UniversalPackageVersion.Parse(parts[0]);
                return new UniversalPackageVersionRange(v, false, v, false);
            }
            if (parts.Length != 2)
                throw new FormatException($"Invalid version range: {s}");

            var lower = string.IsNullOrWhiteSpace(parts[0]) ? null : UniversalPackageVersion.Parse(parts[0]);
            var upper = string.IsNullOrWhiteSpace(parts[1]) ? null : UniversalPackageVersion.Parse(parts[1]);
            return new UniversalPackageVersionRange(lower, s[0] == '(', upper, s[^1] == ')');
        }

        var exact = UniversalPackageVersion.Parse(s);
        return new UniversalPackageVersionRange(exact, false, exact, false);
    }

    public override string ToString()
    {
        if (this.IsAny)
            return "*";
        if (this.LowerBound == this.UpperBound && !this.LowerExclusive && !this.UpperExclusive)
            return this.LowerBound!.ToString();
        return (this.LowerExclusive ? "(" : "[") + this.LowerBound + "," + this.UpperBound + (this.UpperExclusive ? ")" : "]");
    }
}
