/*
 * Exception raised when a package version already exists, carrying its id, version and whether
 * symbols mismatched.
 */
#nullable enable

namespace Privobex.AlreFen.Feeds;

public class PackageAlreadyExistsException : Exception
{
    public PackageAlreadyExistsException(string packageId, string? packageVersion, bool symbolMismatch)
    {
        this.PackageId = packageId;
        this.PackageVersion = packageVersion;
        this.PackageSymbolMismatch = symbolMismatch;
    }

    /// <summary>
    /// Shorthand for the case with no symbol mismatch.
    /// </summary>
    public PackageAlreadyExistsException(string packageId, string? packageVersion)
        : this(packageId, packageVersion, false)
    {
    }

    public PackageAlreadyExistsException(string packageId, string? packageVersion, bool symbolMismatch, string message) : base(message)
    {
        this.PackageId = packageId;
        this.PackageVersion = packageVersion;
        this.PackageSymbolMismatch = symbolMismatch;
    }

    public PackageAlreadyExistsException(string packageId, string? packageVersion, bool symbolMismatch, string message, Exception inner) : base(message, inner)
    {
        this.PackageId = packageId;
        this.PackageVersion = packageVersion;
        this.PackageSymbolMismatch = symbolMismatch;
    }

    public string PackageId { get; }
    public string? PackageVersion { get; }
    public bool PackageSymbolMismatch { get; }

    /// <summary>
    /// Message is overridden, so whatever message a constructor passes to the base is not what this
    /// property returns; the text is always built from PackageId and PackageVersion, e.g. id Foo
    /// and version 1.0 give "The package Foo.1.0 already exists ...".
    /// </summary>
    public override string Message => $"The package {this.PackageId}.{this.PackageVersion} already exists and the current user or service does not have the Feeds_OverwritePackage privilege.";
}
