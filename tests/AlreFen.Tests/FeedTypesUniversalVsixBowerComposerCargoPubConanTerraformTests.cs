/*
 * Builds small packages of each format in memory, installs them into feeds created per test over
 * the shared test database, and checks what the feeds read back: purls, summaries, version order,
 * relative download URLs, file listings, listing state and deletion. Archives come from the Zip
 * and TarGz helpers. Cargo uploads come from PublishBody. Conan recipes and binaries come from
 * ConanFeedWithPackagesAsync as separate files, each keyed by its purl. Drop-path tests write
 * files to a temporary directory and run the import execution against the feed's id, while the
 * closing theories and facts call version parsing, Conan references and manifest readers directly,
 * without a feed.
 */
using System.IO.Compression;
using System.Text;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Executions;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Bower;
using Privobex.AlreFen.Feeds.Cargo;
using Privobex.AlreFen.Feeds.Composer;
using Privobex.AlreFen.Feeds.Conan;
using Privobex.AlreFen.Feeds.Pub;
using Privobex.AlreFen.Feeds.Terraform;
using Privobex.AlreFen.Feeds.Universal;
using Privobex.AlreFen.Feeds.Vsix;
using Xunit;

namespace AlreFen.Tests;

/// <summary>
/// Feed types Universal, VSIX, Bower, Composer, Cargo, Pub, Conan and Terraform through the real feed classes against the
/// test database: (1) install, (2) get/list/search/details/open/files, (3) delete and list/unlist, (4) what the feed gives its clients;
/// then the rules these rest on (versions, manifests, the cargo publish body, Conan references).
/// </summary>
[Collection("AlreFenCore")]
public class FeedTypesUniversalVsixBowerComposerCargoPubConanTerraformTests
{
    /// <summary>
    /// Called only by Manifests_AreReadFromPackages, the one test here that reads packages without
    /// first creating a feed through NewFeed.
    /// </summary>
    private static void Init() => TestDatabase.InitCore();

    /// <summary>
    /// Runs the path import as an execution and returns its row, whose ExecutionStatus_Code callers
    /// expect to be "S". Subdirectories are always enumerated, which the Composer and Conan drop
    /// tests depend on because their files sit in nested folders such as acme/ or
    /// _/_/fmt/10.2.1/{revision}/.
    /// </summary>
    internal static async Task<Tables.Executions_Extended> ImportFromPathAsync(int feedId, string path, bool deleteFiles)
        => (await RunAsync(new ImportFromPathExecuion { FeedId = feedId, ImportPath = path, DeleteFiles = deleteFiles, EnumerateSubDirectories = true })).Row;

    // ---- packages the tests build ----

    internal static byte[] UPack(string group, string name, string version, params (string, string)[] files)
        => Zip([("upack.json", $"{{\"group\":\"{group}\",\"name\":\"{name}\",\"version\":\"{version}\",\"description\":\"{name} package\"}}"), .. files]);

    /// <summary>
    /// The manifest's Identity Id and Version become the purl, DisplayName is read back as Title
    /// and Description as Summary; hello.dll only gives the file listing a second name.
    /// </summary>
    private static byte[] Vsix(string id, string version) => Zip(
        ("extension.vsixmanifest", $"<?xml version=\"1.0\" encoding=\"utf-8\"?><PackageManifest Version=\"2.0.0\" xmlns=\"http://schemas.microsoft.com/developer/vsx-schema/2011\"><Metadata><Identity Id=\"{id}\" Version=\"{version}\" Language=\"en-US\" Publisher=\"Acme\" /><DisplayName>Hello Tools</DisplayName><Description>Says hello</Description><Tags>hello, tools</Tags></Metadata></PackageManifest>"),
        ("hello.dll", "MZ"));

    /// <summary>
    /// composer.json carries a name but no version, so every install of this zip must get its
    /// version from the install context; files sit under widget/, the path
    /// GetFileWithinPackageAsync later asks for.
    /// </summary>
    internal static byte[] ComposerZip(string name) => Zip(("widget/composer.json", $"{{\"name\":\"{name}\",\"description\":\"A widget\",\"license\":\"MIT\",\"require\":{{\"php\":\">=8.1\"}}}}"), ("widget/src/Widget.php", "<?php"));

    /// <summary>
    /// A gzip tarball laid out as cargo packages a crate, every entry under a {name}-{version}/
    /// folder; the single serde line under [dependencies] is what the Cargo test finds in its
    /// Dependencies group.
    /// </summary>
    internal static byte[] Crate(string name, string version) => TarGz(
        ($"{name}-{version}/Cargo.toml", $"[package]\nname = \"{name}\"\nversion = \"{version}\"\nedition = \"2021\"\ndescription = \"A crate\"\nlicense = \"MIT\"\n\n[dependencies]\nserde = \"1.0\"\n"),
        ($"{name}-{version}/src/lib.rs", "pub fn hi() {}"));

