/*
 * Stores and authenticates users kept in the application's own tables, and exposes them through
 * the UserDirectory extension points. A Users record and its UserGroups rows become a BuiltInUser,
 * and group names become BasicGroupInfo. Passwords are kept as a 20-byte PBKDF2 SHA-1 hash with
 * 10,000 iterations and a 10-byte salt. SetPassword writes the hash and salt, and CheckPassword
 * re-derives the hash from the stored salt, so both must use the same parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.Extensibility.UserDirectories;

namespace Privobex.AlreFen.Extensions.UserDirectories
{
    [DisplayName("Built-In")]
    [Description("This directory provides access to internally-stored users and groups, and is used by the default Admin account first installed.")]
    public sealed class BuiltInUserDirectory : Privobex.Extensibility.UserDirectories.UserDirectory
    {
        /// <summary>
        /// Returns null when no Users record matches. Otherwise the user's groups are loaded once
        /// and passed into the BuiltInUser, which then answers membership checks from that list.
        /// </summary>
        public static BuiltInUser GetUser(string userName)
        {
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentNullException("userName");

            var users = DB.Users_GetUsers(userName);
            var user = users.FirstOrDefault();
            if (user == null)
                return null;

            var groups = DB.Users_GetUserGroups(userName);

            return new BuiltInUser(user, groups);
        }
        /// <summary>
        /// Unlike the single-argument overload, this one does not check the user name for empty. A
        /// wrong or null password returns the same null as an unknown user.
        /// </summary>
        public static BuiltInUser GetUser(string userName, string password)
        {
            var users = DB.Users_GetUsers(userName);
            var user = users.FirstOrDefault();
            if (user == null)
                return null;

            if (!CheckPassword(password, user.Password_Bytes, user.Salt_Bytes))
                return null;

            var groups = DB.Users_GetUserGroups(userName);

            return new BuiltInUser(user, groups);
        }
        public static void SetPassword(string userName, string password, DB.Context dbContext = null)
        {
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentNullException("userName");

            // Passing a salt size rather than a salt makes the library generate a fresh random
            // 10-byte salt on each call, so setting the same password twice stores different
            // bytes. A null password is hashed as the empty string.
            using (var pbkdf2 = new Rfc2898DeriveBytes(password ?? string.Empty, 10, 10000, HashAlgorithmName.SHA1))
            {
                var passwordBytes = pbkdf2.GetBytes(20);

                if (dbContext == null)
                    DB.Users_SetPassword(userName, passwordBytes, pbkdf2.Salt);
                else
                    dbContext.Users_SetPassword(userName, passwordBytes, pbkdf2.Salt);
            }
        }
        /// <summary>
        /// Any null input returns false rather than throwing.
        /// </summary>
        public static bool CheckPassword(string passwordText, byte[] passwordBytes, byte[] saltBytes)
        {
            if (passwordText == null || passwordBytes == null || saltBytes == null)
                return false;

            // Must match SetPassword's 10,000 iterations, SHA-1 and 20-byte length; if any of
            // these differ, no stored password will match.
            using (var hash = new Rfc2898DeriveBytes(passwordText, saltBytes, 10000, HashAlgorithmName.SHA1))
            {
                byte[] testHash = hash.GetBytes(20);

                return AH.Equals(testHash, passwordBytes);
            }
        }

        public override IUserDirectoryUser TryGetUser(string userName) => GetUser(userName);

        public override IUserDirectoryGroup TryGetGroup(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
                throw new ArgumentNullException(nameof(groupName));

            // Group names match case-insensitively, and the result keeps the stored casing: asking
            // for "admins" against a stored "Admins" yields "Admins".
            var group = DB.Context.Default.Users_GetGroups().FirstOrDefault(g => string.Equals(g.Group_Name, groupName, StringComparison.OrdinalIgnoreCase));
            if (group == null)
                return null;

            return new BasicGroupInfo(string.Intern(group.Group_Name));
        }
        public override IUserDirectoryUser TryGetAndValidateUser(string userName, string password) => GetUser(userName, password);
        /// <summary>
        /// A null or empty term returns every user. Otherwise a user matches when the term occurs
        /// anywhere in the user name or display name, ignoring case. The group join keeps users who
        /// have no group rows and gives them an empty group list.
        /// </summary>
        public override IEnumerable<IUserDirectoryUser> FindUsers(string searchTerm)
        {
            var users = DB.Users_GetUsers(null);
            var userGroups = DB.Users_GetUserGroups(null);

            return from u in users
                   where string.IsNullOrEmpty(searchTerm) || u.User_Name.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0 || u.Display_Name.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0
                   join g in userGroups on u.User_Name equals g.User_Name into groups
                   select (IUserDirectoryUser)new BasicUserInfo(string.Intern(u.User_Name), u.Display_Name, u.Email_Address, groups.Select(g => string.Intern(g.Group_Name)));

        }
        public override IEnumerable<IUserDirectoryGroup> FindGroups(string searchTerm)
        {
            return from g in DB.Context.Default.Users_GetGroups()
                   where string.IsNullOrEmpty(searchTerm) || g.Group_Name.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0
                   select (IUserDirectoryGroup)new BasicGroupInfo(string.Intern(g.Group_Name));
        }
        /// <summary>
        /// Users come first, then groups, both filtered by the same term.
        /// </summary>
        public override IEnumerable<IUserDirectoryPrincipal> FindPrincipals(string searchTerm) => FindUsers(searchTerm).AsEnumerable<IUserDirectoryPrincipal>().Concat(this.FindGroups(searchTerm));
        /// <summary>
        /// Users are paired with group rows by exact, case-sensitive user name, while the requested
        /// group is matched ignoring case. Each returned user carries all of its groups, not only
        /// the one asked for.
        /// </summary>
        public override IEnumerable<IUserDirectoryUser> GetGroupMembers(string groupName)
        {
            var users = DB.Users_GetUsers(null);
            var userGroups = DB.Users_GetUserGroups(null);

            return from user in users
                   select new
                   {
                       user,
                       groups = from userGroup in userGroups
                                where user.User_Name == userGroup.User_Name
                                select userGroup
                   } into a
                   where a.groups.Any(g => string.Equals(g.Group_Name, groupName, StringComparison.OrdinalIgnoreCase))
                   select new BuiltInUser(a.user, a.groups);
        }

        /// <summary>
        /// Holds a user's groups either as given to the constructor or loaded on first use.
        /// </summary>
        public sealed class BuiltInUser : BasicUserInfo
        {
            /// <summary>
            /// Null when groups were passed in; set only by the name-only constructor.
            /// </summary>
            private readonly Lazy<HashSet<string>>? lazyGroups;

            public BuiltInUser(Users user, IEnumerable<UserGroups> groups)
                : base(
                      string.Intern(user.User_Name),
                      user.Display_Name,
                      user.Email_Address,
                      groups.Select(g => string.Intern(g.Group_Name))
                      )
            {
            }
            public BuiltInUser(string name, string displayName, string emailAddress)
                : base(name, displayName, emailAddress)
            {
                // Groups are fetched by Name on the first IsMemberOfGroup call and reused after
                // that.
                this.lazyGroups = new Lazy<HashSet<string>>(this.GetGroups);
            }

            public override bool IsMemberOfGroup(string groupName)
            {
                if (this.lazyGroups == null)
                    return base.IsMemberOfGroup(groupName);

                // Ignores case, because the set is built with OrdinalIgnoreCase.
                return this.lazyGroups.Value.Contains(groupName);
            }

            private HashSet<string> GetGroups()
            {
                return DB.Users_GetUserGroups(this.Name)
                    .Select(g => string.Intern(g.Group_Name))
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);
            }
        }
    }
}
