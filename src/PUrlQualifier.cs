using System.Diagnostics.CodeAnalysis;

namespace Privobex.AlreFen;

/// <summary>
/// The qualifier part of a package URL ("key=value&amp;key2=value2", values escaped), kept with its keys in
/// lowercase and in order so that equal qualifiers have equal text. Written from its callers in src/.
/// </summary>
public readonly struct PUrlQualifier : IEquatable<PUrlQualifier>
{
    private readonly KeyValuePair<string, string>[]? entries;
    private readonly string? text;

    public PUrlQualifier(string? qualifier)
    {
        qualifier = qualifier?.TrimStart('?');
        if (string.IsNullOrEmpty(qualifier))
            return;

        this.entries = qualifier.Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Split('=', 2))
            .Select(p => KeyValuePair.Create(p[0].ToLowerInvariant(), p.Length > 1 ? Uri.UnescapeDataString(p[1]) : string.Empty))
            .OrderBy(p => p.Key, StringComparer.Ordinal)
            .ToArray();
        this.text = this.entries.Length > 0 ? string.Join('&', this.entries.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value))) : null;
    }

    public static implicit operator string?(PUrlQualifier q) => q.text;
    public static bool operator ==(PUrlQualifier a, PUrlQualifier b) => a.Equals(b);
    public static bool operator !=(PUrlQualifier a, PUrlQualifier b) => !a.Equals(b);

    public bool IsEmpty => this.text is null;
    public int Count => this.entries?.Length ?? 0;
    /// <summary>
    /// Gets the unescaped value of a key, or null when the key is absent.
    /// </summary>
    public string? this[string key] => this.TryGetValue(key, out var value) ? value : null;

    public bool ContainsKey(string key) => this.TryGetValue(key, out _);
    public bool TryGetValue(string key, [MaybeNullWhen(false)] out string value)
    {
        foreach (var p in this.entries ?? [])
        {
            if (string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase))
            {
                value = p.Value;
                return true;
            }
        }

        value = null;
        return false;
    }
    /// <summary>
    /// Returns the unescaped entries in key order.
    /// </summary>
    public Dictionary<string, string> ToDictionary() => new(this.entries ?? [], StringComparer.OrdinalIgnoreCase);

    public bool Equals(PUrlQualifier other) => string.Equals(this.text, other.text, StringComparison.OrdinalIgnoreCase);
    public override bool Equals([NotNullWhen(true)] object? obj) => obj is PUrlQualifier q && this.Equals(q);
    public override int GetHashCode() => this.text is null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.text);
    public override string ToString() => this.text ?? string.Empty;
}
