/*
 * Parses a license XML element into a type and a value, and compares licenses with the type
 * matched regardless of case and the value matched exactly.
 */
using System.Xml.Linq;

namespace Privobex.AlreFen.Feeds.NuGet;

/// <summary>
/// Represents a NuGet package license element.
/// </summary>
public sealed class NuGetPackageLicense : IEquatable<NuGetPackageLicense>
{
    public static NuGetPackageLicense Parse(XElement element)
    {
        // A missing element gives a license whose Type and Value are both null.
        if (element == null)
            return new NuGetPackageLicense();

        return new NuGetPackageLicense((string)element.Attribute("type"), element.Value);
    }

    private NuGetPackageLicense()
    {
    }
    private NuGetPackageLicense(string type, string value)
    {
        this.Type = type?.ToLowerInvariant();
        // A blank value is stored as null, so whitespace-only and absent values compare equal.
        this.Value = string.IsNullOrWhiteSpace(value) ? null : value;
    }

    public string Type { get; }
    public string Value { get; }

    public bool Equals(NuGetPackageLicense other) => Equals(this, other);
    public override bool Equals(object obj) => Equals(this, obj as NuGetPackageLicense);

    /// <summary>
    /// Gives an empty string when there is no type, even if a value is set.
    /// </summary>
    public override string ToString() => !string.IsNullOrEmpty(this.Type) ? this.Type + ":" + (this.Value ?? string.Empty) : string.Empty;

    public override int GetHashCode()
    {
        // The type is hashed ignoring case and the value ordinally, matching Equals, so equal
        // licenses always hash equally.
        return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Type ?? string.Empty) ^ StringComparer.Ordinal.GetHashCode(this.Value ?? string.Empty);
    }
    public static bool Equals(NuGetPackageLicense a, NuGetPackageLicense b)
    {
        if (ReferenceEquals(a, b))
            return true;
        else if (a is null || b is null)
            return false;

        return (string.Equals(a.Type, b.Type, StringComparison.OrdinalIgnoreCase) && string.Equals(a.Value, b.Value, StringComparison.Ordinal));
    }
}
