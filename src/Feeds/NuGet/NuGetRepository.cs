/*
 * Reads the type, url, branch and commit attributes of a repository element into an immutable
 * object. It renders the attributes that are set as a URL-escaped query string.
 */
using System.Text;
using System.Xml.Linq;

namespace Privobex.AlreFen.Feeds.NuGet
{
    public sealed class NuGetRepository
    {
        /// <summary>
        /// Leaves every field null, so ToString returns an empty string.
        /// </summary>
        public NuGetRepository()
        {
        }
        private NuGetRepository(string? type, string? url, string? branch, string? commit)
        {
            this.Type = type;
            this.Url = url;
            this.Branch = branch;
            this.Commit = commit;
        }

        public string Type { get; }
        public string Url { get; }
        public string Branch { get; }
        public string Commit { get; }

        internal static NuGetRepository? Parse(XElement? element)
        {
            // A missing element gives null, not an empty repository.
            if (element == null)
                return null;

            var type = AH.NullIf(element.Attribute("type")?.Value, string.Empty);
            var url = AH.NullIf(element.Attribute("url")?.Value, string.Empty);
            var branch = AH.NullIf(element.Attribute("branch")?.Value, string.Empty);
            var commit = AH.NullIf(element.Attribute("commit")?.Value, string.Empty);

            return new NuGetRepository(type, url, branch, commit);
        }

        /// <summary>
        /// Each non-null field is appended with a leading "&amp;", so branch "main" and commit
        /// "abc" give "&amp;branch=main&amp;commit=abc" before the trim below.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            if (this.Type != null)
                sb.Append("&type=").Append(Uri.EscapeDataString(this.Type));

            if (this.Url != null)
                sb.Append("&url=").Append(Uri.EscapeDataString(this.Url));

            if (this.Branch != null)
                sb.Append("&branch=").Append(Uri.EscapeDataString(this.Branch));

            if (this.Commit != null)
                sb.Append("&commit=").Append(Uri.EscapeDataString(this.Commit));

            // Drops the first "&" only when something was appended, so the result reads
            // "branch=main&commit=abc".
            if (sb.Length > 0)
                sb.Remove(0, 1);

            return sb.ToString();
        }
    }
}