    /// <summary>The body `cargo publish` sends: u32 JSON length, JSON, u32 crate length, crate (little-endian).</summary>
    private static byte[] PublishBody(string name, string version, byte[] crate)
    {
        // The header repeats name and version (as "vers") with empty deps, features and authors;
        // each length is written as four little-endian bytes, so a 70-byte header is preceded by
        // 46 00 00 00.
        var json = Encoding.UTF8.GetBytes($"{{\"name\":\"{name}\",\"vers\":\"{version}\",\"deps\":[],\"features\":{{}},\"authors\":[]}}");
        var ms = new MemoryStream();
        // BinaryWriter writes the uint lengths little-endian on every platform, which matches the
        // layout in the summary.
        var w = new BinaryWriter(ms);
        w.Write((uint)json.Length);
        w.Write(json);
        w.Write((uint)crate.Length);
        w.Write(crate);
        // Pushes any buffered bytes into the MemoryStream before ToArray copies its contents.
        w.Flush();
        return ms.ToArray();
    }

    /// <summary>
    /// pubspec.yaml sits at the archive root; the name is fixed as hello_dart and only the version
    /// varies, so each call makes another version of the same package.
    /// </summary>
    internal static byte[] PubPackage(string version) => TarGz(
        ("pubspec.yaml", $"name: hello_dart\nversion: {version}\ndescription: Says hello from Dart.\nenvironment:\n  sdk: '>=3.0.0 <4.0.0'\n"),
        ("lib/hello.dart", "void hi() {}"));

    /// <summary>
    /// A Terraform module is packed as a UPack-style zip: name "vpc.aws" is split at the dot into
    /// the two name arguments the Terraform lookups take (vpc, aws), and "summary" rather than
    /// "description" supplies the Summary.
    /// </summary>
    private static byte[] TerraformModule(string version) => Zip(("upack.json", $"{{\"group\":\"acme\",\"name\":\"vpc.aws\",\"version\":\"{version}\",\"summary\":\"A VPC\"}}"), ("main.tf", "resource \"aws_vpc\" \"this\" {}"));

    private const string ConanFile = "from conan import ConanFile\n\nclass ZlibConan(ConanFile):\n    name = \"zlib\"\n    license = \"Zlib\"\n    description = \"A compression library\"\n";
    /// <summary>
    /// Fixed identifiers passed to CreatePUrl: RRev and RRev2 as recipe revisions, Pid as the
    /// binary package id and PRev as that binary's package revision.
    /// </summary>
    private const string RRev = "0123456789abcdef0123456789abcdef", RRev2 = "11112222333344445555666677778888", Pid = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa", PRev = "fedcba9876543210fedcba9876543210";

    /// <summary>
    /// Installs recipe revision RRev with conanfile.py and conanmanifest.txt, one binary Pid/PRev
    /// under RRev with conaninfo.txt and conan_package.tgz, and a second recipe revision RRev2
    /// holding only a conanfile.py. The feed is returned undisposed, so the caller owns it.
    /// </summary>
    private static async Task<ConanFeed> ConanFeedWithPackagesAsync(ConanPackageId id)
    {
        var feed = NewFeed<ConanFeed>("Conan");
        // Each Conan file is its own package: the purl in the install context alone decides the
        // reference, revision, binary and file name it is stored under.
        async Task Add(PackageVersionId purl, byte[] content) => await feed.AddPackageAsync(new MemoryStream(content), InstallPackageOptions.Default, new PackageInstallContext { PUrl = purl });
        await Add(ConanFeed.CreatePUrl(id, RRev, "conanfile.py"), Encoding.UTF8.GetBytes(ConanFile));
        await Add(ConanFeed.CreatePUrl(id, RRev, "conanmanifest.txt"), Encoding.UTF8.GetBytes("1\n"));
        // The indented [settings] block is what GetRecipeSearchAsync later returns as
        // settings.arch for Pid.
        await Add(ConanFeed.CreatePUrl(id, RRev, Pid, PRev, "conaninfo.txt"), Encoding.UTF8.GetBytes("[settings]\n    arch=x86_64\n    os=Linux\n[options]\n    shared=False\n"));
        await Add(ConanFeed.CreatePUrl(id, RRev, Pid, PRev, "conan_package.tgz"), TarGz(("lib/libz.a", "!<arch>")));
        // The appended comment line gives RRev2 content that differs from RRev; the test expects
        // this revision listed first and reported as latest.
        await Add(ConanFeed.CreatePUrl(id, RRev2, "conanfile.py"), Encoding.UTF8.GetBytes(ConanFile + "# 2\n"));
        return feed;
    }

    // ---- Universal ----

    [Fact]
    public async Task Universal_InstallsUPackAndVirtualPackage_AndAssemblesTheVirtualOne()
    {
        using var feed = NewFeed<UPackFeed>("Universal");
        var purl = await feed.AddPackageAsync(new MemoryStream(UPack("acme/tools", "hello", "1.2.0", ("package/bin/run.sh", "echo hi"))));
        // The slash in group acme/tools is percent-encoded as %2F inside the purl's namespace.
        Assert.Equal("pkg:upack/acme%2Ftools/hello@1.2.0", purl.ToString());

        // This package ships no files of its own: its single contents entry takes hello 1.2.0's
        // package/bin folder and places it at virtualPath tools.
        var virtualPurl = await feed.AddPackageAsync(new MemoryStream(Zip(("upack.json",
            "{\"group\":\"acme/tools\",\"name\":\"bundle\",\"version\":\"0.1.0\",\"contents\":[{\"source\":{\"group\":\"acme/tools\",\"name\":\"hello\",\"version\":\"1.2.0\",\"packagePath\":\"package/bin\"},\"virtualPath\":\"tools\"}]}"))));
        var bundle = await feed.GetPackageAsync(virtualPurl, false);
        Assert.Equal(FeedPackageState.Virtual, bundle!.PackageState);
        // Opening the virtual package yields a zip with a upack.json and hello's
        // package/bin/run.sh re-rooted as package/tools/run.sh.
        using var stream = await feed.OpenLocalPackageAsync(bundle);
        using var zip = new ZipArchive(stream);
        Assert.Equal(["upack.json", "package/tools/run.sh"], zip.Entries.Select(e => e.FullName));
    }

