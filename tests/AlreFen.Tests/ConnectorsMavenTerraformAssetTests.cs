/*
 * Runs the Maven2, legacy Maven and Terraform connectors, and the Maven feed downloaders, against
 * local HTTP servers serving repositories built in the test; it also checks one versioned
 * asset-feed delete. MavenRepository writes a pom, jar and sources jar per version, then runs
 * maven_layout.py through python3 to add metadata, checksums and the index; TerraformModules
 * writes module zips for the registry script. Connector tests add a local package, check that
 * listings merge local and remote versions, then delete the repository folder after the first
 * download so the second can only come from the feed. Each downloader test runs three executions
 * in turn against one feed: a name filter, a whole-index run capped by MaxCount, and a run with a
 * higher cap and Overwrite.
 */
using System.Text;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Executions.FeedDownloaders;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Assets;
using Privobex.AlreFen.Feeds.Maven;
using Privobex.AlreFen.Feeds.Maven2;
using Privobex.AlreFen.Feeds.Terraform;
using Xunit;

namespace AlreFen.Tests;

/// <summary>
/// Connectors and feed downloaders of Maven2 and legacy Maven, and the Terraform connector, each against
/// a stand-in on a free loopback port that serves packages built here. (AssetConnector has no remote calls to test.)
/// </summary>
[Collection("AlreFenCore")]
public class ConnectorsMavenTerraformAssetTests
{
    /// <summary>
    /// The pom's name and description are what the metadata assertions read back.
    /// </summary>
    private static string Pom(string group, string artifact, string version) => $"""
        <?xml version="1.0" encoding="UTF-8"?>
        <project xmlns="http://maven.apache.org/POM/4.0.0"><modelVersion>4.0.0</modelVersion>
        <groupId>{group}</groupId><artifactId>{artifact}</artifactId><version>{version}</version><packaging>jar</packaging>
        <name>{artifact} library</name><description>The {artifact} library, version {version}</description></project>
        """;

    /// <summary>
    /// A Maven repository laid out from artifacts built here (pom, jar, sources jar per version), with its maven-metadata.xml,
    /// checksums and .index/nexus-maven-repository-index.gz computed from them by the stand-in's layout script.
    /// </summary>
    private static string MavenRepository(params (string Group, string Artifact, string Version)[] artifacts)
    {
        var root = Directory.CreateTempSubdirectory("alrefen-maven-").FullName;
        foreach (var (g, a, v) in artifacts)
        {
            // Group dots become folders; for example, group com.example, artifact demo and version
            // 1.0.0 give com/example/demo/1.0.0.
            var dir = Directory.CreateDirectory(Path.Combine(root, g.Replace('.', '/'), a, v)).FullName;
            File.WriteAllText(Path.Combine(dir, $"{a}-{v}.pom"), Pom(g, a, v));
            // Jar contents include the version, so each version's jar has distinct bytes and
            // hashes.
            File.WriteAllBytes(Path.Combine(dir, $"{a}-{v}.jar"), Zip(("META-INF/MANIFEST.MF", "Manifest-Version: 1.0\n"), ($"{a}/Main.class", $"{a} {v}")));
            File.WriteAllBytes(Path.Combine(dir, $"{a}-{v}-sources.jar"), Zip(($"{a}/Main.java", $"class Main {{ /* {v} */ }}")));
        }
        // The layout script runs after all artifacts are written, so its metadata and index cover
        // every version; the interpreter must exist at /usr/bin/python3.
        Run("/usr/bin/python3", null, StandInScript("maven_layout.py"), root);
        return root;
    }

    /// <summary>
    /// For Maven2 name ids, the artifact is the name and the group is passed separately.
    /// </summary>
    private static readonly PackageNameId Demo = new(FeedType.Maven2, "demo", "com.example");

