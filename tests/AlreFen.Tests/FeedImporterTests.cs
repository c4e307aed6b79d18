/*
 * Runs each feed importer end to end. The test writes package files into per-repository folders
 * under a temporary root, starts a local server script over that root, and stores the import
 * service as a credentials row. It then queues a FeedImportExecution naming the feed and that row,
 * and runs it to completion. PackagesOf reads the feed's versions back as sorted strings, so each
 * test states exactly which packages the import must produce. The Azure import instead starts the
 * program as a separate process behind a proxy and waits on its queued rows.
 */
using System.Text;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.FeedImporters;
using Privobex.AlreFen.FeedImporters.AlreFen;
using Privobex.AlreFen.FeedImporters.Artifactory;
using Privobex.AlreFen.FeedImporters.Azure;
using Privobex.AlreFen.FeedImporters.Sona;
using Privobex.AlreFen.Feeds;
using Privobex.Serialization;
using Xunit;

namespace AlreFen.Tests;

/// <summary>
/// Feed importers: a credentials row holding the service's XML and a queued FeedImportExecution, run by the
/// dispatcher against the service's stand-in in stubs/registries/ over a folder of package files that the test builds.
/// </summary>
[Collection("AlreFenCore")]
public class FeedImporterTests
{
    /// <summary>The credentials row as the web layer saves it, and the import of the feed, queued.</summary>
    private static int QueueImport(Feed feed, FeedImportService service, object options)
    {
        // The execution holds only the credential's id, not the service URL or secret. The service
        // class name is stored as the credential type beside its XML.
        var credentialId = DB.Credentials_CreateOrUpdateCredential(Unique("import-"), service.GetType().Name, Persistence.SerializeToPersistedObjectXml(service), "N")!.Value;
        var execution = new FeedImportExecution { FeedId = feed.FeedId, CredentialsId = credentialId, ImportOptions = options };
        // Queued with mode "O", like the manual executions in ExecutionTests; the ! asserts that
        // an id came back.
        return DB.Executions_CreateExecution(DateTime.UtcNow, "O", null, "Import into " + feed.FeedName, Persistence.SerializeToPersistedObjectXml(execution))!.Value;
    }

    /// <summary>The queued import run to its end by the dispatcher.</summary>
    private static Task<(Tables.Executions_Extended Row, List<(int Level, string Text)> Log)> ImportAsync(Feed feed, FeedImportService service, object options)
        => RunQueuedAsync(QueueImport(feed, service, options));

    /// <summary>
    /// Each version becomes "group/name version", with " qualifier" appended when one is present.
    /// TrimStart drops the slash for an empty group, so group "" and Acme.Lib 1.0.0 give "Acme.Lib
    /// 1.0.0". Sorting makes the result independent of the order in which the import stored rows.
    /// </summary>
    private static List<string> PackagesOf(Feed feed)
        => DB.FeedPackageVersions_GetPackageVersions(feed.FeedId).Select(v => $"{v.PackageGroup_Name}/{v.Package_Name} {v.Package_Version}{(string.IsNullOrEmpty(v.Qualifier_Text) ? "" : " " + v.Qualifier_Text)}".TrimStart('/')).Order().ToList();

    /// <summary>Writes the files into root/name (a new temporary root when null) and returns the root.</summary>
    private static string Folder(string? root, string name, params (string File, byte[] Data)[] files)
    {
        // With root null a new temporary directory is made. Passing the returned root back adds
        // further repository folders beside the first.
        var dir = root ?? Directory.CreateTempSubdirectory("alrefen-import-").FullName;
        var folder = Path.Combine(dir, name);
        foreach (var (file, data) in files)
        {
            // Parent folders are created first, so nested paths such as pool/bookworm/main/... can
            // be written.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file))!);
            File.WriteAllBytes(Path.Combine(folder, file), data);
        }
        return dir;
    }