    [Fact]
    public async Task Universal_GetListSearchDetailsOpenAndFiles()
    {
        using var feed = NewFeed<UPackFeed>("Universal");
        var pkg = UPack("acme/tools", "hello", "1.2.0", ("package/readme.txt", "hi"));
        var purl = await feed.AddPackageAsync(new MemoryStream(pkg));
        // 1.10.0-beta ranks above 1.2.0 because minor 10 > 2 decides before any prerelease tag is
        // compared, so it sorts first and is the single latest version.
        await feed.AddPackageAsync(new MemoryStream(UPack("acme/tools", "hello", "1.10.0-beta")));

        var got = await feed.GetPackageAsync(purl, false);
        Assert.Equal("hello package", got!.Summary);
        // Download URL and file name are built from group, name and version; in the URL the
        // group's slash stays a path separator.
        Assert.Equal("/download/acme/tools/hello/1.2.0", ((IStandardCanonicalPackageMetadata)got).DownloadUrl);
        Assert.Equal("hello-1.2.0.upack", ((IStandardCanonicalPackageMetadata)got).FileName);
        Assert.Equal(["1.10.0-beta", "1.2.0"], (await ToListAsync(feed.GetPackagesAsync(purl.Name, null, false))).Select(p => p.PUrl.Version));
        Assert.Equal("1.10.0-beta", Assert.Single(await ToListAsync(feed.GetLatestPackageVersionsAsync())).PUrl.Version);
        // The partial term hell still matches hello; results come grouped, so SelectMany flattens
        // them before Single checks there is exactly one.
        Assert.Single((await feed.SearchLatestPackagesAsync("hell", 10, true)).Results.SelectMany(r => r));
        var id = new BrowsablePackageId("acme/tools", "hello", PackageVersion<SemanticVersion2>.Parse("1.2.0"));
        Assert.NotNull(await feed.GetPackageDetailsAsync(id));
        Assert.Equal(2, (await feed.ListPackageVersionsAsync(id)).Count);
        // The downloaded stream must equal the installed bytes exactly.
        using (var s = await feed.DownloadPackageAsync(got, null))
        {
            var ms = new MemoryStream();
            s!.CopyTo(ms);
            Assert.Equal(pkg, ms.ToArray());
        }
        Assert.Contains("package/readme.txt", (await ToListAsync(feed.ListFilesWithinPackageAsync(purl))).Select(f => f.Name));
        Assert.NotNull(await feed.GetFileWithinPackageAsync(purl, "package/readme.txt"));
    }

    [Fact]
    public async Task Universal_DeleteUnlistAndVersionListing()
    {
        using var feed = NewFeed<UPackFeed>("Universal");
        var p1 = await feed.AddPackageAsync(new MemoryStream(UPack("acme", "hello", "1.0.0")));
        var p2 = await feed.AddPackageAsync(new MemoryStream(UPack("acme", "hello", "2.0.0")));
        // Versions come back newest first.
        Assert.Equal(["2.0.0", "1.0.0"], (await ToListAsync(feed.GetVersionsAsync("acme", "hello", default))).Select(p => p.PUrl.Version));

        // Unlisting keeps the package retrievable by purl with Listed false; setting Listed true
        // flips it back.
        await feed.SetPackageStatusAsync(p1, new PackageStatus(Listed: false));
        Assert.False((await feed.GetPackageAsync(p1, false))!.Listed);
        await feed.SetPackageStatusAsync(p1, new PackageStatus(Listed: true));
        Assert.True((await feed.GetPackageAsync(p1, false))!.Listed);

        // Deleting the newer version leaves only 1.0.0 in the version listing.
        await feed.DeletePackageAsync(p2);
        Assert.Equal(["1.0.0"], (await ToListAsync(feed.GetVersionsAsync("acme", "hello", default))).Select(p => p.PUrl.Version));
    }

