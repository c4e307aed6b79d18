/*
 * Gives package queries against a remote NuGet V2 feed, narrowed by a connector's allow and deny
 * lists. The first constructor turns those lists once into an OData filter string; each query
 * method then copies the caller's options, ANDs that filter into them and passes them to the feed
 * client. Results are wrapped as RemoteFeedPackage objects tagged with the connector id. Failures
 * are returned inside the result object instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Privobex.AlreFen.Feeds.NuGet.V2;

namespace Privobex.AlreFen.Feeds.NuGet
{
    public sealed class RemotePackageSource : IV2PackageSource
    {
        /// <summary>
        /// Created in each constructor, so it is never null.
        /// </summary>
        private readonly NuGetFeedClient feed;
        /// <summary>
        /// Null when the connector has no usable allow or deny filter; AppendConnectorFilter then
        /// leaves queries untouched.
        /// </summary>
        private string odataConnectorFilter;
        /// <summary>
        /// Set when the deny list contains "*"; every query method then returns an empty result
        /// without calling the feed.
        /// </summary>
        private bool excluded;
        /// <summary>
        /// Stays null for sources built from a bare URL, so their packages get no
        /// AlreFenConnectorId property.
        /// </summary>
        private int? connectorId;

        public RemotePackageSource(NuGetConnector connector, bool legacyVersioning)
        {
            this.connectorId = connector.ConnectorId;
            // Credentials are attached only when a user name is present; an empty user name means
            // anonymous requests.
            this.feed = new NuGetFeedClient(connector.ConnectorUrl, connector.GetCachedTextReaderAsync)
            {
                Timeout = connector.Timeout,
                UseLegacyVersioning = legacyVersioning,
                OmitInvalidVersions = AlreFenConfig.Feeds.OmitInvaldNuGetConnectorVersions
            };
            if (!string.IsNullOrEmpty(connector.UserName))
                this.feed.Credentials = new NetworkCredential(connector.UserName, connector.Password);

            this.InitializeConnectorFilter(connector.AllowFilters, connector.DenyFilters);
        }
        /// <summary>
        /// A URL-only source has no connector filters and no connector id, and uses a fixed 30
        /// second timeout.
        /// </summary>
        public RemotePackageSource(string baseUrl)
        {
            // Throws for an empty string as well as for null.
            if (string.IsNullOrEmpty(baseUrl))
                throw new ArgumentNullException(nameof(baseUrl));

            this.feed = new NuGetFeedClient(baseUrl)
            {
                Timeout = TimeSpan.FromSeconds(30),
                UseLegacyVersioning = false,
                OmitInvalidVersions = AlreFenConfig.Feeds.OmitInvaldNuGetConnectorVersions
            };
        }

        public async Task<IPackageQueryResults<AlreFenFeedPackageV2>> QueryAsync(NuGetQueryOptions options)
        {
            // Returns before any request is made.
            if (this.excluded)
                return CheckedQueryResults<AlreFenFeedPackageV2>.Empty;

            try
            {
                var subset = await this.feed.QueryAsync(this.UpdateFilter(options)).ConfigureAwait(false);
                // TotalCount comes from the remote response, not from counting the wrapped
                // packages.
                return new CheckedQueryResults<AlreFenFeedPackageV2>(subset.Select(p => new RemoteFeedPackage(p, this.connectorId)), subset.TotalCount);
            }
            catch (Exception ex)
            {
                // Any exception, including timeouts and HTTP errors, is stored in the result for
                // the caller to inspect.
                return new CheckedQueryResults<AlreFenFeedPackageV2>(ex);
            }
        }
        public async Task<IPackageQueryResults<AlreFenFeedPackageV2>> SearchAsync(NuGetQueryOptions options, string searchTerm, string targetFramework, bool includePrerelease)
        {
            if (this.excluded)
                return CheckedQueryResults<AlreFenFeedPackageV2>.Empty;

            try
            {
                var subset = await this.feed.SearchAsync(this.UpdateFilter(options), searchTerm, targetFramework, includePrerelease).ConfigureAwait(false);
                return new CheckedQueryResults<AlreFenFeedPackageV2>(subset.Select(p => new RemoteFeedPackage(p, this.connectorId)), subset.TotalCount);
            }
            catch (Exception ex)
            {
                return new CheckedQueryResults<AlreFenFeedPackageV2>(ex);
            }
        }
        public async Task<IPackageQueryResults<AlreFenFeedPackageV2>> GetUpdatesAsync(NuGetQueryOptions options, string packageIds, string versions, string targetFrameworks, bool includePrerelease, bool includeAllVersions, string versionConstraints)
        {
            if (this.excluded)
                return CheckedQueryResults<AlreFenFeedPackageV2>.Empty;

            try
            {
                var subset = await this.feed.GetUpdatesAsync(this.UpdateFilter(options), packageIds, versions, targetFrameworks, includePrerelease, includeAllVersions, versionConstraints).ConfigureAwait(false);
                return new CheckedQueryResults<AlreFenFeedPackageV2>(subset.Select(p => new RemoteFeedPackage(p, this.connectorId)), subset.TotalCount);
            }
            catch (Exception ex)
            {
                return new CheckedQueryResults<AlreFenFeedPackageV2>(ex);
            }
        }
        public async Task<IPackageQueryResults<AlreFenFeedPackageV2>> FindPackagesByIdAsync(NuGetQueryOptions options, string id)
        {
            if (this.excluded)
                return CheckedQueryResults<AlreFenFeedPackageV2>.Empty;

            try
            {
                // This is the only method that passes followNextLinks true, so only lookups by id
                // get FollowNextLinks set.
                var subset = await this.feed.FindPackagesByIdAsync(this.UpdateFilter(options, true), id).ConfigureAwait(false);
                return new CheckedQueryResults<AlreFenFeedPackageV2>(subset.Select(p => new RemoteFeedPackage(p, this.connectorId)), subset.TotalCount);
            }
            catch (Exception ex)
            {
                return new CheckedQueryResults<AlreFenFeedPackageV2>(ex);
            }
        }

        void IDisposable.Dispose()
        {
        }

        private NuGetQueryOptions UpdateFilter(NuGetQueryOptions options, bool followNextLinks = false)
        {
            var filter = this.AppendConnectorFilter(options.Filter);
            // A copy is also made when Select is set, even if the filter is unchanged.
            if (filter != options.Filter || options.Select != null)
            {
                // if we intend to change the filter, create a copy of the query object with a new filter: we don't want to modify the queryOptions that were passed in, 
                // because it could impact the NuGet.exe download cache
                // I considered pre-computing the queryOptions/Filter the first time the connector is called, but they could be changed while we cache the object, and 
                // passing the same object into these feed methods makes similar methods easier
                options = new NuGetQueryOptions(options)
                {
                    Filter = filter
                };
            }

            // A second copy is made here, so the caller's object is never changed.
            if (followNextLinks)
            {
                options = new NuGetQueryOptions(options)
                {
                    FollowNextLinks = true
                };
            }

            return options;
        }
        /// <summary>
        /// Turns one connector pattern into an OData Id test; single quotes are doubled, as OData
        /// string literals require.
        /// </summary>
        private static string BuildFilterText(string connectorFilter)
        {
            //strategy: if there's actual text in the filter lookup directly by Id, otherwise (if it's an '*') then be a bit more flexible lookups
            var lower = connectorFilter.ToLower();
            // For example, "foo*bar" splits into tokens foo and bar; it has no leading or trailing
            // star, so it gives startswith 'foo' and endswith 'bar', and nothing is left over for
            // substringof.
            if (connectorFilter.Contains('*'))
            {
                List<string> parts = new List<string>();
                var tokens = lower.Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
                // First and last tokens are removed here once they are used as anchors, so the
                // middle tokens become substringof checks; "*core*" keeps core as its only
                // substring test.
                var remainingTokens = (IEnumerable<string>)tokens;
                if (!connectorFilter.StartsWith("*"))
                {
                    parts.Add(string.Format("startswith(tolower(Id),'{0}')", tokens[0].Replace("'", "''")));
                    remainingTokens = remainingTokens.Skip(1);
                }
                if (!connectorFilter.EndsWith("*"))
                {
                    parts.Add(string.Format("endswith(tolower(Id),'{0}')", tokens[tokens.Length - 1].Replace("'", "''")));
                    // Count runs after Skip, so both anchors are removed even when both ends are
                    // fixed.
                    remainingTokens = remainingTokens.Take(remainingTokens.Count() - 1);
                }
                foreach (var part in remainingTokens)
                    parts.Add(string.Format("substringof('{0}',tolower(Id))", part.Replace("'", "''")));
                
                return "(" + string.Join(" and ", parts) + ")";
            }
            else
            {
                // A pattern without a star matches only an exact Id, compared in lower case.
                return string.Format("(tolower(Id) eq '{0}')", lower.Replace("'", "''"));
            }
        }
        /// <summary>
        /// The caller's query is put in parentheses so an "or" inside it cannot bind looser than
        /// the appended "and".
        /// </summary>
        private string AppendConnectorFilter(string query)
        {
            if (string.IsNullOrEmpty(this.odataConnectorFilter))
                return query;

            if (string.IsNullOrWhiteSpace(query))
                return this.odataConnectorFilter;

            return "(" + query + ") and " + this.odataConnectorFilter;
        }
        /// <summary>
        /// Allow patterns are joined with "or" so a match on any of them is enough. Deny patterns
        /// are joined with "or" and wrapped in "ne true" to reject a match on any of them. When
        /// both lists give a filter, they are combined with "and".
        /// </summary>
        private void InitializeConnectorFilter(IReadOnlyCollection<string> allowFilters, IReadOnlyCollection<string> denyFilters)
        {
            string allowFilter = null;

            // this is just an optimization; allows an admin to create a connector to "*" with a number of excludes 
            if (!allowFilters.Contains("*") && allowFilters.Count > 0)
            {
                // Skipped for an empty list as well, since an empty "or" group would produce
                // invalid filter text.
                allowFilter = "(" + string.Join(" or ", allowFilters.Select(BuildFilterText)) + ")";
            }

            string denyFilter = null;
            if (!denyFilters.Contains("*")) // if it's "*" then the package will be fully-excluded and won't get instantiated
            {
                if (denyFilters.Count > 0)
                {
                    denyFilter = "((" + string.Join(" or ", denyFilters.Select(BuildFilterText)) + ") ne true)";
                }
            }
            else
            {
                this.excluded = true;
            }

            // When neither list gives a filter, the field stays null and queries go out
            // unfiltered.
            if (allowFilter != null && denyFilter == null)
                this.odataConnectorFilter = allowFilter;
            else if (allowFilter == null && denyFilter != null)
                this.odataConnectorFilter = denyFilter;
            else if (allowFilter != null && denyFilter != null)
                this.odataConnectorFilter = string.Format("({0} and {1})", allowFilter, denyFilter);
        }

        /// <summary>
        /// Rebuilds a remote package from its property list so local-only flags from the remote
        /// side don't carry over.
        /// </summary>
        private sealed class RemoteFeedPackage : AlreFenFeedPackageV2
        {
            public RemoteFeedPackage(NuGetPackageV2 package, int? connectorId)
                : base(GetRemoteProperties(package, connectorId))
            {
            }

            private static IEnumerable<NuGetPackagePropertyInfo> GetRemoteProperties(NuGetPackageV2 package, int? connectorId)
            {
                // The remote's own IsLocalPackage, IsCached and AlreFenConnectorId values are
                // dropped, matching names in any letter case.
                var props = package.GetAllProperties().Where(
                    p => !new[] { "IsLocalPackage", "IsCached", "AlreFenConnectorId" }.Contains(p.PropertyName, StringComparer.OrdinalIgnoreCase)
                );
                // A AlreFenConnectorId property is added only when a connector id exists; sources
                // built from a bare URL leave it out.
                if (connectorId != null)
                    props = props.Concat(new[] { new NuGetPackagePropertyInfo("AlreFenConnectorId", connectorId) });
                return props;
            }
        }
    }
}
