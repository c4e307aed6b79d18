/*
 * Context handed to a manual execution: its id, a cancellation token and a log scope.
 */
using System.Threading;

namespace Privobex.AlreFen.Executions;

public interface IManualExecutionContext
{
    int ExecutionId { get; }
    CancellationToken CancellationToken { get; }
    ManualExecutionLogScope Log { get; }
}
