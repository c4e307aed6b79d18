/*
 * Extension helpers that write one named JSON property per call, pairing the property name with a
 * typed value on a Newtonsoft JsonTextWriter, plus one System.Text.Json helper. Callers must
 * already be inside an open JSON object, because each overload writes the property name
 * immediately followed by its value.
 */
using Privobex.AlreFen.Feeds;
using Newtonsoft.Json;

namespace Privobex.AlreFen;

public static class JsonExtensionMethods
{
    public static void WriteProperty(this JsonTextWriter writer, string name, string value)
    {
        writer.WritePropertyName(name);
        writer.WriteValue(value);
    }
    /// <summary>
    /// When skipIfNullOrEmpty is true, null and "" produce no output at all, not even the name.
    /// When it is false, a null value is still written, and the string overload then emits it as
    /// JSON null.
    /// </summary>
    public static void WriteProperty(this JsonTextWriter writer, string name, string? value, bool skipIfNullOrEmpty)
    {
        if(!skipIfNullOrEmpty || !string.IsNullOrEmpty(value))
            writer.WriteProperty(name, value!);
    }
    public static void WriteProperty(this JsonTextWriter writer, string name, DateTime? value)
    {
        writer.WritePropertyName(name);
        writer.WriteValue(value);
    }
    public static void WriteProperty(this JsonTextWriter writer, string name, DateTimeOffset? value)
    {
        writer.WritePropertyName(name);
        writer.WriteValue(value);
    }
    public static void WriteProperty(this JsonTextWriter writer, string name, bool value)
    {
        writer.WritePropertyName(name);
        writer.WriteValue(value);
    }
    public static void WriteProperty(this JsonTextWriter writer, string name, int value)
    {
        writer.WritePropertyName(name);
        writer.WriteValue(value);
    }
    public static void WriteProperty(this JsonTextWriter writer, string name, decimal? value)
    {
        writer.WritePropertyName(name);
        writer.WriteValue(value);
    }
    public static void WriteProperty(this JsonTextWriter writer, string name, long? value)
    {
        writer.WritePropertyName(name);
        writer.WriteValue(value);
    }

    /// <summary>
    /// Same skip rule as the Newtonsoft string overload, but for Utf8JsonWriter: with the flag
    /// false, a null value is written as a JSON null property.
    /// </summary>
    public static void WriteString(this System.Text.Json.Utf8JsonWriter writer, string name, string? value, bool skipIfNullOrEmpty)
    {
        if (!skipIfNullOrEmpty || !string.IsNullOrEmpty(value))
            writer.WriteString(name, value);
    }
}
