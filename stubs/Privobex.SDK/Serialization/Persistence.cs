// Stand-in for the maker's SDK: Privobex.Serialization.Persistence (written from its callers in src/).
// Writes the [Persistent] properties of an object as XML and reads them back, including polymorphic
// (object/abstract) properties, arrays and lists, nullables and Encrypted properties.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Xml.Linq;
using Privobex.Security;

namespace Privobex.Serialization;

/// <summary>
/// XML form: &lt;Object Type="Full.Type.Name,Assembly"&gt; with one &lt;Property Name=".."&gt; per [Persistent] property.
/// A scalar is the Value attribute; an object is a nested &lt;Object&gt;; a list is &lt;Item&gt; children; null has neither.
/// An encrypted value is the base64 Encrypted attribute.
/// </summary>
public static class Persistence
{
    public static string SerializeToPersistedObjectXml(this object obj)
    {
        ArgumentNullException.ThrowIfNull(obj);
        return WriteObject(obj).ToString(SaveOptions.DisableFormatting);
    }

    public static object DeserializeFromPersistedObjectXml(string xml) => DeserializeFromPersistedObjectXml(xml, typeof(object));

    public static T DeserializeFromPersistedObjectXml<T>(string xml, bool legacyCompatible = false) => (T)DeserializeFromPersistedObjectXml(xml, typeof(T));

    public static bool TryDeserializeFromPersistedObjectXml<T>(string? xml, out T value, bool legacyCompatible = false)
    {
        value = default!;
        if (string.IsNullOrWhiteSpace(xml))
            return false;
        try
        {
            value = (T)DeserializeFromPersistedObjectXml(xml, typeof(T));
            return value is not null;
        }
        catch
        {
            return false;
        }
    }

