/*
 * Builds packages in memory or in a temp folder with the class's helpers (Zip, Tar, Gzip, Gem,
 * NpmTgz, and Wheel and the three-argument Pom here), pushes them into a feed from NewFeed, and
 * reads them back through browse, index, metadata, repackage, size and promotion calls. Each job
 * test calls Init first so the feed classes run against the test database. The closing theories
 * and facts check version parsing and ordering on their own, with no feed or database.
 */
using System.IO.Compression;
using System.Text;
using Privobex.AlreFen;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Maven;
using Privobex.AlreFen.Feeds.Maven2;
using Privobex.AlreFen.Feeds.Npm;
using Privobex.AlreFen.Feeds.Pypi;
using Privobex.AlreFen.Feeds.RubyGems;
using Xunit;

namespace AlreFen.Tests;

/// <summary>
/// Feed types npm, PyPI, Maven (legacy), Maven2 and RubyGems, beyond install/list/delete: browsing grouped packages,
/// status, RubyGems latest_specs, Maven2 snapshot and plugin metadata, PyPI wheel repackaging, legacy Maven classifier files,
/// computed hashes, feed size and promotion; then version rules. Packages are built here in each format.
/// </summary>
public partial class FeedTypesNuGetNpmPypiMavenRubyGemsTests
{
    /// <summary>
    /// Builds a pure-Python wheel: one module plus a dist-info folder whose METADATA is PkgInfo
    /// with the version filled in, and an empty RECORD. The folder name carries the version, so
    /// Wheel("1.0.1") would hold foo_bar-1.0.1.dist-info/METADATA, the path the repackage test
    /// opens on its output.
    /// </summary>
    internal static MemoryStream Wheel(string version) => Zip(
        ("foo_bar/__init__.py", "x = 1\n"),
        ($"foo_bar-{version}.dist-info/METADATA", string.Format(PkgInfo, version)),
        ($"foo_bar-{version}.dist-info/WHEEL", "Wheel-Version: 1.0\nGenerator: test\nRoot-Is-Purelib: true\nTag: py3-none-any\n"),
        ($"foo_bar-{version}.dist-info/RECORD", ""));
    /// <summary>
    /// POM for any artifact in group com.example; packaging and name are parameters so the plugin
    /// case can pass "maven-plugin" and its own name, while the Pom(version) overload fixes
    /// artifactId demo and writes no packaging element.
    /// </summary>
    internal static string Pom(string artifactId, string version, string packaging = "jar", string name = "Demo") => $"""
        <?xml version="1.0" encoding="UTF-8"?>
        <project xmlns="http://maven.apache.org/POM/4.0.0"><modelVersion>4.0.0</modelVersion>
        <groupId>com.example</groupId><artifactId>{artifactId}</artifactId><version>{version}</version><packaging>{packaging}</packaging><name>{name}</name></project>
        """;

    // ---- jobs ----

    [Fact]
    public async Task Browse_GroupedPackages_Maven2AndScopedNpm()
    {
        Init();
        var m2 = NewFeed<Maven2Feed>("Maven2");
        // Maven2 names carry the group as a third part; the browse result below must hand back
        // that same group and name.
        var name = new PackageNameId(FeedType.Maven2, "demo", "com.example");
        // Each POM goes in as raw bytes, so the context supplies the file name in
        // artifactId-version.pom form and the version id for that upload.
        foreach (var v in new[] { "1.0.0", "1.1.0" })
            await m2.AddPackageAsync(new MemoryStream(Encoding.UTF8.GetBytes(Pom("demo", v))), InstallPackageOptions.Default, new PackageInstallContext { FileName = $"demo-{v}.pom", PUrl = new PackageVersionId(name, v) });
        // Two versions of one artifact must come back as a single browse result; Single fails if
        // each version is returned as its own result.
        var found = (await ((IBrowsablePackageFeed)m2).SearchPackagesAsync("demo", 10, true)).Results.Single();
        Assert.Equal("com.example", found.Id.Group);
        Assert.Equal("demo", found.Id.Name);
        // Order sorts the strings ordinally, so the comparison does not depend on the order in
        // which the feed lists versions.
        Assert.Equal(["1.0.0", "1.1.0"], (await ((IBrowsablePackageFeed)m2).ListPackageVersionsAsync(found.Id)).Select(v => v.Version.ToString()).Order());
        Assert.NotNull(await ((IBrowsablePackageFeed)m2).GetPackageDetailsAsync(found.Id));

        var npm = NewFeed<NpmFeed>("npm");
        await npm.AddPackageAsync(NpmTgz("@scope/thing", "0.1.0"));
        // The scoped package is found by searching its bare part, and the result's Name is "thing"
        // with no scope in it.
        var scoped = (await ((IBrowsablePackageFeed)npm).SearchPackagesAsync("thing", 10, true)).Results.Single();
        Assert.Equal("thing", scoped.Id.Name);
        Assert.NotNull(await ((IBrowsablePackageFeed)npm).GetPackageDetailsAsync(scoped.Id));
    }

