/*
 * A service message that carries one execution ID, in the slim format.
 */
using Privobex.Serialization;
using Privobex.ServiceMessaging;

namespace Privobex.AlreFen.Messaging;

[SlimSerializable]
public sealed class GetExecutionStatusMessage : ServiceMessage
{
    public GetExecutionStatusMessage()
    {
    }
    public GetExecutionStatusMessage(int executionId)
    {
        this.ExecutionId = executionId;
    }

    /// <summary>
    /// This is left at 0 when the parameterless constructor is used and nothing sets it.
    /// </summary>
    [SlimSerializable]
    public int ExecutionId { get; set; }
}
