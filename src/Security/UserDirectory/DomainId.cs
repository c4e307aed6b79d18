using System;
using System.DirectoryServices;
using System.Linq;

namespace Privobex.AlreFen.Security.UserDirectory
{
    /// <summary>
    /// Provides parsed data from a login username.
    /// </summary>
    public sealed class DomainId : IEquatable<DomainId>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DomainId"/> class.
        /// </summary>
        /// <param name="domain">Domain to use.</param>
        /// <param name="id">ID to use.</param>
        public DomainId(string domain, string id)
        {
            if (string.IsNullOrEmpty(id))
                throw new ArgumentNullException(nameof(id));

            this.Domain = domain;
            this.Id = id;
        }

        /// <summary>
        /// Gets the domain or null, if no domain is present.
        /// </summary>
        public string Domain { get; }
        /// <summary>
        /// Gets the ID (or username).
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets a domain ID from a search result.
        /// </summary>
        public static DomainId GetFromSearchResult(SearchResult result)
        {
            // Builds a user and domain pair from a directory entry, preferring userPrincipalName
            // and falling back to account name and DC path parts.
            string id = null, domain = null;

            string upn = LdapDirectoryBase.GetSearchResultPropertyValue(result, "userPrincipalName");
            if (!string.IsNullOrWhiteSpace(upn))
            {
                // Splits on the first '@' only, so "a@b@c" gives id "a" and domain "b@c"; empty
                // pieces are dropped.
                var parts = upn.Split(new[] { '@' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 0)
                {
                    id = parts[0];
                    if (parts.Length > 1)
                        domain = parts[1];
                }
            }

            // Without a usable UPN the id comes from sAMAccountName, then from name.
            if (string.IsNullOrWhiteSpace(id))
            {
                id = LdapDirectoryBase.GetSearchResultPropertyValue(result, "sAMAccountName");

                if (string.IsNullOrWhiteSpace(id))
                    id = LdapDirectoryBase.GetSearchResultPropertyValue(result, "name");
            }

            if (string.IsNullOrWhiteSpace(domain))
            {
                domain = string.Join(".", result.Path.Split(',')
                    .Where(p => p.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                    .Select(p => p.Substring("DC=".Length))
                    );
            }

            // Null rather than an exception when either part is missing, since the constructor
            // rejects an empty id.
            if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(domain))
                return null;

            return new DomainId(domain, id);
        }
        /// <summary>
        /// Same as GetFromSearchResult but ignores userPrincipalName, so the domain always comes
        /// from the path.
        /// </summary>
        public static DomainId GetFromSearchResultEx(SearchResult result)
        {
            string id = LdapDirectoryBase.GetSearchResultPropertyValue(result, "sAMAccountName");
            if (string.IsNullOrWhiteSpace(id))
                id = LdapDirectoryBase.GetSearchResultPropertyValue(result, "name");

            string domain = string.Join(".", result.Path.Split(',')
                .Where(p => p.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Substring("DC=".Length))
                );

            if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(domain))
                return null;

            return new DomainId(domain, id);
        }

        /// <summary>
        /// Parses a domain ID from a string.
        /// </summary>
        /// <param name="principalName">Principal name of the user; supported formats are user@domain and domain\user.</param>
        /// <returns>Parsed domain ID; or null, if the principal name is not parseable.</returns>
        public static DomainId Parse(string principalName)
        {
            // "user@domain" is tried first, so a name holding both '@' and '\' is split at the
            // '@'.
            string[] parts = principalName.Split(new[] { '@' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2)
                return new DomainId(parts[1], parts[0]);

            parts = principalName.Split(new[] { '\\' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2)
                return new DomainId(parts[0], parts[1]);

            // A bare name with neither separator has no domain and is not parsed.
            return null;
        }

        public bool Equals(DomainId other)
        {
            if (object.ReferenceEquals(this, other))
                return true;
            if (other == null)
                return false;

            // Comparison ignores case for both parts, matching how directory names are compared.
            return string.Equals(this.Domain, other.Domain, StringComparison.OrdinalIgnoreCase)
                && string.Equals(this.Id, other.Id, StringComparison.OrdinalIgnoreCase);
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as DomainId);
        }
        public override int GetHashCode()
        {
            // Uses the same case-insensitive comparer as Equals so equal values hash alike.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Domain) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.Id);
        }
        public override string ToString()
        {
            return this.Id + "@" + this.Domain;
        }
    }
}
