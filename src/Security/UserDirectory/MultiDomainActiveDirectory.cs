/*
 * Looks up, searches and authenticates Active Directory users and groups across the current
 * forest's global catalog, domains reached by non-outbound trusts, and one optional extra domain
 * with its own credentials. Name lookups parse the input into a DomainId, build an LDAP filter and
 * wrap the first result as an ActiveDirectoryUser or ActiveDirectoryGroup; prefix searches query
 * the term's domain, or the forest, then each trusted domain, whose list is built once per
 * instance on first use. CreateSearcher turns a domain name into a global-catalog root. Users load
 * direct groups when built and nested groups on their first membership miss.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using Privobex.Diagnostics;
using Privobex.AlreFen.Extensibility.UserDirectories;
using Privobex.Serialization;
using DomainTrustDirection = System.DirectoryServices.ActiveDirectory.TrustDirection;
using DomainTrustInfo = System.DirectoryServices.ActiveDirectory.TrustRelationshipInformation;
using DomainTrustInfos = System.DirectoryServices.ActiveDirectory.TrustRelationshipInformationCollection;
using DomainTrustType = System.DirectoryServices.ActiveDirectory.TrustType;

namespace Privobex.AlreFen.Security.UserDirectory
{
    [DisplayName("Active Directory Domain Forest (Legacy)")]
    [Description("AlreFen will use the global catalog for the current forest, "
        + "and also all domains which have an inbound trust. "
        + "If you only have one domain, the LDAP directory should be used instead.")]
    public sealed class MultiDomainActiveDirectory : LdapDirectoryBase
    {
        /// <summary>
        /// Case-insensitive set of trusted domain names, built by GetTrustedDomains the first time
        /// FindPrincipalsInternal reaches its trusted-domain loop and reused afterwards; if
        /// building it fails partway, the partial set is what gets kept.
        /// </summary>
        private readonly Lazy<HashSet<string>> trustedDomains;

        public MultiDomainActiveDirectory()
        {
            this.trustedDomains = new Lazy<HashSet<string>>(this.GetTrustedDomains);
        }

        /// <summary>
        /// Optional extra domain; CreateSearcher compares a domain's resolved name against it, and
        /// GetTrustedDomains adds it to the trusted list when it is not blank.
        /// </summary>
        [Persistent]
        public string AdditionalDomainName { get; set; }

        [Persistent]
        public string AdditionalDomainUserName { get; set; }

        /// <summary>
        /// Used with AdditionalDomainUserName for the extra domain's searcher and also for every
        /// GetDomainFullName lookup, whatever domain that lookup is for.
        /// </summary>
        [Persistent(Encrypted = true)]
        public string AdditionalDomainPassword { get; set; }

        public override string GetDescription()
        {
            return "Active Directory with Multiple Domains";
        }

        public override IUserDirectoryUser TryGetUser(string userName)
        {
            // Null or empty names throw; a name DomainId.Parse cannot read, or one that matches
            // nothing, gives null.
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentNullException("userName");

            SearchResult result;
            // The out search result is discarded here; only TryGetAndValidateUser needs the entry
            // path.
            return this.TryGetPrincipalInternal("user", userName, out result) as IUserDirectoryUser;
        }

        public override IUserDirectoryGroup TryGetGroup(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
                throw new ArgumentNullException("groupName");

            SearchResult result;
            return this.TryGetPrincipalInternal("group", groupName, out result) as IUserDirectoryGroup;
        }

        /// <summary>
        /// No category, so users and groups are searched together and the kind of each hit is
        /// inferred from its objectCategory.
        /// </summary>
        public override IUserDirectoryPrincipal TryGetPrincipal(string principalName)
        {
            if (string.IsNullOrEmpty(principalName))
                throw new ArgumentNullException("principalName");

            SearchResult result;
            return this.TryGetPrincipalInternal(null, principalName, out result);
        }

        public override IUserDirectoryUser TryGetAndValidateUser(string userName, string password)
        {
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentNullException("userName");
            if (string.IsNullOrEmpty(password))
                throw new ArgumentNullException("password");

            SearchResult result;
            // Locate the account first so the bind below can target its directory path.
            var user = this.TryGetPrincipalInternal("user", userName, out result) as ActiveDirectoryUser;
            if (user == null || result == null)
                return null;

            // Binds to the found entry with the bare account id, without its domain part, and the
            // supplied password.
            using (var entry = new DirectoryEntry(result.Path, user.UserName, password))
            using (var searcher = new DirectorySearcher(entry))
            {
                try
                {
                    // A row from FindOne means the bind with these credentials worked; no row, or
                    // any exception from FindOne, which is logged, gives null.
                    if (searcher.FindOne() != null)
                        return user;
                }
                catch (System.Exception ex)
                {
                    this.LogDebug($"Searcher could not find user \"{userName}\", error was: {ex}");
                }
            }

            return null;
        }

        public override IEnumerable<IUserDirectoryUser> FindUsers(string searchTerm)
        {
            // Filters the mixed stream by interface type; because FindPrincipalsInternal is an
            // iterator, no search runs until the caller enumerates.
            return this.FindPrincipalsInternal("user", searchTerm).OfType<IUserDirectoryUser>();
        }

        public override IEnumerable<IUserDirectoryGroup> FindGroups(string searchTerm)
        {
            return this.FindPrincipalsInternal("group", searchTerm).OfType<IUserDirectoryGroup>();
        }

        public override IEnumerable<IUserDirectoryPrincipal> FindPrincipals(string searchTerm)
        {
            return this.FindPrincipalsInternal(null, searchTerm);
        }

        public override IUserDirectoryUser TryParseLogonUser(string logonUser)
        {
            if (string.IsNullOrEmpty(logonUser))
                throw new ArgumentNullException("logonUser");

            this.LogDebug("Attempting to parse LOGON_USER...");

            // Input DomainId.Parse cannot read falls through to the final log and null.
            var userId = DomainId.Parse(logonUser);
            if (userId != null)
            {
                this.LogDebug("Attempting to get user: " + userId.ToString());
                var user = this.TryGetUser(userId.ToString());
                if (user == null)
                {
                    // The direct lookup missed, so try to map the short domain part onto a forest
                    // domain.
                    this.LogDebug($"User was not found in domain \"{userId.Domain}\", searching other domains...");

                    using (var forest = Forest.GetCurrentForest())
                    {
                        this.LogDebug("Current forest is: " + forest.Name);

                        // Keeps forest domains whose first DNS label equals the parsed domain,
                        // ignoring case; a domain part of CORP matches corp.example.com but not
                        // example.com, and one-label names never match.
                        var matches = forest.Domains
                            .Cast<Domain>()
                            .Select(d => new
                            {
                                Domain = d,
                                DomainComponents = d.Name.Split('.')
                            })
                            .Where(d => d.DomainComponents.Length > 1 && string.Equals(d.DomainComponents[0], userId.Domain, StringComparison.OrdinalIgnoreCase))
                            .Select(d => d.Domain)
                            .ToList();

                        this.LogDebug("Other domains in forest:");
                        foreach (var domain in matches)
                            this.LogDebug(" - " + domain.Name);

                        // Only an unambiguous single match is retried, as id@dns-name, and that
                        // lookup's result, even null, is returned; zero or several matches give
                        // null.
                        if (matches.Count == 1)
                            return this.TryGetUser(userId.Id + "@" + matches[0].Name);

                        this.LogDebug("Match count was not 1.");
                    }
                }
                else
                {
                    this.LogDebug("User found: " + user.Name);
                    return user;
                }
            }

            this.LogDebug("Could not parse LOGON_USER.");

            return null;
        }

        /// <summary>
        /// Returns a user or group
        /// </summary>
        /// <param name="category">User, group or null if either/both.</param>
        private IUserDirectoryPrincipal TryGetPrincipalInternal(string category, string principalName, out SearchResult searchResult)
        {
            // Names DomainId.Parse cannot read skip the search and return null with searchResult
            // set to null.
            var id = DomainId.Parse(principalName);
            if (id != null)
            {
                string filter;
                if (string.IsNullOrEmpty(category))
                {
                    // No category means users and groups are both allowed.
                    filter = "(|(objectCategory=user)(objectCategory=group))";
                }
                else
                {
                    filter = "(objectCategory=" + category + ")";
                }

                // The full id string is matched against userPrincipalName and the bare id against
                // sAMAccountName or name; with category user, id string X and id Y this gives
                // (&(objectCategory=user)(|(userPrincipalName=X)(sAMAccountName=Y)(name=Y))).
                filter = string.Format("(&{0}(|(userPrincipalName={1})(sAMAccountName={2})(name={2})))", filter, Escape(id.ToString()), Escape(id.Id));

                // Only category strings equal to user or group, ignoring case, fix the result
                // type; any other value, or null, leaves the type to be inferred per result.
                var isUser = string.Equals(category, "user", StringComparison.OrdinalIgnoreCase);
                var isGroup = string.Equals(category, "group", StringComparison.OrdinalIgnoreCase);

                // Searches the global catalog that CreateSearcher picks for the id's domain.
                using (var searcher = this.CreateSearcher(id.Domain))
                {
                    searcher.Filter = filter;
                    using var results = searcher.FindAll();
                    foreach (SearchResult result in results)
                    {
                        // Results that yield no DomainId are skipped.
                        var resultId = DomainId.GetFromSearchResult(result);
                        if (resultId != null)
                        {
                            searchResult = result;

                            bool resultIsUser;
                            if (isUser || isGroup)
                            {
                                resultIsUser = isUser;
                            }
                            else
                            {
                                // category not specified, so infer from search result
                                var value = GetSearchResultPropertyValue(result, "objectCategory");
                                if (string.IsNullOrEmpty(value))
                                    continue;

                                // objectCategory holds a distinguished name; one containing
                                // CN=Person is taken as a user, anything else as a group.
                                resultIsUser = value.IndexOf("CN=Person", StringComparison.OrdinalIgnoreCase) >= 0;
                            }

                            // The hit's own DomainId is used when it equals the parsed id,
                            // otherwise the requested id.
                            if (resultId.Equals(id))
                            {
                                // Only users receive the search result, which supplies display
                                // name and mail and triggers their direct-group lookup.
                                if(resultIsUser)
                                    return new ActiveDirectoryUser(resultId, result, this);
                                else
                                    return new ActiveDirectoryGroup(resultId, this);
                            }

                            // this won't happen because of the search filter, but check anyway
                            if (resultIsUser)
                                return new ActiveDirectoryUser(id, result, this);
                            else
                                return new ActiveDirectoryGroup(id, this);
                        }
                    }
                }
            }

            // Reached when nothing usable was found, so searchResult is non-null only alongside a
            // returned principal.
            searchResult = null;
            return null;
        }

        private IEnumerable<IUserDirectoryPrincipal> FindPrincipalsInternal(string category, string searchTerm)
        {
            // A null or empty term yields nothing and makes no directory call.
            if (string.IsNullOrEmpty(searchTerm))
                yield break;

            string filter;
            if (string.IsNullOrEmpty(category))
            {
                filter = "(|(objectCategory=user)(objectCategory=group))";
            }
            else
            {
                filter = "(objectCategory=" + category + ")";
            }

            // Prefix match on four attributes: a term ab gives
            // (userPrincipalName=ab*)(sAMAccountName=ab*)(name=ab*)(displayName=ab*) inside the
            // category clause.
            filter = string.Format("(&{0}(|(userPrincipalName={1}*)(sAMAccountName={1}*)(name={1}*)(displayName={1}*)))", filter, Escape(searchTerm));

            var isUser = string.Equals(category, "user", StringComparison.OrdinalIgnoreCase);
            var isGroup = string.Equals(category, "group", StringComparison.OrdinalIgnoreCase);

            // If the term parses as a DomainId its domain narrows the first search; otherwise the
            // domain is null and the first search goes to the forest's global catalog.
            var searchDomain = (DomainId.Parse(searchTerm ?? string.Empty))?.Domain;

            // search within the primary domain
            using (var searcher = CreateSearcher(searchDomain))
            {
                searcher.Filter = filter;
                // The results are disposed when enumeration ends, including when the caller stops
                // early, because foreach disposes the iterator.
                using var results = searcher.FindAll();
                foreach (SearchResult result in results)
                {
                    var resultId = DomainId.GetFromSearchResultEx(result);
                    if (resultId != null)
                    {
                        bool resultIsUser;
                        if (isUser || isGroup)
                        {
                            resultIsUser = isUser;
                        }
                        else
                        {
                            // category not specified, so infer from search result
                            var value = GetSearchResultPropertyValue(result, "objectCategory");
                            if (string.IsNullOrEmpty(value))
                                continue;

                            // Same CN=Person rule as in TryGetPrincipalInternal; results without
                            // objectCategory are skipped only when no category was given.
                            resultIsUser = value.IndexOf("CN=Person", StringComparison.OrdinalIgnoreCase) >= 0;
                        }

                        if (resultIsUser)
                            yield return new ActiveDirectoryUser(resultId, result, this);
                        else
                            yield return new ActiveDirectoryGroup(resultId, this);
                    }
                }
            }

            // search within trusted domains
            foreach (var domain in trustedDomains.Value)
            {
                // Each trusted domain is searched with the same filter after the first search has
                // been fully enumerated.
                using (var searcher = CreateSearcher(domain))
                {
                    searcher.Filter = filter;

                    SearchResultCollection results;
                    try
                    {
                        // Only a COMException is caught, logged, and causes that domain to be
                        // skipped; any other exception propagates into the caller's enumeration.
                        results = searcher.FindAll();
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        this.LogDebug("COMException while enumerating trusted domain: " + ex.Message);
                        continue;
                    }

                    // Wrapping results in using disposes the collection after this domain is
                    // enumerated or when enumeration stops early.
                    using (results)
                    foreach (SearchResult result in results)
                    {
                        var resultId = DomainId.GetFromSearchResultEx(result);
                        if (resultId != null)
                        {
                            bool resultIsUser;
                            if (isUser || isGroup)
                            {
                                resultIsUser = isUser;
                            }
                            else
                            {
                                // category not specified, so infer from search result
                                var value = GetSearchResultPropertyValue(result, "objectCategory");
                                if (string.IsNullOrEmpty(value))
                                    continue;

                                resultIsUser = value.IndexOf("CN=Person", StringComparison.OrdinalIgnoreCase) >= 0;
                            }

                            if (resultIsUser)
                                yield return new ActiveDirectoryUser(resultId, result, this);
                            else
                                yield return new ActiveDirectoryGroup(resultId, this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds to groupList the groups ExtractGroups reads from the principal's entry, each paired
        /// with the principal's own domain; with recurse it follows every newly added group, and
        /// because a group already in the set is not revisited, cycles end. Any failure is logged
        /// as a warning, and groups added before it stay in groupList.
        /// </summary>
        private void GetParentGroups(DomainId domainId, HashSet<DomainId> groupList, bool recurse)
        {
            var escaped = Escape(domainId.ToString());
            var filter = string.Format("(&(|(objectCategory=user)(objectCategory=group))(|(userPrincipalName={0})(sAMAccountName={1})(name={1})))", Escape(domainId.ToString()), Escape(domainId.Id));

            try
            {
                // CreateSearcher(DomainId) uses only the domain part of the id.
                using (var searcher = this.CreateSearcher(domainId))
                {
                    searcher.Filter = filter;

                    // Only the first match is used; no match adds nothing.
                    var result = searcher.FindOne();
                    if (result == null)
                        return;

                    foreach (var groupName in this.ExtractGroups(result))
                    {
                        // Nested lookups also pair each group name with the searched principal's
                        // domain.
                        var group = new DomainId(domainId.Domain, groupName);
                        if (groupList.Add(group) && recurse)
                        {
                            // recurse into the groups that this group belongs to
                            this.GetParentGroups(group, groupList, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogWarning($"Failed to get active directory groups: {ex.Message}");
            }
        }

        /// <summary>
        /// Chooses the global-catalog root to search: a null or empty domain gives the current
        /// forest's catalog; a domain whose resolved name equals AdditionalDomainName gets that
        /// name with the stored credentials; any other name is turned into a DNS name where a
        /// lookup finds one.
        /// </summary>
        private DirectorySearcher CreateSearcher(string domain = null)
        {
            if (string.IsNullOrEmpty(domain))
                return new DirectorySearcher(new DirectoryEntry("GC://" + Forest.GetCurrentForest().Name));

            // GetDomainFullName returns its input on failure, so a failed resolution just
            // continues to the general path below.
            if (string.Equals(GetDomainFullName(domain), this.AdditionalDomainName, StringComparison.OrdinalIgnoreCase))
                return new DirectorySearcher(new DirectoryEntry("GC://" + this.AdditionalDomainName, this.AdditionalDomainUserName, this.AdditionalDomainPassword));

            // in most cases, DomainId.Domain will be a netbios name
            // but it could possibly be a fqdn
            string fullName;
            try
            {
                // Returns a non-empty name only when a crossRef in the Partitions container has
                // dnsRoot equal to domain, so a non-empty result means domain is already a DNS
                // name; an exception or empty result leads to the NetBIOS lookup.
                fullName = this.GetNetbiosDomainName(domain);
            }
            catch (Exception ex)
            {
                this.LogWarning($"Failed to GetNetbiosDomainName from {domain} with \"{ex.Message}\" assuming {domain} is a FQDN in the first place.");
                fullName = null;
            }
            if (!string.IsNullOrEmpty(fullName))
            {
                //domain is already a DNS name, go with this
                fullName = domain;
            }
            else
            {
                //treat as a netbios name and look up its FQDN
                fullName = this.GetFqdnFromNetBiosName(domain);
                if (string.IsNullOrEmpty(fullName))
                {
                    fullName = domain;
                }
            }

            return new DirectorySearcher(new DirectoryEntry("GC://" + fullName));
        }

        private string GetFqdnFromNetBiosName(string netBiosName)
        {
            string dnsDomainName = string.Empty;
            // The forest root's RootDSE gives the configuration naming context, whose Partitions
            // container holds one crossRef object per partition.
            var currentForest = Forest.GetCurrentForest().Name;
            var dirEntry = new DirectoryEntry(string.Format("LDAP://{0}/RootDSE", currentForest));
            var configNC = dirEntry.Properties["configurationNamingContext"][0].ToString();
            var conDirEntry = new DirectoryEntry("LDAP://cn=Partitions," + configNC);

            //build a filter to only search for Crossref netbiosnames
            var srcFilters = string.Format("(&(objectcategory=Crossref)(nETBIOSName={0}))", Escape(netBiosName));
            // OneLevel scope searches only the direct children of Partitions, and only dnsRoot is
            // loaded.
            var srcSearcher = new DirectorySearcher(conDirEntry)
            {
                SearchScope = SearchScope.OneLevel,
                PropertiesToLoad = { "dnsRoot" },
                Filter = srcFilters
            };
            var foundEntry = srcSearcher.FindOne();
            // No match leaves the empty string, which CreateSearcher treats as not found.
            if (foundEntry != null)
                dnsDomainName = foundEntry.Properties["dnsRoot"][0].ToString();
            return dnsDomainName;
        }

        /// <summary>
        /// The reverse of GetFqdnFromNetBiosName: binds RootDSE at the given DNS name and returns
        /// the netbiosname of the crossRef whose dnsRoot equals it, or an empty string when none
        /// matches; bind or lookup errors propagate.
        /// </summary>
        private string GetNetbiosDomainName(string dnsDomainName)
        {
            string netbiosDomainName = string.Empty;
            var dirEntry = new DirectoryEntry(string.Format("LDAP://{0}/RootDSE", dnsDomainName));
            string cfgNmCtx = dirEntry.Properties["configurationNamingContext"][0].ToString();
            var adSearchRoot = new DirectoryEntry("LDAP://cn=Partitions," + cfgNmCtx);

            //build a filter to only search for Crossref netbios names
            string srcFilters = string.Format("(&(objectcategory=Crossref)(dnsRoot={0})(netBIOSName=*))", Escape(dnsDomainName));
            var srcSearcher = new DirectorySearcher(adSearchRoot)
            {
                SearchScope = SearchScope.OneLevel,
                PropertiesToLoad = { "netbiosname" },
                Filter = srcFilters
            };

            var foundEntry = srcSearcher.FindOne();
            if (foundEntry != null)
                netbiosDomainName = foundEntry.Properties["netbiosname"][0].ToString();
            return netbiosDomainName;
        }

        /// <summary>
        /// Resolves a domain name to its DNS name through a Domain context built with the extra
        /// domain's credentials; any failure is logged as a warning and the input is returned
        /// unchanged.
        /// </summary>
        private string GetDomainFullName(string friendlyName)
        {
            try
            {
                var friendlyDomain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(
                    new DirectoryContext(
                        DirectoryContextType.Domain, //context is of domain
                        friendlyName, //domain friendly name
                        this.AdditionalDomainUserName, //username for context
                        this.AdditionalDomainPassword) //password for context
                    );
                return friendlyDomain.Name;
            }
            catch (Exception ex)
            {
                this.LogWarning("Failed getting FQDN from friendly name: " + ex.Message);
                return friendlyName;
            }
        }

        /// <summary>
        /// A null id gives a null domain and therefore the forest catalog.
        /// </summary>
        private DirectorySearcher CreateSearcher(DomainId scope) => this.CreateSearcher(scope?.Domain);

        /// <summary>
        /// Collects target names of forest-level and current-domain trusts that are not
        /// outbound-only, then the extra domain when it is not blank; the set ignores case, so a
        /// name found in both lists appears once. An exception at any step is logged and the set
        /// built so far is returned, skipping the later steps.
        /// </summary>
        public HashSet<string> GetTrustedDomains()
        {
            var trustedDomains = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                using (var currentDomain = Domain.GetCurrentDomain())
                using (var currentForest = Forest.GetCurrentForest())
                {
                    this.LogDebug("Current forest is: " + currentForest.Name);
                    var trusts = currentForest.GetAllTrustRelationships();
                    trustedDomains.UnionWith(GetTrustedDomains(trusts));

                    this.LogDebug("Current domain is: " + currentDomain.Name);
                    trusts = currentDomain.GetAllTrustRelationships();
                    trustedDomains.UnionWith(GetTrustedDomains(trusts));
                }
                //only add if it isn't empty
                if (!string.IsNullOrWhiteSpace(this.AdditionalDomainName))
                    trustedDomains.Add(this.AdditionalDomainName);
            }
            catch (Exception ex)
            {
                this.LogWarning(ex.ToString());
            }

            return trustedDomains;
        }

        /// <summary>
        /// Iterator over one trust collection: each trust is logged, and Inbound or Bidirectional
        /// trusts yield their target name.
        /// </summary>
        private IEnumerable<string> GetTrustedDomains(DomainTrustInfos trusts)
        {
            // gets the target domains of all trust relationships that are not outbound-only
            foreach (DomainTrustInfo info in trusts)
            {
                this.LogDebug(string.Format("Trust relationship found, source: {0}, target: {1}, type: {2}, direction: {3} ",
                    info.SourceName, info.TargetName, info.TrustType, info.TrustDirection));

                if (info.TrustDirection != DomainTrustDirection.Outbound)
                    yield return info.TargetName;
                else
                    this.LogDebug("Trust direction was Outbound, ignoring.");
            }

            // Runs only after the caller has enumerated every trust, which UnionWith does.
            if (trusts.Count == 0)
                this.LogDebug("No trust relationships found.");
        }

        /// <summary>
        /// User principal identified by domain and account id; equality and hashing ignore case,
        /// display name and mail.
        /// </summary>
        private sealed class ActiveDirectoryUser : IUserDirectoryUser
        {
            /// <summary>
            /// Set once nested groups have been loaded, so the recursive lookup runs at most once
            /// per user object.
            /// </summary>
            private bool expanded;
            /// <summary>
            /// Holds direct groups only until the first membership miss replaces it with the full
            /// nested set.
            /// </summary>
            private HashSet<DomainId> groups = new HashSet<DomainId>();
            private MultiDomainActiveDirectory directory;

            public ActiveDirectoryUser(DomainId domainId, SearchResult result, MultiDomainActiveDirectory directory)
            {
                this.UserName = domainId.Id;
                this.Domain = domainId.Domain;
                // An empty displayName falls back to UserName.
                this.DisplayName = GetSearchResultPropertyValue(result, "displayName").NullIf(string.Empty) ?? this.UserName;
                this.EmailAddress = GetSearchResultPropertyValue(result, "mail");
                // Direct groups are fetched with a directory search during construction, so each
                // user object costs one extra lookup.
                directory.GetParentGroups(domainId, this.groups, false);
                this.directory = directory;
            }

            public string UserName { get; private set; }
            public string Domain { get; private set; }
            public string PrincipalName => this.UserName + "@" + this.Domain;
            public string SAMAccountName => this.Domain + "\\" + this.UserName;
            string IUserDirectoryPrincipal.Name => this.PrincipalName;
            public string EmailAddress { get; private set; }
            public string DisplayName { get; private set; }

            public bool IsMemberOfGroup(string groupName)
            {
                // A group name DomainId.Parse cannot read is taken to be in the user's domain.
                var id = DomainId.Parse(groupName);
                if (id == null)
                    id = new DomainId(this.Domain, groupName);

                // A hit in the current set answers without any directory call.
                if (this.groups.Contains(id))
                    return true;

                // ensure that IsMemberOfGroup is always consistent

                if (!this.expanded)
                {
                    // On the first miss the set is rebuilt recursively from the user's own entry
                    // and swapped in; a group reached only through nesting is then found, and any
                    // later miss returns false without searching.
                    var g = new HashSet<DomainId>();
                    this.directory.GetParentGroups(new DomainId(this.Domain, this.UserName), g, true);
                    this.groups = g;
                    this.expanded = true;
                    return g.Contains(id);
                }

                return false;
            }

            /// <summary>
            /// Equal when reference-equal or when domain and user name both match ignoring case;
            /// the overloads below cast, so any object that is not an ActiveDirectoryUser compares
            /// unequal.
            /// </summary>
            public bool Equals(ActiveDirectoryUser other)
            {
                if ((object)this == (object)other)
                    return true;
                if (other == null)
                    return false;

                return string.Equals(this.Domain, other.Domain, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(this.UserName, other.UserName, StringComparison.OrdinalIgnoreCase);
            }
            public bool Equals(IUserDirectoryUser other)
            {
                return this.Equals(other as ActiveDirectoryUser);
            }
            public bool Equals(IUserDirectoryPrincipal other)
            {
                return this.Equals(other as ActiveDirectoryUser);
            }
            public override bool Equals(object obj)
            {
                return this.Equals(obj as ActiveDirectoryUser);
            }
            public override int GetHashCode()
            {
                // XOR of case-insensitive hashes of both parts, matching the case-insensitive
                // Equals.
                return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Domain) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.UserName);
            }
            public override string ToString() => this.PrincipalName;
        }

        /// <summary>
        /// Group principal holding only domain and name; it loads neither members nor parent
        /// groups.
        /// </summary>
        private sealed class ActiveDirectoryGroup : IUserDirectoryGroup
        {
            private MultiDomainActiveDirectory directory;

            public ActiveDirectoryGroup(DomainId domainId, MultiDomainActiveDirectory directory)
            {
                this.GroupName = domainId.Id;
                this.Domain = domainId.Domain;
                this.directory = directory;
            }

            public string GroupName { get; private set; }
            public string Domain { get; private set; }
            /// <summary>
            /// Name is group@domain, while DisplayName and ToString give the bare group name.
            /// </summary>
            string IUserDirectoryPrincipal.Name => this.GroupName + "@" + this.Domain;
            string IUserDirectoryPrincipal.DisplayName => this.GroupName;

            /// <summary>
            /// Always throws NotSupportedException, so callers must not ask a group about
            /// membership.
            /// </summary>
            public bool IsMemberOfGroup(string groupName)
            {
                // no nested groups
                throw new NotSupportedException();
            }

            /// <summary>
            /// Same case-insensitive rule as ActiveDirectoryUser; a group never equals a user with
            /// the same names, because each overload casts to its own type.
            /// </summary>
            public bool Equals(ActiveDirectoryGroup other)
            {
                if ((object)this == (object)other)
                    return true;
                if (other == null)
                    return false;

                return string.Equals(this.Domain, other.Domain, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(this.GroupName, other.GroupName, StringComparison.OrdinalIgnoreCase);
            }
            public bool Equals(IUserDirectoryGroup other)
            {
                return this.Equals(other as ActiveDirectoryGroup);
            }
            public bool Equals(IUserDirectoryPrincipal other)
            {
                return this.Equals(other as ActiveDirectoryGroup);
            }
            public override bool Equals(object obj)
            {
                return this.Equals(obj as ActiveDirectoryGroup);
            }
            public override int GetHashCode()
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Domain) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.GroupName);
            }
            public override string ToString() => this.GroupName;
        }
    }
}
