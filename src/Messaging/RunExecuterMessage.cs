/*
 * A service message that names an executer to run, with optional arguments, in the slim format.
 */
using Privobex.Diagnostics;
using Privobex.Serialization;
using Privobex.ServiceMessaging;

namespace Privobex.AlreFen.Messaging;

[SlimSerializable]
public sealed class RunExecuterMessage : ServiceMessage
{
    public RunExecuterMessage()
    {
    }
    public RunExecuterMessage(string name, object arguments = null)
    {
        this.ExecuterName = name;
        this.Arguments = arguments;
    }

    [SlimSerializable]
    public string ExecuterName { get; set; }
    /// <summary>
    /// This is typed as object, so it can hold any value. It stays null when the constructor's
    /// default is used.
    /// </summary>
    [SlimSerializable]
    public object Arguments { get; set; }
}
