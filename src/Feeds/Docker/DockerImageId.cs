/*
 * Holds an image identifier as raw bytes, converts between those bytes and a hex string, and
 * compares ids by byte content. Parse and TryParse both go through TryParseInternal, which decodes
 * two characters per byte via TryParseHex and TryParseHexCharacter. ToString reverses this with
 * GetHexCharacter in the same nibble order.
 */
using System;
using System.Collections;
using System.Text;
using Privobex.Documentation;

namespace Privobex.AlreFen.Feeds.Docker
{
    public sealed class DockerImageId : IEquatable<DockerImageId>
    {
        /// <summary>
        /// Never null or empty once constructed. It may be shared with the caller when built with
        /// copy set to false, as TryParseInternal does with its fresh array.
        /// </summary>
        private byte[] data;

        public DockerImageId(byte[] rawId, bool copy)
        {
            // An empty array is rejected with the same ArgumentNullException as null.
            if (rawId == null || rawId.Length < 1)
                throw new ArgumentNullException(nameof(rawId));

            if (copy)
            {
                this.data = new byte[rawId.Length];
                rawId.CopyTo(this.data, 0);
            }
            else
            {
                this.data = rawId;
            }
        }
        public DockerImageId(byte[] rawId)
            : this(rawId, true)
        {
        }

        public static bool operator ==(DockerImageId id1, DockerImageId id2) => Equals(id1, id2);
        public static bool operator !=(DockerImageId id1, DockerImageId id2) => !Equals(id1, id2);
        public static DockerImageId Parse(string s)
        {
            Exception exception;
            var id = TryParseInternal(s, out exception);
            if (id == null)
                throw exception;

            return id;
        }
        public static DockerImageId TryParse(string s)
        {
            Exception exception;
            return TryParseInternal(s, out exception);
        }

        /// <summary>
        /// Checks reference identity first, then null, then compares element by element.
        /// GetHashCode uses the same structural comparer, so equal ids hash alike.
        /// </summary>
        public static bool Equals(DockerImageId id1, DockerImageId id2)
        {
            if ((object)id1 == (object)id2)
                return true;

            if ((object)id1 == null || (object)id2 == null)
                return false;

            return StructuralComparisons.StructuralEqualityComparer.Equals(id1.data, id2.data);
        }
        public bool Equals(DockerImageId other) => Equals(this, other);
        public override bool Equals(object obj) => this.Equals(obj as DockerImageId);
        public override int GetHashCode() => StructuralComparisons.StructuralEqualityComparer.GetHashCode(this.data);
        public override string ToString()
        {
            var sb = new StringBuilder(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
            {
                var rawByte = data[i];
                // The low nibble is written before the high nibble, matching TryParseHex: byte
                // 0xBA prints as "ab", and "ab" parses back to 0xBA.
                sb.Append(GetHexCharacter(rawByte & 0x0F));
                sb.Append(GetHexCharacter(rawByte >> 4));
            }

            return sb.ToString();
        }
        /// <summary>
        /// With copy false the caller gets the internal array, and writing to it changes this id
        /// and its hash code.
        /// </summary>
        public byte[] ToArray(bool copy)
        {
            if (copy)
            {
                var d = new byte[this.data.Length];
                this.data.CopyTo(d, 0);
                return d;
            }
            else
            {
                return this.data;
            }
        }
        public byte[] ToArray() => ToArray(true);

        private static DockerImageId TryParseInternal(string s, out Exception exception)
        {            
            // Blank input sets an ArgumentNullException, which Parse throws and TryParse discards.
            if (string.IsNullOrWhiteSpace(s))
            {
                exception = new ArgumentNullException(nameof(s));
                return null;
            }

            // Odd lengths round up, and the last byte then gets only a low nibble: "abc" gives two
            // bytes, 0xBA and 0x0C, which ToString prints as "abc0".
            var data = new byte[(s.Length / 2) + (s.Length % 2)];
            for (int i = 0; i < s.Length; i += 2)
            {
                int b = TryParseHex(s, i);
                if (b < 0)
                {
                    exception = new ArgumentException("Invalid hex string.");
                    return null;
                }

                data[i / 2] = (byte)b;
            }

            exception = null;
            return new DockerImageId(data, false);
        }
        private static int TryParseHex(string s, int offset)
        {
            if (offset >= s.Length)
                throw new ArgumentOutOfRangeException(nameof(offset));

            int a1 = TryParseHexCharacter(s[offset]);
            if (a1 < 0)
                return -1;

            int a2 = 0;
            if (offset < s.Length - 1)
            {
                a2 = TryParseHexCharacter(s[offset + 1]);
                if (a2 < 0)
                    return -1;
            }

            // The first character is the low nibble and the second the high one; a missing second
            // character counts as zero.
            return (a2 << 4) | (a1);
        }
        private static int TryParseHexCharacter(char c)
        {
            if (c >= '0' && c <= '9')
                return c - '0';
            if (c >= 'a' && c <= 'f')
                return 10 + (c - 'a');
            if (c >= 'A' && c <= 'F')
                return 10 + (c - 'A');

            return -1;
        }
        private static char GetHexCharacter(int n)
        {
            if (n >= 0 && n <= 9)
                return (char)(n + (int)'0');
            if (n >= 10 && n <= 15)
                return (char)((n - 10) + (int)'a');

            throw new ArgumentOutOfRangeException(nameof(n));
        }
    }
}
