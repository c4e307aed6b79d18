/*
 * Lists the hash algorithms, SHA1 and MD5, that a Maven artifact hash can use.
 */
namespace Privobex.AlreFen.Maven
{
    public enum MavenArtifactHashAlgorithm
    {
        SHA1,
        MD5
    }
}
