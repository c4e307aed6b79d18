/*
 * Tests that build real .deb, .rpm and .apk packages with system tools into temporary trees, lay
 * those trees out as static repositories, serve them with StandIn.StaticFiles, and point feeds
 * with connectors at them. Each test builds the remote tree first, then starts the server, then
 * creates the feed, so the connector's first read of the index sees the finished tree. Later
 * changes to a tree reach the feed only after CachedIndexFileMan.QueueBackgroundUpdate, which the
 * tests confirm by polling the connector's SQLite index file through IndexedNames and
 * WaitForAsync. All trees live under one temporary directory that Dispose removes, and each GpgKey
 * keeps its own keyring home.
 */
using System.Data.SQLite;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Executions;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Apk;
using Privobex.AlreFen.Feeds.Debian;
using Privobex.AlreFen.Feeds.Debian2;
using Privobex.AlreFen.Feeds.Rpm;
using Privobex.AlreFen.ScheduledTasks;
using Xunit;

namespace AlreFen.Tests;

/// <summary>
/// Connectors of the Debian2, legacy Debian, RPM and APK feed types against static trees laid out here from packages built
/// here (dpkg-deb + dpkg-scanpackages + apt-ftparchive + gpg, rpmbuild + createrepo_c, an APK feed's own APKINDEX), the RPM
/// import execution run by the dispatcher, and the Debian connector cleanup run from its ScheduledTasks row.
/// </summary>
[Collection("AlreFenCore")]
public sealed class ConnectorsDebianRpmApkTests : IDisposable
{
    /// <summary>The trees and packages a test lays out, removed when it ends.</summary>
    private readonly string work = Directory.CreateTempSubdirectory("alrefen-dra-").FullName;

    /// <summary>
    /// Deletes recursively, which removes every tree TempDir made, including the rpmbuild and
    /// dpkg-deb build trees.
    /// </summary>
    public void Dispose() => Directory.Delete(this.work, true);

    [Fact]
    public async Task Debian2_ConnectorServesRemotePackagesBesideLocalOnes()
    {
        var root = TempDir();
        // The remote .deb bytes are kept so the download can be compared byte for byte and its
        // length checked against the reported Size.
        var remoteDeb = File.ReadAllBytes(Deb(root + "/pool/main", "remote-hello", "1.0-1"));
        Deb(root + "/pool/main", "remote-other", "2.0-1");
        // A null key leaves the Release unsigned; this connector is given no trusted keys.
        DebianRepo(root, null);
        using var server = StandIn.StaticFiles(root);
        // Distro and Components select dists/stable and main, the only suite and component
        // DebianRepo writes; cacheConnectors lets the later download move the package from Remote
        // to Cached.
        var feed = NewFeedWithConnector<Debian2Feed>("Debian2", server.Url, new ConnectorConfig { Distro = "stable", Components = "main" }, cacheConnectors: true);
        var install = new PackageInstallContext { Distribution = "stable", Component = "main" };
        // The local package is added under the same distribution and component as the remote ones,
        // so both appear in one search and one Packages index.
        await feed.AddPackageAsync(new MemoryStream(File.ReadAllBytes(Deb(TempDir(), "local-hello", "3.0-1"))), InstallPackageOptions.Default, install);

        // A null query with a limit of 100 lists everything: one local and two remote names, each
        // result a group whose first entry carries the name.
        var all = await feed.SearchLatestPackagesAsync(null, 100, true);
        Assert.Empty(all.Errors);
        Assert.Equal(["local-hello", "remote-hello", "remote-other"], all.Results.Select(g => g[0].Name).Order());
        Assert.Equal("remote-other", Assert.Single((await feed.SearchLatestPackagesAsync("other", 100, true)).Results)[0].Name);

        // amd64 is the only architecture Deb writes into the control file, so it is the one the
        // remote entry carries.
        var purl = Debian2Feed.GetPUrl("remote-hello", "1.0-1", "amd64", "stable", "main");
        var remote = await feed.GetPackageAsync(purl);
        Assert.Equal(FeedPackageState.Remote, remote!.PackageState);
        Assert.Equal("remote-hello greeting", remote.Summary);
        // Size comes from the remote index entry, so it must match the file that dpkg-deb built.
        Assert.Equal(remoteDeb.Length, remote.Size);
        using (var download = await feed.DownloadPackageAsync(remote, null, installContext: install))
            Assert.Equal(remoteDeb, ReadAll(download!));
        // Reading the same purl again with false as the second argument now reports Cached, not
        // Remote, after the download above.
        Assert.Equal(FeedPackageState.Cached, (await feed.GetPackageAsync(purl, false))!.PackageState);

        var index = new MemoryStream();
        // The index for stable/main/amd64 mixes local and remote entries, and the remote Filename
        // is rewritten to the feed's own pool layout rather than the upstream pool/main path.
        await feed.WritePackageIndexAsync(index, "stable", "main", "amd64");
        var packages = Encoding.UTF8.GetString(index.ToArray());
        Assert.Contains("Package: local-hello\n", packages);
        Assert.Contains("Package: remote-other\n", packages);
        Assert.Contains("Filename: pool/stable/main/amd64/remote-other/remote-other_2.0-1_amd64.deb\n", packages);

        var connectorId = feed.Connectors.Single().ConnectorId;
        // The connector's index file holds only the two remote names; the local package is not in
        // it.
        Assert.Equal(["remote-hello", "remote-other"], IndexedNames(connectorId));
        Deb(root + "/pool/main", "remote-new", "1.0-1");
        // Rebuilding the tree with a third package changes nothing until the update below is
        // queued, so the wait shows the background refresh picked it up.
        DebianRepo(root, null);
        CachedIndexFileMan.QueueBackgroundUpdate(connectorId);
        await WaitForAsync(() => IndexedNames(connectorId).Contains("remote-new"));
    }

