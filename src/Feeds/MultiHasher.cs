/*
 * Hashes stream data with several algorithms in a single pass, optionally copying it to another
 * stream at the same time. Each overload reads into one pooled buffer, feeds every chunk to every
 * algorithm, then finalizes them all, so each algorithm's Hash is readable afterwards. The two
 * convenience methods at the end build SHA-1 and SHA-512 hashers and run them through these loops.
 */
using System.Buffers;
using System.Security.Cryptography;

namespace Privobex.AlreFen.Feeds;

public static class MultiHasher
{
    public static void ComputeHashes(Stream stream, params HashAlgorithm[] algorithms)
    {
        ArgumentNullException.ThrowIfNull(stream);
        ArgumentNullException.ThrowIfNull(algorithms);

        // Rent may hand back an array larger than 81920 bytes; reads fill the whole rented length,
        // so chunk size can vary, but only the bytesRead prefix is ever hashed.
        byte[] buffer = ArrayPool<byte>.Shared.Rent(80*1024);
        try
        {
            var bytesRead = stream.Read(buffer);
            while (bytesRead > 0)
            {
                foreach (var algorithm in algorithms)
                    algorithm.TransformBlock(buffer, 0, bytesRead, null, 0);

                bytesRead = stream.Read(buffer);
            }

            // An empty final block completes each algorithm; for an empty stream the loop never
            // runs and each hash is that of zero bytes.
            for (var i = 0; i < algorithms.Length; i++)
                algorithms[i].TransformFinalBlock(buffer, 0, 0);
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }
    public static Task ComputeHashesAsync(Stream stream, params HashAlgorithm[] algorithms)
        => ComputeHashesAsync(stream, algorithms, CancellationToken.None);
    /// <summary>
    /// Only the reads observe the token, so a chunk already read is still hashed before the next
    /// read can throw on cancellation.
    /// </summary>
    public static async Task ComputeHashesAsync(Stream stream, HashAlgorithm[] algorithms, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(stream);
        ArgumentNullException.ThrowIfNull(algorithms);

        byte[] buffer = ArrayPool<byte>.Shared.Rent(80*1024);
        try
        {
            var bytesRead = await stream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
            while (bytesRead > 0)
            {
                foreach (var algorithm in algorithms)
                    algorithm.TransformBlock(buffer, 0, bytesRead, null, 0);

                bytesRead = await stream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
            }

            for (var i = 0; i < algorithms.Length; i++)
                algorithms[i].TransformFinalBlock(buffer, 0, 0);
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    public static Task CopyAndComputeHashesAsync(Stream source, Stream target, params HashAlgorithm[] algorithms)
        => CopyAndComputeHashesAsync(source, target, null, algorithms);
    public static Task CopyAndComputeHashesAsync(Stream source, Stream target, Action<long>? reportProgress, params HashAlgorithm[] algorithms)
        => CopyAndComputeHashesAsync(source, target, reportProgress, algorithms, CancellationToken.None);
    /// <summary>
    /// Each chunk is written to target before it is hashed, and reportProgress gets the running
    /// total: reads of 81920 then 1000 bytes report 81920, then 82920.
    /// </summary>
    public static async Task CopyAndComputeHashesAsync(Stream source, Stream target, Action<long>? reportProgress, HashAlgorithm[] algorithms, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(target);
        ArgumentNullException.ThrowIfNull(algorithms);

        byte[] buffer = ArrayPool<byte>.Shared.Rent(80*1024);
        try
        {
            var bytesProcessed = 0L;
            var bytesRead = await source.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
            while (bytesRead > 0)
            {
                await target.WriteAsync(buffer.AsMemory(0, bytesRead), cancellationToken).ConfigureAwait(false);
                bytesProcessed += bytesRead;
                reportProgress?.Invoke(bytesProcessed);

                foreach (var algorithm in algorithms)
                    algorithm.TransformBlock(buffer, 0, bytesRead, null, 0);

                bytesRead = await source.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
            }

            for (var i = 0; i < algorithms.Length; i++)
                algorithms[i].TransformFinalBlock(buffer, 0, 0);
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    /// <summary>
    /// The Hash values are read in the return statement, before the using declarations dispose both
    /// algorithms.
    /// </summary>
    public static async Task<(byte[] sha1Hash, byte[] sha512Hash)> ComputeHashAsync(Stream stream)
    {
        using var sha1 = HashFactory.GetSHA1();
        using var sha512 = HashFactory.GetSHA512();
        await ComputeHashesAsync(stream, sha1, sha512);
        return (sha1.Hash!,sha512.Hash!);
    }
    /// <summary>
    /// Neither stream is disposed here; the result is the SHA-1 of exactly the bytes written to
    /// target.
    /// </summary>
    public static async Task<byte[]> CopyAndComputeSHA1HashAsync(Stream source, Stream target)
    {
        using var sha1 = HashFactory.GetSHA1();
        await CopyAndComputeHashesAsync(source, target, sha1);
        return sha1.Hash!;
    }
}
