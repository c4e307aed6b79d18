using System.Text.Json.Serialization;

namespace Privobex.AlreFen.Feeds.Helm;

[JsonSerializable(typeof(ArtifactHubPackagesResponse))]
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.SnakeCaseLower)]
internal sealed partial class HelmJsonContext : JsonSerializerContext
{
}
