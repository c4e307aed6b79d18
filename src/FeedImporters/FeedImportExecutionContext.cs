/*
 * Carries the log, feed, options, cancellation token and progress callbacks that
 * FeedImportExecution hands to the import service.
 */
using Privobex.AlreFen.Executions;
using Privobex.AlreFen.Feeds;

namespace Privobex.AlreFen.FeedImporters;

public sealed record FeedImportExecutionContext(
    ManualExecutionLogScope Log,
    Feed Feed,
    object ImportOptions,
    Action<int> SetTotalPackages,
    Action<string> SetDownloadName,
    Action IncrementDownloadIndex,
    CancellationToken CancellationToken
);