    [Fact]
    public async Task RubyGems_LatestSpecsHoldReleasesOnly_AndYankUnlists()
    {
        Init();
        var feed = NewFeed<RubyGemsFeed>("RubyGems");
        await feed.AddPackageAsync(Gem("hello_gem", "1.0.0"));
        await feed.AddPackageAsync(Gem("hello_gem", "1.1.0.pre"));
        var latest = new MemoryStream();
        // latest_specs is written as Ruby Marshal data: the first two bytes, 4 then 8, are the
        // Marshal format version, and version strings show up as plain ASCII in the rest, which
        // the text checks rely on.
        await feed.WriteLatestSpecsAsync(latest);
        var text = Encoding.ASCII.GetString(latest.ToArray());
        Assert.Equal([4, 8], latest.ToArray()[..2]);
        Assert.Contains("1.0.0", text);
        // The prerelease 1.1.0.pre is left out even though it is the higher version, so
        // latest_specs lists releases only.
        Assert.DoesNotContain("1.1.0.pre", text);

        // A gem version id needs the platform qualifier; "platform=ruby" matches the platform line
        // in the metadata Gem writes.
        var purl = new PackageVersionId(new PackageNameId(FeedType.RubyGems, "hello_gem"), "1.0.0", "platform=ruby");
        // Setting Listed to false is how this test yanks; the stored package must then read back
        // as unlisted.
        await feed.SetPackageStatusAsync(purl, new PackageStatus(Listed: false));
        Assert.False((await feed.GetPackageAsync(purl, false))!.Listed);
    }

    [Fact]
    public async Task Maven2_SnapshotAndPluginMetadata()
    {
        Init();
        var feed = NewFeed<Maven2Feed>("Maven2");
        // A random folder name keeps runs apart; below it the path mirrors a Maven repository
        // layout of group segments, artifactId and version folder.
        var drop = Path.Combine(Path.GetTempPath(), "alrefen-drop4-" + Guid.NewGuid().ToString("N")[..8]);
        var dir = Directory.CreateDirectory(Path.Combine(drop, "com/example/demo/1.2.0-SNAPSHOT")).FullName;
        // Two timestamped builds of the same snapshot; the second has the later timestamp and
        // build number 2, which the snapshot metadata must report.
        foreach (var b in new[] { "demo-1.2.0-20261201.101010-1", "demo-1.2.0-20261213.111111-2" })
        {
            File.WriteAllText(Path.Combine(dir, b + ".pom"), Pom("demo", "1.2.0-SNAPSHOT"));
            // The checksum files and the maven-metadata.xml below sit in the folder too; the count
            // of 2 packages asserted later has to hold with them present.
            File.WriteAllText(Path.Combine(dir, b + ".jar.sha1"), "0000");
        }
        File.WriteAllText(Path.Combine(dir, "maven-metadata.xml"), "<metadata/>");
        var pdir = Directory.CreateDirectory(Path.Combine(drop, "com/example/demo-maven-plugin/1.0.0")).FullName;
        // Packaging maven-plugin makes this the plugin entry; the prefix expected later, "demo",
        // is the artifactId with "-maven-plugin" taken off.
        File.WriteAllText(Path.Combine(pdir, "demo-maven-plugin-1.0.0.pom"), Pom("demo-maven-plugin", "1.0.0", "maven-plugin", "Demo plugin"));
        // The second argument is false here; the other drop-path test passes true and then expects
        // the drop folder emptied.
        await ((ISpecializedDropPathFeed)feed).ImportItemsAsync(drop, false, true, default);

        var name = new PackageNameId(FeedType.Maven2, "demo", "com.example");
        Assert.Equal(2, (await ToListAsync(feed.GetPackagesAsync(name, includeConnectors: false))).Count);
        // Asked with the base version 1.2.0, the feed returns metadata naming 1.2.0-SNAPSHOT with
        // the newer build's number and timestamp, not those of build 1.
        var snap = (await feed.GetMetadataXmlForSnapshotsAsync(name, "1.2.0", includeConnectors: false))!;
        Assert.Equal("1.2.0-SNAPSHOT", snap.Root!.Element("version")!.Value);
        Assert.Equal("2", snap.Descendants("buildNumber").Single().Value);
        Assert.Equal("20261213.111111", snap.Descendants("timestamp").Single().Value);
        // Plugin metadata is looked up by group alone and must list the one plugin with its
        // prefix.
        var plugins = (await feed.GetMetadataXmlForPluginsAsync("com.example", includeConnectors: false))!;
        Assert.Equal("demo", plugins.Descendants("prefix").Single().Value);
        Assert.Equal("demo-maven-plugin", plugins.Descendants("artifactId").Single().Value);
    }

