using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using Privobex;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using Privobex.Data;
using Privobex.AlreFen.Executions;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Extensions.PackageContainerScanners;
using Privobex.AlreFen.Licenses;
using Privobex.AlreFen.Licensing;
using Privobex.AlreFen.Messaging;
using Privobex.Serialization;
using Privobex.ServiceMessaging;
using Xunit;

namespace AlreFen.Tests;

/// <summary>
/// The parts that talk to servers outside the product: the OSV vulnerability download, licence activation and key
/// request, the Otter package/container scanner, the licence catalogue import and remote metadata. Each runs against a stand-in on
/// 127.0.0.1; where the code fixes the host (OSV, the licence catalogue), the product's proxy setting names the stand-in.
/// </summary>
[Collection("AlreFenCore")]
public class OutsideServicesTests
{
    /// <summary>
    /// The ecosystem archives are written under this host's folder, and the proxy is started with
    /// this name as its argument.
    /// </summary>
    private const string OsvHost = "osv-vulnerabilities.storage.googleapis.com";
    /// <summary>
    /// The catalogue file is written under this host's folder for the proxy to serve.
    /// </summary>
    private const string CatalogueHost = "cdn.example";

    [Fact]
    public async Task VulnerabilityDownloader_ThroughTheProxySetting_StoresEachEcosystemsArchive_AndThePackageAnalyzerMatchesTheFeedsPackages()
    {
        TestDatabase.InitCore();
        var advisory = Unique("OSV-");
        var name = Unique("osv-test-");
        var feed = NewFeed<Privobex.AlreFen.Feeds.NuGet.NuGetFeed>("NuGet", new Privobex.AlreFen.Feeds.NuGet.NuGetFeedConfig { VulnerabilitiesEnabled = true });
        // 1.1.0 falls inside each advisory's range (introduced 0, fixed 1.2.0), and 1.2.0 is the
        // fixed version. So the first version is matched and the second is not.
        var vulnerable = await feed.AddPackageAsync(FeedTypesNuGetNpmPypiMavenRubyGemsTests.Nupkg(name, "1.1.0"));
        var fixedOne = await feed.AddPackageAsync(FeedTypesNuGetNpmPypiMavenRubyGemsTests.Nupkg(name, "1.2.0"));

        // The archive of each ecosystem that the task asks OSV's storage for, made from an advisory written here: versions before
        // 1.2.0 of one package (Maven's as group:artifact).
        (string Ecosystem, string OsvName, PackageNameId Name)[] packages = [("Maven", "org.example.osv:" + name, new("maven", name, "org.example.osv")),
            ("npm", name, new("npm", name)), ("NuGet", name, new("nuget", name)), ("PyPI", name, new("pypi", name)), ("RubyGems", name, new("gem", name))];
        // Starting the proxy also points the product's proxy setting at it until the proxy is
        // disposed.
        using var proxy = new FixedHostProxy(OsvHost);
        // Each archive holds one advisory numbered by its index i and a README that is not an
        // advisory. Index 2 is NuGet, so the NuGet feed's advisory is "{advisory}-2".
        for (int i = 0; i < packages.Length; i++)
            proxy.Write(OsvHost, packages[i].Ecosystem + "/all.zip", Zip(
                ($"{advisory}-{i}.json", $$"""
                    {"schema_version": "1.6.0", "id": "{{advisory}}-{{i}}", "modified": "2026-03-01T10:00:00Z", "published": "2026-02-01T10:00:00Z",
                     "summary": "Remote code execution in {{packages[i].OsvName}}", "details": "Versions before 1.2.0 run what they are sent.",
                     "severity": [{"type": "CVSS_V3", "score": "CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:U/C:H/I:H/A:H"}],
                     "affected": [{"package": {"ecosystem": "{{packages[i].Ecosystem}}", "name": "{{packages[i].OsvName}}"},
                                   "ranges": [{"type": "ECOSYSTEM", "events": [{"introduced": "0"}, {"fixed": "1.2.0"}]}]}]}
                    """),
                ("README.txt", "not an advisory")));

        // The task from its ScheduledTasks row, run by the program with the proxy setting; then, assessed as the web layer assesses
        // an advisory (an unassessed one counts as compliant by default), the PackageAnalyzer task matches the feed's packages.
        var output = new List<string>();
        // The program runs with "run" through the proxy and trusts its certificate. Its stdout and
        // stderr collect in output for failure messages.
        using var program = proxy.Start(TestDatabase.ProgramPath, output, "run");
        try
        {
            // The assertion message joins the execution's log with the program's output, so a
            // failed download shows both.
            var download = await WaitForCompletionAsync(ExecutionTests.QueueScheduledTask("VulnerabilityDownloader"));
            Assert.True(download.ExecutionStatus_Code == "S", string.Join("\n", GetLog(download.Execution_Id).Select(l => l.Text).Concat(output)));
            for (int i = 0; i < packages.Length; i++)
            {
                // Each ecosystem has exactly one advisory for 1.1.0, carrying the id and summary
                // written above, and none for 1.2.0.
                var found = Assert.Single(Privobex.AlreFen.Vulnerabilities.VulnerabilityMan.GetVulnerabilitiesForPackageVersion(new(packages[i].Name, "1.1.0")));
                Assert.Equal($"{advisory}-{i}", found.PgvdId);
                Assert.Equal("Remote code execution in " + packages[i].OsvName, found.VulnerabilityInfo.Summary_Text);
                Assert.Empty(Privobex.AlreFen.Vulnerabilities.VulnerabilityMan.GetVulnerabilitiesForPackageVersion(new(packages[i].Name, "1.2.0")));
            }

            var assessmentType = Unique("Must fix ");
            // A new assessment type is created, then found again by name to get the id used to
            // assess the NuGet 1.1.0 advisory.
            DB.AssessmentTypes_CreateOrUpdateAssessmentType(assessmentType, true, null, "E", null, null);
            DB.PgvdVulnerabilities_CreateAssessment(Privobex.AlreFen.Vulnerabilities.VulnerabilityMan.GetVulnerabilitiesForPackageVersion(vulnerable).Single().VulnerabilityInfo.Pgvd_Id,
                DB.AssessmentTypes_GetAssessmentTypes().Single(a => a.AssessmentType_Name == assessmentType).AssessmentType_Id, DateTime.UtcNow, null, "Admin");
            var analyzer = await WaitForCompletionAsync(ExecutionTests.QueueScheduledTask("PackageAnalyzer"));
            // No log line mentioning this package may be at level 30 or above.
            Assert.DoesNotContain(GetLog(analyzer.Execution_Id), l => l.Text.Contains(name) && l.Level >= 30);
        }
        finally
        {
            // Kill(true) ends the program's whole process tree and WaitForExit waits for that,
            // whether or not the asserts passed.
            program.Kill(true);
            program.WaitForExit();
        }
        // These checks run after the program has stopped. The assessed advisory gives 1.1.0 the
        // result "N" with "{advisory}-2" in its detail; 1.2.0, which matches no advisory, gets
        // "C".
        var analysis = DB.FeedPackageVersions_GetAnalysis(feed.FeedId, (await vulnerable.EnsureDatabaseIdAsync()).Id);
        Assert.Equal("N", analysis.Result_Code);
        Assert.Contains(advisory + "-2", analysis.Detail_Text);
        Assert.Equal("C", DB.FeedPackageVersions_GetAnalysis(feed.FeedId, (await fixedOne.EnsureDatabaseIdAsync()).Id).Result_Code);
    }

