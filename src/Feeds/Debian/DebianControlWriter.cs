using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Privobex.AlreFen.Feeds.Debian;
/// <summary>
/// Writes Debian control files.
/// https://manpages.ubuntu.com/manpages/xenial/man5/deb-control.5.html
/// </summary>
[Undisclosed]
public sealed class DebianControlWriter : IDisposable
{
    private readonly TextWriter writer;

    /// <summary>
    /// Constructs a <see cref="DebianControlWriter"/>.
    /// </summary>
    /// <param name="writer">Object to write to.</param>
    public DebianControlWriter(TextWriter writer)
    {
        this.writer = writer;
        // This sets the line ending on the caller's writer too, and it stays set after
        // construction.
        this.writer.NewLine = "\n"; // always use Unix line endings
    }
    /// <summary>
    /// Constructs a <see cref="DebianControlWriter"/>.
    /// </summary>
    /// <param name="stream">Stream to write to.</param>
    /// <param name="leaveOpen">True to leave the stream open after finished writing, otherwise false.</param>
    public DebianControlWriter(Stream stream, bool leaveOpen = false)
        : this(new StreamWriter(stream, PrivobexLib.UTF8Encoding, 4096, leaveOpen))
    {
    }

    /// <summary>
    /// True until the first paragraph has been written.
    /// </summary>
    private bool firstWrite = true;

    /// <summary>
    /// Writes a dictionary as a paragraph.
    /// </summary>
    /// <param name="data">Dictionary of key/value pairs.</param>
    public void WriteParagraph(IReadOnlyDictionary<string, string> data)
    {
        // Paragraphs are separated by exactly one blank line, so the separator goes before every
        // paragraph except the first. The writer keeps this flag, so mixing sync and async calls
        // still spaces paragraphs correctly.
        if (this.firstWrite)
            this.firstWrite = false;
        else
            this.writer.WriteLine();

        foreach (var line in data.Select(ConvertLine))
        {
            this.writer.WriteLine(line);
        }
    }
    /// <summary>
    /// Writes a dictionary as a paragraph.
    /// </summary>
    /// <param name="data">Dictionary of key/value pairs.</param>
    public async Task WriteParagraphAsync(IReadOnlyDictionary<string, string> data)
    {
        if (this.firstWrite)
            this.firstWrite = false;
        else
            await this.writer.WriteLineAsync().ConfigureAwait(false);

        foreach (var line in data.Select(ConvertLine))
        {
            await this.writer.WriteLineAsync(line).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Converts a key and value to text.
    /// </summary>
    /// <param name="property">Key and value property to convert to text.</param>
    /// <returns>String containing the converted property text.</returns>
    private static string ConvertLine(KeyValuePair<string, string> property)
    {
        // Single-line values are trimmed and written after "Key: ". A null value also passes the
        // check here, and its Split call throws.
        if (!string.IsNullOrWhiteSpace(property.Value) && !property.Value.Trim().Contains('\n'))
            return $"{property.Key}: {property.Value.Trim()}";

        // Empty, whitespace-only or multi-line values go here as a bare "Key:" line followed by
        // continuation lines, each indented by one space; blank lines become " .". A value of
        // "a\n\nb" gives "Key:\n a\n .\n b". These lines are not trimmed, so a value ending in
        // "\n" ends with " .".
        return property.Key + ":\n" + string.Join("\n", property.Value.Split('\n').Select(s => string.IsNullOrWhiteSpace(s) ? " ." : " " + s));
    }

    /// <summary>
    /// Disposes resources used by this instance.
    /// </summary>
    public void Dispose() => this.writer.Dispose();

    /// <summary>
    /// Converts a paragraph to a serialized byte array.
    /// </summary>
    /// <param name="data">Dictionary of key/value pairs.</param>
    /// <returns>Array of bytes containing the text.</returns>
    public static byte[] ConvertParagraph(IReadOnlyDictionary<string, string> data)
    {
        using var stream = new MemoryStream();

        // leaveOpen is true so the memory stream can still be read after this writer is disposed.
        // Disposing here flushes the buffered StreamWriter before ToArray.
        using (var writer = new DebianControlWriter(stream, true))
        {
            writer.WriteParagraph(data);
        }

        return stream.ToArray();
    }
}
