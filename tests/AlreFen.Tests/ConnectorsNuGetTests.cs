/*
 * Tests package-feed connectors and feed download jobs against servers started through StandIn and
 * reached at their Url, using NuGet, Universal and VSIX packages that the helpers build in memory
 * as zip archives. The helpers write packages into temporary folders that Dispose deletes, and for
 * NuGet V3 they lay out a static file tree served by one StandIn while search goes to a second.
 * Two shared routines drive each format. ConnectorJobsAsync checks listing, search, versions,
 * metadata and a cached download through a feed with a connector. DownloaderJobsAsync runs four
 * download executions in a fixed order on an empty feed, and each step's assertions depend on what
 * the earlier steps imported.
 */
using System.IO.Compression;
using System.Text.Json;
using System.Xml.Linq;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Den;
using Privobex.AlreFen.Executions.FeedDownloaders;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.NuGet;
using Privobex.AlreFen.Feeds.Universal;
using Privobex.AlreFen.Feeds.Vsix;
using Xunit;

namespace AlreFen.Tests;

/// <summary>
/// Connectors and feed downloaders of NuGet (V3 static tree + search stand-in, V2 OData stand-in), Universal (universal feed
/// API stand-in) and VSIX (gallery stand-in), from packages the tests build; the extension feed client over the
/// universal feed stand-in.
/// </summary>
[Collection("AlreFenCore")]
public sealed class ConnectorsNuGetTests : IDisposable
{
    /// <summary>
    /// Directories created by TempDir for this test instance; xUnit builds a new instance for each
    /// test and calls Dispose after it, so each test's folders are deleted recursively when it
    /// ends.
    /// </summary>
    private readonly List<string> tempDirs = [];

    public void Dispose()
    {
        foreach (var dir in this.tempDirs)
            Directory.Delete(dir, true);
    }

