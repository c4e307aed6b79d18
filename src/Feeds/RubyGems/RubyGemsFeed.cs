/*
 * Serves a RubyGems feed by merging gem versions stored locally with those reported by the feed's
 * connectors, and writes the index formats that gem clients read. Local rows are wrapped as
 * LocalRubyGemPackage, which reads per-gem URLs from the RubyGems table that
 * AfterPackageIndexedAsync fills when a gemspec is indexed. The three specs writers collect local
 * rows first, then let each connector append rows, and serialize the combined set with
 * RubyMarshal; a connector that throws there is skipped. Gem names, compact versions and
 * dependencies also combine local and connector data, but a connector exception in those methods
 * ends the call.
 */
using System.Collections;
using System.Collections.Immutable;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.DB;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds;
using Privobex.Serialization;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.IO;

namespace Privobex.AlreFen.Feeds.RubyGems;

/// <summary>
/// The optional external context is handed to the base feed together with the feed row.
/// </summary>
public sealed class RubyGemsFeed(Privobex.AlreFen.Data.Tables.Feeds f, Context? externalDbContext = null) : StandardCanonicalPackageFeed<FeedPackageVersions_Extended, RubyGemVersion, RubyGemSpec, IRubyGemPackage, RubyGemsConnector>(f, externalDbContext), IDropPathFeed
{
    public override IEnumerable<string> PackageFileExtensions => [".gem"];
    public override string PUrlPackageType => "gem";
    public override bool IsDevFeedType => true;
    public override bool SupportsPackageFileAccess => false;
    public override bool SupportsUnlisting => true;
    public override Type FeedDownloadExecutionType => typeof(Privobex.AlreFen.Executions.FeedDownloaders.RubyGemsFeedDownloadExecution);

    /// <summary>
    /// The cast holds because CreateFeedConfig passes every config through
    /// EnsureType&lt;RubyGemsFeedConfig&gt;.
    /// </summary>
    public RubyGemsFeedConfig FeedConfig => (RubyGemsFeedConfig)base.FeedConfig;

    private protected override FeedConfig CreateFeedConfig(Privobex.AlreFen.Data.Tables.Feeds f) => base.CreateFeedConfig(f).EnsureType<RubyGemsFeedConfig>();

    /// <summary>
    /// Both lookups return null when no feed row matches the id or name.
    /// </summary>
    public static RubyGemsFeed? GetRubyGemsFeed(int feedId) => DB.Feeds_GetFeed(feedId) is { } f ? new RubyGemsFeed(f) : null;
    public static RubyGemsFeed? GetRubyGemsFeed(string feedName) => DB.Feeds_GetFeed(Feed_Name: feedName) is { } f ? new RubyGemsFeed(f) : null;

    public override string DefaultRootStoragePath => AlreFenConfig.Storage.RubyGemsLibrary;

    protected override bool HasMultipleFilesPerPackage => true;

    protected override IRubyGemPackage GetLocalPackage(FeedPackageVersions_Extended row) => new LocalRubyGemPackage(row, this);

    /// <summary>
    /// Drops the group and carries the old file type as a URL-escaped platform qualifier, with
    /// "ruby" given as the fallback, so the id takes the form "platform=&lt;value&gt;".
    /// </summary>
    protected override ReplicationPackageId TranslateFromAlreFen2022(ReplicationPackageId packageId) => new(
        group: null,
        name: packageId.Name,
        version: packageId.Version,
        fileType: $"platform={Uri.EscapeDataString(AH.CoalesceString(packageId.FileType, "ruby"))}"
    );

