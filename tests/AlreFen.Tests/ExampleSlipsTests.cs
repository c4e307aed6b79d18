using System.IO.Compression;
using System.Text;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Helm;
using Xunit;
using Packages = AlreFen.Tests.FeedTypes3JobTests.Packages;

namespace AlreFen.Tests;

/// <summary>Slips in the core that the README example's connector path hit.</summary>
[Collection("AlreFenCore")]
public class ExampleSlipsTests
{
    /// <summary>
    /// The browse list (an empty query, as the example and the feed's local packages take it) shows the Helm connector's charts;
    /// HelmConnector read only a null query as none and matched "" against each chart's name.
    /// </summary>
    [Fact]
    public async Task Helm_BrowseListWithEmptyQuery_ShowsConnectorCharts()
    {
        var dir = Directory.CreateTempSubdirectory("helm-example-").FullName;
        var chart = Packages.HelmChart();
        File.WriteAllBytes(Path.Combine(dir, "mychart-1.2.0.tgz"), chart);
        // index.yaml: the chart's own Chart.yaml as its one entry, with the file's URL
        var chartYaml = Encoding.UTF8.GetString(Packages.ReadTar(new GZipStream(new MemoryStream(chart), CompressionMode.Decompress)).Single(e => e.Key.EndsWith("/Chart.yaml")).Value);
        File.WriteAllText(Path.Combine(dir, "index.yaml"), "apiVersion: v1\nentries:\n  mychart:\n  - " + chartYaml.TrimEnd().Replace("\n", "\n    ") + "\n    urls:\n    - mychart-1.2.0.tgz\n");
        using var server = StandIn.StaticFiles(dir);
        using var feed = NewFeedWithConnector<HelmFeed>("Helm", server.Url);

        var all = await ((IBrowsablePackageFeed)feed).SearchPackagesAsync(string.Empty, 10, true);
        Assert.Empty(all.Errors);
        Assert.Equal("mychart", Assert.Single(all.Results).Id.Name);
    }
}
