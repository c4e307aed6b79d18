namespace Privobex.AlreFen;

/// <summary>
/// A variable context that runs a webhook or notifier; read by the $WebhookEvent, $WebhookId and
/// $WebhookName functions.
/// </summary>
public interface IWebhookContext
{
    string WebhookEvent { get; }
    int WebhookId { get; }
    string WebhookName { get; }
}