    [Fact]
    public async Task LegacyDebian_ConnectorChecksSignedReleaseAndCachesDownload()
    {
        using var gpg = new GpgKey();
        var root = TempDir();
        var remoteDeb = File.ReadAllBytes(Deb(root + "/pool/main", "remote-hello", "1.0-1"));
        // Signing writes both InRelease and Release.gpg beside Release.
        DebianRepo(root, gpg);
        using var server = StandIn.StaticFiles(root);
        // The connector URL is the base URL followed by the suite and component, separated by
        // spaces.
        var feed = NewLegacyDebianFeed(server.Url + " stable main", gpg.PublicKey);
        await feed.InstallPackageAsync("main", new MemoryStream(File.ReadAllBytes(Deb(TempDir(), "local-hello", "3.0-1"))), InstallPackageOptions.Default);

        Assert.Equal(["local-hello", "remote-hello"], (await feed.GetAllPackagesAsync()).Select(p => p.Name).Order());
        var search = await feed.SearchPackagesAsync("remote", 10, true);
        Assert.Empty(search.Errors);
        // Search results name the package with its architecture appended after a colon.
        Assert.Equal("remote-hello:amd64", Assert.Single(search.Results).Name);
        var remote = await feed.TryGetPackageVersionAsync("main", "remote-hello", "amd64", "1.0-1");
        Assert.Equal(remoteDeb.Length, remote!.Size);
        Assert.Equal(["main"], feed.ListComponents());

        // The first open goes through the connector; the second, with DoNotUseConnectors, still
        // returns the same bytes, so the first open left a local copy.
        using (var download = await feed.OpenPackageAsync(new ReplicationPackageId("main", "remote-hello", "1.0-1", "amd64"), OpenPackageOptions.Default))
            Assert.Equal(remoteDeb, ReadAll(download!));
        using (var cached = await feed.OpenPackageAsync(new ReplicationPackageId("main", "remote-hello", "1.0-1", "amd64"), OpenPackageOptions.DoNotUseConnectors))
            Assert.Equal(remoteDeb, ReadAll(cached!));

        // A Release signed by a key the feed does not trust is refused.
        using var other = new GpgKey();
        // Same server and same signed tree, but the feed trusts only a different key.
        var untrusted = NewLegacyDebianFeed(server.Url + " stable main", other.PublicKey);
        var ex = await Assert.ThrowsAsync<PartialDebianResultException>(() => untrusted.GetAllPackagesAsync());
        // The failure comes wrapped in PartialDebianResultException with exactly one inner
        // exception.
        Assert.Contains("No trusted signatures", ex.InnerExceptions.Single().Message);
    }

