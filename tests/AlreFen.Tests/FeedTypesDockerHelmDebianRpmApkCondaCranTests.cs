/*
 * Integration tests that run each feed class through its jobs against the test database, using
 * packages built by the nested Packages class. CommonJobsAsync drives the shared canonical path:
 * add, get, search, download, unlist and relist. DeleteAsync removes a package and checks that it
 * is gone. Each test then checks what belongs to its format, such as Debian indexes and Release
 * files, signed APK indexes, Conda repodata, RPM repodata, and Docker uploads and tags. Every test
 * calls Init first and belongs to the AlreFenCore collection, so xUnit runs it one after another
 * with the other tests of that collection.
 */
using System.Formats.Tar;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Executions;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Apk;
using Privobex.AlreFen.Feeds.Conda;
using Privobex.AlreFen.Feeds.Cran;
using Privobex.AlreFen.Feeds.Debian;
using Privobex.AlreFen.Feeds.Debian2;
using Privobex.AlreFen.Feeds.Docker;
using Privobex.AlreFen.Feeds.Helm;
using Privobex.AlreFen.Feeds.Rpm;
using Xunit;

namespace AlreFen.Tests;

/// <summary>
/// The jobs of the Docker, Helm, Debian, Debian2, RPM, APK, Conda and CRAN feed types through the real classes
/// against the test database, on packages built here.
/// </summary>
[Collection("AlreFenCore")]
public class FeedTypesDockerHelmDebianRpmApkCondaCranTests
{
    /// <summary>
    /// Each test calls this before creating feeds.
    /// </summary>
    private static void Init() => TestDatabase.InitCore();

    /// <summary>Install, get, search, download, unlist/list and delete through the canonical feed.</summary>
    private static async Task<PackageVersionId> CommonJobsAsync(dynamic feed, byte[] package, PackageInstallContext? context = null)
    {
        // The feed is dynamic so that one helper can call the AddPackageAsync of each feed class.
        // Arguments are spelled out because a default literal cannot be passed to a dynamically
        // dispatched call. The id returned here is reused by every later step.
        PackageVersionId id = await feed.AddPackageAsync(new MemoryStream(package), InstallPackageOptions.Default, context, null, true, default(CancellationToken));
        var canonical = (IStandardCanonicalPackageFeed)feed;
        var found = await canonical.GetPackageAsync(id, true, default);
        Assert.NotNull(found);
        // A search on the package's own name must find at least one result.
        ResultSetWithErrors<BrowsablePackageInfo> search = await feed.SearchPackagesAsync(id.Name.Name, 10, true);
        Assert.NotEmpty(search.Results);
        // The downloaded bytes must equal the uploaded package byte for byte, so the feed stores
        // the file unchanged.
        using (var download = await canonical.OpenLocalPackageAsync(found!, default, default))
        {
            var copy = new MemoryStream();
            await download.CopyToAsync(copy);
            Assert.Equal(package, copy.ToArray());
        }

        // The package is unlisted and the change is checked, then it is relisted so that callers
        // get back a listed package.
        await feed.SetPackageStatusAsync(id, new PackageStatus(Listed: false), default(CancellationToken));
        Assert.False((await canonical.GetPackageAsync(id, true, default))!.Listed);
        await feed.SetPackageStatusAsync(id, new PackageStatus(Listed: true), default(CancellationToken));
        return id;
    }

    /// <summary>
    /// The delete must leave no package behind, checked through the canonical lookup.
    /// </summary>
    private static async Task DeleteAsync(dynamic feed, PackageVersionId id)
    {
        await feed.DeletePackageAsync(id, false, null, default(CancellationToken));
        Assert.Null(await ((IStandardCanonicalPackageFeed)feed).GetPackageAsync(id, true, default));
    }

    /// <summary>
    /// Covers a Debian2 package from upload to a signed Release. The install context chooses the
    /// distribution and component, and those reappear in the qualifier, the pool path and the
    /// Release file.
    /// </summary>
    [Fact]
    public async Task Debian2_InstallIndexReleaseAndSign()
    {
        Init();
        var feed = NewFeed<Debian2Feed>("Debian2");
        // A new Debian2 feed already holds a signing key ring.
        Assert.NotNull(feed.FeedConfig.FeedSigningKeyRing);
        var deb = Packages.Deb("hello3", "1:2.10-3", "amd64");
        var id = await CommonJobsAsync(feed, deb, new PackageInstallContext { Distribution = "bookworm", Component = "main" });
        // The qualifier joins the architecture from the control file with the distribution from
        // the install context.
        Assert.Equal("arch=amd64&distro=bookworm", id.Qualifier.ToString());

        var index = new MemoryStream();
        // Builds the Packages index for bookworm/main/amd64. The index must carry the pool file
        // name, with the epoch kept in the file name, and the SHA-256 of the exact uploaded bytes.
        await feed.WritePackageIndexAsync(index, "bookworm", "main", "amd64");
        var packages = Encoding.UTF8.GetString(index.ToArray());
        Assert.Contains("Package: hello3\n", packages);
        Assert.Contains("Filename: pool/bookworm/main/amd64/hello3/hello3_1:2.10-3_amd64.deb\n", packages);
        Assert.Contains("SHA256: " + Convert.ToHexStringLower(SHA256.HashData(deb)) + "\n", packages);

        var release = await DebianReleaseFile.BuildAsync(feed, "bookworm");
        var releaseText = new StreamReader(release.OpenReleaseFile()).ReadToEnd();
        Assert.Contains("Components: main", releaseText);
        // The Release file must list the SHA-256 of the index bytes written above, followed by a
        // space.
        Assert.Contains(Convert.ToHexStringLower(SHA256.HashData(index.ToArray())) + " ", releaseText);
        Assert.True(release.TryGetPackageIndex("main", "amd64", out _));

        // Loads the feed's stored secret key with a null passphrase. It signs the Release text
        // with SHA-512 and verifies the result with the matching public key, which shows the key
        // ring holds a usable key pair.
        var ring = new PgpSecretKeyRingBundle(feed.FeedConfig.FeedSigningKeyRing);
        var key = ring.GetKeyRings().Cast<PgpSecretKeyRing>().Single().GetSecretKey();
        var generator = new PgpV3SignatureGenerator(key.PublicKey.Algorithm, HashAlgorithmTag.Sha512);
        generator.InitSign(0x01, key.ExtractPrivateKeyRaw(null));
        var releaseBytes = Encoding.UTF8.GetBytes(releaseText);
        generator.Update(releaseBytes);
        var signature = generator.Generate();
        signature.InitVerify(key.PublicKey);
        signature.Update(releaseBytes);
        Assert.True(signature.Verify());

        await DeleteAsync(feed, id);
    }

