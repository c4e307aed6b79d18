// Stand-in for the maker's SDK: Privobex.Serialization.SlimBinaryFormatter (written from its callers in src/).
// Writes the [SlimSerializable] members of an object in a compact binary form.
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Privobex.Serialization;

public static class SlimBinaryFormatter
{
    public static byte[] SerializeToByteArray(object obj)
    {
        using var buffer = new MemoryStream();
        using (var writer = new BinaryWriter(buffer, PrivobexLib.UTF8Encoding, true))
            WriteValue(writer, obj, typeof(object));
        return buffer.ToArray();
    }

    public static object DeserializeFromByteArray(byte[] data)
    {
        using var reader = new BinaryReader(new MemoryStream(data), PrivobexLib.UTF8Encoding);
        return ReadValue(reader, typeof(object))!;
    }

    /// <summary>Writes a non-negative length as a 7-bit encoded integer.</summary>
    public static void WriteLength(Stream stream, int length)
    {
        int pos = 0;
        var array = new byte[5];
        WriteLength(array, ref pos, length);
        stream.Write(array, 0, pos);
    }

    public static void WriteLength(byte[] buffer, ref int pos, int length)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(length);
        uint value = (uint)length;
        while (value >= 0x80)
        {
            buffer[pos++] = (byte)(value | 0x80);
            value >>= 7;
        }
        buffer[pos++] = (byte)value;
    }

    public static int ReadLength(Stream stream)
    {
        int result = 0;
        for (int shift = 0; shift < 35; shift += 7)
        {
            int b = stream.ReadByte();
            if (b < 0)
                throw new EndOfStreamException();
            result |= (b & 0x7F) << shift;
            if ((b & 0x80) == 0)
                return result;
        }
        throw new FormatException("Invalid length.");
    }

    /// <summary>A type whose [SlimSerializable] names a JSON serializer (System.Text.Json or Newtonsoft) is carried as JSON.</summary>
    private static bool IsJson(SlimSerializableAttribute? attribute)
        => attribute?.Serializer is { } s && (s == typeof(System.Text.Json.JsonSerializer) || s.FullName == "Newtonsoft.Json.JsonSerializer");

    private static IEnumerable<PropertyInfo> GetMembers(Type type) => type
        .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .Where(p => p.IsDefined(typeof(SlimSerializableAttribute), true) && p.GetIndexParameters().Length == 0)
        .OrderBy(p => p.Name, StringComparer.Ordinal);

    private static void WriteValue(BinaryWriter writer, object? value, Type declared)
    {
        if (value == null)
        {
            writer.Write(false);
            return;
        }
        writer.Write(true);
        var type = value.GetType();
        if (declared == typeof(object) || declared.IsAbstract || declared.IsInterface || (!declared.IsSealed && !declared.IsValueType))
            writer.Write(Persistence.GetTypeName(type));

        switch (value)
        {
            case string s: writer.Write(s); return;
            case bool b: writer.Write(b); return;
            case byte[] bytes: writer.Write7BitEncodedInt(bytes.Length); writer.Write(bytes); return;
            case DateTime d: writer.Write(d.ToBinary()); return;
            case DateTimeOffset d: writer.Write(d.UtcTicks); writer.Write((short)d.Offset.TotalMinutes); return;
            case TimeSpan t: writer.Write(t.Ticks); return;
            case Guid g: writer.Write(g.ToByteArray()); return;
            case decimal m: writer.Write(m); return;
            case double f: writer.Write(f); return;
            case float f: writer.Write(f); return;
            case Enum e: writer.Write(Convert.ToInt64(e)); return;
            case IConvertible c when type.IsPrimitive: writer.Write(c.ToInt64(null)); return;
        }

        var attribute = type.GetCustomAttribute<SlimSerializableAttribute>();
        if (IsJson(attribute))
        {
            writer.Write(System.Text.Json.JsonSerializer.Serialize(value, type));
            return;
        }
        if (value is IEnumerable sequence && attribute == null)
        {
            var itemType = type.IsArray ? type.GetElementType()! : type.GetGenericArguments().FirstOrDefault() ?? typeof(object);
            var items = sequence.Cast<object?>().ToList();
            writer.Write7BitEncodedInt(items.Count);
            foreach (var item in items)
                WriteValue(writer, item, itemType);
            return;
        }
        foreach (var p in GetMembers(type))
            WriteValue(writer, p.GetValue(value), p.PropertyType);
    }

    private static object? ReadValue(BinaryReader reader, Type declared)
    {
        if (!reader.ReadBoolean())
            return null;
        var type = Nullable.GetUnderlyingType(declared) ?? declared;
        if (declared == typeof(object) || declared.IsAbstract || declared.IsInterface || (!declared.IsSealed && !declared.IsValueType))
        {
            var name = reader.ReadString();
            type = Persistence.ResolveType(name) ?? throw new FormatException($"Type {name} could not be found.");
        }

        if (type == typeof(string)) return reader.ReadString();
        if (type == typeof(bool)) return reader.ReadBoolean();
        if (type == typeof(byte[])) return reader.ReadBytes(reader.Read7BitEncodedInt());
        if (type == typeof(DateTime)) return DateTime.FromBinary(reader.ReadInt64());
        if (type == typeof(DateTimeOffset))
        {
            var ticks = reader.ReadInt64();
            return new DateTimeOffset(ticks, TimeSpan.Zero).ToOffset(TimeSpan.FromMinutes(reader.ReadInt16()));
        }
        if (type == typeof(TimeSpan)) return new TimeSpan(reader.ReadInt64());
        if (type == typeof(Guid)) return new Guid(reader.ReadBytes(16));
        if (type == typeof(decimal)) return reader.ReadDecimal();
        if (type == typeof(double)) return reader.ReadDouble();
        if (type == typeof(float)) return reader.ReadSingle();
        if (type.IsEnum) return Enum.ToObject(type, reader.ReadInt64());
        if (type.IsPrimitive) return Convert.ChangeType(reader.ReadInt64(), type);

        var attribute = type.GetCustomAttribute<SlimSerializableAttribute>();
        if (IsJson(attribute))
            return System.Text.Json.JsonSerializer.Deserialize(reader.ReadString(), type);
        if (attribute == null && typeof(IEnumerable).IsAssignableFrom(type))
        {
            var itemType = type.IsArray ? type.GetElementType()! : type.GetGenericArguments().FirstOrDefault() ?? typeof(object);
            var count = reader.Read7BitEncodedInt();
            var array = Array.CreateInstance(itemType, count);
            for (int i = 0; i < count; i++)
                array.SetValue(ReadValue(reader, itemType), i);
            return type.IsArray || type.IsAssignableFrom(array.GetType()) ? array : Activator.CreateInstance(type, array);
        }

        var instance = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
            ? Activator.CreateInstance(type, nonPublic: true)!
            : RuntimeHelpers.GetUninitializedObject(type);
        foreach (var p in GetMembers(type))
        {
            var v = ReadValue(reader, p.PropertyType);
            if (p.GetSetMethod(true) is { } setter)
                setter.Invoke(instance, [v]);
            else
                type.GetField($"<{p.Name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(instance, v);
        }
        return instance;
    }
}
