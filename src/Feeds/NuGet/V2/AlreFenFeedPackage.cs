using System;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.AlreFen.Feeds.NuGet.V2;

/// <summary>
/// A NuGet package whose latest-version flags can be recomputed by delegates instead of taken from
/// the feed, and which reports those computed values through its property lookups.
/// </summary>
public class AlreFenFeedPackage : NuGetPackage, IFilterablePackage
{
    public AlreFenFeedPackage(NuGetPackage basePackage) : base(basePackage.GetAllProperties())
    {
    }
    public AlreFenFeedPackage(IEnumerable<NuGetPackagePropertyInfo> properties) : base(properties)
    {
    }

    /// <summary>
    /// Calls base.TryGetProperty rather than the override below; the override answers this name
    /// through IsLatestVersion, which falls back here, so going through it would recurse without
    /// end. A missing or non-bool value gives false.
    /// </summary>
    public bool IsLatestVersionInFeed => base.TryGetProperty("IsLatestVersion")?.PropertyValue as bool? ?? false;
    public bool IsAbsoluteLatestVersionInFeed => base.TryGetProperty("IsAbsoluteLatestVersion")?.PropertyValue as bool? ?? false;
    /// <summary>
    /// A set delegate replaces the feed's flag entirely; only when it is null is the stored feed
    /// value used.
    /// </summary>
    public bool IsLatestVersion => this.QueryIsLatestVersion?.Invoke(this) ?? this.IsLatestVersionInFeed;
    public bool IsAbsoluteLatestVersion => this.QueryIsAbsoluteLatestVersion?.Invoke(this) ?? this.IsAbsoluteLatestVersionInFeed;
    public string NormalizedVersion => this.Version.ToString();
    string IFilterablePackage.Name => this.Id;
    public PackageFilterStatus FilterStatus { get; set; }
    internal Func<AlreFenFeedPackage, bool> QueryIsLatestVersion { get; set; }
    internal Func<AlreFenFeedPackage, bool> QueryIsAbsoluteLatestVersion { get; set; }

    /// <summary>
    /// Answers these three names from the computed members even when the underlying properties lack
    /// them; any other name passes through unchanged.
    /// </summary>
    public override NuGetPackagePropertyInfo? TryGetProperty(string propertyName)
    {
        if (propertyName == "IsLatestVersion")
            return new NuGetPackagePropertyInfo(propertyName, this.IsLatestVersion);
        else if (propertyName == "IsAbsoluteLatestVersion")
            return new NuGetPackagePropertyInfo(propertyName, this.IsAbsoluteLatestVersion);
        else if (propertyName == "NormalizedVersion")
            return new NuGetPackagePropertyInfo(propertyName, this.NormalizedVersion);
        else
            return base.TryGetProperty(propertyName);
    }

    public override IEnumerable<NuGetPackagePropertyInfo> GetAllProperties()
    {
        // Only rewrites entries already present in the base list, so unlike TryGetProperty, a name
        // absent from the stored properties is not added here.
        return base.GetAllProperties().Select(
            p =>
                p.PropertyName switch
                {
                    "IsLatestVersion" => new NuGetPackagePropertyInfo("IsLatestVersion", this.IsLatestVersion),
                    "IsAbsoluteLatestVersion" => new NuGetPackagePropertyInfo("IsAbsoluteLatestVersion", this.IsAbsoluteLatestVersion),
                    "NormalizedVersion" => new NuGetPackagePropertyInfo("NormalizedVersion", this.NormalizedVersion),
                    _ => p
                }
        );
    }
}