    [Fact]
    public async Task LegacyDebian_InstallListAndSign()
    {
        Init();
        // A 2048-bit key is generated and given to the legacy feed as its secret keys, so that
        // Sign has a key to use.
        var keys = new Privobex.AlreFen.Signing.PgpKeyCollection { Privobex.AlreFen.Signing.PgpKey.Generate(2048, "legacy@alrefen") }.Encode();
        var feed = NewFeed<DebianFeed>("Debian", new Privobex.AlreFen.Feeds.Debian.DebianFeedConfig { SecretKeys = keys });
        // The legacy feed installs by component name rather than through the canonical
        // AddPackageAsync.
        await feed.InstallPackageAsync("main", new MemoryStream(Packages.Deb("hello3", "2.0-1", "amd64")), InstallPackageOptions.Default);
        var all = await feed.GetAllPackagesAsync();
        Assert.Equal("hello3", Assert.Single(all).Name);
        Assert.NotNull(await feed.TryGetPackageVersionAsync("main", "hello3", "amd64", "2.0-1"));
        Assert.Contains("main", feed.ListComponents());
        // a version that is not stored locally: nothing to delete
        await ((IBrowsablePackageFeed)feed).DeletePackageAsync(new BrowsablePackageId("main", "hello3:amd64", PackageVersion<DebianVersion>.Parse("9.9-1")), false);
        Assert.NotNull(await feed.TryGetPackageVersionAsync("main", "hello3", "amd64", "2.0-1"));

        // A clear-signed message declares SHA-512, and a text line starting with '-' is
        // dash-escaped to "- -".
        var signed = Encoding.ASCII.GetString(feed.Sign(Encoding.UTF8.GetBytes("Suite: stable\n-dash line\n"), false));
        Assert.StartsWith("-----BEGIN PGP SIGNED MESSAGE-----\nHash: SHA512\n\nSuite: stable\n- -dash line\n", signed);
        // Line endings are normalized first so that the check does not depend on how the armor
        // ends lines.
        Assert.EndsWith("-----END PGP SIGNATURE-----\n", signed.Replace("\r\n", "\n"));

        // The detached, armored signature is parsed back and must verify against the feed's only
        // public key over the exact signed bytes.
        var detached = feed.Sign(Encoding.UTF8.GetBytes("Suite: stable\n"), true);
        var sig = ((PgpSignatureList)new PgpObjectFactory(new ArmoredInputStream(new MemoryStream(detached))).NextPgpObject())[0];
        sig.InitVerify(feed.PublicKeys!.GetKeyRings().Cast<PgpPublicKeyRing>().Single().GetPublicKey());
        sig.Update(Encoding.UTF8.GetBytes("Suite: stable\n"));
        Assert.True(sig.Verify());
        Assert.Equal(HashAlgorithmTag.Sha512, sig.HashAlgorithm);
    }

