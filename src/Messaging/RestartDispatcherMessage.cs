/*
 * An empty service message: its type alone is the signal, serialized in the slim format.
 */
using Privobex.Serialization;
using Privobex.ServiceMessaging;

namespace Privobex.AlreFen.Messaging;

[SlimSerializable]
public sealed class RestartDispatcherMessage : ServiceMessage { }