    [Fact]
    public async Task Rpm_ConnectorServesRemotePackagesAndMergesThemIntoRepodata()
    {
        var root = TempDir();
        var remoteRpm = File.ReadAllBytes(Rpm(root, "remote-rpm", "1.0"));
        Rpm(root, "remote-other", "2.0");
        // createrepo_c writes the repodata the connector reads.
        Run("createrepo_c", null, root);
        using var server = StandIn.StaticFiles(root);
        // The RPM connector is created without a ConnectorConfig.
        var feed = NewFeedWithConnector<RpmFeed>("RPM", server.Url, cacheConnectors: true);
        await feed.AddPackageAsync(new MemoryStream(File.ReadAllBytes(Rpm(TempDir(), "local-rpm", "3.0"))));

        var all = await feed.SearchLatestPackagesAsync(null, 100, true);
        Assert.Empty(all.Errors);
        Assert.Equal(["local-rpm", "remote-other", "remote-rpm"], all.Results.Select(g => g[0].Name).Order());
        Assert.Equal("remote-other", Assert.Single((await feed.SearchLatestPackagesAsync("other", 100, true)).Results)[0].Name);

        // The version is "1.0-1" because the spec that Rpm writes fixes Release at 1.
        var purl = RpmFeed.CreatePUrl("noarch", "remote-rpm", "1.0-1");
        var remote = await feed.GetPackageAsync(purl);
        Assert.Equal(FeedPackageState.Remote, remote!.PackageState);
        Assert.Equal("remote-rpm summary", remote.Summary);
        using (var download = await feed.DownloadPackageAsync(remote, null))
            Assert.Equal(remoteRpm, ReadAll(download!));
        Assert.Equal(FeedPackageState.Cached, (await feed.GetPackageAsync(purl, false))!.PackageState);

        // The primary record's SHA-256 names its file, repodata/<hex>-primary.xml.gz, and the
        // unzipped XML lists both the local and a remote package.
        var primary = (await feed.EnsureIndexAsync()).Single(d => d.DataType_Name == "primary");
        using (var gz = new GZipStream((await feed.FileSystem.OpenReadAsync($"repodata/{Convert.ToHexStringLower(primary.SHA256_Bytes!)}-primary.xml.gz"))!, CompressionMode.Decompress))
        {
            var xml = new StreamReader(gz).ReadToEnd();
            Assert.Contains("<name>local-rpm</name>", xml);
            Assert.Contains("<name>remote-other</name>", xml);
        }

        var connectorId = feed.Connectors.Single().ConnectorId;
        Assert.Equal(["remote-other", "remote-rpm"], IndexedNames(connectorId));
        Rpm(root, "remote-new", "1.0");
        // --update regenerates the repodata in place to add remote-new.
        Run("createrepo_c", null, "--update", root);
        CachedIndexFileMan.QueueBackgroundUpdate(connectorId);
        await WaitForAsync(() => IndexedNames(connectorId).Contains("remote-new"));
    }

