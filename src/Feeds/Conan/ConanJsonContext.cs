using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Privobex.AlreFen.Feeds.Conan;

/// <summary>
/// Body of the v2 revision listings (<c>.../revisions</c>): <c>{"reference": "...", "revisions": [{"revision": "...", "time": "..."}]}</c>.
/// </summary>
public sealed class ConanRevisionListResponse
{
    public string? Reference { get; init; }
    public List<ConanRevision> Revisions { get; init; } = [];
}

/// <summary>
/// Serializer metadata for the Conan v2 REST API bodies; names are camel-cased and matched case-insensitively.
/// </summary>
[JsonSerializable(typeof(ConanRevisionListResponse))]
[JsonSerializable(typeof(ConanRevision))]
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, PropertyNameCaseInsensitive = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, Converters = [typeof(ConanTimeConverter)])]
public sealed partial class ConanJsonContext : JsonSerializerContext
{
}

/// <summary>
/// Revision times are ISO 8601; Conan servers also write the offset without a colon ("2023-02-08T14:49:37.542+0000").
/// Read as UTC; written in the round-trip form.
/// </summary>
public sealed class ConanTimeConverter : JsonConverter<DateTime>
{
    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Number)
            return DateTime.UnixEpoch.AddSeconds(reader.GetDouble());

        var s = reader.GetString();
        if (string.IsNullOrEmpty(s))
            return default;

        // "+0000" is not an offset form that DateTimeOffset parses; insert the colon.
        if (s.Length > 5 && (s[^5] == '+' || s[^5] == '-') && char.IsDigit(s[^4]) && char.IsDigit(s[^1]) && s[^3] != ':')
            s = s[..^2] + ":" + s[^2..];

        if (DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var dto))
            return dto.UtcDateTime;

        throw new JsonException($"Invalid revision time: {s}");
    }

    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
    {
        writer.WriteStringValue((value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc)).ToString("o", CultureInfo.InvariantCulture));
    }
}
