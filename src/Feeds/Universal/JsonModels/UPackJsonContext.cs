/*
 * Declares the System.Text.Json source-generation context that supplies serialization metadata for
 * the Universal package JSON models, so callers can pass it or its per-type info to
 * JsonSerializer. The shared options make written property names camelCase and leave null
 * properties out. Reading matches property names regardless of case and accepts numbers written as
 * JSON strings. Output is indented.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Privobex.AlreFen.Feeds.Universal.JsonModels
{
    // Each attribute adds one root type whose metadata the context exposes, and types reachable
    // through its members are covered too. A type not reachable from these roots cannot be
    // resolved through this context. The dictionary of JsonElement and the list of repackage
    // entries allow those shapes as top-level values.
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Privobex.AlreFen.Feeds.Universal.JsonModels.UPackManifest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Privobex.AlreFen.Feeds.Universal.JsonModels.UpackPackageData))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Privobex.AlreFen.Feeds.Universal.JsonModels.UpackVersionData))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Privobex.AlreFen.Feeds.Universal.JsonModels.UPackFileData))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Privobex.AlreFen.Feeds.Universal.JsonModels.VPackContentSourceData))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Privobex.AlreFen.Feeds.Universal.JsonModels.VPackContentFileSourceData))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Privobex.AlreFen.Feeds.Universal.JsonModels.VPackContentPackageSourceData))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Privobex.AlreFen.Feeds.Universal.JsonModels.UPackRepackageData))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.IDictionary<string, global::System.Text.Json.JsonElement>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Privobex.AlreFen.Feeds.Universal.JsonModels.UPackRepackageData>))]
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull, PropertyNameCaseInsensitive = true, NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString, WriteIndented = true)]
    public sealed partial class UPackJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
    }
}
