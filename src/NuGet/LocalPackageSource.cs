/*
 * Serves one feed's NuGet packages from stored procedures. Each row's stored nuspec bytes and
 * database columns are turned into a LocalPackage carrying a property set and parsed target
 * frameworks. Query, Search, GetUpdates and FindPackagesById each build a sequence of packages,
 * apply the optional license allow-list, framework and OData filter and order steps, then count
 * and page with Skip and Take before wrapping the result in CheckedQueryResults. Query and Search
 * get their starting rows from RefineQueryAndApplyFilter, which picks a single-version lookup, one
 * of the latest-version procedures or the whole feed, and materializes the list. The license set
 * is built once in the constructor and stays null when the feed has no license URLs, which turns
 * that filter off in every method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.NuGet;
using Privobex.NuGet.Packages;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.OData;

namespace Privobex.AlreFen.NuGet
{
    /// <summary>
    /// Package source for one feed: the feed id chosen at construction is passed to every stored
    /// procedure call, so an instance never returns packages of another feed.
    /// </summary>
    public sealed class LocalPackageSource : IPackageSource<AlreFenFeedPackage>, IDisposable
    {
        /// <summary>
        /// Splits a search string into prop:value tokens, each a run of non-space characters, a
        /// colon and another run. For example "Tags:json Version:2.*" yields two matches: prop
        /// "Tags" with value "json", and prop "Version" with value "2.*". ExplicitCapture keeps
        /// only the two named groups.
        /// </summary>
        private static readonly LazyRegex SearchTermRegex = new LazyRegex(@"(?<prop>\S+):(?<quotedVal>\S+)", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// Separator for the pipe-delimited id, version, constraint and framework lists;
        /// LocalPackage.ParseFrameworks also uses it.
        /// </summary>
        private static readonly char[] PipeArray = { '|' };
        /// <summary>
        /// Allowed license URLs, compared ignoring case. Null means no restriction; every query
        /// method checks for null before filtering on it.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<string> feedLicenseUrls;

        /// <summary>
        /// The licenseUrls sequence is enumerated twice, once by Any and once to fill the set. An
        /// empty sequence leaves feedLicenseUrls null.
        /// </summary>
        public LocalPackageSource(NuGetFeeds_Extended feed, IEnumerable<FeedLicenseUrls> licenseUrls)
        {
            this.FeedName = feed.Feed_Name;
            this.FeedId = feed.Feed_Id;
            if (licenseUrls.Any())
            {
                this.feedLicenseUrls = new HashSet<string>(from u in licenseUrls select u.LicenseUrl_Text, StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Each enumeration runs the all-packages procedure again, because Packages is computed on
        /// every access.
        /// </summary>
        public IEnumerable<AlreFenFeedPackage> AllPackages => this.Packages;

        public string FeedName { get; }
        public int FeedId { get; }
        /// <summary>
        /// Not cached: every read returns a new lazy query over the stored procedure.
        /// </summary>
        private IEnumerable<LocalPackage> Packages => this.EnumerateAllPackages();

        public IEnumerable<AlreFenFeedPackage> EnumerateLatest(bool includePrerelease)
        {
            // A null id list asks the latest-version procedure for every package id in the feed.
            return this.EnumerateLatestVersions(null, includePrerelease);
        }

        /// <summary>
        /// Steps run in a fixed order: filter, license, ordering, total count, Skip, Top. The count
        /// must come before paging so it covers every match. The starting list is already in
        /// memory, so the later steps run over objects and not the database.
        /// </summary>
        public IPackageQueryResults<AlreFenFeedPackage> Query(PackageQueryOptions options)
        {
            var query = this.RefineQueryAndApplyFilter(options);

            if (this.feedLicenseUrls != null)
                query = query.Where(p => this.feedLicenseUrls.Contains(p.LicenseUrl));

            if (options.OrderBy != null && options.OrderBy.Length > 0)
                query = query.ApplyODataOrderBy(options.OrderBy);

            // For example, with 30 matches, Skip 10 and Top 10, AllPages reports 30, while
            // CountOnly alone reports the 10 items on the page.
            int totalCount = options.InlineCount == InlineCountMode.AllPages ? query.Count() : 0;
            if (options.Skip != null)
                query = query.Skip(options.Skip.Value);

            if (options.Top != null)
                query = query.Take(options.Top.Value);

            if (options.InlineCount == InlineCountMode.AllPages || options.CountOnly)
                return new CheckedQueryResults<AlreFenFeedPackage>(query, options.InlineCount == InlineCountMode.AllPages ? totalCount : query.Count());
            else
                return new CheckedQueryResults<AlreFenFeedPackage>(query);
        }

        /// <summary>
        /// Works like Query, with three more filters in between: prerelease, search term and target
        /// framework. A package must pass every one of them.
        /// </summary>
        public IPackageQueryResults<AlreFenFeedPackage> Search(PackageQueryOptions options, string searchTerm, string targetFramework, bool includePrerelease)
        {
            var query = this.RefineQueryAndApplyFilter(options);

            if (this.feedLicenseUrls != null)
                query = query.Where(p => this.feedLicenseUrls.Contains(p.LicenseUrl));

            // A version with an empty SpecialVersion part is treated as a stable release.
            if (!includePrerelease)
                query = query.Where(p => string.IsNullOrEmpty(p.Version.SpecialVersion));

            // SearchTerm runs the token regex again for each package.
            query = query.Where(p => SearchTerm(p, searchTerm));

            if (!string.IsNullOrWhiteSpace(targetFramework))
            {
                // Entries that FrameworkIdentifier.TryParse rejects are dropped. If none parse,
                // the list is empty, and only packages that declare no frameworks pass
                // IsAnythingCompatible.
                var targetFrameworkVersions = targetFramework
                    .Split(PipeArray)
                    .Select(f => FrameworkIdentifier.TryParse(f))
                    .Where(n => n != null)
                    .Distinct()
                    .ToList();

                query = query.Where(p => IsAnythingCompatible(p.TargetFrameworks, targetFrameworkVersions));
            }

            if (options.OrderBy != null && options.OrderBy.Length > 0)
                query = query.ApplyODataOrderBy(options.OrderBy);

            int totalCount = options.InlineCount == InlineCountMode.AllPages ? query.Count() : 0;
            if (options.Skip != null) query = query.Skip(options.Skip.Value);
            if (options.Top != null) query = query.Take(options.Top.Value);

            if (options.InlineCount == InlineCountMode.AllPages || options.CountOnly)
                return new CheckedQueryResults<AlreFenFeedPackage>(query, options.InlineCount == InlineCountMode.AllPages ? totalCount : query.Count());
            else
                return new CheckedQueryResults<AlreFenFeedPackage>(query);
        }

        /// <summary>
        /// packageIds, versions and versionConstraints are parallel pipe-separated lists, matched
        /// by position. For example, ids "A|B" with versions "1.0|2.0" asks for updates of A newer
        /// than 1.0 and of B newer than 2.0. A blank id or version list returns an empty result. A
        /// length mismatch throws ArgumentException.
        /// </summary>
        public IPackageQueryResults<AlreFenFeedPackage> GetUpdates(PackageQueryOptions options, string packageIds, string versions, string targetFrameworks, bool includePrerelease, bool includeAllVersions, string versionConstraints)
        {
            if (string.IsNullOrWhiteSpace(packageIds) || string.IsNullOrWhiteSpace(versions))
                return CheckedQueryResults<AlreFenFeedPackage>.Empty;

            var packageIdList = packageIds.Split(PipeArray);
            var packageVersionList = versions.Split(PipeArray);
            var versionConstraintList = !string.IsNullOrWhiteSpace(versionConstraints) ? versionConstraints.Split('|') : null;

            // The constraint list only has to match in length when it is given; when it is absent,
            // no package is restricted by a range.
            if ((packageIdList.Length != packageVersionList.Length) || (versionConstraintList != null && packageIdList.Length != versionConstraintList.Length))
                throw new ArgumentException("Argument length mismatch.");

            // Deferred: the versions are parsed and the constraint ranges built only when the
            // GroupJoin below is enumerated by ToList.
            var packageFilter = packageIdList
                .Select((i, n) => new
                {
                    Id = i,
                    Version = SemanticVersion.Parse(packageVersionList[n]),
                    Constraint = versionConstraintList != null ? new NuGetVersionRange(versionConstraintList[n]) : null
                });

            // With includeAllVersions the whole feed is the candidate set. Otherwise the raw
            // pipe-joined id string is handed to the latest or latest-stable procedure, so only
            // the newest row per id is a candidate.
            var allPackages = includeAllVersions ? this.Packages : this.EnumerateLatestVersions(packageIds, includePrerelease);

            // For each requested id, keeps the same-id candidates, ignoring case, that are newer
            // than the requested version and inside its constraint if one is given. For example,
            // request A 1.0 against A 0.9, 1.0 and 1.2 leaves only 1.2. An id listed twice
            // produces its matches once per listing. ToList runs the query here, so the later
            // steps work in memory.
            var filteredPackages = packageFilter
                .GroupJoin(
                    allPackages,
                    p2 => p2.Id,
                    p1 => p1.Id,
                    (p2, p1) => p1.Where(p => p.Version > p2.Version && (p2.Constraint == null || p2.Constraint.ContainsVersion(p.Version))),
                    StringComparer.OrdinalIgnoreCase)
                .SelectMany(p => p)
                .ToList()
                .AsEnumerable();

            // Needed even after the latest-version procedures, because with includeAllVersions the
            // candidates come from the whole feed, prerelease rows included.
            if (!includePrerelease)
                filteredPackages = filteredPackages.Where(p => !p.IsPrerelease);

            // Keeps only the highest version per id. If A 1.1 and A 1.2 both qualify, only 1.2 is
            // returned; this also collapses duplicates caused by an id listed twice.
            if (!includeAllVersions)
                filteredPackages = filteredPackages.GroupBy(p => p.Id, StringComparer.OrdinalIgnoreCase).Select(g => g.OrderByDescending(p => p.Version).First());

            if (this.feedLicenseUrls != null)
                filteredPackages = filteredPackages.Where(p => this.feedLicenseUrls.Contains(p.LicenseUrl));

            if (!string.IsNullOrWhiteSpace(targetFrameworks))
            {
                // Parsed the same way as in Search: pipe-split, unparseable entries dropped,
                // duplicates removed.
                var targetFrameworkVersions = targetFrameworks
                    .Split(PipeArray)
                    .Select(f => FrameworkIdentifier.TryParse(f))
                    .Where(n => n != null)
                    .Distinct()
                    .ToList();

                filteredPackages = filteredPackages.Where(p => IsAnythingCompatible(p.TargetFrameworks, targetFrameworkVersions));
            }

            // GetUpdates does not go through RefineQueryAndApplyFilter, so the OData filter is
            // applied here directly.
            if (!string.IsNullOrEmpty(options.Filter))
                filteredPackages = filteredPackages.ApplyODataFilter(options.Filter);

            if (!string.IsNullOrEmpty(options.OrderBy))
                filteredPackages = filteredPackages.ApplyODataOrderBy(options.OrderBy);

            int totalCount = options.InlineCount == InlineCountMode.AllPages ? filteredPackages.Count() : 0;
            if (options.Skip.HasValue) filteredPackages = filteredPackages.Skip(options.Skip.Value);
            if (options.Top.HasValue) filteredPackages = filteredPackages.Take(options.Top.Value);

            // With AllPages the count is taken before Skip and Take, so it counts the whole
            // result; with CountOnly alone it counts the current page.
            if (options.InlineCount == InlineCountMode.AllPages || options.CountOnly)
                return new CheckedQueryResults<AlreFenFeedPackage>(filteredPackages, options.InlineCount == InlineCountMode.AllPages ? totalCount : filteredPackages.Count());
            else
                return new CheckedQueryResults<AlreFenFeedPackage>(filteredPackages);
        }
        /// <summary>
        /// Returns every version of one id from the feed. It skips the single-version and
        /// latest-version shortcuts, so the OData filter and order run over all of that id's rows.
        /// </summary>
        public IPackageQueryResults<AlreFenFeedPackage> FindPackagesById(PackageQueryOptions options, string id)
        {
            var query = from p in StoredProcs.NuGetPackages_GetPackages(this.FeedId, id).Execute()
                        select LocalPackage.From(p);
            if (this.feedLicenseUrls != null)
                query = query.Where(p => this.feedLicenseUrls.Contains(p.LicenseUrl));

            if (!string.IsNullOrEmpty(options.Filter))
                query = query.ApplyODataFilter(options.Filter);

            if (!string.IsNullOrEmpty(options.OrderBy))
                query = query.ApplyODataOrderBy(options.OrderBy);

            int totalCount = options.InlineCount == InlineCountMode.AllPages ? query.Count() : 0;
            if (options.Skip.HasValue) query = query.Skip(options.Skip.Value);
            if (options.Top.HasValue) query = query.Take(options.Top.Value);

            if (options.InlineCount == InlineCountMode.AllPages || options.CountOnly)
                return new CheckedQueryResults<AlreFenFeedPackage>(query, options.InlineCount == InlineCountMode.AllPages ? totalCount : query.Count());
            else
                return new CheckedQueryResults<AlreFenFeedPackage>(query);
        }
        /// <summary>
        /// Delegates to Query with the same options; the counting is done on the results Query
        /// returns.
        /// </summary>
        public int QueryCount(PackageQueryOptions options)
        {
            return this.Query(options).Count();
        }
        /// <summary>
        /// Delegates to Search with the same arguments and counts what it returns.
        /// </summary>
        public int SearchCount(PackageQueryOptions options, string searchTerm, string targetFramework, bool includePrerelease)
        {
            return this.Search(options, searchTerm, targetFramework, includePrerelease).Count();
        }
        /// <summary>
        /// Delegates to GetUpdates with the same arguments, so blank ids or versions give zero and
        /// a length mismatch throws here too.
        /// </summary>
        public int GetUpdatesCount(PackageQueryOptions options, string packageIds, string versions, string targetFrameworks, bool includePrerelease, bool includeAllVersions, string versionConstraints)
        {
            return this.GetUpdates(options, packageIds, versions, targetFrameworks, includePrerelease, includeAllVersions, versionConstraints).Count();
        }

        /// <summary>
        /// Nothing to release: the fields hold only a name, an id and a string set, and each query
        /// makes its own procedure call.
        /// </summary>
        public void Dispose()
        {
        }

        // if searching by props we can only check do that
        private IEnumerable<LocalPackage> RefineQueryAndApplyFilter(PackageQueryOptions options)
        {
            // Stays null unless the Id plus Version lookup below supplies the rows.
            IEnumerable<LocalPackage> query = null;

            // When both Id and Version are non-empty, a single-row lookup replaces a scan. For
            // example, Id "Foo" with Version "1.0" yields zero or one package, and the compiled
            // filter below still runs on it.
            if (options.PropertyValues.Count >= 2) // assume that if Id and Version are set they will most likely be the only ones set (so ignore any NormalizedVersion values)
            {
                string id;
                options.PropertyValues.TryGetValue("Id", out id);

                if (!string.IsNullOrEmpty(id))
                {
                    string version;
                    options.PropertyValues.TryGetValue("Version", out version);

                    if (!string.IsNullOrEmpty(version))
                        query = this.GetPackageVersion(id, version);
                }
            }

            // The compiled filter's hint only chooses a smaller starting source; its delegate is
            // still applied afterwards, so the result is the same as a full scan that is then
            // filtered.
            var filter = FilterParser.Compile(options.Filter);

            if (query == null)
            {
                if (filter.Hint == FilterHint.LatestStableVersion)
                    query = this.EnumerateLatestVersions(null, false);
                else if (filter.Hint == FilterHint.LatestVersion)
                    query = this.EnumerateLatestVersions(null, true);
                else
                    query = this.EnumerateAllPackages();
            }

            return query.Where(filter.Delegate).Cast<LocalPackage>().ToList(); // ToList forces execution; needed to close the data reader
        }

        /// <summary>
        /// Works in one of two modes. If the term holds any prop:value token, every token must
        /// pass, and the method returns on the first failure. Otherwise the whole term is a
        /// case-insensitive substring test on Id, Title and Tags, and any one of them is enough.
        /// </summary>
        private static bool SearchTerm(NuGetPackage p, string searchTerm)
        {
            var spaceSeparatedSearchTerms = SearchTermRegex.Matches(searchTerm).Cast<Match>();
            if (spaceSeparatedSearchTerms.Any())
            {
                // treat search as space-separated AND statement by default
                foreach (var match in spaceSeparatedSearchTerms)
                {
                    var prop = match.Groups["prop"].Value;
                    // Strips surrounding quotes, so PackageID:"foo-bar" compares against foo-bar.
                    var quotedVal = match.Groups["quotedVal"].Value.Trim('"');

                    // Read before the PackageID and Version checks. When it is null, the contains
                    // check at the end of the loop rejects nothing for that token.
                    var propValue = p.GetPropertyValueOrDefault<string>(prop);

                    // an exact PackageID:"foo-bar" match is accepted directly
                    if (string.Equals(prop, "PackageID", StringComparison.OrdinalIgnoreCase)
                        && p.Id.Equals(quotedVal, StringComparison.OrdinalIgnoreCase))
                        continue;

                    // make * a .*
                    if (string.Equals(prop, "Version", StringComparison.OrdinalIgnoreCase))
                    {
                        // Only * is a wildcard; every other character is escaped. The pattern is
                        // anchored, so "1.*" does not match "11.0".
                        if (Regex.IsMatch(p.Version.ToString(), "^" + Regex.Escape(quotedVal).Replace("\\*", ".*") + "$"))
                            continue;

                        // Unlike other properties, a Version token that fails its pattern rejects
                        // the package even when no version property value exists.
                        return false;
                    }

                    // contains comparison
                    if (propValue != null && propValue.IndexOf(quotedVal, StringComparison.OrdinalIgnoreCase) < 0)
                        return false;
                }

                // Reached only when every token passed or was skipped.
                return true;
            }

            // An empty term gets no regex matches and lands here. IndexOf of an empty string
            // returns 0, so every package matches. As an example, "json" matches an Id of
            // "Newtonsoft.Json".
            if (p.Id.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            if (p.Title != null && p.Title.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            if (p.Tags != null && p.Tags.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            return false;
        }

        /// <summary>
        /// Lazy: the procedure runs each time the result is enumerated. A null id asks for every
        /// package in the feed.
        /// </summary>
        private IEnumerable<LocalPackage> EnumerateAllPackages()
        {
            return from p in StoredProcs.NuGetPackages_GetPackages(this.FeedId, null).Enumerate()
                   select LocalPackage.From(p);
        }
        /// <summary>
        /// Callers pass either null for all ids or, from GetUpdates, the raw pipe-joined id list.
        /// The includePrerelease flag chooses between the latest and latest-stable procedures.
        /// </summary>
        private IEnumerable<LocalPackage> EnumerateLatestVersions(string packageIds, bool includePrerelease)
        {
            if (includePrerelease)
            {
                return from p in StoredProcs.NuGetPackages_GetLatest(this.FeedId, packageIds.NullIf(string.Empty)).Enumerate()
                       select LocalPackage.From(p);
            }
            else
            {
                return from p in StoredProcs.NuGetPackages_GetLatestStable(this.FeedId, packageIds.NullIf(string.Empty)).Enumerate()
                       select LocalPackage.From(p);
            }
        }
        private IEnumerable<LocalPackage> GetPackageVersion(string packageId, string packageVersion)
        {
            // Only the first returned row is used. A missing id or version gives an empty
            // sequence, not an exception.
            var package = StoredProcs.NuGetPackages_GetPackage(this.FeedId, packageId, packageVersion).Execute().NuGetPackages_Extended.FirstOrDefault();
            if (package == null)
                return Enumerable.Empty<LocalPackage>();
            else
                return new[] { LocalPackage.From(package) };
        }
        /// <summary>
        /// A package that declares no frameworks counts as compatible with any request. Otherwise
        /// at least one requested framework must get a non-null result from
        /// GetBestIdentifierWhichCanBeReferenced against the package's list.
        /// </summary>
        private static bool IsAnythingCompatible(IEnumerable<FrameworkIdentifier> versions, IEnumerable<FrameworkIdentifier> requestedVersions)
        {
            if (!versions.Any())
                return true;

            if (requestedVersions.Any(r => r.GetBestIdentifierWhichCanBeReferenced(versions) != null))
                return true;

            return false;
        }

        /// <summary>
        /// Feed package built from a property list plus the parsed target frameworks. There is one
        /// From overload for each stored procedure row type, and each sets the flags that row type
        /// can supply.
        /// </summary>
        private sealed class LocalPackage : AlreFenFeedPackage
        {
            /// <summary>
            /// One shared instance is returned for every row without framework text, so no caller
            /// may add to it.
            /// </summary>
            private static readonly List<FrameworkIdentifier> EmptyFrameworks = new List<FrameworkIdentifier>(0);

            public LocalPackage(IEnumerable<NuGetPackagePropertyInfo> properties, List<FrameworkIdentifier> targetFrameworks)
                :base(properties)
            {
                this.TargetFrameworks = targetFrameworks;
            }

            public List<FrameworkIdentifier> TargetFrameworks { get; private set; }

            /// <summary>
            /// The nuspec's own properties come first. ToDictionary is keyed by PropertyName and
            /// throws on a duplicate name. Assignments below then overwrite or add the
            /// database-derived values.
            /// </summary>
            public static LocalPackage From(NuGetPackages_Latest package)
            {
                var nuspec = NuGetPackage.ReadFromNuspecFile(new MemoryStream(package.NuspecFile_Bytes));
                var props = nuspec.GetAllProperties().ToDictionary(p => p.PropertyName);
                props["IsLocalPackage"] = new NuGetPackagePropertyInfo("IsLocalPackage", true);
                // Keeps the stored ticks and only marks them as UTC, with no time-zone conversion.
                // LastUpdated, Created and Published all get this same instant.
                props["LastUpdated"] = new NuGetPackagePropertyInfo("LastUpdated", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                props["Created"] = new NuGetPackagePropertyInfo("Created", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                props["Published"] = new NuGetPackagePropertyInfo("Published", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                props["PackageSize"] = new NuGetPackagePropertyInfo("PackageSize", package.Package_Size);
                // The stored hash bytes are published in Base64, labelled SHA512 further down.
                props["PackageHash"] = new NuGetPackagePropertyInfo("PackageHash", Convert.ToBase64String(package.PackageHash_Bytes));
                // Every latest row is the absolute latest, so it is also the latest stable exactly
                // when it is not a prerelease.
                props["IsLatestVersion"] = new NuGetPackagePropertyInfo("IsLatestVersion", !package.Prerelease_Indicator.Value);
                props["IsAbsoluteLatestVersion"] = new NuGetPackagePropertyInfo("IsAbsoluteLatestVersion", true);
                props["IsAlreFenHosted"] = new NuGetPackagePropertyInfo("IsAlreFenHosted", true);
                props["IsPrerelease"] = new NuGetPackagePropertyInfo("IsPrerelease", (bool)package.Prerelease_Indicator.Value);
                props["IsCached"] = new NuGetPackagePropertyInfo("IsCached", (bool)package.Cached_Indicator);
                props["NormalizedVersion"] = new NuGetPackagePropertyInfo("NormalizedVersion", nuspec.Version.ToString());
                props["Listed"] = new NuGetPackagePropertyInfo("Listed", true);
                props["PackageHashAlgorithm"] = new NuGetPackagePropertyInfo("PackageHashAlgorithm", "SHA512");
                // Set only when the column has a value; otherwise any HasSymbols value read from
                // the nuspec stays.
                if (package.Symbols_Indicator.HasValue)
                    props["HasSymbols"] = new NuGetPackagePropertyInfo("HasSymbols", package.Symbols_Indicator == (YNIndicator)"Y");
                if (package.Source_Indicator.HasValue)
                    props["HasSource"] = new NuGetPackagePropertyInfo("HasSource", package.Source_Indicator == (YNIndicator)"Y");

                // A download count found in the nuspec wins; the database total only fills the
                // gap.
                if (!nuspec.GetPropertyValueOrDefault<int?>("DownloadCount").HasValue)
                {
                    props["DownloadCount"] = new NuGetPackagePropertyInfo("DownloadCount", package.Total_Download_Count);
                }

                if (!nuspec.GetPropertyValueOrDefault<int?>("VersionDownloadCount").HasValue)
                {
                    props["VersionDownloadCount"] = new NuGetPackagePropertyInfo("VersionDownloadCount", package.Version_Download_Count);
                }

                return new LocalPackage(props.Values, ParseFrameworks(package.TargetFrameworks_Text));
            }
            /// <summary>
            /// Rows from the latest-stable procedure are stable by definition, so IsLatestVersion
            /// is fixed to true and IsPrerelease to false. Whether the row is also the absolute
            /// latest comes from its own column.
            /// </summary>
            public static LocalPackage From(NuGetPackages_LatestStable package)
            {
                var nuspec = NuGetPackage.ReadFromNuspecFile(new MemoryStream(package.NuspecFile_Bytes));
                var props = nuspec.GetAllProperties().ToDictionary(p => p.PropertyName);
                props["IsLocalPackage"] = new NuGetPackagePropertyInfo("IsLocalPackage", true);
                props["LastUpdated"] = new NuGetPackagePropertyInfo("LastUpdated", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                props["Created"] = new NuGetPackagePropertyInfo("Created", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                props["Published"] = new NuGetPackagePropertyInfo("Published", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                props["PackageSize"] = new NuGetPackagePropertyInfo("PackageSize", package.Package_Size);
                props["PackageHash"] = new NuGetPackagePropertyInfo("PackageHash", Convert.ToBase64String(package.PackageHash_Bytes));
                props["IsLatestVersion"] = new NuGetPackagePropertyInfo("IsLatestVersion", true);
                props["IsAbsoluteLatestVersion"] = new NuGetPackagePropertyInfo("IsAbsoluteLatestVersion", (bool)package.LatestAbsoluteVersion_Indicator);
                props["IsAlreFenHosted"] = new NuGetPackagePropertyInfo("IsAlreFenHosted", true);
                props["IsPrerelease"] = new NuGetPackagePropertyInfo("IsPrerelease", false);
                props["IsCached"] = new NuGetPackagePropertyInfo("IsCached", (bool)package.Cached_Indicator);
                props["NormalizedVersion"] = new NuGetPackagePropertyInfo("NormalizedVersion", nuspec.Version.ToString());
                props["Listed"] = new NuGetPackagePropertyInfo("Listed", true);
                props["PackageHashAlgorithm"] = new NuGetPackagePropertyInfo("PackageHashAlgorithm", "SHA512");
                if (package.Symbols_Indicator.HasValue)
                    props["HasSymbols"] = new NuGetPackagePropertyInfo("HasSymbols", package.Symbols_Indicator == (YNIndicator)"Y");
                if (package.Source_Indicator.HasValue)
                    props["HasSource"] = new NuGetPackagePropertyInfo("HasSource", package.Source_Indicator == (YNIndicator)"Y");

                if (!nuspec.GetPropertyValueOrDefault<int?>("DownloadCount").HasValue)
                {
                    props["DownloadCount"] = new NuGetPackagePropertyInfo("DownloadCount", package.Total_Download_Count);
                }

                if (!nuspec.GetPropertyValueOrDefault<int?>("VersionDownloadCount").HasValue)
                {
                    props["VersionDownloadCount"] = new NuGetPackagePropertyInfo("VersionDownloadCount", package.Version_Download_Count);
                }

                return new LocalPackage(props.Values, ParseFrameworks(package.TargetFrameworks_Text));
            }
            /// <summary>
            /// Rows from the per-version and per-id procedures carry every flag as a column,
            /// including Listed. This is the only overload that can mark a package as unlisted or
            /// as not the latest.
            /// </summary>
            public static LocalPackage From(NuGetPackages_Extended package)
            {
                var nuspec = NuGetPackage.ReadFromNuspecFile(new MemoryStream(package.NuspecFile_Bytes));
                var props = nuspec.GetAllProperties().ToDictionary(p => p.PropertyName);
                props["IsLocalPackage"] = new NuGetPackagePropertyInfo("IsLocalPackage", true);
                props["LastUpdated"] = new NuGetPackagePropertyInfo("LastUpdated", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                props["Created"] = new NuGetPackagePropertyInfo("Created", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                props["Published"] = new NuGetPackagePropertyInfo("Published", new DateTime(package.Published_Date.Ticks, DateTimeKind.Utc));
                props["PackageSize"] = new NuGetPackagePropertyInfo("PackageSize", package.Package_Size);
                props["PackageHash"] = new NuGetPackagePropertyInfo("PackageHash", Convert.ToBase64String(package.PackageHash_Bytes));
                props["IsLatestVersion"] = new NuGetPackagePropertyInfo("IsLatestVersion", (bool)package.LatestStableVersion_Indicator);
                props["IsAbsoluteLatestVersion"] = new NuGetPackagePropertyInfo("IsAbsoluteLatestVersion", (bool)package.LatestAbsoluteVersion_Indicator);
                props["IsAlreFenHosted"] = new NuGetPackagePropertyInfo("IsAlreFenHosted", true);
                props["IsPrerelease"] = new NuGetPackagePropertyInfo("IsPrerelease", (bool)package.Prerelease_Indicator.Value);
                props["IsCached"] = new NuGetPackagePropertyInfo("IsCached", (bool)package.Cached_Indicator);
                props["NormalizedVersion"] = new NuGetPackagePropertyInfo("NormalizedVersion", nuspec.Version.ToString());
                props["Listed"] = new NuGetPackagePropertyInfo("Listed", (bool)package.Listed_Indicator);
                props["PackageHashAlgorithm"] = new NuGetPackagePropertyInfo("PackageHashAlgorithm", "SHA512");
                if (package.Symbols_Indicator.HasValue)
                    props["HasSymbols"] = new NuGetPackagePropertyInfo("HasSymbols", package.Symbols_Indicator == (YNIndicator)"Y");
                if (package.Source_Indicator.HasValue)
                    props["HasSource"] = new NuGetPackagePropertyInfo("HasSource", package.Source_Indicator == (YNIndicator)"Y");

                if (!nuspec.GetPropertyValueOrDefault<int?>("DownloadCount").HasValue)
                {
                    props["DownloadCount"] = new NuGetPackagePropertyInfo("DownloadCount", package.Total_Download_Count);
                }

                if (!nuspec.GetPropertyValueOrDefault<int?>("VersionDownloadCount").HasValue)
                {
                    props["VersionDownloadCount"] = new NuGetPackagePropertyInfo("VersionDownloadCount", package.Version_Download_Count);
                }

                return new LocalPackage(props.Values, ParseFrameworks(package.TargetFrameworks_Text));
            }

            /// <summary>
            /// A blank string gives the shared empty list. Otherwise the entries are split on pipes
            /// and any entry TryParse rejects is dropped, so the list may still come out empty.
            /// </summary>
            private static List<FrameworkIdentifier> ParseFrameworks(string frameworksText)
            {
                if (string.IsNullOrWhiteSpace(frameworksText))
                    return EmptyFrameworks;

                return frameworksText.Split(PipeArray).Select(FrameworkIdentifier.TryParse).Where(f => f != null).ToList();
            }
        }
    }
}
