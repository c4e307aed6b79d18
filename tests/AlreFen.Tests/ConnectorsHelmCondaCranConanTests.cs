using System.Formats.Tar;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Executions.FeedDownloaders;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Cran;
using Privobex.AlreFen.Feeds.Helm;
using Privobex.Serialization;
using Xunit;
using YamlDotNet.RepresentationModel;
using Packages = AlreFen.Tests.FeedTypes3JobTests.Packages;

namespace AlreFen.Tests;

/// <summary>
/// Connectors of the Helm, Conda, CRAN (issue 18) and Conan (issue 19) feed types against stand-ins laid out from packages
/// built here, and the Helm and Conda feed downloaders run by the dispatcher.
/// </summary>
[Collection("AlreFenCore")]
public class ConnectorsHelmCondaCranConanTests
{
    private static string NewDir(string prefix) => Directory.CreateTempSubdirectory(prefix).FullName;

    private static byte[] Download(Stream? s)
    {
        Assert.NotNull(s);
        using (s)
        {
            var m = new MemoryStream();
            s.CopyTo(m);
            return m.ToArray();
        }
    }

    /// <summary>A feed with a connector that caches what it pulls, the setting made as the web layer's feed settings make it.</summary>
    private static T CachingFeed<T>(string type, string url, ConnectorConfig? config = null) where T : Feed
    {
        using var feed = NewFeedWithConnector<T>(type, url, config);
        DB.Feeds_SetFeedProperty(feed.FeedId, Cache_Connectors_Indicator: true);
        return (T)Feed.GetFeed(feed.FeedId)!;
    }

    /// <summary>An unreachable connector URL: a free loopback port that nothing listens on.</summary>
    private static string Unreachable => $"http://127.0.0.1:{FreePort()}/";

    // ---- Helm ----

    private static byte[] Chart(string name, string version) => Packages.TarGz(
        ($"{name}/Chart.yaml", $"apiVersion: v2\nname: {name}\nversion: {version}\ndescription: Chart {name}\n"),
        ($"{name}/values.yaml", "replicas: 1\n"));

    /// <summary>Writes the charts to the folder and an index.yaml computed from them, as `helm repo index` lays a repository out.</summary>
    private static void HelmRepository(string dir, params byte[][] charts)
    {
        var entries = new YamlMappingNode();
        foreach (var chart in charts)
        {
            var chartYaml = Packages.ReadTar(new GZipStream(new MemoryStream(chart), CompressionMode.Decompress)).Single(e => e.Key.EndsWith("/Chart.yaml")).Value;
            var yaml = new YamlStream();
            yaml.Load(new StringReader(Encoding.UTF8.GetString(chartYaml)));
            var node = (YamlMappingNode)yaml.Documents[0].RootNode;
            var name = node["name"].ToString();
            var file = $"{name}-{node["version"]}.tgz";
            File.WriteAllBytes(Path.Combine(dir, file), chart);
            node.Add("digest", Convert.ToHexStringLower(SHA256.HashData(chart)));
            node.Add("urls", new YamlSequenceNode(new YamlScalarNode(file)));
            node.Add("created", "2026-01-02T03:04:05Z");
            if (!entries.Children.TryGetValue(name, out var list))
                entries.Add(name, list = new YamlSequenceNode());
            ((YamlSequenceNode)list).Add(node);
        }
        var index = new YamlStream(new YamlDocument(new YamlMappingNode { { "apiVersion", "v1" }, { "entries", entries } }));
        using var w = new StreamWriter(Path.Combine(dir, "index.yaml"));
        index.Save(w, false);
    }

