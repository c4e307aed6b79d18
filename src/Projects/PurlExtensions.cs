/*
 * Converts a stored package URL row into a PackageVersionId and maps the stored feed type name to
 * a package URL type string. NuGet, Chocolatey and PowerShell all map to "nuget", Universal maps
 * to "upack" and RubyGems to "gem".
 */
using System;
using Privobex.AlreFen.Data;

namespace Privobex.AlreFen.Projects;

public static class PurlExtensions
{
    public static PackageVersionId FromTable(this IPUrlTable p)
    {
        ArgumentNullException.ThrowIfNull(p, nameof(p));
        // Name, group and the stored package id form the name part, and the stored qualifier text
        // is passed through with the version.
        return new PackageVersionId(
            new PackageNameId(ConvertAlreFenFeedType(p.PackageType_Name), p.Package_Name, p.PackageGroup_Name, p.Package_Id),
            p.Package_Version,
            p.Qualifier_Text
        );
    }
    /// <summary>
    /// Matching ignores case; a null type throws, and an unlisted type such as "Foo" passes through
    /// as "foo".
    /// </summary>
    private static string ConvertAlreFenFeedType(string feedType)
    {
        ArgumentNullException.ThrowIfNull(feedType, nameof(feedType));
        if (feedType.Equals("NuGet", StringComparison.OrdinalIgnoreCase) ||
            feedType.Equals("Chocolatey", StringComparison.OrdinalIgnoreCase) ||
            feedType.Equals("PowerShell", StringComparison.OrdinalIgnoreCase))
        {
            return "nuget";
        }
        if (feedType.Equals("npm", StringComparison.OrdinalIgnoreCase))
            return "npm";
        if (feedType.Equals("Maven", StringComparison.OrdinalIgnoreCase))
            return "maven";
        if (feedType.Equals("RubyGems", StringComparison.OrdinalIgnoreCase))
            return "gem";
        if (feedType.Equals("PyPI", StringComparison.OrdinalIgnoreCase))
            return "pypi";
        if (feedType.Equals("RPM", StringComparison.OrdinalIgnoreCase))
            return "rpm";
        if (feedType.Equals("Conda", StringComparison.OrdinalIgnoreCase))
            return "conda";
        if (feedType.Equals("Universal", StringComparison.OrdinalIgnoreCase))
            return "upack";
        
        // Unknown types pass through in lowercase.
        return feedType.ToLowerInvariant();
    }
}
