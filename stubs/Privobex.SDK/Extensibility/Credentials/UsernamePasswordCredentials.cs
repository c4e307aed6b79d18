// Stand-in for the maker's SDK: Privobex.Extensions.Credentials.UsernamePasswordCredentials (written from its callers in src/).
using System.Security;
using Privobex.Documentation;
using Privobex.Extensibility.Credentials;
using Privobex.Serialization;

namespace Privobex.Extensions.Credentials;

/// <summary>
/// A user name and a password (stored encrypted).
/// </summary>
public sealed class UsernamePasswordCredentials : SecureCredentials
{
    [Persistent]
    public string? UserName { get; set; }
    [Persistent(Encrypted = true)]
    public SecureString? Password { get; set; }

    public override RichDescription GetCredentialDescription() => new(this.UserName ?? string.Empty);
}
