/*
 * Tests the feed core end to end: feed verification, retention, health checks, the asset feed,
 * compliance policies, connectors, the cached index file and CVSS 3.1 scores, followed by the
 * parsing and selection rules those jobs depend on. Most facts build a real feed through the
 * helpers below, change its stored files or configuration directly, then run the job and assert on
 * its log texts, status code and the state read back. Log output is captured in the in-memory
 * ListLog sink. Whenever a test changes a licence, policy, feed or connector, it invalidates the
 * matching cache before reading again.
 */
using System.IO.Compression;
using System.Text;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Executions;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Assets;
using Privobex.AlreFen.Feeds.HealthCheck;
using Privobex.AlreFen.Feeds.Npm;
using Privobex.AlreFen.Feeds.Universal;
using Privobex.AlreFen.Licenses;
using Privobex.AlreFen.Policies;
using Privobex.AlreFen.Vulnerabilities;
using Privobex.Diagnostics;
using Privobex.Serialization;
using Xunit;

namespace AlreFen.Tests;

/// <summary>
/// The feed core through the core's own classes against the test database: feed verification, retention,
/// health check, the asset feed, compliance policies, the connector core and CVSS 3.1 scores; then the rules these rest on.
/// </summary>
[Collection("AlreFenCore")]
public class FeedCoreTests
{
    private static void Init() => TestDatabase.InitCore();

    /// <summary>
    /// Builds a Universal feed holding one package per (name, version) pair, all in the same group.
    /// Each package carries a single file whose text is its name followed by its version, so every
    /// stored file differs from the others. That keeps the hash and file-lookup tests unambiguous.
    /// </summary>
    private static async Task<UPackFeed> UniversalFeedAsync(params (string Name, string Version)[] packages)
    {
        var feed = NewFeed<UPackFeed>("Universal");
        foreach (var (n, v) in packages)
            await feed.AddPackageAsync(new MemoryStream(FeedTypesUniversalVsixBowerComposerCargoPubConanTerraformTests.UPack("acme", n, v, ("package/a.txt", n + v))));
        return feed;
    }

    /// <summary>
    /// Finds the one stored file whose name matches the pattern anywhere under the feed's storage.
    /// Single throws when there are zero or several matches, so a pattern such as "alpha*" must
    /// pick out exactly one package file.
    /// </summary>
    private static string StoredFile(Feed feed, string fileName) => Directory.EnumerateFiles(feed.StoragePath, fileName, SearchOption.AllDirectories).Single();

    /// <summary>
    /// Collects every logged message in memory so tests can assert on exact texts and levels.
    /// </summary>
    private sealed class ListLog : ILogSink
    {
        public readonly List<IMessage> Messages = [];
        /// <summary>
        /// The lock guards the list in case a job logs from several tasks at once; List is not
        /// thread-safe.
        /// </summary>
        public void Log(IMessage message) { lock (this.Messages) this.Messages.Add(message); }
        public IEnumerable<string> Texts => this.Messages.Select(m => m.Message);
    }

    // ---- verify a feed ----

