// Stand-in for the maker's SDK: Privobex.ExecutionEngine.Mapping.CoreScriptPropertyMapper (written from its callers in src/).
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Privobex.ExecutionEngine.Mapping;

/// <summary>
/// Maps script values onto the properties of an operation or function: a scalar becomes a
/// string, number, bool, enum or other type parsable from text; a list becomes an array or list;
/// a map becomes a dictionary.
/// </summary>
public abstract class CoreScriptPropertyMapper
{
    protected abstract Type? TemplateContainerType { get; }
    protected abstract IEnumerable<string> GetScriptAliases(PropertyInfo property);
    protected abstract PropertyInfo? GetTemplateContainerTemplateProperty(Type templateType);
    protected abstract bool IsOutputProperty(PropertyInfo property);
    protected abstract bool ShouldExpandVariables(PropertyInfo property);

    /// <summary>
    /// The item type of a sequence type (an array, or a type that implements IEnumerable&lt;T&gt;);
    /// null for string and for types that are not sequences.
    /// </summary>
    public static Type? GetEnumerableType(Type type)
    {
        ArgumentNullException.ThrowIfNull(type);
        if (type == typeof(string))
            return null;
        if (type.IsArray)
            return type.GetElementType();
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            return type.GetGenericArguments()[0];
        return type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];
    }

    /// <summary>
    /// Converts <paramref name="value"/> to <paramref name="type"/>, or to the type of
    /// <paramref name="property"/> when no type is given.
    /// </summary>
    protected object? CoerceValue(RuntimeValue value, PropertyInfo property, Type? type = null)
    {
        ArgumentNullException.ThrowIfNull(value);
        ArgumentNullException.ThrowIfNull(property);
        return Coerce(value, type ?? property.PropertyType, property.Name);
    }

    private static object? Coerce(RuntimeValue value, Type type, string name)
    {
        if (type == typeof(RuntimeValue))
            return value;

        if (type == typeof(object))
        {
            return value.ValueType switch
            {
                RuntimeValueType.Vector => value.AsEnumerable().Select(v => Coerce(v, typeof(object), name)).ToList(),
                RuntimeValueType.Map => value.AsDictionary()!.ToDictionary(p => p.Key, p => Coerce(p.Value, typeof(object), name)),
                _ => value.AsString()
            };
        }

        if (value.ValueType == RuntimeValueType.Map)
        {
            var dictionaryType = type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(typeof(string), GetDictionaryValueType(type) ?? throw Mismatch(name, type, value)) : type;
            var valueType = GetDictionaryValueType(dictionaryType) ?? throw Mismatch(name, type, value);
            var dictionary = (IDictionary)Activator.CreateInstance(dictionaryType)!;
            foreach (var (key, item) in value.AsDictionary()!)
                dictionary[key] = Coerce(item, valueType, name);
            return dictionary;
        }

        if (GetEnumerableType(type) is { } itemType)
        {
            var items = value.AsEnumerable().Select(v => Coerce(v, itemType, name)).ToList();
            if (type.IsArray)
            {
                var array = Array.CreateInstance(itemType, items.Count);
                for (int i = 0; i < items.Count; i++)
                    array.SetValue(items[i], i);
                return array;
            }
            var list = (IList)Activator.CreateInstance(type.IsInterface ? typeof(List<>).MakeGenericType(itemType) : type)!;
            foreach (var item in items)
                list.Add(item);
            return list;
        }

        if (value.ValueType != RuntimeValueType.Scalar)
            throw Mismatch(name, type, value);

        var text = value.AsString();
        var underlying = Nullable.GetUnderlyingType(type);
        if (underlying != null)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            type = underlying;
        }

        if (type == typeof(string))
            return text;
        if (type == typeof(bool))
            return string.IsNullOrEmpty(text) ? false : bool.Parse(text);
        if (string.IsNullOrEmpty(text) && type.IsValueType)
            return Activator.CreateInstance(type);
        if (type.IsEnum)
            return Enum.Parse(type, text, true);

        var converter = TypeDescriptor.GetConverter(type);
        if (converter.CanConvertFrom(typeof(string)))
            return converter.ConvertFromString(null, CultureInfo.InvariantCulture, text);
        throw Mismatch(name, type, value);
    }

    private static Type? GetDictionaryValueType(Type type)
    {
        var dictionary = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>)
            ? type
            : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
        return dictionary?.GetGenericArguments() is [var key, var valueType] && key == typeof(string) ? valueType : null;
    }

    private static InvalidCastException Mismatch(string name, Type type, RuntimeValue value)
        => new($"Cannot assign the {value.ValueType.ToString().ToLowerInvariant()} value {value} to {name} ({type.Name}).");
}
