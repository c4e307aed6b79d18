/*
 * Hash algorithm for Maven artifacts. SHA1 is the zero default here, while PackageHashAlgorithm
 * starts with MD5.
 */
namespace Privobex.AlreFen.Feeds.Maven;

public enum MavenArtifactHashAlgorithm
{
    SHA1 = 0,
    MD5 = 1,
    SHA256 = 2,
    SHA512 = 3
}
