// Stand-in for the maker's SDK: Privobex.UPack.UniversalPackageMetadata, the contents of upack.json (written from its callers in src/).
using System.Text.Json;

namespace Privobex.UPack;

/// <summary>
/// The properties of a upack.json file. Nested objects read from JSON become dictionaries, arrays become object[],
/// numbers long/double; a missing key reads as null.
/// </summary>
public sealed class UniversalPackageMetadata : Dictionary<string, object?>
{
    public UniversalPackageMetadata() : base(StringComparer.Ordinal)
    {
    }

    public new object? this[string key]
    {
        get => this.TryGetValue(key, out var value) ? value : null;
        set => base[key] = value;
    }

    public string? Group
    {
        get => this["group"] as string;
        set => this.SetOrRemove("group", value);
    }
    public string? Name
    {
        get => this["name"] as string;
        set => this.SetOrRemove("name", value);
    }
    public UniversalPackageVersion? Version
    {
        get => this["version"] is string s ? UniversalPackageVersion.Parse(s) : null;
        set => this.SetOrRemove("version", value?.ToString());
    }

    /// <summary>Reads upack.json; the stream must hold one JSON object.</summary>
    public static UniversalPackageMetadata Parse(Stream stream)
    {
        using var doc = JsonDocument.Parse(stream);
        if (doc.RootElement.ValueKind != JsonValueKind.Object)
            throw new FormatException("upack.json must contain a JSON object.");

        var metadata = new UniversalPackageMetadata();
        foreach (var p in doc.RootElement.EnumerateObject())
            metadata[p.Name] = ToObject(p.Value);
        return metadata;
    }

    /// <summary>Writes the properties as a JSON object (UTF-8, no byte order mark).</summary>
    public void WriteTo(Stream stream) => JsonSerializer.Serialize(stream, (Dictionary<string, object?>)this, JsonOptions);

    internal static object? ToObject(JsonElement e) => e.ValueKind switch
    {
        JsonValueKind.Object => e.EnumerateObject().ToDictionary(p => p.Name, p => ToObject(p.Value)),
        JsonValueKind.Array => e.EnumerateArray().Select(ToObject).ToArray(),
        JsonValueKind.String => e.GetString(),
        JsonValueKind.Number => e.TryGetInt64(out var l) ? l : e.GetDouble(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        _ => null
    };

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private void SetOrRemove(string key, string? value)
    {
        if (value is null)
            this.Remove(key);
        else
            base[key] = value;
    }
}
