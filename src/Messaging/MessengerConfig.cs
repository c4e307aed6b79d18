/*
 * Gives shared access to one internal messenger server and the messenger encryption key, which is
 * read from stored configuration or created there.
 */
using System.Text.Json;
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using Privobex.Serialization;
using Privobex.Serialization.Slim;
using Privobex.ServiceMessaging;
using Privobex.Threading;

namespace Privobex.AlreFen.Messaging;

public static class MessengerConfig
{
    /// <summary>
    /// Lazy builds the server on the first GetInternalServer call and then returns the same
    /// instance.
    /// </summary>
    private static readonly Lazy<ServiceMessenger> internalServer = new(ServiceMessenger.CreateInternalServer);

    public static ServiceMessenger GetInternalServer() => internalServer.Value;

    public static EncryptionKey GetKey()
    {
        var configName = "Service.MessengerEncryptionKey";
        var keyValue = DB.Configuration_GetValue(configName)?.Value_Text;
        // A missing or empty stored value makes the method generate a new key and save it. Later
        // calls parse the saved text.
        if (!string.IsNullOrEmpty(keyValue))
            return EncryptionKey.Parse(keyValue);

        var newKey = EncryptionKey.Generate();
        DB.Configuration_SetValue(configName, newKey.ToString());
        return newKey;
    }
}