    [Fact]
    public async Task Maven2_Connector_ListsSearchesDownloadsAndCaches()
    {
        var repo = MavenRepository(("com.example", "demo", "1.0.0"), ("com.example", "demo", "1.1.0"));
        var jar = File.ReadAllBytes(Path.Combine(repo, "com/example/demo/1.1.0/demo-1.1.0.jar"));
        using var standIn = StandIn.StaticFiles(repo);
        var feed = NewFeedWithConnector<Maven2Feed>("Maven2", standIn.Url, cacheConnectors: true);
        // The local 0.9.0 pom is added with an explicit PUrl in the install context.
        await feed.AddPackageAsync(new MemoryStream(Encoding.UTF8.GetBytes(Pom("com.example", "demo", "0.9.0"))), context: new PackageInstallContext { PUrl = new PackageVersionId(Demo, "0.9.0") });

        var search = await feed.SearchLatestPackagesAsync("com.example/demo", 100, true);
        Assert.Empty(search.Errors);
        // The newest version, 1.1.0, must appear as a remote result.
        Assert.Contains(search.Results.SelectMany(r => r), p => p.Version.ToString() == "1.1.0" && p.PackageState == FeedPackageState.Remote);
        Assert.Equal(["0.9.0 Local", "1.0.0 Remote", "1.1.0 Remote"], (await ToListAsync(feed.GetPackagesAsync(Demo))).Select(p => $"{p.Version} {p.PackageState}").Order());
        // The artifact's metadata XML must list the local version and both remote versions.
        Assert.Equal(["0.9.0", "1.0.0", "1.1.0"], (await feed.GetMetadataXmlForReleaseAsync(Demo)).Descendants("version").Select(e => e.Value).Order());
        Assert.Equal("The demo library, version 1.1.0", (await feed.GetPackageAsync(new PackageVersionId(Demo, "1.1.0")))!.Description!.Text);

        // The type=.jar qualifier selects the jar of 1.1.0 rather than its pom.
        var jarId = new PackageVersionId(Demo, "1.1.0", "type=.jar");
        using (var s = await feed.DownloadPackageAsync((await feed.GetPackageAsync(jarId))!, null))
            Assert.Equal(jar, ReadAll(s!));
        Directory.Delete(repo, true); // the second download must not reach the stand-in
        var cached = await feed.GetPackageAsync(jarId);
        Assert.Equal(FeedPackageState.Cached, cached!.PackageState);
        using (var s = await feed.DownloadPackageAsync(cached, null))
            Assert.Equal(jar, ReadAll(s!));
    }

    [Fact]
    public async Task MavenLegacy_Connector_SearchesVersionsDownloadsAndCaches()
    {
        var repo = MavenRepository(("com.example", "demo", "1.0.0"), ("com.example", "demo", "1.1.0"));
        var jar = File.ReadAllBytes(Path.Combine(repo, "com/example/demo/1.1.0/demo-1.1.0.jar"));
        using var standIn = StandIn.StaticFiles(repo);
        var feed = NewFeedWithConnector<MavenFeed>("Maven", standIn.Url, cacheConnectors: true);
        // The legacy feed takes group, artifact, version and file type as separate arguments.
        await feed.InstallPackageAsync("com.example", "demo", "0.9.0", ".pom", new MemoryStream(Encoding.UTF8.GetBytes(Pom("com.example", "demo", "0.9.0"))));

        var found = (await feed.SearchAsync("com.example/demo")).Single();
        // IsLocal is false because the latest version comes from the connector.
        Assert.Equal(("com.example", "demo", "1.1.0", false), (found.GroupId, found.ArtifactId, found.LatestVersion!.ToString(), found.IsLocal));
        Assert.Equal(["0.9.0", "1.0.0", "1.1.0"], (await feed.GetAllArtifactVersionsAsync("com.example", "demo"))!.Versions.Select(v => v.ToString()).Order());
        var info = await feed.GetArtifactVersionAsync("com.example", "demo", "1.1.0");
        Assert.Equal(("demo library", "The demo library, version 1.1.0", false), (info!.Name, info.Description, info.IsLocal));
        // The returned hash must equal the SHA-1 of the jar bytes served by the repository.
        Assert.Equal(System.Security.Cryptography.SHA1.HashData(jar), await feed.GetArtifactHashAsync("com.example", "demo", "1.1.0", ".jar", MavenArtifactHashAlgorithm.SHA1));

        using (var s = await feed.OpenFileAsync("com.example", "demo", "1.1.0", ".jar"))
            Assert.Equal(jar, ReadAll(s!));
        Directory.Delete(repo, true); // the second download must not reach the stand-in
        using (var s = await feed.OpenFileAsync("com.example", "demo", "1.1.0", ".jar"))
            Assert.Equal(jar, ReadAll(s!));

        // nothing listens: the feed's own artifact is still found (the connector reports no error of its own)
        var down = NewFeedWithConnector<MavenFeed>("Maven", Unreachable, cacheConnectors: true);
        // With nothing listening, version listing must still return the local 0.9.0 instead of
        // failing.
        await down.InstallPackageAsync("com.example", "demo", "0.9.0", ".pom", new MemoryStream(Encoding.UTF8.GetBytes(Pom("com.example", "demo", "0.9.0"))));
        Assert.Equal(["0.9.0"], (await down.GetAllArtifactVersionsAsync("com.example", "demo"))!.Versions.Select(v => v.ToString()));
    }

