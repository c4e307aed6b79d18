/*
 * Runs the Helm, Conda, CRAN and Conan feeds against local HTTP servers that serve repository
 * layouts generated in the test from packages built in memory. Each format has a builder that
 * writes the package files and the index a repository tool would produce: index.yaml for Helm,
 * PACKAGES and PACKAGES.gz for CRAN, repodata.json and channeldata.json for Conda, and a revision
 * tree for Conan. Connector tests create a feed with one connector pointing at that server and add
 * a local package. They then check listing, search, the merged index output, the change from
 * Remote to Cached after a download, and an index refresh. Download-execution tests run the feed
 * downloader through RunFeedDownloadAsync and check what was stored, and the Conan drop-path test
 * imports straight from a folder.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Privobex.AlreFen;
using Privobex.AlreFen.Executions.FeedDownloaders;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Conan;
using Privobex.AlreFen.Feeds.Conda;
using Privobex.AlreFen.Feeds.Cran;
using Privobex.AlreFen.Feeds.Helm;
using Xunit;
using YamlDotNet.RepresentationModel;
using Packages = AlreFen.Tests.FeedTypesDockerHelmDebianRpmApkCondaCranTests.Packages;

namespace AlreFen.Tests;

/// <summary>
/// Connectors of the Helm, Conda, CRAN and Conan feed types against stand-ins laid out from packages
/// built here, the Helm and Conda feed downloaders run by the dispatcher, and the Conan drop-path import.
/// </summary>
[Collection("AlreFenCore")]
public class ConnectorsHelmCondaCranConanTests
{
    /// <summary>
    /// Each call gets a new, uniquely named temporary folder, so tests and repeated runs never
    /// share repository files.
    /// </summary>
    private static string NewDir(string prefix) => Directory.CreateTempSubdirectory(prefix).FullName;

    /// <summary>
    /// Fails the test if the feed returned no stream, then reads the stream to the end and disposes
    /// it, so callers can compare the exact bytes of a download.
    /// </summary>
    private static byte[] Download(Stream? s)
    {
        Assert.NotNull(s);
        using (s)
            return ReadAll(s);
    }

    // ---- Helm ----

    private static byte[] Chart(string name, string version) => Packages.TarGz(
        ($"{name}/Chart.yaml", $"apiVersion: v2\nname: {name}\nversion: {version}\ndescription: Chart {name}\n"),
        ($"{name}/values.yaml", "replicas: 1\n"));

    /// <summary>Writes the charts to the folder and an index.yaml computed from them, as `helm repo index` lays a repository out.</summary>
    private static void HelmRepository(string dir, params byte[][] charts)
    {
        // Chart entries grouped by chart name: each key maps to a sequence with one mapping per
        // version, which is the shape of index.yaml's entries section.
        var entries = new YamlMappingNode();
        foreach (var chart in charts)
        {
            // Chart.yaml is read back out of the archive instead of reusing Chart's arguments, so
            // the index reflects what the .tgz really contains; Single throws if the archive holds
            // no Chart.yaml or more than one.
            var chartYaml = Packages.ReadTar(new GZipStream(new MemoryStream(chart), CompressionMode.Decompress)).Single(e => e.Key.EndsWith("/Chart.yaml")).Value;
            var yaml = new YamlStream();
            yaml.Load(new StringReader(Encoding.UTF8.GetString(chartYaml)));
            // The parsed Chart.yaml mapping itself becomes the index entry, so name, version and
            // description carry over, and the index-only fields are appended to it below.
            var node = (YamlMappingNode)yaml.Documents[0].RootNode;
            var name = node["name"].ToString();
            // The file name is name-version.tgz; for example, remchart and 2.0.0 give
            // remchart-2.0.0.tgz. The same relative name goes into the entry's urls.
            var file = $"{name}-{node["version"]}.tgz";
            File.WriteAllBytes(Path.Combine(dir, file), chart);
            // The digest is the lowercase hex SHA-256 of the exact bytes written to disk, so it
            // matches the file the server returns.
            node.Add("digest", Convert.ToHexStringLower(SHA256.HashData(chart)));
            node.Add("urls", new YamlSequenceNode(new YamlScalarNode(file)));
            // A fixed creation timestamp keeps the generated index identical from run to run.
            node.Add("created", "2026-01-02T03:04:05Z");
            // Versions of one chart share a key: the first creates the sequence and later ones
            // append to it, so remchart 2.0.0 and 1.0.0 end up under one remchart entry in the
            // order given.
            if (!entries.Children.TryGetValue(name, out var list))
                entries.Add(name, list = new YamlSequenceNode());
            ((YamlSequenceNode)list).Add(node);
        }
        var index = new YamlStream(new YamlDocument(new YamlMappingNode { { "apiVersion", "v1" }, { "entries", entries } }));
        using var w = new StreamWriter(Path.Combine(dir, "index.yaml"));
        // With false, Save assigns no anchors, so every entry is written out in full rather than
        // as an alias.
        index.Save(w, false);
    }

    /// <summary>
    /// One connector-backed Helm feed holding the local mychart and two remote remchart versions
    /// must show both charts together in search, version listing and the generated index.yaml.
    /// Downloading remote 2.0.0 must return its exact bytes and turn it from Remote into Cached.
    /// </summary>
    [Fact]
    public async Task Helm_ConnectorListsSearchesDownloadsAndCaches()
    {
        var dir = NewDir("helm-remote-");
        // Kept so the downloaded bytes can be compared with what the server holds.
        var remote = Chart("remchart", "2.0.0");
        HelmRepository(dir, remote, Chart("remchart", "1.0.0"));
        using var server = StandIn.StaticFiles(dir);
        // Connector caching is switched on because the final Cached check depends on the download
        // being kept by the feed.
        using var feed = NewFeedWithConnector<HelmFeed>("Helm", server.Url, cacheConnectors: true);
        await feed.AddPackageAsync(new MemoryStream(Packages.HelmChart()));

        // A null query with a limit of 100 lists the latest package of every name; each result
        // group's first element carries the name, and Order makes the check independent of result
        // order.
        var all = await feed.SearchLatestPackagesAsync(null, 100, true);
        Assert.Empty(all.Errors);
        Assert.Equal(["mychart", "remchart"], all.Results.Select(g => g[0].Name).Order());
        // A name query must narrow the results to one group, leaving out mychart.
        Assert.Equal("remchart", Assert.Single((await feed.SearchLatestPackagesAsync("remchart", 10, true)).Results)[0].Name);
        // the browse list's empty query is no query for the connector either
        Assert.Contains("remchart", (await ((IBrowsablePackageFeed)feed).SearchPackagesAsync(string.Empty, 10, true)).Results.Select(r => r.Id.Name));
        // Both remote versions are listed even though neither is stored in the feed yet.
        Assert.Equal(["1.0.0", "2.0.0"], (await ToListAsync(feed.GetPackagesAsync(new PackageNameId(FeedType.Helm, "remchart")))).Select(p => p.PUrl.Version).Order());

        // the generated index.yaml merges the connector's charts
        var yaml = new StringWriter();
        // BuildIndexYamlAsync returns a YAML document; it is serialized here only to check that
        // both chart names appear as entry keys.
        new YamlStream(await feed.BuildIndexYamlAsync(null, default)).Save(yaml, false);
        Assert.Contains("remchart:", yaml.ToString());
        Assert.Contains("mychart:", yaml.ToString());

        var purl = new PackageVersionId(new PackageNameId(FeedType.Helm, "remchart"), "2.0.0");
        var chart = await feed.GetPackageAsync(purl);
        // The remote chart is found with the description taken from its Chart.yaml.
        Assert.Equal(FeedPackageState.Remote, chart!.PackageState);
        Assert.Equal("Chart remchart", chart.Manifest!.Description!.Text);

        // The download must match the archive on the server byte for byte.
        Assert.Equal(remote, Download(await feed.DownloadPackageAsync(chart, null)));
        // Asked again with false, the chart now reports Cached, because the download stored it in
        // the feed.
        Assert.Equal(FeedPackageState.Cached, (await feed.GetPackageAsync(purl, false))!.PackageState);
    }

    [Fact]
    public async Task Helm_DownloadExecutionImportsTheRepositoryCharts()
    {
        var dir = NewDir("helm-download-");
        // Three charts, two of them remchart, so the name filter can be checked to import both
        // versions of one chart and skip the other.
        HelmRepository(dir, Chart("remchart", "2.0.0"), Chart("remchart", "1.0.0"), Chart("other", "0.1.0"));
        using var server = StandIn.StaticFiles(dir);
        // This feed has no connector; the repository URL is given only to the download execution.
        using var feed = NewFeed<HelmFeed>("Helm");

        // The execution row and its log lines come back; remchart is the name filter.
        var (row, log) = await RunFeedDownloadAsync(new HelmFeedDownloadExecution { FeedId = feed.FeedId }, FeedType.Helm, server.Url, "remchart");
        // Status code S is required, and the log is joined into the failure message so a failed
        // run shows its reason.
        Assert.True(row.ExecutionStatus_Code == "S", string.Join("\n", log));
        Assert.Contains(log, l => l.Text == "Import complete.");
        Assert.Equal(["1.0.0", "2.0.0"], (await ToListAsync(feed.GetPackagesAsync(new PackageNameId(FeedType.Helm, "remchart"), null, false))).Select(p => p.PUrl.Version).Order());
        // other was not matched by the filter, so it must not be stored.
        Assert.Empty(await ToListAsync(feed.GetPackagesAsync(new PackageNameId(FeedType.Helm, "other"), null, false)));
    }

    // ---- CRAN ----

    private static byte[] CranSource(string name, string version) => Packages.TarGz(
        ($"{name}/DESCRIPTION", $"Package: {name}\nVersion: {version}\nTitle: Package {name}\nLicense: MIT\nImports: stats\nNeedsCompilation: no\n"),
        ($"{name}/R/f.R", "f <- 1\n"));

    /// <summary>
    /// Writes the source packages to src/contrib and PACKAGES/PACKAGES.gz computed from their DESCRIPTION files (as
    /// tools::write_PACKAGES does), PACKAGES.gz dated as given (the server answers If-Modified-Since by the file's date).
    /// </summary>
    private static void CranRepository(string dir, DateTime modified, params byte[][] packages)
    {
        // Source packages go under src/contrib, the path R uses for source repositories.
        var contrib = Directory.CreateDirectory(Path.Combine(dir, "src", "contrib")).FullName;
        var index = new StringBuilder();
        foreach (var package in packages)
        {
            // The DESCRIPTION text is read from the archive and reused unchanged as the package's
            // PACKAGES stanza.
            var description = Encoding.UTF8.GetString(Packages.ReadTar(new GZipStream(new MemoryStream(package), CompressionMode.Decompress)).Single(e => e.Key.EndsWith("/DESCRIPTION")).Value);
            // Each non-empty line is split at its first colon-space into field and value; for
            // example, "Version: 1.2.3" gives Version mapped to 1.2.3. This works only because
            // CranSource writes no continuation lines and no repeated fields, which ToDictionary
            // would reject.
            var fields = description.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split(": ", 2)).ToDictionary(f => f[0], f => f[1]);
            // The archive name is Package_Version.tar.gz; for example, rempkg and 1.2.3 give
            // rempkg_1.2.3.tar.gz.
            File.WriteAllBytes(Path.Combine(contrib, $"{fields["Package"]}_{fields["Version"]}.tar.gz"), package);
            // Each stanza gets an MD5sum field over the archive bytes and then a blank line, which
            // separates entries in PACKAGES; the DESCRIPTION text already ends in a newline.
            index.Append(description).Append("MD5sum: ").Append(Convert.ToHexStringLower(MD5.HashData(package))).Append("\n\n");
        }
        var text = Encoding.UTF8.GetBytes(index.ToString());
        File.WriteAllBytes(Path.Combine(contrib, "PACKAGES"), text);
        // The plain and gzipped indexes hold the same text.
        File.WriteAllBytes(Path.Combine(contrib, "PACKAGES.gz"), Packages.Gzip(text));
        File.SetLastWriteTimeUtc(Path.Combine(contrib, "PACKAGES.gz"), modified);
    }

    /// <summary>
    /// Same checks as the Helm connector test, applied to CRAN. In addition, the connector must
    /// keep a local index file and pick up a package that is added to PACKAGES.gz later, once the
    /// index is updated.
    /// </summary>
    [Fact]
    public async Task Cran_ConnectorIndexListsSearchesDownloadsAndCaches()
    {
        var dir = NewDir("cran-remote-");
        var remote = CranSource("rempkg", "1.2.3");
        // PACKAGES.gz is dated ten minutes back, so the rewrite later in the test, dated now,
        // counts as newer.
        CranRepository(dir, DateTime.UtcNow.AddMinutes(-10), remote, CranSource("other", "0.1"));
        using var server = StandIn.StaticFiles(dir);
        // CondaMinCachePeriod (minutes) is also the CRAN index's refresh period
        using var feed = NewFeedWithConnector<CranFeed>("CRAN", server.Url, new ConnectorConfig { CondaMinCachePeriod = 0 }, cacheConnectors: true);
        // mypkg is added locally, giving one local name and two remote ones.
        await feed.AddPackageAsync(new MemoryStream(CranSource("mypkg", "0.1.2")));

        var all = await feed.SearchLatestPackagesAsync(null, 100, true);
        Assert.Empty(all.Errors);
        Assert.Equal(["mypkg", "other", "rempkg"], all.Results.Select(g => g[0].Name).Order());
        // remp is only a prefix of rempkg, so this checks partial matching, and it must not match
        // mypkg or other.
        Assert.Equal("rempkg", Assert.Single((await feed.SearchLatestPackagesAsync("remp", 10, true)).Results)[0].Name);

        var purl = CranFeed.GetPUrl("rempkg", "1.2.3");
        var package = await feed.GetPackageAsync(purl);
        Assert.Equal(FeedPackageState.Remote, package!.PackageState);
        // The summary comes from the DESCRIPTION Title field.
        Assert.Equal("Package rempkg", package.Summary);

        // the feed's PACKAGES lists the local package and the connector's
        var index = new MemoryStream();
        // The feed's PACKAGES text is written into the memory stream and read back as UTF-8.
        await feed.WritePackageIndexAsync(index);
        var packagesText = Encoding.UTF8.GetString(index.ToArray());
        Assert.Contains("Package: mypkg\n", packagesText);
        Assert.Contains("Package: rempkg\n", packagesText);

        Assert.Equal(remote, Download(await feed.DownloadPackageAsync(package, null)));
        Assert.Equal(FeedPackageState.Cached, (await feed.GetPackageAsync(purl, false))!.PackageState);

        // the connector's local index file is built from PACKAGES.gz and refreshed from it
        var connector = (CranConnector)feed.Connectors.Single();
        // The index file's path is derived from the connector id, and the file must exist after
        // the lookups above.
        Assert.True(File.Exists(CachedIndexFileMan.GetIndexFilePath(connector.ConnectorId)));
        // The repository is rewritten with newpkg added and PACKAGES.gz dated now; with the
        // refresh period set to 0, UpdateIndexAsync should fetch the new index.
        CranRepository(dir, DateTime.UtcNow, remote, CranSource("other", "0.1"), CranSource("newpkg", "2.0"));
        await ((ILocalIndexFileConnector)connector).UpdateIndexAsync();
        // newpkg can resolve only if the refreshed index was read in.
        Assert.NotNull(await feed.GetPackageAsync(CranFeed.GetPUrl("newpkg", "2.0")));
    }

    /// <summary>
    /// The same name and version listed under two repository paths must appear in each path's
    /// index, not be merged into one entry.
    /// </summary>
    [Fact]
    public async Task Cran_ConnectorIndexKeepsTheSameVersionUnderEachPath()
    {
        var dir = NewDir("cran-paths-");
        CranRepository(dir, DateTime.UtcNow.AddMinutes(-10), CranSource("rempkg", "1.2.3"));
        // a binary path lists the same name and version as src/contrib
        var bin = Directory.CreateDirectory(Path.Combine(dir, "bin", "windows", "contrib", "4.4")).FullName;
        // The binary path gets an exact copy of the source PACKAGES.gz, so both paths list rempkg
        // 1.2.3.
        File.Copy(Path.Combine(dir, "src", "contrib", "PACKAGES.gz"), Path.Combine(bin, "PACKAGES.gz"));
        using var server = StandIn.StaticFiles(dir);
        using var feed = NewFeedWithConnector<CranFeed>("CRAN", server.Url, new ConnectorConfig { CondaMinCachePeriod = 0 }, cacheConnectors: true);
        var connector = (CranConnector)feed.Connectors.Single();

        // GetPackageIndexAsync takes a path relative to the repository root, and each path must
        // yield exactly one rempkg entry.
        Assert.Equal("rempkg", Assert.Single(await ToListAsync(connector.GetPackageIndexAsync("src/contrib"))).Name);
        Assert.Equal("rempkg", Assert.Single(await ToListAsync(connector.GetPackageIndexAsync("bin/windows/contrib/4.4"))).Name);
    }

    // ---- Conda ----

    /// <summary>info/index.json and info/about.json of a .tar.bz2 or .conda package.</summary>
    private static (JsonObject Index, JsonObject About) CondaInfo(string fileName, byte[] package)
    {
        // A .tar.bz2 package is read as one bzip2-compressed tar; a .conda package is a zip whose
        // info- entry is a zstd-compressed tar holding the metadata.
        Dictionary<string, byte[]> info;
        if (fileName.EndsWith(".tar.bz2"))
        {
            // The false argument means only the first bzip2 stream is decoded, with no
            // concatenated streams read after it.
            info = Packages.ReadTar(new SharpCompress.Compressors.BZip2.BZip2Stream(new MemoryStream(package), SharpCompress.Compressors.CompressionMode.Decompress, false));
        }
        else
        {
            using var zip = new ZipArchive(new MemoryStream(package));
            // Single throws unless exactly one zip entry name starts with info-.
            using var zst = zip.Entries.Single(e => e.Name.StartsWith("info-")).Open();
            info = Packages.ReadTar(new ZstdSharp.DecompressionStream(zst));
        }
        // Both files must be in the archive; the dictionary indexer throws KeyNotFoundException
        // otherwise.
        return ((JsonObject)JsonNode.Parse(info["info/index.json"])!, (JsonObject)JsonNode.Parse(info["info/about.json"])!);
    }

    /// <summary>
    /// Writes the packages to their subdirs, each subdir's repodata.json and the channel's channeldata.json computed from
    /// the packages' info (as conda-index lays a channel out), the index files dated as given.
    /// </summary>
    internal static void CondaChannel(string dir, DateTime modified, params (string Name, string Version, string Build, string Type, byte[] Data)[] packages)
    {
        // channel becomes channeldata's packages map: one entry per package name, holding the
        // highest version seen across all subdirs.
        var channel = new JsonObject();
        // Subdirs come from each package's own index.json, not from the tuple, so a package lands
        // where its metadata says; Distinct gives one repodata.json per subdir.
        foreach (var subdir in packages.Select(p => CondaInfo(p.Type, p.Data).Index["subdir"]!.GetValue<string>()).Distinct())
        {
            // repodata keeps .tar.bz2 files under packages and .conda files under packages.conda,
            // both keyed by file name.
            var repodata = new JsonObject { ["info"] = new JsonObject { ["subdir"] = subdir }, ["packages"] = new JsonObject(), ["packages.conda"] = new JsonObject(), ["repodata_version"] = 1 };
            foreach (var (name, version, build, type, data) in packages)
            {
                // Every package is decoded again for each subdir, and those belonging to another
                // subdir are skipped.
                var (index, about) = CondaInfo(type, data);
                if (index["subdir"]!.GetValue<string>() != subdir)
                    continue;
                // For example, mycpkg, 1.0.2, py_1 and .conda give mycpkg-1.0.2-py_1.conda.
                var file = $"{name}-{version}-{build}{type}";
                Directory.CreateDirectory(Path.Combine(dir, subdir));
                File.WriteAllBytes(Path.Combine(dir, subdir, file), data);
                // The entry is a clone of index.json with md5, sha256 and size added; cloning
                // leaves the parsed index free to feed the channel entry below.
                var entry = (JsonObject)index.DeepClone();
                entry["md5"] = Convert.ToHexStringLower(MD5.HashData(data));
                entry["sha256"] = Convert.ToHexStringLower(SHA256.HashData(data));
                entry["size"] = data.Length;
                ((JsonObject)repodata[type == ".conda" ? "packages.conda" : "packages"]!)[file] = entry;

                var latest = channel[name] as JsonObject;
                // Versions are compared with the Pypi version parser. A strictly higher version
                // replaces the whole channel entry, including its subdirs list, which then names
                // only that version's subdir; an equal or lower one leaves the entry as it is.
                if (latest == null || Privobex.AlreFen.Feeds.Pypi.PypiVersion.Parse(latest["version"]!.GetValue<string>()).CompareTo(Privobex.AlreFen.Feeds.Pypi.PypiVersion.Parse(version)) < 0)
                    channel[name] = new JsonObject { ["version"] = version, ["license"] = index["license"]?.DeepClone(), ["summary"] = about["summary"]?.DeepClone(), ["timestamp"] = index["timestamp"]?.DeepClone(), ["subdirs"] = new JsonArray(subdir) };
            }
            // Each repodata.json is dated after it is written, so the given date is what the
            // server reports for it.
            File.WriteAllText(Path.Combine(dir, subdir, "repodata.json"), repodata.ToJsonString());
            File.SetLastWriteTimeUtc(Path.Combine(dir, subdir, "repodata.json"), modified);
        }
        // The channel-wide subdirs list is recomputed over all packages, separately from the
        // per-name lists.
        var subdirs = new JsonArray(packages.Select(p => (JsonNode)CondaInfo(p.Type, p.Data).Index["subdir"]!.GetValue<string>()).Distinct().ToArray());
        File.WriteAllText(Path.Combine(dir, "channeldata.json"), new JsonObject { ["channeldata_version"] = 1, ["packages"] = channel, ["subdirs"] = subdirs }.ToJsonString());
        File.SetLastWriteTimeUtc(Path.Combine(dir, "channeldata.json"), modified);
    }

    /// <summary>
    /// Two remote versions of mycpkg, one in each archive format and with different build strings,
    /// so the feed has to sort them into packages and packages.conda.
    /// </summary>
    private static readonly (string, string, string, string, byte[])[] CondaRemote =
    [
        ("mycpkg", "1.0.1", "py_0", ".tar.bz2", Packages.CondaTarBz2("1.0.1", "py_0")),
        ("mycpkg", "1.0.2", "py_1", ".conda", Packages.CondaV2("1.0.2", "py_1")),
    ];

    [Fact]
    public async Task Conda_ConnectorIndexListsSearchesDownloadsAndCaches()
    {
        var dir = NewDir("conda-remote-");
        CondaChannel(dir, DateTime.UtcNow.AddMinutes(-10), CondaRemote);
        using var server = StandIn.StaticFiles(dir);
        using var feed = NewFeedWithConnector<CondaFeed>("Conda", server.Url, new ConnectorConfig { CondaMinCachePeriod = 0 }, cacheConnectors: true);
        // A local 0.9 of the same name, so local and remote versions of one package must be
        // merged.
        await feed.AddPackageAsync(new MemoryStream(Packages.CondaTarBz2("0.9", "py_0")));

        var versions = await ToListAsync(feed.GetPackagesAsync(new PackageNameId(FeedType.Conda, "mycpkg")));
        // The tuples are sorted by version and then by state before comparing.
        Assert.Equal([("0.9", FeedPackageState.Local), ("1.0.1", FeedPackageState.Remote), ("1.0.2", FeedPackageState.Remote)], versions.Select(p => (p.PUrl.Version, p.PackageState)).Order());
        var found = await feed.SearchLatestPackagesAsync("cpk", 10, true);
        Assert.Empty(found.Errors);
        // The single result group for mycpkg must include a remote package.
        Assert.Contains(Assert.Single(found.Results), p => p.PackageState == FeedPackageState.Remote);

        var remote = versions.Single(p => p.PUrl.Version == "1.0.2");
        var package = await feed.GetPackageAsync(remote.PUrl);
        // License, build string and archive format of the remote 1.0.2 must come through from the
        // connector's index.
        Assert.Equal(("MIT", "py_1", CondaArchiveFormat.Conda), (package!.Manifest.License, package.Manifest.Build, package.Manifest.Format));

        // the feed's repodata.json and channeldata merge the connector's packages
        var repodata = new MemoryStream();
        // The noarch repodata must merge the local 0.9 with both remote files, each under the key
        // for its format.
        await feed.WriteRepoDataAsync("noarch", repodata, default);
        var json = JsonNode.Parse(repodata.ToArray())!;
        Assert.Equal(["mycpkg-0.9-py_0.tar.bz2", "mycpkg-1.0.1-py_0.tar.bz2"], ((JsonObject)json["packages"]!).Select(p => p.Key).Order());
        Assert.Equal("mycpkg-1.0.2-py_1.conda", Assert.Single((JsonObject)json["packages.conda"]!).Key);
        // channeldata holds one entry per name and reports the highest of 0.9, 1.0.1 and 1.0.2.
        Assert.Equal("1.0.2", Assert.Single(await feed.GetChannelDataAsync(default)).Version);

        // Item5 is the raw bytes of the .conda package.
        Assert.Equal(CondaRemote[1].Item5, Download(await feed.DownloadPackageAsync(package, null)));
        Assert.Equal(FeedPackageState.Cached, (await feed.GetPackageAsync(remote.PUrl, false))!.PackageState);

        // the connector's local index file is built from channeldata/repodata and refreshed from them
        var connector = (CondaConnector)feed.Connectors.Single();
        Assert.True(File.Exists(CachedIndexFileMan.GetIndexFilePath(connector.ConnectorId)));
        // The channel is rewritten with 2.0 added and its index files dated now; after
        // UpdateIndexAsync, channeldata must report 2.0.
        CondaChannel(dir, DateTime.UtcNow, [.. CondaRemote, ("mycpkg", "2.0", "py_0", ".tar.bz2", Packages.CondaTarBz2("2.0", "py_0"))]);
        await ((ILocalIndexFileConnector)connector).UpdateIndexAsync();
        Assert.Equal("2.0", Assert.Single(await feed.GetChannelDataAsync(default)).Version);
    }

    [Fact]
    public async Task Conda_DownloadExecutionImportsTheChannelPackages()
    {
        var dir = NewDir("conda-download-");
        CondaChannel(dir, DateTime.UtcNow, CondaRemote);
        using var server = StandIn.StaticFiles(dir);
        using var feed = NewFeed<CondaFeed>("Conda");

        // No name filter is given, so the whole channel is imported.
        var (row, log) = await RunFeedDownloadAsync(new CondaFeedDownloadExecution { FeedId = feed.FeedId }, FeedType.Conda, server.Url);
        Assert.True(row.ExecutionStatus_Code == "S", string.Join("\n", log));
        var stored = await ToListAsync(feed.GetPackagesAsync(new PackageNameId(FeedType.Conda, "mycpkg"), null, false));
        // Each stored package must keep the archive format it was downloaded in.
        Assert.Equal([("1.0.1", CondaArchiveFormat.TarBz2), ("1.0.2", CondaArchiveFormat.Conda)], stored.Select(p => (p.PUrl.Version, p.Manifest.Format)).Order());
    }

    // ---- Conan ----

    private const string RRev = "0a1b2c3d4e5f60718293a4b5c6d7e8f9", OldRRev = "ffeeddccbbaa99887766554433221100", Pid = "4a5b6c7d8e9f00112233445566778899aabbccdd", PRev = "9f8e7d6c5b4a39281706f5e4d3c2b1a0";

    /// <summary>Lays out a recipe revision (and optionally one package revision of it) as a Conan server stores them, dated as given.</summary>
    private static void ConanRevision(string root, ConanPackageId id, string rrev, DateTime time, (string File, byte[] Data)[] recipeFiles, (string File, byte[] Data)[]? packageFiles = null)
    {
        // The server layout is user/channel/name/version/rrev, with _ used where user or channel
        // is null; package files go under rrev/Pid/PRev.
        var recipe = Path.Combine(root, id.User ?? "_", id.Channel ?? "_", id.Name, id.Version, rrev);
        Directory.CreateDirectory(recipe);
        foreach (var (file, data) in recipeFiles)
            File.WriteAllBytes(Path.Combine(recipe, file), data);
        if (packageFiles != null)
        {
            // Every package revision here uses the same fixed package id and package revision.
            var package = Directory.CreateDirectory(Path.Combine(recipe, Pid, PRev)).FullName;
            foreach (var (file, data) in packageFiles)
                File.WriteAllBytes(Path.Combine(package, file), data);
            // Directory dates are set after the files are written, because writing files into a
            // directory moves its write time again.
            Directory.SetLastWriteTimeUtc(package, time);
        }
        // Set last, after the package folder is created inside the recipe folder, for the same
        // reason.
        Directory.SetLastWriteTimeUtc(recipe, time);
    }

    /// <summary>
    /// A minimal conanfile.py; its license attribute is what the license lookup below reads.
    /// </summary>
    private static byte[] ConanFile(string name, string license) => Encoding.UTF8.GetBytes($"from conan import ConanFile\n\nclass C(ConanFile):\n    name = \"{name}\"\n    license = \"{license}\"\n    description = \"The {name} library\"\n");

    /// <summary>
    /// One Conan connector must serve recipe search, revisions newest first, file lists, package
    /// search and the recipe license. A remote binary must turn Cached once downloaded and still be
    /// served after the server is gone, and a connector at an unreachable address must throw.
    /// </summary>
    [Fact]
    public async Task Conan_ConnectorRevisionsFilesSearchAndCachedDownload()
    {
        var root = NewDir("conan-remote-");
        var id = new ConanPackageId("zlib", "1.3.1", "acme", "stable");
        var binary = Packages.TarGz(("lib/libz.a", "!<arch>\n"));
        // The two recipe revisions are dated two days and one day back, so RRev is the newer one
        // and must be listed first and reported as latest.
        ConanRevision(root, id, OldRRev, DateTime.UtcNow.AddDays(-2), [("conanfile.py", ConanFile("zlib", "MIT"))]);
        ConanRevision(root, id, RRev, DateTime.UtcNow.AddDays(-1), [("conanfile.py", ConanFile("zlib", "Zlib")), ("conanmanifest.txt", "1\n"u8.ToArray())],
            [("conaninfo.txt", "[settings]\n    arch=x86_64\n    os=Linux\n[options]\n    shared=False\n"u8.ToArray()), ("conan_package.tgz", binary)]);
        // The package URL names the recipe revision, package id, package revision and the file
        // conan_package.tgz.
        var purl = ConanFeed.CreatePUrl(id, RRev, Pid, PRev, "conan_package.tgz");
        // Kept so the same feed can be reopened after the server block below has ended.
        int feedId;
        using (var server = StandIn.Registry("conan_server.py", root))
        {
            using var feed = NewFeedWithConnector<ConanFeed>("Conan", server.Url, cacheConnectors: true);
            feedId = feed.FeedId;
            var local = new ConanPackageId("fmt", "10.2.1");
            // A local recipe with only a conanfile.py, added with a PUrl built from its id,
            // revision and file name.
            await feed.AddPackageAsync(new MemoryStream(ConanFile("fmt", "MIT")), InstallPackageOptions.Default, new PackageInstallContext { PUrl = ConanFeed.CreatePUrl(local, RRev, "conanfile.py") });

            // An empty query lists every recipe, with the local fmt before the remote zlib in
            // exactly this order.
            Assert.Equal([local, id], await ToListAsync(feed.SearchRecipesAsync("", default)));
            Assert.Equal([id], await ToListAsync(feed.SearchRecipesAsync("zlib", default)));
            Assert.Equal([RRev, OldRRev], (await ToListAsync(feed.ListRecipeRevisionsAsync(id, default))).Select(r => r.Revision));
            Assert.Equal(RRev, (await feed.GetLatestRecipeRevisionAsync(id, default)).Revision);
            Assert.Equal(["conanfile.py", "conanmanifest.txt"], (await ToListAsync(feed.ListRecipeFilesAsync(id, RRev, default))).Order());
            Assert.Equal(PRev, Assert.Single(await ToListAsync(feed.ListPackageRevisionsAsync(id, RRev, Pid, default))).Revision);
            Assert.Equal(["conan_package.tgz", "conaninfo.txt"], (await ToListAsync(feed.ListPackageFilesAsync(id, RRev, Pid, PRev, default))).Order());
            // One entry per package id, with its conaninfo settings as JSON; os comes from
            // conaninfo.txt.
            var packageInfo = Assert.Single(await ToListAsync(feed.GetRecipeSearchAsync(id, RRev, default)));
            Assert.Equal((Pid, "Linux"), (packageInfo.Key, packageInfo.Value.GetProperty("settings").GetProperty("os").GetString()));
            var connector = (ConanConnector)feed.Connectors.Single();
            Assert.Equal(["Zlib"], Assert.IsType<Privobex.AlreFen.Licenses.PackageLicenseDeclaration.Spdx>(await connector.GetPackageLicenseAsync(id)).SpdxCodes);

            var package = await feed.GetPackageAsync(purl);
            // The reported size is the length of conan_package.tgz.
            Assert.Equal((FeedPackageState.Remote, binary.Length), (package!.PackageState, package.Size));
            Assert.Equal(binary, Download(await feed.DownloadPackageAsync(package, null)));
            Assert.Equal(FeedPackageState.Cached, (await feed.GetPackageAsync(purl, false))!.PackageState);
        }

        // the second download is served from the feed: the stand-in is gone
        using (var cached = (ConanFeed)Feed.GetFeed(feedId)!)
            Assert.Equal(binary, Download(await cached.DownloadPackageAsync((await cached.GetPackageAsync(purl))!, null)));

        // Listing revisions through a connector at an unreachable address must throw WebException
        // or a subclass of it, not return an empty list.
        using var broken = NewFeedWithConnector<ConanFeed>("Conan", Unreachable);
        await Assert.ThrowsAnyAsync<System.Net.WebException>(() => ToListAsync(broken.ListRecipeRevisionsAsync(id, default)));
    }

    [Fact]
    public async Task Conan_DropPathImportKeepsFilesUnlessDeleteIsAsked()
    {
        var drop = NewDir("conan-drop-");
        var id = new ConanPackageId("zlib", "1.3.1", "acme", "stable");
        // Only a recipe revision is laid out, with no package files.
        ConanRevision(drop, id, RRev, DateTime.UtcNow, [("conanfile.py", ConanFile("zlib", "Zlib"))]);
        var recipe = Path.Combine(drop, "acme", "stable", "zlib", "1.3.1", RRev, "conanfile.py");
        using var feed = NewFeed<ConanFeed>("Conan");

        // The first import passes false for both flags, and the recipe file must still be in the
        // drop folder afterwards.
        await ((ISpecializedDropPathFeed)feed).ImportItemsAsync(drop, false, false, default);
        Assert.True(File.Exists(recipe));
        Assert.Equal(["conanfile.py"], await ToListAsync(feed.ListRecipeFilesAsync(id, RRev, default)));

        // The second import passes true for both flags, and the file must then be gone.
        await ((ISpecializedDropPathFeed)feed).ImportItemsAsync(drop, true, true, default);
        Assert.False(File.Exists(recipe));
    }
}
