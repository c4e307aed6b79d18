using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.Linq;
using Privobex.Annotations;
using Privobex.AlreFen.Extensibility.UserDirectories;
using Privobex.Serialization;

namespace Privobex.AlreFen.Security.UserDirectory
{
    /// <summary>
    /// Provides access the users and groups of a generic LDAP directory.
    /// </summary>
    [DisplayName("LDAP or Single Domain Active Directory (Legacy)")]
    [Description("AlreFen will use the user and group information of a single domain or a generic LDAP directory.")]
    public sealed class LdapDirectory : LdapDirectoryBase
    {
        /// <summary>
        /// User whose group list starts as the direct memberof groups and is widened to nested
        /// parents on the first miss.
        /// </summary>
        private sealed class LdapUser : BasicUserInfo
        {
            private HashSet<string> groups;
            private bool expanded;
            private LdapDirectory directory;

            public LdapUser(string name, string displayName, string emailAddress, HashSet<string> groups, LdapDirectory directory)
                : base(name, displayName, emailAddress)
            {
                this.groups = groups;
                this.directory = directory;
            }

            public override bool IsMemberOfGroup(string groupName)
            {
                // Direct groups are checked first so a hit needs no directory query.
                if (this.groups.Contains(groupName))
                    return true;

                if (!this.expanded)
                {
                    // expand group names to all parent groups, this lazy load should not thread collide
                    var expandedGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    // Only the first miss pays for the recursive lookup; later calls use the
                    // expanded set.
                    this.directory.GetParentGroupsOfUser(this.Name, expandedGroups, true);
                    this.groups = expandedGroups;
                    this.expanded = true;
                    return expandedGroups.Contains(groupName);
                }

                // After expansion a name not in the set is not a member, so no further queries are
                // made.
                return false;
            }
        }

        /// <summary>
        /// User name property name (case sensitive), example: sAMAccountName.
        /// </summary>
        [Persistent]
        public string UserNamePropertyName { get; set; } = "sAMAccountName";
        /// <summary>
        /// Group name property name (case sensitive).
        /// </summary>
        [Persistent]
        public string GroupNamePropertyName { get; set; } = "name";
        /// <summary>
        /// Display name property name (case sensitive), example: displayName.
        /// </summary>
        [Persistent]
        public string DisplayNamePropertyName { get; set; } = "displayName";
        /// <summary>
        /// Email address property name (case sensitive), example: mail.
        /// </summary>
        [Persistent]
        public string EmailAddressPropertyName { get; set; } = "mail";
        /// <summary>
        /// Group names property name (case sensitive),  example: memberof.
        /// </summary>
        [Persistent]
        public string GroupNamesPropertyName { get; set; } = "memberof";
        /// <summary>
        /// Searcher filter for users and groups, example: (objectCategory=user).
        /// </summary>
        [Persistent]
        public string UsersFilterBase { get; set; } = "(objectCategory=user)";
        /// <summary>
        /// Searcher filter for users and groups, example: (objectCategory=group).
        /// </summary>
        [Persistent]
        public string GroupsFilterBase { get; set; } = "(objectCategory=group)";
        /// <summary>
        /// LDAP path starting point that defines where to search (the LDAP search root), example LDAP://OU=Groups,DC=domain,DC=com
        /// </summary>
        [Persistent]
        public string SearchRootPath { get; set; }
        /// <summary>
        /// Username used to direct the authentication against a search root path.
        /// </summary>
        [Persistent]
        public string SearchRootUserName { get; set; }
        /// <summary>
        /// Password used to direct the authentication against a search root path.
        /// </summary>
        [Persistent(Encrypted = true)]
        public string SearchRootPassword { get; set; }

        public override string GetDescription() => "LDAP";