    [Fact]
    public async Task Maven2_SnapshotMetadata_LeavesOutLongerVersions()
    {
        Init();
        var feed = NewFeed<Maven2Feed>("Maven2");
        var name = new PackageNameId(FeedType.Maven2, "demo", "com.example");
        // "1.2" is a string prefix of "1.2.1", so both snapshots share the leading text the lookup
        // starts from; each build's PUrl carries its full timestamped version.
        foreach (var (v, build) in new[] { ("1.2", "1.2-20261201.101010-1"), ("1.2.1", "1.2.1-20261213.111111-2") })
            await feed.AddPackageAsync(new MemoryStream(Encoding.UTF8.GetBytes(Pom("demo", v + "-SNAPSHOT"))), InstallPackageOptions.Default, new PackageInstallContext { FileName = $"demo-{build}.pom", PUrl = new PackageVersionId(name, build) });
        // Asking for 1.2 must yield exactly one snapshotVersion value, the 1.2 build, leaving out
        // the 1.2.1 build.
        var snap = (await feed.GetMetadataXmlForSnapshotsAsync(name, "1.2", includeConnectors: false))!;
        Assert.Equal("1.2-20261201.101010-1", snap.Descendants("value").Single().Value);
    }

    [Fact]
    public async Task Pypi_WheelRepackage_StatusAndFileRule()
    {
        Init();
        var feed = NewFeed<PypiFeed>("PyPI");
        await feed.AddPackageAsync(Wheel("1.0.0"), context: new PackageInstallContext { FileName = "foo_bar-1.0.0-py3-none-any.whl" });
        // The name "foo-bar" finds the package whose metadata says Foo_Bar: PyPI name
        // normalization lowercases and turns '_' into '-', so Foo_Bar becomes foo-bar.
        using var output = await ((IRepackageFeed)feed).RepackageAsync(new RepackageOptions { Name = "foo-bar", OriginalVersion = "1.0.0", NewVersion = "1.0.1", Comments = "test", RepackagedBy = "tests" });
        var repacked = new MemoryStream();
        // The repackage output must hold exactly one file; it is copied out so it can be both
        // opened as a zip and installed again.
        output.Files.Single().CopyTo(repacked);
        using (var zip = new ZipArchive(new MemoryStream(repacked.ToArray())))
        {
            // The dist-info folder must be renamed for the new version, and the METADATA inside it
            // must carry the new version line.
            using var r = new StreamReader(zip.GetEntry("foo_bar-1.0.1.dist-info/METADATA")!.Open());
            Assert.Contains("Version: 1.0.1", r.ReadToEnd());
        }
        // The stream's position is at the end after the zip check's copy was made from ToArray, so
        // it is rewound before the feed reads it.
        repacked.Position = 0;
        // The returned id's version comes from the rewritten metadata, giving a second version
        // next to 1.0.0.
        var id = await feed.AddPackageAsync(repacked, context: new PackageInstallContext { FileName = "foo_bar-1.0.1-py3-none-any.whl" });
        Assert.Equal("1.0.1", id.Version);

        await feed.SetPackageStatusAsync(id, new PackageStatus(Listed: false, Deprecated: true, DeprecationReason: "old"));
        var after = (await feed.GetPackageAsync(id, false))!;
        Assert.False(after.Listed);
        Assert.True(after.Deprecated);
        // A PyPI version id with no file= qualifier (the form the wheel-and-sdist delete test
        // uses) is rejected here, so a name and version alone do not pick a file.
        Assert.ThrowsAny<Exception>(() => feed.GetCanonicalPackageVersionId(new PackageVersionId(new PackageNameId(FeedType.Pypi, "foo-bar"), "1.0.0")));
    }

