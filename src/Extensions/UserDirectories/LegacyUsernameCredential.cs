using System.Security;
using Privobex.Serialization;

#nullable enable

namespace Privobex.AlreFen.Extensions.UserDirectories;

/// <summary>
/// A user name/password credential stored under the legacy type name; AlreFenSdkConfig reads it and converts it to
/// the current <see cref="Privobex.Extensions.Credentials.UsernamePasswordCredentials"/>.
/// </summary>
[PersistFrom("Privobex.Extensibility.Credentials.UsernamePasswordCredentials,Privobex.SDK")]
[PersistFrom("Privobex.Extensibility.Credentials.UsernamePasswordCredentials,PrivobexLib")]
[PersistFrom("Privobex.Extensibility.Credentials.UsernamePasswordCredentials")]
public sealed class LegacyUsernameCredential
{
    [Persistent]
    public string? UserName { get; set; }
    [Persistent(Encrypted = true)]
    public SecureString? Password { get; set; }

    public static explicit operator Privobex.Extensions.Credentials.UsernamePasswordCredentials(LegacyUsernameCredential legacy)
    {
        return new Privobex.Extensions.Credentials.UsernamePasswordCredentials
        {
            UserName = legacy.UserName,
            Password = legacy.Password
        };
    }
}