    protected override async Task AfterPackageIndexedAsync(Context db, int packageNameId, int packageVersionId, RubyGemSpec manifest, PackageInstallContext context, CancellationToken cancellationToken)
    {
        // Records the gem in the RubyGems table with the URLs of the indexed gemspec: its homepage
        // and the *_uri keys of its metadata (homepage_uri wins over homepage). A gemspec names no
        // project page, so that one stays null.
        await db.RubyGems_CreateOrUpdatePackageAsync(
            Feed_Id: this.FeedId,
            PackageName_Id: packageNameId,
            Homepage_Url: AH.CoalesceString(manifest.Metadata.GetValueOrDefault("homepage_uri"), manifest.Homepage),
            Documentation_Url: manifest.Metadata.GetValueOrDefault("documentation_uri"),
            BugTracker_Url: manifest.Metadata.GetValueOrDefault("bug_tracker_uri"),
            Project_Url: null,
            SourceCode_Url: manifest.Metadata.GetValueOrDefault("source_code_uri"),
            MailingList_Url: manifest.Metadata.GetValueOrDefault("mailing_list_uri"),
            Wiki_Url: manifest.Metadata.GetValueOrDefault("wiki_uri")
        );

        // The base step runs only after the RubyGems row for this gem has been written.
        await base.AfterPackageIndexedAsync(db, packageNameId, packageVersionId, manifest, context, cancellationToken);
    }

    protected override string GetStoragePath(PackageVersionId purl)
    {
        // A missing platform or "ruby" in any case gives the plain name; for example rake 13.0.6
        // gives "rake/rake-13.0.6.gem", and with platform "java" it gives
        // "rake/rake-13.0.6-java.gem".
        return (!purl.Qualifier.ContainsKey("platform") || purl.Qualifier["platform"].Equals("ruby", StringComparison.OrdinalIgnoreCase)) ? $"{purl.Name.Name}/{purl.Name.Name}-{purl.Version}.gem" : $"{purl.Name.Name}/{purl.Name.Name}-{purl.Version}-{purl.Qualifier["platform"]}.gem";
    }

