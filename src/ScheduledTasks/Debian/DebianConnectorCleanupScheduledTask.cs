/*
 * Deletes stale files from a Debian connector's local package-index cache. ExecuteAsync validates
 * the context and loads the connector row. IndexRepositoryAsync then builds a DebianConnector and
 * reads its release index. It keeps only cache files whose names match the index's hash values,
 * and it removes every subdirectory of the cache regardless. Deletion failures are logged and do
 * not stop the sweep.
 */
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.Serialization;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Feeds.Debian;

namespace Privobex.AlreFen.ScheduledTasks.Debian;

[ScheduledTaskProperties("DebianConnectorCleanup", "Deletes unused cached package indexes from Debian connectors.")]
public sealed class DebianConnectorCleanupScheduledTask : ScheduledTaskBase
{
    public override async Task ExecuteAsync(ScheduledTaskContext context)
    {
        if (context == null)
            throw new ArgumentNullException(nameof(context));

        // Only connector-scoped runs are supported; a missing connector id or an unknown connector
        // is an argument error.
        if (context.ConnectorId is null)
            throw new ArgumentException($"{nameof(context.ConnectorId)} required in context.");

        var connectorData = await DB.Connectors_GetConnectorAsync(context.ConnectorId, null);
        if (connectorData == null)
            throw new ArgumentException($"No connector found with ID {context.ConnectorId}.");

        await this.IndexRepositoryAsync(connectorData);
    }

    private async Task IndexRepositoryAsync(Data.Tables.Connectors connectorData)
    {
        var connector = new DebianConnector(DebianConnector.GetTrustedKeysFromFeeds(connectorData.Connector_Id), connectorData);

        var root = AlreFenConfig.Storage.DebianPackagesLibrary;
        // The cache folder is the library root plus "C" and the connector id, so connector 42 maps
        // to <root>/C42.
        string prefix = "C", suffix = connector.ConnectorId.ToString();

        var localPath = Path.Combine(root, prefix + suffix);
        LogSink.LogDebug(this, "Local cache path is " + localPath);

        if (!Directory.Exists(localPath))
        {
            LogSink.LogDebug(this, "Cache does not exist.");
            return;
        }

        var cdx = await connector.ReleaseIndex.ValueAsync;
        // SHA512 entries are preferred, and SHA256 is used only when the index has no SHA512 list;
        // with neither, nothing is deleted.
        var hashes = cdx.SHA512 ?? cdx.SHA256;

        if (hashes == null)
        {
            LogSink.LogDebug(this, "No good hashes.");
            return;
        }

        // Each hash's hex text is allowed as-is and with .notfound and .tmp suffixes, so a hash
        // ab12 keeps ab12, ab12.notfound and ab12.tmp.
        var goodNames = hashes.Select(h => new HexString(h.Value.Item2).ToString()).SelectMany(h => new[] { h, h + ".notfound", h + ".tmp" }).ToHashSet();

        foreach (var dir in Directory.GetDirectories(localPath))
        {
            LogSink.LogInformation(this, "Deleting directory " + dir);
            try
            {
                IO.DirectoryEx.Delete(dir);
            }
            catch (Exception ex)
            {
                LogSink.LogError(this, ex.Message, ex.ToString());
            }
        }

        foreach (var file in Directory.GetFiles(localPath))
        {
            if (!goodNames.Contains(Path.GetFileName(file)))
            {
                LogSink.LogInformation(this, "Deleting file " + file);
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    LogSink.LogError(this, ex.Message, ex.ToString());
                }
            }
        }
    }
}