    [Fact]
    public async Task AlreFenImport_CopiesTheSourceFeedsPackages()
    {
        // The apps folder holds three upack files, and libs, added to the same root, holds two
        // nupkgs. Each import names its folder as FeedName.
        var root = Folder(null, "apps", ("hello-1.0.0.upack", FeedTypesUniversalVsixBowerComposerCargoPubConanTerraformTests.UPack("acme", "hello", "1.0.0")), ("hello-1.1.0.upack", FeedTypesUniversalVsixBowerComposerCargoPubConanTerraformTests.UPack("acme", "hello", "1.1.0")), ("tool-2.0.0.upack", FeedTypesUniversalVsixBowerComposerCargoPubConanTerraformTests.UPack("acme", "tool", "2.0.0")));
        Folder(root, "libs", ("Acme.Lib.1.0.0.nupkg", FeedTypesNuGetNpmPypiMavenRubyGemsTests.Nupkg("Acme.Lib", "1.0.0").ToArray()), ("Acme.Lib.1.2.0.nupkg", FeedTypesNuGetNpmPypiMavenRubyGemsTests.Nupkg("Acme.Lib", "1.2.0").ToArray()));
        // The server script is started over the root with the API key "secret", which the services
        // below send.
        using var server = StandIn.Registry("alrefen_api.py", root, "--api-key", "secret");

        var universal = NewFeed<Feed>("Universal");
        var (row, log) = await ImportAsync(universal, new AlreFenImportService { ServiceUrl = server.Url, APIKey = "secret" }, new AlreFenImportOptions { FeedName = "apps" });
        Assert.True(row.ExecutionStatus_Code == "S", string.Join("\n", log.Select(l => l.Text)));
        Assert.Equal(["acme/hello 1.0.0", "acme/hello 1.1.0", "acme/tool 2.0.0"], PackagesOf(universal));

        var nuget = NewFeed<Feed>("NuGet");
        (row, log) = await ImportAsync(nuget, new AlreFenImportService { ServiceUrl = server.Url, APIKey = "secret" }, new AlreFenImportOptions { FeedName = "libs" });
        Assert.True(row.ExecutionStatus_Code == "S", string.Join("\n", log.Select(l => l.Text)));
        Assert.Equal(["Acme.Lib 1.0.0", "Acme.Lib 1.2.0"], PackagesOf(nuget));
    }