    [Fact]
    public async Task LicenceActivationAndKeyRequest_RefusedByTheService_LeaveTheFreeEdition()
    {
        TestDatabase.InitCore();
        // The licensing script is started and both service URLs point at two of its paths. The
        // finally block resets the URLs to null.
        using var server = StandIn.Registry("licensing_server.py");
        AlreFenConfig.ServiceUrls.LicenseActivation = server.Url + "services/v1/activate";
        AlreFenConfig.ServiceUrls.LicenseRequest = server.Url + "services/v1/request-keys";
        try
        {
            // Both calls surface the service's 403 as an HttpRequestException. Its message carries
            // the refusal text, including the email and edition for the key request.
            var activation = await Assert.ThrowsAsync<HttpRequestException>(LicensingInformation.AutoActivateAsync);
            Assert.Contains("403 (Activation refused", activation.Message);
            var request = await Assert.ThrowsAsync<HttpRequestException>(() => LicensingInformation.RequestTrialKeyAsync("dev@example.test", "A Developer", Privobex.Licensing.AlreFenLicenseType.Trial));
            Assert.Contains("403 (Key request refused for dev@example.test (Trial edition))", request.Message);

            // The web layer then tells the service to re-read the licence (RefreshLicense), and nothing has changed.
            using var service = ServiceMessenger.CreateInternalServer();
            // The receiving server gets ExecutionDispatcher's handlers plus one that completes
            // handled when RefreshLicenseMessage arrives. The wait below therefore ends only once
            // the message has been delivered.
            ExecutionDispatcher.RegisterHandlers(service);
            var handled = new TaskCompletionSource();
            service.AddHandler<RefreshLicenseMessage>(_ => handled.TrySetResult());
            service.Start();
            // A second internal server sends the message. WaitAsync throws TimeoutException if the
            // message is not handled within 30 seconds.
            using var web = ServiceMessenger.CreateInternalServer();
            web.SendMessage(new RefreshLicenseMessage());
            await handled.Task.WaitAsync(TimeSpan.FromSeconds(30));

            // After the refusals and the refresh, no activation code is stored and the current
            // licence is invalid. That counts as the free edition and not as a trial.
            Assert.Null(AlreFenConfig.Licensing.ActivationCode);
            Assert.False(LicensingInformation.Current!.IsValid);
            Assert.True(LicensingInformation.IsFreeEditionOrInvalid);
            Assert.False(LicensingInformation.IsTrialEdition);
        }
        finally
        {
            AlreFenConfig.ServiceUrls.LicenseActivation = null;
            AlreFenConfig.ServiceUrls.LicenseRequest = null;
        }
    }

