/*
 * Reads the stream once in 4096-byte chunks and feeds each chunk to both a SHA-1 and a SHA-512
 * hasher, returning the two digests together.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Privobex.AlreFen.Feeds.NuGet
{
    internal static class MultiHasher
    {
        public static async Task<(byte[] Sha1, byte[] Sha512)> ComputeHashAsync(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            using (var sha1 = HashFactory.GetSHA1())
            using (var sha512 = HashFactory.GetSHA512())
            {
                var buffer = new byte[4096];
                var swap = new byte[4096];

                int read = await stream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
                while (read > 0)
                {
                    // The SHA-1 pass writes its output back into buffer, so SHA-512 reads this
                    // copy instead.
                    Buffer.BlockCopy(buffer, 0, swap, 0, read);

                    int offset = 0;
                    // TransformBlock returns how many bytes it consumed, so this loops until the
                    // whole chunk is taken.
                    while (offset < read)
                        offset += sha1.TransformBlock(buffer, offset, read - offset, buffer, offset);

                    offset = 0;
                    while (offset < read)
                        offset += sha512.TransformBlock(swap, offset, read - offset, swap, offset);

                    read = await stream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
                }

                // Zero-length final blocks finish both hashes before Hash is read. An empty stream
                // skips the loop and yields the digests of empty input.
                sha1.TransformFinalBlock(buffer, 0, 0);
                sha512.TransformFinalBlock(swap, 0, 0);

                return (sha1.Hash, sha512.Hash);
            }
        }
    }
}
