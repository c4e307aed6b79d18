using System.Text.RegularExpressions;
using static Privobex.AlreFen.Data.TableTypes;

namespace Privobex.AlreFen.Feeds;

public readonly struct DeclaredPackageLicense
{
    public DeclaredPackageLicense(PackageLicenseType type, string? value)
    {
        this.Type = type;
        this.Value = value;
    }

    public PackageLicenseType Type { get; }
    public string? Value { get; }

    public override string ToString()
    {
        if (this.Type == PackageLicenseType.None)
            return "none";
        if (this.Type == PackageLicenseType.Embedded)
            return "package://" + this.Value;

        return this.Value ?? "none";
    }

    public static IReadOnlyCollection<DeclaredPackageLicense> GetSpdxLicenses(IEnumerable<string>? spdxExpressions)
    {
        if (spdxExpressions == null)
            return PrivobexLib.EmptyArray<DeclaredPackageLicense>();

        // Case-insensitive, so "MIT" and "mit" from different expressions collapse to one license.
        var licenses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (string e in spdxExpressions)
        {
            // An expression made only of codes joined by OR, with balanced parentheses, yields one
            // license per code: "(MIT OR Zlib)" gives MIT and Zlib.
            var match = SpdxMatch.Match(e);
            if (match != null && match.Success)
            {
                foreach (var c in match.Groups["code"].Captures)
                {
                    if (!string.IsNullOrEmpty(c?.ToString()))
                        licenses.Add(c.ToString()!);
                }
            }
            else
            {
                // Expressions the pattern rejects, such as "MIT AND Zlib", are kept whole as one
                // license value.
                licenses.Add(e);
            }
        }

        // Empty strings added whole from the input are dropped here.
        return [.. licenses.Where(s => !string.IsNullOrEmpty(s)).Select(s => new DeclaredPackageLicense(PackageLicenseType.SPDX, s))];
    }

    /// <summary>
    /// Only named groups capture; group c counts open parentheses, each ")" pops one, and the final
    /// conditional fails the match if any remain open.
    /// </summary>
    private static readonly LazyRegex SpdxMatch = new LazyRegex(@"^(?>((\s+OR\s+)?(?<c>\()*(?<code>[0-z-_\.]+)(?<-c>\))*)+)(?(c)(?!))$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
}

public static class DeclarePackageLicenseExtensions
{
    public static IEnumerable<PackageLicenseEntry> ToPackageLicenseEntries(this IEnumerable<DeclaredPackageLicense> source)
    {
        ArgumentNullException.ThrowIfNull(source, nameof(source));

        foreach (var license in source)
        {
            if (license.Type == PackageLicenseType.SPDX)
            {
                yield return new PackageLicenseEntry
                {
                    License_Type = "SPDX",
                    Value_Text = license.Value
                };
            }
            else if (license.Type == PackageLicenseType.Url)
            {
                var url = license.Value;
                if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                    url = url["http://".Length..];
                else if (url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    url = url["https://".Length..];

                yield return new PackageLicenseEntry
                {
                    License_Type = "URL",
                    Value_Text = url
                };
            }
        }
    }
}
