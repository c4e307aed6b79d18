namespace Privobex.AlreFen.Feeds.Pypi
{
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Privobex.AlreFen.Feeds.Pypi.WarehouseProjectResponse))]
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.SnakeCaseLower)]
    public sealed partial class WarehouseJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