    [Fact]
    public async Task ArtifactoryImport_DebianDropPathMaven2AndComposer()
    {
        // Debian files sit under pool/distro/component. The expected qualifiers show the distro
        // taken from the path, and component added only for contrib, not for main.
        var root = Folder(null, "debian-local", ("pool/bookworm/main/hello_1.0-1_amd64.deb", FeedTypesDockerHelmDebianRpmApkCondaCranTests.Packages.Deb("hello", "1.0-1", "amd64")), ("pool/bookworm/contrib/tool_2.1_all.deb", FeedTypesDockerHelmDebianRpmApkCondaCranTests.Packages.Deb("tool", "2.1", "all")));
        // notes.txt is not a package and must not show up in the NuGet feed.
        Folder(root, "nuget-local", ("Acme.Lib.1.0.0.nupkg", FeedTypesNuGetNpmPypiMavenRubyGemsTests.Nupkg("Acme.Lib", "1.0.0").ToArray()), ("notes.txt", "x"u8.ToArray()));
        // A pom, a jar and a .sha1 sidecar are imported as the pom and the jar (qualifier
        // type=.jar); nothing is created for the checksum.
        Folder(root, "maven-local", ("com/example/demo/1.0.0/demo-1.0.0.pom", Encoding.UTF8.GetBytes(FeedTypesNuGetNpmPypiMavenRubyGemsTests.Pom("demo", "1.0.0"))), ("com/example/demo/1.0.0/demo-1.0.0.jar", Zip(("META-INF/MANIFEST.MF", "Manifest-Version: 1.0\n"))),
            ("com/example/demo/1.0.0/demo-1.0.0.pom.sha1", "0000"u8.ToArray()));
        Folder(root, "composer-local", ("acme/widget-1.2.0.zip", FeedTypesUniversalVsixBowerComposerCargoPubConanTerraformTests.ComposerZip("acme/widget")));
        using var server = StandIn.Registry("artifactory_api.py", root, "--user", "reader", "--password", "pw");
        var service = new ArtifactoryImportService { ServiceUrl = server.Url, UserName = "reader", Password = "pw" };

        var debian = NewFeed<Feed>("Debian2");
        var (row, log) = await ImportAsync(debian, service, new ArtifactoryImportOptions { FeedName = "debian-local" });
        Assert.True(row.ExecutionStatus_Code == "S", string.Join("\n", log.Select(l => l.Text)));
        Assert.Equal(["hello 1.0-1 arch=amd64&distro=bookworm", "tool 2.1 arch=all&component=contrib&distro=bookworm"], PackagesOf(debian));

        var nuget = NewFeed<Feed>("NuGet");
        (row, log) = await ImportAsync(nuget, service, new ArtifactoryImportOptions { FeedName = "nuget-local" });
        Assert.True(row.ExecutionStatus_Code == "S", string.Join("\n", log.Select(l => l.Text)));
        Assert.Equal(["Acme.Lib 1.0.0"], PackagesOf(nuget));

        var maven = NewFeed<Feed>("Maven2");
        (row, log) = await ImportAsync(maven, service, new ArtifactoryImportOptions { FeedName = "maven-local" });
        Assert.True(row.ExecutionStatus_Code == "S", string.Join("\n", log.Select(l => l.Text)));
        Assert.Equal(["com.example/demo 1.0.0", "com.example/demo 1.0.0 type=.jar"], PackagesOf(maven));

        var composer = NewFeed<Feed>("Composer");
        (row, log) = await ImportAsync(composer, service, new ArtifactoryImportOptions { FeedName = "composer-local" });
        Assert.True(row.ExecutionStatus_Code == "S", string.Join("\n", log.Select(l => l.Text)));
        Assert.Equal(["acme/widget 1.2.0"], PackagesOf(composer));

        // Any other type ends with its error.
        (row, log) = await ImportAsync(NewFeed<Feed>("Conan"), service, new ArtifactoryImportOptions { FeedName = "composer-local" });
        // The Conan feed is used inline because only the status and the level-30 message are
        // checked.
        Assert.Equal("E", row.ExecutionStatus_Code);
        Assert.Contains(log, l => l.Level == 30 && l.Text == "Feed type Conan is not supported for import.");
    }

    [Fact]
    public async Task WrongCredentials_EndTheImportWithTheErrorLogged()
    {
        // One folder is served by all three server scripts, and each service below sends
        // credentials that differ from the ones its server was started with.
        var root = Folder(null, "repo", ("Acme.Lib.1.0.0.nupkg", FeedTypesNuGetNpmPypiMavenRubyGemsTests.Nupkg("Acme.Lib", "1.0.0").ToArray()));
        using var alrefen = StandIn.Registry("alrefen_api.py", root, "--api-key", "secret");
        using var artifactory = StandIn.Registry("artifactory_api.py", root, "--user", "reader", "--password", "pw");
        using var sona = StandIn.Registry("sona_api.py", root, "--user", "reader", "--password", "pw");
        foreach (var (service, options) in new (FeedImportService, object)[]
        {
            (new AlreFenImportService { ServiceUrl = alrefen.Url, APIKey = "wrong" }, new AlreFenImportOptions { FeedName = "repo" }),
            (new ArtifactoryImportService { ServiceUrl = artifactory.Url, UserName = "reader", Password = "wrong" }, new ArtifactoryImportOptions { FeedName = "repo" }),
            (new SonaImportService { ServiceUrl = sona.Url, UserName = "reader", Password = "wrong" }, new SonaImportOptions { RepositoryName = "repo" }),
        })
        {
            // A new feed for each service lets the empty PackagesOf show that the failed import
            // wrote nothing.
            var feed = NewFeed<Feed>("NuGet");
            var (row, log) = await ImportAsync(feed, service, options);
            Assert.Equal("E", row.ExecutionStatus_Code);
            Assert.Contains(log, l => l.Level == 30 && l.Text.Contains("401 (Unauthorized)"));
            Assert.Empty(PackagesOf(feed));
        }
    }

