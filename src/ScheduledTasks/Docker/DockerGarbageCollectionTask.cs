/*
 * Delegates to DockerFeed.GarbageCollectAsync with a null first argument, this task as the second,
 * and a callback that copies progress into PercentComplete; the context is not used.
 */
using System.Threading.Tasks;
using Privobex.Documentation;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Feeds.Docker;
using Privobex.AlreFen.ScheduledTasks;

namespace Privobex.AlreFen.ScheduledTasks.Docker;

[ScheduledTaskProperties("DockerGarbageCollection", "Deletes unreferenced Docker blobs.")]
public sealed class DockerGarbageCollectionTask : ScheduledTaskBase
{
    public override Task ExecuteAsync(ScheduledTaskContext context)
    {
        return DockerFeed.GarbageCollectAsync(null, this, p => this.PercentComplete = p);
    }
}
