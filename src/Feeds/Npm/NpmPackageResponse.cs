/*
 * Deserialization shapes for npm registry package documents: one with readme, dist-tags, time and
 * raw per-version JSON, and one that reads only dist-tags.
 */
namespace Privobex.AlreFen.Feeds.Npm;

using System.Text.Json;
using System.Text.Json.Serialization;

internal sealed class NpmPackageResponse
{
    public required string Name { get; init; }
    public string? Readme { get; init; }
    /// <summary>
    /// Maps the registry's hyphenated dist-tags key, which maps tag names to version strings.
    /// </summary>
    [JsonPropertyName("dist-tags")]
    public Dictionary<string, string>? Tags { get; init; }
    public JsonElement? Time { get; init; }
    public Dictionary<string, JsonElement>? Versions { get; init; }
}

internal sealed class NpmPackageResponseTagsOnly
{
    [JsonPropertyName("dist-tags")]
    public Dictionary<string, string>? Tags { get; init; }
}
