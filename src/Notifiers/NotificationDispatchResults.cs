namespace Privobex.AlreFen.Notifiers;

/// <summary>
/// Outcome of one notifier dispatch; ResultCode is what NotifierMan records for it.
/// </summary>
public sealed record NotificationDispatchResults(bool Dispatched, string ResultCode, string? DetailsText)
{
    public static NotificationDispatchResults Success { get; } = new(true, "S", null);
    public static NotificationDispatchResults NotDispatched { get; } = new(false, "N", null);
    public static NotificationDispatchResults Error(string details) => new(false, "F", details);
}
