// Stand-in for the maker's SDK: Privobex.IO.PathEx, FileEx, DirectoryEx, MaskingContext and the slim file infos (written from their callers in src/).
namespace Privobex.IO;

/// <summary>Path helpers that accept both '/' and '\' as separators.</summary>
public static class PathEx
{
    private static readonly char[] Separators = ['/', '\\'];

    public static string Combine(string path1, string path2) => Combine(Path.DirectorySeparatorChar, path1, path2);

    public static string Combine(params string?[] paths) => Combine(Path.DirectorySeparatorChar, paths);

    /// <summary>Joins the non-empty parts with exactly one separator between them.</summary>
    public static string Combine(char separator, params string?[] paths)
    {
        string? result = null;
        foreach (var part in paths)
        {
            if (string.IsNullOrEmpty(part))
                continue;
            result = result == null ? part : result.TrimEnd(Separators) + separator + part.TrimStart(Separators);
        }
        return result ?? string.Empty;
    }

    public static string GetDirectoryName(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        var trimmed = path.Length > 1 ? path.TrimEnd(Separators) : path;
        int index = trimmed.LastIndexOfAny(Separators);
        if (index < 0)
            return string.Empty;
        return index == 0 ? trimmed[..1] : trimmed[..index];
    }

    public static string GetFileName(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        return path[(path.LastIndexOfAny(Separators) + 1)..];
    }

    public static bool IsPathRooted(string path) => !string.IsNullOrEmpty(path) && (path[0] == '/' || path[0] == '\\' || Path.IsPathRooted(path));

    /// <summary>Uses one separator throughout and removes empty, "." and ".." segments.</summary>
    public static string MakeCanonical(string path, char separator = '/')
    {
        ArgumentNullException.ThrowIfNull(path);
        var parts = new List<string>();
        foreach (var part in path.Split(Separators, StringSplitOptions.RemoveEmptyEntries))
        {
            if (part == ".")
                continue;
            if (part == ".." && parts.Count > 0 && parts[^1] != "..")
                parts.RemoveAt(parts.Count - 1);
            else
                parts.Add(part);
        }
        var result = string.Join(separator, parts);
        return path.Length > 0 && (path[0] == '/' || path[0] == '\\') ? separator + result : result;
    }
}

/// <summary>Which entries a directory listing includes; <see cref="Default"/> includes all.</summary>
public sealed class MaskingContext
{
    public static MaskingContext Default { get; } = new();

    internal bool IsIncluded(string name) => true;
}

/// <summary>An entry of a directory or archive listing.</summary>
public abstract class SlimFileSystemInfo
{
    protected SlimFileSystemInfo(string name, DateTime lastWriteTimeUtc)
    {
        this.Name = name;
        this.FullName = name;
        this.LastWriteTimeUtc = lastWriteTimeUtc;
    }

    /// <summary>The name given to the constructor (an archive entry's path), or a file's name.</summary>
    public string Name { get; protected init; }
    public string FullName { get; protected init; }
    public DateTime LastWriteTimeUtc { get; }
    public abstract bool IsDirectory { get; }
}

public sealed class SlimFileInfo : SlimFileSystemInfo
{
    public SlimFileInfo(string name, DateTime lastWriteTimeUtc, long size)
        : base(name, lastWriteTimeUtc) => this.Size = size;

    /// <summary>Reads the size and time of an existing file.</summary>
    public SlimFileInfo(string path)
        : this(Path.GetFileName(path), File.GetLastWriteTimeUtc(path), new FileInfo(path).Length) => this.FullName = path;

    public long Size { get; }
    public override bool IsDirectory => false;
    public string DirectoryName => PathEx.GetDirectoryName(this.FullName);
}

public sealed class SlimDirectoryInfo(string name, DateTime lastWriteTimeUtc) : SlimFileSystemInfo(name, lastWriteTimeUtc)
{
    public override bool IsDirectory => true;
}

public static class FileEx
{
    public static Stream Open(string path, FileMode mode, FileAccess access, FileShare share, FileOptions options)
        => new FileStream(path, mode, access, share, 4096, options);

    public static bool Exists(string path) => File.Exists(path);

    public static void Delete(string path)
    {
        if (File.Exists(path))
            File.Delete(path);
    }

    public static void Copy(string source, string target, bool overwrite)
    {
        DirectoryEx.Create(PathEx.GetDirectoryName(target));
        File.Copy(source, target, overwrite);
    }

    public static void Move(string source, string target, bool overwrite)
    {
        DirectoryEx.Create(PathEx.GetDirectoryName(target));
        File.Move(source, target, overwrite);
    }

    public static SlimFileInfo? GetInfo(string path)
    {
        var info = new FileInfo(path);
        return info.Exists ? new SlimFileInfo(info.Name, info.LastWriteTimeUtc, info.Length) : null;
    }

    public static void SetLastWriteTime(string path, DateTime lastWriteTimeUtc) => File.SetLastWriteTimeUtc(path, lastWriteTimeUtc);
}

public static class DirectoryEx
{
    public static void Create(string path)
    {
        if (!string.IsNullOrEmpty(path))
            Directory.CreateDirectory(path);
    }

    public static void Delete(string path)
    {
        if (Directory.Exists(path))
            Directory.Delete(path, true);
    }

    public static bool Exists(string path) => Directory.Exists(path);

    public static void Move(string source, string target) => Directory.Move(source, target);

    public static SlimDirectoryInfo? GetInfo(string path)
    {
        var info = new DirectoryInfo(path);
        return info.Exists ? new SlimDirectoryInfo(info.Name, info.LastWriteTimeUtc) : null;
    }

    /// <summary>The files and directories directly inside a directory.</summary>
    public static IEnumerable<SlimFileSystemInfo> GetFileSystemInfos(string path, MaskingContext context)
    {
        foreach (var info in new DirectoryInfo(path).EnumerateFileSystemInfos())
        {
            if (!context.IsIncluded(info.Name))
                continue;
            yield return info is FileInfo f
                ? new SlimFileInfo(f.Name, f.LastWriteTimeUtc, f.Length)
                : new SlimDirectoryInfo(info.Name, info.LastWriteTimeUtc);
        }
    }
}
