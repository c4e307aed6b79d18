namespace Privobex.AlreFen.Feeds;

/// <summary>
/// How a package declares its license (see <see cref="DeclaredPackageLicense"/>). Written from its callers in src/.
/// </summary>
public enum PackageLicenseType
{
    /// <summary>The license kind is not known.</summary>
    Unknown,
    /// <summary>The package declares that it has no license.</summary>
    None,
    /// <summary>An SPDX license code.</summary>
    SPDX,
    /// <summary>A URL to the license text.</summary>
    Url,
    /// <summary>A file within the package holds the license text.</summary>
    Embedded
}
