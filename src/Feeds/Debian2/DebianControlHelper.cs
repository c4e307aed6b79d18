using System.Text;
using Privobex.AlreFen.Feeds.Debian;

namespace Privobex.AlreFen.Feeds.Debian2;

/// <summary>
/// Reads Debian control data (control files, Release files, Packages indexes): stanzas separated by blank lines,
/// each made of "Field: value" lines with continuation lines that start with a space.
/// </summary>
internal static class DebianControlHelper
{
    public static ReadOnlySpan<byte> PackageField => "Package:"u8;
    public static ReadOnlySpan<byte> VersionField => "Version:"u8;
    public static ReadOnlySpan<byte> Whitespace => " \t\r\n"u8;

    /// <summary>
    /// Returns the fields of the first stanza; field names compare case-insensitively.
    /// </summary>
    public static Dictionary<string, string> Read(TextReader reader)
    {
        var control = new DebianControlReader(reader);
        return control.MoveNext() ? new Dictionary<string, string>(control.Current, StringComparer.OrdinalIgnoreCase) : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
    public static Dictionary<string, string> Read(byte[] data) => Read(data.AsMemory());
    public static Dictionary<string, string> Read(ReadOnlyMemory<byte> data) => Read(new StringReader(Encoding.UTF8.GetString(data.Span).Replace("\r\n", "\n")));

    /// <summary>
    /// Splits a stream of control data into its stanzas, reading <paramref name="bufferSize"/> bytes at a time.
    /// </summary>
    public static IEnumerable<ReadOnlyMemory<byte>> GetStanzas(Stream source, int bufferSize)
    {
        var pending = new MemoryStream();
        var buffer = new byte[bufferSize];
        int read;
        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
        {
            pending.Write(buffer, 0, read);
            var data = pending.GetBuffer().AsMemory(0, (int)pending.Length);
            int start = 0;
            int end;
            while ((end = data.Span[start..].IndexOf("\n\n"u8)) >= 0)
            {
                var stanza = data.Slice(start, end + 1);
                start += end + 2;
                if (!stanza.Span.Trim(Whitespace).IsEmpty)
                    yield return stanza.ToArray();
            }

            var rest = data[start..].ToArray();
            pending.SetLength(0);
            pending.Write(rest);
        }

        if (pending.Length > 0 && !pending.GetBuffer().AsSpan(0, (int)pending.Length).Trim(Whitespace).IsEmpty)
            yield return pending.ToArray();
    }

    /// <summary>
    /// Finds the line that starts with <paramref name="field"/> (the name with its colon); <paramref name="start"/>
    /// is where the line starts and <paramref name="length"/> its length without the line feed.
    /// </summary>
    public static bool TryFindLine(ReadOnlySpan<byte> stanza, ReadOnlySpan<byte> field, out int start, out int length)
    {
        int offset = 0;
        while (offset < stanza.Length)
        {
            var line = stanza[offset..];
            int eol = line.IndexOf((byte)'\n');
            if (eol < 0)
                eol = line.Length;
            if (line.StartsWith(field))
            {
                start = offset;
                length = eol;
                return true;
            }

            offset += eol + 1;
        }

        start = 0;
        length = 0;
        return false;
    }

    /// <summary>
    /// Gets the value of a one-line field, trimmed.
    /// </summary>
    public static bool TryFindField(ReadOnlySpan<byte> stanza, ReadOnlySpan<byte> field, out string value)
    {
        if (TryFindLine(stanza, field, out int start, out int length))
        {
            value = Encoding.UTF8.GetString(stanza.Slice(start + field.Length, length - field.Length).Trim(Whitespace));
            return true;
        }

        value = string.Empty;
        return false;
    }
}
