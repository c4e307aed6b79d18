/*
 * Parses Debian control-file text into paragraphs, each one a map of field names to values that
 * ignores case. MoveNextRaw reads one field or one blank line from the shared TextReader. MoveNext
 * groups consecutive fields into a paragraph, exposes it through Current, and skips blank lines
 * between paragraphs. Single is a one-shot alternative: the input must hold exactly one paragraph,
 * and it must be used before any MoveNext call. Malformed input raises InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Privobex;

namespace Privobex.AlreFen.Feeds.Debian
{
    /// <summary>
    /// https://tracker.debian.org/pkg/dpkg
    /// https://www.debian.org/doc/debian-policy/ch-controlfields.html
    /// </summary>
    [Undisclosed]
    public sealed class DebianControlReader : IDisposable
    {
        private readonly TextReader reader;
        private readonly Lazy<IReadOnlyDictionary<string, string>> singleParagraph;
        /// <summary>
        /// Set by the first MoveNext so that Single refuses to run on a reader that has already
        /// been partly consumed.
        /// </summary>
        private bool hasRead = false;

        public DebianControlReader(TextReader reader)
        {
            this.reader = reader;
            this.singleParagraph = new Lazy<IReadOnlyDictionary<string, string>>(this.GetSingleParagraph);
        }
        public DebianControlReader(Stream stream) : this(new StreamReader(stream, PrivobexLib.UTF8Encoding)) { }
        public DebianControlReader(byte[] bytes) : this(new MemoryStream(bytes)) { }
        public DebianControlReader(string s) : this(new StringReader(s)) { }

        public IReadOnlyDictionary<string, string> Current { get; private set; }
        public IReadOnlyDictionary<string, string> Single => this.singleParagraph.Value;

        /// <summary>
        /// Reads the first paragraph and then checks that no second one follows. The Lazy wrapper
        /// caches the result, so a successful read happens only once.
        /// </summary>
        private IReadOnlyDictionary<string, string> GetSingleParagraph()
        {
            if (this.hasRead)
                throw new InvalidOperationException();

            if (!this.MoveNext())
                throw new InvalidDataException();

            var single = this.Current;
            if (this.MoveNext())
                throw new InvalidDataException();

            return single;
        }

        public bool MoveNext()
        {
            this.hasRead = true;

            // skip leading empty lines
            Dictionary<string, string> paragraphMap;
            KeyValuePair<string, string>? currentRaw;
            do
            {
                // Blank lines return true with a null CurrentRaw, so this loop stops only on a
                // real field or at the end of input.
                if (!this.MoveNextRaw())
                {
                    this.Current = null;
                    return false;
                }

                currentRaw = this.CurrentRaw;
            }
            while (!currentRaw.HasValue);

            // Add throws when a field name repeats within one paragraph, with names compared
            // ignoring case.
            paragraphMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            do
            {
                paragraphMap.Add(this.CurrentRaw.Value.Key, this.CurrentRaw.Value.Value);
                // End of input also closes the paragraph, so the last paragraph needs no trailing
                // blank line.
                if (!this.MoveNextRaw())
                    break;

                currentRaw = this.CurrentRaw;
            }
            while (currentRaw.HasValue);

            this.Current = paragraphMap;
            return true;
        }

        /// <summary>
        /// Holds the field just read, or null after a blank line or at the end of input.
        /// </summary>
        private KeyValuePair<string, string>? CurrentRaw { get; set; }

        private bool MoveNextRaw()
        {
            // consume comments
            var first = this.reader.Read();
            // A '#' in the first column marks a comment, and the rest of that line is discarded.
            while (first == '#')
            {
                this.reader.ReadLine();
                first = this.reader.Read();
            }

            if (first < 0)
            {
                this.CurrentRaw = null;
                return false;
            }
            else if (first == '\n')
            {
                this.CurrentRaw = null;
                return true;
            }
            else if (first == ':')
            {
                throw new InvalidDataException();
            }

            var key = new StringBuilder();
            int c;
            do
            {
                key.Append((char)first);
                // The key runs up to the colon; reaching a newline or the end of input first makes
                // the line invalid.
                first = c = this.reader.Read();
            } while (c >= 0 && first != ':' && first != '\n');

            if (first != ':')
                throw new InvalidDataException();

            // consume just whitespace and tabs, emebedded lines can't be indented
            do
            {
                first = this.reader.Read();
            }
            while (first == ' ' || first == '\t');

            // An empty first line means the value starts on a continuation line, which must begin
            // with a space.
            if (first == '\n')
            {
                if (this.reader.Peek() == ' ')
                {
                    this.reader.Read();
                    // if an embedded blank line, skip the dot
                    if (this.reader.Peek() == '.')
                        this.reader.Read();
                    first = this.reader.Read();
                }
                else
                    throw new InvalidDataException();
            }

            // A field header with no value at the end of input is rejected.
            if (first < 0)
                throw new InvalidDataException();

            var value = new StringBuilder();
            do
            {
                // A newline followed by a space continues the value. The space and a lone '.'
                // marker are dropped and the newline is kept, so "Description: a\n b\n .\n c\n"
                // yields "a\nb\n\nc".
                if (first == '\n')
                {
                    // Any other next character ends the field. The newline has already been
                    // consumed, so the next call starts on a fresh line.
                    if (this.reader.Peek() != ' ')
                        break;

                    this.reader.Read();

                    // if an embedded blank line, skip the dot
                    if (this.reader.Peek() == '.')
                        this.reader.Read();
                }

                value.Append((char)first);
                first = c = this.reader.Read();
            } while (c >= 0);

            this.CurrentRaw = new KeyValuePair<string, string>(key.ToString(), value.ToString());
            return true;
        }

        #region IDisposable
        /// <summary>
        /// Disposes the underlying reader, which also closes a stream passed to the Stream
        /// constructor.
        /// </summary>
        public void Dispose()
        {
            this.reader.Dispose();
        }
        #endregion
    }
}
