// Stand-in for the maker's SDK: Privobex.Serialization.EncryptionKey (written from its callers in src/).
using System.Security.Cryptography;

namespace Privobex.Serialization;

/// <summary>A symmetric key, written as hexadecimal text.</summary>
public sealed class EncryptionKey
{
    private readonly byte[] key;

    public EncryptionKey(byte[] key)
    {
        ArgumentNullException.ThrowIfNull(key);
        if (key.Length == 0)
            throw new ArgumentException("The key is empty.", nameof(key));
        this.key = (byte[])key.Clone();
    }

    public static EncryptionKey Generate() => new(RandomNumberGenerator.GetBytes(32));

    public static EncryptionKey Parse(string s) => new(Convert.FromHexString(s.Trim()));

    public byte[] ToByteArray() => (byte[])this.key.Clone();

    public override string ToString() => Convert.ToHexStringLower(this.key);
}