        /// <summary>
        /// Gets a directory user.
        /// </summary>
        /// <param name="userName">Name of the user to return.</param>
        /// <returns>Directory user from user name.</returns>
        /// <exception cref="ArgumentNullException">The userName parameter is null or empty.</exception>
        public override IUserDirectoryUser TryGetUser(string userName)
        {
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentNullException(nameof(userName));

            // The name is escaped before going into the filter so characters such as '*' or ')'
            // cannot change the query.
            using (var searcher = this.CreateUserSearcher("(" + this.UserNamePropertyName + "=" + Escape(userName) + ")"))
            {
                var result = searcher.FindOne();
                if (result == null)
                    return null;

                return this.CreateUserFromSearchResult(result);
            }
        }
        /// <summary>
        /// Validates user-supplied credentials.
        /// </summary>
        /// <param name="userName">Name of the user account.</param>
        /// <param name="password">Password to validate.</param>
        /// <returns>User instance if credentials are valid; otherwise null.</returns>
        public override IUserDirectoryUser TryGetAndValidateUser(string userName, string password)
        {
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentNullException(nameof(userName));
            // An empty password returns null before binding, so an empty password is never sent in
            // a bind.
            if (string.IsNullOrEmpty(password))
                return null;

            // Binding with the caller's own credentials is what validates the password; the search
            // only runs if the bind succeeds.
            using (var entry = new DirectoryEntry(AH.NullIf(this.SearchRootPath, string.Empty), userName, password))
            using (var searcher = new DirectorySearcher(entry, "(" + this.UserNamePropertyName + "=" + Escape(userName) + ")"))
            {
                try
                {
                    var result = searcher.FindOne();
                    if (result == null)
                        return null;

                    return this.CreateUserFromSearchResult(result);
                }
                catch (DirectoryServicesCOMException)
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Gets a directory group.
        /// </summary>
        /// <param name="groupName">Name of the group to return.</param>
        /// <returns>Directory group from group name.</returns>
        /// <exception cref="ArgumentNullException">The groupName parameter is null or empty.</exception>
        public override IUserDirectoryGroup TryGetGroup(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
                throw new ArgumentNullException(nameof(groupName));

            groupName = Escape(groupName);

            // Groups are looked up by CN regardless of GroupNamePropertyName.
            string filter = string.Format("(CN={0})", groupName);
            using (var searcher = this.CreateGroupSearcher(filter))
            {
                searcher.Filter = filter;

                var result = searcher.FindOne();
                // The group name is read from the user-name property, so a group lacking that
                // attribute is treated as not found.
                if (result == null || result.Properties[this.UserNamePropertyName].Count == 0)
                    return null;

                return new BasicGroupInfo(result.Properties[this.UserNamePropertyName][0].ToString());
            }
        }
        /// <summary>
        /// Finds users that match the specified text.
        /// </summary>
        /// <param name="searchTerm">Text to search for.</param>
        /// <returns>Enumerable users that match the search term.</returns>
        public override IEnumerable<IUserDirectoryUser> FindUsers(string searchTerm)
        {
            if (string.IsNullOrEmpty(searchTerm))
                return Enumerable.Empty<IUserDirectoryUser>();

            searchTerm = Escape(searchTerm);

            // Builds a prefix match on user name, display name or email; each format wraps the
            // previous filter as the last alternative.
            string filter = string.Format("({0}={1}*)", this.UserNamePropertyName, searchTerm);
            filter = string.Format("(|({0}={1}*){2})", this.DisplayNamePropertyName, searchTerm, filter);
            filter = string.Format("(|({0}={1}*){2})", this.EmailAddressPropertyName, searchTerm, filter);

            var users = new List<LdapUser>();
            using (var searcher = this.CreateUserSearcher(filter))
            {
                using var results = searcher.FindAll();
                foreach (SearchResult result in results)
                {
                    var user = this.CreateUserFromSearchResult(result);
                    if (user != null)
                        users.Add(user);
                }
            }

            // Sorted by name with the current culture's ordering.
            users.Sort((u1, u2) => u1.Name.CompareTo(u2.Name));

            return users;
        }
        /// <summary>
        /// Find groups that contain the specified text.
        /// </summary>
        /// <param name="searchTerm">Text to search for.</param>
        /// <returns>Enumerable gruops that contain the search term.</returns>
        public override IEnumerable<IUserDirectoryGroup> FindGroups(string searchTerm)
        {
            // Whitespace-only terms return nothing, unlike FindUsers which only rejects empty.
            if (string.IsNullOrWhiteSpace(searchTerm))
                return Enumerable.Empty<IUserDirectoryGroup>();

            searchTerm = Escape(searchTerm);

            string filter = string.Format("(CN={0}*)", searchTerm);

            var groups = new List<BasicGroupInfo>();
            using (var searcher = this.CreateGroupSearcher(filter))
            {
                using var results = searcher.FindAll();
                foreach (SearchResult result in results)
                {
                    // Groups without the user-name property are skipped.
                    if (result.Properties[this.UserNamePropertyName].Count > 0)
                        groups.Add(new BasicGroupInfo(result.Properties[this.UserNamePropertyName][0].ToString()));
                }
            }

            groups.Sort((g1, g2) => g1.Name.CompareTo(g2.Name));

            return groups;
        }

        public override IUserDirectoryUser TryParseLogonUser(string logonUser)
        {
            if (string.IsNullOrEmpty(logonUser))
                throw new ArgumentNullException(nameof(logonUser));

            // The domain part is dropped; only the id is looked up, within the single configured
            // search root.
            var domainId = DomainId.Parse(logonUser);               // handles [user]@[domain] or [domain]\[user]

            if (domainId != null)
                return this.TryGetUser(domainId.Id);
            else
                return null;
        }

        /// <summary>
        /// Fills groupList with the user's groups and, when recurse is set, their parent groups.
        /// </summary>
        private void GetParentGroupsOfUser(string userName, HashSet<string> groupList, bool recurse)
        {
            var escapedUserName = Escape(userName);
            using (var searcher = this.CreateUserSearcher($"({this.UserNamePropertyName}={escapedUserName})"))
            {
                var entry = searcher.FindOne();
                if (entry == null)
                    return;

                foreach (var group in ExtractGroups(entry))
                {
                    // Add returns false for a group already seen, which stops recursion on cycles
                    // in nested membership.
                    if (groupList.Add(group) && recurse)
                        this.GetParentGroupsOfGroup(group, groupList, true);
                }
            }
        }
        /// <summary>
        /// Looks up a group by GroupNamePropertyName and adds its parent groups the same way.
        /// </summary>
        private void GetParentGroupsOfGroup(string userName, HashSet<string> groupList, bool recurse)
        {
            var escapedUserName = Escape(userName);
            using (var searcher = this.CreateGroupSearcher($"({this.GroupNamePropertyName}={escapedUserName})"))
            {
                var entry = searcher.FindOne();
                if (entry == null)
                    return;

                foreach (var group in ExtractGroups(entry))
                {
                    if (groupList.Add(group) && recurse)
                        this.GetParentGroupsOfGroup(group, groupList, true);
                }
            }
        }
        /// <summary>
        /// Loads only the configured attributes; without a search root the searcher uses its
        /// default root.
        /// </summary>
        private DirectorySearcher CreateSearcher()
        {
            var searcher = new DirectorySearcher
            {
                PropertiesToLoad =
                {
                    this.UserNamePropertyName,
                    this.DisplayNamePropertyName,
                    this.EmailAddressPropertyName,
                    this.GroupNamesPropertyName
                }
            };
            // Sorting by name is optional; a directory that cannot sort still returns results.
            try
            {
                searcher.Sort = new SortOption("name", SortDirection.Ascending);
            }
            catch (NotImplementedException)
            {
                // some directory services that don't support sorting (like PKI) don't need to fail the whole search because of this
            }

            if (!string.IsNullOrWhiteSpace(this.SearchRootPath))
            {
                // Binds anonymously or as the current identity unless both name and password are
                // set.
                if (string.IsNullOrEmpty(this.SearchRootUserName) || string.IsNullOrEmpty(this.SearchRootPassword))
                    searcher.SearchRoot = new DirectoryEntry(this.SearchRootPath);
                else
                    searcher.SearchRoot = new DirectoryEntry(this.SearchRootPath, this.SearchRootUserName, this.SearchRootPassword);
            }


            return searcher;
        }
        private DirectorySearcher CreateUserSearcher(string filter = null)
        {
            if (string.IsNullOrEmpty(filter))
            {
                filter = this.UsersFilterBase;
            }
            else
            {
                // A caller filter is ANDed with the base filter so searches never leave the user
                // category.
                filter = string.Format("(&{0}{1})", filter, this.UsersFilterBase);
            }

            var searcher = this.CreateSearcher();
            searcher.Filter = filter;
            return searcher;
        }
        private DirectorySearcher CreateGroupSearcher(string filter = null)
        {
            if (string.IsNullOrEmpty(filter))
            {
                filter = this.GroupsFilterBase;
            }
            else
            {
                filter = string.Format("(&{0}{1})", filter, this.GroupsFilterBase);
            }

            var searcher = this.CreateSearcher();
            searcher.Filter = filter;
            return searcher;
        }
        private LdapUser CreateUserFromSearchResult(SearchResult sr)
        {
            // Entries without a user name are dropped, so callers get null for them.
            var userName = GetSearchResultPropertyValue(sr, this.UserNamePropertyName);
            if (string.IsNullOrEmpty(userName))
                return null;

            return new LdapUser(userName, GetSearchResultPropertyValue(sr, this.DisplayNamePropertyName), GetSearchResultPropertyValue(sr, this.EmailAddressPropertyName), this.ExtractGroups(sr), this);
        }
    }
}
