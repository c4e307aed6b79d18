/*
 * Immutable package identity made of a type, an optional group and a name, convertible to and from
 * a "pkg:type[/group]/name" string. Equality and hashing ignore case for the type, and also for
 * name and group unless the type is "rpm". The optional database ID plays no part in equality.
 * EnsureDatabaseId returns a copy that carries the record ID, so a caller can resolve it once and
 * reuse the result.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Privobex.Data;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Domains;
using static Privobex.AlreFen.Data.DB;
using Privobex.AlreFen.Feeds;

namespace Privobex.AlreFen;

/// <summary>
/// Uniquely identifies a specific package name within feeds.
/// </summary>
public sealed partial class PackageNameId : IEquatable<PackageNameId>
{
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="type">Package type.</param>
    /// <param name="name">Package name.</param>
    /// <param name="group">Optional package group/scope/namespace.</param>
    /// <param name="id">Corresponding record's ID if known.</param>
    public PackageNameId(FeedType type, string name, string? group = null, int? id = null)
        : this((FeedType?)type, Privobex.AlreFen.Data.Domains.FeedTypes.ToPUrlPackageType(type), name, group, id)
    {
    }
    /// <summary>
    /// The FeedType is derived from the type string through the Domains.FeedTypes conversions, so a
    /// string type and a FeedType end up in the same shape.
    /// </summary>
    public PackageNameId(string type, string name, string? group = null, int? id = null)
        : this(Privobex.AlreFen.Data.Domains.FeedTypes.ToFeedType(Privobex.AlreFen.Data.Domains.FeedTypes.FromPUrlPackageType(type)), type, name, group, id)
    {
    }
    /// <summary>
    /// Every other constructor funnels here. Type and name must be non-empty, otherwise
    /// ArgumentNullException is thrown even when the value is "" rather than null.
    /// </summary>
    public PackageNameId(FeedType? feedType, string type, string name, string? group = null, int? id = null)
    {
        if (string.IsNullOrEmpty(type))
            throw new ArgumentNullException(nameof(type));
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));

        this.Id = id;
        this.Type = type;
        this.FeedType = feedType;
        this.Name = name;
        this.Group = AH.NullIf(group, string.Empty);
        // Only the "rpm" type, in any casing, makes name and group comparisons case-sensitive.
        // Equals and GetHashCode both read this flag.
        this.CaseSensitive = type.Equals("rpm", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Equality operator, which uses <see cref="Equals(PackageNameId, PackageNameId)"/> for value-based comparison.
    /// </summary>
    public static bool operator ==(PackageNameId? id1, PackageNameId? id2)
    {
        return Equals(id1, id2);
    }
    /// <summary>
    /// Inequality operator, which uses <see cref="Equals(PackageNameId, PackageNameId)"/> for value-based comparison.
    /// </summary>
    public static bool operator !=(PackageNameId? id1, PackageNameId? id2)
    {
        return !Equals(id1, id2);
    }

    /// <summary>
    /// Gets AlreFen feed type.
    /// </summary>
    public FeedType? FeedType { get; }
    /// <summary>
    /// Gets package type.
    /// </summary>
    public string Type { get; }
    /// <summary>
    /// Gets package name.
    /// </summary>
    public string Name { get; }
    /// <summary>
    /// Gets package group/scope/namespace.
    /// </summary>
    public string? Group { get; }
    /// <summary>
    /// Gets whether or not the package's name is case sensitive.
    /// </summary>
    public bool CaseSensitive { get; }
    /// <summary>
    /// Gets the corresponding record's ID.
    /// </summary>
    public int? Id { get; }

    /// <summary>
    /// The row's record ID is not copied, so the result has a null Id.
    /// </summary>
    public static PackageNameId FromTable(IPackageNameId row)
    {
        ArgumentNullException.ThrowIfNull(row);

        return new PackageNameId(
            type: row.PackageType_Name,
            name: row.Package_Name,
            group: row.PackageGroup_Name
        );
    }

    /// <summary>
    /// Existing IDs short-circuit. Otherwise the get-or-create call is made on db or on
    /// Context.Default, and a new instance is returned while this one is left unchanged. If that
    /// call yields no value, GetValueOrDefault stores 0 as the Id.
    /// </summary>
    public PackageNameId EnsureDatabaseId(Context? db = null)
    {
        if (this.Id != null) 
            return this;

        var id = (db ?? Context.Default).PackageNameIds_GetOrCreatePackageNameId(this.Type, this.Group, this.Name, YNIndicator.Yes).GetValueOrDefault();

        return new PackageNameId(this.FeedType, this.Type, this.Name, this.Group, id);
    }
    /// <summary>
    /// Same flow as EnsureDatabaseId. Here .Value throws InvalidOperationException when the call
    /// returns no ID, instead of falling back to 0.
    /// </summary>
    public async ValueTask<PackageNameId> EnsureDatabaseIdAsync(Context? db = null)
    {
        if (this.Id != null)
            return this;

        int id = (await (db ?? Context.Default).PackageNameIds_GetOrCreatePackageNameIdAsync(this.Type, this.Group, this.Name, YNIndicator.Yes).ConfigureAwait(false)).Value;

        return new PackageNameId(this.FeedType, this.Type, this.Name, this.Group, id);
    }

    /// <summary>
    /// Gets whether the package IDs are equal, using a case-insensitive comparison.
    /// </summary>
    public static bool Equals(PackageNameId? id1, PackageNameId? id2)
    {
        if (ReferenceEquals(id1, id2)) 
            return true;

        if (id1 is null || id2 is null) 
            return false;

        // Type always compares ignoring case. Two IDs whose types match therefore share the same
        // CaseSensitive flag, so reading id1's flag below is symmetric.
        if (!string.Equals(id1.Type, id2.Type, StringComparison.OrdinalIgnoreCase)) 
            return false;

        if (!string.Equals(id1.Name, id2.Name, id1.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase)) 
            return false;

        return string.Equals(id1.Group, id2.Group, id1.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
    }
    public bool Equals(PackageNameId other) => Equals(this, other);
    public override bool Equals([NotNullWhen(true)] object? obj) => obj is PackageNameId id && Equals(this, id);

    /// <summary>
    /// The hash uses the same comparers as Equals, so IDs that are equal, such as "Foo" and "foo"
    /// for npm, get the same hash. A null group hashes like "".
    /// </summary>
    public override int GetHashCode()
    {
        var pkgComparer = this.CaseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
        return HashCode.Combine(
            StringComparer.OrdinalIgnoreCase.GetHashCode(this.Type ?? string.Empty),
            pkgComparer.GetHashCode(this.Name ?? string.Empty),
            pkgComparer.GetHashCode(this.Group ?? string.Empty)
        );
    }
    /// <summary>
    /// Each part is percent-escaped. A "/" inside a group becomes %2F, which keeps the last real
    /// "/" as the group/name separator when TryParse reads the string back.
    /// </summary>
    public override string ToString()
    {
        if (string.IsNullOrEmpty(this.Group))
            return $"pkg:{this.Type}/{Uri.EscapeDataString(this.Name)}";
        else
            return $"pkg:{this.Type}/{Uri.EscapeDataString(this.Group)}/{Uri.EscapeDataString(this.Name)}";
    }

    public static PackageNameId Parse(string s)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(s);

        if (!TryParse(s, out var namid))
            throw new FormatException("Invalid format for purl string.");

        return namid;
    }
    public static bool TryParse(string s, [NotNullWhen(true)] out PackageNameId? namid)
    {
        namid = null;
        if (string.IsNullOrWhiteSpace(s))
            return false;

        var match = PackageNameRegex().Match(s);
        if (!match.Success)
            return false;

        var type = match.Groups[1].Value;
        // Leading and trailing slashes are trimmed. For "pkg:maven/org.example/lib/" the path
        // becomes "org.example/lib", the split falls at index 11, the group is "org.example" and
        // the name is "lib".
        var pathAndQuery = match.Groups[2].ValueSpan.Trim('/');
        var pathSplit = pathAndQuery.LastIndexOf('/');

        string? group;
        string name;
        // The check is > 0, not >= 0, but a leading "/" has already been trimmed, so a split at
        // index 0 cannot happen here.
        if (pathSplit > 0)
        {
            group = Uri.UnescapeDataString(pathAndQuery[..pathSplit].ToString());
            name = Uri.UnescapeDataString(pathAndQuery[(pathSplit + 1)..].ToString());
        }
        else
        {
            // Without a group only the name is unescaped.
            group = null;
            name = Uri.UnescapeDataString(pathAndQuery.ToString());
        }

        namid = new PackageNameId(type, name, group);
        return true;
    }

    /// <summary>
    /// Returns a user-readable name, e.g. Group/Name or Group.Name.
    /// </summary>
    public string ToReadableName()
    {
        // The switch matches type case-sensitively. Maven joins with ":", deb shows the name only,
        // and every other type, including "MAVEN", joins with "/".
        return Type switch
        {
            "maven" => string.IsNullOrWhiteSpace(this.Group) ? this.Name : this.Group + ":" + this.Name,
            "deb" => this.Name,
            _ => string.IsNullOrWhiteSpace(this.Group) ? this.Name : this.Group + "/" + this.Name
        };
    }

    [GeneratedRegex("^pkg:(?<1>[^/]+)/(?<2>.+)", RegexOptions.ExplicitCapture | RegexOptions.Compiled)]
    private static partial Regex PackageNameRegex();
}
