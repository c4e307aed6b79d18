// Stand-in for the maker's SDK: extension methods the callers in src/ use with no namespace of their own (written from those callers).
using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text.Json;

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

    /// <summary>Byte-wise equality of two arrays (both null counts as equal).</summary>
    public static bool MemoryEquals(this byte[]? a, byte[]? b) => AH.Equals(a, b);

    /// <summary>A hash of the array's contents, consistent with <see cref="MemoryEquals"/>.</summary>
    public static int MemoriesHashCode(this byte[]? data)
    {
        if (data is null)
            return 0;
        var hash = new HashCode();
        hash.AddBytes(data);
        return hash.ToHashCode();
    }

    /// <summary>The named property of a JSON object, or an undefined element when it is missing or the element is no object.</summary>
    public static JsonElement GetPropertyOrDefault(this JsonElement element, string propertyName)
        => element.ValueKind == JsonValueKind.Object && element.TryGetProperty(propertyName, out var value) ? value : default;

    /// <summary>The named property as an Int32, or null when it is missing, not a number or out of range.</summary>
    public static int? GetInt32OrNull(this JsonElement element, string propertyName)
        => element.GetPropertyOrDefault(propertyName) is { ValueKind: JsonValueKind.Number } value && value.TryGetInt32(out var i) ? i : null;

    /// <summary>The named property as an Int64, or null when it is missing, not a number or out of range.</summary>
    public static long? GetInt64OrNull(this JsonElement element, string propertyName)
        => element.GetPropertyOrDefault(propertyName) is { ValueKind: JsonValueKind.Number } value && value.TryGetInt64(out var l) ? l : null;

    /// <summary>Copies the rest of the reader's text to the writer.</summary>
    public static void CopyTo(this TextReader reader, TextWriter writer)
    {
        var buffer = new char[8192];
        int read;
        while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
            writer.Write(buffer, 0, read);
    }

    /// <summary>Enumerates the items of a sequence that a task produces.</summary>
    public static async IAsyncEnumerable<T> ToAsyncEnumerable<T>(this Task<IEnumerable<T>> source, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        foreach (var item in await source.ConfigureAwait(false))
        {
            cancellationToken.ThrowIfCancellationRequested();
            yield return item;
        }
    }
}