    private static object DeserializeFromPersistedObjectXml(string xml, Type expected)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(xml);
        return ReadObject(XElement.Parse(xml), expected);
    }

    private sealed record PersistentMember(PropertyInfo Property, string Name, bool Encrypted);

    private static readonly ConditionalWeakTable<Type, PersistentMember[]> Members = new();

    private static PersistentMember[] GetMembers(Type type) => Members.GetValue(type, t =>
    {
        var list = new List<PersistentMember>();
        var seen = new HashSet<string>();
        for (var current = t; current != null && current != typeof(object); current = current.BaseType)
        {
            foreach (var p in current.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var attr = p.GetCustomAttribute<PersistentAttribute>(true);
                if (attr == null || p.GetIndexParameters().Length > 0 || !seen.Add(p.Name))
                    continue;
                list.Add(new PersistentMember(p, attr.StreamName ?? p.Name, attr.Encrypted));
            }
        }
        return [.. list];
    });

    private static XElement WriteObject(object obj)
    {
        var type = obj.GetType();
        var element = new XElement("Object", new XAttribute("Type", GetTypeName(type)));
        foreach (var member in GetMembers(type))
        {
            var property = new XElement("Property", new XAttribute("Name", member.Name));
            var value = member.Property.GetValue(obj);
            if (member.Encrypted && value != null && Encrypter.Default is { } encrypter && ToBytes(value) is { } plain)
                property.Add(new XAttribute("Encrypted", Convert.ToBase64String(encrypter.Encrypt(plain))));
            else
                WriteValue(property, value, member.Property.PropertyType);
            element.Add(property);
        }
        return element;
    }

    private static void WriteValue(XElement target, object? value, Type declaredType)
    {
        if (value == null)
            return;

        var type = value.GetType();
        if (IsScalar(type))
        {
            target.Add(new XAttribute("Value", FormatScalar(value)));
            if ((Nullable.GetUnderlyingType(declaredType) ?? declaredType) != type)
                target.Add(new XAttribute("Type", GetTypeName(type)));
        }
        else if (value is IEnumerable sequence && !IsPersistable(type))
        {
            var itemType = GetItemType(declaredType) ?? GetItemType(type) ?? typeof(object);
            foreach (var item in sequence)
            {
                var itemElement = new XElement("Item");
                WriteValue(itemElement, item, itemType);
                target.Add(itemElement);
            }
            if (declaredType != type)
                target.Add(new XAttribute("Type", GetTypeName(type)));
            target.Add(new XAttribute("List", "true"));
        }
        else
        {
            target.Add(WriteObject(value));
        }
    }

    private static object ReadObject(XElement element, Type expected)
    {
        if (element.Name != "Object")
            throw new FormatException($"Expected an <Object> element, found <{element.Name}>.");
        var typeName = (string?)element.Attribute("Type") ?? throw new FormatException("The <Object> element has no Type.");
        var type = ResolveType(typeName) ?? throw new FormatException($"Type {typeName} could not be found.");
        if (!expected.IsAssignableFrom(type))
            throw new InvalidCastException($"The stored type {type.FullName} is not a {expected.FullName}.");

        var instance = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
            ? Activator.CreateInstance(type, nonPublic: true)!
            : RuntimeHelpers.GetUninitializedObject(type);

        var members = GetMembers(type);
        Dictionary<string, string>? missing = null;
        foreach (var property in element.Elements("Property"))
        {
            var name = (string?)property.Attribute("Name") ?? string.Empty;
            var member = Array.Find(members, m => m.Name == name) ?? Array.Find(members, m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
            if (member == null)
            {
                (missing ??= new(StringComparer.OrdinalIgnoreCase))[name] = (string?)property.Attribute("Value") ?? string.Concat(property.Nodes());
                continue;
            }

            object? value;
            if (property.Attribute("Encrypted") is { } encrypted)
            {
                var encrypter = Encrypter.Default ?? throw new InvalidOperationException($"Property {name} is encrypted, but no encryption key is configured.");
                value = FromBytes(encrypter.Decrypt(Convert.FromBase64String(encrypted.Value)), member.Property.PropertyType);
            }
            else
            {
                value = ReadValue(property, member.Property.PropertyType);
            }
            SetValue(instance, member.Property, value);
        }

        if (missing != null && instance is IMissingPersistentPropertyHandler handler)
            handler.OnDeserializedMissingProperties(missing);

        return instance;
    }

    private static object? ReadValue(XElement source, Type declaredType)
    {
        var type = (string?)source.Attribute("Type") is { } typeName ? ResolveType(typeName) ?? throw new FormatException($"Type {typeName} could not be found.") : declaredType;
        if (source.Attribute("Value") is { } value)
            return ParseScalar(value.Value, Nullable.GetUnderlyingType(type) ?? type);

        if ((string?)source.Attribute("List") == "true")
        {
            var itemType = GetItemType(type) ?? typeof(object);
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType))!;
            foreach (var item in source.Elements("Item"))
                list.Add(ReadValue(item, itemType));
            if (type.IsArray || type.IsAssignableFrom(itemType.MakeArrayType()) && !type.IsAssignableFrom(list.GetType()))
            {
                var array = Array.CreateInstance(itemType, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (type.IsAssignableFrom(list.GetType()))
                return list;
            return Activator.CreateInstance(type, list);
        }

        return source.Element("Object") is { } obj ? ReadObject(obj, type) : null;
    }

    private static void SetValue(object instance, PropertyInfo property, object? value)
    {
        if (property.GetSetMethod(true) is { } setter)
        {
            setter.Invoke(instance, [value]);
            return;
        }
        // A get-only auto-property is set through its backing field.
        var field = property.DeclaringType!.GetField($"<{property.Name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)
            ?? throw new InvalidOperationException($"Property {property.DeclaringType.FullName}.{property.Name} cannot be set.");
        field.SetValue(instance, value);
    }

    private static bool IsPersistable(Type type) => GetMembers(type).Length > 0;

    private static bool IsScalar(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(DateTimeOffset)
            || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(Version) || type == typeof(Uri) || type == typeof(byte[])
            || type == typeof(HexString) || type == typeof(SecureString) || type == typeof(DateOnly) || type == typeof(TimeOnly);
    }

    private static string FormatScalar(object value) => value switch
    {
        string s => s,
        byte[] b => Convert.ToBase64String(b),
        DateTime d => d.ToString("o", CultureInfo.InvariantCulture),
        DateTimeOffset d => d.ToString("o", CultureInfo.InvariantCulture),
        DateOnly d => d.ToString("o", CultureInfo.InvariantCulture),
        TimeOnly t => t.ToString("o", CultureInfo.InvariantCulture),
        SecureString s => AH.Unprotect(s) ?? string.Empty,
        bool b => b ? "True" : "False",
        Enum e => e.ToString(),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? string.Empty
    };

    private static object ParseScalar(string text, Type type)
    {
        var c = CultureInfo.InvariantCulture;
        if (type == typeof(string) || type == typeof(object))
            return text;
        if (type.IsEnum)
            return Enum.Parse(type, text, true);
        if (type == typeof(byte[]))
            return Convert.FromBase64String(text);
        if (type == typeof(DateTime))
            return DateTime.Parse(text, c, DateTimeStyles.RoundtripKind);
        if (type == typeof(DateTimeOffset))
            return DateTimeOffset.Parse(text, c, DateTimeStyles.RoundtripKind);
        if (type == typeof(DateOnly))
            return DateOnly.Parse(text, c);
        if (type == typeof(TimeOnly))
            return TimeOnly.Parse(text, c);
        if (type == typeof(TimeSpan))
            return TimeSpan.Parse(text, c);
        if (type == typeof(Guid))
            return Guid.Parse(text);
        if (type == typeof(Version))
            return Version.Parse(text);
        if (type == typeof(Uri))
            return new Uri(text, UriKind.RelativeOrAbsolute);
        if (type == typeof(HexString))
            return HexString.Parse(text);
        if (type == typeof(SecureString))
            return ToSecureString(text);
        return Convert.ChangeType(text, type, c);
    }

    private static byte[]? ToBytes(object value) => value switch
    {
        byte[] b => b,
        string s => PrivobexLib.UTF8Encoding.GetBytes(s),
        SecureString s => PrivobexLib.UTF8Encoding.GetBytes(AH.Unprotect(s) ?? string.Empty),
        _ => null
    };

    private static object FromBytes(byte[] bytes, Type type)
    {
        if (type == typeof(byte[]))
            return bytes;
        var text = PrivobexLib.UTF8Encoding.GetString(bytes);
        return type == typeof(SecureString) ? ToSecureString(text) : text;
    }

    private static SecureString ToSecureString(string text)
    {
        var s = new SecureString();
        foreach (var ch in text)
            s.AppendChar(ch);
        s.MakeReadOnly();
        return s;
    }

    private static Type? GetItemType(Type type)
    {
        if (type.IsArray)
            return type.GetElementType();
        if (type.IsGenericType && type.GetGenericArguments() is [var single] && typeof(IEnumerable<>).MakeGenericType(single).IsAssignableFrom(type))
            return single;
        return type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];
    }

    internal static string GetTypeName(Type type) => $"{type.FullName},{type.Assembly.GetName().Name}";

    private static readonly ConcurrentDictionaryCache TypeCache = new();

    /// <summary>Finds a type from "Full.Name,Assembly" among the loaded assemblies, including types that name it in [PersistFrom].</summary>
    internal static Type? ResolveType(string typeName) => TypeCache.GetOrAdd(typeName, static name =>
    {
        var comma = name.IndexOf(',');
        var fullName = (comma < 0 ? name : name[..comma]).Trim();
        var assemblyName = comma < 0 ? null : name[(comma + 1)..].Split(',')[0].Trim();

        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        foreach (var assembly in assemblies)
        {
            if (assemblyName == null || string.Equals(assembly.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase))
            {
                if (assembly.GetType(fullName, false) is { } found)
                    return found;
            }
        }

        if (Type.GetType(name, false) is { } loaded)
            return loaded;

        foreach (var assembly in assemblies)
        {
            if (assembly.IsDynamic)
                continue;
            Type?[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types;
            }
            foreach (var t in types)
            {
                if (t != null && t.IsDefined(typeof(PersistFromAttribute), false)
                    && t.GetCustomAttributes<PersistFromAttribute>().Any(a => string.Equals(a.TypeName.Replace(" ", ""), name.Replace(" ", ""), StringComparison.OrdinalIgnoreCase)))
                    return t;
            }
        }
        return null;
    });

    private sealed class ConcurrentDictionaryCache : System.Collections.Concurrent.ConcurrentDictionary<string, Type?>
    {
        public new Type? GetOrAdd(string key, Func<string, Type?> factory)
        {
            if (this.TryGetValue(key, out var type))
                return type;
            type = factory(key);
            if (type != null)
                this.TryAdd(key, type);
            return type;
        }
    }
}
