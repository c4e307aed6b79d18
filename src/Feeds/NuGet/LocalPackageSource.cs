/*
 * Answers NuGet V2 feed requests (OData queries, searches, update checks and lookups by id) from
 * packages stored in the database for one feed. Each public method first picks a set of rows:
 * every version, the latest versions, the latest stable versions or a single id and version. The
 * feed's UseLegacyVersioning flag chooses between the legacy and V2 procedures for every read.
 * Each row is wrapped in a LocalPackage that merges the stored nuspec with values from the
 * database. The methods then filter, order, count and page in memory and wrap the result in
 * CheckedQueryResults. Only the feed reference is kept between calls, and each read opens its own
 * Context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.IO;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.DB;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds.NuGet.OData;
using Privobex.AlreFen.WebApplication;
using Privobex.Data;
using Privobex.Extensibility.PackageFilters;
using Privobex.Feeds;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.AlreFen.Feeds.NuGet
{
    /// <summary>
    /// Reads V2 NuGet packages directly from the database.
    /// </summary>
    public sealed class LocalPackageSource : IPackageSource
    {
        /// <summary>
        /// Separator for the parallel id, version and constraint lists in GetUpdatesAsync and for
        /// the stored target framework text in ParseFrameworks; one static array serves every Split
        /// call.
        /// </summary>
        private static readonly char[] PipeArray = new char[] { '|' };
        /// <summary>
        /// Finds name:value tokens in a search term. Both groups are greedy runs of non-space
        /// characters, so "a:b:c" gives name "a:b" and value "c". A search such as "PackageID:Foo
        /// Tags:json" gives two matches. ExplicitCapture keeps only the two numbered groups that
        /// SearchTerm reads.
        /// </summary>
        private static readonly LazyRegex SearchTermRegex = new LazyRegex(@"(?<1>\S+):(?<2>\S+)", RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

        /// <summary>
        /// Supplies FeedId, FeedName, UseLegacyVersioning and the package filter that
        /// ApplyPackageFilter runs.
        /// </summary>
        private readonly NuGetFeed feed;

        public LocalPackageSource(NuGetFeed feed)
        {
            this.feed = feed;
        }

        /// <summary>
        /// Nothing is cached. Each enumeration goes back to the database through
        /// EnumerateAllPackages and gets every row, with no delisted or package filtering.
        /// </summary>
        public IEnumerable<AlreFenFeedPackage> AllPackages => this.Packages;
        public string FeedName => this.feed.FeedName;
        public int FeedId => this.feed.FeedId;
        /// <summary>
        /// A new query runs on each read of this property, so two enumerations mean two database
        /// calls.
        /// </summary>
        private IEnumerable<LocalPackage> Packages => this.EnumerateAllPackages();

        /// <summary>
        /// Finishes synchronously and returns a completed task. The order is: pick rows and run the
        /// OData filter and the package filter, then sort, then count, then skip and take. Counting
        /// before paging gives the full total: 50 matches with Skip 10 and Top 20 return 20
        /// packages and a count of 50.
        /// </summary>
        public Task<IPackageQueryResults<AlreFenFeedPackage>> QueryAsync(NuGetQueryOptions options)
        {
            IEnumerable<LocalPackage> packages = this.RefineQueryAndApplyFilter(options);

            if (!string.IsNullOrEmpty(options.OrderBy))
            {
                // since OData doesn't support sub-selects in the $orderby argument,
                // we do this in-memory
                packages = OrderByParser.ApplyODataOrderBy(packages, options.OrderBy);
            }

            // Set only for AllPages. It stays 0 otherwise and is read only when AllPages is set.
            int totalCount = options.InlineCount == InlineCountMode.AllPages ? packages.Count() : 0;
            if (options.Skip != null)
                packages = packages.Skip(options.Skip.Value);

            if (options.Top != null)
                packages = packages.Take(options.Top.Value);

            // With CountOnly but without AllPages, the count comes from the paged sequence. Fifty
            // matches with Top 5 give a count of 5, not 50.
            if (options.InlineCount == InlineCountMode.AllPages || options.CountOnly)
                return Task.FromResult<IPackageQueryResults<AlreFenFeedPackage>>(new CheckedQueryResults<AlreFenFeedPackage>(packages, options.InlineCount == InlineCountMode.AllPages ? totalCount : packages.Count()));

            return Task.FromResult<IPackageQueryResults<AlreFenFeedPackage>>(new CheckedQueryResults<AlreFenFeedPackage>(packages));
        }
        /// <summary>
        /// Same pipeline as QueryAsync. The prerelease and search term checks run after the OData
        /// filter and the package filter that RefineQueryAndApplyFilter has already applied.
        /// </summary>
        public Task<IPackageQueryResults<AlreFenFeedPackage>> SearchAsync(NuGetQueryOptions options, string searchTerm, string targetFramework, bool includePrerelease)
        {
            IEnumerable<LocalPackage> packages = this.RefineQueryAndApplyFilter(options);
            
            if (!includePrerelease)
                packages = packages.Where(p => !p.IsPrerelease);

            // SearchTerm runs once per package, and the term's regex is matched again for each
            // package.
            packages = packages.Where(p => SearchTerm(p, searchTerm));

            if (!string.IsNullOrEmpty(options.OrderBy))
            {
                // since OData doesn't support sub-selects in the $orderby argument,
                // we do this in-memory
                packages = OrderByParser.ApplyODataOrderBy(packages, options.OrderBy);
            }

            int totalCount = options.InlineCount == InlineCountMode.AllPages ? packages.Count() : 0;
            if (options.Skip != null)
                packages = packages.Skip(options.Skip.Value);

            if (options.Top != null)
                packages = packages.Take(options.Top.Value);

            if (options.InlineCount == InlineCountMode.AllPages || options.CountOnly)
                return Task.FromResult<IPackageQueryResults<AlreFenFeedPackage>>(new CheckedQueryResults<AlreFenFeedPackage>(packages, options.InlineCount == InlineCountMode.AllPages ? totalCount : packages.Count()));

            return Task.FromResult<IPackageQueryResults<AlreFenFeedPackage>>(new CheckedQueryResults<AlreFenFeedPackage>(packages));
        }
        /// <summary>
        /// packageIds, versions and versionConstraints are parallel pipe-delimited lists, so
        /// position n in each describes one package. For example, ids "A|B" with versions "1.0|2.0"
        /// ask for updates to A above 1.0 and to B above 2.0.
        /// </summary>
        public Task<IPackageQueryResults<AlreFenFeedPackage>> GetUpdatesAsync(NuGetQueryOptions options, string packageIds, string versions, string targetFrameworks, bool includePrerelease, bool includeAllVersions, string versionConstraints)
        {
            // A blank id or version list gives an empty result, not an exception.
            if (string.IsNullOrWhiteSpace(packageIds) || string.IsNullOrWhiteSpace(versions))
                return Task.FromResult<IPackageQueryResults<AlreFenFeedPackage>>(CheckedQueryResults<AlreFenFeedPackage>.Empty);

            var packageVersions = packageIds.Split(PipeArray);
            var packageVersionList = versions.Split(PipeArray);
            var versionConstraintList = !string.IsNullOrWhiteSpace(versionConstraints)
                ? versionConstraints.Split(PipeArray)
                : null;

            // The constraint list is checked only when one was given. Ids "A|B" with versions
            // "1.0" give lengths 2 and 1 and throw.
            if ((packageVersions.Length != packageVersionList.Length) || ((versionConstraintList != null) && (packageVersions.Length != versionConstraintList.Length)))
                throw new ArgumentException("Argument length mismatch.");

            // Lazy: the versions and ranges are parsed when the GroupJoin below is enumerated by
            // ToList, not at this line.
            var requested = packageVersions.Select((i, n) => new {
                Id = i,
                Version = NuGetVersion.Parse(packageVersionList[n], this.feed.UseLegacyVersioning),
                Constraint = versionConstraintList != null ? new NuGetDependencyVersionRange(versionConstraintList[n]) : null
            });

            // With includeAllVersions, every version in the feed is a candidate. Otherwise the
            // whole pipe-delimited id string goes to the database, and includePrerelease chooses
            // between the latest and latest-stable procedures.
            var available = includeAllVersions ? this.Packages : this.EnumerateLatestVersions(packageIds, includePrerelease);

            // This setting matters for the all-versions source. The From overloads that build
            // latest and latest-stable rows always set Listed to true.
            if (AlreFenConfig.Feeds.ExcludeAllDelistedNuGetPackages)
                available = available.Where(p => p.Listed);

            // Matches ids without regard to case and keeps each candidate that is newer than the
            // requested version and inside its range, if one was given. Request A 1.0 against A
            // 1.0, 1.2 and 2.0, with a range that holds 1.2 but not 2.0, keeps only 1.2. ToList
            // runs the database query once, before the later filters enumerate the result.
            var packages = requested
                .GroupJoin(
                    available,
                    i => i.Id,
                    p => p.Id,
                    (i, matches) => matches.Where(p => p.Version > i.Version && (i.Constraint == null || i.Constraint.ContainsVersion(p.Version))),
                    StringComparer.OrdinalIgnoreCase
                )
                .SelectMany(p => p)
                .ToList()
                .AsEnumerable();

            // Prerelease candidates are removed here even when includeAllVersions brought them in.
            if (!includePrerelease)
                packages = packages.Where(p => !p.IsPrerelease);

            // For example, if A 1.2 and A 1.5 both pass the join, only A 1.5 is returned.
            if (!includeAllVersions)
            {
                // only matching ids (but not versions) are selected above, so
                // return just the highest version of each package id
                packages = packages.GroupBy(p => p.Id, StringComparer.OrdinalIgnoreCase)
                    .Select(g => g.OrderByDescending(p => p.Version).First());
            }

            // The OData filter runs on the updates already chosen. It narrows what is returned but
            // does not change which version was found highest.
            if (!string.IsNullOrEmpty(options.Filter))
                packages = FilterParser.ApplyODataFilter(packages, options.Filter, this.feed.UseLegacyVersioning);

            if (!string.IsNullOrEmpty(options.OrderBy))
                packages = OrderByParser.ApplyODataOrderBy(packages, options.OrderBy);

            int totalCount = options.InlineCount == InlineCountMode.AllPages ? packages.Count() : 0;
            if (options.Skip != null)
                packages = packages.Skip(options.Skip.Value);

            if (options.Top != null)
                packages = packages.Take(options.Top.Value);

            if (options.InlineCount == InlineCountMode.AllPages || options.CountOnly)
                return Task.FromResult<IPackageQueryResults<AlreFenFeedPackage>>(new CheckedQueryResults<AlreFenFeedPackage>(packages, options.InlineCount == InlineCountMode.AllPages ? totalCount : packages.Count()));

            return Task.FromResult<IPackageQueryResults<AlreFenFeedPackage>>(new CheckedQueryResults<AlreFenFeedPackage>(packages));
        }
        /// <summary>
        /// The only method here that awaits. It reads every version of one id, then drops delisted
        /// rows if the setting is on, then filters, sorts, counts and pages as the other methods
        /// do.
        /// </summary>
        public async Task<IPackageQueryResults<AlreFenFeedPackage>> FindPackagesByIdAsync(NuGetQueryOptions options, string id)
        {
            IEnumerable<LocalPackage> packages;
            // The legacy and V2 procedures return different row types, and LocalPackage.From has
            // an overload for each.
            if (this.feed.UseLegacyVersioning)
                packages = (await new Context(false).NuGetPackages_GetPackagesAsync(this.FeedId, id).ConfigureAwait(false)).Select(LocalPackage.From);
            else
                packages = (await new Context(false).NuGetPackagesV2_GetPackagesAsync(this.FeedId, id).ConfigureAwait(false)).Select(LocalPackage.From);


            if (AlreFenConfig.Feeds.ExcludeAllDelistedNuGetPackages)
                packages = packages.Where(p => p.Listed);

            if (!string.IsNullOrEmpty(options.Filter))
                packages = FilterParser.ApplyODataFilter(packages, options.Filter, this.feed.UseLegacyVersioning);

            if (!string.IsNullOrEmpty(options.OrderBy))
                packages = OrderByParser.ApplyODataOrderBy(packages, options.OrderBy);

            // Taken after filtering and sorting but before Skip and Top, so AllPages reports every
            // match for the id.
            int totalCount = options.InlineCount == InlineCountMode.AllPages ? packages.Count() : 0;
            if (options.Skip != null)
                packages = packages.Skip(options.Skip.Value);

            if (options.Top != null)
                packages = packages.Take(options.Top.Value);

            // With CountOnly alone the count is of the paged sequence, as in QueryAsync.
            if (options.InlineCount == InlineCountMode.AllPages || options.CountOnly)
                return new CheckedQueryResults<AlreFenFeedPackage>(packages, options.InlineCount == InlineCountMode.AllPages ? totalCount : packages.Count());

            return new CheckedQueryResults<AlreFenFeedPackage>(packages);
        }
        /// <summary>
        /// The source holds no resources of its own, because each query creates its own Context.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Picks the smallest row set the request allows. A request that names an id and version
        /// reads only that row. Otherwise the compiled filter's hint chooses latest stable, latest
        /// or all rows. Only the all-rows branch drops delisted packages here; rows from the latest
        /// sets are always marked Listed by their From overloads. The compiled filter delegate then
        /// runs, then the feed's package filter, and ToList materializes the list so callers can
        /// count and page it without querying again.
        /// </summary>
        private IEnumerable<LocalPackage> RefineQueryAndApplyFilter(NuGetQueryOptions options)
        {
            IEnumerable<LocalPackage> packages = null;
            
            // When this gives an id and version, only that row is read; otherwise packages stays
            // null and the hint below chooses the source.
            var idVersion = options.TryGetIdVersion();

            if (idVersion != null)
                packages = this.GetPackageVersion(idVersion.Item1, idVersion.Item2);

            // Compiled even after a single-row lookup, because its delegate still has to accept
            // that row. On other paths its Hint also chooses the source.
            var compiledFilter = FilterParser.Compile(options.Filter, this.feed.UseLegacyVersioning);

            if (packages == null)
            {
                // The hint gives the scope of the filter. Latest stable reads no prerelease rows,
                // latest reads the newest row of each id, and any other hint reads every row.
                switch (compiledFilter.Hint)
                {
                    case FilterHint.LatestStableVersion:
                        packages = this.EnumerateLatestVersions(null, false);
                        break;

                    case FilterHint.LatestVersion:
                        packages = this.EnumerateLatestVersions(null, true);
                        break;

                    default:
                        packages = this.EnumerateAllPackages();

                        if (AlreFenConfig.Feeds.ExcludeAllDelistedNuGetPackages)
                            packages = packages.Where(p => p.Listed);

                        break;
                }
            }

            // Cast restores the LocalPackage element type that ApplyPackageFilter expects after
            // the filter delegate runs.
            return this.ApplyPackageFilter(
                packages.Where(compiledFilter.Delegate).Cast<LocalPackage>()
            ).ToList();
        }
        /// <summary>
        /// Has two modes. If the term holds any name:value token, every token must pass, and plain
        /// words beside the tokens are ignored, so "PackageID:Foo bar" tests only the id. If there
        /// is no token, the whole term is searched as one case-insensitive substring of the id,
        /// title or tags.
        /// </summary>
        private static bool SearchTerm(NuGetPackage p, string searchTerm)
        {
            var m = LocalPackageSource.SearchTermRegex.Matches(searchTerm).Cast<Match>();
            if (m.Any())
            {
                foreach (var find in m)
                {
                    var propertyName = find.Groups[1].Value;
                    // Quotes are trimmed from both ends, so PackageID:"Foo" compares with Foo. A
                    // quoted value cannot contain a space, because the regex value stops at
                    // whitespace.
                    var value = find.Groups[2].Value.Trim('"');
                    // Looked up for every token but read only in the generic branch below.
                    var actualValue = p.GetPropertyValueOrDefault<string>(propertyName);

                    // PackageID requires full equality, ignoring case. PackageID:Foo matches "foo"
                    // but not "Foo.Bar".
                    if (string.Equals(propertyName, "PackageID", StringComparison.OrdinalIgnoreCase))
                    {
                        if (p.Id.Equals(value, StringComparison.OrdinalIgnoreCase))
                            continue;
                        else 
                            return false;
                    }

                    else if (string.Equals(propertyName, "Version", StringComparison.OrdinalIgnoreCase))
                    {
                        // Regex.Escape turns "*" into "\*", and that is then widened to ".*". All
                        // other characters stay literal. For example, "1.*" becomes the pattern
                        // "^1\..*$". The pattern is anchored, so it must match the whole version
                        // string.
                        if (Regex.IsMatch(p.Version.ToString(), "^" + Regex.Escape(value).Replace("\\*", ".*") + "$"))
                            continue;
                        else
                            return false;
                    }

                    else
                    {
                        // Other property names test whether the value contains the text, ignoring
                        // case. A property with no value passes the token instead of failing it,
                        // so Authors:smith keeps a package that has no Authors set.
                        if (actualValue != null && actualValue.IndexOf(value, StringComparison.OrdinalIgnoreCase) < 0)
                            return false;
                    }
                }
                // Reached only when no token returned false.
                return true;
            }

            // The term is used whole, spaces included, so "json parser" requires that exact run of
            // text.
            if (p.Id.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            if (p.Title != null && p.Title.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            if (p.Tags != null && p.Tags.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            return false;
        }

        /// <summary>
        /// Calls the same procedures as FindPackagesByIdAsync, with null where that method passes
        /// an id.
        /// </summary>
        private IEnumerable<LocalPackage> EnumerateAllPackages()
        {
            if (this.feed.UseLegacyVersioning)
                return from p in new Context(false).NuGetPackages_GetPackages(this.FeedId, null)
                       select LocalPackage.From(p);
            else
                return from p in new Context(false).NuGetPackagesV2_GetPackages(this.FeedId, null)
                       select LocalPackage.From(p);
        }
        /// <summary>
        /// Four procedures, chosen by versioning mode and includePrerelease. packageIds is the
        /// pipe-delimited list from GetUpdatesAsync or null from RefineQueryAndApplyFilter.
        /// </summary>
        private IEnumerable<LocalPackage> EnumerateLatestVersions(string packageIds, bool includePrerelease)
        {
            if (this.feed.UseLegacyVersioning)
            {
                if (includePrerelease)
                    return from p in new Context(false).NuGetPackages_GetLatest(this.FeedId, AH.NullIf(packageIds, string.Empty))
                           select LocalPackage.From(p);
                else
                    return from p in new Context(false).NuGetPackages_GetLatestStable(this.FeedId, AH.NullIf(packageIds, string.Empty))
                           select LocalPackage.From(p);
            }
            else
            {
                if (includePrerelease)
                    return from p in new Context(false).NuGetPackagesV2_GetLatest(this.FeedId, AH.NullIf(packageIds, string.Empty))
                           select LocalPackage.From(p);
                else
                    return from p in new Context(false).NuGetPackagesV2_GetLatestStable(this.FeedId, AH.NullIf(packageIds, string.Empty))
                           select LocalPackage.From(p);
            }
        }
        /// <summary>
        /// Returns zero or one package. A null from TryParse falls through the null-conditional to
        /// the raw text, so an unreadable version is still searched as written. A readable one is
        /// searched in the form its ToString gives.
        /// </summary>
        private IEnumerable<LocalPackage> GetPackageVersion(string packageId, string packageVersion)
        {
            string normalizedVersion = NuGetVersion.TryParse(packageVersion, this.feed.UseLegacyVersioning)?.ToString() ?? packageVersion;
            if (this.feed.UseLegacyVersioning)
            {
                // The legacy call returns a result that holds the NuGetPackages_Extended rows, and
                // FirstOrDefault takes the first of them.
                var package = DB.NuGetPackages_GetPackage(this.FeedId, packageId, normalizedVersion).NuGetPackages_Extended.FirstOrDefault();
                if (package == null)
                    return Enumerable.Empty<LocalPackage>();
                return new[] { LocalPackage.From(package) };
            }
            else
            {
                var package = DB.NuGetPackagesV2_GetPackage(this.FeedId, packageId, normalizedVersion).FirstOrDefault();
                if (package == null)
                    return Enumerable.Empty<LocalPackage>();
                return new[] { LocalPackage.From(package) };
            }
        }
        /// <summary>
        /// Reads the feed's filter rows in the order the database returns them and turns each
        /// stored configuration XML into a PackageFilter. The context is disposed before the array
        /// is returned.
        /// </summary>
        private PackageFilter[] GetPackageFilters()
        {
            using (var context = new Context())
            {
                List<PackageFilter> packageFilters = new List<PackageFilter>();
                foreach (var filter in context.FeedPackageFilters_GetPackageFilters(this.FeedId))
                {
                    packageFilters.Add((PackageFilter)Persistence.DeserializeFromPersistedObjectXml(filter.PackageFilter_Configuration));
                }
                return packageFilters.ToArray();
            }
        }
        /// <summary>
        /// Filtering is left to the feed, which owns the filter configuration.
        /// </summary>
        private IEnumerable<LocalPackage> ApplyPackageFilter(IEnumerable<LocalPackage> packages)
        {
            return this.feed.ApplyPackageFilter(packages);
        }

        /// <summary>
        /// A package built from one database row: the stored nuspec's properties, overlaid with
        /// feed values from the row, plus target frameworks and a SHA1 hash kept outside the
        /// property set. There are six From overloads, one per row type. The three legacy row types
        /// pass true when reading the nuspec, and the three V2 types pass false.
        /// </summary>
        private sealed class LocalPackage : AlreFenFeedPackage, IExtendedPackageIdentifier
        {
            /// <summary>
            /// Shared by every package whose framework text is blank, so it must never be modified.
            /// </summary>
            private static readonly List<FrameworkIdentifier> EmptyFrameworks = new List<FrameworkIdentifier>(0);

            public LocalPackage(IEnumerable<NuGetPackagePropertyInfo> properties, List<FrameworkIdentifier> targetFrameworks, byte[] sha1Hash)
                : base(properties)
            {
                this.TargetFrameworks = targetFrameworks;
                this.SHA1Hash = sha1Hash;
            }

            public List<FrameworkIdentifier> TargetFrameworks { get; }
            internal override byte[] SHA1Hash { get; }

            /// <summary>
            /// Values from the row overwrite nuspec properties of the same name, because the
            /// dictionary ignores case. In this latest set, IsAbsoluteLatestVersion is always true,
            /// and IsLatestVersion is the inverse of the prerelease flag: a prerelease row gets
            /// IsLatestVersion false and IsAbsoluteLatestVersion true.
            /// </summary>
            public static LocalPackage From(NuGetPackages_Latest package)
            {
                var nuspec = NuGetPackage.ReadFromNuspecFile(new MemoryStream(package.NuspecFile_Bytes), true);

                // ToDictionary throws if the nuspec yields two property names that differ only in
                // case.
                var properties = nuspec.GetAllProperties().ToDictionary(p => p.PropertyName, StringComparer.OrdinalIgnoreCase);

                properties["IsLocalPackage"] = new NuGetPackagePropertyInfo("IsLocalPackage", true);
                // The ticks are copied unchanged and labelled UTC, so no time zone conversion
                // happens.
                properties["LastUpdated"] = new NuGetPackagePropertyInfo("LastUpdated", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                properties["Created"] = new NuGetPackagePropertyInfo("Created", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                properties["Published"] = new NuGetPackagePropertyInfo("Published", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                properties["PackageSize"] = new NuGetPackagePropertyInfo("PackageSize", package.Package_Size);
                // Legacy rows keep the hash in PackageHash_Bytes and V2 rows in
                // PackageHash_SHA512_Bytes; both are sent as Base64 with the algorithm named
                // below.
                properties["PackageHash"] = new NuGetPackagePropertyInfo("PackageHash", Convert.ToBase64String(package.PackageHash_Bytes));
                properties["IsLatestVersion"] = new NuGetPackagePropertyInfo("IsLatestVersion", !(bool)package.Prerelease_Indicator.Value);
                properties["IsAbsoluteLatestVersion"] = new NuGetPackagePropertyInfo("IsAbsoluteLatestVersion", true);
                properties["IsAlreFenHosted"] = new NuGetPackagePropertyInfo("IsAlreFenHosted", true);
                properties["IsPrerelease"] = new NuGetPackagePropertyInfo("IsPrerelease", (bool)package.Prerelease_Indicator.Value);
                properties["IsCached"] = new NuGetPackagePropertyInfo("IsCached", (bool)package.Cached_Indicator);
                properties["NormalizedVersion"] = new NuGetPackagePropertyInfo("NormalizedVersion", nuspec.Version.ToString());
                properties["Listed"] = new NuGetPackagePropertyInfo("Listed", true);
                properties["PackageHashAlgorithm"] = new NuGetPackagePropertyInfo("PackageHashAlgorithm", "SHA512");
                // Set only when the row has an indicator; otherwise any nuspec value for this
                // property is kept.
                if (package.Symbols_Indicator != null)
                    properties["HasSymbols"] = new NuGetPackagePropertyInfo("HasSymbols", package.Symbols_Indicator == YNIndicator.Yes);
                if (package.Source_Indicator != null)
                    properties["HasSource"] = new NuGetPackagePropertyInfo("HasSource", package.Source_Indicator == YNIndicator.Yes);
                // A download count already present in the nuspec wins, and the database value
                // fills in only when it is missing.
                if (nuspec.GetPropertyValueOrDefault<int?>("DownloadCount") == null)
                    properties["DownloadCount"] = new NuGetPackagePropertyInfo("DownloadCount", package.Total_Download_Count);
                if (nuspec.GetPropertyValueOrDefault<int?>("VersionDownloadCount") == null)
                    properties["VersionDownloadCount"] = new NuGetPackagePropertyInfo("VersionDownloadCount", package.Version_Download_Count);

                return new LocalPackage(properties.Values, ParseFrameworks(package.TargetFrameworks_Text), package.PackageHash_SHA1_Bytes);
            }
            /// <summary>
            /// Rows from the latest stable set are never prerelease and are always the latest
            /// stable version. Only IsAbsoluteLatestVersion comes from the row.
            /// </summary>
            public static LocalPackage From(NuGetPackages_LatestStable package)
            {
                var nuspec = NuGetPackage.ReadFromNuspecFile(new MemoryStream(package.NuspecFile_Bytes), true);

                var properties = nuspec.GetAllProperties().ToDictionary(p => p.PropertyName, StringComparer.OrdinalIgnoreCase);

                properties["IsLocalPackage"] = new NuGetPackagePropertyInfo("IsLocalPackage", true);
                properties["LastUpdated"] = new NuGetPackagePropertyInfo("LastUpdated", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                properties["Created"] = new NuGetPackagePropertyInfo("Created", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                properties["Published"] = new NuGetPackagePropertyInfo("Published", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                properties["PackageSize"] = new NuGetPackagePropertyInfo("PackageSize", package.Package_Size);
                properties["PackageHash"] = new NuGetPackagePropertyInfo("PackageHash", Convert.ToBase64String(package.PackageHash_Bytes));
                properties["IsLatestVersion"] = new NuGetPackagePropertyInfo("IsLatestVersion", true);
                properties["IsAbsoluteLatestVersion"] = new NuGetPackagePropertyInfo("IsAbsoluteLatestVersion", (bool)package.LatestAbsoluteVersion_Indicator);
                properties["IsAlreFenHosted"] = new NuGetPackagePropertyInfo("IsAlreFenHosted", true);
                properties["IsPrerelease"] = new NuGetPackagePropertyInfo("IsPrerelease", false);
                properties["IsCached"] = new NuGetPackagePropertyInfo("IsCached", (bool)package.Cached_Indicator);
                properties["NormalizedVersion"] = new NuGetPackagePropertyInfo("NormalizedVersion", nuspec.Version.ToString());
                properties["Listed"] = new NuGetPackagePropertyInfo("Listed", true);
                properties["PackageHashAlgorithm"] = new NuGetPackagePropertyInfo("PackageHashAlgorithm", "SHA512");
                if (package.Symbols_Indicator != null)
                    properties["HasSymbols"] = new NuGetPackagePropertyInfo("HasSymbols", package.Symbols_Indicator == YNIndicator.Yes);
                if (package.Source_Indicator != null)
                    properties["HasSource"] = new NuGetPackagePropertyInfo("HasSource", package.Source_Indicator == YNIndicator.Yes);
                if (nuspec.GetPropertyValueOrDefault<int?>("DownloadCount") == null)
                    properties["DownloadCount"] = new NuGetPackagePropertyInfo("DownloadCount", package.Total_Download_Count);
                if (nuspec.GetPropertyValueOrDefault<int?>("VersionDownloadCount") == null)
                    properties["VersionDownloadCount"] = new NuGetPackagePropertyInfo("VersionDownloadCount", package.Version_Download_Count);

                return new LocalPackage(properties.Values, ParseFrameworks(package.TargetFrameworks_Text), package.PackageHash_SHA1_Bytes);
            }
            /// <summary>
            /// Extended rows can be any version, so the latest flags and Listed come from the row.
            /// This is why the delisted setting filters results built from these rows.
            /// </summary>
            public static LocalPackage From(NuGetPackages_Extended package)
            {
                var nuspec = NuGetPackage.ReadFromNuspecFile(new MemoryStream(package.NuspecFile_Bytes), true);

                var properties = nuspec.GetAllProperties().ToDictionary(p => p.PropertyName, StringComparer.OrdinalIgnoreCase);

                properties["IsLocalPackage"] = new NuGetPackagePropertyInfo("IsLocalPackage", true);
                properties["LastUpdated"] = new NuGetPackagePropertyInfo("LastUpdated", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                properties["Created"] = new NuGetPackagePropertyInfo("Created", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                properties["Published"] = new NuGetPackagePropertyInfo("Published", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                properties["PackageSize"] = new NuGetPackagePropertyInfo("PackageSize", package.Package_Size);
                properties["PackageHash"] = new NuGetPackagePropertyInfo("PackageHash", Convert.ToBase64String(package.PackageHash_Bytes));
                properties["IsLatestVersion"] = new NuGetPackagePropertyInfo("IsLatestVersion", (bool)package.LatestStableVersion_Indicator);
                properties["IsAbsoluteLatestVersion"] = new NuGetPackagePropertyInfo("IsAbsoluteLatestVersion", (bool)package.LatestAbsoluteVersion_Indicator);
                properties["IsAlreFenHosted"] = new NuGetPackagePropertyInfo("IsAlreFenHosted", true);
                properties["IsPrerelease"] = new NuGetPackagePropertyInfo("IsPrerelease", (bool)package.Prerelease_Indicator.Value);
                properties["IsCached"] = new NuGetPackagePropertyInfo("IsCached", (bool)package.Cached_Indicator);
                properties["NormalizedVersion"] = new NuGetPackagePropertyInfo("NormalizedVersion", nuspec.Version.ToString());
                properties["Listed"] = new NuGetPackagePropertyInfo("Listed", (bool)package.Listed_Indicator);
                properties["PackageHashAlgorithm"] = new NuGetPackagePropertyInfo("PackageHashAlgorithm", "SHA512");
                if (package.Symbols_Indicator != null)
                    properties["HasSymbols"] = new NuGetPackagePropertyInfo("HasSymbols", package.Symbols_Indicator == YNIndicator.Yes);
                if (package.Source_Indicator != null)
                    properties["HasSource"] = new NuGetPackagePropertyInfo("HasSource", package.Source_Indicator == YNIndicator.Yes);
                if (nuspec.GetPropertyValueOrDefault<int?>("DownloadCount") == null)
                    properties["DownloadCount"] = new NuGetPackagePropertyInfo("DownloadCount", package.Total_Download_Count);
                if (nuspec.GetPropertyValueOrDefault<int?>("VersionDownloadCount") == null)
                    properties["VersionDownloadCount"] = new NuGetPackagePropertyInfo("VersionDownloadCount", package.Version_Download_Count);

                return new LocalPackage(properties.Values, ParseFrameworks(package.TargetFrameworks_Text), package.PackageHash_SHA1_Bytes);
            }

            /// <summary>
            /// V2 rows take prerelease from the parsed nuspec version instead of a database flag.
            /// HasSymbols and HasSource are always set, and are false unless the indicator is Yes.
            /// </summary>
            public static LocalPackage From(NuGetPackagesV2_Latest package)
            {
                var nuspec = NuGetPackage.ReadFromNuspecFile(new MemoryStream(package.Nuspec_Bytes), false);

                var properties = nuspec.GetAllProperties().ToDictionary(p => p.PropertyName, StringComparer.OrdinalIgnoreCase);

                properties["IsLocalPackage"] = new NuGetPackagePropertyInfo("IsLocalPackage", true);
                properties["LastUpdated"] = new NuGetPackagePropertyInfo("LastUpdated", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                properties["Created"] = new NuGetPackagePropertyInfo("Created", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                properties["Published"] = new NuGetPackagePropertyInfo("Published", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                properties["PackageSize"] = new NuGetPackagePropertyInfo("PackageSize", package.Package_Size);
                properties["PackageHash"] = new NuGetPackagePropertyInfo("PackageHash", Convert.ToBase64String(package.PackageHash_SHA512_Bytes));
                properties["IsLatestVersion"] = new NuGetPackagePropertyInfo("IsLatestVersion", !nuspec.Version.IsPrerelease);
                properties["IsAbsoluteLatestVersion"] = new NuGetPackagePropertyInfo("IsAbsoluteLatestVersion", true);
                properties["IsAlreFenHosted"] = new NuGetPackagePropertyInfo("IsAlreFenHosted", true);
                properties["IsPrerelease"] = new NuGetPackagePropertyInfo("IsPrerelease", nuspec.Version.IsPrerelease);
                properties["IsCached"] = new NuGetPackagePropertyInfo("IsCached", (bool)package.Cached_Indicator);
                properties["NormalizedVersion"] = new NuGetPackagePropertyInfo("NormalizedVersion", nuspec.Version.ToString());
                properties["Listed"] = new NuGetPackagePropertyInfo("Listed", true);
                properties["PackageHashAlgorithm"] = new NuGetPackagePropertyInfo("PackageHashAlgorithm", "SHA512");
                properties["HasSymbols"] = new NuGetPackagePropertyInfo("HasSymbols", package.Symbols_Indicator == YNIndicator.Yes);
                properties["HasSource"] = new NuGetPackagePropertyInfo("HasSource", package.Source_Indicator == YNIndicator.Yes); ;
                if (nuspec.GetPropertyValueOrDefault<int?>("DownloadCount") == null)
                    properties["DownloadCount"] = new NuGetPackagePropertyInfo("DownloadCount", package.Total_Download_Count);
                if (nuspec.GetPropertyValueOrDefault<int?>("VersionDownloadCount") == null)
                    properties["VersionDownloadCount"] = new NuGetPackagePropertyInfo("VersionDownloadCount", package.Version_Download_Count);

                return new LocalPackage(properties.Values, ParseFrameworks(package.TargetFrameworks_Text), package.PackageHash_SHA1_Bytes);
            }
            /// <summary>
            /// Same latest-stable rules as the legacy overload, with V2 columns and parsing.
            /// </summary>
            public static LocalPackage From(NuGetPackagesV2_LatestStable package)
            {
                var nuspec = NuGetPackage.ReadFromNuspecFile(new MemoryStream(package.Nuspec_Bytes), false);

                var properties = nuspec.GetAllProperties().ToDictionary(p => p.PropertyName, StringComparer.OrdinalIgnoreCase);

                properties["IsLocalPackage"] = new NuGetPackagePropertyInfo("IsLocalPackage", true);
                properties["LastUpdated"] = new NuGetPackagePropertyInfo("LastUpdated", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                properties["Created"] = new NuGetPackagePropertyInfo("Created", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                properties["Published"] = new NuGetPackagePropertyInfo("Published", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                properties["PackageSize"] = new NuGetPackagePropertyInfo("PackageSize", package.Package_Size);
                properties["PackageHash"] = new NuGetPackagePropertyInfo("PackageHash", Convert.ToBase64String(package.PackageHash_SHA512_Bytes));
                properties["IsLatestVersion"] = new NuGetPackagePropertyInfo("IsLatestVersion", true);
                properties["IsAbsoluteLatestVersion"] = new NuGetPackagePropertyInfo("IsAbsoluteLatestVersion", (bool)package.LatestAbsoluteVersion_Indicator);
                properties["IsAlreFenHosted"] = new NuGetPackagePropertyInfo("IsAlreFenHosted", true);
                properties["IsPrerelease"] = new NuGetPackagePropertyInfo("IsPrerelease", false);
                properties["IsCached"] = new NuGetPackagePropertyInfo("IsCached", (bool)package.Cached_Indicator);
                properties["NormalizedVersion"] = new NuGetPackagePropertyInfo("NormalizedVersion", nuspec.Version.ToString());
                properties["Listed"] = new NuGetPackagePropertyInfo("Listed", true);
                properties["PackageHashAlgorithm"] = new NuGetPackagePropertyInfo("PackageHashAlgorithm", "SHA512");
                properties["HasSymbols"] = new NuGetPackagePropertyInfo("HasSymbols", package.Symbols_Indicator == YNIndicator.Yes);
                properties["HasSource"] = new NuGetPackagePropertyInfo("HasSource", package.Source_Indicator == YNIndicator.Yes); ;
                if (nuspec.GetPropertyValueOrDefault<int?>("DownloadCount") == null)
                    properties["DownloadCount"] = new NuGetPackagePropertyInfo("DownloadCount", package.Total_Download_Count);
                if (nuspec.GetPropertyValueOrDefault<int?>("VersionDownloadCount") == null)
                    properties["VersionDownloadCount"] = new NuGetPackagePropertyInfo("VersionDownloadCount", package.Version_Download_Count);

                return new LocalPackage(properties.Values, ParseFrameworks(package.TargetFrameworks_Text), package.PackageHash_SHA1_Bytes);
            }
            /// <summary>
            /// This row type has a single Download_Count, which fills both the total and the
            /// per-version count when the nuspec has neither.
            /// </summary>
            public static LocalPackage From(NuGetPackageVersionsV2_Extended package)
            {
                var nuspec = NuGetPackage.ReadFromNuspecFile(new MemoryStream(package.Nuspec_Bytes), false);

                var properties = nuspec.GetAllProperties().ToDictionary(p => p.PropertyName, StringComparer.OrdinalIgnoreCase);

                properties["IsLocalPackage"] = new NuGetPackagePropertyInfo("IsLocalPackage", true);
                properties["LastUpdated"] = new NuGetPackagePropertyInfo("LastUpdated", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                properties["Created"] = new NuGetPackagePropertyInfo("Created", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                properties["Published"] = new NuGetPackagePropertyInfo("Published", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                properties["PackageSize"] = new NuGetPackagePropertyInfo("PackageSize", package.Package_Size);
                properties["PackageHash"] = new NuGetPackagePropertyInfo("PackageHash", Convert.ToBase64String(package.PackageHash_SHA512_Bytes));
                properties["IsLatestVersion"] = new NuGetPackagePropertyInfo("IsLatestVersion", (bool)package.LatestStableVersion_Indicator);
                properties["IsAbsoluteLatestVersion"] = new NuGetPackagePropertyInfo("IsAbsoluteLatestVersion", (bool)package.LatestAbsoluteVersion_Indicator);
                properties["IsAlreFenHosted"] = new NuGetPackagePropertyInfo("IsAlreFenHosted", true);
                properties["IsPrerelease"] = new NuGetPackagePropertyInfo("IsPrerelease", nuspec.Version.IsPrerelease);
                properties["IsCached"] = new NuGetPackagePropertyInfo("IsCached", (bool)package.Cached_Indicator);
                properties["NormalizedVersion"] = new NuGetPackagePropertyInfo("NormalizedVersion", nuspec.Version.ToString());
                properties["Listed"] = new NuGetPackagePropertyInfo("Listed", (bool)package.Listed_Indicator);
                properties["PackageHashAlgorithm"] = new NuGetPackagePropertyInfo("PackageHashAlgorithm", "SHA512");
                properties["HasSymbols"] = new NuGetPackagePropertyInfo("HasSymbols", package.Symbols_Indicator == YNIndicator.Yes);
                properties["HasSource"] = new NuGetPackagePropertyInfo("HasSource", package.Source_Indicator == YNIndicator.Yes); ;
                if (nuspec.GetPropertyValueOrDefault<int?>("DownloadCount") == null)
                    properties["DownloadCount"] = new NuGetPackagePropertyInfo("DownloadCount", package.Download_Count);
                if (nuspec.GetPropertyValueOrDefault<int?>("VersionDownloadCount") == null)
                    properties["VersionDownloadCount"] = new NuGetPackagePropertyInfo("VersionDownloadCount", package.Download_Count);

                return new LocalPackage(properties.Values, ParseFrameworks(package.TargetFrameworks_Text), package.PackageHash_SHA1_Bytes);
            }
            /// <summary>
            /// Splits on pipes and keeps only the entries that TryParse reads. Text "a|b" where
            /// only "a" parses gives one identifier, and empty segments from "a||b" are dropped the
            /// same way.
            /// </summary>
            private static List<FrameworkIdentifier> ParseFrameworks(string frameworksText)
            {
                if (string.IsNullOrWhiteSpace(frameworksText))
                    return EmptyFrameworks;

                return frameworksText.Split(LocalPackageSource.PipeArray).Select(FrameworkIdentifier.TryParse).Where(f => f != null).ToList();
            }
        }
    }
}