    [Fact]
    public async Task Apk_ConnectorServesRemotePackagesAndMergesThemIntoApkIndex()
    {
        // The remote repository: .apk files and the APKINDEX.tar.gz that an APK feed of its own writes for them.
        var root = TempDir();
        var upstream = NewFeed<ApkFeed>("APK");
        // The second element of the tuple is not used here.
        var (remoteApk, _) = FeedTypesDockerHelmDebianRpmApkCondaCranTests.Packages.Apk("remote-apk", "1.0-r0");
        foreach (var (name, apk) in new[] { ("remote-apk-1.0-r0.apk", remoteApk), ("remote-other-2.0-r0.apk", FeedTypesDockerHelmDebianRpmApkCondaCranTests.Packages.Apk("remote-other", "2.0-r0").Apk) })
        {
            await upstream.AddPackageAsync(new MemoryStream(apk));
            File.WriteAllBytes(Path.Combine(root, name), apk);
        }
        using (var index = File.Create(Path.Combine(root, "APKINDEX.tar.gz")))
            await upstream.WriteApkIndexBinaryAsync("x86_64", index);
        using var server = StandIn.StaticFiles(root);
        var feed = NewFeedWithConnector<ApkFeed>("APK", server.Url, cacheConnectors: true);
        await feed.AddPackageAsync(new MemoryStream(FeedTypesDockerHelmDebianRpmApkCondaCranTests.Packages.Apk("local-apk", "3.0-r0").Apk));

        var all = await feed.SearchLatestPackagesAsync(null, 100, true);
        Assert.Empty(all.Errors);
        Assert.Equal(["local-apk", "remote-apk", "remote-other"], all.Results.Select(g => g[0].Name).Order());
        Assert.Equal("remote-other", Assert.Single((await feed.SearchLatestPackagesAsync("other", 100, true)).Results)[0].Name);

        var purl = new PackageVersionId(new PackageNameId(FeedType.Apk, "remote-apk"), "1.0-r0", "arch=x86_64");
        var remote = await feed.GetPackageAsync(purl);
        Assert.Equal(FeedPackageState.Remote, remote!.PackageState);
        // The description comes from the package the shared helper builds.
        Assert.Equal("A greeter", remote.Manifest["pkgdesc"]);
        using (var download = await feed.DownloadPackageAsync(remote, null))
            Assert.Equal(remoteApk, ReadAll(download!));
        Assert.Equal(FeedPackageState.Cached, (await feed.GetPackageAsync(purl, false))!.PackageState);

        var output = new MemoryStream();
        // The feed's own index for x86_64 lists local and remote entries together.
        await feed.WriteApkIndexBinaryAsync("x86_64", output);
        var apkIndex = ReadApkIndex(output.ToArray());
        Assert.Contains("P:local-apk\n", apkIndex);
        Assert.Contains("P:remote-other\n", apkIndex);
    }

    /// <summary>Blank lines past the one that ends an APKINDEX entry (or opening the index) do not end the reading.</summary>
    [Fact]
    public async Task Apk_ConnectorReadsEveryEntryOfAnIndexWithExtraBlankLines()
    {
        var root = TempDir();
        var upstream = NewFeed<ApkFeed>("APK");
        foreach (var (name, version) in new[] { ("remote-apk", "1.0-r0"), ("remote-other", "2.0-r0") })
            await upstream.AddPackageAsync(new MemoryStream(FeedTypesDockerHelmDebianRpmApkCondaCranTests.Packages.Apk(name, version).Apk));
        var index = new MemoryStream();
        await upstream.WriteApkIndexBinaryAsync("x86_64", index);
        // Two blank lines open the index, and each blank line between entries becomes two, giving
        // three newlines between entries.
        var text = "\n\n" + ReadApkIndex(index.ToArray()).Replace("\n\n", "\n\n\n");
        // Repacked as a tar.gz holding only the APKINDEX entry.
        File.WriteAllBytes(Path.Combine(root, "APKINDEX.tar.gz"), FeedTypesDockerHelmDebianRpmApkCondaCranTests.Packages.TarGz(("APKINDEX", text)));
        using var server = StandIn.StaticFiles(root);
        // No cacheConnectors here; the test only reads the index.
        var feed = NewFeedWithConnector<ApkFeed>("APK", server.Url);

        var all = await feed.SearchLatestPackagesAsync(null, 100, true);
        Assert.Empty(all.Errors);
        Assert.Equal(["remote-apk", "remote-other"], all.Results.Select(g => g[0].Name).Order());
    }

    /// <summary>A failed index update takes each of these connectors' own error path (the index disposed, the error rethrown) to the feed's search.</summary>
    [Theory]
    [InlineData("Debian2")]
    [InlineData("RPM")]
    [InlineData("APK")]
    public async Task Connector_UnreachableUrlReportsItsError(string type)
    {
        // The same config goes to all three types; the feed is typed as the base Feed, so the
        // search needs the cast below.
        var feed = NewFeedWithConnector<Feed>(type, Unreachable, new ConnectorConfig { Distro = "stable" });
        // Exactly one error comes back, and it carries the connection failure text.
        Assert.Contains("Connection refused", Assert.Single((await ((IBrowsablePackageFeed)feed).SearchPackagesAsync("x", 10, true)).Errors));
    }

