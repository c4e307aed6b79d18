// Stand-in for the maker's SDK: Privobex.Extensibility.Credentials (SecureCredentials, ServiceCredentials; written from their callers in src/).
using Privobex.Documentation;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.Extensibility.Credentials;

/// <summary>
/// Stored secrets (persisted as XML with their [Persistent] properties) that an extension uses
/// to connect to something.
/// </summary>
public abstract class SecureCredentials
{
    /// <summary>
    /// A short description of these credentials for lists, e.g. "Connect with user1".
    /// </summary>
    public abstract RichDescription GetCredentialDescription();

    /// <summary>
    /// Checks the settings (and, where that means something, the connection); valid unless
    /// overridden.
    /// </summary>
    public virtual ValueTask<ValidationResults?> ValidateAsync(CancellationToken cancellationToken = default) => ValueTask.FromResult<ValidationResults?>(true);
}

/// <summary>
/// Credentials for a remote service at <see cref="ServiceUrl"/>.
/// </summary>
public abstract class ServiceCredentials : SecureCredentials
{
    [Persistent]
    public virtual string? ServiceUrl { get; set; }

    /// <summary>
    /// A short description of the service, e.g. its kind and host name.
    /// </summary>
    public abstract RichDescription GetServiceDescription();

    /// <summary>
    /// The host name of <see cref="ServiceUrl"/>; false when it is not an absolute URL.
    /// </summary>
    protected bool TryGetServiceUrlHostName(out string hostName)
    {
        if (Uri.TryCreate(this.ServiceUrl, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host))
        {
            hostName = uri.Host;
            return true;
        }
        hostName = string.Empty;
        return false;
    }
}
