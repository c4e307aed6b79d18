// Stand-in for the maker's SDK: Privobex.ServiceMessaging (ServiceMessage, ServiceMessenger; written from their callers in src/). Messages are delivered in process.
using System.Collections.Concurrent;
using Privobex.Diagnostics;
using Privobex.Serialization;

namespace Privobex.ServiceMessaging;

/// <summary>
/// Base of the messages sent between the parts of the product.
/// </summary>
public abstract class ServiceMessage
{
}

/// <summary>
/// A messenger on a channel named by its URL. A message sent by any messenger of the channel is
/// handed, on a worker thread, to every handler of its type that the started messengers of the
/// channel registered; a message with no handler is dropped. All messengers of this stand-in live
/// in the current process.
/// </summary>
public sealed class ServiceMessenger : IDisposable
{
    internal const string InternalUrl = "internal://alrefen";
    private static readonly ConcurrentDictionary<string, MessageChannel> channels = new(StringComparer.OrdinalIgnoreCase);

    private readonly MessageEndpoint endpoint;

    private ServiceMessenger(string url, Func<EncryptionKey>? getKey)
    {
        this.Url = url;
        this.endpoint = new MessageEndpoint(GetChannel(url), getKey);
    }

    internal static MessageChannel GetChannel(string url) => channels.GetOrAdd(url, _ => new MessageChannel());

    public string Url { get; }

    /// <summary>
    /// The messenger of the product's own process.
    /// </summary>
    public static ServiceMessenger CreateInternalServer() => new(InternalUrl, null);

    /// <summary>
    /// A messenger on the channel at <paramref name="url"/>; <paramref name="getKey"/> supplies
    /// the key that every messenger of that channel must share.
    /// </summary>
    public static ServiceMessenger CreateServer(string url, Func<EncryptionKey> getKey)
    {
        ArgumentException.ThrowIfNullOrEmpty(url);
        ArgumentNullException.ThrowIfNull(getKey);
        return new(url, getKey);
    }

    public void AddHandler<TMessage>(Action<TMessage> handler) => this.endpoint.AddHandler(handler);
    public void Start() => this.endpoint.Start();
    public void SendMessage(object message) => this.endpoint.Send(message);
    public void Dispose() => this.endpoint.Dispose();
}

/// <summary>
/// The messengers that share one channel.
/// </summary>
internal sealed class MessageChannel
{
    private readonly object sync = new();
    private MessageEndpoint[] started = [];
    private byte[]? key;

    public void Join(MessageEndpoint endpoint, byte[]? endpointKey)
    {
        lock (this.sync)
        {
            if (endpointKey != null)
            {
                if (this.key != null && this.started.Length > 0 && !this.key.AsSpan().SequenceEqual(endpointKey))
                    throw new InvalidOperationException("The messenger's key does not match the key of the channel.");
                this.key = endpointKey;
            }
            if (!this.started.Contains(endpoint))
                this.started = [.. this.started, endpoint];
        }
    }

    public void Leave(MessageEndpoint endpoint)
    {
        lock (this.sync)
            this.started = [.. this.started.Where(e => e != endpoint)];
    }

    public void Deliver(object message)
    {
        MessageEndpoint[] targets;
        lock (this.sync)
            targets = this.started;
        foreach (var target in targets)
            target.Receive(message);
    }
}

/// <summary>
/// One messenger's handlers and its place on the channel; shared by the two generations of
/// messengers.
/// </summary>
internal sealed class MessageEndpoint(MessageChannel channel, Func<EncryptionKey>? getKey) : IDisposable
{
    private readonly ConcurrentDictionary<Type, ConcurrentQueue<Action<object>>> handlers = new();
    private volatile bool disposed;

    public void AddHandler<TMessage>(Action<TMessage> handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        this.handlers.GetOrAdd(typeof(TMessage), _ => new()).Enqueue(m => handler((TMessage)m));
    }

    public void Start()
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        channel.Join(this, getKey?.Invoke().ToByteArray());
    }

    public void Send(object message)
    {
        ArgumentNullException.ThrowIfNull(message);
        ObjectDisposedException.ThrowIf(this.disposed, this);
        channel.Deliver(message);
    }

    public void Receive(object message)
    {
        if (this.disposed)
            return;
        foreach (var (type, list) in this.handlers)
        {
            if (!type.IsInstanceOfType(message))
                continue;
            foreach (var handler in list)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    if (this.disposed)
                        return;
                    try
                    {
                        handler(message);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(MessageLevel.Error, $"Error handling {message.GetType().Name}: {ex.Message}", "Messenger", ex.ToString(), ex);
                    }
                });
            }
        }
    }

    public void Dispose()
    {
        this.disposed = true;
        channel.Leave(this);
    }
}