    /// <summary>Module source archives as a registry keeps them: ROOT/namespace/name/provider/version.zip, one top folder each.</summary>
    private static string TerraformModules(params (string Namespace, string Name, string Provider, string Version)[] modules)
    {
        var root = Directory.CreateTempSubdirectory("alrefen-terraform-").FullName;
        foreach (var (ns, name, provider, v) in modules)
        {
            // The path is namespace/name/provider with one zip per version; for example,
            // acme/vpc/aws/1.2.0.zip.
            var dir = Directory.CreateDirectory(Path.Combine(root, ns, name, provider)).FullName;
            // Each zip has one top folder, name-version, holding README.md and main.tf; the README
            // text is checked after download.
            File.WriteAllBytes(Path.Combine(dir, v + ".zip"), Zip(($"{name}-{v}/README.md", $"# {name} module for {provider}\nVersion {v}.\n"), ($"{name}-{v}/main.tf", $"variable \"{name}\" {{}}\n")));
        }
        return root;
    }

    [Fact]
    public async Task Terraform_Connector_ListsSearchesVersionsDownloadsAndCaches()
    {
        var root = TerraformModules(("acme", "vpc", "aws", "1.0.0"), ("acme", "vpc", "aws", "1.2.0"), ("acme", "dns", "google", "1.0.0"));
        using var standIn = StandIn.Registry("terraform_registry.py", root);
        var feed = NewFeedWithConnector<TerraformFeed>("Terraform", standIn.Url, cacheConnectors: true);
        // The local module is a zip with upack.json and a package folder; its name net.aws joins
        // the name and the provider.
        await feed.AddPackageAsync(new MemoryStream(Zip(("upack.json", """{"group":"local","name":"net.aws","version":"0.1.0","summary":"local module"}"""), ("package/main.tf", ""))));

        var all = await ToListAsync(feed.GetLatestPackageVersionsAsync());
        // Remote modules appear as namespace/name.provider at their latest version only; for
        // example, acme/vpc.aws at 1.2.0, not 1.0.0.
        Assert.Equal(["acme/dns.google 1.0.0 Remote", "acme/vpc.aws 1.2.0 Remote", "local/net.aws 0.1.0 Local"], all.Select(m => $"{m.PUrl.Name.Group}/{m.PUrl.Name.Name} {m.Version} {m.PackageState}").Order());
        var search = await feed.SearchLatestPackagesAsync("vpc", 100, true);
        Assert.Empty(search.Errors);
        Assert.Equal("vpc.aws", search.Results.SelectMany(r => r).Single().PUrl.Name.Name);
        Assert.Equal(["1.0.0", "1.2.0"], (await ToListAsync(feed.GetModuleVersionsAsync("acme", "vpc", "aws"))).Select(m => m.Version.ToString()).Order());
        var module = await feed.GetModuleAsync("acme", "vpc", "aws", "1.2.0");
        // The summary must equal the README heading text without the leading #.
        Assert.Equal(("vpc module for aws", FeedPackageState.Remote), (module!.Summary, module.PackageState));
        Assert.Contains("Version 1.2.0.", module.Readme!.Text);

        // The remote module comes back repacked as upack.json plus its files under package/,
        // without the name-version top folder; ordinal sorting keeps the uppercase README first.
        using (var s = await feed.DownloadPackageAsync(module, null))
            Assert.Equal(["package/README.md", "package/main.tf", "upack.json"], new System.IO.Compression.ZipArchive(s!).Entries.Select(e => e.FullName).Order(StringComparer.Ordinal));
        Directory.Delete(root, true); // the second download must not reach the stand-in
        var cached = await feed.GetModuleAsync("acme", "vpc", "aws", "1.2.0");
        Assert.Equal(FeedPackageState.Cached, cached!.PackageState);
        using (var s = await feed.DownloadPackageAsync(cached, null))
            Assert.NotNull(new System.IO.Compression.ZipArchive(s!).GetEntry("package/main.tf"));
    }

