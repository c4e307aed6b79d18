using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Privobex.IO;
using Newtonsoft.Json;

namespace Privobex.AlreFen.Feeds.Docker
{
    /// <summary>
    /// Represents a SHA256 digest of a Docker image.
    /// </summary>
    public sealed class DockerDigest : IEquatable<DockerDigest>
    {
        // Docker uses SHA256 so per https://docs.docker.com/engine/reference/commandline/images/:
        // "NOTE: Only sha256 has full support. Usage of any other digests is currently considered internal."

        private readonly byte[] hash;

        /// <summary>
        /// Initializes a new instance of the <see cref="DockerDigest"/> class.
        /// </summary>
        /// <param name="algorithm">The algorithm used to compute this digest.</param>
        /// <param name="hash">The byte representation of this digest.</param>
        public DockerDigest(string algorithm, byte[] hash)
        {
            // An empty algorithm is rejected as well as a null one. The hash array is stored
            // without copying.
            if (string.IsNullOrEmpty(algorithm)) throw new ArgumentNullException(nameof(algorithm));
            this.hash = hash ?? throw new ArgumentNullException(nameof(hash));

            this.Algorithm = algorithm;
        }

        public static bool operator ==(DockerDigest value1, DockerDigest value2)
        {
            return DockerDigest.Equals(value1, value2);
        }
        public static bool operator !=(DockerDigest value1, DockerDigest value2)
        {
            return !DockerDigest.Equals(value1, value2);
        }

