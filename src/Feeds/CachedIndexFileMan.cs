using Privobex.AlreFen.Data;
using Privobex.Web;

#nullable enable

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Static management class for cached index files.
/// </summary>
public static class CachedIndexFileMan
{
    /// <summary>
    /// Gets the path of the index file for a connector.
    /// </summary>
    /// <param name="connectorId">Connector ID.</param>
    /// <returns>Path on file system.</returns>
    public static string GetIndexFilePath(int connectorId) => Path.Combine(AlreFenConfig.Storage.LocalStoragePath, "Connectors", $"C{connectorId}", "index.sqlite3");

    /// <summary>
    /// Opens the index file for a connector.
    /// </summary>
    /// <typeparam name="TConnector">Connector type.</typeparam>
    /// <typeparam name="TFile">Index file type.</typeparam>
    /// <param name="connector">Connector instance.</param>
    /// <returns>Index file object.</returns>
    public static TFile OpenIndexFile<TConnector, TFile>(TConnector connector)
        where TConnector : Connector, ILocalIndexFileConnector
        where TFile : CachedIndexFile, ICachedIndexFile<TFile, TConnector>
    {
        // Each call creates a new manager and returns a newly opened file. The caller owns the
        // result and must dispose it.
        return new CachedIndexFileMan<TConnector, TFile>(connector).OpenIndexFile();
    }

    /// <summary>
    /// Queues an operation to update the local index file.
    /// </summary>
    /// <param name="connectorId">Connector ID.</param>
    public static void QueueBackgroundUpdate(int connectorId)
    {
        // Inside a web request, the work is queued with the hosting environment so it receives a
        // shutdown token. Otherwise it runs on the thread pool with no cancellation.
        if (AhHttpContext.Current is not null)
        {
            AhHostingEnvironment.QueueBackgroundWorkItem(t => UpdateConnectorIndexAsync(connectorId, t));
        }
        else
        {
            // The task is discarded on purpose. Failures are logged inside
            // UpdateConnectorIndexAsync and are never observed here.
            _ = Task.Run(() => UpdateConnectorIndexAsync(connectorId));
        }
    }

    private static async Task UpdateConnectorIndexAsync(int connectorId, CancellationToken cancellationToken = default)
    {
        var connectorInfo = await DB.Connectors_GetConnectorAsync(connectorId).ConfigureAwait(false);
        // A connector deleted between queueing and running is skipped without any error.
        if (connectorInfo is null)
            return;

        var connector = Connector.GetConnector(connectorInfo);
        // Connectors without a local index file have nothing to update, so queueing one of them is
        // harmless.
        if (connector is not ILocalIndexFileConnector indexFileConnector)
            return;

        try
        {
            await indexFileConnector.UpdateIndexAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Privobex.Diagnostics.LogSink.LogError(connector, "Local index file update failure: " + ex.Message, ex);
        }
    }
}
