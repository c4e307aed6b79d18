/*
 * Runs a feed's retention rules through RetentionRunner and fails the execution when the feed is
 * missing or does not support retention.
 */
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.AlreFen.Feeds;
using Privobex.Serialization;

namespace Privobex.AlreFen.Executions;

public sealed class RunRetentionRulesExecution : ManualExecution
{
    [Persistent]
    public int FeedId { get; set; }
    [Persistent]
    public bool DryRun { get; set; }

    public override async Task ExecuteAsync(IManualExecutionContext context)
    {
        using var feed = Feed.GetFeed(this.FeedId)
            ?? throw new ExecutionFailureException($"Feed (id={this.FeedId}) not found.");

        if (feed is not IRetentionFeed retentionFeed)
            throw new ExecutionFailureException($"Feed {feed.FeedName} does not support retention rules.");

        // Nothing is deleted unless all three allow it. If this run asks for a dry run, the global
        // setting forces one, or the feed has retention disabled, the result is a dry run.
        var actualDryRun = this.DryRun || AlreFenConfig.Feeds.RetentionDryRun || !feed.FeedConfig.RetentionRulesEnabled;
        var runner = new RetentionRunner(retentionFeed, context.Log, context.ExecutionId);
        await runner.PerformRetentionAsync(actualDryRun, context.CancellationToken);
    }
}
