// Stand-in for the maker's SDK: the ILogSink extension methods (sink.LogDebug(...), this.LogError(...)). Callers in src/ (e.g. Feeds/Conda/CondaFeed.cs,
// Feeds/Debian/DebianFeed.cs, Feeds/Debian/ReleaseIndex.cs) use them without importing Privobex.Diagnostics, so they sit in the root namespace;
// each hands on to Privobex.Diagnostics.LogSink.
using Privobex.Diagnostics;

namespace Privobex;

public static class LogSinkExtensions
{
    public static void Log(this ILogSink sink, MessageLevel level, string message, string? details = null, string? groupingKey = null, Exception? exception = null)
        => LogSink.Log(sink, level, message, details, groupingKey, exception);

    public static void LogDebug(this ILogSink sink, string message, string? details = null) => LogSink.LogDebug(sink, message, details);
    public static void LogInformation(this ILogSink sink, string message, string? details = null) => LogSink.LogInformation(sink, message, details);
    public static void LogWarning(this ILogSink sink, string message, string? details = null) => LogSink.LogWarning(sink, message, details);
    public static void LogError(this ILogSink sink, string message, string? details = null) => LogSink.LogError(sink, message, details);
    public static void LogError(this ILogSink sink, string message, Exception? exception) => LogSink.LogError(sink, message, exception);
    public static void LogError(this ILogSink sink, Exception exception) => LogSink.LogError(sink, exception);
    public static void LogException(this ILogSink sink, Exception exception) => LogSink.LogException(sink, exception);
}
