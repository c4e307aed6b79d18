// Stand-in for the maker's SDK: Privobex.Security.SerializableSHA256 (written from its caller src/Feeds/Docker/DockerFeed.cs):
// a SHA-256 (FIPS 180-4) whose intermediate state can be saved and resumed, e.g. across the chunks of a resumable upload.
// State layout: 8 big-endian hash words, the 64-bit message length in bytes, then the unprocessed tail (< 64 bytes).
using System.Buffers.Binary;
using System.Numerics;

namespace Privobex.Security;

public sealed class SerializableSHA256 : IDisposable
{
    private static readonly uint[] K =
    [
        0x428a2f98, 0x71374491, 0xb5c0fbcf, 0xe9b5dba5, 0x3956c25b, 0x59f111f1, 0x923f82a4, 0xab1c5ed5,
        0xd807aa98, 0x12835b01, 0x243185be, 0x550c7dc3, 0x72be5d74, 0x80deb1fe, 0x9bdc06a7, 0xc19bf174,
        0xe49b69c1, 0xefbe4786, 0x0fc19dc6, 0x240ca1cc, 0x2de92c6f, 0x4a7484aa, 0x5cb0a9dc, 0x76f988da,
        0x983e5152, 0xa831c66d, 0xb00327c8, 0xbf597fc7, 0xc6e00bf3, 0xd5a79147, 0x06ca6351, 0x14292967,
        0x27b70a85, 0x2e1b2138, 0x4d2c6dfc, 0x53380d13, 0x650a7354, 0x766a0abb, 0x81c2c92e, 0x92722c85,
        0xa2bfe8a1, 0xa81a664b, 0xc24b8b70, 0xc76c51a3, 0xd192e819, 0xd6990624, 0xf40e3585, 0x106aa070,
        0x19a4c116, 0x1e376c08, 0x2748774c, 0x34b0bcb5, 0x391c0cb3, 0x4ed8aa4a, 0x5b9cca4f, 0x682e6ff3,
        0x748f82ee, 0x78a5636f, 0x84c87814, 0x8cc70208, 0x90befffa, 0xa4506ceb, 0xbef9a3f7, 0xc67178f2
    ];

    private readonly uint[] h = new uint[8];
    private readonly byte[] block = new byte[64];
    private int blockLength;
    private ulong length;

    public SerializableSHA256() => this.Initialize(null);

    /// <summary>Starts over, or resumes from a state returned by <see cref="GetState"/>.</summary>
    public void Initialize(byte[]? state)
    {
        this.Hash = null;
        if (state == null)
        {
            uint[] initial = [0x6a09e667, 0xbb67ae85, 0x3c6ef372, 0xa54ff53a, 0x510e527f, 0x9b05688c, 0x1f83d9ab, 0x5be0cd19];
            initial.CopyTo(this.h, 0);
            this.length = 0;
            this.blockLength = 0;
            return;
        }
        if (state.Length < 40 || state.Length >= 40 + 64)
            throw new ArgumentException("Invalid SHA-256 state.", nameof(state));
        for (int i = 0; i < 8; i++)
            this.h[i] = BinaryPrimitives.ReadUInt32BigEndian(state.AsSpan(i * 4));
        this.length = BinaryPrimitives.ReadUInt64BigEndian(state.AsSpan(32));
        this.blockLength = state.Length - 40;
        state.AsSpan(40).CopyTo(this.block);
    }

    public byte[] GetState()
    {
        var state = new byte[40 + this.blockLength];
        for (int i = 0; i < 8; i++)
            BinaryPrimitives.WriteUInt32BigEndian(state.AsSpan(i * 4), this.h[i]);
        BinaryPrimitives.WriteUInt64BigEndian(state.AsSpan(32), this.length);
        this.block.AsSpan(0, this.blockLength).CopyTo(state.AsSpan(40));
        return state;
    }

    public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[]? outputBuffer, int outputOffset)
    {
        this.Update(inputBuffer.AsSpan(inputOffset, inputCount));
        if (outputBuffer != null && (!ReferenceEquals(inputBuffer, outputBuffer) || inputOffset != outputOffset))
            Buffer.BlockCopy(inputBuffer, inputOffset, outputBuffer, outputOffset, inputCount);
        return inputCount;
    }

    public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
    {
        this.Update(inputBuffer.AsSpan(inputOffset, inputCount));
        ulong bitLength = this.length * 8;
        Span<byte> padding = stackalloc byte[72];
        padding.Clear();
        padding[0] = 0x80;
        int padLength = (this.blockLength < 56 ? 56 : 120) - this.blockLength;
        BinaryPrimitives.WriteUInt64BigEndian(padding[padLength..], bitLength);
        this.Update(padding[..(padLength + 8)]);
        var hash = new byte[32];
        for (int i = 0; i < 8; i++)
            BinaryPrimitives.WriteUInt32BigEndian(hash.AsSpan(i * 4), this.h[i]);
        this.Hash = hash;
        return inputBuffer.AsSpan(inputOffset, inputCount).ToArray();
    }

    /// <summary>The hash, after <see cref="TransformFinalBlock"/>.</summary>
    public byte[]? Hash { get; private set; }

    private void Update(ReadOnlySpan<byte> data)
    {
        this.length += (ulong)data.Length;
        while (data.Length > 0)
        {
            int n = Math.Min(64 - this.blockLength, data.Length);
            data[..n].CopyTo(this.block.AsSpan(this.blockLength));
            this.blockLength += n;
            data = data[n..];
            if (this.blockLength == 64)
            {
                this.ProcessBlock();
                this.blockLength = 0;
            }
        }
    }

    private void ProcessBlock()
    {
        Span<uint> w = stackalloc uint[64];
        for (int i = 0; i < 16; i++)
            w[i] = BinaryPrimitives.ReadUInt32BigEndian(this.block.AsSpan(i * 4));
        for (int i = 16; i < 64; i++)
        {
            uint s0 = BitOperations.RotateRight(w[i - 15], 7) ^ BitOperations.RotateRight(w[i - 15], 18) ^ (w[i - 15] >> 3);
            uint s1 = BitOperations.RotateRight(w[i - 2], 17) ^ BitOperations.RotateRight(w[i - 2], 19) ^ (w[i - 2] >> 10);
            w[i] = w[i - 16] + s0 + w[i - 7] + s1;
        }
        uint a = this.h[0], b = this.h[1], c = this.h[2], d = this.h[3], e = this.h[4], f = this.h[5], g = this.h[6], hh = this.h[7];
        for (int i = 0; i < 64; i++)
        {
            uint t1 = hh + (BitOperations.RotateRight(e, 6) ^ BitOperations.RotateRight(e, 11) ^ BitOperations.RotateRight(e, 25)) + ((e & f) ^ (~e & g)) + K[i] + w[i];
            uint t2 = (BitOperations.RotateRight(a, 2) ^ BitOperations.RotateRight(a, 13) ^ BitOperations.RotateRight(a, 22)) + ((a & b) ^ (a & c) ^ (b & c));
            hh = g; g = f; f = e; e = d + t1; d = c; c = b; b = a; a = t1 + t2;
        }
        this.h[0] += a; this.h[1] += b; this.h[2] += c; this.h[3] += d; this.h[4] += e; this.h[5] += f; this.h[6] += g; this.h[7] += hh;
    }

    public void Dispose()
    {
    }
}
