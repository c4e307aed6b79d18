namespace Privobex.AlreFen.Feeds.Npm
{
    using global::System.Text.Json.Serialization;

    [JsonSerializable(typeof(global::Privobex.AlreFen.Feeds.Npm.NpmSearchResponse))]
    [JsonSerializable(typeof(global::Privobex.AlreFen.Feeds.Npm.NpmPackageResponse))]
    [JsonSerializable(typeof(global::Privobex.AlreFen.Feeds.Npm.NpmPackageResponseTagsOnly))]
    [JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
    internal sealed partial class NpmJsonContext : JsonSerializerContext
    {
    }
}
