/*
 * Identifies directory principals by an id and a domain, compared without regard to case. DomainId
 * values are built either from an LDAP SearchResult or from "id@domain" and "DOMAIN\id" strings.
 * The SearchResult path uses the user principal name, the account name and the DC parts of the
 * entry path, and returns null when either part is missing. ExternalUserInfo carries a user from
 * an outside directory. Its equality rests on its name alone, and group membership is answered
 * from both the stored group rows and the groups it was given.
 */
using System;
using System.DirectoryServices;
using System.Linq;
using Privobex.Extensibility.UserDirectories;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Security.UserDirectory;

namespace Privobex.AlreFen.Extensions.UserDirectories;

public sealed class DomainId : IEquatable<DomainId>
{
    public DomainId(string domain, string id)
    {
        // Only the id is required; the domain is stored as given, even when null.
        if (string.IsNullOrEmpty(id))
            throw new ArgumentNullException("id");

        this.Domain = domain;
        this.Id = id;
    }

    public string Domain { get; }
    public string Id { get; }

    public static DomainId GetFromSearchResult(SearchResult result)
    {
        string? id = null;
        string? domain = null;

        var principalName = LdapDirectoryBase.GetSearchResultPropertyValue(result, "userPrincipalName");
        if (!string.IsNullOrWhiteSpace(principalName))
        {
            var nameParts = principalName.Split(new[] { '@' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (nameParts.Length > 0)
            {
                id = nameParts[0];
                if (nameParts.Length > 1)
                    domain = nameParts[1];
            }
        }

        // Without a usable principal name, the id falls back to sAMAccountName and then to name.
        if (string.IsNullOrWhiteSpace(id))
        {
            id = LdapDirectoryBase.GetSearchResultPropertyValue(result, "sAMAccountName");
            if (string.IsNullOrWhiteSpace(id))
                id = LdapDirectoryBase.GetSearchResultPropertyValue(result, "name");
        }

        // When the principal name supplied no domain, the DC components of the path are joined: a
        // path ending in DC=corp,DC=local gives "corp.local".
        if (string.IsNullOrWhiteSpace(domain))
        {
            // DC=example,DC=local
            domain = string.Join(".", result.Path.Split(',')
                .Where(p => p.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Substring("DC=".Length)));
        }

        if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(domain))
            return null;

        return new DomainId(domain, id);
    }

    /// <summary>
    /// Ignores userPrincipalName, so the domain always comes from the DC parts of the path and the
    /// id from sAMAccountName or name.
    /// </summary>
    public static DomainId GetFromSearchResultEx(SearchResult result)
    {
        string? id = LdapDirectoryBase.GetSearchResultPropertyValue(result, "sAMAccountName");
        if (string.IsNullOrWhiteSpace(id))
            id = LdapDirectoryBase.GetSearchResultPropertyValue(result, "name");

        // DC=example,DC=local
        string? domain = string.Join(".", result.Path.Split(',')
            .Where(p => p.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
            .Select(p => p.Substring("DC=".Length)));


        if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(domain))
            return null;

        return new DomainId(domain, id);
    }
    public static DomainId? Parse(string principalName)
    {
        var parts = principalName.Split(new[] { '@' }, 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 2)
            return new DomainId(parts[1], parts[0]);

        parts = principalName.Split(new[] { '\\' }, 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 2)
            return new DomainId(parts[0], parts[1]);

        return null;
    }

    public bool Equals(DomainId other)
    {
        // No == operator is overloaded, so this is a reference check.
        if (this == other)
            return true;

        if (other == null)
            return false;

        return string.Equals(this.Domain, other.Domain, StringComparison.OrdinalIgnoreCase)
            && string.Equals(this.Id, other.Id, StringComparison.OrdinalIgnoreCase);
    }

    public override bool Equals(object obj)
    {
        return this.Equals(obj as DomainId);
    }

    public override int GetHashCode()
    {
        // Both parts are hashed ignoring case, so values that are equal under Equals get the same
        // hash.
        return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Domain) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.Id);
    }

    public override string ToString()
    {
        return this.Id + "@" + this.Domain;
    }
}

public sealed class ExternalUserInfo : IUserDirectoryUser, IUserDirectoryPrincipal, IEquatable<IUserDirectoryPrincipal>, IEquatable<IUserDirectoryUser>
{
    public ExternalUserInfo(string name, string displayName, string email, string[] groups)
    {
        this.Name = name;
        this.DisplayName = displayName;
        this.EmailAddress = email;
        this.Groups = groups;
    }

    public string Name { get; }
    public string DisplayName { get; }
    public string EmailAddress { get; }
    public string[] Groups { get; }

    /// <summary>
    /// The stored group rows for Name are fetched on every call and checked before the Groups
    /// array. Both checks ignore case.
    /// </summary>
    public bool IsMemberOfGroup(string groupName)
    {
        return DB.Users_GetUserGroups(this.Name).Any(g => g.Group_Name.Equals(groupName, StringComparison.OrdinalIgnoreCase))
            || this.Groups.Any(g => g.Equals(groupName, StringComparison.OrdinalIgnoreCase));
    }


    /// <summary>
    /// Only another ExternalUserInfo can compare equal; any other principal type gives false.
    /// </summary>
    public bool Equals(IUserDirectoryPrincipal other)
    {
        return Equals(this, other as ExternalUserInfo);
    }

    public bool Equals(IUserDirectoryUser other)
    {
        return Equals(this, other as ExternalUserInfo);
    }

    public override bool Equals(object obj)
    {
        return Equals(this, obj as ExternalUserInfo);
    }

    public override int GetHashCode()
    {
        // A null name hashes as empty, so two null names that compare equal also hash alike.
        return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name ?? string.Empty);
    }


    public static bool Equals(ExternalUserInfo a, ExternalUserInfo b)
    {
        if (a == b)
            return true;

        if (a == null || b == null)
            return false;

        return string.Equals(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
    }
}
