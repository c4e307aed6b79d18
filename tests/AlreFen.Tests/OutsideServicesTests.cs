using System.IO.Compression;
using System.Security;
using System.Text;
using System.Text.Json;
using Privobex;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Executions;
using Privobex.AlreFen.Extensions.PackageContainerScanners;
using Privobex.AlreFen.Licenses;
using Privobex.AlreFen.Licensing;
using Privobex.AlreFen.Messaging;
using Privobex.Extensibility.PackageContainerScanners;
using Privobex.Serialization;
using Privobex.ServiceMessaging;
using Xunit;

namespace AlreFen.Tests;

/// <summary>
/// The parts that talk to servers outside the product (issue 21): the OSV vulnerability download, licence activation and key
/// request, the Otter package/container scanner, the licence catalogue import and remote metadata. Each runs against a stand-in on
/// 127.0.0.1, or, where the code fixes the host, on local files made in the format it reads.
/// </summary>
[Collection("AlreFenCore")]
public class OutsideServicesTests
{
    private static readonly string Registries = Path.Combine(FindRoot(), "stubs", "registries");

    private static string FindRoot()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "AlreFen.sln")))
            dir = Path.GetDirectoryName(dir)!;
        return dir;
    }

    private static SecureString Secure(string s)
    {
        var ss = new SecureString();
        foreach (var c in s)
            ss.AppendChar(c);
        return ss;
    }

    /// <summary>Queues the scheduled task of a ScheduledTasks row, as the scheduler does, and runs the dispatcher until it completes.</summary>
    private static async Task<(Tables.Executions_Extended Row, List<(int Level, string Text)> Log)> RunScheduledTaskAsync(string code)
    {
        var taskId = DB.ScheduledTasks_CreateScheduledTask(code, "0 3 * * *", false, null, null).Value;
        var id = Privobex.AlreFen.ScheduledTasks.ScheduledTaskScheduler.QueueExecution(DB.ScheduledTasks_GetScheduledTasks().Single(t => t.ScheduledTask_Id == taskId));
        return await RunQueuedAsync(id);
    }

    private static MemoryStream Nupkg(string id, string version) => new(Zip(
        ($"{id}.nuspec", $"""
            <?xml version="1.0" encoding="utf-8"?>
            <package xmlns="http://schemas.microsoft.com/packaging/2013/05/nuspec.xsd"><metadata>
              <id>{id}</id><version>{version}</version><authors>Alice</authors><description>Test {id}</description><license type="expression">MIT</license>
            </metadata></package>
            """),
        ("lib/net8.0/lib.dll", "MZ")));

    /// <summary>
    /// Answers the OSV downloader's requests from local archives ({ecosystem}/all.zip under a folder): OsvDownloader fixes the
    /// OSV root URL, which is not called here, and no setting points it elsewhere.
    /// </summary>
    private sealed class LocalArchives(string root) : HttpMessageHandler
    {
        public List<string> Requested { get; } = [];

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            this.Requested.Add(request.RequestUri!.AbsolutePath);
            var path = Path.Combine(root, request.RequestUri.AbsolutePath.TrimStart('/'));
            return Task.FromResult(File.Exists(path)
                ? new HttpResponseMessage(System.Net.HttpStatusCode.OK) { Content = new StreamContent(File.OpenRead(path)) }
                : new HttpResponseMessage(System.Net.HttpStatusCode.NotFound));
        }
    }

    [Fact]
    public async Task OsvDownloader_StoresTheArchiveAdvisories_AndThePackageAnalyzerMatchesTheFeedsPackages()
    {
        TestDatabase.InitCore();
        var package = Unique("Osv.Test.");
        var advisory = Unique("OSV-");
        var dir = Directory.CreateTempSubdirectory("alrefen-osv-").FullName;
        Directory.CreateDirectory(Path.Combine(dir, "NuGet"));
        File.WriteAllBytes(Path.Combine(dir, "NuGet", "all.zip"), Zip(
            (advisory + ".json", $$"""
                {"schema_version": "1.6.0", "id": "{{advisory}}", "modified": "2026-03-01T10:00:00Z", "published": "2026-02-01T10:00:00Z",
                 "summary": "Remote code execution in {{package}}", "details": "Versions before 1.2.0 run what they are sent.",
                 "severity": [{"type": "CVSS_V3", "score": "CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:U/C:H/I:H/A:H"}],
                 "affected": [{"package": {"ecosystem": "NuGet", "name": "{{package}}", "purl": "pkg:nuget/{{package}}"},
                               "ranges": [{"type": "ECOSYSTEM", "events": [{"introduced": "0"}, {"fixed": "1.2.0"}]}]}]}
                """),
            ("README.txt", "not an advisory")));

        // OsvDownloader is internal to the core and fixes its root URL; its own download, parsing and storing run here on the local
        // archive (the VulnerabilityDownloader task makes it with the SDK's HttpClient and runs the same call per ecosystem).
        var handler = new LocalArchives(dir);
        var downloader = Activator.CreateInstance(typeof(Privobex.AlreFen.Vulnerabilities.VulnerabilityMan).Assembly.GetType("Privobex.AlreFen.Vulnerabilities.OsvDownloader", true)!, new HttpClient(handler))!;
        await (Task)downloader.GetType().GetMethod("UpdateVulnerabilitiesAsync", [typeof(string), typeof(CancellationToken)])!.Invoke(downloader, ["NuGet", CancellationToken.None])!;
        Assert.Equal(["/NuGet/all.zip"], handler.Requested);

        var feed = NewFeed<Privobex.AlreFen.Feeds.NuGet.NuGetFeed>("NuGet", new Privobex.AlreFen.Feeds.NuGet.NuGetFeedConfig { VulnerabilitiesEnabled = true });
        var vulnerable = await feed.AddPackageAsync(Nupkg(package, "1.1.0"));
        var fixedOne = await feed.AddPackageAsync(Nupkg(package, "1.2.0"));
        var found = Assert.Single(Privobex.AlreFen.Vulnerabilities.VulnerabilityMan.GetVulnerabilitiesForPackageVersion(vulnerable));
        Assert.Equal(advisory, found.PgvdId);
        Assert.Equal($"Remote code execution in {package}", found.VulnerabilityInfo.Summary_Text);
        Assert.Empty(Privobex.AlreFen.Vulnerabilities.VulnerabilityMan.GetVulnerabilitiesForPackageVersion(fixedOne));

        // Assessed as the web layer assesses it (an unassessed advisory counts as compliant by default), the PackageAnalyzer task
        // then matches the feed's packages to the stored advisory.
        var assessmentType = Unique("Must fix ");
        DB.AssessmentTypes_CreateOrUpdateAssessmentType(assessmentType, true, null, "E", null, null);
        DB.PgvdVulnerabilities_CreateAssessment(found.VulnerabilityInfo.Pgvd_Id, DB.AssessmentTypes_GetAssessmentTypes().Single(a => a.AssessmentType_Name == assessmentType).AssessmentType_Id, DateTime.UtcNow, null, "Admin");
        var (row, log) = await RunScheduledTaskAsync("PackageAnalyzer");
        Assert.DoesNotContain(log, l => l.Text.Contains(package) && l.Level >= 30);
        var analysis = DB.FeedPackageVersions_GetAnalysis(feed.FeedId, (await vulnerable.EnsureDatabaseIdAsync()).Id);
        Assert.Equal("N", analysis.Result_Code);
        Assert.Contains(advisory, analysis.Detail_Text);
        Assert.Equal("C", DB.FeedPackageVersions_GetAnalysis(feed.FeedId, (await fixedOne.EnsureDatabaseIdAsync()).Id).Result_Code);
    }

    [Fact]
    public async Task LicenceActivationAndKeyRequest_RefusedByTheService_LeaveTheFreeEdition()
    {
        TestDatabase.InitCore();
        using var server = new StandIn("/usr/bin/python3", Path.Combine(Registries, "licensing_server.py"), "{port}");
        AlreFenConfig.ServiceUrls.LicenseActivation = server.Url + "services/v1/activate";
        AlreFenConfig.ServiceUrls.LicenseRequest = server.Url + "services/v1/request-keys";
        try
        {
            var activation = await Assert.ThrowsAsync<HttpRequestException>(LicensingInformation.AutoActivateAsync);
            Assert.Contains("403 (Activation refused", activation.Message);
            var request = await Assert.ThrowsAsync<HttpRequestException>(() => LicensingInformation.RequestTrialKeyAsync("dev@example.test", "A Developer", Privobex.Licensing.AlreFenLicenseType.Trial));
            Assert.Contains("403 (Key request refused for dev@example.test (Trial edition))", request.Message);

            // The web layer then tells the service to re-read the licence (RefreshLicense), and nothing has changed.
            using var service = ServiceMessenger.CreateInternalServer();
            ExecutionDispatcher.RegisterHandlers(service);
            var handled = new TaskCompletionSource();
            service.AddHandler<RefreshLicenseMessage>(_ => handled.TrySetResult());
            service.Start();
            using var web = ServiceMessenger.CreateInternalServer();
            web.SendMessage(new RefreshLicenseMessage());
            await handled.Task.WaitAsync(TimeSpan.FromSeconds(30));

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
        var dir = Directory.CreateTempSubdirectory("alrefen-otter-").FullName;
        File.WriteAllText(Path.Combine(dir, "api-key"), "otter-key-1");
        File.WriteAllText(Path.Combine(dir, "web01.json"), """
            {"packages": [{"type": "NuGet", "name": "Newtonsoft.Json", "version": "13.0.3"}, {"type": "UPack", "name": "tools/deployer", "version": "2.1.0"}, {"type": "Chocolatey", "name": "git", "version": "2.40.0"}],
             "containers": [{"name": "web", "imageId": "sha256:aaa", "state": "running", "created": "2026-01-02T03:04:05Z"}]}
            """);
        File.WriteAllText(Path.Combine(dir, "db01.json"), """
            {"packages": [{"type": "DSC Module", "name": "xWebAdministration", "version": "3.2.0"}, {"type": "Windows Update", "name": "KB5034441", "version": "1"}],
             "containers": [{"name": "postgres", "imageId": "sha256:bbb", "state": "unhealthy"}]}
            """);
        using var otter = new StandIn("/usr/bin/python3", Path.Combine(Registries, "otter_server.py"), "{port}", dir);

        // The scanner is stored as its persisted configuration and read back from its row, as its caller does.
        var scannerId = DB.PackageContainerScanners_CreateOrUpdateScanner(Persistence.SerializeToPersistedObjectXml(new OtterScanner { OtterBaseUrl = otter.Url, ApiKey = Secure("otter-key-1") })).Value;
        var scanner = (OtterScanner)Persistence.DeserializeFromPersistedObjectXml<PackageContainerScanner>(DB.PackageContainerScanners_GetScanners().Single(s => s.PackageContainerScanner_Id == scannerId).Configuration_Xml);
        var results = await scanner.ScanAsync(CancellationToken.None);
        Assert.NotNull(results);

        var packages = results.Packages.ToList();
        Assert.Equal(["db01 PowerShell xWebAdministration 3.2.0", "web01 Chocolatey git 2.40.0", "web01 NuGet Newtonsoft.Json 13.0.3", "web01 Universal tools/deployer 2.1.0"],
            packages.Select(p => $"{p.Server} {p.Type} {(p.GroupId == null ? "" : p.GroupId + "/")}{p.Name} {p.Version}").Order());
        var usage = packages.Select(p => new TableTypes.PackageUsageEntry
        {
            Server_Name = p.Server,
            PackageVersion_Id = new PackageVersionId(new PackageNameId(p.Type, p.Name, p.GroupId), p.Version).EnsureDatabaseId().Id!.Value,
            Details_Url = p.DetailsUrl,
            Installed_Date = p.Installed?.UtcDateTime
        }).ToList();
        DB.PackageUsage_RecordPackages(scannerId, usage);
        DB.ContainerUsage_RecordContainers(scannerId, results.Containers.Select(c => new TableTypes.ContainerUsageEntry
        {
            Server_Name = c.Server,
            Container_Name = c.Name,
            Image_Id = c.ImageId,
            Details_Url = c.DetailsUrl,
            ContainerStatus_Code = c.State?.ToString()!,
            Created_Date = c.Created?.UtcDateTime ?? DateTime.UtcNow
        }).ToList());
        DB.PackageContainerScanners_UpdateScanInfo(scannerId, DateTime.UtcNow, "S", null);

        Assert.Equal("web01", Assert.Single(DB.PackageUsage_GetUsage(null, "nuget", null, "Newtonsoft.Json", "13.0.3")).Server_Name);
        Assert.Equal(["db01 postgres Unhealthy", "web01 web Running"], DB.ContainerUsage_GetUsage(null, null).Where(c => c.PackageContainerScanner_Id == scannerId)
            .Select(c => $"{c.Server_Name} {c.Container_Name} {c.ContainerStatus_Code}"));

        // A wrong key is refused by Otter and logged; without a base URL the scanner says so.
        var wrong = new OtterScanner { OtterBaseUrl = otter.Url, ApiKey = Secure("wrong") };
        var logged = new List<string>();
        wrong.MessageLogged += (_, e) => logged.Add(e.Message);
        Assert.Null(await wrong.ScanAsync(CancellationToken.None));
        Assert.Contains("Otter replied with 403 Forbidden: The API key is not valid for the Package/Container Usage API.", logged);
        var noUrl = await Assert.ThrowsAsync<InvalidOperationException>(() => new OtterScanner { ApiKey = Secure("otter-key-1") }.ScanAsync(CancellationToken.None));
        Assert.Equal("Otter base URL has not been configured.", noUrl.Message);
    }

    [Fact]
    public async Task LicenseCatalogueImport_ReadsTheBrotliJsonCatalogue()
    {
        TestDatabase.InitCore();
        var code = Unique("TESTLIC-");
        var json = JsonSerializer.Serialize(new[]
        {
            new { id = code, altIds = new[] { code + "-alt" }, name = "Test Licence " + code, urls = new[] { "https://licences.example/" + code + "/" }, text = "Permission is granted, " + code + "." }
        });
        var file = new MemoryStream();
        using (var brotli = new BrotliStream(file, CompressionLevel.Optimal, true))
            brotli.Write(Encoding.UTF8.GetBytes(json));
        file.Position = 0;

        await LicenseImporter.ImportLicenseDatabaseAsync(file);

        Assert.True(LicenseMan.TryGetLicenseDefinition(code, out var licence));
        Assert.Equal("Test Licence " + code, licence.Title);
        Assert.Contains(LicenseMan.TrimLicenseUrl("https://licences.example/" + code + "/"), licence.LicenseUrls);
        Assert.Equal(new HexString(LicenseMan.CalculateLicenseFileHash(new MemoryStream(Encoding.UTF8.GetBytes("Permission is granted, " + code + ".")))), Assert.Single(licence.FileHashes));
    }
}