    public async Task<SortedSet<RubyGemInfo>> GetGemInfosAsync(string name)
    {
        // An empty name throws ArgumentNullException as well, not only null.
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));

        var rows = new SortedSet<RubyGemInfo>();

        await foreach (var i in GetPackagesAsync(new(FeedType.RubyGems, name, null), null, true))
        {
            // Versions for which Compact returns null are left out, and the SortedSet drops infos
            // that its ordering treats as equal.
            if (RubyGemInfo.Compact(i) is { } info)
                rows.Add(info);
        }

        return rows;
    }
    public async IAsyncEnumerable<IRubyGemPackage> SearchGemsAsync(string? query, int maxCount, bool includePrerelease = true)
    {
        // Local latest rows are put in the set before any connector result, so when
        // PackageComparer treats a connector package as equal to a local one, HashSet.Add keeps
        // the local entry.
        var gems = FeedPackageVersions_Extended.EnumerateLatestVersionRows(this.FeedId, !includePrerelease, AH.NullIf(query, string.Empty), null)
            .Select(this.GetLocalPackage)
            .ToHashSet(PackageComparer.Instance);

        var exceptions = new List<string>();

        foreach (var c in this.Connectors)
        {
            try
            {
                // Each connector is asked for up to maxCount results, so the set can hold more
                // than maxCount entries before it is trimmed below.
                await foreach (var r in c.SearchPackagesAsync(query, maxCount).ConfigureAwait(false))
                {
                    if (!includePrerelease && r.Version.IsPrerelease)
                        continue;

                    gems.Add(r);
                }
            }
            catch (Exception ex)
            {
                exceptions.Add(ex.Message);
            }
        }

        // Sorting on the bool puts exact name matches (ignoring case) first, because true sorts
        // above false. With an empty query every group counts as a match, so the grouping order
        // stays. Take limits the number of distinct names, not versions.
        var searchResults = gems.GroupBy(g => g.Name, StringComparer.OrdinalIgnoreCase)
            .OrderByDescending(g => IsResultMatch(g.Key))
            .Select(g => g.MaxByGroup(p => p.Version))
            .Take(maxCount);

        foreach (var r in searchResults)
            yield return r.First();

        bool IsResultMatch(string name) => string.IsNullOrEmpty(query) || string.Equals(name, query, StringComparison.OrdinalIgnoreCase);
    }

    public async Task WriteFullSpecsAsync(Stream stream)
    {
        // The full list is every local version plus each connector's full spec list.
        await WriteSpecsInternalAsync(stream, this.GetPackageVersions(), async (list, platformPool) =>
        {
            foreach (var c in this.Connectors)
            {
                try
                {
                    await c.FetchAllSpecsAsync((n, v, p) => list.Add(new MarshaledGemRow(n, v.ParsedVersion, platformPool.Intern(p)))).ConfigureAwait(false);
                }
                catch
                {
                    // The RubyGems export no longer fails the entire feed when one connector is unreachable/timed out.
                    // The local feed can still return valid results, so we keep those results and continue.
                }
            }
        });
    }

    public async Task WritePrereleaseSpecsAsync(Stream stream)
    {
        // Only local prerelease versions are kept; connectors contribute their prerelease spec list
        // through FetchPrereleaseSpecsAsync.
        await WriteSpecsInternalAsync(stream, this.GetPackageVersions().Where(gem => RubyGemVersion.Parse(gem.Package_Version).IsPrerelease), async (list, platformPool) =>
        {
            foreach (var c in this.Connectors)
            {
                try
                {
                    await c.FetchPrereleaseSpecsAsync((n, v, p) => list.Add(new MarshaledGemRow(n, v.ParsedVersion, platformPool.Intern(p)))).ConfigureAwait(false);
                }
                catch
                {
                    // The RubyGems export no longer fails the entire feed when one connector is unreachable/timed out.
                    // The local feed can still return valid results, so we keep those results and continue.
                }
            }
        });
    }

    public async Task WriteLatestSpecsAsync(Stream stream)
    {
        // Locally only the latest stable version of each gem is taken, while connectors contribute
        // their own latest spec lists.
        await WriteSpecsInternalAsync(stream, DB.FeedPackageVersions_GetLatestPackageVersions(this.FeedId, StableOnly_Indicator: true), async (list, platformPool) =>
        {
            foreach (var c in this.Connectors)
            {
                try
                {
                    await c.FetchLatestSpecsAsync((n, v, p) => list.Add(new MarshaledGemRow(n, v.ParsedVersion, platformPool.Intern(p)))).ConfigureAwait(false);
                }
                catch
                {
                    // The RubyGems export no longer fails the entire feed when one connector is unreachable/timed out.
                    // The local feed can still return valid results, so we keep those results and continue.
                }
            }
        });
    }

    /// <summary>
    /// Rows go into one HashSet, so a row that equals one already present is added once, and the
    /// earlier local row is kept. One InstancePool is shared with the connector callback, so equal
    /// platform strings from local and remote rows become a single instance.
    /// </summary>
    private static async Task WriteSpecsInternalAsync(
        Stream stream,
        IEnumerable<FeedPackageVersions_Extended> gems,
        Func<HashSet<MarshaledGemRow>, InstancePool<string>, Task> addConnectorPackagesAsync
    )
    {
        // The check runs before any local row is read or any connector is called.
        ArgumentNullException.ThrowIfNull(stream);

        var list = new HashSet<MarshaledGemRow>();
        var platformPool = new InstancePool<string>();

        foreach (var gem in gems)
        {
            // A local version with no platform qualifier gets the default "ruby" platform.
            list.Add(new MarshaledGemRow(gem.Package_Name, PackageVersion<RubyGemVersion>.Parse(gem.Package_Version).ParsedVersion, platformPool.Intern(new PUrlQualifier(gem.Qualifier_Text)["platform"] ?? "ruby")));
        }

        // Connector rows are added only after all local rows are in the set.
        await addConnectorPackagesAsync(list, platformPool);

        // The wrapper passes the HashSet to the serializer as a non-generic ICollection; the
        // converter list covers RubyGemVersion values in the rows.
        RubyMarshal.Serialize(new CollectionWrapper<MarshaledGemRow>(list), stream, [RubyGemVersionConverter.Instance]);
    }

    public async Task<SortedSet<string>> GetGemNamesAsync()
    {
        // Names are compared ignoring case, so "Rake" and "rake" collapse into one entry with the
        // casing seen first, which is the local one when both exist.
        var names = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var package in this.GetPackageVersions())
        {
            names.Add(package.Package_Name);
        }

        foreach (var c in this.Connectors)
        {
            await foreach (var name in c.GetGemNamesAsync())
                names.Add(name);
        }

        return names;
    }

    public async Task WriteCompactVersionsAsync(Stream stream)
    {
        // Connector output is written to the stream as it comes, before any local line.
        foreach (var c in this.Connectors)
        {
            await c.WriteCompactGemVersionsAsync(stream).ConfigureAwait(false);
        }

        var gems = new SortedDictionary<string, CompactedGemInfo>(StringComparer.OrdinalIgnoreCase);

        // Each row builds a LocalRubyGemPackage, and each one runs a RubyGems table lookup in its
        // constructor, so there is one lookup per local version.
        foreach (var row in this.GetPackageVersions())
        {
            var gem = new LocalRubyGemPackage(row, this);

            // The first row seen for a name creates its entry, and that row's casing becomes the
            // key passed to GetVersionList.
            if (!gems.TryGetValue(gem.Name, out var o))
            {
                o = new CompactedGemInfo();
                gems[gem.Name] = o;
            }

            // The entry already exists before Compact is called, so a name whose rows all compact
            // to null still gets a line, built from an empty info set.
            if (RubyGemInfo.Compact(gem) is { } info)
                o.Add(info);
        }

        // leaveOpen keeps the caller's stream usable after the writer is disposed, which also
        // flushes it when the method ends. NewLine is fixed to "\n" whatever the host platform.
        using var sw = new StreamWriter(stream, PrivobexLib.UTF8Encoding, 4096, leaveOpen: true) { NewLine = "\n" };
        foreach (var kvp in gems)
        {
            sw.WriteLine(kvp.Value.GetVersionList(kvp.Key));
        }
    }

    public async Task WriteDependenciesAsync(Stream stream, IEnumerable<string> gems)
    {
        ArgumentNullException.ThrowIfNull(stream);

        var list = new HashSet<MarshaledDependencyRow>();

        // One context serves the version lookups for all requested names.
        using (var db = new Context())
        {
            foreach (var gem in gems)
            {
                foreach (var package in this.GetPackageVersions(new PackageNameId(FeedType.RubyGems, gem), db))
                {
                    // The "is var spec" pattern always matches, so only versions with no stored
                    // manifest bytes are skipped.
                    if (package.Manifest_Bytes is { } manifestBytes && RubyGemSpec.ReadCompressedYaml(manifestBytes, (bool?)package.Allow_Indicator) is var spec)
                    {
                        list.Add(new(spec.Name, spec.Version.ToString(), spec.Platform, spec.RuntimeDependencies));
                    }
                }
            }
        }

        foreach (var c in this.Connectors)
        {
            // Connectors marked as public repositories are not asked. The gems sequence is
            // enumerated again for each connector that is asked.
            if (!c.IsPublicRepository)
                list.UnionWith(await c.FetchDependenciesAsync(gems).ConfigureAwait(false));
        }

        RubyMarshal.Serialize(new CollectionWrapper<MarshaledDependencyRow>(list), stream, [RubyGemDependency.Marshaller, RubyGemVersionConverter.Instance, RubyGemRequirement.Marshaller]);
    }

    /// <summary>
    /// Each instance adds RubyGems-specific data to a local package row: the platform from the
    /// row's qualifier, the SHA-256 hash, and the URLs stored for the gem name in this feed.
    /// </summary>
    private class LocalRubyGemPackage : StandardCanonicalPackageFeed<FeedPackageVersions_Extended, RubyGemVersion, RubyGemSpec, IRubyGemPackage, RubyGemsConnector>.StandardLocalPackageMetadata, IRubyGemPackage
    {
        public LocalRubyGemPackage(FeedPackageVersions_Extended row, RubyGemsFeed feed) : base(row)
        {
            // A row with no platform qualifier is treated as the default "ruby" platform.
            this.Platform = new PUrlQualifier(row.Qualifier_Text)["platform"] ?? "ruby";
            this.Hash = new(row.Hash_SHA256_Bytes);

            // When the gem has no RubyGems row, the lookup result is null and every URL property
            // stays null.
            var gemRows = DB.RubyGems_GetGem(feed.FeedId, row.Package_Name);
            this.BugTrackerUrl = gemRows?.BugTracker_Url;
            this.DocumentationUrl = gemRows?.Documentation_Url;
            this.HomepageUrl = gemRows?.Homepage_Url;
            this.MailingListUrl = gemRows?.MailingList_Url;
            this.ProjectUrl = gemRows?.Project_Url;
            this.SourceCodeUrl = gemRows?.SourceCode_Url;
            this.WikiUrl = gemRows?.Wiki_Url;

            this.TotalDownloadCount = row.Total_Download_Count;
        }

        public RubyGemSpec? GemSpec => this.Manifest;
        public string Platform { get; }
        public long? TotalDownloadCount { get; }
        public string? BugTrackerUrl { get; }
        public string? DocumentationUrl { get; }
        public string? HomepageUrl { get; }
        public string? MailingListUrl { get; }
        public string? ProjectUrl { get; }
        public string? SourceCodeUrl { get; }
        public string? WikiUrl { get; }
        public HexString Hash { get; }
        public override string? Summary => this.GemSpec?.Summary ?? base.Summary;
        public IReadOnlyDictionary<string, string>? Metadata => this.GemSpec?.Metadata;
        /// <summary>
        /// Without a gemspec the current UTC time is returned, so the value changes from one read
        /// to the next.
        /// </summary>
        public DateTime Created => this.GemSpec?.CreatedDate.DateTime ?? DateTime.UtcNow;
        /// <summary>
        /// The description is built from the gemspec summary as plain text, not from a separate
        /// description field.
        /// </summary>
        public FormattedText Description => new(this.GemSpec?.Summary, TextFormat.Text);
        /// <summary>
        /// Authors are joined with ", ", and the result is null only when there is no gemspec.
        /// </summary>
        public string? Authors => this.GemSpec == null ? null : string.Join(", ", this.GemSpec.Authors);
        public string? RubyVersion => this.GemSpec?.RequiredRubyVersion?.ToString();
        public string? RubyGemsVersion => this.GemSpec?.RequiredRubyGemsVersion?.ToString();
        public IEnumerable<RubyGemPackageDependency> RuntimeDependencies => this.GemSpec?.RuntimeDependencies.Select(d => new RubyGemPackageDependency(d)) ?? [];
        public IEnumerable<RubyGemPackageDependency> DevelopmentDependencies => this.GemSpec?.DevelopmentDependencies.Select(d => new RubyGemPackageDependency(d)) ?? [];

        /// <summary>
        /// The list is rebuilt on every read in a fixed order. URL entries are skipped when null or
        /// whitespace, and Authors is skipped when null or empty. The URLs are written as HTML and
        /// Authors as plain text.
        /// </summary>
        public IReadOnlyList<TitledItem<FormattedText>> DisplayProperties
        {
            get
            {
                var props = new List<TitledItem<FormattedText>>();

                if (!string.IsNullOrEmpty(this.Authors)) props.Add(new TitledItem<FormattedText>("Authors", new FormattedText(this.Authors, TextFormat.Text)));
                if (!string.IsNullOrWhiteSpace(this.ProjectUrl)) props.Add(new TitledItem<FormattedText>("Project", new FormattedText(new A(this.ProjectUrl, this.ProjectUrl).ToString(), TextFormat.Html)));
                if (!string.IsNullOrWhiteSpace(this.HomepageUrl)) props.Add(new TitledItem<FormattedText>("Homepage", new FormattedText(new A(this.HomepageUrl, this.HomepageUrl).ToString(), TextFormat.Html)));
                if (!string.IsNullOrWhiteSpace(this.BugTrackerUrl)) props.Add(new TitledItem<FormattedText>("Bug tracker", new FormattedText(new A(this.BugTrackerUrl, this.BugTrackerUrl).ToString(), TextFormat.Html)));
                if (!string.IsNullOrWhiteSpace(this.DocumentationUrl)) props.Add(new TitledItem<FormattedText>("Documentation", new FormattedText(new A(this.DocumentationUrl, this.DocumentationUrl).ToString(), TextFormat.Html)));
                if (!string.IsNullOrWhiteSpace(this.SourceCodeUrl)) props.Add(new TitledItem<FormattedText>("Source code", new FormattedText(new A(this.SourceCodeUrl, this.SourceCodeUrl).ToString(), TextFormat.Html)));
                if (!string.IsNullOrWhiteSpace(this.MailingListUrl)) props.Add(new TitledItem<FormattedText>("Mailing list", new FormattedText(new A(this.MailingListUrl, this.MailingListUrl).ToString(), TextFormat.Html)));
                if (!string.IsNullOrWhiteSpace(this.WikiUrl)) props.Add(new TitledItem<FormattedText>("Wiki", new FormattedText(new A(this.WikiUrl, this.WikiUrl).ToString(), TextFormat.Html)));

                return props;
            }
        }

        public IReadOnlyList<TitledItem<FormattedText>> DisplayBlocks => [];

        /// <summary>
        /// Follows the same platform rule as GetStoragePath, but without the folder and also
        /// treating a whitespace platform as the default; for example nokogiri 1.15.0 on
        /// x86_64-linux gives "nokogiri-1.15.0-x86_64-linux.gem".
        /// </summary>
        public string FileName => string.IsNullOrWhiteSpace(this.Platform) || this.Platform.Equals("ruby", StringComparison.OrdinalIgnoreCase) ? $"{this.Name}-{this.Version}.gem" : $"{this.Name}-{this.Version}-{this.Platform}.gem";
        /// <summary>
        /// The URL is relative, for example "gems/rake-13.0.6.gem".
        /// </summary>
        public string DownloadUrl => "gems/" + this.FileName;
    }

    // this supports export/import serialization
    private sealed class CollectionWrapper<T>(ICollection<T> collection) : ICollection
    {
        public int Count => collection.Count;
        public bool IsSynchronized => false;
        public object SyncRoot => null!;

        /// <summary>
        /// The target array is cast to T[], so an array of any other element type throws
        /// InvalidCastException.
        /// </summary>
        public void CopyTo(Array array, int index) => collection.CopyTo((T[])array, index);

        public IEnumerator GetEnumerator() => collection.GetEnumerator();
    }

    /// <summary>
    /// Holds the compacted infos of one gem and caches the version list built from them until a new
    /// info arrives.
    /// </summary>
    private sealed class CompactedGemInfo
    {
        private readonly SortedSet<RubyGemInfo> infos = [];
        private CompactGemVersionList? versionList;

        public IReadOnlyCollection<RubyGemInfo> Infos => this.infos;

        public CompactGemVersionList GetVersionList(string name)
        {
            // Once a list is cached, later calls return it as is, so the name given on the first
            // call is the one kept.
            if (this.versionList is not null)
                return this.versionList;

            // The list pairs the sorted set of versions with the MD5 hash that GetInfoMD5Hash
            // computes over all the infos.
            return this.versionList = new CompactGemVersionList(name, this.Infos.Select(i => i.Version).ToImmutableSortedSet(), this.Infos.GetInfoMD5Hash());
        }

        /// <summary>
        /// A list set here is replaced by a freshly built one once Add accepts a new info.
        /// </summary>
        public void SetVersionList(CompactGemVersionList value) => this.versionList = value;

        public void Add(RubyGemInfo info)
        {
            // SortedSet.Add returns false for an info already present, so a duplicate leaves the
            // cached list in place.
            if (this.infos.Add(info))
                this.versionList = null;
        }
    }
}
