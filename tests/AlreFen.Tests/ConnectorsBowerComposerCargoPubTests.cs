using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Bower;
using Privobex.AlreFen.Feeds.Cargo;
using Privobex.AlreFen.Feeds.Composer;
using Privobex.AlreFen.Feeds.Pub;
using Privobex.AlreFen.Licenses;
using Privobex.AlreFen.RMetadata;
using Privobex.Diagnostics;
using Privobex.Serialization;
using Tomlyn;
using Tomlyn.Model;
using Xunit;
using Xunit.Abstractions;
using YamlDotNet.Serialization;
using static AlreFen.Tests.FeedTypesUniversalVsixBowerComposerCargoPubConanTerraformTests;

namespace AlreFen.Tests;

/// <summary>
/// Connectors of Bower, Composer, Cargo and Pub feeds against local stand-ins of their registries: a feed with a connector
/// lists and searches the remote packages beside its own, reads a remote package's metadata and versions, and caches a downloaded
/// one, which a second download then takes from the feed; an unreachable Bower registry reports its error; the remote metadata providers
/// of Cargo, Composer and Pub read the same stand-ins.
/// </summary>
[Collection("AlreFenCore")]
public class ConnectorsBowerComposerCargoPubTests(ITestOutputHelper output)
{
    /// <summary>
    /// Creates any missing parent folders first, so the layout helpers can write nested paths such
    /// as p2/acme/widget.json or he/ll/hello-rs in one call.
    /// </summary>
    private static void Write(string path, string content)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
    }

    private static void Write(string path, byte[] content)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, content);
    }

    /// <summary>
    /// Decompresses the gzip stream, reads the tar entries, and decodes the first entry whose name
    /// passes the predicate as UTF-8. First throws if no entry matches.
    /// </summary>
    private static string ReadFromTarGz(string path, Func<string, bool> entryName)
        => Encoding.UTF8.GetString(FeedTypesDockerHelmDebianRpmApkCondaCranTests.Packages.ReadTar(new GZipStream(File.OpenRead(path), CompressionMode.Decompress)).First(e => entryName(e.Key)).Value);

    /// <summary>
    /// Registers or updates the metadata provider for this type and URL, with the package's
    /// readable name as its only search pattern. The provider cache is reset so the new
    /// configuration is used by the lookup that follows, and the provider's log messages go to the
    /// test output.
    /// </summary>
    private async Task<RemotePackageMetadata?> RemoteMetadataAsync(string type, string url, PackageVersionId version)
    {
        DB.RMetadata_CreateOrUpdateProvider(type, url, Persistence.SerializeToPersistedObjectXml(new RMetadataProviderConfig { SearchPatterns = [version.Name.ToReadableName()] }));
        RMetadataMan.ResetProviderCache();
        return await RMetadataMan.GetRMetadataAsync(version, new LogSinkShim(m => output.WriteLine("rmetadata: " + m.Message)));
    }

    // ---- Bower: the registry (list, search, lookup) and the source archives it names, from bower_registry.py ----

    [Fact]
    public async Task Bower_RemotePackagesBesideLocal_LookupNamesTheSourceArchive()
    {
        // The registry serves these two archives: one zip and one tar.gz, each holding a
        // bower.json under a top folder.
        var dir = Directory.CreateTempSubdirectory("bower-registry-").FullName;
        File.WriteAllBytes(Path.Combine(dir, "jquery-lite.zip"), Zip(("jquery-lite/bower.json", "{\"name\":\"jquery-lite\",\"main\":\"jquery.js\"}"), ("jquery-lite/jquery.js", "")));
        File.WriteAllBytes(Path.Combine(dir, "moment-lite.tar.gz"), TarGz(("package/bower.json", "{\"name\":\"moment-lite\"}"), ("package/moment.js", "")));

        using var registry = StandIn.Registry("bower_registry.py", dir);
        using var feed = NewFeedWithConnector<BowerFeed>("Bower", registry.Url);
        // Stored straight in the database, so this is the feed's only local package; the connector
        // supplies the other two.
        DB.BowerPackages_CreateOrUpdatePackage(feed.FeedId, "local-lite", "https://git.example/local-lite.git");

        var popular = feed.GetPopularPackages(null).ToList();
        output.WriteLine("list: " + string.Join(", ", popular.Select(p => $"{p.Name} {p.RepositoryUrl} local={p.IsLocal}")));
        // Local packages are listed before remote ones.
        Assert.Equal(["local-lite", "jquery-lite", "moment-lite"], popular.Select(p => p.Name));
        // Search order is not checked; the names are sorted before comparing.
        Assert.Equal(["jquery-lite", "local-lite", "moment-lite"], feed.Search("lite", 10).Select(p => p.Name).Order());
        Assert.Equal("moment-lite", Assert.Single(feed.Search("moment", 10)).Name);
        // the browse list as the web layer reads it: a Bower package has no version to show
        var browsed = Assert.Single((await ((IBrowsablePackageFeed)feed).SearchPackagesAsync("moment", 10, false)).Results);
        Assert.Equal(("moment-lite", ""), (browsed.Id.FullName, browsed.DisplayVersion));

        var remote = feed.TryGetPackage("jquery-lite");
        // For a remote package, the repository URL is the registry URL plus the archive's file
        // name.
        Assert.Equal((registry.Url + "jquery-lite.zip", false), (remote!.RepositoryUrl, remote.IsLocal));
        // a name the registry answers with 404 is no package, not an error
        Assert.Null(feed.TryGetPackage("missing-lite"));

        using var down = NewFeedWithConnector<BowerFeed>("Bower", Unreachable);
        // Any exception type passes; only its message is logged.
        output.WriteLine("unreachable: " + Assert.ThrowsAny<Exception>(() => down.Search("lite", 10).ToList()).Message);
    }

    // ---- Cargo: sparse index (config.json, index files) and crates as static files; the crates API (search, versions) from cargo_api.py ----

    /// <summary>Lays out config.json and one index file per crate name, each line computed from a .crate file in crates/.</summary>
    private static void LayOutCargoIndex(string dir, string filesUrl, string apiUrl)
    {
        Write(Path.Combine(dir, "config.json"), JsonSerializer.Serialize(new { dl = filesUrl + "crates/{crate}-{version}.crate", api = apiUrl }));
        // Only the Cargo.toml one folder deep is read, for example hello-rs-0.1.0/Cargo.toml, so a
        // nested Cargo.toml deeper in the crate is skipped. The query is lazy and runs in the loop
        // below.
        var crates = Directory.GetFiles(Path.Combine(dir, "crates"), "*.crate")
            .Select(f => (File: f, Toml: Toml.ToModel(ReadFromTarGz(f, n => n.Count(c => c == '/') == 1 && n.EndsWith("/Cargo.toml")))));
        foreach (var crate in crates.GroupBy(c => (string)((TomlTable)c.Toml["package"])["name"]))
        {
            // Index file names are lowercase, while the name inside each line keeps the manifest's
            // case.
            var name = crate.Key.ToLowerInvariant();
            // Sparse index layout. A 1- or 2-character name goes under "1" or "2", and a
            // 3-character name goes under "3/" plus its first character. Longer names go under
            // their first two characters, then the next two: "hello-rs" becomes he/ll/hello-rs and
            // "other-rs" becomes ot/he/other-rs.
            var prefix = name.Length switch { 1 => "1", 2 => "2", 3 => "3/" + name[0], _ => name[..2] + "/" + name[2..4] };
            // One JSON line per version. A dependency written as a plain string is its version
            // requirement; one written as a table takes its "version" key. The checksum is the
            // lowercase hex SHA-256 of the .crate file.
            var lines = crate.Select(c => JsonSerializer.Serialize(new
            {
                name = crate.Key,
                vers = (string)((TomlTable)c.Toml["package"])["version"],
                deps = (c.Toml.TryGetValue("dependencies", out var deps) ? (TomlTable)deps : []).Select(d => new
                {
                    name = d.Key,
                    req = d.Value as string ?? (string)((TomlTable)d.Value)["version"],
                    features = Array.Empty<string>(),
                    optional = false,
                    default_features = true,
                    target = (string?)null,
                    kind = "normal"
                }),
                cksum = Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(c.File))),
                features = new { },
                yanked = false,
                v = 2
            }));
            // Lines are joined with newlines and end with one.
            Write(Path.Combine(dir, prefix, name), string.Join('\n', lines) + "\n");
        }
    }

    [Fact]
    public async Task Cargo_RemoteCratesBesideLocal_DownloadIsCached_RemoteMetadata()
    {
        var dir = Directory.CreateTempSubdirectory("cargo-registry-").FullName;
        foreach (var (name, version) in new[] { ("hello-rs", "0.1.0"), ("hello-rs", "0.2.0"), ("other-rs", "1.0.0") })
            Write(Path.Combine(dir, "crates", $"{name}-{version}.crate"), Crate(name, version));

        var purl = new PackageVersionId(new PackageNameId(FeedType.Cargo, "hello-rs"), "0.2.0");
        using var api = StandIn.Registry("cargo_api.py", dir);
        using var files = StandIn.StaticFiles(dir);
        LayOutCargoIndex(dir, files.Url, api.Url);
        using var f = NewFeedWithConnector<CargoFeed>("Cargo", files.Url, cacheConnectors: true);
        await f.AddPackageAsync(new MemoryStream(Crate("local-rs", "0.3.0")));

        var listed = await ToListAsync(f.GetLatestPackageVersionsAsync());
        output.WriteLine("list: " + string.Join(", ", listed.Select(p => $"{p.PUrl} {p.PackageState}")));
        // Only the latest version of each remote crate is listed: hello-rs shows 0.2.0, not 0.1.0.
        Assert.Equal(["pkg:cargo/local-rs@0.3.0", "pkg:cargo/hello-rs@0.2.0", "pkg:cargo/other-rs@1.0.0"], listed.Select(p => p.PUrl.ToString()));
        var found = await f.SearchLatestPackagesAsync("hello", 10, true);
        // The results are groups of packages; the search should give one group holding one
        // package.
        Assert.Equal("pkg:cargo/hello-rs@0.2.0", Assert.Single(Assert.Single(found.Results)).PUrl.ToString());

        var versions = await ToListAsync(f.GetPackagesAsync(purl.Name));
        Assert.Equal(["0.1.0", "0.2.0"], versions.Select(p => p.PUrl.Version).Order());
        var remote = await f.GetPackageAsync(purl);
        output.WriteLine($"metadata: {remote!.PUrl} {remote.PackageState} size={remote.Size} license={string.Join(",", ((PackageLicenseDeclaration.Spdx)remote.LicenseDeclaration).SpdxCodes)} deps={string.Join(",", remote.Manifest!.Dependencies.Select(d => d.DisplayName))}");
        Assert.Equal((FeedPackageState.Remote, new FileInfo(Path.Combine(dir, "crates", "hello-rs-0.2.0.crate")).Length), (remote.PackageState, remote.Size));
        // The MIT license is read through the Cargo remote metadata provider from the same static
        // files.
        Assert.Equal(new[] { "MIT" }, Assert.IsType<PackageLicenseDeclaration.Spdx>((await RemoteMetadataAsync("cargo", files.Url, purl))!.License).SpdxCodes);

        using (var s = await f.DownloadPackageAsync(remote, null))
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "crates", "hello-rs-0.2.0.crate")), ReadAll(s!));

        // the stand-ins are stopped: the second download comes from the feed's cache
        api.Dispose();
        files.Dispose();
        var cached = await f.GetPackageAsync(purl);
        Assert.Equal(FeedPackageState.Cached, cached!.PackageState);
        using (var s = await f.DownloadPackageAsync(cached, null))
            Assert.Equal(0x1F, ReadAll(s!)[0]);
    }

    // ---- Composer: packages.json, p2/<vendor>/<name>.json and dist zips as static files; search from composer_search.py ----

    /// <summary>Lays out packages.json and one p2 file per package name, each version computed from a zip in dist/&lt;vendor&gt;/&lt;name&gt;-&lt;version&gt;.zip.</summary>
    private static void LayOutComposerRepository(string dir, string filesUrl, string searchUrl)
    {
        // Composer replaces %package% with vendor/name and %query% with the search text.
        Write(Path.Combine(dir, "packages.json"), JsonSerializer.Serialize(new Dictionary<string, string> { ["metadata-url"] = "/p2/%package%.json", ["search"] = searchUrl + "search.json?q=%query%" }));
        // Archives sit under dist/vendor/, because the package name acme/widget contains the
        // folder separator.
        var versions = Directory.GetFiles(Path.Combine(dir, "dist"), "*.zip", SearchOption.AllDirectories).Select(file =>
        {
            using var zip = ZipFile.OpenRead(file);
            // The first entry named composer.json is used, whatever folder holds it.
            var manifest = JsonNode.Parse(zip.Entries.First(e => e.Name == "composer.json").Open())!.AsObject();
            // The version comes from the file name, for example "widget-1.1.0.zip" gives "1.1.0".
            // The dist section and the time are added the same way, because the archives'
            // composer.json is read from the zip only for its other fields.
            manifest["version"] = Regex.Match(Path.GetFileName(file), @"-(\d[^-]*)\.zip$").Groups[1].Value;
            // The shasum is the lowercase hex SHA-1 of the zip.
            manifest["dist"] = new JsonObject { ["type"] = "zip", ["url"] = filesUrl + Path.GetRelativePath(dir, file), ["shasum"] = Convert.ToHexStringLower(SHA1.HashData(File.ReadAllBytes(file))) };
            manifest["time"] = File.GetLastWriteTimeUtc(file).ToString("yyyy-MM-ddTHH:mm:ssZ");
            return manifest;
        });
        // Writes p2/acme/widget.json as {"packages":{"acme/widget":[...versions]}}.
        foreach (var package in versions.GroupBy(v => (string)v["name"]!))
            Write(Path.Combine(dir, "p2", package.Key + ".json"), new JsonObject { ["packages"] = new JsonObject { [package.Key] = new JsonArray([.. package]) } }.ToJsonString());
    }

    [Fact]
    public async Task Composer_RemotePackagesBesideLocal_DownloadIsCached_RemoteMetadata()
    {
        var dir = Directory.CreateTempSubdirectory("composer-registry-").FullName;
        foreach (var (name, version) in new[] { ("acme/widget", "1.0.0"), ("acme/widget", "1.1.0"), ("acme/gadget", "2.0.0") })
            Write(Path.Combine(dir, "dist", $"{name}-{version}.zip"), ComposerZip(name));

        // The vendor is passed after the name.
        var purl = new PackageVersionId(new PackageNameId(FeedType.Composer, "widget", "acme"), "1.1.0");
        using var search = StandIn.Registry("composer_search.py", dir);
        using var files = StandIn.StaticFiles(dir);
        LayOutComposerRepository(dir, files.Url, search.Url);
        using var f = NewFeedWithConnector<ComposerFeed>("Composer", files.Url, cacheConnectors: true);
        await f.AddPackageAsync(new MemoryStream(ComposerZip("acme/local")), InstallPackageOptions.Default, new PackageInstallContext { FileName = "local-0.1.0.zip" });

        var listed = await ToListAsync(f.GetLatestPackageVersionsAsync());
        output.WriteLine("list: " + string.Join(", ", listed.Select(p => $"{p.PUrl} {p.PackageState}")));
        // Unlike Cargo, remote Composer packages are listed with the version "unspecified" rather
        // than their latest one.
        Assert.Equal(["pkg:composer/acme/local@0.1.0", "pkg:composer/acme/gadget@unspecified", "pkg:composer/acme/widget@unspecified"], listed.Select(p => p.PUrl.ToString()));
        var found = await f.SearchLatestPackagesAsync("gadg", 10, true);
        // A partial name is enough: "gadg" finds gadget.
        Assert.Equal("gadget", Assert.Single(Assert.Single(found.Results)).PUrl.Name.Name);

        var versions = await ToListAsync(f.GetPackagesAsync(purl.Name));
        Assert.Equal(["1.0.0", "1.1.0"], versions.Select(p => p.PUrl.Version).Order());
        var remote = await f.GetPackageAsync(purl);
        output.WriteLine($"metadata: {remote!.PUrl} {remote.PackageState} {remote.Summary} published={remote.Published:O} license={string.Join(",", ((PackageLicenseDeclaration.Spdx)remote.LicenseDeclaration).SpdxCodes)}");
        // The summary should match the description in the archive's composer.json.
        Assert.Equal((FeedPackageState.Remote, "A widget"), (remote.PackageState, remote.Summary));
        Assert.Equal(new[] { "MIT" }, Assert.IsType<PackageLicenseDeclaration.Spdx>((await RemoteMetadataAsync("composer", files.Url, purl))!.License).SpdxCodes);

        using (var s = await f.DownloadPackageAsync(remote, null))
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "dist", "acme", "widget-1.1.0.zip")), ReadAll(s!));

        search.Dispose();
        files.Dispose();
        var cached = await f.GetPackageAsync(purl);
        Assert.Equal(FeedPackageState.Cached, cached!.PackageState);
        using (var s = await f.DownloadPackageAsync(cached, null))
            Assert.Equal((byte)'P', ReadAll(s!)[0]);
    }

    // ---- Pub: the package API (api/packages/<name>, the api/packages listing) and archives as static files ----

    /// <summary>
    /// Lays out api/packages/&lt;name&gt; per package and the api/packages listing (the static server answers api/packages by its
    /// index.html), each version computed from an archive in packages/&lt;name&gt;/versions/&lt;version&gt;.tar.gz.
    /// </summary>
    private static void LayOutPubApi(string dir, string filesUrl)
    {
        var versions = Directory.GetFiles(Path.Combine(dir, "packages"), "*.tar.gz", SearchOption.AllDirectories).Select(file =>
        {
            // The pubspec is parsed from YAML and written back as JSON, so it can be stored as a
            // JsonNode in the API answer.
            var yaml = new DeserializerBuilder().Build().Deserialize<object>(ReadFromTarGz(file, n => n == "pubspec.yaml"));
            var pubspec = JsonNode.Parse(new SerializerBuilder().JsonCompatible().Build().Serialize(yaml))!;
            return new JsonObject
            {
                ["version"] = (string)pubspec["version"]!,
                ["pubspec"] = pubspec,
                ["archive_url"] = filesUrl + Path.GetRelativePath(dir, file),
                ["archive_sha256"] = Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(file))),
                ["published"] = File.GetLastWriteTimeUtc(file).ToString("yyyy-MM-ddTHH:mm:ssZ")
            };
        });
        var listing = new JsonArray();
        foreach (var package in versions.GroupBy(v => (string)v["pubspec"]!["name"]!))
        {
            // The latest version is picked by semantic version order, not string order, so 1.10.0
            // ranks above 1.9.0.
            var latest = package.MaxBy(v => PackageVersion<SemanticVersion2Rc1>.Parse((string)v["version"]!))!;
            // The latest version is cloned here and again for the listing, because a JsonNode can
            // belong to only one parent, and the original already sits in the versions array.
            Write(Path.Combine(dir, "api", "packages", package.Key), new JsonObject { ["name"] = package.Key, ["latest"] = latest.DeepClone(), ["versions"] = new JsonArray([.. package]) }.ToJsonString());
            listing.Add(new JsonObject { ["name"] = package.Key, ["latest"] = latest.DeepClone() });
        }
        // With next_url null, the listing is a single page.
        Write(Path.Combine(dir, "api", "packages", "index.html"), new JsonObject { ["next_url"] = null, ["packages"] = listing }.ToJsonString());
    }

    [Fact]
    public async Task Pub_RemotePackagesBesideLocal_DownloadIsCached_RemoteMetadata()
    {
        var dir = Directory.CreateTempSubdirectory("pub-registry-").FullName;
        foreach (var version in new[] { "1.0.0", "1.1.0" })
            Write(Path.Combine(dir, "packages", "hello_dart", "versions", version + ".tar.gz"), PubPackage(version));

        var purl = new PackageVersionId(new PackageNameId(FeedType.Pub, "hello_dart"), "1.1.0");
        using var files = StandIn.StaticFiles(dir);
        LayOutPubApi(dir, files.Url);
        using var f = NewFeedWithConnector<PubFeed>("Pub", files.Url, cacheConnectors: true);
        // The local package has the same name as the remote one, at a lower version.
        await f.AddPackageAsync(new MemoryStream(PubPackage("0.9.0")));

        var listed = await ToListAsync(f.GetLatestPackageVersionsAsync());
        output.WriteLine("list: " + string.Join(", ", listed.Select(p => $"{p.PUrl} {p.PackageState}")));
        // The local 0.9.0 and the remote latest 1.1.0 are listed as separate entries for the same
        // name.
        Assert.Equal(["pkg:pub/hello_dart@0.9.0", "pkg:pub/hello_dart@1.1.0"], listed.Select(p => p.PUrl.ToString()));
        var found = await f.SearchLatestPackagesAsync("hello_dart", 10, true);
        // The search gives one group holding both the local and the remote version.
        Assert.Equal(["0.9.0", "1.1.0"], Assert.Single(found.Results).Select(p => p.PUrl.Version));

        var versions = await ToListAsync(f.GetPackagesAsync(purl.Name));
        // The versions of the name merge local and remote: the local 0.9.0 plus the remote 1.0.0
        // and 1.1.0.
        Assert.Equal(["0.9.0", "1.0.0", "1.1.0"], versions.Select(p => p.PUrl.Version).Order());
        var remote = await f.GetPackageAsync(purl);
        output.WriteLine($"metadata: {remote!.PUrl} {remote.PackageState} {remote.Summary} published={remote.Published:O} sha256={Convert.ToHexStringLower(remote.SHA256)}");
        Assert.Equal((FeedPackageState.Remote, "Says hello from Dart."), (remote.PackageState, remote.Summary));
        var metadata = await RemoteMetadataAsync("pub", files.Url, purl);
        // The Pub metadata provider should report the version as listed and not deprecated.
        Assert.Equal((true, false), (metadata!.Listed, metadata.Deprecated));

        using (var s = await f.DownloadPackageAsync(remote, null))
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "packages", "hello_dart", "versions", "1.1.0.tar.gz")), ReadAll(s!));

        files.Dispose();
        var cached = await f.GetPackageAsync(purl);
        Assert.Equal(FeedPackageState.Cached, cached!.PackageState);
        // 0x1F is the first gzip byte, so the cached archive is read with the static server
        // stopped.
        using (var s = await f.DownloadPackageAsync(cached, null))
            Assert.Equal(0x1F, ReadAll(s!)[0]);
    }
}