    [Fact]
    public async Task ImportRpmFeed_ImportsACreaterepoRepositoryAndSkipsExistingPackagesOnTheSecondRun()
    {
        var root = TempDir();
        foreach (var name in new[] { "imp-one", "imp-two", "imp-three" })
            Rpm(root, name, "1.0");
        Run("createrepo_c", null, root);
        using var server = StandIn.StaticFiles(root);
        var feed = NewFeed<RpmFeed>("RPM");

        // The import runs twice against the same repository; after each run the feed still lists
        // exactly the three packages, one name each.
        for (int run = 0; run < 2; run++)
        {
            var (row, log) = await RunAsync(new ImportRpmFeedExecution { FeedId = feed.FeedId, SourceUrl = server.Url });
            Assert.Equal("S", row.ExecutionStatus_Code);
            // The download line for imp-two is asserted on both runs.
            Assert.Contains(log, l => l.Text == "Downloading imp-two-1.0-1.noarch.rpm...");
            Assert.Equal(["imp-one", "imp-three", "imp-two"], (await feed.SearchLatestPackagesAsync(null, 10, true)).Results.Select(g => g[0].Name).Order());
        }
    }

    [Fact]
    public async Task DebianConnectorCleanup_DeletesCachedIndexesTheReleaseNoLongerLists()
    {
        using var gpg = new GpgKey();
        var root = TempDir();
        Deb(root + "/pool/main", "remote-hello", "1.0-1");
        DebianRepo(root, gpg);
        // The hash of the first Packages file is taken before remote-new is added, so it names an
        // index the rebuilt Release no longer lists.
        var oldHash = Convert.ToHexStringLower(SHA512.HashData(File.ReadAllBytes(Path.Combine(root, "dists/stable/main/binary-amd64/Packages"))));
        Deb(root + "/pool/main", "remote-new", "1.0-1");
        DebianRepo(root, gpg);
        var newHash = Convert.ToHexStringLower(SHA512.HashData(File.ReadAllBytes(Path.Combine(root, "dists/stable/main/binary-amd64/Packages"))));
        // Only the rebuilt tree, whose Release lists newHash, is served.
        using var server = StandIn.StaticFiles(root);
        var feed = NewLegacyDebianFeed(server.Url + " stable main", gpg.PublicKey);
        var connectorId = feed.Connectors.Single().ConnectorId;

        // The cache as the connector's ReleaseIndex.ReadFileAsync leaves it (it writes it only under a licence that enables
        // metadata caching): a file per index hash, not-found markers, and a stray directory.
        var cache = Path.Combine(AlreFenConfig.Storage.DebianPackagesLibrary, "C" + connectorId);
        // The cache directory is named "C" followed by the connector id; the empty files and the
        // stray directory are written here by hand.
        Directory.CreateDirectory(Path.Combine(cache, "leftover"));
        foreach (var name in new[] { oldHash, oldHash + ".notfound", newHash, newHash + ".notfound" })
            File.WriteAllText(Path.Combine(cache, name), "");

        // The task is created with the connector id as its argument, then queued directly below
        // instead of waiting for its schedule.
        var taskId = DB.ScheduledTasks_CreateScheduledTask("DebianConnectorCleanup", "0 3 * * *", false, null, connectorId).Value;
        var (row, _) = await RunQueuedAsync(ScheduledTaskScheduler.QueueExecution(DB.ScheduledTasks_GetScheduledTasks().Single(t => t.ScheduledTask_Id == taskId)));
        Assert.Equal("S", row.ExecutionStatus_Code);
        // Only the current hash and its not-found marker survive; the old hash file, its marker
        // and the leftover directory are removed.
        Assert.Equal([newHash, newHash + ".notfound"], Directory.GetFileSystemEntries(cache).Select(Path.GetFileName).Order());
    }

    // ---- the stand-ins' trees, laid out from packages built here

    /// <summary>A legacy Debian feed that trusts <paramref name="trustedKeys"/>, with a connector made as the web layer makes it.</summary>
    private static DebianFeed NewLegacyDebianFeed(string url, byte[] trustedKeys)
    {
        // The config type is named in full to select the legacy Debian namespace, since the
        // Debian2 namespace is imported too.
        var feed = NewFeed<DebianFeed>("Debian", new Privobex.AlreFen.Feeds.Debian.DebianFeedConfig { TrustedKeys = trustedKeys });
        // A Debian connector with a unique name, the URL and an empty config is created and
        // attached to the feed.
        DB.Feeds_AddFeedConnector(feed.FeedId, DB.Connectors_CreateOrUpdateConnector("Debian", Unique("connector-"), url, new ConnectorConfig().ToXml()).Value);
        // The feed is fetched again by id so the returned instance includes the connector just
        // attached.
        return (DebianFeed)Feed.GetFeed(feed.FeedId)!;
    }

