/*
 * Carries the progress of a running execution: the current operation and an optional overall
 * percentage, both marked for slim serialization.
 */
using Privobex.Serialization;

namespace Privobex.AlreFen.Executions;

[SlimSerializable]
public sealed class ActiveExecutionStatus
{
    public ActiveExecutionStatus()
    {
    }

    public ActiveExecutionStatus(OperationStatus currentOperation, int? percentComplete)
    {
        this.CurrentOperation = currentOperation;
        this.OverallPercentComplete = percentComplete;
    }

    public ActiveExecutionStatus(string message, int? percentComplete)
    {
        // The message-only overload wraps the text in an OperationStatus whose other two arguments
        // are null.
        this.CurrentOperation = new OperationStatus(message, null, null);
        this.OverallPercentComplete = percentComplete;
    }

    [SlimSerializable]
    public OperationStatus CurrentOperation { get; set; }
    [SlimSerializable]
    public int? OverallPercentComplete { get; set; }
}
