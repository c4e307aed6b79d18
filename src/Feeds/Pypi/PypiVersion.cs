/*
 * Parses, orders and serializes Python package version strings. Parse first tries the structured
 * version pattern, which yields a CanonicalPypiVersion with epoch, release, pre, post, dev and
 * local parts. Any other non-blank text becomes a NoncanonicalPypiVersion that behaves like a
 * case-insensitive string. The base class's static Compare and Equals pick the rule: two canonical
 * versions use the field-by-field rules, any other pair falls back to comparing ToString output
 * ignoring case, and null sorts before everything. The JSON converter and IdentityComparer both
 * work on OriginalString, so the input text survives a serialization round trip.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

#nullable enable

namespace Privobex.AlreFen.Feeds.Pypi;

[JsonConverter(typeof(Converter))]
public abstract partial class PypiVersion : IEquatable<PypiVersion>, IComparable<PypiVersion>, IPackageVersion<PypiVersion>, IParsable<PypiVersion>
{
    public abstract bool IsStable { get; }
    public abstract override bool Equals(object? obj);
    public abstract override int GetHashCode();

    private PypiVersion(string originalString)
    {
        this.OriginalString = originalString;
    }

    /// <summary>
    /// All six operators route through the static helpers, so null operands are allowed: two nulls
    /// are equal, and null is less than any version.
    /// </summary>
    public static bool operator ==(PypiVersion? a, PypiVersion? b) => PypiVersion.Equals(a, b);
    public static bool operator !=(PypiVersion? a, PypiVersion? b) => !PypiVersion.Equals(a, b);
    public static bool operator <(PypiVersion? a, PypiVersion? b) => PypiVersion.Compare(a, b) < 0;
    public static bool operator >(PypiVersion? a, PypiVersion? b) => PypiVersion.Compare(a, b) > 0;
    public static bool operator <=(PypiVersion? a, PypiVersion? b) => PypiVersion.Compare(a, b) <= 0;
    public static bool operator >=(PypiVersion? a, PypiVersion? b) => PypiVersion.Compare(a, b) >= 0;

    /// <summary>
    /// Holds the exact text given to Parse, including any leading "v" or surrounding whitespace,
    /// even for canonical versions whose ToString yields a rebuilt form.
    /// </summary>
    public string OriginalString { get; }

    /// <summary>
    /// A prerelease is simply the inverse of IsStable, so a noncanonical version is never reported
    /// as a prerelease.
    /// </summary>
    bool IPackageVersion.IsPrerelease => !this.IsStable;

    /// <summary>
    /// Parses the specified string into a <see cref="PypiVersion"/> object.
    /// </summary>
    /// <param name="s">String to parse.</param>
    /// <returns>Parsed <see cref="PypiVersion"/> object.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="s"/> is null, empty, or consists of only whitespace characters.</exception>
    public static PypiVersion Parse(string s)
    {
        if (string.IsNullOrWhiteSpace(s))
            throw new ArgumentNullException(nameof(s));

        // Parse never fails on non-blank input: text the pattern rejects is kept as a noncanonical
        // version rather than raising a FormatException.
        return
            CanonicalPypiVersion.TryParse(s)
            ?? (PypiVersion)new NoncanonicalPypiVersion(s);
    }

    /// <summary>
    /// Compares the specified <see cref="PypiVersion"/> instances.
    /// </summary>
    /// <param name="a">The first object to compare.</param>
    /// <param name="b">The second object to compare.</param>
    /// <returns>Value indicating the relative order of the specified <see cref="PypiVersion"/> instances.</returns>
    public static int Compare(PypiVersion? a, PypiVersion? b)
    {
        // Reference equality also covers the case where both arguments are null.
        if (object.ReferenceEquals(a, b))
            return 0;

        if (a is null)
            return -1;

        if (b is null)
            return 1;

        // The structured rules apply only when both sides parsed canonically; a canonical version
        // compared with a noncanonical one is ordered by text.
        if (a is CanonicalPypiVersion ca && b is CanonicalPypiVersion cb)
            return ca.CompareTo(cb);

        // For a canonical version ToString is the rebuilt form, so "v1.0-Alpha.2" is compared as
        // "1.0a2" here, not as its original text.
        return string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
    }

    public int CompareTo(PypiVersion? other) => PypiVersion.Compare(this, other);

    /// <summary>
    /// Determines whether the specified <see cref="PypiVersion"/> instances are considered equal.
    /// </summary>
    /// <param name="a">The first object to compare.</param>
    /// <param name="b">The second object to compare.</param>
    /// <returns>Value indicating whether the specified <see cref="PypiVersion"/> instances are considered equal.</returns>
    public static bool Equals(PypiVersion? a, PypiVersion? b)
    {
        if (object.ReferenceEquals(a, b))
            return true;

        if (a is null || b is null)
            return false;

        // Canonical equality is by parts, so "1.0" and "1" are equal because ReleaseNumber ignores
        // trailing zeros.
        if (a is CanonicalPypiVersion ca && b is CanonicalPypiVersion cb)
            return ca.Equals(cb);

        return string.Equals(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
    }

    public bool Equals(PypiVersion? other) => PypiVersion.Equals(this, other);

    /// <summary>
    /// Uses the rebuilt ToString form rather than OriginalString.
    /// </summary>
    string IPackageVersion.ToNormalizedUniqueString() => this.ToString();

    static PypiVersion IParsable<PypiVersion>.Parse(string s, IFormatProvider? provider) => Parse(s);

    /// <summary>
    /// Blank input is the only failure: any other string succeeds because Parse falls back to a
    /// noncanonical version.
    /// </summary>
    static bool IParsable<PypiVersion>.TryParse([NotNullWhen(true)] string? s, IFormatProvider? provider, [MaybeNullWhen(false)] out PypiVersion result)
    {
        if (string.IsNullOrWhiteSpace(s))
        {
            result = null;
            return false;
        }

        result = Parse(s);
        return true;
    }

    private sealed partial class CanonicalPypiVersion : PypiVersion, IEquatable<CanonicalPypiVersion>, IComparable<CanonicalPypiVersion>
    {
        public CanonicalPypiVersion(
            string originalString,
            BigInteger epoch,
            ReleaseNumber release,
            PreReleaseType? preReleaseType,
            BigInteger? preReleaseNumber,
            BigInteger? postReleaseNumber,
            BigInteger? devVersionNumber,
            string? localVersion
        )
            : base(originalString)
        {
            this.Epoch = epoch;
            this.Release = release;
            this.PreType = preReleaseType;
            this.Pre = preReleaseNumber;
            this.Post = postReleaseNumber;
            this.Dev = devVersionNumber;
            this.Local = localVersion;
        }

        public BigInteger Epoch { get; }
        public ReleaseNumber Release { get; }
        public PreReleaseType? PreType { get; }
        public BigInteger? Pre { get; }
        public BigInteger? Post { get; }
        public BigInteger? Dev { get; }
        public string? Local { get; }

        // A post-release is a final release; only pre and dev releases are unstable.
        public override bool IsStable => this.PreType is null && this.Dev is null;
        /// <summary>
        /// Returns the same version with the local part removed; the copy keeps the original
        /// string, so its OriginalString still shows the local suffix.
        /// </summary>
        public PypiVersion Public => this.Local is null ? this : new CanonicalPypiVersion(this.OriginalString, this.Epoch, this.Release, this.PreType, this.Pre, this.Post, this.Dev, null);

        /// <summary>
        /// Same null ordering as the base Compare; non-null pairs go to the instance CompareTo,
        /// which assumes its argument is not null.
        /// </summary>
        public static int Compare(CanonicalPypiVersion? a, CanonicalPypiVersion? b)
        {
            if (object.ReferenceEquals(a, b))
                return 0;

            if (a is null)
                return -1;

            if (b is null)
                return 1;

            return a.CompareTo(b);
        }
        public int CompareTo(CanonicalPypiVersion? other)
        {
            // Parts are compared in priority order, and the first difference decides the result.
            int c;
            // 1. If epochs are different, the one with the larger epoch is greater.
            c = this.Epoch.CompareTo(other!.Epoch);
            if (c != 0)
                return c;

            // 2. If epochs are the same, they are compared by the release segment.
            c = this.Release.CompareTo(other.Release);
            if (c != 0)
                return c;

            // 3. If the release segments are the same, they are ranked in the following order:
            //    dev-release < alpha < beta < rc < final release < post-release

            var compareRest =
                    (this.PreType switch
                    {
                        PreReleaseType.Alpha => 1,
                        PreReleaseType.Beta => 2,
                        PreReleaseType.ReleaseCandidate => 3,
                        _ => this.Post.HasValue
                            ? 5
                            : (this.Dev.HasValue ? 0 : 4)
                    }) - (
                           other.PreType switch
                           {
                               PreReleaseType.Alpha => 1,
                               PreReleaseType.Beta => 2,
                               PreReleaseType.ReleaseCandidate => 3,
                               _ => other.Post.HasValue
                                   ? 5
                                   : (other.Dev.HasValue ? 0 : 4)
                           }
                       );

            // Worked ranks: "1.0.dev1" scores 0, "1.0a1" scores 1, "1.0" scores 4 and "1.0.post1"
            // scores 5, so "1.0a1" minus "1.0" gives 1 - 4 = -3, a negative result. The rank only
            // decides when the kinds differ.
            if (compareRest != 0)
                return compareRest;

            // When the ranks match and this side has a pre-release type, the other side has the
            // same type, and TryParse always sets a number alongside a type, so other.Pre has a
            // value.
            if (this.Pre.HasValue)
            {
                c = this.Pre.Value.CompareTo(other.Pre!.Value);
                if (c != 0)
                    return c;
            }

            // Equal rank can still pair a post-release with a non-post one, for example
            // "1.0a1.post1" against "1.0a1"; the one with a post part sorts later.
            if (this.Post.HasValue)
            {
                if (!other.Post.HasValue)
                    return 1;
            }
            if (!this.Post.HasValue)
            {
                if (other.Post.HasValue)
                    return -1;
            }

            // Only reached when both sides have a post number, so the null-forgiving access is
            // valid.
            if (this.Post.HasValue)
            {
                c = this.Post.Value.CompareTo(other.Post!.Value);
                if (c != 0)
                    return c;
            }

            // A dev release sorts before the same version without a dev part.
            if (this.Dev.HasValue)
            {
                if (!other.Dev.HasValue)
                    return -1;
            }
            if (!this.Dev.HasValue)
            {
                if (other.Dev.HasValue)
                    return 1;
            }

            // Both dev numbers exist here, since the presence checks above already returned when
            // only one side had one.
            if (this.Dev.HasValue)
            {
                c = this.Dev.Value.CompareTo(other.Dev!.Value);
                if (c != 0)
                    return c;
            }

            // 4. If all of the above attributes are the same, then the local version is compared.
            string[] thisLocal = this.Local?.Split('.') ?? [];
            // Local parts were normalized to dot-separated lowercase text at parse time, so
            // splitting on '.' gives the segments; a missing local part becomes an empty array.
            string[] otherLocal = other.Local?.Split('.') ?? [];
            for (int i = 0; i < thisLocal.Length && i < otherLocal.Length; i++)
            {
                bool thisIsNumeric = thisLocal[i].All(c => c is >= '0' and <= '9');
                bool otherIsNumeric = otherLocal[i].All(c => c is >= '0' and <= '9');

                // Numeric segments compare by value, so "10" sorts after "9", which a text
                // comparison would reverse.
                if (thisIsNumeric && otherIsNumeric)
                {
                    c = ParseIntZero(thisLocal[i]).CompareTo(ParseIntZero(otherLocal[i]));
                    if (c != 0)
                        return c;
                }

                // A numeric segment outranks an alphanumeric one, so "+1" sorts after "+abc".
                if (thisIsNumeric != otherIsNumeric)
                    return thisIsNumeric ? 1 : -1;

                c = StringComparer.OrdinalIgnoreCase.Compare(thisLocal[i], otherLocal[i]);
                if (c != 0)
                    return c;
            }

            // When all shared segments match, the one with more segments is greater, so a version
            // without a local part sorts before the same version with one.
            return thisLocal.Length - otherLocal.Length;
        }

        public static bool Equals(CanonicalPypiVersion? a, CanonicalPypiVersion? b)
        {
            if (object.ReferenceEquals(a, b))
                return true;

            if (a is null || b is null)
                return false;

            return a.Equals(b);
        }
        public bool Equals(CanonicalPypiVersion? other)
        {
            // Compares every part, with Release using ReleaseNumber equality that ignores trailing
            // zeros; local parts must match exactly after normalization.
            return
                this.Epoch == other!.Epoch
                && this.Release == other.Release
                && this.PreType == other.PreType
                && this.Pre == other.Pre
                && this.Post == other.Post
                && this.Dev == other.Dev
                && this.Local == other.Local;
        }

        public override bool Equals(object? obj)
        {
            return obj is CanonicalPypiVersion version && this.Equals(version);
        }

        /// <summary>
        /// Hashes only release and epoch, which equal versions always share, so it stays consistent
        /// with Equals; ReleaseNumber's hash also ignores trailing zeros.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(
                this.Release,
                this.Epoch
            );
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            // An epoch of zero is omitted, so "0!1.0" and "1.0" render the same.
            if (!this.Epoch.IsZero)
                sb.Append(this.Epoch).Append('!');

            // The release is printed from the parsed numbers, so leading zeros are dropped ("01.2"
            // prints "1.2") but trailing zeros remain.
            sb.Append(this.Release);

            // Every spelling collapses to a, b or rc; "preview3" prints as "rc3".
            if (this.PreType.HasValue)
                sb.Append(this.PreType switch
                {
                    PreReleaseType.Alpha => "a",
                    PreReleaseType.Beta => "b",
                    PreReleaseType.ReleaseCandidate => "rc",
                    _ => null
                }).Append(this.Pre!.Value);

            // Both post spellings print in the ".postN" form, so "1.0-2" becomes "1.0.post2".
            if (this.Post.HasValue)
                sb.Append(".post").Append(this.Post.Value);

            if (this.Dev.HasValue)
                sb.Append(".dev").Append(this.Dev.Value);

            if (this.Local is not null)
                sb.Append('+').Append(this.Local);

            return sb.ToString();
        }

        public static CanonicalPypiVersion? TryParse(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return null;

            // When the pattern does not match, every group value is the empty string.
            var match = VersionPattern().Match(input);
            if (match is null)
                return null;

            var epoch = ParseIntZero(match.Groups["epoch"].Value);
            // ReleaseNumber.TryParse returns null for an empty string, so this check rejects any
            // input the pattern did not match.
            var release = ReleaseNumber.TryParse(match.Groups["release"].Value);
            if (release == null)
                return null;

            // The pattern admits only these spellings, so every non-empty label reaches one of the
            // arms.
            var pre_l = match.Groups["pre_l"].Value switch
            {
                "" => (PreReleaseType?)null,
                var v when string.Equals(v, "a", StringComparison.OrdinalIgnoreCase) || string.Equals(v, "alpha", StringComparison.OrdinalIgnoreCase) => PreReleaseType.Alpha,
                var v when string.Equals(v, "b", StringComparison.OrdinalIgnoreCase) || string.Equals(v, "beta", StringComparison.OrdinalIgnoreCase) => PreReleaseType.Beta,
                var v when string.Equals(v, "c", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(v, "rc", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(v, "pre", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(v, "preview", StringComparison.OrdinalIgnoreCase) => PreReleaseType.ReleaseCandidate,
            };
            // A pre-release label without a number, as in "1.0a", gets the number zero.
            var pre_n = pre_l is not null ? ParseIntZero(match.Groups["pre_n"].Value) : (BigInteger?)null;
            // The post part counts whenever the post group matched, even with no digits, so
            // "1.0.post" gets post number zero.
            var post = !string.IsNullOrEmpty(match.Groups["post"].Value) ? ParseIntZero(AH.CoalesceString(match.Groups["post_n1"].Value, match.Groups["post_n2"].Value)) : (BigInteger?)null;
            var dev = !string.IsNullOrEmpty(match.Groups["dev"].Value) ? ParseIntZero(match.Groups["dev_n"].Value) : (BigInteger?)null;
            // Hyphens and underscores become dots and letters are lowercased, so "+Ubuntu-1" is
            // stored as "ubuntu.1".
            var local = string.IsNullOrEmpty(match.Groups["local"].Value) ? null : match.Groups["local"].Value.Replace('-', '.').Replace('_', '.').ToLowerInvariant();
            return new CanonicalPypiVersion(input, epoch, release.Value, pre_l, pre_n, post, dev, local);
        }
        /// <summary>
        /// Returns zero for an empty string; if TryParse fails, its result is left at zero as well.
        /// </summary>
        private static BigInteger ParseIntZero(string input)
        {
            if (string.IsNullOrEmpty(input))
                return BigInteger.Zero;

            // NumberStyles.None accepts only plain digits, with no sign, whitespace or separators.
            BigInteger.TryParse(input, NumberStyles.None, NumberFormatInfo.InvariantInfo, out var result);
            return result;
        }

        /// <summary>
        /// Case-insensitive and whitespace-ignoring, so the spaces and # notes inside the pattern
        /// are not part of what it matches; the digit-only pieces let ParseIntZero read each
        /// captured number directly.
        /// </summary>
        [GeneratedRegex(
            """
            ^\s*
            v?
            (?:
                (?:(?<epoch>[0-9]+)!)?                           # epoch
                (?<release>[0-9]+(?:\.[0-9]+)*)                  # release segment
                (?<pre>                                          # pre-release
                    [-_\.]?
                    (?<pre_l>(a|b|c|rc|alpha|beta|pre|preview))
                    [-_\.]?
                    (?<pre_n>[0-9]+)?
                )?
                (?<post>                                         # post release
                    (?:-(?<post_n1>[0-9]+))
                    |
                    (?:
                        [-_\.]?
                        (?<post_l>post|rev|r)
                        [-_\.]?
                        (?<post_n2>[0-9]+)?
                    )
                )?
                (?<dev>                                          # dev release
                    [-_\.]?
                    (?<dev_l>dev)
                    [-_\.]?
                    (?<dev_n>[0-9]+)?
                )?
            )
            (?:\+(?<local>[a-z0-9]+(?:[-_\.] [a-z0-9]+)*))?       # local version
            \s*$
            """,
            RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnorePatternWhitespace | RegexOptions.IgnoreCase
        )]
        private static partial Regex VersionPattern();

#pragma warning disable IDE1006 // Naming Styles
        /// <summary>
        /// Holds each dot-separated release number exactly as parsed, trailing zeros included,
        /// while equality, ordering and hashing treat trailing zeros as absent.
        /// </summary>
        public readonly struct ReleaseNumber : IReadOnlyList<BigInteger>, IEquatable<ReleaseNumber>, IComparable<ReleaseNumber>
        {
            private readonly BigInteger[] numbers;
            private ReleaseNumber(BigInteger[] numbers)
            {
                this.numbers = numbers;
            }

            /// <summary>
            /// Returns a view over the same array without the trailing zeros; all zeros give an
            /// empty view.
            /// </summary>
            private static ArraySegment<BigInteger> TrimTrailingZeroes(BigInteger[] numbers)
            {
                // Counts zeros from the end backwards and stops at the first non-zero number, so
                // [1, 0, 2, 0, 0] gives 2.
                int c = numbers.Reverse().TakeWhile(n => n.IsZero).Count();
                return new ArraySegment<BigInteger>(numbers, 0, numbers.Length - c);
            }
            public bool Equals(ReleaseNumber other)
            {
                return TrimTrailingZeroes(this.numbers).SequenceEqual(TrimTrailingZeroes(other.numbers));
            }
            public int CompareTo(ReleaseNumber other)
            {
                var a = TrimTrailingZeroes(this.numbers);
                var b = TrimTrailingZeroes(other.numbers);

                for (int i = 0; i < a.Count && i < b.Count; i++)
                {
                    int c = a[i].CompareTo(b[i]);
                    if (c != 0)
                        return c;
                }

                return a.Count - b.Count;
            }
            public override bool Equals(object? obj) => obj is ReleaseNumber n && this.Equals(n);
            public static bool operator ==(ReleaseNumber a, ReleaseNumber b) => a.Equals(b);
            public static bool operator !=(ReleaseNumber a, ReleaseNumber b) => !a.Equals(b);
            public static bool operator <(ReleaseNumber a, ReleaseNumber b) => a.CompareTo(b) < 0;
            public static bool operator >(ReleaseNumber a, ReleaseNumber b) => a.CompareTo(b) > 0;
            public static bool operator <=(ReleaseNumber a, ReleaseNumber b) => a.CompareTo(b) <= 0;
            public static bool operator >=(ReleaseNumber a, ReleaseNumber b) => a.CompareTo(b) >= 0;

            public override int GetHashCode()
            {
                int h = 0;
                foreach (var n in TrimTrailingZeroes(this.numbers))
                    h = (h * 17) + n.GetHashCode();
                return h;
            }
            /// <summary>
            /// Prints the untrimmed numbers, so "1.0" prints with its trailing zero even though it
            /// equals "1".
            /// </summary>
            public override string ToString() => string.Join(".", this.numbers);

            public static ReleaseNumber Parse(string input)
            {
                var r = TryParse(input);
                // Compared with null, so the nullable result is checked for a value before it is
                // unwrapped.
                if (r == null)
                    throw new FormatException("Invalid release number.");
                return r.GetValueOrDefault();
            }
            public static ReleaseNumber? TryParse(string input)
            {
                if (string.IsNullOrEmpty(input))
                    return null;

                var parts = input.Split('.');
                var numbers = new List<BigInteger>(parts.Length);
                foreach (var p in parts)
                {
                    // Any empty or non-digit part, as in "1..2" or "1.x", rejects the whole
                    // release.
                    if (!BigInteger.TryParse(p, NumberStyles.None, NumberFormatInfo.InvariantInfo, out var number))
                        return null;

                    numbers.Add(number);
                }

                return new ReleaseNumber(numbers.ToArray());
            }

            public int Count => this.numbers.Length;
            public BigInteger this[int index]
            {
                get
                {
                    if (index < 0)
                        throw new IndexOutOfRangeException("index cannot be negative.");

                    // Positions past the end read as zero, matching the rule that missing trailing
                    // numbers count as zeros.
                    if (index >= this.Count)
                        return BigInteger.Zero;

                    return this.numbers[index];
                }
            }
            /// <summary>
            /// Enumerates the stored numbers, trailing zeros included, unlike the trimmed
            /// comparisons.
            /// </summary>
            public IEnumerator<BigInteger> GetEnumerator() => ((IEnumerable<BigInteger>)this.numbers).GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
        }

        public enum PreReleaseType
        {
            Alpha,
            Beta,
            ReleaseCandidate
        }
#pragma warning restore IDE1006 // Naming Styles
    }

    private sealed class NoncanonicalPypiVersion : PypiVersion, IEquatable<NoncanonicalPypiVersion>, IComparable<NoncanonicalPypiVersion>
    {
        public NoncanonicalPypiVersion(string version) : base(version)
        {
        }

        /// <summary>
        /// Text the pattern rejects has no pre or dev parts to inspect, so it is always treated as
        /// stable.
        /// </summary>
        public override bool IsStable => true;

        /// <summary>
        /// The argument must be non-null; null handling happens only in the base class's static
        /// Compare.
        /// </summary>
        public int CompareTo(NoncanonicalPypiVersion? other)
        {
            return StringComparer.OrdinalIgnoreCase.Compare(this.OriginalString, other!.OriginalString);
        }
        public bool Equals(NoncanonicalPypiVersion? other)
        {
            return string.Equals(this.OriginalString, other!.OriginalString, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object? obj)
        {
            return obj is NoncanonicalPypiVersion version && Equals(version);
        }

        public override string ToString() => this.OriginalString;
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.OriginalString);
    }

    private sealed class Converter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(PypiVersion);
        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            // Non-string tokens and blank strings both read as null instead of failing.
            string? value = reader.Value as string;
            if (string.IsNullOrWhiteSpace(value))
                return null;

            return Parse(value);
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            // Writes the original text, so a value read back by ReadJson parses from the same
            // string it came from.
            writer.WriteValue(((PypiVersion)value!).OriginalString);
        }
    }

    /// <summary>
    /// Treats versions as equal only when their original text matches exactly and case-sensitively,
    /// so "1.0" and "1" stay distinct here even though Equals treats them as equal.
    /// </summary>
    internal sealed class IdentityComparer : IEqualityComparer<PypiVersion>
    {
        public static IdentityComparer Instance { get; } = new();
        private IdentityComparer() { }
        public bool Equals(PypiVersion? x, PypiVersion? y) => x?.OriginalString == y?.OriginalString;
        public int GetHashCode(PypiVersion obj) => obj?.OriginalString.GetHashCode() ?? 0;

    }
}
