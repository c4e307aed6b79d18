using System.Text.Json;
using System.Text.Json.Serialization;
using Privobex.Documentation;

#pragma warning disable IDE0130
namespace Privobex.AlreFen.Feeds.Universal.JsonModels;
#pragma warning restore IDE0130

/// <summary>
/// Represents metadata generated on a per-package basis
/// </summary>
public sealed record UpackPackageData : UPackJsonData
{
    /// <summary>
    /// The most recent version of this package.
    /// </summary>
    public required string LatestVersion { get; init; }
    /// <summary>
    /// The version of the package.
    /// </summary>
    protected override string GetVersion() => this.LatestVersion;

    /// <summary>
    /// The downloads this package has had.
    /// </summary>
    public long? Downloads { get; init; }
    /// <summary>
    /// Gets a value indicating whether this package is local.
    /// </summary>
    public bool? IsLocal { get; init; }
    /// <summary>
    /// Gets a value indicating whether this package exists in cache.
    /// </summary>
    public bool? IsCached { get; init; }
    /// <summary>
    /// All the versions this package has.
    /// </summary>
    public IList<string>? Versions { get; init; }

    /// <summary>
    /// Deserializes the element into a package version
    /// </summary>
    public static UpackPackageData Deserialize(JsonElement el) => UPackJsonData.Deserialize<UpackPackageData>(el);

}
