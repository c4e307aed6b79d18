/*
 * Extension methods that read JSON properties for CargoMetadata's index parsing and its
 * TryGetProperty lookup. GetRequiredString throws InvalidPackageException when a property is
 * missing or not a string, while GetOptionalString returns null in both cases.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace Privobex.AlreFen.Feeds.Cargo;

internal static class CargoMetadataHelpers
{
    public static string GetRequiredString(this JsonElement element, string name)
    {
        if (!element.TryGetProperty(name, out var property))
            throw new InvalidPackageException("Missing required property: " + name);

        if (property.ValueKind != JsonValueKind.String)
            throw new InvalidPackageException("Expected string for property: " + name);

        return property.GetString()!;
    }
    public static string? GetOptionalString(this JsonElement element, string name)
    {
        if (!element.TryGetProperty(name, out var property))
            return null;

        if (property.ValueKind == JsonValueKind.String)
            return property.GetString();

        return null;
    }

    /// <summary>
    /// Turns a JSON value into a plain CLR object for TryGetProperty. Numbers always become double,
    /// and array items that are not strings are given as their JSON text.
    /// </summary>
    public static bool TryGetJsonProperty(this JsonElement element, string name, [MaybeNullWhen(false)] out object value)
    {
        if (!element.TryGetProperty(name, out var property))
        {
            value = null;
            return false;
        }

        // Objects, null and undefined become null. Example: [1, "a", null] gives ["1", "a", null],
        // and 2.5 gives the double 2.5.
        value = property.ValueKind switch
        {
            JsonValueKind.String => property.GetString(),
            JsonValueKind.Number => property.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Array => property.EnumerateArray().Select(p => p.ValueKind == JsonValueKind.String ? p.GetString() : p.ValueKind == JsonValueKind.Null ? null : p.GetRawText()).ToArray(),
            _ => null
        };

        // A present string reports true even when empty; only a null mapping reports false.
        return value is not null;
    }
}
