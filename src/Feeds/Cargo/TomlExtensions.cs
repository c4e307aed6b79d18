using System.Linq;
using Tomlyn.Model;

namespace Privobex.AlreFen.Feeds.Cargo;

/// <summary>
/// Extensions for <see cref="Tomlyn"/>'s <see cref="TomlTable"/>
/// </summary>
public static class TomlExtensions
{
    /// <summary>
    /// Gets a nested <see cref="TomlTable"/> from a table.
    /// </summary>
    public static TomlTable? GetTable(this TomlTable? table, string name) => table?.GetNullableProperty<TomlTable>(name);
    /// <summary>
    /// Gets a nested <see cref="TomlTableArray"/> from a table.
    /// </summary>
    public static TomlTableArray? GetTableArray(this TomlTable? table, string name) => table?.GetNullableProperty<TomlTableArray>(name);
    /// <summary>
    /// Gets a nested <see cref="TomlArray"/> from the table as an array of a given type.
    /// </summary>
    public static T[] GetArrayProperty<T>(this TomlTable? table, string name) => table?.GetNullableProperty<TomlArray>(name)?.Cast<T>().ToArray() ?? [];
    /// <summary>
    /// Gets a property from a table.
    /// </summary>
    public static T? GetProperty<T>(this TomlTable table, string name) => (T?)table[name];
    /// <summary>
    /// Gets a boolean property from a table, or false if it does not exist or is not boolean.
    /// </summary>
    public static bool GetBoolProperty(this TomlTable? table, string name) => table?.ContainsKey(name) == true && bool.TryParse(table?[name]?.ToString(), out var b) && b;
    /// <summary>
    /// Gets a nullable boolean property from a table.
    /// </summary>
    public static bool? GetNullableBoolProperty(this TomlTable? table, string name) => table?.ContainsKey(name) == true && bool.TryParse(table?[name]?.ToString(), out var b) ? b : null;
    /// <summary>
    /// Gets a nullable integer property from a table.
    /// </summary>
    public static int? GetNullableIntProperty(this TomlTable? table, string name) => table?.ContainsKey(name) == true ? Privobex.AH.ParseInt(table?[name]?.ToString()) : null;
    /// <summary>
    /// Gets a nullable nested <see cref="TomlTable"/> or <see cref="TomlTableArray"/> property from a table.
    /// </summary>
    public static T? GetNullableProperty<T>(this TomlTable? table, string name) where T : class => table?.ContainsKey(name) == true ? table?[name] as T : null;
}
