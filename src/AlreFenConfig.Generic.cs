using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Privobex.Data;
using Privobex.AlreFen.Data;

namespace Privobex.AlreFen;

/// <summary>
/// Enables read/write access to AlreFen configuration properties.
/// </summary>
[Undisclosed]
public abstract class AlreFenConfig<TConfig>
    where TConfig : AlreFenConfig<TConfig>
{
    /// <summary>
    /// The scope is computed once per closed generic type; PublicationOnly lets concurrent first
    /// reads each run BuildScope, so it must have no side effects.
    /// </summary>
    private static readonly Lazy<string> rootScope = new(BuildScope, LazyThreadSafetyMode.PublicationOnly);

    /// <summary>
    /// Initializes a new instance of the <see cref="AlreFenConfig{TConfig}"/> class.
    /// </summary>
    internal AlreFenConfig()
    {
    }

    /// <summary>
    /// Returns the specified path value.
    /// </summary>
    /// <param name="key">Property name.</param>
    protected static string? ReadPath([CallerMemberName] string key = null!) => ReadValue(key);
    /// <summary>
    /// Returns the raw configuration value.
    /// </summary>
    /// <param name="key">Property name.</param>
    protected static string? ReadValue([CallerMemberName] string key = null!) => ReadFullyQualifiedValue(GetFullyQualifiedKey(key));

    /// <summary>
    /// Returns the specified comma-delimited value as an array.
    /// </summary>
    /// <param name="key">Name of the item.</param>
    protected static string?[]? ReadArray([CallerMemberName] string key = null!)
    {
        // An empty or missing value and a list of only commas and spaces both come back as null,
        // never as an empty array.
        var rawValue = ReadFullyQualifiedValue(GetFullyQualifiedKey(key));

        if (string.IsNullOrWhiteSpace(rawValue))
            return null;

        // Example: " a, ,b ," yields ["a", "b"].
        var items = rawValue.Trim().Split(',').Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).ToArray();
        if (items.Length == 0)
            return null;

        return items;
    }
    protected static void WriteArray(string?[]? value, [CallerMemberName] string key = null!)
    {
        // Forces the root scope to be built before anything is written.
        GetFullyQualifiedKey(key);

        // Null and empty arrays both clear the setting, matching ReadArray returning null for
        // empty.
        if (value == null || value.Length == 0)
        {
            WriteValue((string?)null, key);
            return;
        }

        // Items are joined with ", "; ReadArray trims them, so the spaces do not survive a round
        // trip. An input of only blank entries joins to empty and is stored as null.
        string result = string.Join(", ", value.Select(s => s!.Trim()).Where(s => !string.IsNullOrEmpty(s)));
        WriteValue(result.NullIf(string.Empty), key);
    }

    /// <summary>
    /// Sets the specified raw configuration value.
    /// </summary>
    /// <param name="value">New value.</param>
    /// <param name="key">Configuration property to modify.</param>
    protected static void WriteValue(string? value, [CallerMemberName] string key = null!) => WriteFullyQualifiedValue(GetFullyQualifiedKey(key)!, value);

    /// <summary>
    /// Returns a boolean YNIndicator configuration value.
    /// </summary>
    /// <param name="key">Property name.</param>
    protected static bool? ReadBoolean([CallerMemberName] string key = null!)
    {
        var rawValue = ReadFullyQualifiedValue(GetFullyQualifiedKey(key));
        if (string.IsNullOrWhiteSpace(rawValue))
            return null;

        // Tries "true"/"false" first and YNIndicator text second; any other text reads as null
        // instead of throwing.
        var span = rawValue.AsSpan().Trim();

        if (bool.TryParse(span, out bool result))
            return result;

        YNIndicator ynResult = default;
        if (YNIndicator.TryParse(span, ref ynResult))
            return (bool)ynResult;

        return null;
    }
    /// <summary>
    /// Sets the specified boolean YNIndicator configuration value.
    /// </summary>
    /// <param name="value">New value.</param>
    /// <param name="key">Configuration property to modify.</param>
    protected static void WriteValue(bool? value, [CallerMemberName] string key = null!) => DefaultWriteValue(GetFullyQualifiedKey(key)!, value);

    /// <summary>
    /// Returns the datetime configuration value.
    /// </summary>
    /// <param name="key">Property name.</param>
    protected static DateTime? ReadDateTime([CallerMemberName] string key = null!)
    {
        var rawValue = ReadFullyQualifiedValue(GetFullyQualifiedKey(key));
        if (string.IsNullOrWhiteSpace(rawValue))
            return null;

        // Values without a zone are treated as UTC, and the result is always returned in UTC;
        // writes use the round-trip "o" format.
        if (DateTime.TryParse(rawValue.AsSpan().Trim(), null, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out var result))
            return result;

        return null;
    }
    /// <summary>
    /// Sets the specified datetime configuration value.
    /// </summary>
    /// <param name="value">New value.</param>
    /// <param name="key">Configuration property to modify.</param>
    protected static void WriteValue(DateTime? value, [CallerMemberName] string key = null!) => WriteFullyQualifiedValue(GetFullyQualifiedKey(key)!, value == null ? string.Empty : value.Value.ToString("o"));

    /// <summary>
    /// Returns the Int32 configuration value.
    /// </summary>
    /// <param name="key">Property name.</param>
    protected static int? ReadInt32([CallerMemberName] string key = null!)
    {
        var rawValue = ReadFullyQualifiedValue(GetFullyQualifiedKey(key));
        if (string.IsNullOrWhiteSpace(rawValue))
            return null;

        if (int.TryParse(rawValue.AsSpan().Trim(), out var result))
            return result;

        return null;
    }
    /// <summary>
    /// Sets the specified Int32 configuration value.
    /// </summary>
    /// <param name="value">New value.</param>
    /// <param name="key">Configuration property to modify.</param>
    protected static void WriteValue(int? value, [CallerMemberName] string key = null!) => DefaultWriteValue(GetFullyQualifiedKey(key)!, value);

    protected static Version? ReadVersion([CallerMemberName] string key = null!)
    {
        var rawValue = ReadFullyQualifiedValue(GetFullyQualifiedKey(key));
        if (string.IsNullOrWhiteSpace(rawValue))
            return null;

        // Unparsable text leaves result null, so a malformed version reads the same as an unset
        // one.
        Version.TryParse(rawValue.AsSpan(), out var result);
        return result;
    }
    protected static void WriteValue(Version? value, [CallerMemberName] string key = null!) => DefaultWriteValue(GetFullyQualifiedKey(key)!, value);

    /// <summary>
    /// Null is stored as an empty string; the other readers treat blank text as unset.
    /// </summary>
    private static void DefaultWriteValue<TValue>(string scopedKey, TValue value) => WriteFullyQualifiedValue(scopedKey, value == null ? string.Empty : value.ToString()!);

    /// <summary>
    /// Example: for a TConfig nested as Outer.Inner and key "Port", this gives "Outer.Inner.Port";
    /// with an empty scope the bare key is used.
    /// </summary>
    private static string? GetFullyQualifiedKey(string? key) => !string.IsNullOrEmpty(rootScope.Value) ? (rootScope.Value + "." + key) : key;
    /// <summary>
    /// Lookups go through the shared cache, whose key comparison ignores case.
    /// </summary>
    private static string? ReadFullyQualifiedValue(string? scopedKey) => ((IReadOnlyDictionary<string, string>)InternalConfig.Cache.Value).GetValueOrDefault(scopedKey!);
    private static void WriteFullyQualifiedValue(string scopedKey, string? value)
    {
        // The database is written before the cache is cleared, so a reload after invalidation
        // picks up the new value.
        DB.Configuration_SetValue(scopedKey, value);
        InternalConfig.Cache.Invalidate();
        AlreFenConfig.OnCacheInvalidated();
    }

    private static string BuildScope()
    {
        // The non-generic AlreFenConfig type uses unscoped keys.
        if (typeof(TConfig) == typeof(AlreFenConfig))
            return string.Empty;

        if (!typeof(TConfig).IsNested)
            return typeof(TConfig).Name;

        var names = new List<string>();
        var c = typeof(TConfig);
        // Walks outward through declaring types, stopping at AlreFenConfig so its name is not part
        // of the scope.
        while (c != null && c != typeof(AlreFenConfig))
        {
            names.Add(c.Name);
            c = c.IsNested ? c.DeclaringType : null;
        }

        // Names were collected innermost first, so they are reversed to read outer to inner.
        names.Reverse();
        return string.Join(".", names);
    }
}
