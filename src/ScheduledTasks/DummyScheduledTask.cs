/*
 * Test task that logs once, then idles until cancelled.
 */
using System.Threading.Tasks;
using Privobex.Diagnostics;

namespace Privobex.AlreFen.ScheduledTasks
{
    [ScheduledTaskProperties("Dummy", "Dummy task for testing.")]
    public sealed class DummyScheduledTask : ScheduledTaskBase
    {
        public override async Task ExecuteAsync(ScheduledTaskContext context)
        {
            this.LogDebug("Testing...");
            // The loop ends only when Task.Delay throws because the context token is cancelled.
            while (true)
                await Task.Delay(50, context.CancellationToken);
        }
    }
}