    [Fact]
    public async Task OtterScanner_ReadsUsageFromOtter_AndTheResultsAreRecorded()
    {
        TestDatabase.InitCore();
        // A temp folder holds the API key and one JSON file per server. The server names in the
        // results below, web01 and db01, match the file names.
        var dir = Directory.CreateTempSubdirectory("alrefen-otter-").FullName;
        File.WriteAllText(Path.Combine(dir, "api-key"), "otter-key-1");
        // web01 lists three packages and a running container. db01 lists two packages and an
        // unhealthy container with no created time.
        File.WriteAllText(Path.Combine(dir, "web01.json"), """
            {"packages": [{"type": "NuGet", "name": "Newtonsoft.Json", "version": "13.0.3"}, {"type": "UPack", "name": "tools/deployer", "version": "2.1.0"}, {"type": "Chocolatey", "name": "git", "version": "2.40.0"}],
             "containers": [{"name": "web", "imageId": "sha256:aaa", "state": "running", "created": "2026-01-02T03:04:05Z"}]}
            """);
        File.WriteAllText(Path.Combine(dir, "db01.json"), """
            {"packages": [{"type": "DSC Module", "name": "xWebAdministration", "version": "3.2.0"}, {"type": "Windows Update", "name": "KB5034441", "version": "1"}],
             "containers": [{"name": "postgres", "imageId": "sha256:bbb", "state": "unhealthy"}]}
            """);
        using var otter = StandIn.Registry("otter_server.py", dir);

        // The scanner is stored as its persisted configuration; the program's scan runner reads it back and records what it found.
        var scannerId = DB.PackageContainerScanners_CreateOrUpdateScanner(Persistence.SerializeToPersistedObjectXml(new OtterScanner { OtterBaseUrl = otter.Url, ApiKey = new NetworkCredential("", "otter-key-1").SecurePassword })).Value;
        var wrongId = DB.PackageContainerScanners_CreateOrUpdateScanner(Persistence.SerializeToPersistedObjectXml(new OtterScanner { OtterBaseUrl = otter.Url, ApiKey = new NetworkCredential("", "wrong").SecurePassword })).Value;
        // The scan runner reads the stored scanners back and records each one's last status and
        // error.
        await PackageContainerScanRunner.ScanAllAsync(CancellationToken.None);
        var rows = DB.PackageContainerScanners_GetScanners();
        Assert.Equal("S", rows.Single(s => s.PackageContainerScanner_Id == scannerId).LastScan_Status);
        // The wrong key ends in status "E", with the server's 403 reason as the error text.
        Assert.Equal(("E", "Otter replied with 403 Forbidden: The API key is not valid for the Package/Container Usage API."),
            rows.Where(s => s.PackageContainerScanner_Id == wrongId).Select(s => (s.LastScan_Status, s.LastScan_Error_Text)).Single());
        DB.PackageContainerScanners_DeleteScanner(wrongId);

        // Chocolatey and PowerShell (Otter's "DSC Module") packages are NuGet packages; an unknown type ("Windows Update") is left out.
        Assert.Equal(["db01 nuget xWebAdministration 3.2.0", "web01 nuget git 2.40.0", "web01 nuget Newtonsoft.Json 13.0.3", "web01 upack tools/deployer 2.1.0"],
            DB.PackageUsage_GetUsage(null, null, null, null).Where(u => u.PackageContainerScanner_Id == scannerId).Select(u => $"{u.Server_Name} {u.PackageType_Name} {(u.PackageGroup_Name == null ? "" : u.PackageGroup_Name + "/")}{u.Package_Name} {u.Package_Version}").Order());
        // Filtering by type nuget, name and version finds that package only on web01.
        Assert.Equal("web01", Assert.Single(DB.PackageUsage_GetUsage(null, "nuget", null, "Newtonsoft.Json", "13.0.3")).Server_Name);
        // Container states "running" and "unhealthy" become the codes Running and Unhealthy. This
        // list is compared without sorting.
        Assert.Equal(["db01 postgres Unhealthy", "web01 web Running"], DB.ContainerUsage_GetUsage(null, null).Where(c => c.PackageContainerScanner_Id == scannerId)
            .Select(c => $"{c.Server_Name} {c.Container_Name} {c.ContainerStatus_Code}"));

        DB.PackageContainerScanners_DeleteScanner(scannerId); // no program of a later test scans a stopped stand-in

        // Without a base URL the scanner says so.
        var noUrl = await Assert.ThrowsAsync<InvalidOperationException>(() => new OtterScanner { ApiKey = new NetworkCredential("", "otter-key-1").SecurePassword }.ScanAsync(CancellationToken.None));
        Assert.Equal("Otter base URL has not been configured.", noUrl.Message);
    }

    [Fact]
    public async Task LicenceCatalogueImport_ThroughTheProxySetting_ReadsTheCatalogueFromItsHost()
    {
        TestDatabase.InitCore();
        var code = Unique("TESTLIC-");
        // The catalogue is a Brotli-compressed JSON array with one licence: an id, one alternative
        // id, a name, one URL and its text.
        var file = new MemoryStream();
        // leaveOpen keeps file usable after the BrotliStream is disposed. That disposal, at the
        // end of the using statement, flushes the compressed data before ToArray reads it.
        using (var brotli = new BrotliStream(file, CompressionLevel.Optimal, true))
            JsonSerializer.Serialize(brotli, new[] { new { id = code, altIds = new[] { code + "-alt" }, name = "Test Licence " + code, urls = new[] { "https://licences.example/" + code + "/" }, text = "Permission is granted, " + code + "." } });
        using var proxy = new FixedHostProxy(CatalogueHost);
        proxy.Write(CatalogueHost, "pgdb/pgld.ah", file.ToArray());

        // Only the web layer starts the import: a child process (ChildProcess.Main) calls it as the web layer would.
        var output = new List<string>();
        // The test assembly runs as a program, with ChildProcess.Main handling the import
        // argument. Output collects for the failure message.
        using (var child = proxy.Start(typeof(OutsideServicesTests).Assembly.Location, output, ChildProcess.ImportLicenceCatalogue))
        {
            // WaitAsync throws TimeoutException after two minutes. Exit code 0 means Main returned
            // after the import completed.
            await child.WaitForExitAsync().WaitAsync(TimeSpan.FromMinutes(2));
            Assert.True(child.ExitCode == 0, string.Join("\n", output));
        }

        // The import ran in another process, so this process's cached licence data is invalidated
        // before the lookup.
        LicenseMan.InvalidateCache();
        Assert.True(LicenseMan.TryGetLicenseDefinition(code, out var licence));
        Assert.Equal("Test Licence " + code, licence.Title);
        // The URL is compared in its trimmed form.
        Assert.Contains(LicenseMan.TrimLicenseUrl("https://licences.example/" + code + "/"), licence.LicenseUrls);
        // The one file hash is the hash of the text's UTF-8 bytes as CalculateLicenseFileHash
        // computes it, wrapped in HexString.
        Assert.Equal(new HexString(LicenseMan.CalculateLicenseFileHash(new MemoryStream(Encoding.UTF8.GetBytes("Permission is granted, " + code + ".")))), Assert.Single(licence.FileHashes));
    }