    private string TempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), Unique("alrefen-connector-"));
        Directory.CreateDirectory(dir);
        // Recording the directory is what lets Dispose remove it; a folder created any other way
        // stays behind after the test.
        this.tempDirs.Add(dir);
        return dir;
    }

    /// <summary>A folder of its own holding the given files.</summary>
    private string Folder(params (string File, byte[] Data)[] files)
    {
        var dir = TempDir();
        foreach (var (file, data) in files)
            File.WriteAllBytes(Path.Combine(dir, file), data);
        return dir;
    }

    /// <summary>
    /// Builds a .nupkg whose .nuspec sits at the archive root and carries id, version, description
    /// and release notes "Notes of {version}", so tests can check which remote .nuspec the feed
    /// read.
    /// </summary>
    private static byte[] Nupkg(string id, string version, string description) => Zip(
        ($"{id}.nuspec", $"""<?xml version="1.0"?><package xmlns="http://schemas.microsoft.com/packaging/2013/05/nuspec.xsd"><metadata><id>{id}</id><version>{version}</version><authors>Acme</authors><description>{description}</description><releaseNotes>Notes of {version}</releaseNotes></metadata></package>"""),
        ("lib/net8.0/readme.txt", $"{id} {version}"));

    /// <summary>
    /// Builds a .upack with upack.json and one payload file under package/; the extra pairs are
    /// applied after the defaults, so they add keys or overwrite ones such as "description".
    /// </summary>
    private static byte[] UPack(string group, string name, string version, params (string Key, object Value)[] extra)
    {
        var manifest = new Dictionary<string, object> { ["group"] = group, ["name"] = name, ["version"] = version, ["title"] = name + " title", ["description"] = $"{name} {version}" };
        foreach (var (k, v) in extra)
            manifest[k] = v;
        return Zip(("upack.json", JsonSerializer.Serialize(manifest)), ("package/hello.txt", $"{name} {version}"));
    }

    /// <summary>
    /// Builds a .vsix whose manifest description is "{id} {version}", the value the VSIX connector
    /// test reads back.
    /// </summary>
    private static byte[] Vsix(string id, string version) => Zip(
        ("extension.vsixmanifest", $"<?xml version=\"1.0\" encoding=\"utf-8\"?><PackageManifest Version=\"2.0.0\" xmlns=\"http://schemas.microsoft.com/developer/vsx-schema/2011\"><Metadata><Identity Id=\"{id}\" Version=\"{version}\" Language=\"en-US\" Publisher=\"Acme\" /><DisplayName>{id} tools</DisplayName><Description>{id} {version}</Description></Metadata></PackageManifest>"),
        ("hello.dll", "MZ"));

    /// <summary>The remote NuGet packages: Acme.Hello 1.0.0 and 1.1.0, Acme.Other 2.0.0.</summary>
    private string NuGetPackages()
    {
        (string, byte[]) Remote(string id, string version) => ($"{id}.{version}.nupkg", Nupkg(id, version, $"{id} remote {version}"));
        // Three packages with two ids, so a whole-registry download sees three versions while a
        // download by name sees two.
        return Folder(Remote("Acme.Hello", "1.0.0"), Remote("Acme.Hello", "1.1.0"), Remote("Acme.Other", "2.0.0"));
    }

    /// <summary>
    /// Lays out a NuGet V3 static tree under <paramref name="root"/> (served at <paramref name="baseUrl"/>) from the .nupkg
    /// files of <paramref name="packageDir"/>: service index (search at <paramref name="searchUrl"/>), flat container
    /// (versions, .nupkg, .nuspec) and registrations, each made from the packages' .nuspec.
    /// </summary>
    private static void LayOutNuGetV3(string root, string baseUrl, string packageDir, string searchUrl)
    {
        // Each .nupkg is opened and its root-level .nuspec found (an entry name without '/'); the
        // metadata children are keyed by local name, which drops the nuspec namespace, and
        // ToDictionary throws if an element name repeats.
        var packages = Directory.GetFiles(packageDir, "*.nupkg").Select(path =>
        {
            using var zip = ZipFile.OpenRead(path);
            var entry = zip.Entries.First(e => !e.FullName.Contains('/') && e.FullName.EndsWith(".nuspec"));
            using var s = entry.Open();
            var metadata = XDocument.Load(s).Root!.Elements().First(e => e.Name.LocalName == "metadata").Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
            // Versions are normalized and lowercased because the flat container paths and file
            // names below use lowercase ids and versions.
            var version = PackageVersion<NuGetVersion>.Parse(metadata["version"]).ToNormalizedUniqueString().ToLowerInvariant();
            // Nuspec keeps the archive entry name so the file can be extracted again when the tree
            // is written.
            return (Path: path, Id: metadata["id"], Version: version, Metadata: metadata, Nuspec: entry.FullName);
        }).ToList();

        // Creates any missing parent folders before writing, since the tree is written path by
        // path.
        void Write(string relative, object json) { var p = Path.Combine(root, relative); Directory.CreateDirectory(Path.GetDirectoryName(p)!); File.WriteAllText(p, JsonSerializer.Serialize(json)); }

        // The service index points search at searchUrl on another server and the other two
        // resources under baseUrl; baseUrl must end with '/', because the relative paths are
        // appended to it directly.
        Write("v3/index.json", new
        {
            version = "3.0.0",
            resources = new object[]
            {
                new Dictionary<string, string> { ["@id"] = searchUrl, ["@type"] = "SearchQueryService" },
                new Dictionary<string, string> { ["@id"] = baseUrl + "v3/registration/", ["@type"] = "RegistrationsBaseUrl/3.6.0" },
                new Dictionary<string, string> { ["@id"] = baseUrl + "v3/flatcontainer/", ["@type"] = "PackageBaseAddress/3.0.0" }
            }
        });
        // Grouping is by lowercased id, so one group per package id collects all its versions and
        // names its flat container and registration folders.
        foreach (var group in packages.GroupBy(p => p.Id.ToLowerInvariant()))
        {
            // Ordering by parsed version rather than by string keeps, for example, 1.10.0 after
            // 1.9.0; the first and last entries become the page's lower and upper bounds.
            var versions = group.OrderBy(p => PackageVersion<NuGetVersion>.Parse(p.Version)).ToList();
            Write($"v3/flatcontainer/{group.Key}/index.json", new { versions = versions.Select(p => p.Version) });
            var leaves = new List<object>();
            foreach (var p in versions)
            {
                var dir = Path.Combine(root, "v3", "flatcontainer", group.Key, p.Version);
                Directory.CreateDirectory(dir);
                // Both the package and its extracted .nuspec are stored under {id}/{version}/ with
                // the lowercased names the flat container URLs use.
                File.Copy(p.Path, Path.Combine(dir, $"{group.Key}.{p.Version}.nupkg"));
                using (var zip = ZipFile.OpenRead(p.Path))
                    zip.GetEntry(p.Nuspec)!.ExtractToFile(Path.Combine(dir, $"{group.Key}.{p.Version}.nuspec"));
                // The same content URL goes into the leaf and its catalog entry, so either field
                // leads to the copied .nupkg.
                var content = $"{baseUrl}v3/flatcontainer/{group.Key}/{p.Version}/{group.Key}.{p.Version}.nupkg";
                leaves.Add(new Dictionary<string, object>
                {
                    ["@id"] = $"{baseUrl}v3/registration/{group.Key}/{p.Version}.json",
                    ["packageContent"] = content,
                    ["catalogEntry"] = new Dictionary<string, object>
                    {
                        ["id"] = p.Id, ["version"] = p.Version, ["description"] = p.Metadata["description"], ["authors"] = p.Metadata["authors"],
                        ["listed"] = true, ["packageContent"] = content
                    }
                });
            }
            // One registration page holds all leaves inline, so the index reports a count of one
            // page and the client needs no further page request.
            Write($"v3/registration/{group.Key}/index.json", new Dictionary<string, object>
            {
                ["count"] = 1,
                ["items"] = new[] { new Dictionary<string, object> { ["@id"] = $"{baseUrl}v3/registration/{group.Key}/index.json#page", ["count"] = leaves.Count, ["lower"] = versions[0].Version, ["upper"] = versions[^1].Version, ["items"] = leaves } }
            });
        }
    }

    /// <summary>
    /// The downloader jobs on an empty feed, each run from its queued row: the named package (<paramref name="named"/>, its
    /// versions <paramref name="namedVersions"/>), then the whole registry (<paramref name="allVersions"/>: three versions) over
    /// a MaxCount one short (it stops, nothing more imported) and one that fits (the versions already imported are reported),
    /// then with Overwrite (nothing reported).
    /// </summary>
    private static async Task DownloaderJobsAsync(Func<int, bool, FeedDownloadExecution> newExecution, Feed feed, FeedType type, string url, string named, string[] namedVersions, string[] allVersions)
    {
        // Step one imports by name only, so the feed must hold just the named package's versions
        // afterwards.
        var (row, log) = await RunFeedDownloadAsync(newExecution(0, false), type, url, named);
        Assert.Equal("S", row.ExecutionStatus_Code);
        Assert.Equal(namedVersions, Versions(feed));

        (_, log) = await RunFeedDownloadAsync(newExecution(2, false), type, url);
        // With MaxCount 2 and three remote versions the job logs the limit and stops; only the
        // count of two is checked, not which versions they are.
        Assert.Contains("The remote feed has more than the maximum configured number of packages (2).", log.Select(l => l.Text));
        Assert.Equal(2, Versions(feed).Count);

        (_, log) = await RunFeedDownloadAsync(newExecution(3, false), type, url);
        // With MaxCount 3 the whole registry fits; versions imported by the earlier steps are
        // logged as already existing and the remaining ones are added.
        Assert.Contains(namedVersions[0] + " already exists.", log.Select(l => l.Text));
        Assert.Equal(allVersions, Versions(feed));

        (row, log) = await RunFeedDownloadAsync(newExecution(0, true), type, url);
        // With Overwrite the existing versions are replaced without the "already exists" message,
        // and the count stays three, so nothing is duplicated.
        Assert.Equal("S", row.ExecutionStatus_Code);
        Assert.DoesNotContain(log, l => l.Text.Contains("already exists"));
        Assert.Equal(3, Versions(feed).Count);
    }

    /// <summary>
    /// Formats each row as "group/name version", or "name version" when the group is null or empty,
    /// sorted ordinally so the result compares directly with the expected arrays.
    /// </summary>
    private static List<string> Versions(Feed feed) => DB.FeedPackageVersions_GetPackageVersions(feed.FeedId)
        .Select(r => $"{(string.IsNullOrEmpty(r.PackageGroup_Name) ? "" : r.PackageGroup_Name + "/")}{r.Package_Name} {r.Package_Version}").OrderBy(s => s, StringComparer.Ordinal).ToList();

    /// <summary>
    /// The connector jobs on one feed, through the feed's own calls: list and search beside a local package, versions and
    /// metadata, a download that is cached (the second one is served with the stand-ins stopped).
    /// </summary>
    private static async Task ConnectorJobsAsync<TPackage>(
        Func<string?, Task<ResultSetWithErrors<IReadOnlyList<TPackage>>>> search, Func<PackageNameId, IAsyncEnumerable<TPackage>> versionsOf,
        Func<PackageVersionId, Task<TPackage?>> get, Func<TPackage, Task<Stream?>> download,
        PackageNameId remoteName, string remoteVersion, string localName, params StandIn[] standIns) where TPackage : class, IStandardCanonicalPackageMetadata
    {
        // list and search: the local package and the remote ones
        var all = await search(null);
        // Searching with no query lists everything; an empty Errors list shows the connector
        // answered.
        Assert.Empty(all.Errors);
        var names = all.Results.Select(g => g[0].Name).ToList();
        Assert.Contains(localName, names);
        Assert.Contains(remoteName.ToReadableName(), names);
        // At least the local package and the two remote package names must appear.
        Assert.True(names.Count >= 3);
        // The query is the first four characters of the remote name, chosen so that it matches the
        // remote package and not the local one.
        var found = (await search(remoteName.Name[..4])).Results.Select(g => g[0].Name).ToList();
        Assert.Contains(remoteName.ToReadableName(), found);
        Assert.DoesNotContain(localName, found);

        // versions and metadata
        var versions = await ToListAsync(versionsOf(remoteName));
        Assert.Contains(remoteVersion, versions.Select(v => v.Version.ToString()));
        // Before any download every remote version must be reported as Remote, which the later
        // Cached check relies on.
        Assert.All(versions, v => Assert.Equal(FeedPackageState.Remote, v.PackageState));

        // download, then cached: the second download is served with the stand-ins stopped
        var purl = versions.First(v => v.Version.ToString() == remoteVersion).PUrl;
        var remote = await get(purl);
        Assert.Equal(FeedPackageState.Remote, remote!.PackageState);
        byte[] first;
        using (var s = await download(remote))
            first = ReadAll(s!);
        Assert.NotEmpty(first);

        // Disposing the servers leaves the feed's cache as the only source; a feed that fetched
        // again would fail here instead of reporting Cached with identical bytes.
        foreach (var d in standIns)
            d.Dispose();
        var cached = await get(purl);
        Assert.Equal(FeedPackageState.Cached, cached!.PackageState);
        using (var s = await download(cached))
            Assert.Equal(first, ReadAll(s!));
    }

    // ---- NuGet ----

    [Fact]
    public async Task NuGet_V3Connector_ListsSearchesShowsAndCachesRemotePackages()
    {
        var packages = NuGetPackages();
        var tree = TempDir();
        using var search = StandIn.Registry("nuget_feed.py", packages);
        using var files = StandIn.StaticFiles(tree);
        // The file tree is served by one server and search by another, so the index links them
        // with absolute URLs.
        LayOutNuGetV3(tree, files.Url, packages, search.Url + "query");

        // cacheConnectors must be true, or the final step of ConnectorJobsAsync would never see a
        // Cached package.
        using var feed = NewFeedWithConnector<NuGetFeed>("NuGet", files.Url + "v3/index.json", cacheConnectors: true);
        await feed.AddPackageAsync(new MemoryStream(Nupkg("Local.Pkg", "1.0.0", "local")));

        // the release notes come from the remote .nuspec
        Assert.Equal("Notes of 1.1.0", (await feed.GetExtendedPackageInfoAsync("Acme.Hello", PackageVersion<NuGetVersion>.Parse("1.1.0")))!.ReleaseNotes);
        // The description comes from the registration catalog entry that LayOutNuGetV3 built from
        // the remote .nuspec.
        Assert.Equal("Acme.Hello remote 1.1.0", (await feed.GetPackageAsync(PackageVersionId.Parse("pkg:nuget/Acme.Hello@1.1.0")))!.Description.Text);

        // Both servers are passed so ConnectorJobsAsync stops both before the cached download.
        await ConnectorJobsAsync(q => feed.SearchLatestPackagesAsync(q, null, true), n => feed.GetPackagesAsync(n), p => feed.GetPackageAsync(p), p => feed.DownloadPackageAsync(p, null), new PackageNameId(FeedType.NuGet, "Acme.Hello"), "1.1.0", "Local.Pkg", search, files);
    }

    [Fact]
    public async Task Chocolatey_V2Connector_ListsSearchesShowsAndCachesRemotePackages()
    {
        using var registry = StandIn.Registry("nuget_feed.py", NuGetPackages());
        // The same package folder is served at api/v2, the endpoint this feed's connector is
        // given.
        using var feed = NewFeedWithConnector<NuGetFeed>("Chocolatey", registry.Url + "api/v2", cacheConnectors: true);
        await feed.AddPackageAsync(new MemoryStream(Nupkg("Local.Pkg", "1.0.0", "local")));

        Assert.Equal("Notes of 1.0.0", (await feed.GetExtendedPackageInfoAsync("Acme.Hello", PackageVersion<NuGetVersion>.Parse("1.0.0")))!.ReleaseNotes);
        await ConnectorJobsAsync(q => feed.SearchLatestPackagesAsync(q, null, true), n => feed.GetPackagesAsync(n), p => feed.GetPackageAsync(p), p => feed.DownloadPackageAsync(p, null), new PackageNameId(FeedType.NuGet, "Acme.Hello"), "1.0.0", "Local.Pkg", registry);
    }

    /// <summary>
    /// A connector where nothing listens: the feed's local results come back with the connector's error beside them, and its
    /// versions without one. This is the path of every connector whose failed request reaches the feed's aggregation of connector
    /// results as it is (also Cargo, Composer, Pub, npm, RubyGems, Maven2, Terraform, Helm, CRAN, Conda); the connectors that handle
    /// the failure on a path of their own keep their own check (Bower, Conan, Docker, legacy Maven, Debian2, RPM, APK).
    /// </summary>
    [Fact]
    public async Task NuGet_UnreachableConnectorReportsError()
    {
        // Unreachable names an address where nothing accepts connections, so every connector
        // request fails.
        using var feed = NewFeedWithConnector<NuGetFeed>("NuGet", Unreachable + "v3/index.json");
        await feed.AddPackageAsync(new MemoryStream(Nupkg("Local.Pkg", "1.0.0", "local")));
        var result = await feed.SearchLatestPackagesAsync(null, null, true);
        Assert.Equal(["Local.Pkg"], result.Results.Select(g => g[0].Name));
        var error = Assert.Single(result.Errors);
        Assert.StartsWith("Connector ", error);
        Assert.Contains("Connection refused", error);
        // Listing the local package's versions gives exactly one result with no connector failure
        // surfacing.
        Assert.Single(await ToListAsync(feed.GetPackagesAsync(new PackageNameId(FeedType.NuGet, "Local.Pkg"))));
    }

    [Fact]
    public async Task NuGet_Downloader_ByName_WholeRegistryWithMaxCount_AndOverwrite()
    {
        var packages = NuGetPackages();
        var tree = TempDir();
        using var search = StandIn.Registry("nuget_feed.py", packages);
        using var files = StandIn.StaticFiles(tree);
        LayOutNuGetV3(tree, files.Url, packages, search.Url + "query");
        using var feed = NewFeed<NuGetFeed>("NuGet");

        // The factory gives each step a fresh execution for the same feed with that step's
        // MaxCount and Overwrite.
        await DownloaderJobsAsync((maxCount, overwrite) => new NuGetFeedDownloadExecution { FeedId = feed.FeedId, MaxCount = maxCount, Overwrite = overwrite }, feed, FeedType.NuGet, files.Url + "v3/index.json",
            "Acme.Hello", ["Acme.Hello 1.0.0", "Acme.Hello 1.1.0"], ["Acme.Hello 1.0.0", "Acme.Hello 1.1.0", "Acme.Other 2.0.0"]);
    }

    // ---- Universal ----

    private string UPackPackages() => Folder(
        ("hello-1.0.0.upack", UPack("acme/tools", "hello", "1.0.0")), ("hello-1.1.0.upack", UPack("acme/tools", "hello", "1.1.0")), ("other-2.0.0.upack", UPack("", "other", "2.0.0")));

    [Fact]
    public async Task Universal_Connector_ListsSearchesShowsAndCachesRemotePackages()
    {
        using var registry = StandIn.Registry("upack_feed.py", UPackPackages());
        using var feed = NewFeedWithConnector<UPackFeed>("Universal", registry.Url + "upack/Remote/", cacheConnectors: true);
        await feed.AddPackageAsync(new MemoryStream(UPack("", "local", "1.0.0")));

        // The group "acme/tools" is percent-encoded inside the package URL; Summary is the
        // manifest description "{name} {version}".
        Assert.Equal("hello 1.1.0", (await feed.GetPackageAsync(PackageVersionId.Parse("pkg:universal/acme%2Ftools/hello@1.1.0")))!.Summary);
        // The remote name carries its group, so the readable name checked in the search results
        // includes it.
        await ConnectorJobsAsync(q => feed.SearchLatestPackagesAsync(q, null, true), n => feed.GetPackagesAsync(n), p => feed.GetPackageAsync(p), p => feed.DownloadPackageAsync(p, null), new PackageNameId(FeedType.Universal, "hello", "acme/tools"), "1.1.0", "local", registry);
    }

    [Fact]
    public async Task Universal_Downloader_ByName_WholeRegistryWithMaxCount_AndOverwrite()
    {
        using var registry = StandIn.Registry("upack_feed.py", UPackPackages());
        using var feed = NewFeed<UPackFeed>("Universal");

        // The expected names carry the group prefix, except the package built with an empty group,
        // which Versions lists by name alone.
        await DownloaderJobsAsync((maxCount, overwrite) => new UpackFeedDownloadExecution { FeedId = feed.FeedId, MaxCount = maxCount, Overwrite = overwrite }, feed, FeedType.Universal, registry.Url + "upack/Remote/",
            "acme/tools/hello", ["acme/tools/hello 1.0.0", "acme/tools/hello 1.1.0"], ["acme/tools/hello 1.0.0", "acme/tools/hello 1.1.0", "other 2.0.0"]);
    }

    // ---- VSIX ----

    private string VsixPackages() => Folder(
        ("Acme.Hello-1.0.0.vsix", Vsix("Acme.Hello", "1.0.0")), ("Acme.Hello-1.1.0.vsix", Vsix("Acme.Hello", "1.1.0")), ("Acme.Other-2.0.0.vsix", Vsix("Acme.Other", "2.0.0")));

    [Fact]
    public async Task Vsix_Connector_ListsSearchesShowsAndCachesRemotePackages()
    {
        using var registry = StandIn.Registry("vsix_gallery.py", VsixPackages());
        using var feed = NewFeedWithConnector<VsixFeed>("VSIX", registry.Url + "atom.xml", cacheConnectors: true);
        await feed.AddPackageAsync(new MemoryStream(Vsix("Local.Ext", "1.0.0")));

        // The description is the vsixmanifest Description text.
        Assert.Equal("Acme.Hello 1.1.0", (await feed.GetPackageAsync(PackageVersionId.Parse("pkg:vsix/Acme.Hello@1.1.0")))!.Description!.Text);
        await ConnectorJobsAsync(q => feed.SearchLatestPackagesAsync(q, null, true), n => feed.GetPackagesAsync(n), p => feed.GetPackageAsync(p), p => feed.DownloadPackageAsync(p, null), new PackageNameId(FeedType.Vsix, "Acme.Hello"), "1.1.0", "Local.Ext", registry);
    }

    [Fact]
    public async Task Vsix_Downloader_ByName_WholeRegistryWithMaxCount_AndOverwrite()
    {
        using var registry = StandIn.Registry("vsix_gallery.py", VsixPackages());
        using var feed = NewFeed<VsixFeed>("VSIX");

        // The connector URL is the atom.xml feed that the same server provides for the packages.
        await DownloaderJobsAsync((maxCount, overwrite) => new VsixFeedDownloadExecution { FeedId = feed.FeedId, MaxCount = maxCount, Overwrite = overwrite }, feed, FeedType.Vsix, registry.Url + "atom.xml",
            "Acme.Hello", ["Acme.Hello 1.0.0", "Acme.Hello 1.1.0"], ["Acme.Hello 1.0.0", "Acme.Hello 1.1.0", "Acme.Other 2.0.0"]);
    }

    // ---- Extension feed ----

    /// <summary>
    /// The extension feed's "inedox" group: the newest version of each extension for this product, and one of them
    /// downloaded into a directory, stamped with its publish date.
    /// </summary>
    [Fact]
    public async Task ExtensionFeed_ListsExtensionsForThisProduct_AndDownloadsOne()
    {
        (string, object)[] For(string product) => [("_targetFrameworks", new[] { "net8.0" }), ("_privobexProducts", new[] { product }), ("_privobexSdkVersion", "1.0")];
        // Four packages: two versions of one extension for this product, one for another product,
        // and one in a group other than "inedox".
        var dir = Folder(
            ("Git-1.0.0.upack", UPack("inedox", "Git", "1.0.0", For(Privobex.SDK.ProductName))),
            ("Git-1.2.0.upack", UPack("inedox", "Git", "1.2.0", For(Privobex.SDK.ProductName))),
            ("Other-1.0.0.upack", UPack("inedox", "Other", "1.0.0", For("AnotherProduct"))),
            ("NotAnExtension-1.0.0.upack", UPack("acme", "NotAnExtension", "1.0.0", For(Privobex.SDK.ProductName))));
        using var registry = StandIn.Registry("upack_feed.py", dir);

        var client = new ExtensionFeedClient(registry.Url + "upack/Extensions");
        // By default only the newest version for this product comes back, so the single result
        // must be the 1.2.0 package.
        var extension = Assert.Single(await client.GetExtensionsAsync());
        Assert.Equal(("Git", "1.2.0"), (extension.Name, extension.Version.ToString()));
        // Widening to all products and versions adds the other product's package and the older
        // version, but the package outside the group is still excluded.
        Assert.Equal(["Git", "Git", "Other"], (await client.GetExtensionsAsync(allProducts: true, allVersions: true)).Select(e => e.Name).OrderBy(n => n));

        var target = Path.Combine(TempDir(), "extensions");
        // The file is written into the target folder under the extension's name alone, which is
        // why the path below is Git.upack.
        await client.DownloadFileAsync(extension, target);
        var file = Path.Combine(target, "Git.upack");
        Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "Git-1.2.0.upack")), File.ReadAllBytes(file));
        // The file's last write time is set to the extension's publish time in UTC.
        Assert.Equal(extension.Published.UtcDateTime, File.GetLastWriteTimeUtc(file));
    }
}
