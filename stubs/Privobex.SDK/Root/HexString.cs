// Stand-in for the maker's SDK: Privobex.HexString (written from its callers in src/; they import no common SDK namespace, so it sits in the root).
namespace Privobex;

/// <summary>Bytes that are written as lower-case hexadecimal text; compared by value.</summary>
public sealed class HexString : IEquatable<HexString>
{
    private readonly byte[] bytes;

    public HexString(byte[] bytes) => this.bytes = bytes ?? throw new ArgumentNullException(nameof(bytes));

    public HexString(ReadOnlySpan<byte> bytes) => this.bytes = bytes.ToArray();

    public int Length => this.bytes.Length;

    public static HexString Parse(string s) => new(Convert.FromHexString(s ?? throw new ArgumentNullException(nameof(s))));

    public static bool TryParse(string? s, out HexString value)
    {
        value = null!;
        if (s == null || s.Length % 2 != 0)
            return false;
        var buffer = new byte[s.Length / 2];
        if (Convert.FromHexString(s, buffer, out _, out _) != System.Buffers.OperationStatus.Done)
            return false;
        value = new HexString(buffer);
        return true;
    }

    public byte[] ToByteArray() => (byte[])this.bytes.Clone();

    public ReadOnlySpan<byte> AsSpan() => this.bytes;

    public override string ToString() => Convert.ToHexStringLower(this.bytes);

    public bool Equals(HexString? other) => other is not null && this.bytes.AsSpan().SequenceEqual(other.bytes);

    public override bool Equals(object? obj) => obj is HexString h && this.Equals(h);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.AddBytes(this.bytes);
        return hash.ToHashCode();
    }

    public static bool operator ==(HexString? a, HexString? b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(HexString? a, HexString? b) => !(a == b);
}