    // ---- Remote metadata ----

    /// <summary>
    /// Pulls a version through the feed's connector, as a client's download does, so that it is cached with the connector's URL as
    /// its origin; returns the package's purl.
    /// </summary>
    private static async Task<PackageVersionId> PullAsync(Feed feed, PackageNameId name, string version)
    {
        // dynamic lets one helper call members that each feed type declares for itself, bound at
        // run time. A missing member fails with a RuntimeBinderException.
        dynamic f = feed;
        // Lists the versions through the connector and picks the one in Remote state with this
        // version. SingleOrDefault throws if two match.
        var remote = (await ToListAsync((IAsyncEnumerable<IStandardCanonicalPackageMetadata>)f.GetPackagesAsync(name, null, true, CancellationToken.None)))
            .SingleOrDefault(p => p.PUrl.Version == version && p.PackageState == FeedPackageState.Remote);
        Assert.True(remote != null, $"{name} {version} not found through the connector of feed {feed.FeedName}");
        // GetPackageAsync and then DownloadPackageAsync fetch the package as a client's download
        // does. The stream is checked for null and disposed when the method returns.
        var package = await f.GetPackageAsync(remote.PUrl, true, CancellationToken.None);
        using Stream stream = await f.DownloadPackageAsync(package, null, OpenPackageOptions.Default, null, CancellationToken.None);
        Assert.NotNull(stream);
        // Returns the connector's purl, which the caller uses in place of the one it built.
        return remote.PUrl;
    }

    /// <summary>
    /// A NuGet V3 source laid out from the packages as a static tree: service index, registration index with inlined leaves
    /// (id, version, listed, licence expression and deprecation read from each .nuspec and the given state), flat container.
    /// </summary>
    private static void NuGetSource(string dir, string url, params (MemoryStream Nupkg, bool Listed, string? Deprecation)[] packages)
    {
        // The service index names three resources under url. Registration and flat container files
        // are written to the folders with those names below.
        File.WriteAllText(Path.Combine(dir, "index.json"), JsonSerializer.Serialize(new Dictionary<string, object>
        {
            ["version"] = "3.0.0",
            ["resources"] = new[]
            {
                new Dictionary<string, string> { ["@id"] = url + "query", ["@type"] = "SearchQueryService" },
                new Dictionary<string, string> { ["@id"] = url + "registration/", ["@type"] = "RegistrationsBaseUrl/3.6.0" },
                new Dictionary<string, string> { ["@id"] = url + "flatcontainer/", ["@type"] = "PackageBaseAddress/3.0.0" },
            }
        }));
        // Each package's .nuspec is read for id, version and license. Get uses Single, so every
        // .nuspec needs exactly one metadata element holding one license element.
        foreach (var group in packages.Select(p =>
        {
            // The archive leaves the MemoryStream open so it can be copied into the flat container
            // afterwards; ToArray copies every byte whatever the position.
            using var zip = new ZipArchive(p.Nupkg, ZipArchiveMode.Read, true);
            using var nuspec = zip.Entries.Single(e => e.FullName.EndsWith(".nuspec")).Open();
            var m = System.Xml.Linq.XDocument.Load(nuspec).Root!.Elements().Single(e => e.Name.LocalName == "metadata");
            string Get(string name) => m.Elements().Single(e => e.Name.LocalName == name).Value;
            return (Id: Get("id"), Version: Get("version"), License: Get("license"), p.Nupkg, p.Listed, p.Deprecation);
        }).GroupBy(p => p.Id.ToLowerInvariant()))
        {
            // The lower-cased id names the folders and files in both the flat container and the
            // registration.
            var lower = group.Key;
            var leaves = group.Select(p =>
            {
                Directory.CreateDirectory(Path.Combine(dir, "flatcontainer", lower, p.Version));
                File.WriteAllBytes(Path.Combine(dir, "flatcontainer", lower, p.Version, $"{lower}.{p.Version}.nupkg"), p.Nupkg.ToArray());
                // A leaf's catalog entry carries id, version, listed and licence expression. When
                // a message is given, it also gets a deprecation with reason Legacy.
                var entry = new Dictionary<string, object> { ["@id"] = $"{url}catalog/{lower}.{p.Version}.json", ["id"] = p.Id, ["version"] = p.Version, ["listed"] = p.Listed, ["licenseExpression"] = p.License };
                if (p.Deprecation != null)
                    entry["deprecation"] = new Dictionary<string, object> { ["reasons"] = new[] { "Legacy" }, ["message"] = p.Deprecation };
                return new Dictionary<string, object> { ["@id"] = $"{url}registration/{lower}/{p.Version}.json", ["catalogEntry"] = entry, ["packageContent"] = $"{url}flatcontainer/{lower}/{p.Version}/{lower}.{p.Version}.nupkg" };
            }).ToList();
            Directory.CreateDirectory(Path.Combine(dir, "registration", lower));
            // A single page inlines every leaf. Its lower and upper bounds are the group's first
            // and last versions, so packages must be passed in ascending version order.
            File.WriteAllText(Path.Combine(dir, "registration", lower, "index.json"), JsonSerializer.Serialize(new
            {
                count = 1,
                items = new[] { new Dictionary<string, object> { ["@id"] = $"{url}registration/{lower}/index.json#page", ["lower"] = group.First().Version, ["upper"] = group.Last().Version, ["count"] = leaves.Count, ["items"] = leaves } }
            }));
            // The flat container's version list keeps the order in which the packages were given.
            File.WriteAllText(Path.Combine(dir, "flatcontainer", lower, "index.json"), JsonSerializer.Serialize(new { versions = group.Select(p => p.Version) }));
        }
    }

