// Stand-in for the maker's SDK: Privobex.IO.Utf8JsonStreamReader (written from its caller src/Feeds/Conda/IndexedCondaRepository.cs).
using System.Buffers;
using System.Text.Json;

namespace Privobex.IO;

/// <summary>A <see cref="Utf8JsonReader"/> over a stream that is read in chunks.</summary>
public ref struct Utf8JsonStreamReader
{
    private readonly Stream stream;
    private byte[] buffer;
    private int dataLength;
    private bool isFinalBlock;
    private Utf8JsonReader reader;

    public Utf8JsonStreamReader(Stream stream, int bufferSize = 64 * 1024)
    {
        this.stream = stream;
        this.buffer = ArrayPool<byte>.Shared.Rent(bufferSize);
        this.dataLength = 0;
        this.isFinalBlock = false;
        this.reader = new Utf8JsonReader(ReadOnlySpan<byte>.Empty, false, default);
    }

    public readonly JsonTokenType TokenType => this.reader.TokenType;

    public bool Read()
    {
        while (!this.reader.Read())
        {
            if (this.isFinalBlock)
                return false;
            this.ReadMore();
        }
        return true;
    }

    public readonly bool ValueTextEquals(ReadOnlySpan<byte> utf8Text) => this.reader.ValueTextEquals(utf8Text);

    public readonly string? GetString() => this.reader.GetString();

    /// <summary>Reads the next complete value (after a property name, the property's value).</summary>
    public JsonElement ParseValue()
    {
        while (true)
        {
            var copy = this.reader;
            if (copy.TrySkip())
                break;
            if (this.isFinalBlock)
                throw new JsonException("Unexpected end of JSON data.");
            this.ReadMore();
        }
        return JsonElement.ParseValue(ref this.reader);
    }

    private void ReadMore()
    {
        int consumed = (int)this.reader.BytesConsumed;
        int remaining = this.dataLength - consumed;
        if (remaining == this.buffer.Length || (consumed == 0 && this.dataLength == this.buffer.Length))
        {
            var larger = ArrayPool<byte>.Shared.Rent(this.buffer.Length * 2);
            this.buffer.AsSpan(consumed, remaining).CopyTo(larger);
            ArrayPool<byte>.Shared.Return(this.buffer);
            this.buffer = larger;
        }
        else
        {
            this.buffer.AsSpan(consumed, remaining).CopyTo(this.buffer);
        }
        this.dataLength = remaining;

        while (this.dataLength < this.buffer.Length)
        {
            int n = this.stream.Read(this.buffer, this.dataLength, this.buffer.Length - this.dataLength);
            if (n == 0)
            {
                this.isFinalBlock = true;
                break;
            }
            this.dataLength += n;
        }
        this.reader = new Utf8JsonReader(this.buffer.AsSpan(0, this.dataLength), this.isFinalBlock, this.reader.CurrentState);
    }

    public void Dispose()
    {
        if (this.buffer.Length > 0)
            ArrayPool<byte>.Shared.Return(this.buffer);
        this.buffer = [];
    }
}
