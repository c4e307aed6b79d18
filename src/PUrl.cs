namespace Privobex.AlreFen;

/// <summary>
/// A package URL given as its parts (pkg:type[/group]/name@version[?qualifier]). It reads and writes the
/// same text as <see cref="PackageVersionId"/>, which is the form the feeds work with
/// (<see cref="PackageVersionId.FromPUrl(PUrl)"/>). Written from its callers in src/.
/// </summary>
public sealed class PUrl
{
    public PUrl(string packageType, string packageName, string packageVersion, string? packageGroupName = null, PUrlQualifier qualifier = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(packageType);
        ArgumentException.ThrowIfNullOrEmpty(packageName);
        ArgumentException.ThrowIfNullOrEmpty(packageVersion);

        this.PackageType = packageType;
        this.PackageName = packageName;
        this.PackageVersion = packageVersion;
        this.PackageGroupName = string.IsNullOrEmpty(packageGroupName) ? null : packageGroupName;
        this.Qualifier = qualifier;
    }

    public string PackageType { get; }
    public string? PackageGroupName { get; }
    public string PackageName { get; }
    public string PackageVersion { get; }
    public PUrlQualifier Qualifier { get; }
    /// <summary>
    /// Group/Name, or only Name when there is no group.
    /// </summary>
    public string GroupAndName => this.PackageGroupName is null ? this.PackageName : this.PackageGroupName + "/" + this.PackageName;

    public static PUrl Parse(string s)
    {
        var id = PackageVersionId.Parse(s);
        return new PUrl(id.Name.Type, id.Name.Name, id.Version, id.Name.Group, id.Qualifier);
    }

    public override string ToString() => new PackageVersionId(new PackageNameId(this.PackageType, this.PackageName, this.PackageGroupName), this.PackageVersion, this.Qualifier).ToString();
}
