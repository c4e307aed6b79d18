namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Package hash algorithm: MD5 (0), SHA1, SHA256 or SHA512 (3).
/// </summary>
public enum PackageHashAlgorithm
{
    MD5 = 0,
    SHA1 = 1,
    SHA256 = 2,
    SHA512 = 3
}
