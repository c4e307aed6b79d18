using System.Security.Cryptography;

namespace Privobex.AlreFen.Feeds.RubyGems;

/// <summary>
/// Extensions to assist in processing gem infos.
/// </summary>
public static class RubyGemInfoExtensions
{
    /// <summary>
    /// Writes the gem infos as an RubyInfo-formatted document to a stream.
    /// </summary>
    /// <param name="infos">The info lines to write.</param>
    /// <param name="stream">The stream to write to.</param>
    public static void WriteInfoDocument(this IEnumerable<RubyGemInfo> infos, Stream stream)
    {
        ArgumentNullException.ThrowIfNull(infos);
        ArgumentNullException.ThrowIfNull(stream);

        // Passing -1 uses the default buffer size, and the stream is left open for the caller.
        // "\n" line endings keep the bytes, and so the checksum, the same on every OS.
        using var writer = new StreamWriter(stream, PrivobexLib.UTF8Encoding, -1, true) { NewLine = "\n" };

        // The document starts with a "---" line, followed by one line per info in the given order.
        writer.WriteLine("---");
        foreach (var gem in infos)
            writer.WriteLine(gem);
    }
    /// <summary>
    /// Gets the MD5 hash code of an RubyInfo-formatted document for the specified infos.
    /// </summary>
    /// <param name="infos">The info lines to hash.</param>
    /// <returns>The MD5 hash of the info document.</returns>
    public static byte[] GetInfoMD5Hash(this IEnumerable<RubyGemInfo> infos)
    {
        ArgumentNullException.ThrowIfNull(infos);

        // The MD5 is taken over exactly the bytes WriteInfoDocument produces. Any change to the
        // encoding, header or line order changes the hash.
        using var stream = new MemoryStream();
        infos.WriteInfoDocument(stream);

        // The stream is rewound after writing so the hash covers the whole document.
        stream.Position = 0;
        using var md5 = MD5.Create();
        return md5.ComputeHash(stream);
    }
}
