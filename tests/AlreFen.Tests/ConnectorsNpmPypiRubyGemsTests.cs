using System.Security.Cryptography;
using Privobex.AlreFen;
using Privobex.AlreFen.Executions.FeedDownloaders;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Npm;
using Privobex.AlreFen.Feeds.Pypi;
using Privobex.AlreFen.Feeds.RubyGems;
using Xunit;

namespace AlreFen.Tests;

/// <summary>
/// Connectors of npm, PyPI and RubyGems: a feed with a connector to a stand-in registry on a free loopback port (Verdaccio for npm,
/// a static simple index for PyPI, `gem generate_index`'s tree with the JSON API for RubyGems), and each type's feed downloader run
/// from its queued row by the dispatcher. The packages are built here.
/// </summary>
[Collection("AlreFenCore")]
public class ConnectorsNpmPypiRubyGemsTests
{
    private static string TempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Unique("alrefen-connector-"))).FullName;

    // ---- stand-ins ----

    /// <summary>Verdaccio with its storage in a temporary folder and no uplinks; the packages are published with `npm publish`.</summary>
    private static StandIn Verdaccio(params byte[][] tarballs)
    {
        var dir = TempDir();
        File.WriteAllText(Path.Combine(dir, "config.yaml"), $"""
            storage: {dir}/storage
            auth:
              htpasswd:
                file: {dir}/htpasswd
            web:
              enable: false
            packages:
              '**':
                access: $all
                publish: $all
            log: {"{"} type: stdout, format: pretty, level: warn {"}"}
            """);
        var standIn = new StandIn("/usr/bin/verdaccio", "--config", Path.Combine(dir, "config.yaml"), "--listen", "127.0.0.1:{port}");
        try
        {
            for (int i = 0; i < tarballs.Length; i++)
            {
                var file = Path.Combine(dir, $"package{i}.tgz");
                File.WriteAllBytes(file, tarballs[i]);
                Run("npm", dir, "publish", file, "--registry", standIn.Url, $"--//127.0.0.1:{standIn.Port}/:_authToken=anonymous", "--cache", Path.Combine(dir, "npm-cache"));
            }
            return standIn;
        }
        catch
        {
            standIn.Dispose();
            throw;
        }
    }

    /// <summary>
    /// stubs/registries/npm_search_front.py before Verdaccio: it answers the npm search API (Verdaccio's own search knows no
    /// "not:unstable" and gives no package version) and passes every other request on to Verdaccio.
    /// </summary>
    private static StandIn NpmSearchFront(StandIn verdaccio) => StandIn.Registry("npm_search_front.py", verdaccio.Url);

    /// <summary>The given wheels in a folder, laid out as a PEP 503 simple index and served by stubs/registries/pypi_simple_index.py.</summary>
    private static StandIn PypiIndex(params (string FileName, byte[] Content)[] files)
    {
        var root = TempDir();
        foreach (var (fileName, content) in files)
            File.WriteAllBytes(Path.Combine(root, fileName), content);
        return StandIn.Registry("pypi_simple_index.py", root);
    }

    /// <summary>Builds a gem with `gem build` into <paramref name="outDir"/> and returns its path; <paramref name="extra"/> is added to the gemspec.</summary>
    private static string BuildGem(string outDir, string name, string version, string platform = "ruby", string dependency = "", string extra = "")
    {
        var src = TempDir();
        Directory.CreateDirectory(Path.Combine(src, "lib"));
        File.WriteAllText(Path.Combine(src, "lib", name + ".rb"), "module Hello; end\n");
        File.WriteAllText(Path.Combine(src, "g.gemspec"), $$"""
            Gem::Specification.new do |s|
              s.name = "{{name}}"
              s.version = "{{version}}"
              s.summary = "Gem {{name}} {{version}}"
              s.authors = ["Alice"]
              s.licenses = ["MIT"]
              s.files = ["lib/{{name}}.rb"]
              s.platform = "{{platform}}"
              {{(dependency == "" ? "" : $"s.add_dependency \"{dependency}\"")}}
              {{extra}}
            end
            """);
        var path = Path.Combine(outDir, platform == "ruby" ? $"{name}-{version}.gem" : $"{name}-{version}-{platform}.gem");
        Run("gem", src, "build", "g.gemspec", "-o", path);
        return path;
    }

    /// <summary>Gems built with `gem build`, laid out with `gem generate_index`, served by stubs/registries/rubygems_server.py.</summary>
    private static StandIn RubyGemsRegistry(params (string Name, string Version)[] gems) => RubyGemsRegistry(dir =>
    {
        foreach (var (name, version) in gems)
            BuildGem(dir, name, version);
    });

    /// <summary>The gems that <paramref name="buildGems"/> builds into the folder it is given, laid out and served as above.</summary>
    private static StandIn RubyGemsRegistry(Action<string> buildGems)
    {
        var repo = TempDir();
        buildGems(Directory.CreateDirectory(Path.Combine(repo, "gems")).FullName);
        Run("gem", repo, "generate_index", "-d", repo);
        return StandIn.Registry("rubygems_server.py", repo);
    }

    // ---- packages ----

    private static byte[] NpmTgz(string name, string version) => TarGz(
        ("package/package.json", $$"""{"name":"{{name}}","version":"{{version}}","description":"npm {{name}} {{version}}","license":"MIT"}"""),
        ("package/index.js", "module.exports = 1;"));

    private static byte[] Wheel(string project, string version)
    {
        var dist = project.Replace('-', '_');
        return Zip(
            ($"{dist}/__init__.py", "x = 1\n"),
            ($"{dist}-{version}.dist-info/METADATA", $"Metadata-Version: 2.1\nName: {project}\nVersion: {version}\nSummary: {project} summary\nRequires-Python: >=3.8\n\n"),
            ($"{dist}-{version}.dist-info/WHEEL", "Wheel-Version: 1.0\nGenerator: test\nRoot-Is-Purelib: true\nTag: py3-none-any\n"),
            ($"{dist}-{version}.dist-info/RECORD", ""));
    }

    private static string WheelName(string project, string version) => $"{project.Replace('-', '_')}-{version}-py3-none-any.whl";

    // ---- the feed with a connector ----

    /// <summary>
    /// Versions of a remote package, list (an empty search: a PyPI simple index lists nothing there) and search beside a local package, the download cached in the feed (a second download succeeds
    /// with the stand-in stopped).
    /// </summary>
    private static async Task ConnectorJobsAsync(dynamic feed, PackageVersionId remote, string[] remoteVersions, PackageNameId local, bool connectorLists, params StandIn[] standIns)
    {
        var canonical = (IStandardCanonicalPackageFeed)feed;
        var versions = await ToListAsync(canonical.GetPackagesAsync(remote.Name, null, true, default));
        Assert.Equal(remoteVersions, versions.Select(v => v.Version.ToString()).Distinct().Order());
        Assert.All(versions, v => Assert.Equal(FeedPackageState.Remote, v.PackageState));

        ResultSetWithErrors<BrowsablePackageInfo> list = await feed.SearchPackagesAsync(string.Empty, 50, true);
        var listed = list.Results.Select(r => r.Id.Name).ToList();
        Assert.Contains(local.Name, listed);
        Assert.Equal(connectorLists, listed.Contains(remote.Name.Name));
        ResultSetWithErrors<BrowsablePackageInfo> search = await feed.SearchPackagesAsync(remote.Name.Name, 20, true);
        Assert.Empty(search.Errors);
        Assert.Contains(remote.Name.Name, search.Results.Select(r => r.Id.Name));

        var package = await canonical.GetPackageAsync(remote, true, default);
        Assert.NotNull(package);
        Assert.Equal(FeedPackageState.Remote, package.PackageState);
        byte[] first;
        using (Stream stream = await feed.DownloadPackageAsync((dynamic)package, null, OpenPackageOptions.Default, null, default(CancellationToken)))
            first = ReadAll(stream);
        Assert.NotEmpty(first);

        foreach (var standIn in standIns)
            standIn.Dispose();
        var cached = await canonical.GetPackageAsync(package.PUrl, true, default);
        Assert.Equal(FeedPackageState.Cached, cached.PackageState);
        using (Stream stream = await feed.DownloadPackageAsync((dynamic)cached, null, OpenPackageOptions.Default, null, default(CancellationToken)))
            Assert.Equal(first, ReadAll(stream));
    }

    [Fact]
    public async Task Npm_Connector()
    {
        using var verdaccio = Verdaccio(NpmTgz("remote-lib", "1.0.0"), NpmTgz("remote-lib", "1.1.0"), NpmTgz("other-lib", "1.0.0"));
        using var registry = NpmSearchFront(verdaccio);
        var feed = NewFeedWithConnector<NpmFeed>("npm", registry.Url, cacheConnectors: true);
        await feed.AddPackageAsync(new MemoryStream(NpmTgz("local-lib", "2.0.0")));
        var remote = new PackageVersionId(new PackageNameId(FeedType.Npm, "remote-lib"), "1.1.0");
        Assert.Equal("npm remote-lib 1.1.0", (await feed.GetPackageAsync(remote))!.Summary);
        Assert.Equal("1.1.0", (await feed.GetPackageTagsAsync(remote.Name))["latest"].ToString());

        await ConnectorJobsAsync(feed, remote, ["1.0.0", "1.1.0"], new PackageNameId(FeedType.Npm, "local-lib"), true, registry, verdaccio);
    }

    [Fact]
    public async Task Pypi_Connector()
    {
        var wheel = Wheel("remote-pkg", "1.1.0");
        using var index = PypiIndex(
            (WheelName("remote-pkg", "1.0.0"), Wheel("remote-pkg", "1.0.0")),
            (WheelName("remote-pkg", "1.1.0"), wheel),
            (WheelName("other-pkg", "1.0.0"), Wheel("other-pkg", "1.0.0")));
        var feed = NewFeedWithConnector<PypiFeed>("PyPI", index.Url, cacheConnectors: true);
        await feed.AddPackageAsync(new MemoryStream(Wheel("local-pkg", "2.0.0")), context: new PackageInstallContext { FileName = WheelName("local-pkg", "2.0.0") });
        Assert.Equal(["local-pkg", "other-pkg", "remote-pkg"], (await ToListAsync(feed.GetSimpleProjectNamesAsync(default))).Order());

        var remote = new PackageVersionId(new PackageNameId(FeedType.Pypi, "remote-pkg"), "1.1.0", "file=" + WheelName("remote-pkg", "1.1.0"));
        var metadata = await feed.GetPackageAsync(remote);
        Assert.Equal(">=3.8", metadata!.RequiresPython);
        Assert.Equal(SHA256.HashData(wheel), metadata.SHA256);

        await ConnectorJobsAsync(feed, remote, ["1.0.0", "1.1.0"], new PackageNameId(FeedType.Pypi, "local-pkg"), false, index);
    }

    [Fact]
    public async Task RubyGems_Connector()
    {
        using var registry = RubyGemsRegistry(("remote_gem", "1.0.0"), ("remote_gem", "1.1.0"), ("other_gem", "1.0.0"));
        var feed = NewFeedWithConnector<RubyGemsFeed>("RubyGems", registry.Url, cacheConnectors: true);
        await feed.AddPackageAsync(new MemoryStream(File.ReadAllBytes(BuildGem(TempDir(), "local_gem", "2.0.0",
            extra: """s.homepage = "https://h.example/"; s.metadata = { "homepage_uri" => "https://hu.example/", "documentation_uri" => "https://d.example/", "bug_tracker_uri" => "https://b.example/", "source_code_uri" => "https://s.example/", "mailing_list_uri" => "https://m.example/", "wiki_uri" => "https://w.example/" }"""))));
        // The pushed gemspec's URLs are stored with the gem and read back with it.
        var localGem = await feed.GetPackageAsync(new PackageVersionId(new PackageNameId(FeedType.RubyGems, "local_gem"), "2.0.0", "platform=ruby"));
        Assert.Equal([null, "https://hu.example/", "https://d.example/", "https://b.example/", "https://s.example/", "https://m.example/", "https://w.example/"],
            new[] { localGem!.ProjectUrl, localGem.HomepageUrl, localGem.DocumentationUrl, localGem.BugTrackerUrl, localGem.SourceCodeUrl, localGem.MailingListUrl, localGem.WikiUrl });
        var remote = new PackageVersionId(new PackageNameId(FeedType.RubyGems, "remote_gem"), "1.1.0");
        var metadata = await feed.GetPackageAsync(remote);
        Assert.Equal("Gem remote_gem 1.1.0", metadata!.GemSpec?.Summary);
        Assert.Equal("Alice", metadata.Authors);
        Assert.Equal(["local_gem", "other_gem", "remote_gem"], (await ToListAsync(feed.SearchGemsAsync("_gem", 10))).Select(g => g.Name).Order());

        await ConnectorJobsAsync(feed, remote, ["1.0.0", "1.1.0"], new PackageNameId(FeedType.RubyGems, "local_gem"), true, registry);
    }

    // ---- the feed downloaders from their queued rows ----

    /// <summary>Runs the execution (by name: PypiFeedDownloadExecution is internal) from its queued row, its connection info written as the web layer writes it.</summary>
    private static async Task<(string Status, List<string> Log)> DownloadAsync(string executionType, int feedId, FeedType type, string url, string[]? names, int maxCount = 0, bool overwrite = false)
    {
        var execution = (FeedDownloadExecution)Activator.CreateInstance(typeof(FeedDownloadExecution).Assembly.GetType("Privobex.AlreFen.Executions.FeedDownloaders." + executionType)!, true)!;
        execution.FeedId = feedId;
        execution.MaxCount = maxCount;
        execution.Overwrite = overwrite;
        var (row, log) = await RunFeedDownloadAsync(execution, type, url, names);
        return (row.ExecutionStatus_Code, log.Select(l => l.Text).ToList());
    }

    private static async Task DownloaderJobsAsync(string executionType, Feed feed, FeedType type, string url, PackageNameId named, int namedCount, int allCount, bool warnsOnExisting)
    {
        async Task<int> LocalCount() => (await ToListAsync(((IStandardCanonicalPackageFeed)Feed.GetFeed(feed.FeedId)!).GetPackagesAsync(named, null, false, default))).Count;

        // MaxCount is honoured on the whole registry where the stand-in lists it, else on the named package's versions.
        var limit = allCount > 0 ? allCount - 1 : namedCount - 1;
        var (status, log) = await DownloadAsync(executionType, feed.FeedId, type, url, allCount > 0 ? null : [named.Name], maxCount: limit);
        Assert.Contains($"The remote feed has more than the maximum configured number of packages ({limit}).", log);
        Assert.Equal(0, await LocalCount());

        (status, log) = await DownloadAsync(executionType, feed.FeedId, type, url, [named.Name]);
        Assert.Contains($"Found {namedCount} in remote feed.", log);
        Assert.Contains("Import complete.", log);
        Assert.Equal(namedCount, await LocalCount());

        (status, log) = await DownloadAsync(executionType, feed.FeedId, type, url, null, maxCount: allCount);
        Assert.Contains($"Found {allCount} in remote feed.", log);
        Assert.Equal(warnsOnExisting, log.Any(l => l.EndsWith(" already exists.")));

        (status, log) = await DownloadAsync(executionType, feed.FeedId, type, url, [named.Name], overwrite: true);
        Assert.Equal("S", status);
        Assert.DoesNotContain(log, l => l.EndsWith(" already exists."));
        Assert.Equal(namedCount, await LocalCount());
    }

    [Fact]
    public async Task Npm_FeedDownloader()
    {
        using var verdaccio = Verdaccio(NpmTgz("remote-lib", "1.0.0"), NpmTgz("remote-lib", "1.1.0"), NpmTgz("other-lib", "1.0.0"));
        using var registry = NpmSearchFront(verdaccio);
        // NpmFeedDownloadExecution pulls each version through the feed's own connectors, so the feed has one to the registry; a
        // pulled version already in the feed is updated, not reported.
        var feed = NewFeedWithConnector<NpmFeed>("npm", registry.Url);
        await DownloaderJobsAsync("NpmFeedDownloadExecution", feed, FeedType.Npm, registry.Url, new PackageNameId(FeedType.Npm, "remote-lib"), 2, 3, false);
    }

    [Fact]
    public async Task Pypi_FeedDownloader()
    {
        using var index = PypiIndex(
            (WheelName("remote-pkg", "1.0.0"), Wheel("remote-pkg", "1.0.0")),
            (WheelName("remote-pkg", "1.1.0"), Wheel("remote-pkg", "1.1.0")),
            (WheelName("other-pkg", "1.0.0"), Wheel("other-pkg", "1.0.0")));
        var feed = NewFeed<PypiFeed>("PyPI");
        await DownloaderJobsAsync("PypiFeedDownloadExecution", feed, FeedType.Pypi, index.Url, new PackageNameId(FeedType.Pypi, "remote-pkg"), 2, 3, true);
    }

    [Fact]
    public async Task RubyGems_FeedDownloader()
    {
        using var registry = RubyGemsRegistry(("remote_gem", "1.0.0"), ("remote_gem", "1.1.0"), ("other_gem", "1.0.0"));
        var feed = NewFeed<RubyGemsFeed>("RubyGems");
        await DownloaderJobsAsync("RubyGemsFeedDownloadExecution", feed, FeedType.RubyGems, registry.Url, new PackageNameId(FeedType.RubyGems, "remote_gem"), 2, 3, true);

        // A name the registry does not have (its 404) is warned of, and the other names are still downloaded.
        var fresh = NewFeed<RubyGemsFeed>("RubyGems");
        var (status, log) = await DownloadAsync("RubyGemsFeedDownloadExecution", fresh.FeedId, FeedType.RubyGems, registry.Url, ["remote_gem", "no_such_gem"]);
        Assert.Equal("W", status);
        Assert.Contains("The package no_such_gem could not be found.", log);
        var local = await ToListAsync(((IStandardCanonicalPackageFeed)Feed.GetFeed(fresh.FeedId)!).GetPackagesAsync(new PackageNameId(FeedType.RubyGems, "remote_gem"), null, false, default));
        Assert.Equal(["1.0.0", "1.1.0"], local.Select(p => p.Version.ToString()).Order());
    }

    /// <summary>
    /// A version with a plain build and an x86_64-linux build, each with its own dependency (the registry lists the platform
    /// build first): the platform build's metadata comes from its own gemspec, and a download into a feed that already has the
    /// platform build still adds the plain one. A local copy of a registry gem, stored without a platform qualifier, is one
    /// "ruby" row of the full specs file.
    /// </summary>
    [Fact]
    public async Task RubyGems_PlatformBuilds()
    {
        var shared = Unique("shared_gem_");
        using var registry = RubyGemsRegistry(dir =>
        {
            BuildGem(dir, "remote_gem", "1.0.0", dependency: "plain_dep");
            BuildGem(dir, "remote_gem", "1.0.0", "x86_64-linux", "linux_dep");
            BuildGem(dir, shared, "1.0.0");
        });
        var name = new PackageNameId(FeedType.RubyGems, "remote_gem");
        var feed = NewFeedWithConnector<RubyGemsFeed>("RubyGems", registry.Url);
        var linux = await feed.GetPackageAsync(new PackageVersionId(name, "1.0.0", "platform=x86_64-linux"));
        Assert.Equal("x86_64-linux", linux!.Platform);
        Assert.Equal(["linux_dep"], linux.RuntimeDependencies.Select(d => d.Name));

        await feed.AddPackageAsync(new MemoryStream(File.ReadAllBytes(BuildGem(TempDir(), shared, "1.0.0"))));
        using (var conn = new Npgsql.NpgsqlConnection(SharedConfig.PostgresConnectionString))
        {
            conn.Open();
            using var cmd = new Npgsql.NpgsqlCommand("UPDATE \"PackageVersionIds\" SET \"Qualifier_Text\" = NULL WHERE \"PackageName_Id\" IN (SELECT \"PackageName_Id\" FROM \"PackageNameIds\" WHERE \"Package_Name\" = @n)", conn);
            cmd.Parameters.AddWithValue("n", shared);
            Assert.Equal(1, cmd.ExecuteNonQuery());
        }
        var specs = Path.Combine(TempDir(), "specs.4.8");
        using (var file = File.Create(specs))
            await feed.WriteFullSpecsAsync(file);
        Assert.Equal(["remote_gem 1.0.0 \"ruby\"", "remote_gem 1.0.0 \"x86_64-linux\"", $"{shared} 1.0.0 \"ruby\""],
            Run("ruby", null, "-e", "Marshal.load(File.binread(ARGV[0])).each { |n, v, p| puts [n, v, p.inspect].join(' ') }", specs).Split('\n', StringSplitOptions.RemoveEmptyEntries).Order());

        var fresh = NewFeed<RubyGemsFeed>("RubyGems");
        await fresh.AddPackageAsync(new MemoryStream(File.ReadAllBytes(BuildGem(TempDir(), "remote_gem", "1.0.0", "x86_64-linux", "linux_dep"))));
        await DownloadAsync("RubyGemsFeedDownloadExecution", fresh.FeedId, FeedType.RubyGems, registry.Url, ["remote_gem"]);
        var local = await ToListAsync(((IStandardCanonicalPackageFeed)Feed.GetFeed(fresh.FeedId)!).GetPackagesAsync(name, null, false, default));
        Assert.Equal(["platform=ruby", "platform=x86_64-linux"], local.Select(p => p.PUrl.Qualifier.ToString()).Order());
    }
}