    [Fact]
    public async Task AlreFenImport_NeedsRelease23OrLater()
    {
        var root = Folder(null, "apps", ("hello-1.0.0.upack", FeedTypesUniversalVsixBowerComposerCargoPubConanTerraformTests.UPack("acme", "hello", "1.0.0")));
        // The server reports release 22.3.5, below the 23 the test name requires, so the import
        // ends "E" before copying anything.
        using var server = StandIn.Registry("alrefen_api.py", root, "--release", "22.3.5");
        var (row, log) = await ImportAsync(NewFeed<Feed>("Universal"), new AlreFenImportService { ServiceUrl = server.Url }, new AlreFenImportOptions { FeedName = "apps" });
        Assert.Equal("E", row.ExecutionStatus_Code);
        Assert.Contains(log, l => l.Level == 30 && l.Text.StartsWith("AlreFen version 22.3.5 is not supported."));
    }

    [Fact]
    public async Task SonaImport_PagesThroughMaven2PypiDebianAndCargo()
    {
        // Three Maven versions, each with a pom and a .sha1 sidecar. With --page-size 2 the
        // importer must read past the first page to find all three.
        var maven = Enumerable.Range(0, 3).SelectMany(i => new[]
        {
            ($"com/example/demo/1.{i}.0/demo-1.{i}.0.pom", Encoding.UTF8.GetBytes(FeedTypesNuGetNpmPypiMavenRubyGemsTests.Pom("demo", $"1.{i}.0"))),
            ($"com/example/demo/1.{i}.0/demo-1.{i}.0.pom.sha1", "0000"u8.ToArray()),
        }).ToArray();
        var root = Folder(null, "maven-hosted", maven);
        // Wheel files under foo_bar are expected as package foo-bar, with a file= qualifier naming
        // the wheel.
        Folder(root, "pypi-hosted", ("packages/foo_bar/1.0.0/foo_bar-1.0.0-py3-none-any.whl", FeedTypesNuGetNpmPypiMavenRubyGemsTests.Wheel("1.0.0").ToArray()), ("packages/foo_bar/1.1.0/foo_bar-1.1.0-py3-none-any.whl", FeedTypesNuGetNpmPypiMavenRubyGemsTests.Wheel("1.1.0").ToArray()));
        // The pool path carries no distro, yet the expected qualifier has distro=bookworm, the
        // suite of the dists Release file beside it.
        Folder(root, "apt-hosted", ("pool/h/hello/hello_1.0-1_amd64.deb", FeedTypesDockerHelmDebianRpmApkCondaCranTests.Packages.Deb("hello", "1.0-1", "amd64")), ("dists/bookworm/Release", "Suite: bookworm\n"u8.ToArray()));
        Folder(root, "cargo-hosted", ("crates/hello/0.1.0/hello-0.1.0.crate", FeedTypesUniversalVsixBowerComposerCargoPubConanTerraformTests.Crate("hello", "0.1.0")));
        using var server = StandIn.Registry("sona_api.py", root, "--user", "reader", "--password", "pw", "--page-size", "2");
        var service = new SonaImportService { ServiceUrl = server.Url, UserName = "reader", Password = "pw" };

        foreach (var (type, repository, expected) in new (string, string, string[])[]
        {
            ("Maven2", "maven-hosted", ["com.example/demo 1.0.0", "com.example/demo 1.1.0", "com.example/demo 1.2.0"]),
            ("PyPI", "pypi-hosted", ["foo-bar 1.0.0 file=foo_bar-1.0.0-py3-none-any.whl", "foo-bar 1.1.0 file=foo_bar-1.1.0-py3-none-any.whl"]),
            ("Debian2", "apt-hosted", ["hello 1.0-1 arch=amd64&distro=bookworm"]),
            ("Cargo", "cargo-hosted", ["hello 0.1.0"]),
        })
        {
            var feed = NewFeed<Feed>(type);
            var (row, log) = await ImportAsync(feed, service, new SonaImportOptions { RepositoryName = repository });
            Assert.True(row.ExecutionStatus_Code == "S", string.Join("\n", log.Select(l => l.Text)));
            Assert.Equal(expected, PackagesOf(feed));
        }
    }

