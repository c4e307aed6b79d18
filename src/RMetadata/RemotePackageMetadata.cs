using Privobex.AlreFen.Licenses;

namespace Privobex.AlreFen.RMetadata;

/// <summary>
/// Describes a remote package's license, deprecation and listing state; null values for the flags
/// mean the source did not report them.
/// </summary>
public sealed class RemotePackageMetadata
{
    /// <summary>
    /// Gets the license declaration for the associated package.
    /// </summary>
    public required PackageLicenseDeclaration License { get; init; }

    /// <summary>
    /// Gets a value that determines whether the package has been marked as deprecated.
    /// </summary>
    public bool? Deprecated { get; init; }

    /// <summary>
    /// Gets a value that indicates why the package has been deprecated.
    /// </summary>
    public string? DeprecatedReason { get; init; }

    /// <summary>
    /// Gets a value that determines whether the package is listed.
    /// </summary>
    public bool? Listed { get; init; }
}
