// Stand-in for the maker's SDK: Privobex.Diagnostics (MessageLevel, IMessage, ILogSink, ILogger, LogMessageEventArgs, Logger, LogSink, LogSinkShim), written from their callers in src/.
// The process-wide log (Logger) goes to the console.
namespace Privobex.Diagnostics;

/// <summary>Severity of a log message; the numeric values are what the database stores.</summary>
public enum MessageLevel
{
    Debug = 0,
    Information = 10,
    Warning = 20,
    Error = 30
}

public interface IMessage
{
    MessageLevel Level { get; }
    string Message { get; }
    string? Category { get; }
    string? Details { get; }
    object? ContextData { get; }
}

public interface IDetailedMessage : IMessage
{
    Exception? Exception { get; }
    string? GroupingKey { get; }
}

/// <summary>Something that accepts log messages.</summary>
public interface ILogSink
{
    void Log(IMessage message);
}

/// <summary>A log that raises an event for every message.</summary>
public interface ILogger
{
    event EventHandler<LogMessageEventArgs> MessageLogged;
    void Log(MessageLevel logLevel, string message);
}

public class LogMessageEventArgs : EventArgs, IDetailedMessage
{
    public LogMessageEventArgs(MessageLevel level, string message)
        : this(level, message, null, null, null, null)
    {
    }

    public LogMessageEventArgs(MessageLevel level, string message, string? category, string? details, object? contextData, Exception? exception = null)
    {
        this.Level = level;
        this.Message = message;
        this.Category = category;
        this.Details = details;
        this.ContextData = contextData;
        this.Exception = exception;
    }

    public MessageLevel Level { get; }
    public string Message { get; }
    public string? Category { get; }
    public string? Details { get; }
    public object? ContextData { get; }
    public Exception? Exception { get; }
    public string? GroupingKey { get; init; }
}

/// <summary>The process-wide log; messages at or above <see cref="MinimumLevel"/> are written to the console.</summary>
public static class Logger
{
    private static readonly object ConsoleLock = new();

    public static MessageLevel MinimumLevel { get; set; } = MessageLevel.Information;

    /// <summary>Raised for every message logged here, whatever its level.</summary>
    public static event EventHandler<LogMessageEventArgs>? MessageLogged;

    public static void Debug(string message) => Log(MessageLevel.Debug, message);
    public static void Information(string message) => Log(MessageLevel.Information, message);
    public static void Warning(string message) => Log(MessageLevel.Warning, message);
    public static void Error(string message) => Log(MessageLevel.Error, message);

    public static void Log(MessageLevel level, string message, string? category = null, string? details = null, Exception? ex = null)
        => Log(new LogMessageEventArgs(level, message, category, details, null, ex));

    /// <summary>Creates a message that supplies the category and context data of messages logged with it.</summary>
    public static IMessage CreateTemplate(string category, object? contextData = null)
        => new LogMessageEventArgs(MessageLevel.Debug, string.Empty, category, null, contextData);

    public static void Log(IMessage message, IMessage? template)
    {
        if (template == null)
        {
            Log(message);
            return;
        }
        Log(new LogMessageEventArgs(
            message.Level,
            message.Message,
            message.Category ?? template.Category,
            message.Details,
            message.ContextData ?? template.ContextData,
            (message as IDetailedMessage)?.Exception));
    }

    public static void Log(IMessage message)
    {
        if (message is null)
            return;
        MessageLogged?.Invoke(null, message as LogMessageEventArgs
            ?? new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData, (message as IDetailedMessage)?.Exception));
        if (message.Level < MinimumLevel)
            return;

        var category = string.IsNullOrEmpty(message.Category) ? string.Empty : $" [{message.Category}]";
        var line = $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} {message.Level}{category}: {message.Message}";
        lock (ConsoleLock)
        {
            Console.WriteLine(line);
            if (message.Level >= MessageLevel.Warning && !string.IsNullOrEmpty(message.Details) && message.Details != message.Message)
                Console.WriteLine(message.Details);
        }
    }
}

/// <summary>Logging helpers for <see cref="ILogSink"/>, called as <c>LogSink.LogError(sink, ...)</c>; the same helpers are
/// extension methods of <see cref="Privobex.LogSinkExtensions"/> (root namespace, since callers use them without importing this one).</summary>
public static class LogSink
{
    public static void Log(ILogSink sink, MessageLevel level, string message, string? details = null, string? groupingKey = null, Exception? exception = null)
        => sink?.Log(new LogMessageEventArgs(level, message, null, details, null, exception) { GroupingKey = groupingKey });

    public static void LogDebug(ILogSink sink, string message, string? details = null) => Log(sink, MessageLevel.Debug, message, details);
    public static void LogInformation(ILogSink sink, string message, string? details = null) => Log(sink, MessageLevel.Information, message, details);
    public static void LogWarning(ILogSink sink, string message, string? details = null) => Log(sink, MessageLevel.Warning, message, details);
    public static void LogError(ILogSink sink, string message, string? details = null) => Log(sink, MessageLevel.Error, message, details);
    public static void LogError(ILogSink sink, string message, Exception? exception) => Log(sink, MessageLevel.Error, message, exception?.ToString(), exception: exception);
    public static void LogError(ILogSink sink, Exception exception) => LogError(sink, exception.Message, exception);
    public static void LogException(ILogSink sink, Exception exception) => LogError(sink, exception.Message, exception);
}

/// <summary>Logging helpers for <see cref="ILogger"/>.</summary>
public static class LoggerExtensions
{
    public static void LogDebug(this ILogger logger, string message) => logger.Log(MessageLevel.Debug, message);
    public static void LogInformation(this ILogger logger, string message) => logger.Log(MessageLevel.Information, message);
    public static void LogWarning(this ILogger logger, string message, string? details = null) => logger.Log(MessageLevel.Warning, details == null ? message : message + Environment.NewLine + details);
    public static void LogError(this ILogger logger, string message, string? details = null) => logger.Log(MessageLevel.Error, details == null ? message : message + Environment.NewLine + details);
    public static void LogError(this ILogger logger, string message, Exception? exception) => logger.LogError(message, exception?.ToString());
    public static void LogError(this ILogger logger, Exception exception) => logger.LogError(exception.Message, exception);
}

/// <summary>An <see cref="ILogSink"/> that passes messages to a delegate; <see cref="Null"/> drops them.</summary>
public sealed class LogSinkShim : ILogSink
{
    private readonly Action<IMessage>? log;

    public LogSinkShim(Action<IMessage>? log) => this.log = log;

    public static LogSinkShim Null { get; } = new(null);

    public void Log(IMessage message) => this.log?.Invoke(message);
}

