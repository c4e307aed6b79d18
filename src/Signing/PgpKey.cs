using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace Privobex.AlreFen.Signing;

/// <summary>
/// An OpenPGP signing key: a secret key ring with one unprotected RSA master key.
/// </summary>
public sealed class PgpKey(PgpSecretKeyRing secretKeyRing)
{
    public PgpSecretKeyRing SecretKeyRing { get; } = secretKeyRing;

    /// <summary>
    /// Generates an RSA key of the given size for signing, self-certified for the user id, stored without a passphrase.
    /// </summary>
    public static PgpKey Generate(int keySize, string userId)
    {
        var random = new SecureRandom();
        var generator = new RsaKeyPairGenerator();
        generator.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(0x10001), random, keySize, 80));
        var keyPair = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, generator.GenerateKeyPair(), DateTime.UtcNow);

        var hashed = new PgpSignatureSubpacketGenerator();
        hashed.SetKeyFlags(false, PgpKeyFlags.CanSign | PgpKeyFlags.CanCertify);
        hashed.SetPreferredHashAlgorithms(false, [(int)HashAlgorithmTag.Sha512, (int)HashAlgorithmTag.Sha256]);

        var ringGenerator = new PgpKeyRingGenerator(
            PgpSignature.PositiveCertification,
            keyPair,
            userId,
            SymmetricKeyAlgorithmTag.Null,
            HashAlgorithmTag.Sha256,
            (char[]?)null,
            false,
            hashed.Generate(),
            null,
            random
        );

        return new PgpKey(ringGenerator.GenerateSecretKeyRing());
    }
}
