using System.Security.Cryptography;

namespace Privobex.AlreFen;

/// <summary>
/// Each call returns a new hash instance that the caller owns and must dispose. Hash objects are
/// not thread-safe, so they should not be shared.
/// </summary>
public static class HashFactory
{
    /// <summary>
    /// Creates an SHA512 hash object.
    /// </summary>
    /// <returns>SHA512 hash object.</returns>
    public static SHA512 GetSHA512()
    {
        return SHA512.Create();
    }
    /// <summary>
    /// Gets an SHA1 hash object.
    /// </summary>
    /// <returns>SHA-1 hash object.</returns>
    public static SHA1 GetSHA1()
    {
        return SHA1.Create();
    }
    public static MD5 GetMD5()
    {
        return MD5.Create();
    }
    public static SHA256 GetSHA256()
    {
        return SHA256.Create();
    }
}