    [Fact]
    public async Task Terraform_Connector_FollowsTheNextPageLink()
    {
        // the registry pages by 100 and gives next_url as a path on its host
        var root = TerraformModules(Enumerable.Range(0, 101).Select(i => ("acme", $"m{i}", "aws", "1.0.0")).ToArray());
        using var standIn = StandIn.Registry("terraform_registry.py", root);
        var feed = NewFeedWithConnector<TerraformFeed>("Terraform", standIn.Url);
        // 101 modules is one more than a page holds, so this count is reached only if the next
        // page is fetched.
        Assert.Equal(101, (await ToListAsync(feed.GetLatestPackageVersionsAsync())).Count);
        Directory.Delete(root, true);
    }

    [Fact]
    public async Task Maven2_Downloader_ByName_WholeIndex_MaxCount_Overwrite()
    {
        var repo = MavenRepository(("com.example", "demo", "1.0.0"), ("com.example", "demo", "1.1.0"), ("com.example", "tool", "1.0.0"));
        using var standIn = StandIn.StaticFiles(repo);
        var feed = NewFeed<Maven2Feed>("Maven2");
        var tool = new PackageNameId(FeedType.Maven2, "tool", "com.example");
        // Lists only the files stored in the feed, with connectors left out, as sorted package
        // URLs.
        async Task<List<string>> Files(PackageNameId name) => (await ToListAsync(feed.GetPackagesAsync(name, includeConnectors: false))).Select(p => p.PUrl.ToString()).Order().ToList();

        // The name filter com.example/demo must import only demo.
        var (_, log) = await RunFeedDownloadAsync(new Maven2FeedDownloadExecution { FeedId = feed.FeedId }, FeedType.Maven2, standIn.Url, ["com.example/demo"]);
        Assert.Equal(6, (await Files(Demo)).Count); // pom, jar and sources jar of both versions
        Assert.Empty(await Files(tool));

        (_, log) = await RunFeedDownloadAsync(new Maven2FeedDownloadExecution { FeedId = feed.FeedId, MaxCount = 2 }, FeedType.Maven2, standIn.Url, null);
        // The whole index has three package versions, more than the cap of 2, so the run stops and
        // tool is not imported.
        Assert.Contains(log, l => l.Text.Contains("more than the maximum configured number of packages (2)"));
        Assert.Empty(await Files(tool));

        (_, log) = await RunFeedDownloadAsync(new Maven2FeedDownloadExecution { FeedId = feed.FeedId, MaxCount = 3, Overwrite = true }, FeedType.Maven2, standIn.Url, null);
        Assert.Contains(log, l => l.Text.Contains("Import complete."));
        // A cap of 3 admits all three versions: tool gets its three files and demo still has
        // exactly six after being downloaded again with Overwrite.
        Assert.Equal(3, (await Files(tool)).Count);
        Assert.Equal(6, (await Files(Demo)).Count);
    }

