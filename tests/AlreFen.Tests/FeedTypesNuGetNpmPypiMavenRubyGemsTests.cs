/*
 * Runs each feed type end to end against the test database: helpers build real archives in memory
 * (zip for nupkg, wheel and jar; ustar tar, gzipped for npm and sdist and plain for gems), and
 * each job test installs them through a feed from NewFeed, then reads them back through get, list,
 * search, download and index calls, changes status and deletes. Every database test calls Init
 * first, and the AlreFenCore collection keeps xUnit from running this class in parallel with
 * others in that collection. The rules tests check version parsers, OData filter compilation and
 * JSON output, and nuspec reading with no feed involved.
 */
using System.Formats.Tar;
using System.IO.Compression;
using System.Text;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Maven;
using Privobex.AlreFen.Feeds.Maven2;
using Privobex.AlreFen.Feeds.Npm;
using Privobex.AlreFen.Feeds.NuGet;
using Privobex.AlreFen.Feeds.NuGet.V2;
using Privobex.AlreFen.Feeds.Pypi;
using Privobex.AlreFen.Feeds.RubyGems;
using Xunit;

namespace AlreFen.Tests;

/// <summary>
/// Feed types NuGet, npm, PyPI, Maven (legacy), Maven2 and RubyGems: install, get/list/search, download, status and delete
/// through the real feed classes against the test database, on packages built here in each format; then the rules they rest on.
/// </summary>
[Collection("AlreFenCore")]
public partial class FeedTypesNuGetNpmPypiMavenRubyGemsTests
{
    /// <summary>
    /// Called first in every job test; the rules tests that touch no feed skip it.
    /// </summary>
    private static void Init() => TestDatabase.InitCore();

    // ---- packages in each format ----