    /// <summary>
    /// Azure's hosts are fixed in the code, so the program runs with its proxy setting at the stand-in, which answers CONNECT
    /// for those hosts itself with a certificate of its own CA (trusted by the program through SSL_CERT_FILE).
    /// </summary>
    [Fact]
    public async Task AzureImport_ThroughTheProxySetting_SkipsUpstreamPackages()
    {
        var root = Folder(null, "shared", ("Acme.Lib.1.0.0.nupkg", FeedTypesNuGetNpmPypiMavenRubyGemsTests.Nupkg("Acme.Lib", "1.0.0").ToArray()), ("_upstream/Newtonsoft.Json.13.0.1.nupkg", FeedTypesNuGetNpmPypiMavenRubyGemsTests.Nupkg("Newtonsoft.Json", "13.0.1").ToArray()),
            ("com/example/demo/1.0.0/demo-1.0.0.pom", Encoding.UTF8.GetBytes(FeedTypesNuGetNpmPypiMavenRubyGemsTests.Pom("demo", "1.0.0"))));
        // The proxy gets the server script, the root and the values "acme" and "pat123". The first
        // two services send those values, and the third sends a wrong key.
        using var proxy = new FixedHostProxy("azure_api.py", root, "acme", "pat123");
        var nuget = NewFeed<Feed>("NuGet");
        var maven = NewFeed<Feed>("Maven2");
        var options = new AzureImportOptions { FeedName = "shared", FeedId = "shared" };
        // All three imports are queued before the program starts: NuGet and Maven from the same
        // folder, then NuGet again with the wrong key.
        int[] ids = [QueueImport(nuget, new AzureImportService { ServiceUrl = "acme", APIKey = "pat123" }, options),
            QueueImport(maven, new AzureImportService { ServiceUrl = "acme", APIKey = "pat123" }, options),
            QueueImport(nuget, new AzureImportService { ServiceUrl = "acme", APIKey = "wrong" }, options)];

        // The program is started with "run" and picks up the queued rows. Kill(true) in finally
        // ends its whole process tree.
        using var program = proxy.Start(TestDatabase.ProgramPath, [], "run");
        try
        {
            var rows = new List<Tables.Executions_Extended>();
            foreach (var id in ids)
                rows.Add(await WaitForCompletionAsync(id));
            Assert.True(rows[0].ExecutionStatus_Code == "S", string.Join("\n", GetLog(ids[0]).Select(l => l.Text)));
            Assert.True(rows[1].ExecutionStatus_Code == "S", string.Join("\n", GetLog(ids[1]).Select(l => l.Text)));
            Assert.Equal("E", rows[2].ExecutionStatus_Code);
            Assert.Contains(GetLog(ids[2]), l => l.Level == 30 && l.Text.Contains("401"));
        }
        finally
        {
            program.Kill(true);
            program.WaitForExit();
        }
        // Checked after the program has exited: the nupkg under _upstream is skipped, leaving only
        // Acme.Lib. The failed third import added nothing to the NuGet feed.
        Assert.Equal(["Acme.Lib 1.0.0"], PackagesOf(nuget));
        Assert.Equal(["com.example/demo 1.0.0"], PackagesOf(maven));
    }
}
