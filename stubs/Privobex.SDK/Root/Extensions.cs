// Stand-in for the maker's SDK: extension methods the callers in src/ use with no namespace of their own (written from those callers).
using System.Diagnostics;
using System.IO.Compression;

namespace Privobex;

public static class PrivobexExtensions
{
    public static SortedList<TKey, T> ToSortedList<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector) where TKey : notnull
    {
        var list = new SortedList<TKey, T>();
        foreach (var item in source)
            list.Add(keySelector(item), item);
        return list;
    }

    public static SortedSet<T> ToSortedSet<T>(this IEnumerable<T> source) => new(source);

    public static DateTime SetKind(this DateTime value, DateTimeKind kind) => DateTime.SpecifyKind(value, kind);

    public static bool IsDirectory(this ZipArchiveEntry entry) => entry.FullName.EndsWith('/') || entry.FullName.EndsWith('\\');

    /// <summary>The entry's full name with forward slashes and no leading slash.</summary>
    public static string NormalizedFullName(this ZipArchiveEntry entry) => entry.FullName.Replace('\\', '/').TrimStart('/');

    /// <summary>Waits for a started process to exit while passing each line of its standard output and error to the handlers.</summary>
    public static async Task SafeWaitForExitAsync(this Process process, Action<string> outputData, Action<string> errorData, CancellationToken cancellationToken = default)
    {
        var stdout = Pump(process.StartInfo.RedirectStandardOutput ? process.StandardOutput : null, outputData);
        var stderr = Pump(process.StartInfo.RedirectStandardError ? process.StandardError : null, errorData);
        await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
        await Task.WhenAll(stdout, stderr).ConfigureAwait(false);

        static async Task Pump(StreamReader? reader, Action<string> handler)
        {
            if (reader == null)
                return;
            string? line;
            while ((line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
                handler(line);
        }
    }
}
