using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text.RegularExpressions;
using Privobex.Annotations;
using Privobex.AlreFen.Extensibility.UserDirectories;

namespace Privobex.AlreFen.Security.UserDirectory
{
    /// <summary>
    /// Base class for UserDirectoryBase that bind to or query an LDAP-compatible directory.
    /// </summary>
    public abstract class LdapDirectoryBase : UserDirectoryBase
    {
        /// <summary>
        /// Characters escaped in filter values; each is replaced by a backslash and two hex digits,
        /// e.g. '*' becomes "\2A".
        /// </summary>
        private static readonly LazyRegex LdapEscapeRegex = new LazyRegex("[,\\\\#+<>;\"=()*\\x00]", RegexOptions.Compiled);
        private static readonly LazyRegex LdapUnescapeRegex = new LazyRegex(@"\\([a-fA-F0-9]{2}|.)", RegexOptions.Compiled);
        /// <summary>
        /// Splits a distinguished name on commas not preceded by a backslash, so escaped commas
        /// stay inside a value.
        /// </summary>
        private static readonly LazyRegex LdapSplitRegex = new LazyRegex("(?<!\\\\),", RegexOptions.Compiled);

        protected LdapDirectoryBase()
        {
        }

        /// <summary>
        /// Gets a directory user or group.
        /// </summary>
        /// <param name="principalName">Name of the principal to return.</param>
        /// <returns>Directory user or group from principal name.</returns>
        /// <exception cref="ArgumentNullException">The principalName parameter is null or empty.</exception>
        public override IUserDirectoryPrincipal TryGetPrincipal(string principalName)
        {
            if (string.IsNullOrEmpty(principalName))
                throw new ArgumentNullException(nameof(principalName));

            // Users are tried first; a group is only looked up when no user matches the name.
            return (IUserDirectoryPrincipal)this.TryGetUser(principalName) ?? this.TryGetGroup(principalName);
        }
        /// <summary>
        /// Get directory user.
        /// </summary>
        /// <param name="userName">Name of the user to return.</param>
        /// <returns>Directory user from user name.</returns>
        /// <exception cref="ArgumentNullException">The userName parameter is null or empty.</exception>
        public abstract override IUserDirectoryUser TryGetUser(string userName);
        /// <summary>
        /// Gets a directory group.
        /// </summary>
        /// <param name="groupName">Name of the group to return.</param>
        /// <returns>Directory group from group name.</returns>
        /// <exception cref="ArgumentNullException">The groupName parameter is null or empty.</exception>
        public abstract override IUserDirectoryGroup TryGetGroup(string groupName);
        /// <summary>
        /// Finds users or groups that match the specified text.
        /// </summary>
        /// <param name="searchTerm">Text to search for.</param>
        /// <returns>Enumerable users or groups that match the search term.</returns>
        public override IEnumerable<IUserDirectoryPrincipal> FindPrincipals(string searchTerm)
        {
            return this.FindUsers(searchTerm).Concat<IUserDirectoryPrincipal>(this.FindGroups(searchTerm));
        }
        /// <summary>
        /// Find users that contain the specified text.
        /// </summary>
        /// <param name="searchTerm">Text to search for.</param>
        /// <returns>Enumerable users that contain the search term.</returns>
        public abstract override IEnumerable<IUserDirectoryUser> FindUsers(string searchTerm);
        /// <summary>
        /// Find groups that contain the specified text.
        /// </summary>
        /// <param name="searchTerm">Text to search for.</param>
        /// <returns>Enumerable gruops that contain the search term.</returns>
        public abstract override IEnumerable<IUserDirectoryGroup> FindGroups(string searchTerm);

        protected static string Escape(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;

            // Casting to byte keeps only the low 8 bits, so one character becomes exactly two hex
            // digits.
            return LdapEscapeRegex.Replace(s, m => @"\" + ((byte)m.Value[0]).ToString("X2"));
        }
        protected static string Unescape(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;

            return LdapUnescapeRegex.Replace(s, m =>
            {
                string subStr = m.Value.Substring(1); // the letter or hex string after the slash
                // Two characters after the slash are read as hex and become one character; "\2C"
                // gives ','.
                if (subStr.Length == 2) // a UTF8 hex representation (slash + 2 chars)
                    return ((char)byte.Parse(subStr, System.Globalization.NumberStyles.HexNumber)).ToString();
                else
                    return subStr; // the letter after the slash
            });
        }
        protected HashSet<string> ExtractGroups(SearchResult result)
        {
            // Reads the fixed "memberof" attribute, not the configurable GroupNamesPropertyName.
            if (result == null || !result.Properties.Contains("memberof"))
                return new HashSet<string>(new string[0], StringComparer.OrdinalIgnoreCase);

            var groups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (object value in result.Properties["memberof"])
            {
                string strLine = value.ToString();
                string[] strEntries = LdapSplitRegex.Split(strLine);
                foreach (string strEntry in strEntries)
                {
                    // Only the first part is read, and kept when its key is exactly "CN"; a name
                    // with '=' in it keeps just the text before the next '='.
                    string[] strKeyValue = strEntry.Split('=');
                    if (strKeyValue[0] == "CN")
                    {
                        var val = Unescape(strKeyValue[1]);
                        groups.Add(val);
                    }
                    break;
                }
            }

            return groups;
        }

        internal static string GetSearchResultPropertyValue(SearchResult sr, string propertyName)
        {
            var propertyValue = sr.Properties[propertyName];
            // A missing attribute gives an empty string rather than null.
            if (propertyValue.Count == 0)
                return string.Empty;
            else
                return propertyValue[0].ToString();
        }
    }
}