    /// <summary>Size and checksum fields written in the package's own control file do not replace those of the uploaded file.</summary>
    [Fact]
    public async Task LegacyDebian_InstallKeepsComputedSizeAndHashes()
    {
        // The control file claims a size of 1 and digests of 00. The stored package must report
        // the length and digests of the actual .deb bytes instead.
        Init();
        var feed = NewFeed<DebianFeed>("Debian");
        var deb = Packages.Deb("hello3", "2.0-1", "amd64", "Size: 1\nMD5sum: 00\nSHA256: 00\n");
        await feed.InstallPackageAsync("main", new MemoryStream(deb), InstallPackageOptions.Default);
        var package = await feed.TryGetPackageVersionAsync("main", "hello3", "amd64", "2.0-1");
        Assert.Equal(deb.Length, package!.Size);
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(deb)), package.Sha256!.ToString());
        Assert.Equal(Convert.ToHexStringLower(MD5.HashData(deb)), package.Md5!.ToString());
        // the same digests as the package info reports them
        var info = (IBasicPackageInfo)package;
        Assert.Equal(MD5.HashData(deb), info.GetPackageHash(PackageHashAlgorithm.MD5));
        Assert.Equal(SHA256.HashData(deb), info.GetPackageHash(PackageHashAlgorithm.SHA256));
    }

    /// <summary>
    /// A chart with two images in values.yaml. The index and the extracted image list are checked,
    /// and the images must come back in the order they appear in the file.
    /// </summary>
    [Fact]
    public async Task Helm_InstallIndexYamlAndImages()
    {
        Init();
        var feed = NewFeed<HelmFeed>("Helm");
        var id = await CommonJobsAsync(feed, Packages.HelmChart());
        var yaml = new StringWriter();
        // The index document is saved as YAML text, and the chart name key and its version must
        // appear in it.
        new YamlDotNet.RepresentationModel.YamlStream(await feed.BuildIndexYamlAsync(null, default)).Save(yaml, false);
        Assert.Contains("mychart:", yaml.ToString());
        Assert.Contains("version: 1.2.0", yaml.ToString());
        var images = await feed.GetContainerImagesFromValuesYamlAsync((await feed.GetPackageAsync(id, true, default))!, default);
        Assert.Equal(["library/nginx", "busybox"], images.Select(i => i.RepositoryName));
        await DeleteAsync(feed, id);
    }

    [Fact]
    public async Task Cran_InstallAndPackagesIndex()
    {
        Init();
        var feed = NewFeed<CranFeed>("CRAN");
        // A source tarball whose DESCRIPTION sits under the package directory, as in an R source
        // package.
        var id = await CommonJobsAsync(feed, Packages.TarGz(("mypkg/DESCRIPTION", "Package: mypkg\nVersion: 0.1.2\nTitle: Test\nLicense: MIT + file LICENSE\nImports: stats\n"), ("mypkg/R/f.R", "f <- 1\n")));
        var index = new MemoryStream();
        // The PACKAGES index must start the entry with Package then Version, and must include an
        // MD5 checksum.
        await feed.WritePackageIndexAsync(index);
        var text = Encoding.UTF8.GetString(index.ToArray());
        Assert.Contains("Package: mypkg\nVersion: 0.1.2\n", text);
        Assert.Contains("MD5sum: ", text);
        await DeleteAsync(feed, id);
    }

    [Fact]
    public async Task Apk_InstallSignedIndexAndChecksums()
    {
        Init();
        var feed = NewFeed<ApkFeed>("APK");
        // ControlSha1 is the SHA-1 of the gzip control segment exactly as it appears in the .apk.
        var (apk, controlSha1) = Packages.Apk();
        var id = await CommonJobsAsync(feed, apk);
        // The package is found by its conventional file name, and its checksum must be "Q1"
        // followed by the base64 of that control-segment SHA-1.
        var byName = await feed.GetPackageFromFileNameAsync("x86_64", "hello-apk-2.12.1-r0.apk");
        Assert.Equal("Q1" + Convert.ToBase64String(controlSha1), byName!.Checksum);

        var index = new MemoryStream();
        // The binary APKINDEX is written as a gzip signature member followed by a gzip data
        // member.
        await feed.WriteApkIndexBinaryAsync("x86_64", index);
        var bytes = index.ToArray();
        // first gzip member: the signature over the SHA-1 of the second (data) member
        var (signatureTar, dataStart) = Packages.FirstGzipMember(bytes);
        // dataStart points just past the first member's trailer, so this slice is the whole data
        // member.
        var data = bytes[dataStart..];
        // The signature is the first entry's body: its size is the 11 octal digits at offset 124
        // of the tar header, and the body starts after the 512-byte header.
        var signature = signatureTar.AsSpan(512, (int)Convert.ToInt64(Encoding.ASCII.GetString(signatureTar, 124, 11), 8)).ToArray();
        using var rsa = RSA.Create();
        // The check uses the feed's stored RSA key with SHA-1 and PKCS#1 v1.5 padding over the raw
        // gzip bytes of the data member.
        rsa.ImportRSAPrivateKey(feed.FeedConfig.FeedSigningRsaKey, out _);
        Assert.True(rsa.VerifyData(data, signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
        // The data member is a gzip tar holding an APKINDEX entry. The entry must list name,
        // version and architecture in that order, plus the same Q1 checksum.
        var apkIndex = Encoding.UTF8.GetString(Packages.ReadTar(new GZipStream(new MemoryStream(data), CompressionMode.Decompress))["APKINDEX"]);
        Assert.Contains("P:hello-apk\nV:2.12.1-r0\nA:x86_64\n", apkIndex);
        Assert.Contains("C:Q1" + Convert.ToBase64String(controlSha1) + "\n", apkIndex);
        await DeleteAsync(feed, id);
    }

    [Fact]
    public async Task Conda_InstallRepoDataAndChannelData()
    {
        Init();
        var feed = NewFeed<CondaFeed>("Conda");
        // The canonical path runs on a .tar.bz2 package, and then a .conda (v2) package of the
        // next version is added directly.
        var id = await CommonJobsAsync(feed, Packages.CondaTarBz2("1.0.1", "py_0"));
        PackageVersionId id2 = await feed.AddPackageAsync(new MemoryStream(Packages.CondaV2("1.0.2", "py_1")));
        // The last qualifier part records the archive type of the v2 package.
        Assert.Equal("type=conda", id2.Qualifier.ToString()!.Split('&').Last());

        var repodata = new MemoryStream();
        // repodata for noarch keeps .tar.bz2 entries under "packages" and .conda entries under
        // "packages.conda", each keyed by file name.
        await feed.WriteRepoDataAsync("noarch", repodata, default);
        var json = JsonDocument.Parse(repodata.ToArray()).RootElement;
        Assert.True(json.GetProperty("packages").TryGetProperty("mycpkg-1.0.1-py_0.tar.bz2", out var entry));
        Assert.Equal("python >=3.8", entry.GetProperty("depends")[0].GetString());
        Assert.True(json.GetProperty("packages.conda").TryGetProperty("mycpkg-1.0.2-py_1.conda", out _));
        // Channel data must give a single entry whose version is the higher of the two uploads.
        Assert.Equal("1.0.2", Assert.Single(await feed.GetChannelDataAsync(default)).Version);
        // the stored package reads back as a .tar.bz2 (qualifier "type")
        Assert.EndsWith(".tar.bz2", (await feed.GetPackageAsync(id, true, default))!.FileName);
        await DeleteAsync(feed, id);
    }

    [Fact]
    public async Task Rpm_InstallWithEpochAndRepoData()
    {
        Init();
        var feed = NewFeed<RpmFeed>("RPM");
        // Epoch 0 runs through the canonical path. The same name and version with epoch 2 must get
        // a different id whose version starts with "2:".
        var id = await CommonJobsAsync(feed, Packages.Rpm(0));
        PackageVersionId id2 = await feed.AddPackageAsync(new MemoryStream(Packages.Rpm(2)));
        Assert.NotEqual(id, id2);
        Assert.StartsWith("2:", id2.Version);
        // A file name that includes "2:" resolves to the epoch-2 package, while a name with no
        // epoch resolves to the epoch-0 one.
        Assert.Equal(id2, (await feed.GetLocalPackageFromFileNameAsync("hellorpm-2:1.0-1.x86_64.rpm"))!.PUrl);
        Assert.Equal(id, (await feed.GetLocalPackageFromFileNameAsync("hellorpm-1.0-1.x86_64.rpm"))!.PUrl);
        // EnsureIndexAsync must return exactly the three repodata types, checked in sorted order.
        var data = (await feed.EnsureIndexAsync()).ToList();
        Assert.Equal(["filelists", "other", "primary"], data.Select(d => d.DataType_Name).Order());
        // The setting is read back through a fresh Feed.GetFeed lookup, so the test checks the
        // stored value and not only the object in memory.
        feed.ManageKeysAutomatically = false;
        Assert.False(((RpmFeed)Feed.GetFeed(feed.FeedId)!).ManageKeysAutomatically);
        await DeleteAsync(feed, id);
    }

    /// <summary>A stored package without a SHA-256 (one imported from a legacy feed) still gets its entries in other and filelists.</summary>
    [Fact]
    public async Task Rpm_RepoDataOfAPackageWithoutSha256()
    {
        // Only one package is added, so clearing its SHA-256 through raw SQL must touch exactly
        // one row.
        Init();
        var feed = NewFeed<RpmFeed>("RPM");
        await feed.AddPackageAsync(new MemoryStream(Packages.Rpm(0)));
        using (var conn = new Npgsql.NpgsqlConnection(SharedConfig.PostgresConnectionString))
        {
            conn.Open();
            using var cmd = new Npgsql.NpgsqlCommand("UPDATE \"FeedPackageVersions\" SET \"Hash_SHA256_Bytes\" = NULL WHERE \"Feed_Id\" = @id", conn);
            cmd.Parameters.AddWithValue("id", feed.FeedId);
            Assert.Equal(1, cmd.ExecuteNonQuery());
        }
        // Each repodata file is opened at repodata/{sha256 hex}-{type}.xml.gz. Every file must
        // mention the package and must contain no empty pkgid.
        foreach (var d in await feed.EnsureIndexAsync())
        {
            using var gz = new GZipStream((await feed.FileSystem.OpenReadAsync($"repodata/{Convert.ToHexStringLower(d.SHA256_Bytes!)}-{d.DataType_Name}.xml.gz"))!, CompressionMode.Decompress);
            var xml = new StreamReader(gz).ReadToEnd();
            Assert.Contains("hellorpm", xml);
            Assert.DoesNotContain("pkgid=\"\"", xml);
        }
    }

    [Fact]
    public async Task Docker_PushPullTagsScanPromoteAndCollect()
    {
        Init();
        // Layer scanning and strict versioning are turned on for the source feed only, while the
        // target feed uses the defaults.
        var feed = NewFeed<DockerFeed>("Docker", new DockerFeedConfig { EnableLayerScanning = true, EnableStrictVersioning = true });
        var target = NewFeed<DockerFeed>("Docker");
        var image = Packages.DockerImage();
        // A chunked upload sends the blob as two halves. For example, a 101-byte blob is sent as
        // 50 then 51 bytes. Either way, verification must report the full length.
        async Task Upload(byte[] blob, string mediaType, bool chunked)
        {
            string upload;
            if (chunked)
            {
                upload = await feed.CreateUploadAsync(new MemoryStream());
                await feed.WriteBlobChunkAsync(upload, new MemoryStream(blob, 0, blob.Length / 2));
                await feed.WriteBlobChunkAsync(upload, new MemoryStream(blob, blob.Length / 2, blob.Length - blob.Length / 2));
            }
            else
            {
                upload = await feed.CreateUploadAsync(new MemoryStream(blob));
            }
            Assert.Equal(blob.Length, await feed.VerifyAndInstallBlobUpload(upload, Packages.Digest(blob), mediaType));
        }

        await Upload(image.Layer1, "application/vnd.docker.image.rootfs.diff.tar.gzip", false);
        await Upload(image.Layer2, "application/vnd.docker.image.rootfs.diff.tar.gzip", true);
        await Upload(image.Config, "application/vnd.docker.container.image.v1+json", false);
        // Three arbitrary bytes checked against the config's digest must throw DockerException.
        var wrong = await feed.CreateUploadAsync(new MemoryStream([1, 2, 3]));
        await Assert.ThrowsAsync<DockerException>(() => feed.VerifyAndInstallBlobUpload(wrong, Packages.Digest(image.Config), "x"));

        var manifest = new DockerManifest(image.Manifest);
        // All blobs the manifest refers to were uploaded above, so none may be reported missing.
        Assert.Empty(await feed.GetMissingBlobsAsync(manifest));
        // The returned digest must be the SHA-256 of the manifest bytes as uploaded. The manifest
        // list is then stored under its own tag.
        var digest = await feed.CreateManifestAsync(manifest, "test/app", "1.2.3");
        Assert.Equal(Packages.Digest(image.Manifest), digest);
        await feed.CreateManifestAsync(new DockerManifest(image.List), "test/app", "multi");

        var stored = await feed.GetImageAsync("test/app", new DockerImageReference("1.2.3"));
        Assert.Equal(digest.ToString(), stored!.Image_Digest);
        var tags = (await feed.GetRepositoryTagsAsync("test/app", false)).Select(t => t.Tag_Name).ToList();
        // Tag 1.2.3 must bring at least the tags 1.2, 1 and latest, checked as a superset of the
        // listed tags.
        Assert.Superset(new HashSet<string> { "1.2.3", "1.2", "1", "latest", "multi" }, tags.ToHashSet());
        Assert.Contains((await feed.GetRepositoriesAsync(null)).Results, r => r.Repository_Name == "test/app");
        Assert.NotNull(await feed.GetContainerConfigFileAsync(Packages.Digest(image.Config)));

        // Scanning finds musl in the APK database of layer 1 and libc6 in the dpkg status of layer
        // 2. removed-pkg is absent because its status is deinstall.
        var scanned = await DB.DockerImages_GetImagePackagesAsync(stored.DockerImage_Id);
        Assert.Contains(scanned, p => p.PackageType_Name == "apk" && p.Package_Name == "musl");
        Assert.Contains(scanned, p => p.PackageType_Name == "deb" && p.Package_Name == "libc6");
        Assert.DoesNotContain(scanned, p => p.Package_Name == "removed-pkg");

        // Promotion copies the image by tag into the second feed.
        await feed.PromoteImageAsync("test/app", "1.2.3", target, "test", "tester");
        Assert.NotNull(await target.GetImageAsync("test/app", new DockerImageReference("1.2.3")));

        // An unreferenced blob is uploaded just before garbage collection. Collection must remove
        // it and keep the layers referenced by the stored manifest.
        var junk = Encoding.ASCII.GetBytes(Unique("junk"));
        await Upload(junk, "application/octet-stream", false);
        await DockerFeed.GarbageCollectAsync(feed.FeedId, Privobex.Diagnostics.LogSinkShim.Null);
        Assert.False(await feed.HasBlobAsync(Packages.Digest(junk)));
        Assert.True(await feed.HasBlobAsync(Packages.Digest(image.Layer1)));
    }

    [Fact]
    public async Task Executions_ScanRebuildVerifyMigrateImportAndChecksums()
    {
        Init();
        // The base URL is set before any execution runs.
        AlreFenConfig.Web.BaseUrl = "http://localhost:8624/";
        var docker = NewFeed<DockerFeed>("Docker");
        var image = Packages.DockerImage();
        // The blobs are uploaded with a generic media type before the manifest that refers to them
        // is created.
        foreach (var blob in new[] { image.Layer1, image.Layer2, image.Config })
            await docker.VerifyAndInstallBlobUpload(await docker.CreateUploadAsync(new MemoryStream(blob)), Packages.Digest(blob), "application/octet-stream");
        await docker.CreateManifestAsync(new DockerManifest(image.Manifest), "test/app", "1.0");
        var helm = NewFeed<HelmFeed>("Helm");
        await helm.AddPackageAsync(new MemoryStream(Packages.HelmChart()));
        var legacy = NewFeed<DebianFeed>("Debian");
        await legacy.InstallPackageAsync("main", new MemoryStream(Packages.Deb("hello3", "1.0-1", "amd64")), InstallPackageOptions.Default);
        var migrated = NewFeed<Debian2Feed>("Debian2");
        var drop = NewFeed<CranFeed>("CRAN");
        // A uniquely named drop folder holds one CRAN source tarball for the import execution to
        // pick up.
        var dropPath = Path.Combine(Path.GetTempPath(), Unique("drop"));
        Directory.CreateDirectory(dropPath);
        File.WriteAllBytes(Path.Combine(dropPath, "mypkg_0.1.2.tar.gz"), Packages.TarGz(("mypkg/DESCRIPTION", "Package: mypkg\nVersion: 0.1.2\nLicense: MIT\n")));

        // One after the other: run side by side, the Docker rebuild and verification would rewrite the same image's layers at once.
        var executions = new List<Tables.Executions_Extended>();
        foreach (var e in new ManualExecution[]
        {
            new ScanDockerBlobsExecution { FeedId = docker.FeedId },
            new RebuildDockerMetadataExecution(),
            new VerifyFeedExecution { FeedId = docker.FeedId },
            new RebuildHelmChartMetadataExecution(),
            new MigrateDebianFeedExecution { FromFeedIds = [legacy.FeedId], ToFeedId = migrated.FeedId },
            new ImportFromPathExecuion { FeedId = drop.FeedId, ImportPath = dropPath },
            new GenerateApkChecksumsExecution(),
        })
            executions.Add((await RunAsync(e)).Row);
        // the scheduled task, as the scheduler queues it (mode "T")
        executions.Add((await RunQueuedAsync(ExecutionTests.QueueScheduledTask("DockerGarbageCollection"))).Row);

        // Each execution, including the queued scheduled one, must end with status code S or W.
        foreach (var e in executions)
            Assert.Contains(e.ExecutionStatus_Code, new[] { "S", "W" });
        // Migration must create distributions in the target Debian2 feed. The Docker image must
        // have scanned packages, and the dropped tarball must now be a package in the CRAN feed.
        Assert.NotEmpty(migrated.GetDistros());
        Assert.NotEmpty(await DB.DockerImages_GetImagePackagesAsync((await docker.GetImageAsync("test/app", new DockerImageReference("1.0")))!.DockerImage_Id));
        Assert.NotNull(await drop.GetPackageAsync(new PackageVersionId(new PackageNameId(FeedType.Cran, "mypkg"), "0.1.2"), true, default));
    }

    // Promotion and verification are shared by the canonical feeds; RPM (own storage path of a row) and Debian2 (own install context) branch off,
    // and Romp is a Universal feed under its own type name (its packages are pkg:upack).
    public static TheoryData<string> CanonicalTypes => new() { "Helm", "RPM", "Debian2", "Romp" };

    [Theory]
    [MemberData(nameof(CanonicalTypes))]
    public async Task Promote_AndVerifyFeed(string type)
    {
        Init();
        // The switch picks a package of each type's format, and Debian2 takes the default branch.
        byte[] package = type switch
        {
            "Helm" => Packages.HelmChart(),
            "RPM" => Packages.Rpm(0),
            "Romp" => FeedTypesUniversalVsixBowerComposerCargoPubConanTerraformTests.UPack("acme", "hello", "1.0.0"),
            _ => Packages.Deb("hello3", "1.0-1", "amd64"),
        };
        dynamic feed = NewFeed<Feed>(type);
        dynamic target = NewFeed<Feed>(type);
        // Only Debian2 gets an install context, with bookworm as the distribution.
        PackageVersionId id = await feed.AddPackageAsync(new MemoryStream(package), InstallPackageOptions.Default, type == "Debian2" ? new PackageInstallContext { Distribution = "bookworm" } : null, null, true, default(CancellationToken));
        // The browsable id is rebuilt from the canonical id's group, name and version for the
        // promotion options.
        await ((IPromotionFeed)feed).PromotePackageAsync(new PromotionOptions { PackageId = new BrowsablePackageId(id.Name.Group, id.Name.Name, id.ToVersion()!), Comments = "test", PromotedBy = "tester" }, (Feed)target);
        Assert.NotNull(await ((IStandardCanonicalPackageFeed)target).GetPackageAsync(id, false, default));

        // A verification run over the source feed after the promotion must end with status code S.
        Assert.Equal("S", (await RunAsync(new VerifyFeedExecution { FeedId = (int)feed.FeedId })).Row.ExecutionStatus_Code);
    }

    /// <summary>Packages and images built to their formats.</summary>
    internal static class Packages
    {
        /// <summary>
        /// The digest in "sha256:" plus lowercase hex form, which is how the manifests built below
        /// refer to blobs.
        /// </summary>
        public static DockerDigest Digest(byte[] b) => DockerDigest.Parse("sha256:" + Convert.ToHexStringLower(SHA256.HashData(b)));

        /// <summary>
        /// Writes ustar entries with a fixed modification time so that the tar bytes, and the
        /// digests built from them, come out the same on every call.
        /// </summary>
        public static byte[] Tar(params (string Name, byte[] Data)[] files)
        {
            using var buffer = new MemoryStream();
            using (var tar = new TarWriter(buffer, TarEntryFormat.Ustar, leaveOpen: true))
            {
                foreach (var (name, data) in files)
                    tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(data), ModificationTime = DateTimeOffset.FromUnixTimeSeconds(1700000000) });
            }
            return buffer.ToArray();
        }
        public static byte[] Gzip(byte[] data)
        {
            using var o = new MemoryStream();
            using (var gz = new GZipStream(o, CompressionLevel.Optimal, leaveOpen: true))
                gz.Write(data);
            return o.ToArray();
        }
        /// <summary>
        /// Encodes each text as UTF-8 before building the tar and compressing it with gzip.
        /// </summary>
        public static byte[] TarGz(params (string Name, string Text)[] files) => Gzip(Tar(files.Select(f => (f.Name, Encoding.UTF8.GetBytes(f.Text))).ToArray()));
        /// <summary>
        /// Reads entries into a map by name, with an empty array for entries that have no data
        /// stream. A repeated name keeps the last entry.
        /// </summary>
        public static Dictionary<string, byte[]> ReadTar(Stream s)
        {
            var result = new Dictionary<string, byte[]>();
            using var reader = new TarReader(s);
            while (reader.GetNextEntry() is { } e)
            {
                var m = new MemoryStream();
                e.DataStream?.CopyTo(m);
                result[e.Name] = m.ToArray();
            }
            return result;
        }

        /// <summary>
        /// Builds the same ar layout as the rules tests, with gzip members only. extraControl is
        /// placed before Description, so the multi-line description stays the last field.
        /// </summary>
        public static byte[] Deb(string name, string version, string arch, string extraControl = "")
        {
            var members = new (string Name, byte[] Data)[]
            {
                ("debian-binary", "2.0\n"u8.ToArray()),
                ("control.tar.gz", TarGz(("./control", $"Package: {name}\nVersion: {version}\nArchitecture: {arch}\nMaintainer: T <t@example.com>\nDepends: libc6 (>= 2.34)\n{extraControl}Description: greeting\n more\n"))),
                ("data.tar.gz", TarGz(("./usr/share/doc/" + name + "/README", "hi\n"))),
            };
            var deb = new MemoryStream();
            deb.Write("!<arch>\n"u8);
            foreach (var (n, d) in members)
            {
                // The 60-byte ar member header has columns of 16, 12, 6, 6, 8 and 10 characters
                // and ends with the two-byte terminator.
                deb.Write(Encoding.ASCII.GetBytes($"{n,-16}{0,-12}{0,-6}{0,-6}{"100644",-8}{d.Length,-10}`\n"));
                deb.Write(d);
                // A member of odd length gets one newline pad byte so that the next header starts
                // on an even offset.
                if ((d.Length & 1) != 0)
                    deb.WriteByte((byte)'\n');
            }
            return deb.ToArray();
        }

        public static byte[] HelmChart() => TarGz(
            ("mychart/Chart.yaml", "apiVersion: v2\nname: mychart\nversion: 1.2.0\nappVersion: \"3.4\"\ndescription: A test chart\n"),
            ("mychart/values.yaml", "image:\n  repository: library/nginx\n  tag: \"1.25\"\nsidecarImage:\n  repository: busybox\n  tag: latest\n"));

        /// <summary>An APK v2 package: signature, control (.PKGINFO, no end-of-archive blocks) and data gzip members.</summary>
        public static (byte[] Apk, byte[] ControlSha1) Apk(string name = "hello-apk", string version = "2.12.1-r0")
        {
            // Drops trailing all-zero 512-byte blocks before compressing, so that the gzip
            // segments can be joined and read as one tar stream.
            static byte[] Segment(byte[] tar)
            {
                int end = tar.Length;
                while (end >= 512 && tar.AsSpan(end - 512, 512).IndexOfAnyExcept((byte)0) < 0)
                    end -= 512;
                return Gzip(tar[..end]);
            }
            // The .PKGINFO lines are "key = value" pairs, and the name, version and arch values
            // reappear in the expected APKINDEX.
            var pkginfo = Encoding.UTF8.GetBytes($"pkgname = {name}\npkgver = {version}\npkgdesc = A greeter\nurl = https://example.com\nbuilddate = 1700000000\nsize = 61440\narch = x86_64\nlicense = MIT\ndepend = musl\n");
            var signature = Segment(Tar((".SIGN.RSA.test.rsa.pub", new byte[256])));
            var control = Segment(Tar((".PKGINFO", pkginfo)));
            var data = Gzip(Tar(("usr/bin/hello", "#!/bin/sh\n"u8.ToArray())));
            // The package is the three gzip segments joined together. The returned SHA-1 covers
            // only the compressed control segment.
            return ([.. signature, .. control, .. data], SHA1.HashData(control));
        }
        /// <summary>
        /// Inflates the first gzip member of a series of joined members and returns its content
        /// with the offset of the next member.
        /// </summary>
        public static (byte[] Tar, int End) FirstGzipMember(byte[] bytes)
        {
            // gzip members are read one at a time by inflating with a raw deflate decoder
            var inflater = new ICSharpCode.SharpZipLib.Zip.Compression.Inflater(true);
            // Skips a 10-byte gzip header and assumes the member has no optional header fields.
            inflater.SetInput(bytes, 10, bytes.Length - 10);
            var output = new MemoryStream();
            var buffer = new byte[4096];
            while (!inflater.IsFinished)
                output.Write(buffer, 0, inflater.Inflate(buffer));
            // RemainingInput counts the bytes after the deflate data. Adding the 8-byte gzip
            // trailer gives the offset where the next member starts.
            return (output.ToArray(), bytes.Length - inflater.RemainingInput + 8);
        }

        /// <summary>
        /// VER and BLD are placeholders that the builders below replace with the version and build
        /// string.
        /// </summary>
        private static readonly string CondaIndex = """{"name":"mycpkg","version":"VER","build":"BLD","build_number":0,"subdir":"noarch","depends":["python >=3.8"],"license":"MIT","timestamp":1700000000000,"noarch":"python"}""";
        public static byte[] CondaTarBz2(string version, string build)
        {
            // The package holds index.json, about.json, a files list and the one listed file,
            // compressed with bzip2 into a .tar.bz2 package.
            var tar = Tar(("info/index.json", Encoding.UTF8.GetBytes(CondaIndex.Replace("VER", version).Replace("BLD", build))), ("info/about.json", """{"summary":"test"}"""u8.ToArray()), ("info/files", "x.py\n"u8.ToArray()), ("x.py", []));
            using var o = new MemoryStream();
            using (var bz = new SharpCompress.Compressors.BZip2.BZip2Stream(o, SharpCompress.Compressors.CompressionMode.Compress, false))
                bz.Write(tar);
            return o.ToArray();
        }
        /// <summary>
        /// The v2 .conda layout: a zip of stored entries with metadata.json, then pkg- and info-
        /// tars compressed with zstd and named after the package, version and build.
        /// </summary>
        public static byte[] CondaV2(string version, string build)
        {
            static byte[] Zst(byte[] b) { using var c = new ZstdSharp.Compressor(); return c.Wrap(b).ToArray(); }
            using var o = new MemoryStream();
            using (var zip = new ZipArchive(o, ZipArchiveMode.Create, leaveOpen: true))
            {
                // Entries are stored without zip compression, and the payload tars are compressed
                // with zstd instead.
                void Add(string n, byte[] d) { using var s = zip.CreateEntry(n, CompressionLevel.NoCompression).Open(); s.Write(d); }
                Add("metadata.json", """{"conda_pkg_format_version":2}"""u8.ToArray());
                Add($"pkg-mycpkg-{version}-{build}.tar.zst", Zst(Tar(("x.py", []))));
                Add($"info-mycpkg-{version}-{build}.tar.zst", Zst(Tar(("info/index.json", Encoding.UTF8.GetBytes(CondaIndex.Replace("VER", version).Replace("BLD", build))), ("info/about.json", """{"summary":"test"}"""u8.ToArray()), ("info/files", "x.py\n"u8.ToArray()))));
            }
            return o.ToArray();
        }

        /// <summary>An RPM v3 package: lead, signature header, main header, gzip cpio payload.</summary>
        public static byte[] Rpm(int epoch)
        {
            // Builds one header. Index entries are sorted by tag, and each is four big-endian
            // 32-bit words: tag, type, offset and count. Data follows the index, and offsets are
            // relative to the start of the data.
            static byte[] Header(params (uint Tag, uint Type, object Value)[] entries)
            {
                var index = new MemoryStream(); var data = new MemoryStream();
                void U32(Stream s, uint v) { Span<byte> b = stackalloc byte[4]; System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(b, v); s.Write(b); }
                foreach (var (tag, type, value) in entries.OrderBy(e => e.Tag))
                {
                    // Type 3 values are 16-bit and aligned to 2 bytes, type 4 values are 32-bit
                    // and aligned to 4 bytes, and all others have no alignment.
                    int align = type switch { 3 => 2, 4 => 4, _ => 1 };
                    while (data.Length % align != 0) data.WriteByte(0);
                    // A single string has count 1. Arrays set the count to their element count,
                    // and binary data sets it to its byte length.
                    var offset = (uint)data.Length; uint count = 1;
                    switch (value)
                    {
                        // Strings are written as UTF-8 with a terminating null byte.
                        case string s: data.Write(Encoding.UTF8.GetBytes(s + "\0")); break;
                        case string[] a: foreach (var s in a) data.Write(Encoding.UTF8.GetBytes(s + "\0")); count = (uint)a.Length; break;
                        case uint[] n: foreach (var v in n) U32(data, v); count = (uint)n.Length; break;
                        case ushort[] u16: foreach (var v in u16) { data.WriteByte((byte)(v >> 8)); data.WriteByte((byte)v); } count = (uint)u16.Length; break;
                        case byte[] bin: data.Write(bin); count = (uint)bin.Length; break;
                    }
                    U32(index, tag); U32(index, type); U32(index, offset); U32(index, count);
                }
                var h = new MemoryStream();
                h.Write([0x8e, 0xad, 0xe8, 0x01, 0, 0, 0, 0]);
                // After the fixed preamble come the number of index entries and the data length in
                // bytes, then the index and then the data.
                U32(h, (uint)entries.Length); U32(h, (uint)data.Length);
                index.WriteTo(h); data.WriteTo(h);
                return h.ToArray();
            }
            // A cpio archive whose only entry is the trailer, so the package has an empty payload.
            var cpio = Encoding.ASCII.GetBytes("070701" + new string('0', 104) + "TRAILER!!!\0");
            var payload = Gzip(cpio);
            // The epoch value and the "{epoch}:1.0-1" string both come from the argument.
            // Everything else is the same for every epoch.
            var main = Header(
                (1000, 6, "hellorpm"), (1001, 6, "1.0"), (1002, 6, "1"), (1003, 4, new[] { (uint)epoch }), (1004, 9, "A test rpm"), (1005, 9, "Longer."),
                (1006, 4, new[] { 1700000000u }), (1009, 4, new[] { 123u }), (1014, 6, "MIT"), (1021, 6, "linux"), (1022, 6, "x86_64"),
                (1030, 3, new ushort[] { 0x81ed }), (1037, 4, new[] { 0u }), (1044, 6, "hellorpm-1.0-1.src.rpm"),
                (1047, 8, new[] { "hellorpm" }), (1112, 4, new[] { 8u }), (1113, 8, new[] { $"{epoch}:1.0-1" }),
                (1116, 4, new[] { 0u }), (1117, 8, new[] { "hello" }), (1118, 8, new[] { "/usr/bin/" }), (1125, 6, "gzip"));
            // The signature header records the combined length of the main header and payload, and
            // an MD5 digest of those same bytes.
            var signature = Header((1000, 4, new[] { (uint)(main.Length + payload.Length) }), (1004, 7, MD5.HashData([.. main, .. payload])));
            var lead = new byte[96];
            new byte[] { 0xed, 0xab, 0xee, 0xdb, 3, 0, 0, 0, 0, 1 }.CopyTo(lead, 0);
            Encoding.ASCII.GetBytes("hellorpm-1.0-1").CopyTo(lead, 10);
            lead[77] = 1; lead[79] = 5;
            // Pads the signature header to a multiple of 8 bytes. For example, a length of 84 gets
            // 4 zero bytes, and a length of 88 gets none.
            var padding = new byte[(8 - signature.Length % 8) % 8];
            return [.. lead, .. signature, .. padding, .. main, .. payload];
        }

        public sealed record Image(byte[] Layer1, byte[] Layer2, byte[] Config, byte[] Manifest, byte[] List);
        /// <summary>
        /// Layer 1 holds an APK installed database and layer 2 holds a dpkg status file, which the
        /// scanning tests read. The config is a minimal image config.
        /// </summary>
        public static Image DockerImage()
        {
            var layer1 = Gzip(Tar(("etc/os-release", "NAME=\"Alpine Linux\"\nID=alpine\nVERSION_ID=3.19.1\n"u8.ToArray()),
                ("lib/apk/db/installed", "C:Q1abc=\nP:musl\nV:1.2.4-r4\nA:x86_64\n\nP:busybox\nV:1.36.1-r15\nA:x86_64\n\n"u8.ToArray())));
            var layer2 = Gzip(Tar(("var/lib/dpkg/status", "Package: libc6\nStatus: install ok installed\nArchitecture: amd64\nVersion: 2.36-9\n\nPackage: removed-pkg\nStatus: deinstall ok config-files\nArchitecture: amd64\nVersion: 1.0\n\n"u8.ToArray())));
            var config = Encoding.UTF8.GetBytes("""{"architecture":"amd64","os":"linux","config":{"Env":["PATH=/usr/bin"]},"rootfs":{"type":"layers","diff_ids":[]}}""");
            // Builds a JSON descriptor from a media type, the blob's byte length and its sha256
            // digest.
            string Ref(string mediaType, byte[] b) => $$"""{"mediaType":"{{mediaType}}","size":{{b.Length}},"digest":"{{Digest(b)}}"}""";
            var manifest = Encoding.UTF8.GetBytes($$$"""{"schemaVersion":2,"mediaType":"application/vnd.docker.distribution.manifest.v2+json","config":{{{Ref("application/vnd.docker.container.image.v1+json", config)}}},"layers":[{{{Ref("application/vnd.docker.image.rootfs.diff.tar.gzip", layer1)}}},{{{Ref("application/vnd.docker.image.rootfs.diff.tar.gzip", layer2)}}}]}""");
            // The list refers to the manifest by its exact byte length and digest, so any change
            // to the manifest text also changes the list.
            var list = Encoding.UTF8.GetBytes($$$"""{"schemaVersion":2,"mediaType":"application/vnd.docker.distribution.manifest.list.v2+json","manifests":[{"mediaType":"application/vnd.docker.distribution.manifest.v2+json","size":{{{manifest.Length}}},"digest":"{{{Digest(manifest)}}}","platform":{"architecture":"amd64","os":"linux"}}]}""");
            return new(layer1, layer2, config, manifest, list);
        }
    }
}
