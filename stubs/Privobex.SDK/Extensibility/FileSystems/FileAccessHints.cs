// Stand-in for the maker's SDK: Privobex.Extensibility.FileSystems.FileAccessHints (written from its callers in src/).
namespace Privobex.Extensibility.FileSystems;

/// <summary>
/// How a file is going to be used. The callers use several names for the same hint.
/// </summary>
[Flags]
public enum FileAccessHints
{
    None = 0,
    Default = None,
    Asynchronous = 1,
    SequentialScan = 2,
    Sequential = SequentialScan,
    SequentialWrite = SequentialScan,
    RandomAccess = 4,
    Random = RandomAccess
}
