/*
 * Parses RFC 822-style header lines from a reader into key/value pairs, in order and with
 * duplicate keys kept, stopping at the first empty line or end of input.
 */
namespace Privobex.AlreFen.Feeds;

internal static class RFC822Reader
{
    public static IReadOnlyList<KeyValuePair<string, string>> ReadHeaders(TextReader reader)
    {
        List<KeyValuePair<string, string>> headers = [];
        string? key = null;
        string? value = null;
        string? line;

        while (!string.IsNullOrEmpty(line = reader.ReadLine()))
        {
            if (value != null)
            {
                // Seven spaces then "|" starts a continuation kept on a new line; text after the
                // first eight characters is appended.
                if (line.StartsWith("       |"))
                {
                    value += string.Concat("\n", line.AsSpan(8));
                    continue;
                }
                else if (line.StartsWith(" ") || line.StartsWith("\t"))
                {
                    value = value + " " + line.TrimStart();
                    continue;
                }
                else
                {
                    // A non-indented line ends the current header, which is stored before this
                    // line is parsed as a new one.
                    headers.Add(new KeyValuePair<string, string>(key!, value));
                    value = null;
                }
            }

            if (line.Contains(':'))
            {
                var split = line.Split(new[] { ':' }, 2);
                // Text before the first colon must hold no whitespace; "Name: foo" gives key
                // "Name" and value "foo", while other lines are ignored.
                if (!split[0].Contains(' ') && !split[0].Contains('\t'))
                {
                    key = split[0];
                    value = split[1].TrimStart();
                }
            }
        }

        // The last header is stored only here, since the loop ends without a following line.
        if (value != null)
        {
            headers.Add(new KeyValuePair<string, string>(key!, value));
        }

        return headers;
    }
}