        /// <summary>
        /// Gets the algorithm used to calculate the digest.
        /// </summary>
        public string Algorithm { get; }
        /// <summary>
        /// Gets the hash of the digest.
        /// </summary>
        public ReadOnlyCollection<byte> Hash => Array.AsReadOnly(this.hash);
        /// <summary>
        /// Gets a value indicating whether the digest is SHA256.
        /// </summary>
        public bool IsSHA256 => string.Equals(this.Algorithm, "sha256", StringComparison.OrdinalIgnoreCase) || string.Equals(this.Algorithm, "tarsum.v1+sha256", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// Parses a Docker digest from a string.
        /// </summary>
        /// <param name="s">Digest string to parse.</param>
        /// <returns>Parsed Docker digest.</returns>
        public static DockerDigest Parse(string s) => Parse(s, false);
        /// <summary>
        /// Tries to parse a Docker digest from a string.
        /// </summary>
        /// <param name="s">Digest string to parse.</param>
        /// <returns>Parsed Docker digest, or null if the string cannot be parsed.</returns>
        public static DockerDigest TryParse(string s) => Parse(s, true);
        /// <summary>
        /// Shared parser. When tryParse is true, every failure returns null instead of throwing.
        /// </summary>
        private static DockerDigest Parse(string s, bool tryParse)
        {
            DockerDigest err(Exception ex)
            {
                if (tryParse) return null;
                throw ex;
            }

            if (string.IsNullOrEmpty(s))
                return err(new ArgumentNullException(nameof(s)));

            // Splits at the first ':' only. For example, "sha256:0aFF" gives the bytes 0x0A and
            // 0xFF, and "tarsum.v1+sha256:..." keeps the whole prefix as the algorithm.
            var parts = s.Split(new[] { ':' }, 2);
            if (parts.Length != 2)
                return err(new FormatException("Missing : in digest string."));

            // An odd number of hex characters cannot form whole bytes.
            if ((parts[1].Length % 2) != 0)
                return err(new FormatException("Hash string must be an even number of characters."));

            var hash = new byte[parts[1].Length / 2];
            for (var i = 0; i < hash.Length; i++)
            {
                // An invalid hex character fails the parse.
                int hi, lo;
                try
                {
                    hi = ParseHex(parts[1][i * 2]);
                    lo = ParseHex(parts[1][i * 2 + 1]);
                }
                catch (FormatException ex)
                {
                    return err(ex);
                }
                hash[i] = (byte)((hi << 4) | lo);
            }

            // The algorithm name is only checked for being empty, and an empty hash such as "sha256:" is accepted.
            if (string.IsNullOrEmpty(parts[0]))
                return err(new ArgumentNullException("algorithm"));
            return new DockerDigest(parts[0], hash);
        }

        /// <summary>
        /// Indicates whether the specified digests are considered equal.
        /// </summary>
        /// <param name="value1">Value 1.</param>
        /// <param name="value2">Value 2.</param>
        /// <returns>True if the digests are equal; otherwise false.</returns>
        public static bool Equals(DockerDigest value1, DockerDigest value2)
        {
            if (value1 is null && value2 is null)
                return true;
            if (value1 is null || value2 is null)
                return false;

            // Algorithm names are compared without regard to case, so "SHA256:ab" equals
            // "sha256:ab".
            if (!string.Equals(value1.Algorithm, value2.Algorithm, StringComparison.OrdinalIgnoreCase))
                return false;

            return AH.Equals(value1.hash, value2.hash);
        }
        /// <summary>
        /// Indicates whether the current digest is considered equal to another digest.
        /// </summary>
        /// <param name="other">Digest to compare with this instance.</param>
        /// <returns>True if the digests are equal; otherwise false.</returns>
        public bool Equals(DockerDigest other) => DockerDigest.Equals(this, other);
        /// <summary>
        /// Indicates whether the current digest is equal to another object. 
        /// If the other object is a DockerDigest, an element-based comparison is performed (as with <see cref="Equals(DockerDigest)"/>).
        /// </summary>
        /// <param name="obj">Object to compare with this instance.</param>
        /// <returns>True if the objects are equal; otherwise false.</returns>
        public override bool Equals(object obj) => Equals(obj as DockerDigest);
        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            // Uses the first four hash bytes as the hash code. Digests shorter than that all hash
            // to 0.
            if ((this.hash?.Length ?? 0) < 4)
                return 0;

            return BitConverter.ToInt32(this.hash, 0);
        }
        /// <summary>
        /// Returns a string representation of this digest (i.e. <code>sha256:abcdef...</code>).
        /// </summary>
        /// <returns>String representation of the digest.</returns>
        public override string ToString()
        {
            // Hex output is always lowercase, so parsing "sha256:0AFF" and formatting it again
            // gives "sha256:0aff".
            var sb = new StringBuilder(this.Algorithm.Length + 1 + (this.hash.Length * 2));

            sb.Append(this.Algorithm);
            sb.Append(':');
            foreach (var b in this.hash)
            {
                sb.Append(FormatHexDigit((b >> 4) & 0x0F));
                sb.Append(FormatHexDigit(b & 0x0F));
            }

            return sb.ToString();
        }
        /// <summary>
        /// Returns a string containing the hash (without algorithm) of this digest (i.e. <code>abcdef...</code>), 
        /// with a maximum length of 1,000.
        /// </summary>
        /// <returns>String containing the hash of the digest.</returns>
        public string ToHashString() => this.ToHashString(1000);
        /// <summary>
        /// Returns a string containing the hash (without algorithm) of this digest (i.e. <code>abcdef...</code>)
        /// </summary>
        /// <param name="maxLength">Maximum length of the string to generate.</param>
        /// <returns>String containing the hash of the digest.</returns>
        public string ToHashString(int maxLength)
        {
            var sb = new StringBuilder(this.hash.Length * 2);
            foreach (var b in this.hash)
            {
                sb.Append(FormatHexDigit((b >> 4) & 0x0F));
                sb.Append(FormatHexDigit(b & 0x0F));
            }
            if (maxLength < sb.Length) return sb.ToString(0, maxLength);
            return sb.ToString();
        }

        /// <summary>
        /// Accepts both uppercase and lowercase hex digits.
        /// </summary>
        private static int ParseHex(char c)
        {
            if ('0' <= c && c <= '9') return c - '0';
            if ('a' <= c && c <= 'f') return c - 'a' + 10;
            if ('A' <= c && c <= 'F') return c - 'A' + 10;
            throw new FormatException("Invalid hex digit in hash string.");
        }
        /// <summary>
        /// Only values from 0 to 15 are valid. The callers mask with 0x0F.
        /// </summary>
        private static char FormatHexDigit(int d)
        {
            if (0x0 <= d && d <= 0x9) return (char)('0' + d);
            if (0xA <= d && d <= 0xF) return (char)('a' + d - 0xA);
            throw new ArgumentOutOfRangeException();
        }
    }
}
