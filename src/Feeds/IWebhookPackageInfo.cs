namespace Privobex.AlreFen.Feeds;

/// <summary>
/// A package as a webhook or notifier sees it: its id and its metadata properties by name.
/// Written from its callers in src/.
/// </summary>
public interface IWebhookPackageInfo
{
    string Id { get; }
    /// <summary>
    /// Returns the value of the named metadata property, or null when the package has no such property.
    /// </summary>
    Task<object?> GetPropertyAsync(string name, CancellationToken cancellationToken);
}