    /// <summary>
    /// Eight hex characters of a new Guid name each directory under the work tree.
    /// </summary>
    private string TempDir() => Directory.CreateDirectory(Path.Combine(this.work, Guid.NewGuid().ToString("N")[..8])).FullName;

    /// <summary>A .deb built by dpkg-deb into <paramref name="dir"/>.</summary>
    private string Deb(string dir, string name, string version)
    {
        var tree = TempDir();
        Directory.CreateDirectory(Path.Combine(tree, "DEBIAN"));
        Directory.CreateDirectory(Path.Combine(tree, "usr/share/doc", name));
        File.WriteAllText(Path.Combine(tree, "usr/share/doc", name, "README"), "hi\n");
        // The first Description line, "<name> greeting", is what the Debian2 test reads back as
        // the Summary.
        File.WriteAllText(Path.Combine(tree, "DEBIAN/control"), $"Package: {name}\nVersion: {version}\nArchitecture: amd64\nMaintainer: T <t@example.test>\nDescription: {name} greeting\n Built for the connector tests.\n");
        Directory.CreateDirectory(dir);
        // The file name follows the name_version_amd64.deb pattern that the test paths expect.
        var deb = Path.Combine(dir, $"{name}_{version}_amd64.deb");
        // --root-owner-group records the packaged files as owned by root.
        Run("dpkg-deb", null, "--root-owner-group", "--build", tree, deb);
        return deb;
    }

    /// <summary>dists/stable/main/binary-amd64/Packages(.gz) by dpkg-scanpackages over pool/, Release by apt-ftparchive, signed by gpg.</summary>
    private static void DebianRepo(string root, GpgKey? gpg)
    {
        var dist = Path.Combine(root, "dists/stable");
        var binary = Path.Combine(dist, "main/binary-amd64");
        Directory.CreateDirectory(binary);
        // The old Release and signatures are deleted first, so a rebuild starts without them and
        // an unsigned rebuild leaves none behind.
        foreach (var f in new[] { "Release", "InRelease", "Release.gpg" })
            File.Delete(Path.Combine(dist, f));
        // Run from the root, so the Filename fields are relative paths starting with pool/;
        // --multiversion keeps every version it finds.
        File.WriteAllText(Path.Combine(binary, "Packages"), Run("dpkg-scanpackages", root, "--multiversion", "pool"));
        // -k keeps the plain Packages file, -f overwrites an older Packages.gz, -n leaves out the
        // name and timestamp, and -9 uses the strongest compression.
        Run("gzip", binary, "-9nkf", "Packages");
        // Run from the root over dists/stable, so the Release hashes cover the Packages files just
        // written; the options set the Suite, Codename, Architectures and Components fields.
        var release = Run("apt-ftparchive", root, "-o", "APT::FTPArchive::Release::Suite=stable", "-o", "APT::FTPArchive::Release::Codename=stable",
            "-o", "APT::FTPArchive::Release::Architectures=amd64", "-o", "APT::FTPArchive::Release::Components=main", "release", "dists/stable");
        File.WriteAllText(Path.Combine(dist, "Release"), release);
        if (gpg != null)
        {
            gpg.Run(dist, "--clearsign", "-o", "InRelease", "Release");
            gpg.Run(dist, "--armor", "--detach-sign", "-o", "Release.gpg", "Release");
        }
    }

    /// <summary>A gpg signing key in a home of its own; its public key exported for the feed's trusted keys.</summary>
    private sealed class GpgKey : IDisposable
    {
        /// <summary>
        /// The keyring home is outside the work tree and is removed by this class's Dispose.
        /// </summary>
        private readonly string home = Directory.CreateTempSubdirectory("alrefen-gpg-").FullName;
        public byte[] PublicKey { get; }

