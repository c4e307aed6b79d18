using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;

namespace Privobex.AlreFen.Feeds.Rpm
{
    /// <summary>
    /// Contains information on a single part of an RPM version (epoch, version, or release).
    /// </summary>
    public readonly struct RpmVersionPart : IComparable<RpmVersionPart>, IEquatable<RpmVersionPart>, ISpanFormattable
    {
        public RpmVersionPart(string? v)
        {
            this.Value = v;
        }
        public static implicit operator RpmVersionPart(string? s) => new RpmVersionPart(s);

        public string? Value { get; }
        public static bool Equals(RpmVersionPart a, RpmVersionPart b) => Compare(a, b) == 0;
        /// <summary>
        /// Based on the algorithm described at https://rpm.org/docs/4.18.x/manual/manual.html. A summary:
        /// <para>the version string is split into segments whenever a character changes from alphabetical to numerical or from numerical to alphabetical.
        /// Any other character except a tilde (~) or caret (^) serves as a separator; a tilde or caret forms a segment of its own. The segmented version strings are then compared pair-wise
        /// (1st segment of the first version string with the 1st segment of the second one and so on) by the following criteria:
        /// <list type="number">
        /// <item>A tilde represents a lower version than any other segment, including the end of the version string.</item>
        /// <item>A caret represents a higher version than the end of the version string, but a lower version than any other segment.</item>
        /// <item>If both segments are numeric, their integer values are compared.</item>
        /// <item>Otherwise, the segments are compared ordinally.</item>
        /// </list>
        /// </para>
        /// </summary>
        public static int Compare(RpmVersionPart a, RpmVersionPart b)
        {
            // Two null values, or two identical strings, compare as equal before any segmentation
            // happens.
            if (a.Value == b.Value)
                return 0;

            // A missing part sorts below every present part, including an empty string.
            if (a.Value is null) 
                return -1;

            if (b.Value is null)
                return 1;

            // Both inputs are segmented into lists because the loop indexes past the shorter one.
            var segmentsA = GetSegments(a.Value).ToList();
            var segmentsB = GetSegments(b.Value).ToList();

            for (int i = 0; i < Math.Max(segmentsA.Count, segmentsB.Count); i++)
            {
                // Past the end of a list the segment becomes null, which stands for the end of the
                // version string in CompareSegment.
                var v1 = i < segmentsA.Count ? segmentsA[i] : null;
                var v2 = i < segmentsB.Count ? segmentsB[i] : null;

                var segmentCompare = CompareSegment(v1, v2);
                if (segmentCompare != 0)
                    return segmentCompare;
            }

            // Every pair of segments was equal, so the only remaining tiebreak is the segment
            // count.
            return segmentsA.Count.CompareTo(segmentsB.Count);
        }

        public int CompareTo(RpmVersionPart other) => Compare(this, other);
        public bool Equals(RpmVersionPart other) => Equals(this, other);
        public override bool Equals(object? obj) => obj is RpmVersionPart part && this.Equals(part);
        /// <summary>
        /// RPM version normalization cannot produce a unique number, so this is a minimal GetHashCode implementation to
        /// support being able to use this type as a key in a Dictionary (even if the Dictionary will be super slow).
        /// </summary>
        /// <returns>0; no.</returns>
        public override int GetHashCode() => 0;
        public override string ToString() => this.Value ?? string.Empty;

        /// <summary>
        /// Produces a canonical form in which equal versions mostly match: segments are joined by
        /// '.' and numeric segments lose their leading zeros, so "01_a" becomes "1.a".
        /// </summary>
        public string ToUniqueString()
        {
            if (string.IsNullOrEmpty(this.Value))
                return string.Empty;

            var s = new StringBuilder(this.Value.Length);
            var firstSegment = true;
            foreach (var segment in GetSegments(this.Value))
            {
                if (!firstSegment)
                {
                    s.Append('.');
                }
                else
                {
                    firstSegment = false;
                }

                // BigInteger is used because numeric segments can be longer than a long can hold.
                if (BigInteger.TryParse(segment, out var bi))
                {
                    s.Append(bi);
                }
                else
                {
                    s.Append(segment);
                }
            }

            return s.ToString();
        }

        private static int CompareSegment(string? s1, string? s2)
        {
            if (s1 == s2)
                return 0;

            // A tilde sorts below everything, including null (the end of the string). Two tildes
            // never reach this point, because equal strings return earlier.
            if (s1 == "~")
                return -1;

            if (s2 == "~")
                return 1;

            // A caret sorts above the end of the string but below any other segment.
            if (s1 == "^")
                return s2 is null ? 1 : -1;

            if (s2 == "^")
                return s1 is null ? -1 : 1;

            // The integer comparison applies only when both segments are numeric. A null segment
            // fails to parse, so it falls through to the ordinal comparison, where null sorts
            // lowest.
            var isNumeric1 = BigInteger.TryParse(s1, out var bi1);
            var isNumeric2 = BigInteger.TryParse(s2, out var bi2);
            if (isNumeric1 && isNumeric2)
                return bi1.CompareTo(bi2);

            // A numeric segment sorts above an alphabetic one.
            if (isNumeric1 && s2 is not null)
                return 1;

            if (isNumeric2 && s1 is not null)
                return -1;

            // Math.Sign normalizes the result to -1, 0 or 1, because CompareOrdinal can return any
            // magnitude.
            return Math.Sign(string.CompareOrdinal(s1, s2));
        }

        /// <summary>
        /// Splits the string at every switch between digits and letters. A tilde or caret becomes a
        /// segment of its own, and any other character only ends the current segment, so "1.0~rc1"
        /// yields 1, 0, ~, rc, 1.
        /// </summary>
        private static IEnumerable<string?> GetSegments(string source)
        {
            StringBuilder buffer = new StringBuilder();
            var lastWasDigit = false;
            foreach (char ch in source)
            {
                if (ch == '~' || ch == '^')
                {
                    if (buffer.Length > 0)
                    {
                        yield return buffer.ToString();

                        buffer.Clear();
                    }

                    yield return ch.ToString();
                    lastWasDigit = false;
                }
                else if (char.IsAsciiDigit(ch))
                {
                    if (buffer.Length > 0 && !lastWasDigit)
                    {
                        yield return buffer.ToString();

                        buffer.Clear();
                    }

                    buffer.Append(ch);
                    lastWasDigit = true;
                }
                else if (char.IsAsciiLetter(ch))
                {
                    if (buffer.Length > 0 && lastWasDigit)
                    {
                        yield return buffer.ToString();

                        buffer.Clear();
                    }

                    buffer.Append(ch);
                    lastWasDigit = false;
                }
                else
                {
                    if (buffer.Length > 0)
                    {
                        yield return buffer.ToString();

                        buffer.Clear();
                    }

                    // The digit state is reset so that the next run always begins a fresh segment.
                    lastWasDigit = false;
                }
            }

            if (buffer.Length > 0)
                yield return buffer.ToString();
        }

        public bool TryFormat(Span<char> destination, out int charsWritten, ReadOnlySpan<char> format = default, IFormatProvider? provider = null)
        {
            charsWritten = 0;

            // An empty format or "G" writes the raw value, "U" writes the canonical form, and any
            // other format throws.
            if (format.SequenceEqual("G".AsSpan()) || format.Length == 0)
            {
                // A null value copies nothing and reports success with zero characters written.
                if (this.Value?.TryCopyTo(destination) == false)
                {
                    return false;
                }
                else
                {
                    charsWritten = this.Value?.Length ?? 0;
                    return true;
                }
            }
            else if (format.SequenceEqual("U".AsSpan()))
            {
                var normalized = this.ToUniqueString();
                if (normalized.TryCopyTo(destination))
                {
                    charsWritten = normalized.Length;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                throw new ArgumentException("Invalid format.");
            }
        }

        public string ToString(string? format, IFormatProvider? formatProvider) => format switch
        {
            "G" or "" or null => this.Value ?? string.Empty,
            "U" => this.ToUniqueString(),
            _ => throw new ArgumentException("Invalid format.")
        };
    }
}
