using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.UPack.Packaging;
using Privobex.Web;

#pragma warning disable IDE0130
namespace Privobex.AlreFen.Feeds.Universal.JsonModels;
#pragma warning restore IDE0130

/// <summary>
/// Represents metadata available across all versions of UPack packages
/// </summary>
/// <param name="Name">The name of the package.</param>
/// <param name="Title">A more user-friendly title of the package.</param>        
/// <param name="Description">The full description of the package.</param>        
/// <param name="ShortDescription">The short description of the package.</param>        
/// <param name="Icon">The URL to an Icon for the package's users.</param>  
public abstract record UPackJsonData
{
    /// <summary>
    /// The package URL (PURL) of this package version.
    /// </summary>
    [JsonIgnore]
    public PackageVersionId PUrl => new PackageVersionId(new PackageNameId(FeedType.Universal, this.Name, this.Group), this.GetVersion(), null, null);

    /// <summary>
    /// The group the package is in.
    /// </summary>
    public string? Group { get; init; }
    /// <summary>
    /// The name of the package.
    /// </summary>        
    public required string Name { get; init; }
    /// <summary>
    /// A more user-friendly title of the package.
    /// </summary>        
    public string? Title { get; init; }
    /// <summary>
    /// The full description of the package.
    /// </summary>        
    public string? Description { get; init; }
    /// <summary>
    /// The short description of the package.
    /// </summary>        
    public string? ShortDescription { get; init; }
    /// <summary>
    /// The URL to an Icon for the package's users.
    /// </summary>  
    public string? Icon { get; init; }

    /// <summary>
    /// Any other arbitrary data in the upack.json.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, object>? ExtensionData { get; set; }

    /// <summary>
    /// Gets the version
    /// </summary>
    protected abstract string GetVersion();

    /// <summary>
    /// Returns the extension data as displayable properties
    /// </summary>
    public virtual IEnumerable<TitledItem<FormattedText>> GetDisplayProperties()
    {
        // A record with no extra upack.json fields has a null dictionary, so it yields no
        // properties rather than failing.
        if (ExtensionData == null)
            yield break;
        foreach (var (key, value) in ExtensionData)
        {
            string? valueText;
            // Arrays are written out as JSON text so the value reads as a list; calling ToString
            // on an array would only give its type name.
            if (value is object[] || value is Array)
                valueText = JsonSerializer.SerializeToNode(value)?.ToString();
            else
                valueText = value?.ToString();

            // A null value still produces an entry, with null text under its key.
            yield return new TitledItem<FormattedText>(key, new FormattedText(valueText, TextFormat.Text));
        }
    }

    /// <summary>
    /// Tries to get a property from this object to assist with template property replacement
    /// </summary>
    public bool TryGetProperty(string key, [MaybeNullWhen(false)] out object value)
    {
        // First try to get from ExtensionData
        if (this.ExtensionData?.TryGetValue(key, out value) ?? false)
        {
            // Extension data wins over a declared property of the same name, and a stored null
            // value still counts as found.
            return true;
        }
        // Then try to get as a direct C# property
        else if (this.GetType().GetProperty(key, System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public) is { } property)
        {
            // A getter that throws is treated as a missing value rather than failing the template
            // lookup.
            try
            {
                value = property.GetValue(this);
            }
            catch
            {
                value = null;
            }
            // A declared property whose value is null reports false, unlike a null entry in
            // extension data.
            return value != null;
        }
        else
        {
            // The out value must be assigned on every path before returning false.
            value = null;
            return false;
        }
    }


    /// <summary>
    /// Only types registered on UPackJsonContext can be read or written here; any other type throws
    /// instead of falling back to reflection.
    /// </summary>
    private static JsonTypeInfo GetTypeInfo(Type type)
        => UPackJsonContext.Default.GetTypeInfo(type)
        ?? throw new InvalidOperationException("Missing type on UpackJsonContext");

    /// <summary>
    /// Deserialize the metadata from the specified element
    /// </summary>
    protected static T Deserialize<T>(JsonElement el)
        => (T?)el.Deserialize(GetTypeInfo(typeof(T)))!;

    /// <summary>
    /// Serializes the data to a UTF8 JSON writer
    /// </summary>
    public void Serialize(Utf8JsonWriter writer) => JsonSerializer.Serialize(writer, this, GetTypeInfo(GetType()));
}
