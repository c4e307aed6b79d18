// Stand-in for the maker's SDK: Privobex.Messaging (the older ServiceMessageBase and ServiceMessenger; written from their callers in src/). Messages are delivered in process.
using Privobex.ServiceMessaging;

namespace Privobex.Messaging;

/// <summary>
/// Base of the messages of the older messenger.
/// </summary>
[Serializable]
public abstract class ServiceMessageBase
{
}

/// <summary>
/// The older messenger: a messenger on the product's internal channel (see
/// <see cref="ServiceMessaging.ServiceMessenger"/>), started when it is created.
/// </summary>
public sealed class ServiceMessenger : IDisposable
{
    private readonly MessageEndpoint endpoint = new(ServiceMessaging.ServiceMessenger.GetChannel(ServiceMessaging.ServiceMessenger.InternalUrl), null);

    public ServiceMessenger() => this.endpoint.Start();

    public void AddHandler<TMessage>(Action<TMessage> handler) => this.endpoint.AddHandler(handler);
    public void SendMessage(object message) => this.endpoint.Send(message);
    public void Dispose() => this.endpoint.Dispose();
}
