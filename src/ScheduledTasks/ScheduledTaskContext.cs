using System.Threading;

namespace Privobex.AlreFen.ScheduledTasks
{
    /// <summary>
    /// What a scheduled task gets from the execution that runs it; feed and connector come from its ScheduledTasks row.
    /// </summary>
    public sealed class ScheduledTaskContext
    {
        public int ExecutionId { get; init; }
        public int? FeedId { get; init; }
        public int? ConnectorId { get; init; }
        public CancellationToken CancellationToken { get; init; }
    }
}
