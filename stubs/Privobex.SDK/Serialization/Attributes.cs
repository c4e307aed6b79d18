// Stand-in for the maker's SDK: Privobex.Serialization attributes and IMissingPersistentPropertyHandler (written from their callers in src/).
namespace Privobex.Serialization;

/// <summary>Marks a property that <see cref="Persistence"/> writes to and reads from XML.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class PersistentAttribute : Attribute
{
    /// <summary>The value is stored encrypted with <see cref="Privobex.Security.Encrypter.Default"/> when one is set.</summary>
    public bool Encrypted { get; set; }

    /// <summary>The name the value is stored under; the property name when null.</summary>
    public string? StreamName { get; set; }
}

/// <summary>Lets XML written for an older type name be read as the attributed type.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class PersistFromAttribute(string typeName) : Attribute
{
    /// <summary>Full type name and assembly name, e.g. "Namespace.Type,Assembly".</summary>
    public string TypeName { get; } = typeName;
}

/// <summary>Marks a type, and the members of it, that <see cref="SlimBinaryFormatter"/> (and the in-process messenger) carry.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field)]
public sealed class SlimSerializableAttribute : Attribute
{
    /// <summary>A serializer type that writes the whole object instead (a JSON serializer type: the object is carried as JSON).</summary>
    public Type? Serializer { get; set; }
}

/// <summary>Receives the stored properties that no longer exist on the type being read.</summary>
public interface IMissingPersistentPropertyHandler
{
    void OnDeserializedMissingProperties(IReadOnlyDictionary<string, string> missingProperties);
}