    [Fact]
    public async Task Universal_RepackagesWithHistory()
    {
        using var feed = NewFeed<UPackFeed>("Universal");
        await feed.AddPackageAsync(new MemoryStream(UPack("acme/tools", "hello", "1.2.0-rc.1", ("package/a.txt", "a"))));
        // Repackaging 1.2.0-rc.1 as 1.2.0 produces one output file, which does not appear in the
        // feed until the next line installs it.
        using var output = await ((IRepackageFeed)feed).RepackageAsync(new RepackageOptions { Group = "acme/tools", Name = "hello", OriginalVersion = "1.2.0-rc.1", NewVersion = "1.2.0", RepackagedBy = "tester", Comments = "release" }, default);
        var purl = await feed.AddPackageAsync(Assert.Single(output.Files));
        Assert.Equal("1.2.0", purl.Version);
        // The installed result carries one history record naming the source as group/name, the old
        // version, and Comments as the reason.
        var history = Assert.Single(await ((IStandardCanonicalPackageMetadata)(await feed.GetPackageAsync(purl, false))!).GetRepackageHistoryAsync(default));
        Assert.Equal(("acme/tools/hello", "1.2.0-rc.1", "release"), (history.FromName, history.FromVersion, history.Reason));
    }

    [Fact]
    public async Task Universal_ImportFromPathExecution()
    {
        using var feed = NewFeed<UPackFeed>("Universal");
        var dir = Directory.CreateTempSubdirectory("upack-drop-").FullName;
        // An empty group writes "group":"" into upack.json; the package is then found by a name id
        // that has no group.
        File.WriteAllBytes(Path.Combine(dir, "dropped-3.0.0.upack"), UPack("", "dropped", "3.0.0"));
        // deleteFiles is true, so after a successful import the dropped file must no longer exist.
        Assert.Equal("S", (await ImportFromPathAsync(feed.FeedId, dir, true)).ExecutionStatus_Code);
        Assert.NotNull(await feed.GetPackageAsync(new PackageVersionId(new PackageNameId(FeedType.Universal, "dropped"), "3.0.0"), false));
        Assert.False(File.Exists(Path.Combine(dir, "dropped-3.0.0.upack")));
    }

    // ---- VSIX ----

    [Fact]
    public async Task Vsix_InstallGetListOpenFilesDeleteAndGalleryData()
    {
        using var feed = NewFeed<VsixFeed>("VSIX");
        var p1 = await feed.AddPackageAsync(new MemoryStream(Vsix("Acme.Hello", "1.2.3")));
        var p2 = await feed.AddPackageAsync(new MemoryStream(Vsix("Acme.Hello", "1.10.0")));
        Assert.Equal("pkg:vsix/Acme.Hello@1.2.3", p1.ToString());
        // With CreateOnly, a second install of the same id and version raises
        // PackageAlreadyExistsException.
        await Assert.ThrowsAsync<PackageAlreadyExistsException>(() => feed.AddPackageAsync(new MemoryStream(Vsix("Acme.Hello", "1.2.3")), InstallPackageOptions.CreateOnly));

        var pkg = await feed.GetPackageAsync(p1, false);
        Assert.Equal("Says hello", pkg!.Summary);
        Assert.Equal("Hello Tools", pkg.Title);
        Assert.Equal(["extension.vsixmanifest", "hello.dll"], (await ToListAsync(feed.ListFilesWithinPackageAsync(p1))).Select(f => f.Name).OrderBy(n => n));
        Assert.Single((await ((IBrowsablePackageFeed)feed).SearchPackagesAsync("hello", 10, true)).Results);

        // gallery data: latest entry per extension, its download URL and the atom.xml endpoint
        Assert.Equal("1.10.0", Assert.Single(await ToListAsync(feed.GetLatestPackageVersionsAsync())).PUrl.Version);
        // The download URL is built from the package passed in, here version 1.2.3, not from the
        // latest version.
        Assert.EndsWith("/downloads/Acme.Hello/1.2.3", feed.GetPackageDownloadUrl(pkg));
        // The feed's API endpoint is the atom.xml gallery feed.
        Assert.EndsWith("/atom.xml", ((IBrowsablePackageFeed)feed).ApiEndpointUrl);

        await feed.DeletePackageAsync(p2);
        Assert.Single(await ToListAsync(feed.GetPackagesAsync(p1.Name, null, false)));
    }

    // ---- Bower ----

    [Fact]
    public async Task Bower_RegisterLookupSearchDelete()
    {
        using var feed = NewFeed<BowerFeed>("Bower");
        // A Bower entry is only a name and a repository URL written straight to the database; no
        // package content is installed.
        DB.BowerPackages_CreateOrUpdatePackage(feed.FeedId, "jquery-lite", "https://git.example/jquery-lite.git");
        DB.BowerPackages_CreateOrUpdatePackage(feed.FeedId, "lodash-lite", "https://git.example/lodash-lite.git");

        Assert.Equal("https://git.example/jquery-lite.git", feed.TryGetPackage("jquery-lite")!.RepositoryUrl);
        // "lite" matches both names, and GetPopularPackages with null also returns both.
        Assert.Equal(2, feed.Search("lite", 10).Count());
        Assert.Equal(2, feed.GetPopularPackages(null).Count());
        Assert.Single((await ((IBrowsablePackageFeed)feed).SearchPackagesAsync("jquery", 10, false)).Results);

        // Bower entries have no versions, so the browsable id passes null as its version; the
        // delete removes the registration itself.
        await ((IBrowsablePackageFeed)feed).DeletePackageAsync(new BrowsablePackageId("jquery-lite", null!), true);
        Assert.Null(feed.TryGetPackage("jquery-lite"));
    }

    // ---- Composer ----