    /// <summary>
    /// Lowercase hex digest of data under the given algorithm.
    /// </summary>
    private static string Sha(System.Security.Cryptography.HashAlgorithm h, byte[] data) => Convert.ToHexStringLower(h.ComputeHash(data));

    /// <summary>An npm registry laid out as static files from the tarballs: one packument per name (versions read from each package.json).</summary>
    private static void NpmRegistry(string dir, string url, string name, params byte[][] packages)
    {
        // Packument entries keyed by version, each being the tarball's package.json with _id and
        // dist added.
        var versions = new Dictionary<string, Dictionary<string, object>>();
        foreach (var tgz in packages)
        {
            using var gz = new GZipStream(new MemoryStream(tgz), CompressionMode.Decompress);
            using var tar = new System.Formats.Tar.TarReader(gz);
            // The first tar entry is taken as package.json, so it must come first; the tarballs
            // this test builds put it there.
            var manifest = JsonSerializer.Deserialize<Dictionary<string, object>>(tar.GetNextEntry()!.DataStream!)!;
            var version = manifest["version"].ToString()!;
            var file = $"{name}-{version}.tgz";
            Directory.CreateDirectory(Path.Combine(dir, "-"));
            // Tarballs are stored under "-" and linked from dist as url + "-/" + file.
            File.WriteAllBytes(Path.Combine(dir, "-", file), tgz);
            manifest["_id"] = $"{name}@{version}";
            // dist carries the tarball URL, the SHA-1 hex as shasum and the SHA-512 in base64 as
            // integrity, all computed from the bytes written to disk.
            manifest["dist"] = new Dictionary<string, string> { ["tarball"] = $"{url}-/{file}", ["shasum"] = Sha(System.Security.Cryptography.SHA1.Create(), tgz), ["integrity"] = "sha512-" + Convert.ToBase64String(System.Security.Cryptography.SHA512.HashData(tgz)) };
            versions[version] = manifest;
        }
        // The packument goes in a file named after the package at dir's top level. Every version
        // gets the same time, and the last key becomes latest.
        File.WriteAllText(Path.Combine(dir, name), JsonSerializer.Serialize(new Dictionary<string, object>
        {
            ["_id"] = name, ["name"] = name, ["dist-tags"] = new { latest = versions.Keys.Last() }, ["versions"] = versions,
            ["time"] = versions.Keys.ToDictionary(v => v, v => "2026-01-02T03:04:05.000Z")
        }));
    }

