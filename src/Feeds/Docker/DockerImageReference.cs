/*
 * Holds an image reference that is either a DockerDigest or a raw string, and classifies it as a
 * digest, a tag or neither by its stored form. Digest strings are recognised here by shape and are
 * parsed only when compared with a digest.
 */
using System.Text.RegularExpressions;

#nullable enable

namespace Privobex.AlreFen.Feeds.Docker
{
    public struct DockerImageReference : IEquatable<DockerDigest>
    {
        /// <summary>
        /// Matches 1 to 128 characters: a word character first, then word characters, dots or
        /// dashes. A string containing a colon therefore never matches.
        /// </summary>
        private static readonly Regex tagRegex = new Regex(@"^[\w][\w.-]{0,127}$", RegexOptions.Compiled);

        private readonly object rawValue;

        public DockerImageReference(string rawValue)
        {
            this.rawValue = rawValue;
        }
        public DockerImageReference(DockerDigest digest)
        {
            this.rawValue = digest;
        }

        public bool IsDigest
        {
            get
            {
                if (this.rawValue is DockerDigest)
                    return true;

                return isDigestString(this.rawValue as string);
            }
        }
        public bool IsTag
        {
            get
            {
                if (this.rawValue is DockerDigest)
                    return false;

                var s = this.rawValue?.ToString();
                if (string.IsNullOrEmpty(s))
                    return false;

                return tagRegex.IsMatch(s);
            }
        }

        /// <summary>
        /// Parses a digest-shaped string anew on each call. A string that is not digest-shaped is
        /// never equal to a digest.
        /// </summary>
        bool IEquatable<DockerDigest>.Equals(DockerDigest other)
        {
            if (this.rawValue is DockerDigest d)
                return d.Equals(other);

            if (!isDigestString(this.rawValue as string))
                return false;

            var otherDigest = DockerDigest.Parse(this.rawValue as string);
            return otherDigest.Equals(other);
        }

        public static implicit operator DockerImageReference(string? rawValue) => new(rawValue!);
        /// <summary>
        /// A string reference converts back unchanged, a digest converts through its ToString, and
        /// a default instance converts to null.
        /// </summary>
        public static implicit operator string?(DockerImageReference reference) => reference.rawValue as string ?? reference.rawValue?.ToString();

        private static bool isDigestString(string? s)
        {
            if (string.IsNullOrEmpty(s))
                return false;

            var parts = s.Split(new[] { ':' }, 2);
            // Splits at the first colon only. For example, sha256:abcd leaves a 4-character
            // remainder, which is even, so the result is true; latest has no colon, so the result
            // is false.
            return (parts.Length == 2 && (parts[1].Length % 2) == 0);
        }
    }
}