    [Fact]
    public async Task VerifyFeed_RepairsHashes_DeletesMissingOnlyWhenAsked()
    {
        // Breaks both packages on disk: alpha keeps a file with new content, and beta's file is
        // removed entirely.
        using var feed = await UniversalFeedAsync(("alpha", "1.0.0"), ("beta", "1.0.0"));
        File.WriteAllText(StoredFile(feed, "alpha*"), "changed");
        File.Delete(StoredFile(feed, "beta*"));

        var (kept, log) = await RunAsync(new VerifyFeedExecution { FeedId = feed.FeedId });
        // a file that cannot be opened is logged as an error (the run ends with E), a changed file only gets its hashes updated (warnings)
        Assert.Equal("E", kept.ExecutionStatus_Code);
        // The missing beta file is expected to produce the "Could not open" entry, at a different
        // level from the hash-update entry for alpha.
        Assert.Contains(log, l => l.Level == 30 && l.Text.StartsWith("Could not open acme/beta/beta-1.0.0.upack"));
        Assert.Contains(log, l => l.Level == 20 && l.Text == "acme/alpha/alpha-1.0.0.upack: updating sha1 hash...");
        Assert.Contains(log, l => l.Level == 20 && l.Text.Contains("does not exist"));
        // Without DeleteMissing, the broken beta entry is kept, so both versions are still listed
        // afterwards.
        Assert.Equal(2, DB.FeedPackageVersions_GetPackageVersions(feed.FeedId).Count());

        // The second run asks for removal: beta's record goes, and the orphan check runs as its
        // own step.
        var (deleted, log2) = await RunAsync(new VerifyFeedExecution { FeedId = feed.FeedId, DeleteMissing = true });
        Assert.Equal("E", deleted.ExecutionStatus_Code);
        Assert.Contains(log2, l => l.Text.Contains("removing database entry"));
        Assert.Contains(log2, l => l.Text == "Checking for orphaned FeedPackages...");
        Assert.Null((await feed.CheckHealthAsync()).OrphanedFeedPackages);
        var left = Assert.Single(DB.FeedPackageVersions_GetPackageVersions(feed.FeedId));
        Assert.Equal("alpha", left.Package_Name);
        // Alpha's stored SHA1 now matches the rewritten content "changed", which shows that the
        // first run rehashed the file instead of rejecting it.
        Assert.Equal(System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes("changed")), left.Hash_SHA1_Bytes);
        Assert.True(DB.Feeds_GetFeed(feed.FeedId)!.Active_Indicator);
    }

    [Fact]
    public async Task VerifyAssetFeed_IndexesNewFiles_UpdatesHashes_DeletesMissing()
    {
        Init();
        using var feed = AssetFeed.GetAssetFeed(Feed.CreateNewFeed("asset" + Guid.NewGuid().ToString("N")[..8], "Asset"));
        await feed.CreateFileAsync("a/keep.txt", false, new MemoryStream("one"u8.ToArray()));
        await feed.CreateFileAsync("gone.txt", false, new MemoryStream("two"u8.ToArray()));
        // Three changes on disk: keep.txt gets new content, new.txt appears without being indexed,
        // and gone.txt is removed.
        File.WriteAllText(Path.Combine(feed.StoragePath, "a", "keep.txt"), "changed");
        File.WriteAllText(Path.Combine(feed.StoragePath, "a", "new.txt"), "new");
        File.Delete(Path.Combine(feed.StoragePath, "gone.txt"));

        var (row, log) = await RunAsync(new VerifyFeedExecution { FeedId = feed.FeedId, DeleteMissing = true });
        // For an asset feed the same changes end with status "W", not the "E" a package feed
        // reports for a missing file.
        Assert.Equal("W", row.ExecutionStatus_Code);
        Assert.Contains(log, l => l.Level == 20 && l.Text.StartsWith("Updating SHA1 hash for ") && l.Text.EndsWith("keep.txt..."));
        // The unindexed file is now indexed with its real size: "new" is 3 bytes.
        Assert.Equal(3, (await feed.GetItemAsync("a/new.txt")).Size);
        var kept = await feed.GetItemAsync("a/keep.txt");
        // "changed" is 7 bytes, so both the size and the SHA1 were refreshed from the file on
        // disk.
        Assert.Equal(7, kept.Size);
        Assert.Equal(Convert.ToHexStringLower(System.Security.Cryptography.SHA1.HashData("changed"u8)), kept.SHA1!.ToString()!.ToLowerInvariant());
        Assert.Null(await feed.GetItemAsync("gone.txt"));
    }

    // ---- retention ----

    [Fact]
    public async Task Retention_FreeEditionForcesDryRun_SelectsByKeepCountAndWildcards()
    {
        // Six versions across two packages: lib has four, one of them a prerelease, and keep-me
        // has two.
        using var feed = await UniversalFeedAsync(("lib", "1.0.0"), ("lib", "1.1.0"), ("lib", "2.0.0"), ("lib", "2.1.0-rc"), ("keep-me", "1.0.0"), ("keep-me", "0.9.0"));
        // Keeps the two newest versions per package and exempts ids matching "acme/KEEP-*". The
        // expected result shows this match ignores case, since it covers "acme/keep-me".
        DB.FeedRetentionRules_CreateOrUpdateRule(feed.FeedId, Persistence.SerializeToPersistedObjectXml(new FeedRetentionRuleConfiguration { KeepVersionCount = 2, KeepPackageIds = "acme/KEEP-*" }), true);

        // Runs once as a dry run and once as a requested real run; the assertions are identical
        // because the edition check turns the real run into a dry run.
        foreach (var dryRun in new[] { true, false })
        {
            var log = new ListLog();
            await new RetentionRunner(feed, log, 0).PerformRetentionAsync(dryRun);
            Assert.Contains("Running in dry run mode...", log.Texts);
            // The refusing licence validator makes this the free edition: even a real run is turned into a dry run.
            Assert.Contains("Feed retention is not available in AlreFen Free edition. Running retention in dry run mode...", log.Texts);
            // Keeps only the per-item "Deleting ...": lines and drops the "Deleting matching
            // packages..." header line.
            var deleting = log.Texts.Where(t => t.StartsWith("Deleting ") && t.EndsWith("...") && t != "Deleting matching packages...").ToList();
            Assert.Equal(2, deleting.Count);
            // Worked example: lib is ordered 1.0.0, 1.1.0, 2.0.0, 2.1.0-rc, and the two newest
            // (2.0.0 and 2.1.0-rc) are kept. That leaves 1.0.0 and 1.1.0, the two "lib 1." lines,
            // while keep-me is exempt.
            Assert.All(deleting, d => Assert.Contains("lib 1.", d));
            Assert.Contains(log.Texts, t => t.StartsWith("Deleted 2 packages"));
        }
        // No run deleted anything, so all six versions are still there.
        Assert.Equal(6, DB.FeedPackageVersions_GetPackageVersions(feed.FeedId).Count());

        // What a real run would do for each selected item: the feed deletes it (here the only prerelease).
        var retention = (IRetentionFeed)feed;
        // Deletes whatever this enumeration yields. The count falling from 6 to 5 shows it yields
        // a single item.
        await foreach (var item in retention.EnumerateItemsAsync(false, true))
            await retention.DeleteItemAsync(item);
        Assert.Equal(5, DB.FeedPackageVersions_GetPackageVersions(feed.FeedId).Count());
    }

    // ---- health check ----

    [Fact]
    public async Task HealthCheck_ReportsIncorrectHashesAndMissingFiles()
    {
        using var feed = await UniversalFeedAsync(("good", "1.0.0"), ("bad", "1.0.0"), ("gone", "1.0.0"));
        // A freshly written feed reports no incorrect hashes; the check returns null rather than
        // an empty list.
        Assert.Null((await feed.CheckHealthAsync()).IncorrectHashes);

        File.WriteAllText(StoredFile(feed, "bad*"), "tampered");
        File.Delete(StoredFile(feed, "gone*"));
        // Goes through the IHealthCheckFeed interface to check that the interface call gives the
        // same report as the direct one.
        var health = await ((IHealthCheckFeed)feed).CheckHealthAsync();
        // Health results name packages by package URL. The changed file shows up as an incorrect
        // hash and the removed file as a missing file.
        Assert.Equal(["pkg:upack/acme/bad@1.0.0"], health.IncorrectHashes);
        Assert.Equal(["pkg:upack/acme/gone@1.0.0"], health.MissingFiles);
        // Categories with no findings are null, not empty.
        Assert.Null(health.MissingHashes);
        Assert.Null(health.NonnormalizedVersions);
    }

    // ---- the asset feed ----

    private static async Task<string> ReadAsync(AssetFeed feed, string path)
    {
        using var s = await feed.OpenFileAsync(path);
        // Reads the whole file as text so tests can compare contents directly. The reader is not
        // disposed; only the stream is.
        return await new StreamReader(s).ReadToEndAsync();
    }

    private static MemoryStream Text(string s) => new(Encoding.UTF8.GetBytes(s));

    [Fact]
    public async Task AssetFeed_DirectoriesFilesVersionsRenameMoveDeleteAndArchives()
    {
        Init();
        var feedId = Feed.CreateNewFeed("asset" + Guid.NewGuid().ToString("N")[..8], "Asset");
        // Versioning has to be on in the stored configuration before the feed is opened, so that
        // an overwrite keeps the old content as history.
        DB.Feeds_SetFeedProperty(feedId, FeedConfiguration_Xml: Persistence.SerializeToPersistedObjectXml(new AssetFeedConfig { VersioningEnabled = true }));
        using var feed = AssetFeed.GetAssetFeed(feedId);
        Assert.True(feed.VersioningEnabled);

        await feed.CreateDirectoryAsync("docs");
        await feed.CreateFileAsync("docs/a.txt", false, Text("v1"));
        // Creating an existing path without the overwrite flag throws and leaves "v1" in place.
        // With the flag set, the next call replaces it.
        await Assert.ThrowsAsync<AssetAlreadyExistsException>(() => feed.CreateFileAsync("docs/a.txt", false, Text("v0")));
        await feed.CreateFileAsync("docs/a.txt", true, Text("v2"));
        Assert.Equal("v2", await ReadAsync(feed, "docs/a.txt"));
        var item = await feed.GetItemAsync("docs/a.txt");
        Assert.Equal(2, item.Size);

        // versions: the overwritten content is kept and can be restored
        var history = DB.Assets_GetItemHistory(item.Id);
        // One overwrite produced exactly one history entry, holding "v1".
        Assert.Single(history);
        await feed.RestoreOldVersionAsync(item, history[0]);
        Assert.Equal("v1", await ReadAsync(feed, "docs/a.txt"));

        // rename and move
        await feed.RenameItemAsync(await feed.GetItemAsync("docs/a.txt"), "b.txt");
        Assert.Null(await feed.GetItemAsync("docs/a.txt"));
        Assert.Equal("v1", await ReadAsync(feed, "docs/b.txt"));
        // The dry run only reports the target path. The actual move returns the same path, and
        // "docs" is then empty.
        Assert.Equal("other/b.txt", await feed.MoveItemAsync(await feed.GetItemAsync("docs/b.txt"), "other", dryRun: true));
        Assert.Equal("other/b.txt", await feed.MoveItemAsync(await feed.GetItemAsync("docs/b.txt"), "other"));
        Assert.Equal("v1", await ReadAsync(feed, "other/b.txt"));
        Assert.Empty(await feed.ListItemsAsync("docs"));
        await feed.CreateFileAsync("docs/sub/c.txt", false, Text("see"));
        // Renaming a directory carries its contents along, so c.txt is reachable under the new
        // name.
        await feed.RenameItemAsync(await feed.GetItemAsync("docs/sub"), "renamed");
        Assert.Equal("see", await ReadAsync(feed, "docs/renamed/c.txt"));
        await feed.DeleteDirectoryAsync("docs/renamed", true);

        // zip and tgz import, export
        await feed.ImportZipAsync("zipped", new MemoryStream(Zip(("x/y.txt", "why"), ("z.txt", "zed"))), false);
        // Listing is recursive. Each full name has its leading slash and the "zipped/" prefix cut
        // off, so only the relative paths are compared.
        Assert.Equal(["x", "x/y.txt", "z.txt"], (await feed.ListItemsAsync("zipped", true)).Select(i => i.FullName.TrimStart('/')["zipped/".Length..]).Order());
        var tgz = new MemoryStream();
        // Exports "zipped" as tgz and imports that stream again as "copied". Position is reset
        // first because the export leaves it at the end.
        await feed.ExportTgzAsync("zipped", tgz, true);
        tgz.Position = 0;
        await feed.ImportTgzAsync("copied", tgz, false);
        Assert.Equal("why", await ReadAsync(feed, "copied/x/y.txt"));
        var zip = new MemoryStream();
        await feed.ExportZipAsync("copied", zip, true);
        using (var z = new ZipArchive(new MemoryStream(zip.ToArray())))
            Assert.Equal(["x/", "x/y.txt", "z.txt"], z.Entries.Select(e => e.FullName).Order());

        // delete
        await feed.DeleteFileAsync("other/b.txt");
        Assert.Null(await feed.GetItemAsync("other/b.txt"));
        // A directory that still holds files cannot be deleted unless the recursive flag is set.
        await Assert.ThrowsAsync<DirectoryNotEmptyException>(() => feed.DeleteDirectoryAsync("copied", false));
        await feed.RenameItemAsync(await feed.GetItemAsync("copied"), "copied2");
        Assert.Equal("zed", await ReadAsync(feed, "copied2/z.txt"));
        await feed.DeleteDirectoryAsync("copied2", true);
        Assert.Null(await feed.GetItemAsync("copied2"));
        // Only the three top-level directories remain; everything else was deleted or renamed.
        Assert.Equal(["docs", "other", "zipped"], (await feed.ListItemsAsync("/")).Select(i => i.Name).Order());
    }

    // ---- compliance ----

    [Fact]
    public async Task Compliance_FeedAndSharedPolicies_LicenseRules_BasicEditionKeepsOneSharedPolicy()
    {
        Init();
        var tag = Guid.NewGuid().ToString("N")[..8];
        var feedName = "compliance" + tag;
        // The tag makes the feed, licence and policy names unique, so repeated runs against the
        // shared test database do not collide.
        var feedId = Feed.CreateNewFeed(feedName, "npm");
        FeedCache.Invalidate();

        // Creates a licence with a unique code and reloads the licence cache so that the
        // definition can be read back.
        var licenseId = DB.Licenses_CreateLicense("LIC-" + tag, "Test licence " + tag)!.Value;
        LicenseMan.InvalidateCache();
        var license = LicenseMan.GetLicenseDefinition(licenseId);

        // Creates a policy with the given other rules and a single licence rule for the test
        // licence. The null-forgiving operator lets null through as "no explicit priority".
        int NewPolicy(string name, string? priority, PolicyOtherRules rules, string ruleCode)
        {
            var id = DB.Policies_CreateOrUpdatePolicy(name, priority!, Persistence.SerializeToPersistedObjectXml(rules))!.Value;
            DB.Policies_UpdatePolicyLicenseRules(id, [new TableTypes.PolicyLicenseRuleEntry { License_Id = licenseId, Rule_Code = ruleCode }]);
            return id;
        }
        // feed policy (named after the feed) says Noncompliant; a shared policy linked to the feed says Warn and makes undetectable licences Noncompliant
        NewPolicy(feedName, null, new PolicyOtherRules(), "N");
        var shared = NewPolicy("shared-" + tag, null, new PolicyOtherRules { UndectableLicense = PolicyRule.Noncompliant }, "W");
        DB.Policies_SetFeeds(shared, feedId.ToString());
        PolicyMan.InvalidateCache();

        var policies = PolicyMan.GetFeedPolicies(new FeedId(feedId, feedName));
        // The shared policy is expected first and the feed policy second, with the evaluation
        // priorities listed next.
        Assert.Equal(["shared-" + tag, feedName], policies.Select(p => p.Name));
        Assert.Equal([5, 7], policies.Select(p => p.GetEvaluationPriority()));

        var purl = PackageVersionId.Parse("pkg:upack/acme/widget@1.0.0");
        var log = new ListLog();
        // With the licence found, the two policies disagree ("N" against "W"). The result is
        // Noncompliant, and the licence is reported as the unacceptable one.
        var report = PolicyMan.AnalyzePurl(policies, purl, [new LicenseMan.FoundLicense(purl, "S", license)], null, log: log);
        Assert.Equal(ComplianceAnalysisResult.Noncompliant, report.AnalysisResult);
        Assert.Equal(license.Id, Assert.Single(report.GetUnacceptableLicenses()).Definition.Id);

        // no licence found: the undetectable rule is Noncompliant, which without package metadata becomes Inconclusive
        var none = PolicyMan.AnalyzePurl(policies, purl, [], null, log: log);
        Assert.Equal(ComplianceAnalysisResult.Inconclusive, none.AnalysisResult);

        // a package the feed holds: the same undetectable rule stays Noncompliant
        var npmPurl = PackageVersionId.Parse("pkg:npm/widget-" + tag + "@1.0.0");
        using (var feed = (NpmFeed)Feed.GetFeed(feedId)!)
        {
            // Adds an npm package whose package.json declares the test licence code, so that the
            // feed holds real metadata for this package URL.
            await feed.AddPackageAsync(new MemoryStream(TarGz(("package/package.json", $"{{\"name\":\"widget-{tag}\",\"version\":\"1.0.0\",\"license\":\"LIC-{tag}\"}}"))));
            var local = await feed.GetStandardPackageMetadataAsync(npmPurl);
            // Here the metadata comes from the feed, so the undetectable rule gives Noncompliant
            // instead of Inconclusive.
            var known = PolicyMan.AnalyzePackage(policies, local!, [], null);
            Assert.Equal(ComplianceAnalysisResult.Noncompliant, known.AnalysisResult);
            Assert.NotEmpty(known.GetNoncomplianceIssuesDescriptions());
        }
        // the feed's own analysis, with licence detection on: the declared licence is found, and the feed policy's rule decides
        DB.Licenses_UpdateLicenseData(licenseId, SpdxIds_Csv: "LIC-" + tag);
        LicenseMan.InvalidateCache();
        // Turns licence detection on for this feed. The feed is opened again afterwards so that it
        // reads the new configuration.
        DB.Feeds_SetFeedProperty(feedId, FeedConfiguration_Xml: Persistence.SerializeToPersistedObjectXml(new FeedConfig { LicensesEnabled = true }));
        using (var feed = (NpmFeed)Feed.GetFeed(feedId)!)
        {
            var local = await feed.GetStandardPackageMetadataAsync(npmPurl);
            var analysis = await feed.GetPackageAnalysisAsync(local!, true, log);
            Assert.Contains("Found 1 licenses: LIC-" + tag, log.Texts);
            // The analysis result is "N", and the same code is stored for the package version and
            // read back.
            Assert.Equal("N", analysis.Result_Code);
            Assert.Equal("N", DB.FeedPackageVersions_GetAnalysis(feedId, analysis.PackageVersion_Id)!.Result_Code);
        }

        // the refusing licence validator makes this the Basic edition: a second shared policy is ignored
        var second = NewPolicy("shared2-" + tag, "6", new PolicyOtherRules(), "C");
        DB.Policies_SetFeeds(second, feedId.ToString());
        PolicyMan.InvalidateCache();
        var three = PolicyMan.GetFeedPolicies(new FeedId(feedId, feedName));
        // All three policies are returned; the edition limit applies only during analysis.
        Assert.Equal(3, three.Count);
        var log2 = new ListLog();
        PolicyMan.AnalyzePurl(three, purl, [new LicenseMan.FoundLicense(purl, "S", license)], null, log: log2);
        // Analysis logs that the extra shared policy is ignored, naming it.
        Assert.Contains("AlreFen Basic only supports one shared policy, ignoring policies: shared2-" + tag, log2.Texts);

        // Evaluating the licence by itself across policies gives Noncompliant.
        Assert.Equal(PolicyRule.Noncompliant, PolicyMan.AnalyzeLicense(licenseId).compliance);
    }

    [Fact]
    public void BaseFeedConfigOfATypedFeed_KeepsItsNullableSettings()
    {
        Init();
        var feedId = Feed.CreateNewFeed("npm" + Guid.NewGuid().ToString("N")[..8], "npm");
        // Writes the base FeedConfig type, not the npm-specific one, into an npm feed's stored
        // configuration.
        DB.Feeds_SetFeedProperty(feedId, FeedConfiguration_Xml: Persistence.SerializeToPersistedObjectXml(new FeedConfig { LicensesEnabled = true, DeletionRecordRetentionPeriod = 30 }));
        using var feed = Feed.GetFeed(feedId)!;
        // Reading it back through the typed feed keeps both nullable settings.
        Assert.True(feed.FeedConfig.LicensesEnabled);
        Assert.Equal(30, feed.FeedConfig.DeletionRecordRetentionPeriod);
    }

    // ---- connector core ----

    [Fact]
    public void Connector_CreateWithoutRow_FiltersAndMetadataCache_UnderTheFreeEdition()
    {
        Init();
        // A connector built straight from a type and URL has no database row, which shows as id 0.
        var connector = Connector.CreateConnector(FeedType.Npm, "https://registry.example.test/", "user", "secret");
        Assert.Equal(0, connector.ConnectorId);
        Assert.Equal("user", connector.UserName);
        // The expected exception shows that a Bower connector cannot be built this way.
        Assert.Throws<ArgumentException>(() => Connector.CreateConnector(FeedType.Bower, "https://x.test/", null, null));

        // Builds a connector from download connection info, with an API key and both allow and
        // deny filters.
        var viaInfo = Connector.CreateConnector(new Privobex.AlreFen.Executions.FeedDownloaders.FeedDownloadConnectionInfo { ConnectorType = FeedType.Npm, Url = "https://registry.example.test/", UserName = "u", ApiKey = "key", AllowFilter = ["*"], DenyFilter = ["evil*", "bad"] });
        // With an API key given, the connector uses the user name "api" and the key as password
        // instead of the supplied user name.
        Assert.Equal("api", viaInfo.UserName);
        Assert.Equal("key", viaInfo.Password);
        Assert.True(viaInfo.HasFilters);
        // Deny filters come back from the raw list with a "!" prefix, after the allow filters.
        Assert.Equal(["*", "!evil*", "!bad"], viaInfo.Config.GetRawFilters());
        // the free edition does not enforce connector filters, and never uses the metadata cache
        Assert.True(viaInfo.IsPackageIncluded("evil-package"));
        Assert.True(viaInfo.IsPackageIncluded("bad"));
        Assert.False(viaInfo.MetadataCacheEnabled);

        // A connector whose only filter is allow "*" counts as having no filters, since that one
        // filter excludes nothing.
        var allowAll = Connector.CreateConnector(FeedType.Npm, "https://registry.example.test/", null, null);
        allowAll.Config.AllowFilter = ["*"];
        Assert.False(allowAll.HasFilters);

        var config = new ConnectorConfig();
        // Raw filters are trimmed, "!" marks a deny filter, and blank entries (bare "!" or empty)
        // are dropped.
        config.SetRawFilters([" a* ", "!  b ", "!", ""]);
        Assert.Equal(["a*"], config.AllowFilter);
        Assert.Equal(["b"], config.DenyFilter);
        config.MetadataCacheEnabled = true;
        // Survives a round trip through XML. Enabling the cache without setting its limits yields
        // 30 minutes and 100 entries.
        var roundTrip = ConnectorConfig.FromXml(config.ToXml());
        Assert.Equal((30, 100), (roundTrip.MetadataCacheMinutes, roundTrip.MetadataCacheEntryCount));
        // Unparseable XML does not throw; it yields a config with default values, such as a
        // Timeout of 10.
        Assert.Equal(10, ConnectorConfig.FromXml("<not xml").Timeout);
    }

    [Fact]
    public async Task Connector_MetadataFetch_GoesDirectWhenTheCacheIsOff()
    {
        Init();
        // Gets a free port by binding a TcpListener to port 0, reading the port it was given and
        // releasing it for HttpListener. Another process could take the port in between.
        var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        var port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        using var listener = new System.Net.HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        int hits = 0;
        // Answers exactly two requests. Each answer is JSON that echoes the query string, and hits
        // counts the requests.
        var serve = Task.Run(async () =>
        {
            for (int i = 0; i < 2; i++)
            {
                var ctx = await listener.GetContextAsync();
                Interlocked.Increment(ref hits);
                var body = Encoding.UTF8.GetBytes("{\"q\":\"" + ctx.Request.Url!.Query + "\"}");
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(body);
                ctx.Response.Close();
            }
        });

        var connector = Connector.CreateConnector(FeedType.Npm, $"http://127.0.0.1:{port}/", null, null);
        Assert.False(connector.MetadataCacheEnabled);
        // The two calls send the same parameters in different orders. Both must reach the server,
        // because with the cache off nothing is served locally.
        using (var reader = await connector.GetCachedTextReaderAsync($"http://127.0.0.1:{port}/pkg?b=2&a=1", true))
            Assert.Equal("{\"q\":\"?b=2&a=1\"}", await reader.ReadToEndAsync());
        using (var response = await connector.GetCachedResponseAsync($"http://127.0.0.1:{port}/pkg?a=1&b=2"))
            Assert.StartsWith("application/json", response.ContentType);
        // The timeout keeps the test from hanging if fewer than two requests arrive.
        await serve.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(2, hits);
    }

    [Fact]
    public async Task Connector_LatestVersions_ListALocalPackageThatTheConnectorAlsoServesOnce()
    {
        var hello = FeedTypesUniversalVsixBowerComposerCargoPubConanTerraformTests.UPack("acme", "hello", "1.0.0", ("package/a.txt", "hello"));
        // Two packages in a temporary directory form the remote source the connector reads from.
        // hello is also added to the local feed below.
        var dir = Directory.CreateTempSubdirectory("alrefen-upack-").FullName;
        File.WriteAllBytes(Path.Combine(dir, "hello-1.0.0.upack"), hello);
        File.WriteAllBytes(Path.Combine(dir, "other-2.0.0.upack"), FeedTypesUniversalVsixBowerComposerCargoPubConanTerraformTests.UPack("acme", "other", "2.0.0", ("package/a.txt", "other")));
        using var registry = StandIn.Registry("upack_feed.py", dir);
        using var feed = NewFeedWithConnector<UPackFeed>("Universal", registry.Url + "upack/Remote/");
        await feed.AddPackageAsync(new MemoryStream(hello));

        var listed = await ToListAsync(feed.GetLatestPackageVersionsAsync());
        // hello exists both locally and remotely but is listed once, as Local. other exists only
        // remotely and is listed as Remote.
        Assert.Equal(["acme/hello 1.0.0 Local", "acme/other 2.0.0 Remote"], listed.Select(p => $"{p.PUrl.Name.Group}/{p.PUrl.Name.Name} {p.Version} {p.PackageState}").Order());
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// A minimal cached index with one Items table, used to exercise the index file manager. Its
    /// schema version is read from the mutable static Version, so the test can simulate a schema
    /// change between opens.
    /// </summary>
    private sealed class TestIndex(System.Data.SQLite.SQLiteConnection conn, Dictionary<string, string?> config, Connector connector)
        : CachedIndexFile(conn, config, connector), ICachedIndexFile<TestIndex, Privobex.AlreFen.Feeds.Rpm.RpmConnector>
    {
        public static int Version = 2;
        public static int CurrentSchemaVersion => Version;
        public static string InitializeScript => "CREATE TABLE Items (Name TEXT);";
        /// <summary>
        /// The null-forgiving operator only bridges the nullability difference between the two
        /// dictionary types.
        /// </summary>
        public static TestIndex Attach(System.Data.SQLite.SQLiteConnection connection, Dictionary<string, string> config, Privobex.AlreFen.Feeds.Rpm.RpmConnector connector) => new(connection, config!, connector);
        public new Dictionary<string, string?> Config => base.Config;
        public long Count() { using var c = new System.Data.SQLite.SQLiteCommand("SELECT COUNT(*) FROM Items", this.Connection); return (long)c.ExecuteScalar()!; }
        public void Add(string n) { using var c = new System.Data.SQLite.SQLiteCommand("INSERT INTO Items VALUES (@n)", this.Connection); c.Parameters.AddWithValue("@n", n); c.ExecuteNonQuery(); }
    }

    [Fact]
    public void CachedIndexFileMan_CreatesLocksAndRecreatesOnNewerSchema()
    {
        Init();
        // Creates an RPM connector row so that the manager has a real connector id to build the
        // file path from.
        var connectorId = DB.Connectors_CreateOrUpdateConnector("RPM", "rpmconn" + Guid.NewGuid().ToString("N")[..8], "https://rpm.example.test/", new ConnectorConfig().ToXml())!.Value;
        var connector = (Privobex.AlreFen.Feeds.Rpm.RpmConnector)Connector.GetConnector(DB.Connectors_GetConnector(connectorId));
        var path = CachedIndexFileMan.GetIndexFilePath(connectorId);
        // The index file sits in a per-connector directory named "C" followed by the id.
        Assert.EndsWith(Path.Combine("Connectors", "C" + connectorId, "index.sqlite3"), path);

        TestIndex.Version = 2;
        using (var index = CachedIndexFileMan.OpenIndexFile<Privobex.AlreFen.Feeds.Rpm.RpmConnector, TestIndex>(connector))
        {
            Assert.True(File.Exists(path));
            // A new file records its schema version in its config table.
            Assert.Equal("2", index.Config["SchemaVersion"]);
            Assert.True(index.RequestExclusiveLock("test"));
            index.UpdateStatus("adding");
            index.Add("one");
            // Releasing with true commits the insert of "one". The second release, with false,
            // discards "two", which leaves one row.
            index.ReleaseExclusiveLock(true);
            Assert.True(index.RequestExclusiveLock("test"));
            index.Add("two");
            index.ReleaseExclusiveLock(false);
            Assert.Equal(1, index.Count());
        }
        // Opening again through the manager instance instead of the static helper reads the same
        // file, and the committed row is still there.
        using (var index = new CachedIndexFileMan<Privobex.AlreFen.Feeds.Rpm.RpmConnector, TestIndex>(connector).OpenIndexFile())
            Assert.Equal(1, index.Count());

        // another schema version that cannot be upgraded: the cache file is made anew
        TestIndex.Version = 3;
        // Version 3 does not match the stored 2, so the file is recreated. The new schema is
        // recorded and the table is empty.
        using (var index = CachedIndexFileMan.OpenIndexFile<Privobex.AlreFen.Feeds.Rpm.RpmConnector, TestIndex>(connector))
        {
            Assert.Equal("3", index.Config["SchemaVersion"]);
            Assert.Equal(0, index.Count());
        }
    }

    // ---- CVSS 3.1 ----

    [Theory]
    [InlineData("CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:U/C:H/I:H/A:H", 9.8)]
    [InlineData("CVSS:3.1/AV:N/AC:L/PR:L/UI:N/S:C/C:H/I:H/A:H", 9.9)]
    [InlineData("CVSS:3.1/S:C/C:L/I:L/A:N/AV:N/AC:L/PR:N/UI:R", 6.1)]
    [InlineData("CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:U/C:N/I:N/A:N", 0.0)]
    public void Cvss31_BaseScoreFromVector(string vector, double score)
    {
        var cvss = CVSS31.Parse(vector);
        // Scores are decimals. The double from InlineData is converted, so 9.8 is compared as an
        // exact decimal.
        Assert.Equal((decimal)score, cvss.CalculateBaseScore());
        // Formatting the vector and parsing it again must give the same score.
        Assert.Equal((decimal)score, CVSS31.Parse(cvss.ToString()).CalculateBaseScore());
    }

    [Theory]
    [InlineData("CVSS:3.0/AV:N/AC:L/PR:N/UI:N/S:U/C:H/I:H/A:H")]
    [InlineData("CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:U/C:H/I:H")]
    [InlineData("CVSS:3.1/AV:N/AV:N/AC:L/PR:N/UI:N/S:U/C:H/I:H/A:H")]
    [InlineData("CVSS:3.1/AV:X/AC:L/PR:N/UI:N/S:U/C:H/I:H/A:H")]
    public void Cvss31_RejectsBadVectors(string vector)
    {
        // TryParse and Parse have to agree: false in one case, FormatException in the other.
        Assert.False(CVSS31.TryParse(vector, out _));
        Assert.Throws<FormatException>(() => CVSS31.Parse(vector));
    }

    // ---- rules the jobs rest on ----

    // Retention selection: each rule filters names (group/name) and versions by comma lists where only * is a wildcard
    // (? is literal), then keeps the newest versions per package; a package with no more versions than the keep count loses none.
    [Theory]
    [InlineData("DeletePackageIds=acme/lib", "lib 1.0.0,lib 1.1.0,lib 2.0.0,lib 2.1.0-rc")]
    [InlineData("DeletePackageIds=lib", "")]
    [InlineData("DeletePackageIds=*-me, ACME/Lib", "keep-me 0.9.0,keep-me 1.0.0,lib 1.0.0,lib 1.1.0,lib 2.0.0,lib 2.1.0-rc")]
    [InlineData("DeletePrereleaseVersions", "lib 2.1.0-rc")]
    [InlineData("DeleteVersions=1.*;KeepVersions=1.1.*", "keep-me 1.0.0,lib 1.0.0")]
    [InlineData("KeepVersionCount=3", "lib 1.0.0")]
    [InlineData("KeepVersionCount=4", "")]
    [InlineData("KeepVersionCount=1;KeepPackageIds=*keep*", "lib 1.0.0,lib 1.1.0,lib 2.0.0")]
    [InlineData("DeletePackageIds=acme/keep*;KeepPackageIds=acme/keep?me", "keep-me 0.9.0,keep-me 1.0.0")]
    [InlineData("TriggerDownloadCount=0", "")]
    public async Task Rules_RetentionSelection(string rule, string expected)
    {
        using var feed = await UniversalFeedAsync(("lib", "1.0.0"), ("lib", "1.1.0"), ("lib", "2.0.0"), ("lib", "2.1.0-rc"), ("keep-me", "1.0.0"), ("keep-me", "0.9.0"));
        var config = new FeedRetentionRuleConfiguration();
        foreach (var part in rule.Split(';'))
        {
            var kv = part.Split('=');
            var prop = typeof(FeedRetentionRuleConfiguration).GetProperty(kv[0])!;
            // A part without "=" is a flag and sets true. Otherwise, string properties take the
            // text and all others get int.Parse, so each rule name must be a property of this
            // exact type.
            prop.SetValue(config, kv.Length == 1 ? true : prop.PropertyType == typeof(string) ? kv[1] : int.Parse(kv[1]));
        }
        DB.FeedRetentionRules_CreateOrUpdateRule(feed.FeedId, Persistence.SerializeToPersistedObjectXml(config), true);

        var log = new ListLog();
        await new RetentionRunner(feed, log, 0).PerformRetentionAsync(true);
        // Cuts off the "Deleting " prefix and the trailing "..." and drops the group, leaving
        // "name version" pairs to compare in sorted order.
        var deleted = log.Texts.Where(t => t.StartsWith("Deleting ") && t != "Deleting matching packages...").Select(t => t["Deleting ".Length..^3].Replace("acme/", ""));
        Assert.Equal(expected, string.Join(",", deleted.Order()));
    }

    // Version parsing and ordering: numeric parts, prereleases, text that does not parse, the unspecified version.
    [Fact]
    public void Rules_VersionParsingOrderingAndFlags()
    {
        var v = (string s) => PackageVersion<SemanticVersion2>.Parse(s);
        // Numeric parts compare as numbers: 10 > 2, although "1.10.0" sorts before "1.2.0" as
        // text.
        Assert.True(v("1.10.0") > v("1.2.0"));
        Assert.True(v("1.0.0-rc.1") < v("1.0.0"));
        // Numeric prerelease identifiers also compare as numbers, so rc.10 comes after rc.2.
        Assert.True(v("1.0.0-rc.10") > v("1.0.0-rc.2"));
        // Build metadata after "+" has no effect on equality.
        Assert.Equal(v("1.0.0+build"), v("1.0.0+other"));
        Assert.Equal(["0.9.0", "1.0.0-alpha", "1.0.0", "1.2.0", "1.10.0"], new[] { "1.10.0", "1.0.0", "0.9.0", "1.2.0", "1.0.0-alpha" }.Select(v).Order().Select(x => x.ToString()));

        // Text that does not parse still yields a value: it is marked invalid, is not a
        // prerelease, and keeps its text as the normalized string.
        var bad = v("not-a-version");
        Assert.False(bad.Valid);
        Assert.False(bad.IsPrerelease);
        Assert.Equal("not-a-version", bad.ToNormalizedUniqueString());
        // Invalid versions compare equal regardless of case.
        Assert.Equal(v("NOT-A-VERSION"), bad);
        Assert.True(v("1.0.0-beta").IsPrerelease);
        Assert.False(PackageVersion<SemanticVersion2>.TryParse("", out _));

        var unspecified = PackageVersion<SemanticVersion2>.Unspecified;
        Assert.True(unspecified.IsUnspecified);
        // The unspecified version sorts below any real version, and null sorts below any version.
        Assert.True(v("0.0.1").CompareTo(unspecified) > 0);
        Assert.True(PackageVersion.Compare(null, v("0.0.1")) < 0);
        // Comparing versions of two different version schemes throws instead of returning an
        // order.
        Assert.Throws<ArgumentException>(() => v("1.0.0").CompareTo((PackageVersion)PackageVersion<Privobex.AlreFen.Feeds.Pub.SemanticVersion2Rc1>.Parse("1.0.0")));
    }

    // Package URLs: group, escaped version, qualifier, and what does not parse.
    [Theory]
    [InlineData("pkg:npm/left-pad@1.3.0", "npm", null, "left-pad", "1.3.0", "")]
    [InlineData("pkg:upack/acme/tools/hello@1.0.0%2Bbuild.5", "upack", "acme/tools", "hello", "1.0.0+build.5", "")]
    [InlineData("pkg:upack/acme%2Ftools/hello@2.0.0", "upack", "acme/tools", "hello", "2.0.0", "")]
    [InlineData("pkg:rpm/bash@5.1-2?arch=x86_64", "rpm", null, "bash", "5.1-2", "arch=x86_64")]
    [InlineData("pkg:deb/libstdc%2B%2B6@12.2.0-14", "deb", null, "libstdc++6", "12.2.0-14", "")]
    public void Rules_PUrlRoundTrips(string text, string type, string? group, string name, string version, string qualifier)
    {
        var id = PackageVersionId.Parse(text);
        Assert.Equal((type, group, name, version, qualifier), (id.Name.Type, id.Name.Group, id.Name.Name, id.Version, id.Qualifier.ToString()));
        // Printing the id and parsing it again gives an equal id. The PUrl form prints the same
        // text.
        Assert.Equal(id, PackageVersionId.Parse(id.ToString()));
        var purl = PUrl.Parse(text);
        Assert.Equal(id.ToString(), purl.ToString());
        Assert.Equal(group == null ? name : group + "/" + name, purl.GroupAndName);
        Assert.Equal(id, PackageVersionId.FromPUrl(purl));
        // Dropping the qualifier leaves it empty, with name and version unchanged.
        Assert.True(id.WithoutQualifier().Qualifier.IsEmpty);
    }

    [Theory]
    [InlineData("")]
    [InlineData("pkg:npm/left-pad")]
    [InlineData("pkg:npm/left-pad@")]
    [InlineData("left-pad@1.0.0")]
    public void Rules_PUrlRejects(string text)
    {
        Assert.False(PackageVersionId.TryParse(text, out _));
        Assert.Throws<FormatException>(() => PUrl.Parse(text));
    }
}