    [Fact]
    public async Task MavenLegacy_ClassifierHashSizePromotion()
    {
        Init();
        var feed = NewFeed<MavenFeed>("Maven");
        // The second feed starts empty and only receives what promotion copies into it.
        var target = NewFeed<MavenFeed>("Maven");
        var jar = "jar-bytes"u8.ToArray();
        await feed.InstallPackageAsync("com.example", "demo", "1.0.0", ".pom", new MemoryStream(Encoding.UTF8.GetBytes(Pom("demo", "1.0.0"))));
        await feed.InstallPackageAsync("com.example", "demo", "1.0.0", ".jar", new MemoryStream(jar));
        // The extra argument is the file name without extension, storing demo-1.0.0-sources.jar as
        // a classifier file beside the main jar of the same version.
        await feed.InstallPackageAsync("com.example", "demo", "1.0.0", ".jar", "demo-1.0.0-sources", new MemoryStream(jar));
        // A prerelease POM adds a second version that counts toward feed size but is not promoted.
        await feed.InstallPackageAsync("com.example", "demo", "1.1.0-beta", ".pom", new MemoryStream(Encoding.UTF8.GetBytes(Pom("demo", "1.1.0-beta"))));

        var full = (await feed.GetArtifactVersionAsync("com.example", "demo", "1.0.0"))!;
        // FileName plus Type joins stem and extension, so version 1.0.0 must show its three
        // distinct files.
        Assert.Equal(["demo-1.0.0-sources.jar", "demo-1.0.0.jar", "demo-1.0.0.pom"], full.Packages.Select(p => p.FileName + p.Type).Order());
        // The hash is computed from the stored jar bytes and must equal a local SHA-256 of the
        // same bytes.
        Assert.Equal(System.Security.Cryptography.SHA256.HashData(jar), await feed.GetArtifactHashAsync("com.example", "demo", "1.0.0", ".jar", MavenArtifactHashAlgorithm.SHA256));

        // Feed size is the sum of stored file lengths: both POMs plus two copies of the 9-byte
        // "jar-bytes", so the jars add 2 × 9 = 18 bytes.
        var pomSizes = Encoding.UTF8.GetByteCount(Pom("demo", "1.0.0")) + Encoding.UTF8.GetByteCount(Pom("demo", "1.1.0-beta"));
        Assert.Equal(pomSizes + 2 * jar.Length, await ((IRetentionFeed)feed).GetFeedSizeAsync(default));

        // Only 1.0.0 is promoted, and all three of its files, classifier jar included, must arrive
        // in the target.
        await ((IPromotionFeed)feed).PromotePackageAsync(new PromotionOptions { PackageId = new BrowsablePackageId("com.example", "demo", PackageVersion<MavenVersion>.Parse("1.0.0")), PromotedBy = "tests" }, target, default);
        Assert.Equal(3, (await target.GetArtifactVersionAsync("com.example", "demo", "1.0.0"))!.Packages.Count());
    }

    // ---- rules ----