    [Fact]
    public async Task Composer_VersionFromInstallContext_ReadAndDelete()
    {
        using var feed = NewFeed<ComposerFeed>("Composer");
        // Version 1.2.0 comes from the purl in the install context, since composer.json has none;
        // group acme and name widget agree with the manifest's name.
        var p1 = await feed.AddPackageAsync(new MemoryStream(ComposerZip("acme/widget")), InstallPackageOptions.Default,
            new PackageInstallContext { PUrl = new PackageVersionId(new PackageNameId(FeedType.Composer, "widget", "acme"), "1.2.0") });
        // With no purl in the context, the version is taken from the file name: widget-1.3.0.zip
        // gives 1.3.0, while group and name still come from composer.json.
        var p2 = await feed.AddPackageAsync(new MemoryStream(ComposerZip("acme/widget")), InstallPackageOptions.Default, new PackageInstallContext { FileName = "widget-1.3.0.zip" });
        Assert.Equal("pkg:composer/acme/widget@1.3.0", p2.ToString());

        var pkg = await feed.GetPackageAsync(p1, false);
        Assert.Equal("A widget", pkg!.Summary);
        // The relative download URL has the form download/{group}/{name}/{version}.zip.
        Assert.Equal("download/acme/widget/1.2.0.zip", ((IStandardCanonicalPackageMetadata)pkg).DownloadUrl);
        Assert.Equal(["1.3.0", "1.2.0"], (await ToListAsync(feed.GetPackagesAsync(p1.Name, null, false))).Select(p => p.PUrl.Version));
        Assert.NotNull(await feed.GetFileWithinPackageAsync(p1, "widget/src/Widget.php"));

        await feed.DeletePackageAsync(p2);
        Assert.Single(await ToListAsync(feed.GetPackagesAsync(p1.Name, null, false)));
    }

    [Fact]
    public async Task Composer_DropPathImport()
    {
        using var feed = NewFeed<ComposerFeed>("Composer");
        var dir = Directory.CreateTempSubdirectory("composer-drop-").FullName;
        Directory.CreateDirectory(Path.Combine(dir, "acme"));
        // The archive sits in an acme subfolder and its composer.json names acme/gadget without a
        // version; after import it is found as acme/gadget 2.0.1, the version in the file name.
        File.WriteAllBytes(Path.Combine(dir, "acme", "gadget-2.0.1.zip"), Zip(("composer.json", "{\"name\":\"acme/gadget\"}")));
        Assert.Equal("S", (await ImportFromPathAsync(feed.FeedId, dir, true)).ExecutionStatus_Code);
        Assert.NotNull(await feed.GetPackageAsync(new PackageVersionId(new PackageNameId(FeedType.Composer, "gadget", "acme"), "2.0.1"), false));
        Assert.False(File.Exists(Path.Combine(dir, "acme", "gadget-2.0.1.zip")));
    }

    // ---- Cargo ----

    [Fact]
    public async Task Cargo_InstallsPublishBodyAndPlainCrate()
    {
        using var feed = NewFeed<CargoFeed>("Cargo");
        // The same feed accepts a bare crate and a cargo publish body; both purls take name and
        // version from Cargo.toml.
        var plain = await feed.AddPackageAsync(new MemoryStream(Crate("hello-rs", "0.1.0")));
        var published = await feed.AddPackageAsync(new MemoryStream(PublishBody("hello-rs", "0.2.0", Crate("hello-rs", "0.2.0"))));
        Assert.Equal("pkg:cargo/hello-rs@0.1.0", plain.ToString());
        Assert.Equal("pkg:cargo/hello-rs@0.2.0", published.ToString());

        // the publish body's JSON header is not stored: the file is the crate itself
        using (var s = await feed.OpenLocalPackageAsync(published))
        {
            var b = new byte[2];
            s.ReadExactly(b);
            // 0x1F 0x8B is the gzip magic number, so the stored file starts at the crate itself
            // and not at the body's length prefix.
            Assert.Equal(new byte[] { 0x1F, 0x8B }, b);
        }
        var crate = await feed.GetPackageAsync(published, false);
        Assert.Equal("A crate", crate!.Summary);
        // The relative download URL has the form crates/{name}/{version}/download.
        Assert.Equal("crates/hello-rs/0.2.0/download", ((IStandardCanonicalPackageMetadata)crate).DownloadUrl);
        // Entries in Cargo.toml's [dependencies] table form the dependency group titled
        // Dependencies.
        Assert.Equal("serde", Assert.Single(((IStandardCanonicalPackageMetadata)crate).DependencyGroups.First(g => g.Title == "Dependencies").Dependencies).DisplayName);
        Assert.Contains("hello-rs-0.2.0/src/lib.rs", (await ToListAsync(feed.ListFilesWithinPackageAsync(published))).Select(f => f.Name));

        // The published version is unlisted and then deleted, leaving only 0.1.0.
        await feed.SetPackageStatusAsync(published, new PackageStatus(Listed: false));
        Assert.False((await feed.GetPackageAsync(published, false))!.Listed);
        await feed.DeletePackageAsync(published);
        Assert.Single(await ToListAsync(feed.GetPackagesAsync(plain.Name, null, false)));
    }

    // ---- Pub ----

