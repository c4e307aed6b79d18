/*
 * Converts JSON arrays of content entries to and from lists of VPackContentData. Reading accepts
 * several shapes for each element: a bare package string, a flat file or package source object, or
 * a wrapper object with a source property. Any element that fails to parse is dropped. Writing
 * always uses the wrapper form and shortens simple package sources to a descriptor string.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Privobex.AlreFen.Feeds.Universal.JsonModels;

internal sealed class VPackContentDataListConverter : JsonConverter<List<VPackContentData>>
{
    public override List<VPackContentData> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var json = JsonElement.ParseValue(ref reader);

        // A value that is not an array, including JSON null, gives an empty list rather than an
        // error.
        if (json.ValueKind != JsonValueKind.Array)
            return [];

        // Elements that TryReadDataElement rejects come back as null and are filtered out, so one
        // bad entry does not fail the whole list.
        return json.EnumerateArray()
            .Select(TryReadDataElement)
            .Where(d => d != null)
            .ToList()!;
    }
    public override void Write(Utf8JsonWriter writer, List<VPackContentData> contentList, JsonSerializerOptions options)
    {
        writer.WriteStartArray();

        foreach (var content in contentList)
        {
            writer.WriteStartObject();

            // Type and virtualPath are left out when null or empty, and reading a wrapper without
            // them gives null for both.
            if (!string.IsNullOrEmpty(content.Type))
                writer.WriteString("type", content.Type);

            if (!string.IsNullOrEmpty(content.VirtualPath))
                writer.WriteString("virtualPath", content.VirtualPath);

            writer.WritePropertyName("source");
            // A package source with neither hash nor package path is written as a plain string,
            // such as grp/pkg:1.0, or pkg:1.0 when there is no group. Any other source is
            // serialized as an object using the supplied options.
            if (content.Source is VPackContentPackageSourceData { Hash: null, PackagePath: null } packageSource)
            {
                var packageDescriptor = packageSource.Group == null
                    ? $"{packageSource.Name}:{packageSource.Version}"
                    : $"{packageSource.Group}/{packageSource.Name}:{packageSource.Version}";
                writer.WriteStringValue(packageDescriptor);
            }
            else
            {
                JsonSerializer.Serialize(writer, content.Source, options);
            }

            writer.WriteEndObject();
        }

        writer.WriteEndArray();
    }

    internal static VPackContentData? TryReadDataElement(JsonElement dataEl)
    {
        try
        {
            if (dataEl.ValueKind == JsonValueKind.String)
                return new VPackContentData(Type: null, VirtualPath: null, VPackContentPackageSourceData.Parse(dataEl.GetString()!));

            // The url check comes before the name check, so an object that has both properties is
            // read as a file source.
            if (dataEl.TryGetProperty("url", out _))
                return new VPackContentData(Type: null, VirtualPath: null, JsonSerializer.Deserialize(dataEl, UPackJsonContext.Default.VPackContentFileSourceData)!);

            if (dataEl.TryGetProperty("name", out _))
                return new VPackContentData(Type: null, VirtualPath: null, JsonSerializer.Deserialize(dataEl, UPackJsonContext.Default.VPackContentPackageSourceData)!);

            // Otherwise the element must be a wrapper with a source property, and the
            // JsonException thrown here is caught below so the element is dropped.
            if (!dataEl.TryGetProperty("source", out var sourceEl))
                throw new JsonException("Expected source property");

            var source = ReadSourceElement(sourceEl);
            var type = dataEl.TryGetProperty("type", out var typeEl) ? typeEl.GetString() : null;
            var virtualPath = dataEl.TryGetProperty("virtualPath", out var virtualPathEl) ? virtualPathEl.GetString() : null;
            return new VPackContentData(type, virtualPath, source);
        }
        catch (JsonException)
        {
            return null;
        }

        // Source objects follow the same url-first rule, strings are parsed as package
        // descriptors, and any other value kind is rejected.
        static VPackContentSourceData ReadSourceElement(JsonElement sourceEl)
        {
            if (sourceEl.ValueKind == JsonValueKind.Object)
            {
                if (sourceEl.TryGetProperty("url", out _))
                    return JsonSerializer.Deserialize(sourceEl, UPackJsonContext.Default.VPackContentFileSourceData)!;
                else
                    return JsonSerializer.Deserialize(sourceEl, UPackJsonContext.Default.VPackContentPackageSourceData)!;
            }
            else if (sourceEl.ValueKind != JsonValueKind.String)
            {
                throw new JsonException($"Expected String or Object type, not {sourceEl.ValueKind}");
            }

            return VPackContentPackageSourceData.Parse(sourceEl.GetString()!);
        }
    }
}