        public GpgKey()
        {
            // An rsa2048 signing key with an empty passphrase that never expires.
            this.Run(null, "--passphrase", "", "--quick-gen-key", "AlreFen Test <test@example.test>", "rsa2048", "sign", "never");
            var file = Path.Combine(this.home, "public.gpg");
            // Exported without --armor, so PublicKey holds the binary keyring form.
            this.Run(null, "--output", file, "--export");
            this.PublicKey = File.ReadAllBytes(file);
        }

        /// <summary>
        /// Every call adds the home, batch mode, --yes and loopback pinentry, so the empty
        /// passphrase is accepted without a prompt.
        /// </summary>
        public void Run(string? cwd, params string[] args) => TestHelpers.Run("gpg", cwd, ["--homedir", this.home, "--batch", "--yes", "--pinentry-mode", "loopback", .. args]);

        public void Dispose()
        {
            // Stops the agent gpg started for this home before the home is deleted.
            TestHelpers.Run("gpgconf", null, "--homedir", this.home, "--kill", "gpg-agent");
            Directory.Delete(this.home, true);
        }
    }

    /// <summary>A noarch .rpm built by rpmbuild into <paramref name="dir"/>.</summary>
    private string Rpm(string dir, string name, string version)
    {
        var top = TempDir();
        var spec = Path.Combine(top, name + ".spec");
        // Doubled braces in the interpolated string produce the literal %{buildroot}; the Summary
        // line is what the RPM test reads back.
        File.WriteAllText(spec, $"Name: {name}\nVersion: {version}\nRelease: 1\nSummary: {name} summary\nLicense: MIT\nBuildArch: noarch\n%description\n{name} built for the connector tests.\n"
            + $"%install\nmkdir -p %{{buildroot}}/usr/share/{name}\necho hi > %{{buildroot}}/usr/share/{name}/README\n%files\n/usr/share/{name}/README\n");
        // _topdir points rpmbuild at the temporary tree, which puts the result under RPMS/noarch.
        Run("rpmbuild", null, "--define", "_topdir " + top, "-bb", spec);
        var rpm = Path.Combine(dir, $"{name}-{version}-1.noarch.rpm");
        // The copy's name is name-version-1.noarch.rpm, matching Release 1 and BuildArch noarch in
        // the spec.
        File.Copy(Path.Combine(top, "RPMS/noarch", Path.GetFileName(rpm)), rpm);
        return rpm;
    }

    /// <summary>The package names in a connector's local index file (Debian2 and RPM both keep a Packages table).</summary>
    private static List<string> IndexedNames(int connectorId)
    {
        // Opened read-only at the path CachedIndexFileMan gives for the connector.
        using var conn = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = CachedIndexFileMan.GetIndexFilePath(connectorId), ReadOnly = true }.ConnectionString);
        conn.Open();
        // DISTINCT collapses repeated rows for one name, and ORDER BY 1 sorts the names so tests
        // can compare them with ordered lists.
        using var cmd = new SQLiteCommand("SELECT DISTINCT \"Package_Name\" FROM \"Packages\" ORDER BY 1", conn);
        using var reader = cmd.ExecuteReader();
        var names = new List<string>();
        while (reader.Read())
            names.Add(reader.GetString(0));
        return names;
    }

    private static async Task WaitForAsync(Func<bool> condition)
    {
        // 300 tries 100 ms apart give the background update about 30 seconds.
        for (int i = 0; i < 300; i++)
        {
            try
            {
                if (condition())
                    return;
            }
            catch (SQLiteException)
            {
            }
            await Task.Delay(100);
        }
        // Reached only when every try failed or threw.
        Assert.Fail("The condition was not met.");
    }

    /// <summary>The APKINDEX text of an APKINDEX.tar.gz (signature, control and data gzip members).</summary>
    private static string ReadApkIndex(byte[] tarGz)
    {
        using var gz = new GZipStream(new MemoryStream(tarGz), CompressionMode.Decompress);
        using var tar = new ICSharpCode.SharpZipLib.Tar.TarInputStream(gz, Encoding.UTF8);
        // Tar entries are read in order and the text of the first one named APKINDEX is returned.
        while (tar.GetNextEntry() is { } entry)
        {
            if (entry.Name == "APKINDEX")
                return new StreamReader(tar).ReadToEnd();
        }
        // No entry named APKINDEX was found in the archive.
        throw new InvalidDataException("No APKINDEX.");
    }
}