    [Fact]
    public async Task Pub_InstallGetListFilesDelete()
    {
        using var feed = NewFeed<PubFeed>("Pub");
        var p1 = await feed.AddPackageAsync(new MemoryStream(PubPackage("1.0.0")));
        // A dev prerelease of a later version is installed beside 1.0.0.
        var p2 = await feed.AddPackageAsync(new MemoryStream(PubPackage("1.1.0-dev.1")));
        Assert.Equal("pkg:pub/hello_dart@1.0.0", p1.ToString());
        var pkg = await feed.GetPackageAsync(p1, false);
        Assert.Equal("Says hello from Dart.", pkg!.Summary);
        // what the pub API's version document carries: the pubspec as JSON and the archive URL
        var ms = new MemoryStream();
        // The writer is disposed, and so flushed, before ms is read; parsing inside this block
        // could see a partial buffer.
        using (var w = new System.Text.Json.Utf8JsonWriter(ms))
            pkg.Pubspec.WriteTo(w);
        using (var doc = System.Text.Json.JsonDocument.Parse(ms.ToArray()))
        {
            Assert.Equal("hello_dart", doc.RootElement.GetProperty("name").GetString());
            Assert.Equal("1.0.0", doc.RootElement.GetProperty("version").GetString());
        }
        Assert.Equal("packages/hello_dart/versions/1.0.0.tar.gz", ((IStandardCanonicalPackageMetadata)pkg).DownloadUrl);
        // 1.1.0-dev.1 sorts above 1.0.0 because 1.1.0 > 1.0.0 is decided before the prerelease tag
        // counts.
        Assert.Equal(["1.1.0-dev.1", "1.0.0"], (await ToListAsync(feed.GetPackagesAsync(p1.Name, null, false))).Select(p => p.PUrl.Version));
        Assert.NotNull(await feed.GetFileWithinPackageAsync(p1, "lib/hello.dart"));
        await feed.DeletePackageAsync(p2);
        Assert.Single(await ToListAsync(feed.GetPackagesAsync(p1.Name, null, false)));
    }

    // ---- Conan ----

