using System.Text.Json.Serialization;

namespace Privobex.AlreFen.Vulnerabilities
{
    [JsonSourceGenerationOptions(
        GenerationMode = JsonSourceGenerationMode.Metadata,
        PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
    [JsonSerializable(typeof(OsvVulnerability))]
    internal sealed partial class OsvJsonContext : JsonSerializerContext
    {
    }
}