    private static MemoryStream Zip(params (string Name, string Text)[] entries)
    {
        // Writes each text as a UTF-8 zip entry and hands back the stream positioned at the start,
        // ready to be read as a package.
        var ms = new MemoryStream();
        // leaveOpen keeps ms usable after the archive is disposed; the central directory is
        // written only when this block ends, so the bytes are complete only after it.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            foreach (var (name, text) in entries)
            {
                using var w = new StreamWriter(zip.CreateEntry(name).Open());
                w.Write(text);
            }
        }
        // Rewound so the reader starts at the archive's first byte rather than at its end.
        ms.Position = 0;
        return ms;
    }
    /// <summary>
    /// Returns bytes rather than a stream so one tar can nest inside another, as a gem's
    /// data.tar.gz inside the outer gem tar.
    /// </summary>
    private static byte[] Tar(bool gzip, params (string Name, byte[] Data)[] entries)
    {
        var ms = new MemoryStream();
        // Both wrappers leave ms open; the tar writer is disposed first, flushing its end blocks
        // into gzip, then gzip writes its trailer, and only after that is ms read.
        using (Stream outer = gzip ? new GZipStream(ms, CompressionLevel.Fastest, true) : ms)
        using (var tar = new TarWriter(outer, TarEntryFormat.Ustar, leaveOpen: true))
        {
            foreach (var (name, data) in entries)
                tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(data) });
        }
        // ToArray copies the whole buffer regardless of Position, so no rewind is needed here.
        return ms.ToArray();
    }
    /// <summary>
    /// Gzips UTF-8 text; the gem's metadata.gz entry is made this way.
    /// </summary>
    private static byte[] Gzip(string text)
    {
        var ms = new MemoryStream();
        using (var gz = new GZipStream(ms, CompressionLevel.Fastest, true))
            gz.Write(Encoding.UTF8.GetBytes(text));
        return ms.ToArray();
    }

    /// <summary>
    /// The nuspec sits at the zip root beside a lib file; its license expression, release notes and
    /// single dependency group are what the NuGet tests read back.
    /// </summary>
    internal static MemoryStream Nupkg(string id, string version) => Zip(
        ($"{id}.nuspec", $"""
            <?xml version="1.0" encoding="utf-8"?>
            <package xmlns="http://schemas.microsoft.com/packaging/2013/05/nuspec.xsd"><metadata>
              <id>{id}</id><version>{version}</version><authors>Alice</authors><description>Test {id}</description>
              <releaseNotes>Notes {version}</releaseNotes><license type="expression">MIT</license>
              <repository type="git" url="https://example.invalid/r.git" />
              <dependencies><group targetFramework="net8.0"><dependency id="Newtonsoft.Json" version="13.0.1" /></group></dependencies>
            </metadata></package>
            """),
        ("lib/net8.0/lib.dll", "MZ"));
    private static MemoryStream NpmTgz(string name, string version) => new(Tar(true,
        ("package/package.json", Encoding.UTF8.GetBytes($$"""{"name":"{{name}}","version":"{{version}}","description":"npm {{version}}","license":"MIT"}""")),
        ("package/index.js", "module.exports = 1;"u8.ToArray())));
    /// <summary>
    /// {0} takes the version; the Name line Foo_Bar normalizes to foo-bar, and Requires-Python is
    /// what the PyPI test expects on each stored file.
    /// </summary>
    private const string PkgInfo = "Metadata-Version: 2.1\nName: Foo_Bar\nVersion: {0}\nSummary: pypi test\nLicense: MIT\nRequires-Python: >=3.8\n\nText.\n";
    /// <summary>
    /// An sdist is a gzipped tar whose PKG-INFO sits under a name-version folder.
    /// </summary>
    private static MemoryStream Sdist(string version) => new(Tar(true, ($"foo_bar-{version}/PKG-INFO", Encoding.UTF8.GetBytes(string.Format(PkgInfo, version)))));
    /// <summary>
    /// A gem is a plain tar with gzipped YAML metadata and a gzipped data tar; the metadata's
    /// platform is ruby, and the licence parameter fills the licenses list.
    /// </summary>
    internal static MemoryStream Gem(string name, string version, string licence = "MIT") => new(Tar(false,
        ("metadata.gz", Gzip($"""
            --- !ruby/object:Gem::Specification
            name: {name}
            version: !ruby/object:Gem::Version
              version: {version}
            platform: ruby
            authors:
            - Alice
            dependencies: []
            licenses:
            - {licence}
            summary: Test gem
            rubygems_version: 3.4.10
            specification_version: 4
            """)),
        ("data.tar.gz", Tar(true, ($"lib/{name}.rb", "puts 1"u8.ToArray())))));
    /// <summary>
    /// Fixed artifactId demo and no packaging element; the four-parameter Pom overload covers other
    /// artifacts.
    /// </summary>
    private static string Pom(string version) => $"""
        <?xml version="1.0" encoding="UTF-8"?>
        <project xmlns="http://maven.apache.org/POM/4.0.0"><modelVersion>4.0.0</modelVersion>
        <groupId>com.example</groupId><artifactId>demo</artifactId><version>{version}</version><name>Demo</name></project>
        """;

    // ---- jobs ----

    [Fact]
    public async Task NuGet_InstallGetListSearchDownloadStatusDelete()
    {
        Init();
        var feed = NewFeed<NuGetFeed>("NuGet");
        // "1.0" comes back as 1.0.0 in the returned id, so versions are stored normalized.
        Assert.Equal("pkg:nuget/Sample.Lib@1.0.0", (await feed.AddPackageAsync(Nupkg("Sample.Lib", "1.0"))).ToString());
        await feed.AddPackageAsync(Nupkg("Sample.Lib", "1.1.0-beta.1"));
        // Bytes that are not a zip must fail the install with some exception.
        await Assert.ThrowsAnyAsync<Exception>(() => feed.AddPackageAsync(new MemoryStream("not a zip"u8.ToArray())));

        var name = new PackageNameId("nuget", "Sample.Lib");
        // OrderDescending sorts strings ordinally, so "1.1.0-beta.1" comes before "1.0.0" in the
        // expected array.
        Assert.Equal(["1.1.0-beta.1", "1.0.0"], (await ToListAsync(feed.GetPackagesAsync(name, includeConnectors: false))).Select(p => p.Version.ToString()).OrderDescending());
        var one = await feed.GetPackageAsync(new PackageVersionId(name, "1.0.0"), includeConnectors: false);
        Assert.NotNull(one);
        // The stored file name is built from the id and the normalized version, not the "1.0"
        // given in the nuspec.
        Assert.Equal("Sample.Lib.1.0.0.nupkg", one.FileName);
        Assert.IsType<Privobex.AlreFen.Licenses.PackageLicenseDeclaration.Spdx>(one.LicenseDeclaration);
        // Release notes come from the nuspec of the "1.0" package, found under its normalized
        // version.
        Assert.Equal("Notes 1.0", (await feed.GetExtendedPackageInfoAsync("Sample.Lib", PackageVersion<NuGetVersion>.Parse("1.0.0")))?.ReleaseNotes);
        // With prereleases excluded, 1.0.0 is latest even though 1.1.0-beta.1 is higher.
        Assert.Equal("1.0.0", (await ToListAsync(feed.GetLatestPackageVersionsAsync(includePrerelease: false))).Single().Version.ToString());
        // The lowercase query "sample" finds Sample.Lib; SelectMany flattens the result groups and
        // Single requires exactly one item in all of them.
        Assert.Single((await feed.SearchLatestPackagesAsync("sample", 10, true)).Results.SelectMany(r => r));

        // The opened stream is a readable nupkg whose nuspec gives back the same id.
        using (var stream = await feed.OpenLocalPackageAsync(one))
            Assert.Equal("Sample.Lib", NuGetPackageMetadata.ReadFromNupkgFile(stream).Id);
        Assert.Contains("lib/net8.0/lib.dll", (await ToListAsync(feed.ListFilesWithinPackageAsync(one)!)).Select(f => f.Name));

        await feed.SetPackageStatusAsync(one.PUrl, new PackageStatus(Listed: false, Deprecated: true, DeprecationReason: "old"));
        var after = await feed.GetPackageAsync(one.PUrl, includeConnectors: false);
        Assert.False(after!.Listed);
        Assert.Equal("old", after.DeprecationReason);
        // A later status that sets only Allow leaves the earlier Deprecated flag in place, so
        // fields not given are not reset.
        await feed.SetPackageStatusAsync(one.PUrl, new PackageStatus(Allow: false));
        Assert.True((await feed.GetPackageAsync(one.PUrl, includeConnectors: false))!.Deprecated);

        // Deleting the prerelease must leave just 1.0.0.
        await feed.DeletePackageAsync(new PackageVersionId(name, "1.1.0-beta.1"));
        Assert.Single(await ToListAsync(feed.GetPackagesAsync(name, includeConnectors: false)));
    }

    [Fact]
    public async Task Npm_InstallTagsRepackageDelete()
    {
        Init();
        var feed = NewFeed<NpmFeed>("npm");
        await feed.AddPackageAsync(NpmTgz("sample-lib", "1.0.0"));
        await feed.AddPackageAsync(NpmTgz("sample-lib", "1.2.0"));
        await feed.AddPackageAsync(NpmTgz("@scope/thing", "0.1.0"));
        var name = new PackageNameId(FeedType.Npm, "sample-lib");
        // A scoped package is looked up with its scope as the third, group part of the name.
        Assert.NotNull(await feed.GetPackageAsync(new PackageVersionId(new PackageNameId(FeedType.Npm, "thing", "@scope"), "0.1.0"), false));

        // The tag is set by feed id and the package's database id, which EnsureDatabaseIdAsync
        // supplies, then read back through the feed.
        var id = await name.EnsureDatabaseIdAsync();
        await DB.Context.Default.Npm_SetTagVersionAsync(feed.FeedId, id.Id, "latest", "1.2.0");
        Assert.Equal("1.2.0", (await feed.GetPackageTagsAsync(name, includeConnectors: false))["latest"].ToString());

        // Repackaging 1.0.0 as 1.0.1 returns files rather than installing them; the first is
        // copied out, rewound and added, and its id must show the new version.
        using var repackaged = await ((IRepackageFeed)feed).RepackageAsync(new RepackageOptions { Name = "sample-lib", OriginalVersion = "1.0.0", NewVersion = "1.0.1", RepackagedBy = "test" });
        var copy = new MemoryStream();
        repackaged.Files.First().CopyTo(copy);
        copy.Position = 0;
        Assert.Equal("pkg:npm/sample-lib@1.0.1", (await feed.AddPackageAsync(copy)).ToString());

        // Deleting the original leaves the repackaged 1.0.1 and 1.2.0.
        await feed.DeletePackageAsync(new PackageVersionId(name, "1.0.0"));
        Assert.Equal(["1.0.1", "1.2.0"], (await ToListAsync(feed.GetPackagesAsync(name, includeConnectors: false))).Select(p => p.Version.ToString()).Order());
    }

    [Fact]
    public async Task Pypi_InstallWheelAndSdist_SimpleNames_Delete()
    {
        Init();
        var feed = NewFeed<PypiFeed>("PyPI");
        // Wheel and sdist of the same version are stored as separate files of one package, giving
        // the count of 2 below.
        await feed.AddPackageAsync(Wheel("1.0.0"), context: new PackageInstallContext { FileName = "foo_bar-1.0.0-py3-none-any.whl" });
        await feed.AddPackageAsync(Sdist("1.0.0"), context: new PackageInstallContext { FileName = "foo_bar-1.0.0.tar.gz" });
        var name = new PackageNameId(FeedType.Pypi, "foo-bar");
        var files = await ToListAsync(feed.GetPackagesAsync(name, includeConnectors: false));
        Assert.Equal(2, files.Count);
        Assert.All(files, f => Assert.Equal(">=3.8", f.RequiresPython));
        // Project names are listed in normalized form, foo-bar, though the metadata says Foo_Bar.
        Assert.Equal(["foo-bar"], await ToListAsync(feed.GetSimpleProjectNamesAsync(default)));

        // The file= qualifier picks which file of version 1.0.0 to delete, so the sdist remains.
        await feed.DeletePackageAsync(new PackageVersionId(name, "1.0.0", "file=foo_bar-1.0.0-py3-none-any.whl"));
        Assert.Equal("foo_bar-1.0.0.tar.gz", (await ToListAsync(feed.GetPackagesAsync(name, includeConnectors: false))).Single().FileName);
    }

    [Fact]
    public async Task RubyGems_InstallAndIndexes()
    {
        Init();
        var feed = NewFeed<RubyGemsFeed>("RubyGems");
        await feed.AddPackageAsync(Gem("hello_gem", "1.0.0"));
        await feed.AddPackageAsync(Gem("hello_gem", "1.1.0.pre"));

        var specs = new MemoryStream();
        await feed.WriteFullSpecsAsync(specs);
        // full specs is Marshal data too, opening with the same 4 and 8 format bytes.
        Assert.Equal([4, 8], specs.ToArray()[..2]);
        var prerelease = new MemoryStream();
        await feed.WritePrereleaseSpecsAsync(prerelease);
        var text = Encoding.ASCII.GetString(prerelease.ToArray());
        Assert.Contains("1.1.0.pre", text);
        // "1.1.0.pre" does not contain "1.0.0" as a substring, so this check shows the release
        // itself is absent from the prerelease specs.
        Assert.DoesNotContain("1.0.0", text);
        Assert.Equal(["hello_gem"], await feed.GetGemNamesAsync());
        var versions = new MemoryStream();
        await feed.WriteCompactVersionsAsync(versions);
        // Each gem gets a line of its name, then its versions joined by commas, then a space
        // before the rest of the line.
        Assert.StartsWith("hello_gem 1.0.0,1.1.0.pre ", Encoding.UTF8.GetString(versions.ToArray()));
    }

    [Fact]
    public async Task Maven2_DropPathImportAndMetadataXml()
    {
        Init();
        var feed = NewFeed<Maven2Feed>("Maven2");
        // A random folder per run; below it the layout is com/example/demo/version.
        var drop = Path.Combine(Path.GetTempPath(), "alrefen-drop-" + Guid.NewGuid().ToString("N")[..8]);
        foreach (var v in new[] { "1.0.0", "1.1.0" })
        {
            var dir = Directory.CreateDirectory(Path.Combine(drop, "com/example/demo", v)).FullName;
            File.WriteAllText(Path.Combine(dir, $"demo-{v}.pom"), Pom(v));
            // Each jar is a minimal zip holding only a manifest.
            using (var jar = Zip(("META-INF/MANIFEST.MF", "Manifest-Version: 1.0\n")))
            using (var file = File.Create(Path.Combine(dir, $"demo-{v}.jar")))
                jar.CopyTo(file);
        }
        await ((ISpecializedDropPathFeed)feed).ImportItemsAsync(drop, true, true, default);
        Assert.Empty(Directory.EnumerateFileSystemEntries(drop)); // imported files deleted, then the emptied folders

        var name = new PackageNameId(FeedType.Maven2, "demo", "com.example");
        // Two versions, each with a POM and a jar, give four packages.
        Assert.Equal(4, (await ToListAsync(feed.GetPackagesAsync(name, includeConnectors: false))).Count);
        // The type=.jar qualifier selects the jar file of 1.1.0.
        Assert.NotNull(await feed.GetPackageAsync(new PackageVersionId(name, "1.1.0", "type=.jar"), false));
        // Release metadata lists every installed version, both 1.0.0 and 1.1.0.
        var xml = await feed.GetMetadataXmlForReleaseAsync(name, includeConnectors: false);
        Assert.Equal(["1.0.0", "1.1.0"], xml.Descendants("version").Select(e => e.Value).Order());
    }

    [Fact]
    public async Task MavenLegacy_InstallOpenHashDelete()
    {
        Init();
        var feed = NewFeed<MavenFeed>("Maven");
        foreach (var v in new[] { "1.0.0", "1.1.0" })
        {
            // Legacy Maven installs name group, artifact, version and extension separately; each
            // version gets a POM and a 3-byte jar.
            await feed.InstallPackageAsync("com.example", "demo", v, ".pom", new MemoryStream(Encoding.UTF8.GetBytes(Pom(v))));
            await feed.InstallPackageAsync("com.example", "demo", v, ".jar", new MemoryStream("jar"u8.ToArray()));
        }
        var versions = await feed.GetAllArtifactVersionsAsync("com.example", "demo");
        // Latest is the higher of the two installed versions.
        Assert.Equal("1.1.0", versions!.Latest!.ToString());
        using (var jar = await feed.OpenFileAsync("com.example", "demo", "1.0.0", ".jar"))
            Assert.NotNull(jar);
        // The SHA-1 is computed from the stored 3-byte jar and must equal a local hash of the same
        // bytes.
        Assert.Equal(System.Security.Cryptography.SHA1.HashData("jar"u8), await feed.GetArtifactHashAsync("com.example", "demo", "1.0.0", ".jar", MavenArtifactHashAlgorithm.SHA1));
        // Deleting a version removes all its files, leaving only 1.1.0 listed.
        await feed.DeleteArtifactVersionAsync("com.example", "demo", "1.0.0");
        Assert.Equal(["1.1.0"], (await feed.GetAllArtifactVersionsAsync("com.example", "demo"))!.Versions.Select(v => v.ToString()));
        // a higher version's first file makes it the latest
        await feed.InstallPackageAsync("com.example", "demo", "1.2.0", ".pom", new MemoryStream(Encoding.UTF8.GetBytes(Pom("1.2.0"))));
        Assert.Equal("1.2.0", (await feed.GetArtifactAsync("com.example", "demo"))!.LatestVersion!.ToString());
    }

    // ---- rules ----

    // Valid versions go to NuGet.Versioning's default comparer: SemVer 2 prerelease order, build metadata ignored.
    [Theory]
    [InlineData("1.0.0-beta.2", "1.0.0-beta.10", -1)]
    [InlineData("1.0.0+meta", "1.0.0", 0)]
    public void NuGetVersion_OrdersAsSemVer2(string a, string b, int sign) =>
        Assert.Equal(sign, Math.Sign(NuGetVersion.Compare(NuGetVersion.Parse(a), NuGetVersion.Parse(b))));

    /// <summary>
    /// Legacy parsing rejects a SemVer 2 dotted prerelease but accepts a four-part version with a
    /// simple one; unparsable text gives an InvalidNuGetVersion from Parse but null from TryParse.
    /// </summary>
    [Fact]
    public void NuGetVersion_Forms()
    {
        Assert.IsType<SemVer2NuGetVersion>(NuGetVersion.Parse("1.0.0-beta.1"));
        Assert.IsType<InvalidNuGetVersion>(NuGetVersion.Parse("1.0.0-beta.1", legacy: true));
        Assert.IsType<LegacyNuGetVersion>(NuGetVersion.Parse("1.0.0.1-beta", legacy: true));
        Assert.IsType<InvalidNuGetVersion>(NuGetVersion.Parse("not-a-version"));
        Assert.Null(NuGetVersion.TryParse("not-a-version"));
        // Normalization pads missing parts with zeros, so "1.0" becomes 1.0.0.
        Assert.Equal("1.0.0", NuGetVersion.Parse("1.0").ToNormalizedString());
        // OriginalUniquePart keeps the prerelease's case and drops the build metadata after '+'.
        Assert.Equal("1.0.0-Beta", NuGetVersion.Parse("1.0.0-Beta+abc").OriginalUniquePart);
        Assert.True(NuGetVersion.Parse("1.0.0-rc.1").IsPrerelease);
        // The PackageVersion wrapper still parses junk text but marks it not Valid.
        Assert.False(PackageVersion<NuGetVersion>.Parse("junk").Valid);
    }

    /// <summary>
    /// Missing segments count as zero, SNAPSHOT ranks below the release, and numbers compare by
    /// value in both the main part (2 below 10) and the qualifier.
    /// </summary>
    [Theory]
    [InlineData("1.0", "1.0.0", 0)]
    [InlineData("1.0-SNAPSHOT", "1.0", -1)]
    [InlineData("1.2", "1.10", -1)]
    [InlineData("1.0-2", "1.0-10", -1)]
    public void MavenVersion_Orders(string a, string b, int sign) =>
        Assert.Equal(sign, Math.Sign(MavenVersion.Compare(MavenVersion.Parse(a), MavenVersion.Parse(b))));

    [Fact]
    public void MavenVersion_SnapshotAndMetadataXml()
    {
        // A timestamped build maps back to its -SNAPSHOT form, and a release has none.
        Assert.Equal("1.0-SNAPSHOT", MavenVersion.Parse("1.0-20240115.093000-7").GenericSnapshot!.OriginalString);
        Assert.Null(MavenVersion.Parse("1.0").GenericSnapshot);
        Assert.Equal("SNAPSHOT", (MavenVersion.Parse("1.0-SNAPSHOT") as MavenVersion.StandardVersion)!.Qualifier);

        // With no latest element, Latest comes out as 1.2-SNAPSHOT, the last and highest listed
        // version; lastUpdated is read as year, month, day, hour, minute and second digits in UTC.
        var xml = "<metadata><groupId>g</groupId><artifactId>a</artifactId><versioning><release>1.1</release><versions><version>1.0</version><version>1.1</version><version>1.2-SNAPSHOT</version></versions><lastUpdated>20240102030405</lastUpdated></versioning></metadata>";
        var versions = MavenArtifactVersions.FromXml(System.Xml.XmlReader.Create(new StringReader(xml)));
        Assert.Equal("1.2-SNAPSHOT", versions.Latest!.ToString());
        Assert.Equal("1.1", versions.Release!.ToString());
        Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc), versions.LastUpdated);
        // In snapshot metadata the versions come from the snapshotVersion values, here one
        // timestamped build.
        var snapshot = "<metadata><version>1.2-SNAPSHOT</version><versioning><snapshotVersions><snapshotVersion><extension>jar</extension><value>1.2-20240102.030405-3</value></snapshotVersion></snapshotVersions></versioning></metadata>";
        Assert.Equal("1.2-20240102.030405-3", MavenArtifactVersions.FromXml(System.Xml.XmlReader.Create(new StringReader(snapshot))).Versions.Single().ToString());
    }

    // $filter text as the NuGet V2 feed compiles it: OData operator precedence and datetime literals.
    [Theory]
    [InlineData("Id eq 'A' or Id eq 'B' and IsPrerelease", true)]
    [InlineData("DownloadCount add 2 mul 3 eq 16", true)]
    [InlineData("DownloadCount sub 4 mod 3 eq 9", true)]
    [InlineData("DownloadCount gt 5 and DownloadCount lt 20", true)]
    [InlineData("Published gt datetime'2020-01-01T00:00:00'", true)]
    [InlineData("Published lt DateTime'2020-01-01T00:00:00Z'", false)]
    [InlineData("VersionDownloadCount eq 1.5", false, "de-DE")]
    public void NuGetV2ODataFilter_PrecedenceAndDatetime(string filter, bool matches, string? culture = null)
    {
        // FilterParser is reached by reflection from the assembly of AlreFenFeedPackageV2; Compile
        // is static and takes the filter text.
        var compile = typeof(AlreFenFeedPackageV2).Assembly.GetType("Privobex.AlreFen.Feeds.NuGet.V2.OData.FilterParser")!.GetMethod("Compile")!;
        var previousCulture = System.Globalization.CultureInfo.CurrentCulture;
        // Under de-DE, '.' is the group separator, so reading "1.5" with the current culture would
        // give 15, equal to VersionDownloadCount and a match; expecting false shows numeric
        // literals are read independent of culture.
        if (culture != null)
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(culture);
        try
        {
            // With Id A, DownloadCount 10 and IsPrerelease false: "and" binds tighter, so A or (B
            // and false) is true; 10 + 2 × 3 = 16; 10 − (4 mod 3) = 9; 10 lies between 5 and 20;
            // Published falls after the datetime literal, so gt holds and lt does not.
            var compiled = compile.Invoke(null, [filter])!;
            var predicate = (Func<AlreFenFeedPackageV2, bool>)compiled.GetType().GetProperty("Delegate")!.GetValue(compiled)!;
            var package = new AlreFenFeedPackageV2([new("Id", "A"), new("DownloadCount", 10), new("VersionDownloadCount", 15), new("IsPrerelease", false), new("Published", new DateTime(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc))]);
            Assert.Equal(matches, predicate(package));
        }
        finally
        {
            // The culture is restored even when an assert fails, so later tests in the same thread
            // keep their culture.
            System.Globalization.CultureInfo.CurrentCulture = previousCulture;
        }
    }

    // The V2 OData JSON output carries an inline count in "d" as "__count", the key verbose OData clients read.
    [Fact]
    public void NuGetV2ODataJson_WritesTheInlineCountAsUnderscoreCount()
    {
        var package = new AlreFenFeedPackageV2([new("Id", "A")]);
        var writer = new StringWriter();
        // The count of 42 is independent of the single item in the set, and with AllPages it is
        // written after the results array, before "d" and the outer object close.
        Privobex.AlreFen.Feeds.NuGet.V2.OData.PackageFormatters.Json.WriteQuery(new SimpleResultSet<AlreFenFeedPackageV2>([package], 42), writer, "Packages", "http://localhost/", "feed", InlineCountMode.AllPages, null!);
        Assert.EndsWith("],\"__count\":42}}", writer.ToString());
    }

    [Fact]
    public void ParsedNuGetPackage_ReadsTheNuspec()
    {
        // Read parses the nupkg stream, and the cast gives its nuspec metadata, including the one
        // net8.0 dependency group.
        var package = ParsedNuGetPackage.Read(Nupkg("A.B", "2.0.1"));
        var metadata = (NuGetPackageMetadata)package;
        Assert.Equal("A.B", metadata.Id);
        Assert.Equal("net8.0", metadata.DependencyGroups.Single().TargetFramework);
        // Input that is not a zip throws InvalidDataException specifically, not just any
        // exception.
        Assert.Throws<InvalidDataException>(() => ParsedNuGetPackage.Read(new MemoryStream("nope"u8.ToArray())));
    }
}
