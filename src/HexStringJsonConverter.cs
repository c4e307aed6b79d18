/*
 * Converts byte arrays and HexString values to and from JSON strings of hex text for
 * Newtonsoft.Json.
 */
using System;
using Privobex.Serialization;
using Newtonsoft.Json;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;

namespace Privobex.AlreFen;

internal sealed class HexStringJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(byte[]) || objectType == typeof(HexString);
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // A non-string token or an empty string reads as null for either target type.
        if (reader.Value is not string s || string.IsNullOrEmpty(s))
            return null;

        var hexString = HexString.Parse(s);
        if (objectType == typeof(byte[]))
            return hexString.ToByteArray();

        return hexString;
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if (value is null)
        {
            writer.WriteNull();
            return;
        }

        if (value is byte[] binaryBlob)
        {
            // An empty array is written as null, so it reads back as null and not as an empty
            // array.
            if (binaryBlob.Length == 0)
            {
                writer.WriteNull();
                return;
            }

            value = new HexString(binaryBlob);
        }

        writer.WriteValue(value.ToString());
    }
}
