// Stand-in for the maker's SDK: Privobex.Extensibility.FileSystems.FileSystemItem (written from its callers in src/).
namespace Privobex.Extensibility.FileSystems;

/// <summary>
/// A file or directory listed by a <see cref="FileSystem"/>.
/// </summary>
public abstract class FileSystemItem
{
    public abstract string? Name { get; }
    public abstract long? Size { get; }
    public abstract bool IsDirectory { get; }
    public abstract DateTimeOffset? LastModifyTime { get; }
}
