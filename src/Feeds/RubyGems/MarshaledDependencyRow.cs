/*
 * Presents gem rows as generic shapes. MarshaledDependencyRow is a read-only dictionary with the
 * four string keys name, number, platform and dependencies. MarshaledGemRow is a three-item
 * collection of name, version and platform. Both hold fixed values given at construction and
 * define equality over their identifying fields.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Privobex.AlreFen.Feeds.RubyGems;

internal sealed class MarshaledDependencyRow(string name, string version, string platform, object[] dependencies) : IReadOnlyDictionary<object, object?>
{
    /// <summary>
    /// Flattens each dependency into a two-element object array holding the gem name and the
    /// requirement text.
    /// </summary>
    public MarshaledDependencyRow(string name, string version, string platform, IEnumerable<RubyGemDependency> dependencies) : this(
        name: name,
        version: version,
        platform: platform,
        dependencies: dependencies.Select(d => new object[] { d.Gem, d.Requirement.ToString() }).ToArray()
    )
    {
    }

    /// <summary>
    /// Unknown keys, including any key that is not a string, throw KeyNotFoundException here, while
    /// TryGetValue returns false for them.
    /// </summary>
    object? IReadOnlyDictionary<object, object?>.this[object key] => this.GetValueInternal(key, out var value) ? value : throw new KeyNotFoundException();

    public string Name { get; } = name;
    public string Number { get; } = version;
    public string Platform { get; } = platform;
    public object[] Dependencies { get; } = dependencies;

    /// <summary>
    /// Dependencies are left out, so rows with the same name, number and platform are equal;
    /// strings compare with ordinal, case-sensitive equality.
    /// </summary>
    public bool Equals(MarshaledDependencyRow? other) => ReferenceEquals(this, other) || (other != null && this.Name == other.Name && this.Number == other.Number && this.Platform == other.Platform);
    public override bool Equals(object? obj) => this.Equals(obj as MarshaledDependencyRow);
    /// <summary>
    /// XOR of the same three fields that Equals uses, so equal rows hash alike.
    /// </summary>
    public override int GetHashCode() => this.Name.GetHashCode() ^ this.Number.GetHashCode() ^ this.Platform.GetHashCode();

    /// <summary>
    /// Keys, Values and the enumerator all follow the same order: name, number, platform,
    /// dependencies.
    /// </summary>
    IEnumerable<object> IReadOnlyDictionary<object, object?>.Keys
    {
        get
        {
            yield return "name";
            yield return "number";
            yield return "platform";
            yield return "dependencies";
        }
    }
    IEnumerable<object?> IReadOnlyDictionary<object, object?>.Values
    {
        get
        {
            yield return this.Name;
            yield return this.Number;
            yield return this.Platform;
            yield return this.Dependencies;
        }
    }
    int IReadOnlyCollection<KeyValuePair<object, object?>>.Count => 4;

    bool IReadOnlyDictionary<object, object?>.ContainsKey(object key) => key as string is "name" or "number" or "platform" or "dependencies";
    bool IReadOnlyDictionary<object, object?>.TryGetValue(object key, [MaybeNullWhen(false)] out object? value) => this.GetValueInternal(key, out value);
    IEnumerator<KeyValuePair<object, object?>> IEnumerable<KeyValuePair<object, object?>>.GetEnumerator() => this.GetEnumeratorInternal();
    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumeratorInternal();

    private bool GetValueInternal(object key, [MaybeNullWhen(false)] out object value)
    {
        switch (key as string)
        {
            case "name":
                value = this.Name;
                break;
            case "number":
                value = this.Number;
                break;
            case "platform":
                value = this.Platform;
                break;
            case "dependencies":
                value = this.Dependencies;
                break;
            default:
                value = null;
                return false;
        }
        return true;
    }
    private IEnumerator<KeyValuePair<object, object?>> GetEnumeratorInternal()
    {
        yield return new("name", this.Name);
        yield return new("number", this.Number);
        yield return new("platform", this.Platform);
        yield return new("dependencies", this.Dependencies);
    }
}

/// <summary>
/// Exposes a gem row as a three-item non-generic collection; enumeration and CopyTo both give name,
/// version and platform in that order.
/// </summary>
internal sealed class MarshaledGemRow(string name, RubyGemVersion version, string platform) : ICollection, IEquatable<MarshaledGemRow>
{
    public string Name { get; } = name;
    public RubyGemVersion Version { get; } = version;
    public string Platform { get; } = platform;

    int ICollection.Count => 3;
    bool ICollection.IsSynchronized => false;
    object ICollection.SyncRoot => this;

    public bool Equals(MarshaledGemRow? other)
    {
        if (other == null) return false;
        // The type defines no == operator, so this is a reference check.
        if (other == this) return true;
        // Name and platform compare ignoring case, and the version compares through its own
        // Equals.
        return string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase) && object.Equals(this.Version, other.Version) && string.Equals(this.Platform, other.Platform, StringComparison.OrdinalIgnoreCase);
    }
    public override bool Equals(object? obj) => this.Equals(obj as MarshaledGemRow);
    /// <summary>
    /// Platform is left out of the hash; equal rows still hash alike because they share name and
    /// version.
    /// </summary>
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name) ^ this.Version.GetHashCode();

    void ICollection.CopyTo(Array array, int index)
    {
        // Writes three consecutive slots starting at index, so the array needs room from index to
        // index + 2.
        array.SetValue(this.Name, index);
        array.SetValue(this.Version, index + 1);
        array.SetValue(this.Platform, index + 2);
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
        yield return this.Name;
        yield return this.Version;
        yield return this.Platform;
    }
}
