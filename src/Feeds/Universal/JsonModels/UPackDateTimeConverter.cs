using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Privobex.AlreFen.Feeds.Universal.JsonModels;

/// <summary>
/// Reads the dates of upack.json and the upack API: ISO 8601 text, with or without an offset; text that is
/// not a date reads as null rather than failing the whole document. Writes ISO 8601 (round-trip form) in UTC.
/// </summary>
public sealed class UPackDateTimeConverter : JsonConverter<DateTime?>
{
    public override DateTime? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
            return null;
        if (reader.TokenType != JsonTokenType.String)
        {
            reader.Skip();
            return null;
        }

        if (reader.TryGetDateTime(out var d))
            return d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : d;

        var s = reader.GetString();
        if (DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var dto))
            return dto.UtcDateTime;

        return null;
    }

    public override void Write(Utf8JsonWriter writer, DateTime? value, JsonSerializerOptions options)
    {
        if (value is not { } d)
        {
            writer.WriteNullValue();
            return;
        }

        if (d.Kind == DateTimeKind.Local)
            d = d.ToUniversalTime();
        else if (d.Kind == DateTimeKind.Unspecified)
            d = DateTime.SpecifyKind(d, DateTimeKind.Utc);

        writer.WriteStringValue(d.ToString("o", CultureInfo.InvariantCulture));
    }
}
