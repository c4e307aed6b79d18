using Privobex.Extensibility.FileSystems;

namespace Privobex.AlreFen.Extensibility.PackageStores;

/// <summary>
/// Base class for implementing package stores that read and write packages to files.
/// </summary>
[Obsolete("Included only for compatiblity with legacy file system storage configuration. Do not use.", error: true)]
public abstract class FileSystemPackageStore : PackageStore
{
    /// <summary>
    /// Gets the file system.
    /// </summary>
    public abstract FileSystem FileSystem { get; }

    /// <summary>
    /// The file system is disposed only on explicit Dispose, not from a finalizer, and before the
    /// base class cleans up.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
            this.FileSystem?.Dispose();

        base.Dispose(disposing);
    }
}
