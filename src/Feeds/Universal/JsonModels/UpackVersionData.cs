using System.Text.Json;
using System.Text.Json.Serialization;

namespace Privobex.AlreFen.Feeds.Universal.JsonModels;

/// <summary>
/// Represents JSON data for an intalled package version.
/// </summary>
/// <remarks>
/// Similar to <see cref="UPackManifestData"/>, but includes server-related properties (which are stored in a
/// non-standard <c>upack.json</c> file).
/// </remarks>
public sealed record UpackVersionData : UPackJsonData
{
    /// <summary>
    /// Gets the version of the package that the data describes.
    /// </summary>
    public required string Version { get; init; }

    /// <summary>
    /// Gets whether the package is present on disk on the AlreFen server.
    /// </summary>
    public bool? IsLocal { get; init; }

    /// <summary>
    /// Gets whether the package is cached on disk on the AlreFen server.
    /// </summary>
    public bool? IsCached { get; init; }

    /// <summary>
    /// Gets whether the package is virtual (i.e. a placeholder entry) on the AlreFen server.
    /// </summary>
    public bool? IsVirtual { get; init; }

    /// <summary>
    /// Gets a hex-encoded string representing the Sha1 hash of the compressed .upack file.
    /// </summary>
    public string? Sha1 { get; init; }

    /// <summary>
    /// Gets or sets the number of times the package has been downloaded on the AlreFen server.
    /// </summary>
    public long? Downloads { get; set; }

    /// <summary>
    /// Gets or sets the date that the package was published to the AlreFen universal feed.
    /// </summary>
    public DateTime? Published { get; set; }

    /// <summary>
    /// Gets or sets the size in bytes of the  the compressed .upack file.
    /// </summary>
    public long? Size { get; set; }

    /// <summary>
    /// Gets the list of internal package files.
    /// </summary>
    public List<UPackFileData>? FileList { get; init; }

    /// <summary>
    /// Gets the history of when the package was repackaged.
    /// </summary>
    [JsonConverter(typeof(UPackRepackageDataListConverter))]
    public List<UPackRepackageData>? RepackageHistory { get; init; }

    /// <summary>
    /// Feeds the base class its version from the required Version property, so the base never sees
    /// a null version on this type. The base uses it through this override rather than a property
    /// of its own, which lets the manifest and server-side records supply the version differently
    /// while sharing one serialization path. Deserialize below relies on the same base plumbing and
    /// returns null when the element yields no value.
    /// </summary>
    protected override string GetVersion() => this.Version;

    /// <summary>
    /// Deserializes the specified <see cref="JsonElement"/>.
    /// </summary>
    /// <param name="el">Element to deserialize.</param>
    /// <returns>Deserialized value, or null.</returns>
    public static UpackVersionData? Deserialize(JsonElement el)
        => Deserialize<UpackVersionData>(el);
}