    [Fact]
    public async Task MavenLegacy_Downloader_ByName_WholeIndex_MaxCount_Overwrite()
    {
        var repo = MavenRepository(("com.example", "demo", "1.0.0"), ("com.example", "demo", "1.1.0"), ("com.example", "tool", "1.0.0"));
        using var standIn = StandIn.StaticFiles(repo);
        var feed = NewFeed<MavenFeed>("Maven");
        // Reads the legacy feed's stored files straight from the database as version/file name
        // plus type.
        List<string> Files(string artifact) => DB.Context.Default.MavenArtifacts_GetArtifactFiles(feed.FeedId, "com.example", artifact, null!)
            .Select(f => $"{f.Version_Text}/{f.FileName_Text}{f.File_Type}").Order().ToList();

        // Legacy names use the form group:artifact.
        var (_, log) = await RunFeedDownloadAsync(new MavenFeedDownloadExecution { FeedId = feed.FeedId }, FeedType.Maven, standIn.Url, ["com.example:demo"]);
        Assert.Equal(["1.0.0/demo-1.0.0-sources.jar", "1.0.0/demo-1.0.0.jar", "1.0.0/demo-1.0.0.pom", "1.1.0/demo-1.1.0-sources.jar", "1.1.0/demo-1.1.0.jar", "1.1.0/demo-1.1.0.pom"], Files("demo"));
        Assert.Empty(Files("tool"));

        (_, log) = await RunFeedDownloadAsync(new MavenFeedDownloadExecution { FeedId = feed.FeedId, MaxCount = 2 }, FeedType.Maven, standIn.Url, null);
        // As in the Maven2 test, three versions exceed the cap of 2, so nothing new is stored.
        Assert.Contains(log, l => l.Text.Contains("more than the maximum configured number of packages (2)"));
        Assert.Empty(Files("tool"));

        (_, log) = await RunFeedDownloadAsync(new MavenFeedDownloadExecution { FeedId = feed.FeedId, MaxCount = 3, Overwrite = true }, FeedType.Maven, standIn.Url, null);
        Assert.Contains(log, l => l.Text.Contains("Import complete."));
        // With the higher cap, tool's pom, jar and sources jar are all stored.
        Assert.Equal(["1.0.0/tool-1.0.0-sources.jar", "1.0.0/tool-1.0.0.jar", "1.0.0/tool-1.0.0.pom"], Files("tool"));
        Assert.Equal(6, Files("demo").Count);
    }

    /// <summary>
    /// Runs once with no names, which reads the whole index, and once naming both artifacts, so
    /// both selection paths meet the missing pom.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("com.example:demo com.example:tool")]
    public async Task MavenLegacy_Downloader_GoesOnPastAnArtifactWhosePomIsMissing(string? names)
    {
        var repo = MavenRepository(("com.example", "demo", "1.0.0"), ("com.example", "tool", "1.0.0"));
        // demo's pom is deleted, so demo cannot be imported, yet the run must still finish and
        // import tool.
        File.Delete(Path.Combine(repo, "com/example/demo/1.0.0/demo-1.0.0.pom"));
        using var standIn = StandIn.StaticFiles(repo);
        var feed = NewFeed<MavenFeed>("Maven");

        var (_, log) = await RunFeedDownloadAsync(new MavenFeedDownloadExecution { FeedId = feed.FeedId }, FeedType.Maven, standIn.Url, names?.Split(' '));
        Assert.Contains(log, l => l.Text.Contains("Import complete."));
        Assert.Equal(["tool-1.0.0-sources.jar", "tool-1.0.0.jar", "tool-1.0.0.pom"], DB.Context.Default.MavenArtifacts_GetArtifactFiles(feed.FeedId, "com.example", "tool", null!)
            .Select(f => $"{f.FileName_Text}{f.File_Type}").Order());
    }

    [Fact]
    public async Task Asset_VersionedDelete_RemovesTheLiveFileWhenItsContentIsAlreadyArchived()
    {
        // With versioning on, two files with identical content are created and both deleted. When
        // b.txt is deleted, its content already matches what was kept from deleting a.txt, and the
        // live file must still be removed from storage.
        using var feed = NewFeed<AssetFeed>("Asset", new AssetFeedConfig { VersioningEnabled = true });
        await feed.CreateFileAsync("a.txt", false, new MemoryStream("same"u8.ToArray()));
        await feed.CreateFileAsync("b.txt", false, new MemoryStream("same"u8.ToArray()));
        await feed.DeleteFileAsync("a.txt");
        await feed.DeleteFileAsync("b.txt");
        Assert.False(File.Exists(Path.Combine(feed.StoragePath, "b.txt")));
    }
}
