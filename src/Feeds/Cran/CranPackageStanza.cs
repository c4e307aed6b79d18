/*
 * Holds one index entry's name, version and raw control bytes, and orders and compares entries by
 * name ignoring case and then by version, while Control plays no part in ordering, equality or
 * hashing.
 */
namespace Privobex.AlreFen.Feeds.Cran;

/// <summary>
/// Represents the data of a single PACKAGES entry.
/// </summary>
public sealed class CranPackageStanza(string name, PackageVersion<CranVersion> version, ReadOnlyMemory<byte> control) : IEquatable<CranPackageStanza>, IComparable<CranPackageStanza>
{
    public string Name { get; } = name;
    public PackageVersion<CranVersion> Version { get; } = version;
    public ReadOnlyMemory<byte> Control { get; } = control;
    /// <summary>
    /// A null other compares as smaller, so nulls sort first.
    /// </summary>
    public int CompareTo(CranPackageStanza other)
    {
        if (other == null)
            return 1;

        var comparison = string.Compare(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
        if (comparison != 0)
            return comparison;

        return this.Version.CompareTo(other.Version);
    }

    public bool Equals(CranPackageStanza other)
    {
        if (string.Equals(this.Name, other?.Name, StringComparison.OrdinalIgnoreCase))
            return this.Version.Equals(other?.Version);

        return false;
    }

    public override bool Equals(object obj) => this.Equals(obj as CranPackageStanza);

    /// <summary>
    /// The case-insensitive name hash keeps hashing consistent with Equals, so "Matrix" and
    /// "matrix" at the same version match.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name), this.Version);

    public override string ToString() => $"{this.Name} {this.Version}";
}
