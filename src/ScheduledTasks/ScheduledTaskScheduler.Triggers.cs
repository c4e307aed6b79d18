/*
 * Turns each set one-shot rebuild flag in the feed configuration into a queued manual execution,
 * clears that flag, and sets queued when any was queued.
 */
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Executions;
using Privobex.Serialization;

namespace Privobex.AlreFen.ScheduledTasks;

partial class ScheduledTaskScheduler
{
    /// <summary>
    /// The one-shot rebuild triggers (DeleteFeedExecution, DockerFeed) each queue their manual execution once.
    /// </summary>
    static partial void QueueTriggeredExecutions(ref bool queued)
    {
        if (AlreFenConfig.Feeds.TriggerDockerMetadataRebuild)
        {
            QueueManualExecution(new RebuildDockerMetadataExecution(), "Rebuild Docker Metadata");
            // The flag is cleared only after queueing succeeds, so a throw leaves it set and the
            // next scheduler pass retries; clearing it stops later passes from queueing it again.
            AlreFenConfig.Feeds.TriggerDockerMetadataRebuild = false;
            queued = true;
        }
        if (AlreFenConfig.Feeds.TriggerHelmChartMetadataRebuild)
        {
            QueueManualExecution(new RebuildHelmChartMetadataExecution(), "Rebuild Helm Chart Metadata");
            AlreFenConfig.Feeds.TriggerHelmChartMetadataRebuild = false;
            queued = true;
        }
        if (AlreFenConfig.Feeds.TriggerApkChecksumRebuild)
        {
            QueueManualExecution(new GenerateApkChecksumsExecution(), "Generate APK Checksums");
            AlreFenConfig.Feeds.TriggerApkChecksumRebuild = false;
            queued = true;
        }
    }

    private static void QueueManualExecution(ManualExecution execution, string name)
    {
        // Mode "O" with the serialized execution as its payload, unlike scheduled runs, which
        // carry a task id instead.
        DB.Executions_CreateExecution(DateTime.UtcNow, "O", null, name, Persistence.SerializeToPersistedObjectXml(execution));
    }
}