    /// <summary>A PEP 503 simple index laid out from the sdists (name and version read from each PKG-INFO); a yanked file carries data-yanked.</summary>
    private static void PypiSimpleIndex(string dir, params (byte[] Sdist, string FileName, string? Yanked)[] packages)
    {
        var html = new StringBuilder("<!DOCTYPE html><html><body>\n");
        string? project = null;
        foreach (var (sdist, fileName, yanked) in packages)
        {
            using var gz = new GZipStream(new MemoryStream(sdist), CompressionMode.Decompress);
            using var tar = new System.Formats.Tar.TarReader(gz);
            // The first tar entry is read as PKG-INFO, so it must come first.
            var pkgInfo = new StreamReader(tar.GetNextEntry()!.DataStream!).ReadToEnd();
            // The name is lower-cased and '_' and '.' become '-', so "Rm_Pypi.x" gives
            // "rm-pypi-x". The last sdist's name picks the folder, so all sdists must belong to
            // one project; with none, project stays null and Path.Combine throws.
            project = pkgInfo.Split('\n').Single(l => l.StartsWith("Name: "))[6..].Trim().ToLowerInvariant().Replace('_', '-').Replace('.', '-');
            Directory.CreateDirectory(Path.Combine(dir, "packages"));
            File.WriteAllBytes(Path.Combine(dir, "packages", fileName), sdist);
            // The href climbs from simple/{project}/ to the packages folder and carries the file's
            // SHA-256 fragment. A yanked reason becomes data-yanked.
            html.Append($"<a href=\"../../packages/{fileName}#sha256={Sha(System.Security.Cryptography.SHA256.Create(), sdist)}\"{(yanked == null ? "" : $" data-yanked=\"{yanked}\"")}>{fileName}</a><br/>\n");
        }
        Directory.CreateDirectory(Path.Combine(dir, "simple", project!));
        File.WriteAllText(Path.Combine(dir, "simple", project!, "index.html"), html.Append("</body></html>\n").ToString());
    }

    /// <summary>
    /// A POM with one licence, named and linked by the given identifier.
    /// </summary>
    private static string Pom(string group, string artifact, string version, string licence) => $"""
        <?xml version="1.0" encoding="UTF-8"?>
        <project xmlns="http://maven.apache.org/POM/4.0.0"><modelVersion>4.0.0</modelVersion>
        <groupId>{group}</groupId><artifactId>{artifact}</artifactId><version>{version}</version><name>Demo</name>
        <licenses><license><name>{licence}</name><url>https://opensource.org/licenses/{licence}</url></license></licenses></project>
        """;

    /// <summary>A Maven repository laid out from the POMs (each under its path), its generated files by stubs/registries/maven_layout.py.</summary>
    private static void MavenRepository(string dir, string group, string artifact, params (string Version, string Licence)[] versions)
    {
        foreach (var (version, licence) in versions)
        {
            // The group's dots become nested folders, so "org.example.rm" gives
            // org/example/rm/{artifact}/{version}/ for each POM.
            var path = Directory.CreateDirectory(Path.Combine(dir, Path.Combine(group.Split('.')), artifact, version)).FullName;
            File.WriteAllText(Path.Combine(path, $"{artifact}-{version}.pom"), Pom(group, artifact, version, licence));
        }
        // python3 then runs maven_layout.py over dir to generate the repository's other files.
        Run("/usr/bin/python3", null, StandInScript("maven_layout.py"), dir);
    }

    /// <summary>
    /// One upstream per package type. Type keys the provider; Purl is replaced by the connector's
    /// after the pull; Url serves as both connector and provider URL. LayOut(more) writes the
    /// upstream, adding 3.0.0 when more is true, and Licence, Deprecated and Listed are what the
    /// first analysis must find.
    /// </summary>
    private sealed record RemoteCase(string Type, Feed Feed, PackageVersionId Purl, string Url, Action<bool> LayOut, string? Licence, string? Deprecated = null, bool Listed = true);

    [Fact]
    public async Task RemoteMetadata_PackageAnalyzerTakesItFromTheProviderOfEachType_ThenFromTheCache()
    {
        TestDatabase.InitCore();
        var servers = new List<StandIn>();
        var cases = new List<RemoteCase>();
        var providerIds = new Dictionary<string, int>();
        // Makes a temp folder and serves it as static files or through the named script. The
        // server is kept for disposal in finally, and its URL is returned.
        string NewServer(string prefix, out string dir, string? script = null)
        {
            dir = Directory.CreateTempSubdirectory(prefix).FullName;
            var server = script == null ? StandIn.StaticFiles(dir) : StandIn.Registry(script, dir);
            servers.Add(server);
            return server.Url;
        }
        try
        {
            {
                // NuGet V3: 1.0.0 is deprecated upstream
                var root = NewServer("alrefen-rm-nuget-", out var dir);
                var id = Unique("Rm.NuGet.");
                // NuGet's connector and provider both use the service index URL. 1.0.0 is
                // deprecated with "Use 2.0.0", which the local copy must carry as its deprecation
                // reason.
                cases.Add(new("nuget", NewFeedWithConnector<Privobex.AlreFen.Feeds.NuGet.NuGetFeed>("NuGet", root + "v3/index.json", cacheConnectors: true), new(new(FeedType.NuGet, id), "1.0.0"), root + "v3/index.json",
                    more => NuGetSource(Directory.CreateDirectory(Path.Combine(dir, "v3")).FullName, root + "v3/",
                        [(FeedTypesNuGetNpmPypiMavenRubyGemsTests.Nupkg(id, "1.0.0"), true, "Use 2.0.0"), (FeedTypesNuGetNpmPypiMavenRubyGemsTests.Nupkg(id, "2.0.0"), true, null), .. more ? new[] { (FeedTypesNuGetNpmPypiMavenRubyGemsTests.Nupkg(id, "3.0.0"), true, (string?)null) } : []]),
                    "MIT", Deprecated: "Use 2.0.0"));
            }
            {
                // npm registry
                var root = NewServer("alrefen-rm-npm-", out var dir);
                var name = Unique("rm-npm-");
                // package.json goes first in each tarball, as NpmRegistry expects.
                byte[] Tgz(string v) => TarGz(("package/package.json", $$"""{"name":"{{name}}","version":"{{v}}","description":"npm {{v}}","license":"Apache-2.0"}"""), ("package/index.js", "module.exports = 1;"));
                cases.Add(new("npm", NewFeedWithConnector<Privobex.AlreFen.Feeds.Npm.NpmFeed>("npm", root, cacheConnectors: true), new(new(FeedType.Npm, name), "1.0.0"), root,
                    more => NpmRegistry(dir, root, name, [Tgz("1.0.0"), Tgz("2.0.0"), .. more ? new[] { Tgz("3.0.0") } : []]), "Apache-2.0"));
            }
            {
                // PyPI simple index: 1.0.0 is yanked upstream
                var root = NewServer("alrefen-rm-pypi-", out var dir);
                var name = Unique("rm-pypi-");
                // The sdist folder and file names use '_' where the name has '-'. PKG-INFO is the
                // only entry.
                byte[] Sdist(string v) => TarGz(($"{name.Replace('-', '_')}-{v}/PKG-INFO", $"Metadata-Version: 2.1\nName: {name}\nVersion: {v}\nSummary: pypi test\nLicense: MIT\n\nText.\n"));
                (byte[], string, string?) File(string v, string? yanked) => (Sdist(v), $"{name.Replace('-', '_')}-{v}.tar.gz", yanked);
                // 1.0.0 is yanked, so it must come out unlisted; no licence is expected from this
                // provider.
                cases.Add(new("pypi", NewFeedWithConnector<Privobex.AlreFen.Feeds.Pypi.PypiFeed>("PyPI", root, cacheConnectors: true), new(new(FeedType.Pypi, name), "1.0.0"), root,
                    more => PypiSimpleIndex(dir, [File("1.0.0", "broken build"), File("2.0.0", null), .. more ? new[] { File("3.0.0", null) } : []]), null, Listed: false));
            }
            {
                // Conda channel (the provider reads it through the connector that has its URL)
                var root = NewServer("alrefen-rm-conda-", out var dir);
                // Conda versions are 1.0.1 and 1.0.2, plus 3.0.0 when more is true; the pulled
                // version is 1.0.1.
                cases.Add(new("conda", NewFeedWithConnector<Privobex.AlreFen.Feeds.Conda.CondaFeed>("Conda", root, cacheConnectors: true), new(new(FeedType.Conda, "mycpkg"), "1.0.1"), root,
                    more => ConnectorsHelmCondaCranConanTests.CondaChannel(dir, DateTime.UtcNow, [.. new[] { "1.0.1", "1.0.2" }.Concat(more ? ["3.0.0"] : []).Select(v => ("mycpkg", v, "py_0", ".tar.bz2", FeedTypesDockerHelmDebianRpmApkCondaCranTests.Packages.CondaTarBz2(v, "py_0")))]), "MIT"));
            }

            {
                // RubyGems API (stubs/registries/rubygems_server.py over the gems)
                var root = NewServer("alrefen-rm-gem-", out var dir, "rubygems_server.py");
                var name = Unique("rm_gem_");
                var gems = Directory.CreateDirectory(Path.Combine(dir, "gems")).FullName;
                // Gems 1.0.0 and 2.0.0 carry BSD-3-Clause; the later 3.0.0 carries MIT.
                void Gem(string version, string licence) => File.WriteAllBytes(Path.Combine(gems, $"{name}-{version}.gem"), FeedTypesNuGetNpmPypiMavenRubyGemsTests.Gem(name, version, licence).ToArray());
                cases.Add(new("gem", NewFeedWithConnector<Privobex.AlreFen.Feeds.RubyGems.RubyGemsFeed>("RubyGems", root, cacheConnectors: true), new(new(FeedType.RubyGems, name), "1.0.0"), root,
                    more => { Gem("1.0.0", "BSD-3-Clause"); Gem("2.0.0", "BSD-3-Clause"); if (more) Gem("3.0.0", "MIT"); }, "BSD-3-Clause"));
            }

            {
                // Maven repository
                var root = NewServer("alrefen-rm-maven-", out var dir);
                var artifact = Unique("rm-maven-");
                // The Maven purl has the group as its namespace; no licence is expected from this
                // provider.
                cases.Add(new("maven", NewFeedWithConnector<Privobex.AlreFen.Feeds.Maven2.Maven2Feed>("Maven2", root, cacheConnectors: true), new(new(FeedType.Maven2, artifact, "org.example.rm"), "1.0.0"), root,
                    more => MavenRepository(dir, "org.example.rm", artifact, [("1.0.0", "Apache-2.0"), ("2.0.0", "Apache-2.0"), .. more ? new[] { ("3.0.0", "MIT") } : []]), null));
            }

            for (int i = 0; i < cases.Count; i++)
            {
                // Each upstream starts without 3.0.0. One version is then pulled through its feed,
                // so it is cached with the connector's URL as its origin.
                cases[i].LayOut(false);
                cases[i] = cases[i] with { Purl = await PullAsync(cases[i].Feed, cases[i].Purl.Name, cases[i].Purl.Version) };
            }

            // The providers, made as the web layer's remote-metadata settings make them (each for its package's name only).
            foreach (var c in cases)
                providerIds[c.Type] = DB.RMetadata_CreateOrUpdateProvider(c.Type, c.Url, Persistence.SerializeToPersistedObjectXml(new Privobex.AlreFen.RMetadata.RMetadataProviderConfig { SearchPatterns = [c.Purl.Name.Name] })).Value;
            Privobex.AlreFen.RMetadata.RMetadataMan.ResetProviderCache();

            // The first analyzer run; its log is joined into text for failure messages.
            var (_, log) = await RunQueuedAsync(ExecutionTests.QueueScheduledTask("PackageAnalyzer"));
            var text = string.Join("\n", log.Select(l => l.Text));
            var firstRows = new Dictionary<string, List<string>>();
            foreach (var c in cases)
            {
                // The pulled copy's origin must be the connector URL.
                var local = DB.FeedPackageVersions_GetPackageVersion(c.Feed.FeedId, (await c.Purl.EnsureDatabaseIdAsync()).Id);
                Assert.Equal(c.Url, local.Origin_Url);
                var rows = DB.RMetadata_GetPackageVersions(providerIds[c.Type], (await c.Purl.Name.EnsureDatabaseIdAsync()).Id);
                // The provider must have recorded at least two versions of the name, such as 1.0.0
                // and 2.0.0, or 1.0.1 and 1.0.2.
                Assert.True(rows.Count >= 2, $"{c.Type}: {rows.Count} rows\n{text}");
                var info = rows.Single(r => r.Package_Version == c.Purl.Version).PackageInfo_Configuration!.Value;
                // Full metadata is required (VersionOnly not true), with listing and deprecation
                // as upstream. Licenses must be null when no licence is expected and otherwise
                // hold exactly that one.
                Assert.True(info.VersionOnly != true && info.Listed == c.Listed && info.Deprecated == (c.Deprecated != null), $"{c.Type}: {info.Listed} {info.Deprecated}\n{text}");
                Assert.True(c.Licence == info.Licenses?.Single(), $"{c.Type}: {string.Join(",", info.Licenses ?? [])}");
                // The metadata must also reach the local copy: Listed cast to YNIndicator, and the
                // deprecation message as its reason.
                Assert.Equal((YNIndicator)c.Listed, local.Listed_Indicator);
                Assert.Equal(c.Deprecated, local.DeprecationReason_Text);
                // Records each row's version and LastSearch_Date in round-trip format for
                // comparison after the second run.
                firstRows[c.Type] = rows.Select(r => $"{r.Package_Version} {r.LastSearch_Date:O}").ToList();
            }

            // A second run reads the cache: the upstream has a new version since, which no provider is asked for.
            foreach (var c in cases)
                c.LayOut(true);
            await RunQueuedAsync(ExecutionTests.QueueScheduledTask("PackageAnalyzer"));
            foreach (var c in cases)
                Assert.Equal(firstRows[c.Type], DB.RMetadata_GetPackageVersions(providerIds[c.Type], c.Purl.Name.EnsureDatabaseId().Id).Select(r => $"{r.Package_Version} {r.LastSearch_Date:O}"));
        }
        finally
        {
            // Servers are stopped, providers deleted and the cache reset even on failure, so no
            // later analyzer run asks servers that have been stopped.
            foreach (var server in servers)
                server.Dispose();
            foreach (var id in providerIds.Values)
                DB.RMetadata_DeleteProvider(id);
            Privobex.AlreFen.RMetadata.RMetadataMan.ResetProviderCache();
        }
    }
}

