// Stand-in for the maker's SDK: Privobex.Security.Encrypter (written from its callers in src/: SharedConfig sets Default from the configured key;
// Persistence uses it for [Persistent(Encrypted = true)] properties).
using System.Security.Cryptography;

namespace Privobex.Security;

/// <summary>AES-GCM encryption under a key derived (SHA-256) from the configured key bytes.</summary>
public sealed class Encrypter
{
    private const int NonceSize = 12;
    private const int TagSize = 16;
    private readonly byte[] key;
    private readonly byte[]? legacyKey;

    public static Encrypter? Default { get; set; }

    /// <param name="legacyKey">An older key that is tried for decryption only; may be null.</param>
    /// <param name="key">The key that encrypts.</param>
    public Encrypter(byte[]? legacyKey, byte[] key)
    {
        ArgumentNullException.ThrowIfNull(key);
        this.key = SHA256.HashData(key);
        this.legacyKey = legacyKey == null ? null : SHA256.HashData(legacyKey);
    }

    public byte[] Encrypt(byte[] plain)
    {
        var result = new byte[NonceSize + TagSize + plain.Length];
        var nonce = result.AsSpan(0, NonceSize);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(this.key, TagSize);
        aes.Encrypt(nonce, plain, result.AsSpan(NonceSize + TagSize), result.AsSpan(NonceSize, TagSize));
        return result;
    }

    public byte[] Decrypt(byte[] data)
    {
        if (data.Length < NonceSize + TagSize)
            throw new CryptographicException("The encrypted value is too short.");
        try
        {
            return Decrypt(this.key, data);
        }
        catch (CryptographicException) when (this.legacyKey != null)
        {
            return Decrypt(this.legacyKey, data);
        }
    }

    private static byte[] Decrypt(byte[] key, byte[] data)
    {
        var plain = new byte[data.Length - NonceSize - TagSize];
        using var aes = new AesGcm(key, TagSize);
        aes.Decrypt(data.AsSpan(0, NonceSize), data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize), plain);
        return plain;
    }
}
