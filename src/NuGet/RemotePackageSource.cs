/*
 * Adapts a remote NuGetFeed to IPackageSource and narrows every request with an OData filter that
 * is built once at construction from the connector's comma-separated Id patterns and the allowed
 * license URLs. Each query or count method first checks the excluded flag, then ANDs the connector
 * filter into the caller's filter through UpdateFilter. It then calls the matching feed method and
 * wraps each returned package as a RemoteFeedPackage tagged with the connector id. Exceptions are
 * caught and come back as error results, or as zero for counts. Instances built from a bare URL
 * carry no filter and no connector id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Privobex.NuGet.Packages;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.NuGet
{
    /// <summary>
    /// Remote IPackageSource; wraps NuGetFeed.
    /// </summary>
    public sealed class RemotePackageSource : IPackageSource<AlreFenFeedPackage>, IDisposable
    {
        /// <summary>
        /// The wrapped remote feed; every query and count method delegates to it.
        /// </summary>
        private NuGetFeed feed;
        /// <summary>
        /// OData predicate that is ANDed onto every request; it stays null when the connector has
        /// no include, exclude or license rules.
        /// </summary>
        private string odataConnectorFilter;
        /// <summary>
        /// Set when the exclude list contains "*"; every method then returns an empty result or
        /// zero without contacting the feed.
        /// </summary>
        private bool excluded;
        /// <summary>
        /// Null for sources built from a bare URL, so those packages carry no AlreFenConnectorId.
        /// </summary>
        private int? connectorId;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemotePackageSource"/> class from the specified data object.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <param name="licenseUrls">The allowed license URLs.</param>
        public RemotePackageSource(FeedConnectors_Extended connector, IEnumerable<FeedLicenseUrls> licenseUrls)
        {
            // Timeout_Period is interpreted as seconds.
            this.feed = new NuGetFeed(connector.Connector_Url)
            {
                Timeout = TimeSpan.FromSeconds((double)connector.Timeout_Period)
            };

            if (!string.IsNullOrEmpty(connector.User_Name))
            {
                // Each byte is bitwise inverted before being decoded as UTF-8 for the credential;
                // a null array gives an empty password.
                var passwordBytes = connector.Password_Bytes ?? new byte[0];
                for (int i = 0; i < passwordBytes.Length; i++)
                    passwordBytes[i] = (byte)~passwordBytes[i];

                this.feed.Credentials = new NetworkCredential(connector.User_Name, Encoding.UTF8.GetString(passwordBytes));
            }

            // An empty or whitespace Filter_Csv leaves no patterns; entries are not trimmed here,
            // but InitializeConnectorFilter trims them.
            IEnumerable<string> connectorFilters = Enumerable.Empty<string>();
            if (!string.IsNullOrWhiteSpace(connector.Filter_Csv))
                connectorFilters = connector.Filter_Csv.Split(',');

            // Sets odataConnectorFilter and excluded, which every query method depends on.
            this.InitializeConnectorFilter(connectorFilters, licenseUrls);
            this.connectorId = connector.Connector_Id;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="RemotePackageSource"/> class from the specified connector.
        /// </summary>
        /// <param name="connector">The connector.</param>
        public RemotePackageSource(FeedConnectors_Extended connector)
            : this(connector, Enumerable.Empty<FeedLicenseUrls>())
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="RemotePackageSource"/> class using the specified base URL.
        /// </summary>
        /// <param name="baseUrl">The base URL.</param>
        public RemotePackageSource(string baseUrl)
        {
            if (string.IsNullOrEmpty(baseUrl))
                throw new ArgumentNullException("baseUrl");

            // Bare-URL sources get a fixed 30-second timeout. Because InitializeConnectorFilter is
            // never called for them, they have no filter and no exclusion.
            this.feed = new NuGetFeed(baseUrl) { Timeout = TimeSpan.FromSeconds(30) };
            // Only this constructor sets ConnectorName; connector-based instances leave it null.
            this.ConnectorName = baseUrl;
        }

        public string ConnectorName { get; private set; }
        private string BaseUrl
        {
            get { return this.feed.BaseUrl; }
        }

        /// <summary>
        /// Queries the package source and returns a promise.
        /// </summary>
        /// <param name="options"></param>
        /// <returns>
        /// Queryable, sortable, pageable list of results.
        /// </returns>
        public IPackageQueryResults<AlreFenFeedPackage> Query(PackageQueryOptions options)
        {
            // An excluded source short-circuits to the shared Empty result without calling the
            // feed.
            if (this.excluded)
                return CheckedQueryResults<AlreFenFeedPackage>.Empty;

            try
            {
                var newOptions = this.UpdateFilter(options);
                var results = this.feed.Query(newOptions);
                // Each package is rebuilt as a RemoteFeedPackage so that the connector id is
                // attached; TotalCount comes from the feed's result, not from the mapped sequence.
                return new CheckedQueryResults<AlreFenFeedPackage>(results.Select(p => (AlreFenFeedPackage)new RemoteFeedPackage(p, this.connectorId)), results.TotalCount);
            }
            catch (Exception ex)
            {
                // The exception is returned inside the result, so the caller can report it per
                // source instead of having it thrown.
                return new CheckedQueryResults<AlreFenFeedPackage>(ex);
            }
        }
        /// <summary>
        /// Queries the package source and returns a promise.
        /// </summary>
        /// <param name="options"></param>
        /// <param name="searchTerm">Search term to filter on.</param>
        /// <param name="targetFramework">Target framework of assemblies that are in the package to search for.</param>
        /// <param name="includePrerelease">Whether to include prerelease packages.</param>
        /// <returns>
        /// Queryable, sortable, pageable list of results.
        /// </returns>
        public IPackageQueryResults<AlreFenFeedPackage> Search(PackageQueryOptions options, string searchTerm, string targetFramework, bool includePrerelease)
        {
            if (this.excluded)
                return CheckedQueryResults<AlreFenFeedPackage>.Empty;

            try
            {
                var newOptions = this.UpdateFilter(options);
                var results = this.feed.Search(newOptions, searchTerm, targetFramework, includePrerelease);
                return new CheckedQueryResults<AlreFenFeedPackage>(results.Select(p => (AlreFenFeedPackage)new RemoteFeedPackage(p, this.connectorId)), results.TotalCount);
            }
            catch (Exception ex)
            {
                return new CheckedQueryResults<AlreFenFeedPackage>(ex);
            }
        }
        /// <summary>
        /// Queries the package source and returns a promise.
        /// </summary>
        /// <param name="options"></param>
        /// <param name="packageIds">Comma-delimited list of package IDs.</param>
        /// <param name="versions">Comma-delimited list of package versions.</param>
        /// <param name="targetFrameworks">Target frameworks of assemblies that are in the packages.</param>
        /// <param name="includePrerelease">Whether to include prerelease packages.</param>
        /// <param name="includeAllVersions">Whether to include all versions.</param>
        /// <returns>
        /// Queryable, sortable, pageable list of results.
        /// </returns>
        public IPackageQueryResults<AlreFenFeedPackage> GetUpdates(PackageQueryOptions options, string packageIds, string versions, string targetFrameworks, bool includePrerelease, bool includeAllVersions, string versionConstraints)
        {
            if (this.excluded)
                return CheckedQueryResults<AlreFenFeedPackage>.Empty;

            try
            {
                var newOptions = this.UpdateFilter(options);
                var results = this.feed.GetUpdates(newOptions, packageIds, versions, targetFrameworks, includePrerelease, includeAllVersions, versionConstraints);
                return new CheckedQueryResults<AlreFenFeedPackage>(results.Select(p => (AlreFenFeedPackage)new RemoteFeedPackage(p, this.connectorId)), results.TotalCount);
            }
            catch (Exception ex)
            {
                return new CheckedQueryResults<AlreFenFeedPackage>(ex);
            }
        }
        /// <summary>
        /// Queries the package source and returns a promise.
        /// </summary>
        /// <param name="options"></param>
        /// <param name="id">Identifier of the package to find.</param>
        /// <returns>
        /// Queryable, sortable, pageable list of results.
        /// </returns>
        public IPackageQueryResults<AlreFenFeedPackage> FindPackagesById(PackageQueryOptions options, string id)
        {
            if (this.excluded)
                return CheckedQueryResults<AlreFenFeedPackage>.Empty;

            try
            {
                // Only this lookup passes true, which makes UpdateFilter set FollowNextLinks on
                // the options sent to the feed.
                var newOptions = this.UpdateFilter(options, true);
                var results = this.feed.FindPackagesById(newOptions, id);
                return new CheckedQueryResults<AlreFenFeedPackage>(results.Select(p => (AlreFenFeedPackage)new RemoteFeedPackage(p, this.connectorId)), results.TotalCount);
            }
            catch (Exception ex)
            {
                return new CheckedQueryResults<AlreFenFeedPackage>(ex);
            }
        }

        public int QueryCount(PackageQueryOptions options)
        {
            if (this.excluded)
                return 0;

            try
            {
                var newOptions = this.UpdateFilter(options);
                return this.feed.QueryCount(newOptions);
            }
            catch
            {
                // Any exception, including a network failure, is reported as a count of zero; the
                // error itself is discarded.
                return 0;
            }
        }
        public int SearchCount(PackageQueryOptions options, string searchTerm, string targetFramework, bool includePrerelease)
        {
            if (this.excluded)
                return 0;

            try
            {
                var newOptions = this.UpdateFilter(options);
                return this.feed.SearchCount(newOptions, searchTerm, targetFramework, includePrerelease);
            }
            catch
            {
                return 0;
            }
        }
        public int GetUpdatesCount(PackageQueryOptions options, string packageIds, string versions, string targetFrameworks, bool includePrerelease, bool includeAllVersions, string versionConstraints)
        {
            if (this.excluded)
                return 0;

            try
            {
                var newOptions = this.UpdateFilter(options);
                return this.feed.GetUpdatesCount(newOptions, packageIds, versions, targetFrameworks, includePrerelease, includeAllVersions, versionConstraints);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Nothing to release; this explicit implementation only satisfies IDisposable, which
        /// IPackageSource requires.
        /// </summary>
        void IDisposable.Dispose()
        {
        }

        /// <summary>
        /// Returns the caller's options unchanged when the filter is untouched, Select is null and
        /// followNextLinks is false; otherwise it works on copies, so the caller's instance is
        /// never modified.
        /// </summary>
        private PackageQueryOptions UpdateFilter(PackageQueryOptions options, bool followNextLinks = false)
        {
            var filter = this.AppendConnectorFilter(options.Filter);

            // The string comparison is by value, so an unchanged filter skips the copy unless
            // Select is set.
            if (filter != options.Filter || options.Select != null)
            {
                options = new PackageQueryOptions(options)
                {
                    Filter = filter,
                };
            }

            if (followNextLinks)
            {
                options = new PackageQueryOptions(options)
                {
                    FollowNextLinks = true
                };
            }

            return options;
        }
        /// <summary>
        /// Turns one Id pattern into an OData predicate on the lowercased Id, doubling single
        /// quotes for OData string literals. A pattern without '*' is an exact match: "My.Pkg"
        /// becomes "(tolower(Id) eq 'my.pkg')".
        /// </summary>
        private static string BuildFilterText(string connectorFilter)
        {
            var connectorFilterLower = connectorFilter.ToLower();
            if (!connectorFilter.Contains('*'))
            {
                return string.Format("(tolower(Id) eq '{0}')", connectorFilterLower.Replace("'", "''"));
            }
            else
            {
                var parts = new List<string>();
                // Empty pieces are dropped, so "*core*" splits to ["core"] and leading or trailing
                // stars produce no empty strings.
                var strings = connectorFilterLower.Split(new[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
                IEnumerable<string> middleStrings = strings;

                // A pattern without a leading '*' anchors its first piece with startswith and
                // removes that piece from the middle set; the check below does the same for the
                // last piece with endswith.
                if (!connectorFilter.StartsWith("*"))
                {
                    parts.Add(string.Format("startswith(tolower(Id),'{0}')", strings[0].Replace("'", "''")));
                    middleStrings = middleStrings.Skip(1);
                }
                if (!connectorFilter.EndsWith("*"))
                {
                    parts.Add(string.Format("endswith(tolower(Id),'{0}')", strings[strings.Length - 1].Replace("'", "''")));
                    middleStrings = middleStrings.Take(middleStrings.Count() - 1);
                }

                // Any remaining pieces only need to appear somewhere in the Id. For example,
                // "a*b*c" becomes "(startswith(tolower(Id),'a') and endswith(tolower(Id),'c') and
                // substringof('b',tolower(Id)))".
                foreach (string m in middleStrings)
                    parts.Add(string.Format("substringof('{0}',tolower(Id))", m.Replace("'", "''")));

                return "(" + string.Join(" and ", parts) + ")";
            }
        }
        /// <summary>
        /// Returns the caller's filter unchanged when there is no connector filter, and the
        /// connector filter alone when the caller's filter is blank. The caller's filter is
        /// parenthesized so that an "or" inside it cannot span the conjunction: "A or B" with
        /// connector filter C becomes "(A or B) and C".
        /// </summary>
        private string AppendConnectorFilter(string query)
        {
            if (string.IsNullOrEmpty(this.odataConnectorFilter))
                return query;
            if (string.IsNullOrWhiteSpace(query))
                return this.odataConnectorFilter;

            return string.Format("({0}) and {1}", query, this.odataConnectorFilter);
        }
        private void InitializeConnectorFilter(IEnumerable<string> connectorFilters, IEnumerable<FeedLicenseUrls> licenseUrls)
        {
            // Entries that do not start with "!" are includes; trimming happens only after the "!"
            // check.
            var includes = connectorFilters.Where(c => !string.IsNullOrWhiteSpace(c) && !c.StartsWith("!")).Select(c => c.Trim()).ToList();

            string includeFilter = null;
            // A bare "*" include, or no includes at all, means no Id restriction; otherwise the
            // patterns are ORed together.
            if (!includes.Contains("*") && includes.Count > 0)
            {
                var builtFilters = includes.Select(BuildFilterText);
                includeFilter = "(" + string.Join(" or ", builtFilters) + ")";
            }

            // Entries starting with "!" are excludes, with the "!" and surrounding spaces removed;
            // a lone "!" leaves an empty pattern and is dropped.
            var excludes = connectorFilters.Where(c => !string.IsNullOrWhiteSpace(c) && c.StartsWith("!")).Select(c => new { Original = c, Filter = c.Substring(1).Trim() }).Where(a => !string.IsNullOrEmpty(a.Filter)).Select(a => a.Filter).ToList();
            string excludeFilter = null;
            if (!excludes.Contains("*"))
            {
                if (excludes.Count > 0)
                {
                    var builtFilters = excludes.Select(BuildFilterText);
                    // The "ne true" wrapper keeps only packages that match none of the exclude
                    // patterns.
                    excludeFilter = "((" + string.Join(" or ", builtFilters) + ") ne true)";
                }
            }
            else
            {
                // "!*" excludes everything, so no exclude predicate is built; the flag alone makes
                // every method skip the feed.
                this.excluded = true;
            }

            string licenseUrlFilter = null;
            if (licenseUrls.Any())
            {
                var list = licenseUrls.Select(u => u.LicenseUrl_Text.ToLowerInvariant().Replace("'", "''"));
                // The allowed URLs are lowercased, quote-escaped and joined with "::". substringof
                // then keeps a package only when its lowercased LicenseUrl appears inside that
                // joined string.
                licenseUrlFilter = string.Format("substringof(tolower(LicenseUrl),'{0}')", string.Join("::", list));
            }

            // For example, "Foo*,!Foo.Tests" gives the include "((startswith(tolower(Id),'foo')))"
            // and the exclude "(((tolower(Id) eq 'foo.tests')) ne true)"; the two are combined as
            // "(include and exclude)".
            if (includeFilter != null && excludeFilter == null)
                this.odataConnectorFilter = includeFilter;
            else if (includeFilter == null && excludeFilter != null)
                this.odataConnectorFilter = excludeFilter;
            else if (includeFilter != null && excludeFilter != null)
                this.odataConnectorFilter = string.Format("({0} and {1})", includeFilter, excludeFilter);

            // The license predicate is ANDed on last so that it applies together with the Id
            // rules, or stands alone when there are none.
            if (!string.IsNullOrEmpty(licenseUrlFilter) && !string.IsNullOrEmpty(this.odataConnectorFilter))
                this.odataConnectorFilter = string.Format("({0} and {1})", this.odataConnectorFilter, licenseUrlFilter);
            else if (!string.IsNullOrEmpty(licenseUrlFilter))
                this.odataConnectorFilter = licenseUrlFilter;
        }

        private sealed class RemoteFeedPackage : AlreFenFeedPackage
        {
            /// <summary>
            /// These names are removed from remote properties: the first two so those flags never
            /// come from the feed, and the last so that only the value added in GetRemoteProperties
            /// is present.
            /// </summary>
            private static readonly HashSet<string> IgnoredProperties = new HashSet<string>(StringComparer.Ordinal)
            {
                "IsLocalPackage",
                "IsCached",
                "AlreFenConnectorId"
            };
            public RemoteFeedPackage(NuGetPackage package, int? connectorId)
                : base(GetRemoteProperties(package, connectorId))
            {
            }

            private static IEnumerable<NuGetPackagePropertyInfo> GetRemoteProperties(NuGetPackage package, int? connectorId)
            {
                var props = package.GetAllProperties().Where(p => !IgnoredProperties.Contains(p.PropertyName));
                if (connectorId != null)
                    props = props.Concat(new[] { new NuGetPackagePropertyInfo("AlreFenConnectorId", connectorId) });

                return props;
            }
        }
    }
}
