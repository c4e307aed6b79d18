/*
 * Immutable package-version identity: a PackageNameId plus a version string, an optional purl
 * qualifier and an optional record ID. It can be parsed from and written as
 * "pkg:type[/group]/name@version[?qualifier]", built from purls, table rows or browsable IDs, and
 * compared with database rows. EnsureDatabaseId resolves the name record before the version
 * record, because the version lookup is keyed by the name's ID. ToVersion picks the version class
 * that matches the package type, so callers can sort and range-check versions.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Domains;
using static Privobex.AlreFen.Data.DB;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Apk;
using Privobex.AlreFen.Feeds.Cran;
using Privobex.AlreFen.Feeds.Debian2;
using Privobex.AlreFen.Feeds.Maven;
using Privobex.AlreFen.Feeds.NuGet;
using Privobex.AlreFen.Feeds.Pypi;
using Privobex.AlreFen.Feeds.Rpm;
using Privobex.AlreFen.Feeds.RubyGems;
using Privobex.AlreFen.Feeds.Vsix;

namespace Privobex.AlreFen;

/// <summary>
/// Uniquely identifies a specific package version within feeds.
/// </summary>
public sealed class PackageVersionId : IEquatable<PackageVersionId>, IEquatable<IPackageVersionId>
{
    /// <summary>
    /// The name must be non-null and the version non-empty. The qualifier defaults to the empty
    /// PUrlQualifier.
    /// </summary>
    public PackageVersionId(PackageNameId name, string version, PUrlQualifier qualifier = default, int? id = null)
    {
        ArgumentNullException.ThrowIfNull(name);
        ArgumentException.ThrowIfNullOrEmpty(version);

        this.Name = name;
        this.Version = version;
        this.Qualifier = qualifier;
        this.Id = id;
    }
    public PackageVersionId(PackageNameId name, string version, string? qualifier, int? id = null)
        : this(name, version, new PUrlQualifier(qualifier), id)
    {
    }

    /// <summary>
    /// Equality operator, which uses <see cref="Equals(PackageVersionId, PackageVersionId)"/> for value-based comparison.
    /// </summary>
    public static bool operator ==(PackageVersionId? id1, PackageVersionId? id2) => Equals(id1, id2);
    /// <summary>
    /// Inequality operator, which uses <see cref="Equals(PackageVersionId, PackageVersionId)"/> for value-based comparison.
    /// </summary>
    public static bool operator !=(PackageVersionId? id1, PackageVersionId? id2) => !Equals(id1, id2);

    /// <summary>
    /// These overloads compare against row interfaces through Equals(PackageVersionId,
    /// IPackageVersionId). The reversed overloads swap their arguments, so either order gives the
    /// same result.
    /// </summary>
    public static bool operator ==(PackageVersionId? id1, IPackageVersionId? id2) => Equals(id1, id2);
    public static bool operator !=(PackageVersionId? id1, IPackageVersionId? id2) => !Equals(id1, id2);

    public static bool operator ==(IPackageVersionId? id1, PackageVersionId? id2) => Equals(id2, id1);
    public static bool operator !=(IPackageVersionId? id1, PackageVersionId? id2) => !Equals(id2, id1);

    /// <summary>
    /// The attribute tells the compiler that a non-null version ID always converts to a non-null
    /// name ID.
    /// </summary>
    [return: NotNullIfNotNull(nameof(id))]
    public static implicit operator PackageNameId?(PackageVersionId? id)
    {
        return id?.Name;
    }
    /// <summary>
    /// Gets the package name ID.
    /// </summary>
    public PackageNameId Name { get; }
    /// <summary>
    /// Gets the package version.
    /// </summary>
    public string Version { get; }
    /// <summary>
    /// Gets the package qualifier.
    /// </summary>
    public PUrlQualifier Qualifier { get; }
    /// <summary>
    /// Gets the corresponding record's ID.
    /// </summary>
    public int? Id { get; }


    /// <summary>
    /// The name ID is resolved first because its Id is an input to the version get-or-create call.
    /// The result carries both IDs, while this instance keeps its null Id. A missing version ID
    /// becomes 0 through GetValueOrDefault.
    /// </summary>
    public PackageVersionId EnsureDatabaseId(Context? db = null)
    {
        if (this.Id != null) 
            return this;

        var namid = this.Name.EnsureDatabaseId(db);
        var id = (db ?? Context.Default).PackageVersionIds_GetOrCreatePackageVersionId(namid.Id, this.Version, (string)this.Qualifier, YNIndicator.Yes).GetValueOrDefault();
        return new PackageVersionId(namid, this.Version, this.Qualifier, id);
    }
    /// <summary>
    /// This mirrors EnsureDatabaseId, except .Value throws when the version call returns no ID.
    /// </summary>
    public async ValueTask<PackageVersionId> EnsureDatabaseIdAsync(Context? db = null)
    {
        if (this.Id != null)
            return this;

        var namid = await this.Name.EnsureDatabaseIdAsync(db).ConfigureAwait(false);
        var id = (await (db ?? Context.Default).PackageVersionIds_GetOrCreatePackageVersionIdAsync(namid.Id, this.Version, (string)this.Qualifier, YNIndicator.Yes).ConfigureAwait(false)).Value;

        return new PackageVersionId(namid, this.Version, this.Qualifier, id);
    }

    /// <summary>
    /// Gets whether the package version IDs are equal, using a case-insensitive comparison.
    /// </summary>
    public static bool Equals(PackageVersionId? id1, PackageVersionId? id2)
    {
        if (ReferenceEquals(id1, id2))
            return true;

        if (id1 is null || id2 is null)
            return false;

        // The name comparison uses PackageNameId equality, so rpm names stay case-sensitive. The
        // version always compares ignoring case, so "1.0.0-RC1" equals "1.0.0-rc1".
        return id1.Name == id2.Name
            && string.Equals(id1.Version, id2.Version, StringComparison.OrdinalIgnoreCase)
            && id1.Qualifier == id2.Qualifier;
    }
    public static bool Equals(PackageVersionId? id, IPackageVersionId? row)
    {
        // Two nulls are equal, and exactly one null is unequal.
        if (id is null || row is null) 
            return id is null && row is null;

        // A matching record ID decides equality on its own. Otherwise every field is compared,
        // using the name's case rule for group and name and ignoring case for type, version and
        // the qualifier's text form.
        if (id.Id == row.PackageVersion_Id) 
            return true;

        var comparer = id.Name.CaseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
        return id.Name.Type.Equals(row.PackageType_Name, StringComparison.OrdinalIgnoreCase)
            && comparer.Equals(id.Name.Group, row.PackageGroup_Name)
            && comparer.Equals(id.Name.Name, row.Package_Name)
            && id.Version.Equals(row.Package_Version, StringComparison.OrdinalIgnoreCase)
            && string.Equals((string)id.Qualifier, row.Qualifier_Text, StringComparison.OrdinalIgnoreCase);
    }
    public bool Equals(PackageVersionId? other) => Equals(this, other);
    public bool Equals(IPackageVersionId? other) => Equals(this, other);
    /// <summary>
    /// Only PackageVersionId instances can be equal here. An IPackageVersionId row passed as object
    /// returns false, although the typed Equals overload would compare it.
    /// </summary>
    public override bool Equals(object? obj) 
    {
        return obj switch
        {
            PackageVersionId pvid => this.Equals(pvid),
            _ => false
        };
    }
    /// <summary>
    /// Name contributes its own case-aware hash, and the version hash ignores case, matching
    /// Equals.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(
            this.Name,
            StringComparer.OrdinalIgnoreCase.GetHashCode(this.Version),
            this.Qualifier
        );
    }
    public override string ToString()
    {
        if (this.Qualifier.IsEmpty)
            return $"{this.Name}@{Uri.EscapeDataString(this.Version)}";
        else
            return $"{this.Name}@{Uri.EscapeDataString(this.Version)}?{this.Qualifier}";
    }
    /// <summary>
    /// The record ID is dropped along with the qualifier, so a later EnsureDatabaseId looks up the
    /// unqualified version's record.
    /// </summary>
    public PackageVersionId WithoutQualifier()
    {
        if (this.Qualifier.IsEmpty)
            return this;

        return new PackageVersionId(this.Name, this.Version, qualifier: default(PUrlQualifier), id: null);
    }

    /// <summary>
    /// Reads the form that <see cref="ToString"/> writes: pkg:type[/group]/name@version[?qualifier].
    /// </summary>
    public static PackageVersionId Parse(string s) => TryParse(s, out var id) ? id : throw new FormatException("Invalid format for purl string.");
    public static bool TryParse(string? s, [NotNullWhen(true)] out PackageVersionId? id)
    {
        id = null;
        if (string.IsNullOrWhiteSpace(s))
            return false;

        var q = s.IndexOf('?');
        var at = s.LastIndexOf('@', q < 0 ? s.Length - 1 : q);
        if (at < 0 || !PackageNameId.TryParse(s[..at], out var name))
            return false;

        // The version is unescaped, so "1.0%2B1" becomes "1.0+1". A trailing "@" yields an empty
        // version and fails.
        var version = Uri.UnescapeDataString(q < 0 ? s[(at + 1)..] : s[(at + 1)..q]);
        if (version.Length == 0)
            return false;

        // The qualifier text after "?" is passed on without unescaping.
        id = new PackageVersionId(name, version, q < 0 ? null : s[(q + 1)..]);
        return true;
    }
    public static PackageVersionId FromPUrl(PUrl purl) => new(new PackageNameId(purl.PackageType, purl.PackageName, purl.PackageGroupName), purl.PackageVersion, purl.Qualifier);
    /// <summary>
    /// Both record IDs are carried over, so EnsureDatabaseId on the result returns it unchanged.
    /// </summary>
    public static PackageVersionId FromTable(IPackageVersionId info)
    {
        return new PackageVersionId(
            new PackageNameId(info.PackageType_Name, info.Package_Name, info.PackageGroup_Name, info.PackageName_Id),
            info.Package_Version,
            info.Qualifier_Text,
            info.PackageVersion_Id
        );
    }
    public static PackageVersionId FromBrowsable(string type, BrowsablePackageId info)
    {
        return new PackageVersionId(new PackageNameId(type, info.Name, info.Group), info.Version.ToString());
    }

    /// <summary>
    /// Type matching is exact and case-sensitive. npm, helm, terraform, cargo and upack all use
    /// SemanticVersion2, and any type not listed, "NuGet" included, returns null.
    /// </summary>
    public PackageVersion? ToVersion() => this.Name.Type switch
    {
        "nuget" => PackageVersion<NuGetVersion>.Parse(this.Version, null),
        "npm" or "helm" => PackageVersion<SemanticVersion2>.Parse(this.Version, null),
        "maven" => PackageVersion<MavenVersion>.Parse(this.Version, null),
        "gem" => PackageVersion<RubyGemVersion>.Parse(this.Version, null),
        "vsix" => PackageVersion<VsixVersion>.Parse(this.Version, null),
        "deb" => PackageVersion<Debian2Version>.Parse(this.Version, null),
        "conda" or "pypi" => PackageVersion<PypiVersion>.Parse(this.Version, null),
        "rpm" => PackageVersion<FullRpmVersion>.Parse(this.Version, null),
        "apk" => PackageVersion<ApkVersion>.Parse(this.Version, null),
        "cran" => PackageVersion<CranVersion>.Parse(this.Version, null),
        "terraform" => PackageVersion<SemanticVersion2>.Parse(this.Version, null),
        "cargo" => PackageVersion<SemanticVersion2>.Parse(this.Version, null),
        "composer" => PackageVersion<ComposerVersion>.Parse(this.Version, null),
        "upack" => PackageVersion<SemanticVersion2>.Parse(this.Version, null),
        _ => null,
    };
}