/// <summary>
/// The test assembly run as a program by a test, for a call that only the web layer makes: it starts as the program does
/// (configuration, SDK, proxy setting) and makes the call in a process that trusts the stand-in's CA from its start.
/// </summary>
public static class ChildProcess
{
    public const string ImportLicenceCatalogue = "import-licence-catalogue";

    /// <summary>
    /// Exits with 2 unless the only argument is the import command. Otherwise it sets up shared
    /// settings, then the SDK with a plain HttpClient factory, then the proxy, imports and exits
    /// with 0. An exception escaping Main ends the process with a non-zero code, which the test
    /// reports.
    /// </summary>
    public static async Task<int> Main(string[] args)
    {
        if (args is not [ImportLicenceCatalogue])
            return 2;
        SharedConfig.Initialize();
        AlreFenSdkConfig.Initialize(() => new HttpClient());
        AlreFenConfig.Proxy.EnsureConfigured();
        await LicenseImporter.ImportLicenseDatabaseFromWebAsync();
        return 0;
    }
}

/// <summary>
/// A stand-in of HTTPS hosts that the code fixes, run as the HTTP proxy that the product's proxy setting names (set as the web
/// layer's proxy settings save it): stubs/registries/fixed_host_proxy.py over a folder of ROOT/host/path files, or another stand-in
/// there that takes the same PORT ROOT CERTDIR arguments (azure_api.py). The setting is cleared and the stand-in stopped on dispose.
/// Child processes trust its CA through SSL_CERT_FILE (a running process cannot be made to trust a new CA).
/// </summary>
internal sealed class FixedHostProxy : IDisposable
{
    /// <summary>
    /// Folder whose host/path files the proxy serves.
    /// </summary>
    private readonly string root;
    /// <summary>
    /// Folder handed to the script for certificates. The bundle.pem inside it is given to child
    /// processes as SSL_CERT_FILE.
    /// </summary>
    private readonly string certs = Directory.CreateTempSubdirectory("alrefen-fixed-hosts-certs-").FullName;
    private readonly StandIn server;

