using System.Diagnostics.CodeAnalysis;

namespace Privobex.AlreFen;

// The Parse half of PackageVersion<TVersion> (written from its callers in src/).
public sealed partial class PackageVersion<TVersion>
{
    /// <summary>
    /// Text that the version type cannot parse still gives a version: it keeps the text and is not <see cref="Valid"/>.
    /// </summary>
    public static PackageVersion<TVersion> Parse(string s, IFormatProvider? provider)
    {
        ArgumentNullException.ThrowIfNull(s);
        return TVersion.TryParse(s, provider, out var parsed) ? new PackageVersion<TVersion>(s, parsed) : new PackageVersion<TVersion>(s, default!);
    }
    public static PackageVersion<TVersion> Parse(string s) => Parse(s, null);
    public static bool TryParse([NotNullWhen(true)] string? s, [MaybeNullWhen(false)] out PackageVersion<TVersion> result) => TryParse(s, null, out result);
}
