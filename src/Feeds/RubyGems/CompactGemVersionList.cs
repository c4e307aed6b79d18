/*
 * Holds a gem's name, its versions as a sorted set, and a checksum. It converts these to and from
 * a one-line text form: name, comma-separated versions and hex checksum, separated by spaces.
 * FromInfos builds a list from gem info records, TryParse reads the text form and ToString writes
 * it. Two lists are equal when their names match ignoring case, their checksums match and their
 * version sets hold the same versions. A nested formatter writes the checksum as hex or Base64.
 */
using System.Collections.Immutable;
using System.Buffers;
using System.Buffers.Text;
using System.Diagnostics.CodeAnalysis;

namespace Privobex.AlreFen.Feeds.RubyGems;

public sealed class CompactGemVersionList(string name, ImmutableSortedSet<RubyGemVersion> versions, byte[] checksum) : IEquatable<CompactGemVersionList>
{
    public string Name { get; } = name;
    public ImmutableSortedSet<RubyGemVersion> Versions { get; } = versions;
    public byte[] Checksum { get; } = checksum;

    public static bool operator ==(CompactGemVersionList? a, CompactGemVersionList? b)
    {
        if (ReferenceEquals(a, b))
            return true;
        if (a is null || b is null)
            return false;

        return a.Equals(b);
    }

    public static bool operator !=(CompactGemVersionList? a, CompactGemVersionList? b) => !(a == b);

    /// <summary>
    /// Duplicate versions among infos collapse into one entry of the sorted set, and the checksum
    /// comes from GetInfoMD5Hash over the whole collection. A blank name raises
    /// ArgumentNullException and an empty collection raises ArgumentException.
    /// </summary>
    public static CompactGemVersionList FromInfos(string name, IReadOnlyCollection<RubyGemInfo> infos)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentNullException(nameof(name));
        ArgumentNullException.ThrowIfNull(infos);
        if (infos.Count == 0)
            throw new ArgumentException("Cannot generate a compact gem version list from an empty collection.");

        var builder = ImmutableSortedSet.CreateBuilder<RubyGemVersion>();
        foreach (var info in infos)
            builder.Add(info.Version);

        return new CompactGemVersionList(
            name,
            builder.ToImmutable(),
            infos.GetInfoMD5Hash()
        );
    }

    public static bool TryParse(string s, [MaybeNullWhen(false)] out CompactGemVersionList value)
    {
        value = null;
        if (string.IsNullOrWhiteSpace(s))
            return false;

        // Runs of spaces count as one separator, and exactly three tokens must remain, e.g. "demo
        // 1.0.0,1.0.1 0a1b" gives name demo, two versions and checksum bytes 0x0A 0x1B.
        var tokens = s.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (tokens.Length != 3)
            return false;

        var builder = ImmutableSortedSet.CreateBuilder<RubyGemVersion>();
        // A version that fails to parse, or a checksum that is not hex, gives false.
        try
        {
            foreach (var v in tokens[1].Split(','))
                builder.Add(RubyGemVersion.Parse(v));

            value = new CompactGemVersionList(tokens[0], builder.ToImmutable(), Convert.FromHexString(tokens[2]));
        }
        catch (Exception e) when (e is FormatException or ArgumentException or OverflowException)
        {
            value = null;
            return false;
        }
        return true;
    }

    public bool Equals(CompactGemVersionList? other)
    {
        if (ReferenceEquals(this, other))
            return true;
        if (other is null)
            return false;

        // The cheap checks run first, and the count comparison skips SetEquals when the sets
        // cannot match.
        if (!string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase)
            || !this.Checksum.MemoryEquals(other.Checksum)
            || this.Versions.Count != other.Versions.Count)
        {
            return false;
        }

        return this.Versions.SetEquals(other.Versions);
    }

    public override bool Equals(object? obj) => this.Equals(obj as CompactGemVersionList);
    /// <summary>
    /// Uses only parts that Equals compares, so equal lists hash alike; lists that differ only in
    /// which versions they hold share a hash.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(
        StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name), 
        this.Checksum.MemoriesHashCode(), 
        this.Versions.Count
    );
    /// <summary>
    /// Versions appear in sort order. In the interpolated string the checksum goes through
    /// TryFormat with an empty format, so it comes out as lowercase hex, which
    /// Convert.FromHexString in TryParse reads back.
    /// </summary>
    public override string ToString() => $"{this.Name} {string.Join(',', this.Versions)} {new BinaryString(this.Checksum)}";

    /// <summary>
    /// Wraps the checksum bytes for formatting: "b" or "B" gives Base64 and any other format gives
    /// hex.
    /// </summary>
    private readonly struct BinaryString(ReadOnlyMemory<byte> bytes) : ISpanFormattable
    {
        public override string ToString() => this.ToString(null, null);
        public string ToString(string? format, IFormatProvider? formatProvider = null)
        {
            // Without "b" or "B", Convert.ToHexString is used, which produces uppercase hex.
            if (format is "b" or "B")
                return Convert.ToBase64String(bytes.Span);

            return Convert.ToHexString(bytes.Span);
        }

        public bool TryFormat(Span<char> destination, out int charsWritten, ReadOnlySpan<char> format, IFormatProvider? provider = null)
        {
            charsWritten = 0;
            if (format.SequenceEqual("b") || format.SequenceEqual("B"))
            {
                return Convert.TryToBase64Chars(bytes.Span, destination, out charsWritten);
            }

            // Hex is uppercase only for the exact format "X"; an empty or other format gives
            // lowercase, written as two characters per byte.
            if (!TryFormatHex(bytes.Span, destination, format.Length == 1 && format[0] == 'X'))
                return false;
            charsWritten = bytes.Length * 2;
            return true;
        }

        private static bool TryFormatHex(ReadOnlySpan<byte> source, Span<char> destination, bool upper)
        {
            // Values 0 to 9 map to digits and 10 to 15 to letters starting at ten, e.g. byte 0xA7
            // becomes "a7" in lowercase.
            static char formatNibble(int n, char ten) => (char)(n < 10 ? '0' + n : ten + n - 10);
            // Returns false without writing anything when the buffer cannot hold two characters
            // per byte.
            if (destination.Length < source.Length * 2)
                return false;

            var ten = upper ? 'A' : 'a';
            for (var i = 0; i < source.Length; i++)
            {
                destination[i * 2] = formatNibble(source[i] >>> 4, ten);
                destination[i * 2 + 1] = formatNibble(source[i] & 0x0F, ten);
            }

            return true;
        }
    }
}