    /// <summary>
    /// Serves files for host through fixed_host_proxy.py from a new temp folder.
    /// </summary>
    public FixedHostProxy(string host) : this("fixed_host_proxy.py", Directory.CreateTempSubdirectory("alrefen-fixed-hosts-").FullName, host)
    {
    }

    public FixedHostProxy(string script, string root, params string[] args)
    {
        this.root = root;
        this.server = StandIn.Registry(script, [root, this.certs, .. args]);
        AlreFenConfig.Proxy.Enabled = true;
        AlreFenConfig.Proxy.UseDefault = false;
        AlreFenConfig.Proxy.Host = "127.0.0.1";
        AlreFenConfig.Proxy.Port = this.server.Port;
    }

    /// <summary>
    /// Writes data at root/host/path and creates the folders. path may hold '/' segments, such as
    /// "NuGet/all.zip".
    /// </summary>
    public void Write(string host, string path, byte[] data)
    {
        var file = Path.Combine(this.root, host, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllBytes(file, data);
    }

    /// <summary>Starts `dotnet dll args` against the test database, trusting the stand-in's CA; its output is collected.</summary>
    public System.Diagnostics.Process Start(string dll, List<string> output, params string[] args)
    {
        // The child gets the test database's connection string, a fixed ASP.NET URL, this
        // process's local storage path and the certificate bundle.
        var process = TestDatabase.Start(dll, new Dictionary<string, string>
        {
            ["ALREFEN_POSTGRES_CONNECTION_STRING"] = TestDatabase.Installed,
            ["ASPNETCORE_URLS"] = "http://localhost:8624/",
            ["ALREFEN_LOCALSTORAGEPATH"] = Environment.GetEnvironmentVariable("ALREFEN_LOCALSTORAGEPATH")!,
            ["SSL_CERT_FILE"] = Path.Combine(this.certs, "bundle.pem"),
        }, args);
        // Output events arrive on other threads, so the list is locked. A null Data marks the end
        // of a stream and is skipped.
        process.OutputDataReceived += (_, e) => { lock (output) if (e.Data != null) output.Add(e.Data); };
        process.ErrorDataReceived += (_, e) => { lock (output) if (e.Data != null) output.Add(e.Data); };
        // Reading starts only after both handlers are attached, so no line is missed.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    public void Dispose()
    {
        // Only Enabled is reset here; Host and Port keep their values until the next proxy sets
        // them.
        AlreFenConfig.Proxy.Enabled = false;
        this.server.Dispose();
    }
}
