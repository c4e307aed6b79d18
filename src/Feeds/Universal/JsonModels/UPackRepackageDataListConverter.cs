/*
 * Reads a list of repackage records, returning an empty list instead of failing when the stored
 * JSON doesn't match the record shape, and writes lists with ordinary serialization.
 */
using System.Text.Json.Serialization;
using System.Text.Json;

namespace Privobex.AlreFen.Feeds.Universal.JsonModels;

public sealed class UPackRepackageDataListConverter : JsonConverter<List<UPackRepackageData>>
{
    public override List<UPackRepackageData>? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Parsing the whole value first advances the reader past it, so a failed conversion below
        // still leaves the rest of the document readable.
        var el = JsonElement.ParseValue(ref reader);

        try
        {
            return (List<UPackRepackageData>?)JsonSerializer.Deserialize(el, typeToConvert, options);
        }
        catch (JsonException)
        {
            // Universal Packages feed v1 legacy data
            return [];
        }
    }

    public override void Write(Utf8JsonWriter writer, List<UPackRepackageData> value, JsonSerializerOptions options)
    {
        JsonSerializer.Serialize(writer, value, value.GetType(), options);
    }
}