    [Theory]
    [InlineData("1.0", "1.0.0", 0)]
    [InlineData("1.0.0rc1", "1.0.0", -1)]
    [InlineData("1.0.0a1", "1.0.0b1", -1)]
    [InlineData("1.0.0.dev1", "1.0.0a1", -1)]
    [InlineData("1.0.0.post1", "1.0.0", 1)]
    [InlineData("1!0.5", "2.0", 1)]
    [InlineData("1.0a1.dev1", "1.0a1", -1)]
    [InlineData("1.0.post1.dev1", "1.0.post1", -1)]
    [InlineData("1.0a1.post1", "1.0a2", -1)]
    [InlineData("1.0a2.dev0", "1.0a1", 1)]
    [InlineData("1.0.post2.dev0", "1.0.post1", 1)]
    public void PypiVersion_OrdersAsPep440(string a, string b, int sign) =>
        Assert.Equal(sign, Math.Sign(PypiVersion.Compare(PypiVersion.Parse(a), PypiVersion.Parse(b))));

    // PEP 440: a post-release is a final release; pre and dev releases are not.
    [Theory]
    [InlineData("1.0", true)]
    [InlineData("1.0.post1", true)]
    [InlineData("1.0.post1.dev1", false)]
    [InlineData("1.0rc1", false)]
    public void PypiVersion_IsStableAsPep440(string version, bool stable) =>
        Assert.Equal(stable, PypiVersion.Parse(version).IsStable);

    /// <summary>
    /// A release sorts above its ".pre" prerelease, segments compare as numbers (10 above 9), an
    /// extra numeric segment ranks higher, and a letter segment puts 1.0.a below 1.0.
    /// </summary>
    [Theory]
    [InlineData("1.0.0", "1.0.0.pre", 1)]
    [InlineData("1.10", "1.9", 1)]
    [InlineData("1.0.1", "1.0", 1)]
    [InlineData("1.0.a", "1.0", -1)]
    public void RubyGemVersion_Orders(string a, string b, int sign) =>
        Assert.Equal(sign, Math.Sign(RubyGemVersion.Parse(a).CompareTo(RubyGemVersion.Parse(b))));

    // Gem versions hold no '-' (RubyGems turns it into ".pre."), platforms may: "x86_64-linux".
    [Fact]
    public void RubyGemInfo_SplitsPlatformAtFirstDash()
    {
        // "1.0.0-x86_64-linux" splits at its first '-' into "1.0.0" and "x86_64-linux", keeping
        // the platform's own dash; the text after the space is not part of either.
        var info = RubyGemInfo.ParseCompact("1.0.0-x86_64-linux |checksum:ab")!;
        Assert.Equal("1.0.0", info.Version.ToString());
        Assert.Equal("x86_64-linux", info.Platform.ToString());
    }

    [Fact]
    public void Maven2Version_Snapshot()
    {
        // A timestamped build counts as a snapshot, and GetUnresolvedSnapshot puts "-SNAPSHOT"
        // back in place of the timestamp and build number; a plain release is no snapshot.
        var v = PackageVersion<Maven2Version>.Parse("1.2.0-20261213.111111-2").ParsedVersion;
        Assert.True(v.IsSnapshot);
        Assert.Equal("1.2.0-SNAPSHOT", v.GetUnresolvedSnapshot());
        Assert.False(PackageVersion<Maven2Version>.Parse("1.2.0").ParsedVersion.IsSnapshot);
    }

    /// <summary>
    /// Snapshot, alpha, RC and timestamped builds rank below the release, rc ranks above beta, and
    /// an sp or numeric suffix ranks above the release.
    /// </summary>
    [Theory]
    [InlineData("1.0-SNAPSHOT", "1.0", -1)]
    [InlineData("1.0-alpha-1", "1.0", -1)]
    [InlineData("1.0-RC1", "1.0", -1)]
    [InlineData("1.0-20240115.093000-7", "1.0", -1)]
    [InlineData("1.0-rc1", "1.0-beta-2", 1)]
    [InlineData("1.0-sp1", "1.0", 1)]
    [InlineData("1.0-1", "1.0", 1)]
    public void Maven2Version_ReleaseAboveItsPreReleases(string a, string b, int sign) =>
        Assert.Equal(sign, Math.Sign(Maven2Version.Compare(PackageVersion<Maven2Version>.Parse(a).ParsedVersion, PackageVersion<Maven2Version>.Parse(b).ParsedVersion)));
}