    [Fact]
    public async Task Conan_RevisionsFilesSearchAndDownloadUrls()
    {
        // Name, version, user and channel; the helper installs every file under this reference.
        var id = new ConanPackageId("zlib", "1.3.1", "acme", "stable");
        using var feed = await ConanFeedWithPackagesAsync(id);

        var recipe = await feed.GetPackageAsync(ConanFeed.CreatePUrl(id, RRev, "conanfile.py"), false);
        Assert.Equal("A compression library", recipe!.Summary);
        // Recipe revisions come newest first, RRev2 before RRev, and RRev2 is the latest.
        Assert.Equal([RRev2, RRev], (await ToListAsync(feed.ListRecipeRevisionsAsync(id, default))).Select(r => r.Revision));
        Assert.Equal(RRev2, (await feed.GetLatestRecipeRevisionAsync(id, default)).Revision);
        // Binary Pid under RRev has just one package revision, PRev.
        Assert.Equal([PRev], (await ToListAsync(feed.ListPackageRevisionsAsync(id, RRev, Pid, default))).Select(r => r.Revision));
        // File lists are kept per revision, so RRev2 holds only its conanfile.py; the order is not
        // asserted, hence OrderBy.
        Assert.Equal(["conanfile.py", "conanmanifest.txt"], (await ToListAsync(feed.ListRecipeFilesAsync(id, RRev, default))).OrderBy(f => f));
        Assert.Equal(["conanfile.py"], await ToListAsync(feed.ListRecipeFilesAsync(id, RRev2, default)));
        Assert.Equal(["conan_package.tgz", "conaninfo.txt"], (await ToListAsync(feed.ListPackageFilesAsync(id, RRev, Pid, PRev, default))).OrderBy(f => f));
        Assert.Equal([id], await ToListAsync(feed.SearchRecipesAsync("zlib", default)));
        // The search maps each binary package id to its conaninfo.txt read as JSON, so the line
        // arch=x86_64 under [settings] becomes settings.arch.
        var search = Assert.Single(await ToListAsync(feed.GetRecipeSearchAsync(id, RRev, default)));
        Assert.Equal(Pid, search.Key);
        Assert.Equal("x86_64", search.Value.GetProperty("settings").GetProperty("arch").GetString());
        // The v2 path is name/version/user/channel, then revisions/{recipe revision}/files/{file
        // name}.
        Assert.Equal($"v2/conans/zlib/1.3.1/acme/stable/revisions/{RRev}/files/conanfile.py", IConanPackage.GetRelativeDownloadUrl(recipe.PUrl));

        // Deleting one file removes only that file from its recipe revision.
        await feed.DeletePackageAsync(ConanFeed.CreatePUrl(id, RRev, "conanmanifest.txt"));
        Assert.Equal(["conanfile.py"], await ToListAsync(feed.ListRecipeFilesAsync(id, RRev, default)));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Conan_DropPathImport_DeletesFilesOnlyWhenAsked(bool deleteFiles)
    {
        using var feed = NewFeed<ConanFeed>("Conan");
        var dir = Directory.CreateTempSubdirectory("conan-drop-").FullName;
        // Drop layout the import reads: user and channel folders (_ for none), then name, version
        // and recipe revision, with binaries below in {package id}/{package revision}.
        var rdir = Path.Combine(dir, "_", "_", "fmt", "10.2.1", RRev);
        Directory.CreateDirectory(Path.Combine(rdir, Pid, PRev));
        // This conanfile has no name or version attributes; the reference comes from the folder
        // path.
        File.WriteAllText(Path.Combine(rdir, "conanfile.py"), "class FmtConan(ConanFile):\n    license = \"MIT\"\n");
        File.WriteAllText(Path.Combine(rdir, Pid, PRev, "conaninfo.txt"), "[settings]\n");

        Assert.Equal("S", (await ImportFromPathAsync(feed.FeedId, dir, deleteFiles)).ExecutionStatus_Code);
        var fmt = new ConanPackageId("fmt", "10.2.1");
        Assert.NotNull(await feed.GetPackageAsync(ConanFeed.CreatePUrl(fmt, RRev, "conanfile.py"), false));
        Assert.NotNull(await feed.GetPackageAsync(ConanFeed.CreatePUrl(fmt, RRev, Pid, PRev, "conaninfo.txt"), false));
        // The source files survive the import exactly when deleteFiles is false.
        Assert.Equal(!deleteFiles, File.Exists(Path.Combine(rdir, "conanfile.py")));
        Assert.Equal(!deleteFiles, File.Exists(Path.Combine(rdir, Pid, PRev, "conaninfo.txt")));
    }

    // ---- Terraform ----

    [Fact]
    public async Task Terraform_InstallModuleVersionsAndDelete()
    {
        using var feed = NewFeed<TerraformFeed>("Terraform");
        var p1 = await feed.AddPackageAsync(new MemoryStream(TerraformModule("1.0.0")));
        var p2 = await feed.AddPackageAsync(new MemoryStream(TerraformModule("1.1.0")));
        Assert.Equal("pkg:terraform/acme/vpc.aws@1.0.0", p1.ToString());
        // Versions are looked up by namespace and the two halves of vpc.aws, newest first.
        Assert.Equal(["1.1.0", "1.0.0"], (await ToListAsync(feed.GetModuleVersionsAsync("acme", "vpc", "aws"))).Select(m => m.PUrl.Version));
        var module = await feed.GetModuleAsync("acme", "vpc", "aws", "1.0.0");
        // The relative content URL has the form {namespace}/{first half}/{second
        // half}/{version}/content.zip.
        Assert.Equal("acme/vpc/aws/1.0.0/content.zip", module!.ContentDownloadUrl);
        Assert.Equal("A VPC", module.Summary);
        Assert.NotNull(await feed.GetFileWithinPackageAsync(p1, "main.tf"));
        await feed.DeletePackageAsync(p2);
        Assert.Single(await ToListAsync(feed.GetModuleVersionsAsync("acme", "vpc", "aws")));
    }

    // ---- rules the jobs rest on ----

    [Theory]
    [InlineData("1.2.3", "1.10.0")]
    public void VsixVersion_Orders(string lower, string higher)
        => Assert.True(PackageVersion<VsixVersion>.Parse(lower) < PackageVersion<VsixVersion>.Parse(higher));

    /// <summary>
    /// Numeric parts compare as numbers (9 &lt; 10 in the minor); a prerelease ranks below its
    /// release (1.0.0-beta &lt; 1.0.0), and alpha ranks below beta.
    /// </summary>
    [Theory]
    [InlineData("1.9.0", "1.10.0")]
    [InlineData("1.0.0-beta", "1.0.0")]
    [InlineData("1.0.0-alpha", "1.0.0-beta")]
    public void ComposerVersion_Orders(string lower, string higher)
        => Assert.True(PackageVersion<ComposerVersion>.Parse(lower) < PackageVersion<ComposerVersion>.Parse(higher));

    /// <summary>
    /// A dev prerelease of 1.1.0 falls between 1.0.0 and 1.1.0.
    /// </summary>
    [Theory]
    [InlineData("1.0.0", "1.1.0-dev.1")]
    [InlineData("1.1.0-dev.1", "1.1.0")]
    public void SemanticVersion2Rc1_Orders(string lower, string higher)
        => Assert.True(PackageVersion<SemanticVersion2Rc1>.Parse(lower) < PackageVersion<SemanticVersion2Rc1>.Parse(higher));

    /// <summary>
    /// Conan versions may have two parts: 1.2 &lt; 1.10 numerically, a -pre suffix ranks below the
    /// plain version, and with an equal prefix the longer prerelease 1.0-a.b ranks above 1.0-a.
    /// </summary>
    [Theory]
    [InlineData("1.2", "1.10")]
    [InlineData("1.0-pre", "1.0")]
    [InlineData("1.0-a", "1.0-a.b")]
    public void ConanVersion_Orders(string lower, string higher)
        => Assert.True(PackageVersion<ConanVersion>.Parse(lower) < PackageVersion<ConanVersion>.Parse(higher));

    [Fact]
    public void ConanPackageId_ParsesAndFormatsReferences()
    {
        // The #abc recipe revision is accepted but not kept in the id: ToString omits it, and the
        // id equals the one recovered from a purl built with RRev.
        var id = ConanPackageId.Parse("zlib/1.3.1@acme/stable#abc");
        Assert.Equal(("zlib", "1.3.1", "acme", "stable"), (id.Name, id.Version, id.User, id.Channel));
        Assert.Equal("zlib/1.3.1@acme/stable", id.ToString());
        // Format U joins all four parts with slashes, as in the v2 URL paths; the package name id
        // uses user/channel as its group.
        Assert.Equal("zlib/1.3.1/acme/stable", $"{id:U}");
        Assert.Equal("acme/stable", id.ToPackageNameId().Group);
        Assert.Equal(id, new ConanPackageId(ConanFeed.CreatePUrl(id, RRev, "conanfile.py")));

        // _/_ means no user or channel: both parse to null and ToString drops the @ part, yet
        // format U still writes _/_, and the name id has no group.
        var plain = ConanPackageId.Parse("fmt/10.2.1@_/_");
        Assert.Null(plain.User);
        Assert.Equal("fmt/10.2.1", plain.ToString());
        Assert.Equal("fmt/10.2.1/_/_", $"{plain:U}");
        Assert.Null(plain.ToPackageNameId().Group);
        // A bare name without a version does not parse.
        Assert.False(ConanPackageId.TryParse("zlib", out _));
    }

    [Fact]
    public void ConanRevision_ReadsServerTimes()
    {
        // The two revision times use different offset forms, +0000 without a colon and Z.
        var list = System.Text.Json.JsonSerializer.Deserialize("{\"reference\":\"zlib/1.3.1\",\"revisions\":[{\"revision\":\"abc\",\"time\":\"2023-02-08T14:49:37.542+0000\"},{\"revision\":\"def\",\"time\":\"2023-02-07T10:00:00Z\"}]}",
            ConanJsonContext.Default.ConanRevisionListResponse)!;
        Assert.Equal(["abc", "def"], list.Revisions.Select(r => r.Revision));
        // The +0000 time is read as UTC with its 542 milliseconds kept.
        Assert.Equal(new DateTime(2023, 2, 8, 14, 49, 37, 542, DateTimeKind.Utc), list.Revisions[0].Time);
    }

    [Fact]
    public void Manifests_AreReadFromPackages()
    {
        // What the install jobs above do not see: the raw manifest kept beside the parsed one, a licence read from
        // a conanfile, a package without its manifest, and the group and name of composer requirements.
        Init();
        // ReadManifest returns the parsed manifest together with the raw manifest bytes, which for
        // a crate are the Cargo.toml text.
        var (cargo, toml) = ReadManifest<CargoMetadata>(Crate("hello-rs", "0.1.0"), null);
        Assert.Equal("pkg:cargo/hello-rs@0.1.0", cargo.PUrl.ToString());
        Assert.StartsWith("[package]", Encoding.UTF8.GetString(toml));
        // a registry index entry of schema v2, as the connector reads it: "features2" joins "features", "v" is no resolver
        using (var entry = System.Text.Json.JsonDocument.Parse("""{"name":"hello-rs","vers":"0.1.0","deps":[],"features":{"default":["std"],"std":[]},"features2":{"serde":["dep:serde"]},"v":2}"""))
        {
            // An index entry is read straight from JSON: features2 entries are merged into
            // Features, and the schema field v is not taken as a resolver, so Resolver stays null.
            var indexed = new CargoMetadata(entry.RootElement);
            Assert.Equal(["default", "serde", "std"], indexed.Features!.Keys.Order());
            Assert.Equal(["dep:serde"], indexed.Features["serde"]);
            Assert.Null(indexed.Resolver);
        }
        var conanPurl = ConanFeed.CreatePUrl(new ConanPackageId("zlib", "1.3.1"), RRev, "conanfile.py");
        // Here the conanfile alone is the package: the purl in the context supplies the reference,
        // while description and license come from the Python source.
        var (conan, _) = ReadManifest<ConanPackageManifest>(Encoding.UTF8.GetBytes(ConanFile), new PackageInstallContext { PUrl = conanPurl });
        Assert.Equal("A compression library", conan.Description);
        Assert.IsType<Privobex.AlreFen.Licenses.PackageLicenseDeclaration.Spdx>(conan.LicenseDeclaration);
        // A zip without extension.vsixmanifest is rejected with InvalidPackageException.
        Assert.Throws<InvalidPackageException>(() => ReadManifest<VsixManifest>(Zip(("other.txt", "x")), null));
        // Requirements are split at the slash: php has no group, and acme/util becomes group acme,
        // name util.
        var (composer, _) = ReadManifest<ComposerManifest>(Zip(("composer.json", """{"name":"acme/widget","version":"1.0.0","require":{"php":">=8.1","acme/util":"^1.0"}}""")), null);
        Assert.Equal([(null, "php"), ("acme", "util")], composer.Dependencies.Select(d => (d.Group, d.Name)));
    }

    /// <summary>
    /// Calls the manifest type's static reader on an in-memory copy of the package, substituting an
    /// empty install context when none is given.
    /// </summary>
    private static (T, byte[]) ReadManifest<T>(byte[] package, PackageInstallContext? context) where T : IPackageManifest<T>
        => T.ReadAndParseMetadataFromPackage(new MemoryStream(package), context ?? new PackageInstallContext());
}
