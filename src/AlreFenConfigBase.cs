/*
 * Gives derived settings classes typed access to one section of the Configuration table, keyed as
 * "section.name". Reads go through InternalConfig.Cache; the boolean and date readers trim the
 * text and return null when it is blank or does not parse. Each write stores the value, then
 * invalidates the cache and raises AlreFenConfig.OnCacheInvalidated, so the next read sees it.
 */
using Privobex.Data;
using Privobex.AlreFen.Data;

#nullable enable

namespace Privobex.AlreFen;

/// <summary>
/// Instance-based settings section (the older form of <see cref="AlreFenConfig{TConfig}"/>): each value is stored
/// in the Configuration table under "&lt;section&gt;.&lt;name&gt;" and read through the shared settings cache.
/// </summary>
public abstract class AlreFenConfigBase
{
    private readonly string section;

    protected AlreFenConfigBase(string section) => this.section = section;

    protected string? ReadValue(string name) => ((IReadOnlyDictionary<string, string>)InternalConfig.Cache.Value).GetValueOrDefault(this.GetKey(name));

    /// <summary>
    /// "true"/"false" in any letter case come first, then the YNIndicator form; anything else reads
    /// as null.
    /// </summary>
    protected bool? ReadBoolean(string name)
    {
        var rawValue = this.ReadValue(name);
        if (string.IsNullOrWhiteSpace(rawValue))
            return null;

        var span = rawValue.AsSpan().Trim();
        if (bool.TryParse(span, out bool result))
            return result;

        YNIndicator yn = default;
        if (YNIndicator.TryParse(span, ref yn))
            return (bool)yn;

        return null;
    }

    protected DateTime? ReadDateTime(string name)
    {
        var rawValue = this.ReadValue(name);
        if (string.IsNullOrWhiteSpace(rawValue))
            return null;

        // Text with no offset is taken as UTC, and the result is converted to UTC.
        if (DateTime.TryParse(rawValue.AsSpan().Trim(), null, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out var result))
            return result;

        return null;
    }

    protected void WriteValue(string name, string? value)
    {
        DB.Configuration_SetValue(this.GetKey(name), value);
        InternalConfig.Cache.Invalidate();
        AlreFenConfig.OnCacheInvalidated();
    }
    /// <summary>
    /// A null is stored as the empty string, which the readers report as null again.
    /// </summary>
    protected void WriteValue(string name, bool? value) => this.WriteValue(name, value?.ToString() ?? string.Empty);
    /// <summary>
    /// The "o" round-trip format is what ReadDateTime parses back.
    /// </summary>
    protected void WriteValue(string name, DateTime? value) => this.WriteValue(name, value == null ? string.Empty : value.Value.ToString("o"));

    private string GetKey(string name) => this.section + "." + name;
}