    [Fact]
    public async Task Helm_ConnectorListsSearchesDownloadsAndCaches()
    {
        var dir = NewDir("helm-remote-");
        var remote = Chart("remchart", "2.0.0");
        HelmRepository(dir, remote, Chart("remchart", "1.0.0"));
        using var server = StandIn.StaticFiles(dir);
        using var feed = CachingFeed<HelmFeed>("Helm", server.Url);
        await feed.AddPackageAsync(new MemoryStream(Packages.HelmChart()));

        var all = await feed.SearchLatestPackagesAsync(null, 100, true);
        Assert.Empty(all.Errors);
        Assert.Equal(["mychart", "remchart"], all.Results.Select(g => g[0].Name).Order());
        Assert.Equal("remchart", Assert.Single((await feed.SearchLatestPackagesAsync("remchart", 10, true)).Results)[0].Name);
        Assert.Equal(["1.0.0", "2.0.0"], (await ToListAsync(feed.GetPackagesAsync(new PackageNameId(FeedType.Helm, "remchart")))).Select(p => p.PUrl.Version).Order());

        // the generated index.yaml merges the connector's charts
        var yaml = new StringWriter();
        new YamlStream(await feed.BuildIndexYamlAsync(null, default)).Save(yaml, false);
        Assert.Contains("remchart:", yaml.ToString());
        Assert.Contains("mychart:", yaml.ToString());

        var purl = new PackageVersionId(new PackageNameId(FeedType.Helm, "remchart"), "2.0.0");
        var chart = await feed.GetPackageAsync(purl);
        Assert.Equal(FeedPackageState.Remote, chart!.PackageState);
        Assert.Equal("Chart remchart", chart.Manifest!.Description!.Text);

        Assert.Equal(remote, Download(await feed.DownloadPackageAsync(chart, null)));
        Assert.Equal(FeedPackageState.Cached, (await feed.GetPackageAsync(purl, false))!.PackageState);

        using var broken = NewFeedWithConnector<HelmFeed>("Helm", Unreachable);
        Assert.NotEmpty((await broken.SearchLatestPackagesAsync(null, 10, true)).Errors);
    }

    /// <summary>Queues a feed download as the web layer does: its connection information in a temporary file.</summary>
    private static Task<(Tables.Executions_Extended Row, List<(int Level, string Text)> Log)> RunDownloadAsync(FeedDownloadExecution execution, FeedType type, string url, params string[] names)
    {
        execution.ConnectionInfoId = Unique("download-");
        var info = new FeedDownloadConnectionInfo { ConnectorType = type, Url = url, PackageNames = names };
        DB.TemporaryFiles_WriteFile(execution.ConnectionInfoId, Encoding.UTF8.GetBytes(Persistence.SerializeToPersistedObjectXml(info)));
        return RunAsync(execution);
    }

    [Fact]
    public async Task Helm_DownloadExecutionImportsTheRepositoryCharts()
    {
        var dir = NewDir("helm-download-");
        HelmRepository(dir, Chart("remchart", "2.0.0"), Chart("remchart", "1.0.0"), Chart("other", "0.1.0"));
        using var server = StandIn.StaticFiles(dir);
        using var feed = NewFeed<HelmFeed>("Helm");

        var (row, log) = await RunDownloadAsync(new HelmFeedDownloadExecution { FeedId = feed.FeedId }, FeedType.Helm, server.Url, "remchart");
        Assert.True(row.ExecutionStatus_Code == "S", string.Join("\n", log));
        Assert.Contains(log, l => l.Text == "Import complete.");
        var stored = await ToListAsync(feed.GetLatestPackageVersionsAsync());
        Assert.Equal(["1.0.0", "2.0.0"], (await ToListAsync(feed.GetPackagesAsync(new PackageNameId(FeedType.Helm, "remchart"), null, false))).Select(p => p.PUrl.Version).Order());
        Assert.Empty(await ToListAsync(feed.GetPackagesAsync(new PackageNameId(FeedType.Helm, "other"), null, false)));
    }

    // ---- CRAN ----

    private static byte[] CranSource(string name, string version) => Packages.TarGz(
        ($"{name}/DESCRIPTION", $"Package: {name}\nVersion: {version}\nTitle: Package {name}\nLicense: MIT\nImports: stats\nNeedsCompilation: no\n"),
        ($"{name}/R/f.R", "f <- 1\n"));

