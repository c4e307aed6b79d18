/*
 * Wraps a V2 package so that the latest-version flags can come either from query-supplied
 * delegates or from the flags stored with the feed data. The computed values also replace the
 * stored ones wherever properties are looked up by name or enumerated. Because the base class
 * reads its properties through the virtual TryGetProperty, the override here governs every by-name
 * lookup, including the Id and Version reads made while the base constructor runs.
 */
namespace Privobex.AlreFen.Feeds.NuGet.V2;

#nullable enable

public class AlreFenFeedPackageV2 : NuGetPackageV2
{
    public AlreFenFeedPackageV2(IEnumerable<NuGetPackagePropertyInfo> properties) : base(properties) { }

    /// <summary>
    /// Reads the stored flag through base.TryGetProperty, bypassing the override. The override
    /// would return IsLatestVersion, which falls back to this property and would loop forever when
    /// no delegate is set. A missing or non-bool stored value yields false.
    /// </summary>
    public bool IsLatestVersionInFeed => base.TryGetProperty("IsLatestVersion") is { } p ? (p.PropertyValue as bool?) == true : false;
    public bool IsAbsoluteLatestVersionInFeed => base.TryGetProperty("IsAbsoluteLatestVersion") is { } p ? (p.PropertyValue as bool?) == true : false;
    /// <summary>
    /// A delegate assigned after construction takes precedence over the stored feed flag; a null
    /// delegate falls back to the stored value.
    /// </summary>
    public bool IsLatestVersion => this.QueryIsLatestVersion == null ? this.IsLatestVersionInFeed : this.QueryIsLatestVersion.Invoke(this);
    public bool IsAbsoluteLatestVersion => this.QueryIsAbsoluteLatestVersion == null ? this.IsAbsoluteLatestVersionInFeed : this.QueryIsAbsoluteLatestVersion.Invoke(this);
    public string NormalizedVersion => this.Version.ToNormalizedUniqueString();

    /// <summary>
    /// Left null unless code in this assembly assigns it, so by default the stored feed flags
    /// decide both latest-version properties.
    /// </summary>
    internal Func<AlreFenFeedPackageV2, bool>? QueryIsLatestVersion { get; set; }
    internal Func<AlreFenFeedPackageV2, bool>? QueryIsAbsoluteLatestVersion { get; set; }

    public override NuGetPackagePropertyInfo? TryGetProperty(string propertyName)
    {
        return propertyName switch
        {
            nameof(this.IsLatestVersion) => new NuGetPackagePropertyInfo(propertyName, this.IsLatestVersion),
            nameof(this.IsAbsoluteLatestVersion) => new NuGetPackagePropertyInfo(propertyName, this.IsAbsoluteLatestVersion),
            nameof(this.NormalizedVersion) => new NuGetPackagePropertyInfo(propertyName, this.NormalizedVersion),
            _ => base.TryGetProperty(propertyName)
        };
    }
    public override IEnumerable<NuGetPackagePropertyInfo> GetAllProperties()
    {
        // Only names already present in the stored set are swapped for computed values. For
        // example, NormalizedVersion appears in the enumeration only if the feed data stored it,
        // even though TryGetProperty always answers for it.
        foreach (var property in base.GetAllProperties())
        {
            yield return property.PropertyName switch
            {
                nameof(IsLatestVersion) => new NuGetPackagePropertyInfo(nameof(this.IsLatestVersion), this.IsLatestVersion),
                nameof(IsAbsoluteLatestVersion) => new NuGetPackagePropertyInfo(nameof(this.IsAbsoluteLatestVersion), this.IsAbsoluteLatestVersion),
                nameof(NormalizedVersion) => new NuGetPackagePropertyInfo(nameof(this.NormalizedVersion), this.NormalizedVersion),
                _ => property
            };
        }
    }
}
#nullable disable
