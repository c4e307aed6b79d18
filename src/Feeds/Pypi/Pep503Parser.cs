/*
 * Reads a simple HTML package index from a stream and lazily yields each link's target, text,
 * requires-python value and yanked value. After a search for a body marker, it finds each anchor
 * opening in turn. It copies the tag's bytes, up to the first unquoted '>', into one shared 4 KiB
 * buffer and hands that slice to a small state machine, which returns offsets for names and
 * values. Matching values are decoded to strings before the same buffer is overwritten with the
 * link text. An oversized or malformed tag ends the whole sequence instead of skipping that
 * anchor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Privobex.IO;

#nullable enable

namespace Privobex.AlreFen.Feeds.Pypi;

internal static class Pep503Parser
{
    private static ReadOnlySpan<byte> HrefAttr => "href"u8;
    private static ReadOnlySpan<byte> DataRequiresPythonAttr => "data-requires-python"u8;
    private static ReadOnlySpan<byte> DataYankedAttr => "data-yanked"u8;

    public static IEnumerable<Anchor> GetAnchors(Stream stream)
    {
        // search for "<body>" first
        var searcher = new StreamSearcher("<body>"u8.ToArray());
        // The return value is not checked; the anchor search below starts from whatever stream
        // position this call leaves.
        searcher.FindNext(stream);

        searcher = new StreamSearcher("<a "u8.ToArray());

        // initialize attribute buffer up to 4KiB
        var attrBuffer = new byte[4096];

        // Each pass handles one "<a " tag; the bytes read next are treated as that tag's
        // attributes.
        while (searcher.FindNext(stream) >= 0)
        {
            int len = 0;

            // Tracks the open quote character, so that a '>' inside a quoted value, as in
            // href="a>b", does not end the tag.
            char quote = '\0';

            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (quote == '\0' && (b == '"' || b == '\''))
                {
                    quote = (char)b;
                }
                else if (quote != '\0' && b == quote)
                {
                    quote = '\0';
                }

                if (quote == '\0' && b == '>')
                    break;

                // A tag longer than 4096 bytes stops the entire enumeration, not just this anchor.
                if (len >= attrBuffer.Length)
                    yield break;

                attrBuffer[len++] = (byte)b;
            }


            string? href = null;
            string? requiresPython = null;
            string? yanked = null;

            // The returned offsets index attrBuffer directly, because the slice starts at 0. The
            // values must become strings here, before the buffer is reused for the link text.
            foreach (var attr in ParseAttributes(attrBuffer.AsMemory(0, len)))
            {
                if (attrBuffer.AsSpan(attr.NameOffset, attr.NameLength).SequenceEqual(HrefAttr))
                {
                    // The raw bytes are UTF-8 decoded first, and then HTML entities are decoded,
                    // so "&amp;" becomes "&".
                    href = HttpUtility.HtmlDecode(PrivobexLib.UTF8Encoding.GetString(attrBuffer.AsSpan(attr.ValueOffset, attr.ValueLength)));
                }
                else if (attrBuffer.AsSpan(attr.NameOffset, attr.NameLength).SequenceEqual(DataRequiresPythonAttr))
                {
                    requiresPython = HttpUtility.HtmlDecode(PrivobexLib.UTF8Encoding.GetString(attrBuffer.AsSpan(attr.ValueOffset, attr.ValueLength)));
                }
                else if (attrBuffer.AsSpan(attr.NameOffset, attr.NameLength).SequenceEqual(DataYankedAttr))
                {
                    yanked = HttpUtility.HtmlDecode(PrivobexLib.UTF8Encoding.GetString(attrBuffer.AsSpan(attr.ValueOffset, attr.ValueLength)));
                }
            }

            // Reuses the same buffer for the link text, which is read up to the next '<'.
            len = 0;
            while ((b = stream.ReadByte()) >= 0 && b != '<')
            {
                if (len >= attrBuffer.Length)
                    yield break;

                attrBuffer[len++] = (byte)b;
            }

            // The text must be followed directly by "/a>". Nested markup such as a <span>, or an
            // uppercase "</A>", ends the enumeration.
            if (stream.ReadByte() != '/' || stream.ReadByte() != 'a' || stream.ReadByte() != '>')
                yield break;

            var value = HttpUtility.HtmlDecode(PrivobexLib.UTF8Encoding.GetString(attrBuffer.AsSpan(0, len)));

            // Anchors with a missing or empty href are dropped, and so are anchors whose text is
            // "..".
            if (!string.IsNullOrEmpty(href) && value != "..")
            {
                // some feeds do this w/ artifactory
                yield return new(href, value, requiresPython, yanked);
            }
        }
    }
    /// <summary>
    /// Yields quoted name="value" pairs, and a bare attribute at the very end with an empty value.
    /// Anything else, such as an unquoted value or a bare
    /// attribute followed by another name, ends parsing, and the attributes after it are lost.
    /// </summary>
    private static IEnumerable<HtmlAttribute> ParseAttributes(ReadOnlyMemory<byte> data)
    {
        // The states are: 0 between attributes, 2 inside a name, 1 in whitespace after a name, 3
        // after '=', and 4 inside a quoted value.
        var state = 0;
        var nameStartIndex = -1;
        var nameLength = -1;
        int valueStartIndex = -1;
        char quote = '\0';

        for (int i = 0; i < data.Length; i++)
        {
            char c = (char)data.Span[i];

            switch (state)
            {
                case 0:
                    if (!char.IsWhiteSpace(c))
                    {
                        // Only an ASCII letter or digit may start a name; a leading '-' or '/'
                        // ends parsing.
                        if (c is (>= 'a' and <= 'z') or (>= 'A' and <= 'Z') or (>= '0' and <= '9'))
                        {
                            state = 2;
                            nameStartIndex = i;
                        }
                        else
                        {
                            yield break;
                        }
                    }
                    break;
                case 2:
                    // Any other character, such as '-', stays part of the name, so "data-yanked"
                    // is read whole.
                    if (c is not ((>= 'a' and <= 'z') or (>= 'A' and <= 'Z') or (>= '0' and <= '9')))
                    {
                        if (char.IsWhiteSpace(c))
                        {
                            nameLength = i - nameStartIndex;
                            state = 1;
                        }
                        else if (c == '=')
                        {
                            nameLength = i - nameStartIndex;
                            state = 3;
                        }
                    }

                    break;
                case 1:
                    if (c == '=')
                    {
                        state = 3;
                    }
                    else if (!char.IsWhiteSpace(c))
                    {
                        yield break;
                    }
                    break;
                case 3:
                    if (c is '"' or '\'')
                    {
                        quote = c;
                        state = 4;
                        // For href="x", the name spans offsets 0 to 3 (length 4) and '=' is at 4.
                        // The value starts at offset 6 and, with the closing quote at 7, has
                        // length 1; both quotes are excluded.
                        valueStartIndex = i + 1;
                    }
                    else if (!char.IsWhiteSpace(c))
                    {
                        yield break;
                    }
                    break;
                case 4:
                    // Only the same quote character closes the value, so 'it"s' keeps its inner
                    // double quote.
                    if (c == quote)
                    {
                        var valueLength = i - valueStartIndex;
                        state = 0;
                        yield return new(nameStartIndex, nameLength, valueStartIndex, valueLength);
                    }
                    break;
            }
        }

        // For a bare trailing attribute such as data-yanked, ValueOffset is data.Length and the
        // length is 0. It therefore decodes to an empty string rather than null.
        if (state == 2)
            yield return new(nameStartIndex, data.Length - nameStartIndex, data.Length, 0);
        else if (state == 1)
            yield return new(nameStartIndex, nameLength, data.Length, 0);
    }

    public readonly record struct Anchor(string Href, string Content, string? RequiresPython = null, string? Yanked = null);
    private readonly record struct HtmlAttribute(int NameOffset, int NameLength, int ValueOffset, int ValueLength);
}
