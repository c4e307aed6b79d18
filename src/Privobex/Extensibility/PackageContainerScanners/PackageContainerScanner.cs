using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.Documentation;

namespace Privobex.Extensibility.PackageContainerScanners;

/// <summary>
/// This extension type is offered only in AlreFen.
/// </summary>
[AppliesTo(PrivobexProduct.AlreFen)]
public abstract class PackageContainerScanner : ILogSink
{
    /// <summary>
    /// Occurs when a message is logged.
    /// </summary>
    public event EventHandler<LogMessageEventArgs>? MessageLogged;

    /// <summary>
    /// Logs a message to the log.
    /// </summary>
    /// <param name="message"><see cref="IMessage"/> indicating the message level and text.</param>
    public void Log(IMessage message)
    {
        // The event is raised synchronously on the logging thread. With no subscribers the message
        // is dropped.
        this.MessageLogged?.Invoke(this, new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData));
    }

    /// <summary>
    /// Scans for inventory.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns></returns>
    public abstract Task<ScannerResults> ScanAsync(CancellationToken cancellationToken);
    /// <summary>
    /// Gets a rich description of the extension.
    /// </summary>
    /// <returns></returns>
    public abstract RichDescription GetDescription();
}
