/*
 * A legacy package store backed by a DirectoryFileSystem. RootPath reads and writes that file
 * system's root directory, and FileSystem exposes the same instance so that the base class
 * disposes it. Because of Obsolete with error set, any reference to the class fails to compile.
 */
using System.ComponentModel;
using Privobex.Extensibility.FileSystems;
using Privobex.AlreFen.Extensions.FileSystems;

namespace Privobex.AlreFen.Extensibility.PackageStores;

[DisplayName("Default Package Store")]
[Description("Stores packages in a file system directory.")]
[Obsolete("Included only for compatiblity with legacy file system storage configuration. Do not use.", error: true)]
public class DefaultPackageStore : FileSystemPackageStore
{
    private readonly DirectoryFileSystem directoryFileSystem;

    /// <summary>
    /// Both public constructors delegate to the private one, and each creates its own
    /// DirectoryFileSystem.
    /// </summary>
    public DefaultPackageStore() : this(new DirectoryFileSystem()) { }
    public DefaultPackageStore(string rootPath) : this(new DirectoryFileSystem(rootPath)) { }

    private DefaultPackageStore(DirectoryFileSystem directoryFileSystem)
    {
        this.directoryFileSystem = directoryFileSystem;
    }

    public string RootPath
    {
        get => this.directoryFileSystem.RootDirectory;
        set => this.directoryFileSystem.RootDirectory = value;
    }

    public override FileSystem FileSystem => this.directoryFileSystem;
}
