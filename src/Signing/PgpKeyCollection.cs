using System.Collections.ObjectModel;

namespace Privobex.AlreFen.Signing;

/// <summary>
/// A set of OpenPGP signing keys, encoded as concatenated secret key rings (readable by PgpSecretKeyRingBundle).
/// </summary>
public sealed class PgpKeyCollection : Collection<PgpKey>
{
    public byte[] Encode()
    {
        using var buffer = new MemoryStream();
        foreach (var key in this)
            key.SecretKeyRing.Encode(buffer);

        return buffer.ToArray();
    }
}
