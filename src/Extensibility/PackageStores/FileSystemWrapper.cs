/*
 * Adapts an existing FileSystem into a FileSystemPackageStore by exposing it unchanged through the
 * overridden FileSystem property.
 */
using Privobex.Extensibility.FileSystems;

namespace Privobex.AlreFen.Extensibility.PackageStores
{
    [Obsolete]
    internal sealed class FileSystemWrapper : FileSystemPackageStore
    {
        public FileSystemWrapper(FileSystem fs)
        {
            this.FileSystem = fs;
        }

        public override FileSystem FileSystem { get; }
    }
}
