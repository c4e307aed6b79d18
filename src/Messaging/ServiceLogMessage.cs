/*
 * A service message that carries one log line and its severity level, in the slim format.
 */
using Privobex.Diagnostics;
using Privobex.Serialization;
using Privobex.ServiceMessaging;

namespace Privobex.AlreFen.Messaging;

[SlimSerializable]
public sealed class ServiceLogMessage : ServiceMessage
{
    public ServiceLogMessage()
    {
    }
    /// <summary>
    /// The parameterless constructor leaves Level at its default value and Message null.
    /// </summary>
    public ServiceLogMessage(MessageLevel level, string message)
    {
        this.Level = level;
        this.Message = message;
    }

    [SlimSerializable]
    public MessageLevel Level { get; set; }
    [SlimSerializable]
    public string Message { get; set; }
}