    /// <summary>
    /// Writes the source packages to src/contrib and PACKAGES/PACKAGES.gz computed from their DESCRIPTION files (as
    /// tools::write_PACKAGES does), dated a minute on so that a rewritten index is newer than the one fetched before it.
    /// </summary>
    private static void CranRepository(string dir, params byte[][] packages)
    {
        var contrib = Directory.CreateDirectory(Path.Combine(dir, "src", "contrib")).FullName;
        var index = new StringBuilder();
        foreach (var package in packages)
        {
            var description = Encoding.UTF8.GetString(Packages.ReadTar(new GZipStream(new MemoryStream(package), CompressionMode.Decompress)).Single(e => e.Key.EndsWith("/DESCRIPTION")).Value);
            var fields = description.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split(": ", 2)).ToDictionary(f => f[0], f => f[1]);
            File.WriteAllBytes(Path.Combine(contrib, $"{fields["Package"]}_{fields["Version"]}.tar.gz"), package);
            index.Append(description).Append("MD5sum: ").Append(Convert.ToHexStringLower(MD5.HashData(package))).Append("\n\n");
        }
        var text = Encoding.UTF8.GetBytes(index.ToString());
        File.WriteAllBytes(Path.Combine(contrib, "PACKAGES"), text);
        File.WriteAllBytes(Path.Combine(contrib, "PACKAGES.gz"), Packages.Gzip(text));
        File.SetLastWriteTimeUtc(Path.Combine(contrib, "PACKAGES.gz"), DateTime.UtcNow.AddMinutes(1));
    }

    [Fact]
    public async Task Cran_ConnectorIndexListsSearchesDownloadsAndCaches()
    {
        var dir = NewDir("cran-remote-");
        var remote = CranSource("rempkg", "1.2.3");
        CranRepository(dir, remote, CranSource("other", "0.1"));
        using var server = StandIn.StaticFiles(dir);
        // CondaMinCachePeriod (minutes) is also the CRAN index's refresh period
        using var feed = CachingFeed<CranFeed>("CRAN", server.Url, new ConnectorConfig { CondaMinCachePeriod = 0 });
        await feed.AddPackageAsync(new MemoryStream(CranSource("mypkg", "0.1.2")));

        var all = await feed.SearchLatestPackagesAsync(null, 100, true);
        Assert.Empty(all.Errors);
        Assert.Equal(["mypkg", "other", "rempkg"], all.Results.Select(g => g[0].Name).Order());
        Assert.Equal("rempkg", Assert.Single((await feed.SearchLatestPackagesAsync("remp", 10, true)).Results)[0].Name);

        var purl = CranFeed.GetPUrl("rempkg", "1.2.3");
        var package = await feed.GetPackageAsync(purl);
        Assert.Equal(FeedPackageState.Remote, package!.PackageState);
        Assert.Equal("Package rempkg", package.Summary);

        // the feed's PACKAGES lists the local package and the connector's
        var index = new MemoryStream();
        await feed.WritePackageIndexAsync(index);
        var packagesText = Encoding.UTF8.GetString(index.ToArray());
        Assert.Contains("Package: mypkg\n", packagesText);
        Assert.Contains("Package: rempkg\n", packagesText);

        Assert.Equal(remote, Download(await feed.DownloadPackageAsync(package, null)));
        Assert.Equal(FeedPackageState.Cached, (await feed.GetPackageAsync(purl, false))!.PackageState);

        // the connector's local index file is built from PACKAGES.gz and refreshed from it
        var connector = (CranConnector)feed.Connectors.Single();
        Assert.True(File.Exists(CachedIndexFileMan.GetIndexFilePath(connector.ConnectorId)));
        CranRepository(dir, remote, CranSource("other", "0.1"), CranSource("newpkg", "2.0"));
        await ((ILocalIndexFileConnector)connector).UpdateIndexAsync();
        Assert.NotNull(await feed.GetPackageAsync(CranFeed.GetPUrl("newpkg", "2.0")));

        using var broken = NewFeedWithConnector<CranFeed>("CRAN", Unreachable);
        Assert.NotEmpty((await broken.SearchLatestPackagesAsync(null, 10, true)).Errors);
    }
}
