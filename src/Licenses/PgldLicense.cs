/*
 * Holds one license entry read from JSON. Also declares a source-generated System.Text.Json
 * context that maps camelCase property names onto these entries when deserializing a sequence of
 * them.
 */
using System.Text.Json.Serialization;

namespace Privobex.AlreFen.Licenses;

public sealed class PgldLicense
{
    /// <summary>
    /// System.Text.Json binds matching camelCase JSON properties to these parameters.
    /// </summary>
    [JsonConstructor]
    public PgldLicense(string id, string[] altIds, string name, string[] urls, string text)
    {
        this.Id = id;
        this.AltIds = altIds;
        this.Name = name;
        this.Urls = urls;
        this.Text = text;
    }

    public string Id { get; }
    public string[] AltIds { get; }
    public string Name { get; }
    public string[] Urls { get; }
    public string Text { get; }
}

[JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Metadata, PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
[JsonSerializable(typeof(IEnumerable<PgldLicense>))]
public sealed partial class PgldJsonContext : JsonSerializerContext
{
}
