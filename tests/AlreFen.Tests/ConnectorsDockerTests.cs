/*
 * Runs a Docker feed with a connector against a real registry v2 process on loopback and checks
 * what the feed lists, caches, pulls and serves. The nested Registry writes a config file into a
 * temporary folder, starts the registry through StandIn, and pushes images over HTTP: first each
 * blob, then the manifest. Image builds the config blob, the tar.gz layers and the manifest, with
 * sha256 digests computed by Digest, so a test knows every digest in advance. Several tests
 * dispose the registry partway through, so every later read must come from the feed's own storage.
 */
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Privobex.AlreFen.Executions;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Docker;
using Xunit;

namespace AlreFen.Tests;

/// <summary>
/// Docker connectors and PullDockerImageExecution against Debian's docker-registry (a real registry v2) on a free
/// loopback port, with images that the test builds from layers and pushes through the registry's upload API.
/// </summary>
[Collection("AlreFenCore")]
public class ConnectorsDockerTests
{
    /// <summary>
    /// Image compares the manifest type with OciManifestType to choose the config and layer media
    /// types; any other value gets the Docker ones.
    /// </summary>
    private const string DockerManifestType = "application/vnd.docker.distribution.manifest.v2+json";
    private const string OciManifestType = "application/vnd.oci.image.manifest.v1+json";
    private const string OciIndexType = "application/vnd.oci.image.index.v1+json";

    [Fact]
    public async Task Connector_ListsRemoteRepositoriesBesideLocalOnes_ReadsAManifest_CachesItsBlobs()
    {
        using var registry = new Registry();
        // Blobs comes back as [config, "layer one", "layer two"]; the indexes used further down
        // rely on that order.
        var remote = await registry.PushImageAsync("remote/app", "1.0", DockerManifestType, "amd64", "layer one", "layer two");

        var feed = NewFeedWithConnector<DockerFeed>("Docker", registry.Url, new ConnectorConfig { AllowDockerRepositoryListing = true }, cacheConnectors: true);
        var local = Image("amd64", DockerManifestType, "a local layer");
        // Each local blob is uploaded and installed under its own sha256 digest before the
        // manifest that points at it is created.
        foreach (var blob in local.Blobs)
            await feed.VerifyAndInstallBlobUpload(await feed.CreateUploadAsync(new MemoryStream(blob)), DockerDigest.Parse(Digest(blob)), "application/octet-stream");
        await feed.CreateManifestAsync(new DockerManifest(local.Manifest), "local/app", "2.0");

        var all = await feed.GetRepositoriesAsync(null);
        // The listing order is not asserted, so the names are sorted before comparing; the remote
        // name shows up only because repository listing is allowed on the connector.
        Assert.Equal(["local/app", "remote/app"], all.Results.Select(r => r.Repository_Name).Order());
        Assert.Empty(all.Errors);
        // The "remote" filter leaves out local/app, so filtering applies to remote results as
        // well.
        Assert.Equal(["remote/app"], (await feed.GetRepositoriesAsync("remote")).Results.Select(r => r.Repository_Name));
        Assert.Contains("1.0", (await feed.GetRepositoryTagsAsync("remote/app")).Select(t => t.Tag_Name));

        // With cacheManifest the manifest pulled through the connector is stored, and the feed
        // marks the image as cached.
        var image = (await feed.GetImageAsync("remote/app", "1.0", queryConnectors: true, cacheManifest: true))!;
        Assert.Equal(remote.Digest, image.Image_Digest);
        Assert.True(image.Cached_Indicator);
        var layers = image.Manifest!.Layers!;
        Assert.Equal(2, layers.Count);
        foreach (var layer in layers)
            Assert.True(await feed.HasBlobAsync(layer.Digest)); // cached with the manifest

        // the web layer's blob download of one that is not cached yet: from the connector into the feed
        var config = image.Manifest.Config!.Digest;
        // Caching the manifest stored the layer blobs but not the config blob, so this one is
        // still missing.
        Assert.False(await feed.HasBlobAsync(config));
        var (stream, mediaType) = await feed.Connectors.Single().GetBlobAndMediaTypeAsync(DockerRepositoryName.Parse("remote/app"), config);
        using (stream)
            await feed.CacheBlobAsync(config, stream, mediaType);

        // From here the registry is unreachable, so these reads succeed only if the feed kept the
        // manifest and blobs.
        registry.Dispose(); // served from the feed from now on
        Assert.True((await feed.GetImageAsync("remote/app", "1.0"))!.Cached_Indicator);
        // Blobs[0] is the config; Blobs[2] is "layer two", which is layers[1].
        Assert.Equal(remote.Blobs[0], Read(await feed.OpenBlobAsync(config)));
        Assert.Equal(remote.Blobs[2], Read(await feed.OpenBlobAsync(layers[1].Digest)));
    }

    [Fact]
    public async Task Connector_ToAnUnreachableUrl_LeavesTheLocalResults_AndAPullLogsTheMissingManifest()
    {
        var feed = NewFeedWithConnector<DockerFeed>("Docker", Unreachable, new ConnectorConfig { AllowDockerRepositoryListing = true });
        var local = Image("amd64", DockerManifestType, "a local layer");
        foreach (var blob in local.Blobs)
            await feed.VerifyAndInstallBlobUpload(await feed.CreateUploadAsync(new MemoryStream(blob)), DockerDigest.Parse(Digest(blob)), "application/octet-stream");
        await feed.CreateManifestAsync(new DockerManifest(local.Manifest), "local/app", "1.0");

        Assert.Equal(["local/app"], (await feed.GetRepositoriesAsync(null)).Results.Select(r => r.Repository_Name));
        // The unreachable connector yields no image rather than an exception.
        Assert.Null(await feed.GetImageAsync("remote/app", "1.0", queryConnectors: true));

        var (row, log) = await RunAsync(new PullDockerImageExecution { FeedId = feed.FeedId, Repository = "remote/app", Tag = "1.0" });
        // "E" is the failed execution status, written when the manifest cannot be fetched.
        Assert.Equal("E", row.ExecutionStatus_Code);
        Assert.Contains(log, l => l.Text == "Manifest remote/app:1.0 was not found.");
    }

    [Fact]
    public async Task Connector_FetchesABearerTokenWithItsCredentials_WhereTheRegistryAsksForOne()
    {
        using var registry = new Registry();
        var image = await registry.PushImageAsync("remote/app", "1.0", DockerManifestType, "amd64", "layer");
        // The token server gets the registry's folder, the accepted "user:secret" credentials and
        // the service name that the registry's config repeats.
        using var tokens = StandIn.Registry("docker_token.py", registry.Root, "user:secret", "test-registry");
        // The registry restarts over the same storage, so the image pushed above survives the
        // switch to token auth.
        registry.RequireToken(tokens.Url + "token", "test-registry", Path.Combine(registry.Root, "token.crt"));

        var feed = NewFeedWithConnector<DockerFeed>("Docker", registry.Url, new ConnectorConfig { UserName = "user", Password = "secret" });
        Assert.Equal(image.Digest, (await feed.GetImageAsync("remote/app", "1.0", queryConnectors: true))!.Image_Digest);
        Assert.Equal(["1.0"], (await feed.GetRepositoryTagsAsync("remote/app")).Select(t => t.Tag_Name));
        var refused = NewFeedWithConnector<DockerFeed>("Docker", registry.Url, new ConnectorConfig { UserName = "user", Password = "wrong" });
        // With a wrong password the feed returns null, while the connector's own tag call below
        // surfaces the failure as a WebException.
        Assert.Null(await refused.GetImageAsync("remote/app", "1.0", queryConnectors: true));
        await Assert.ThrowsAsync<System.Net.WebException>(() => refused.Connectors.Single().GetTagsAsync(DockerRepositoryName.Parse("remote/app")));
    }

    [Fact]
    public async Task PullDockerImageExecution_PullsAMultiLayerImageAndAnIndex_WhichTheFeedThenServes()
    {
        using var registry = new Registry();
        var image = await registry.PushImageAsync("remote/app", "1.0", DockerManifestType, "amd64", "one", "two", "three");
        // A null tag pushes each platform manifest under its digest only; the index below refers
        // to both by digest.
        var amd64 = await registry.PushImageAsync("remote/multi", null, OciManifestType, "amd64", "amd64 layer");
        var arm64 = await registry.PushImageAsync("remote/multi", null, OciManifestType, "arm64", "arm64 layer");
        var index = Encoding.UTF8.GetBytes(new JsonObject
        {
            ["schemaVersion"] = 2,
            ["mediaType"] = OciIndexType,
            ["manifests"] = new JsonArray(
                Descriptor(OciManifestType, amd64.Manifest, new JsonObject { ["architecture"] = "amd64", ["os"] = "linux" }),
                Descriptor(OciManifestType, arm64.Manifest, new JsonObject { ["architecture"] = "arm64", ["os"] = "linux" }))
        }.ToJsonString());
        // The index is the only thing tagged 1.0 in remote/multi.
        await registry.PushManifestAsync("remote/multi", "1.0", OciIndexType, index);
        var feed = NewFeedWithConnector<DockerFeed>("Docker", registry.Url);

        var (row, log) = await RunAsync(new PullDockerImageExecution { FeedId = feed.FeedId, Repository = "remote/app", Tag = "1.0" });
        Assert.Equal("S", row.ExecutionStatus_Code);
        // One image with three layers gives four "Pulling layer" lines, so the config blob is
        // counted alongside the three layers.
        Assert.Equal(4, log.Count(l => l.Text.StartsWith("Pulling layer ")));
        (row, _) = await RunAsync(new PullDockerImageExecution { FeedId = feed.FeedId, Repository = "remote/multi", Tag = "1.0" });
        Assert.Equal("S", row.ExecutionStatus_Code);

        registry.Dispose(); // everything below comes from the feed
        var pulled = (await feed.GetImageAsync("remote/app", "1.0"))!;
        Assert.Equal(image.Digest, pulled.Image_Digest);
        // An image pulled by the execution is not flagged as cached, unlike one stored through a
        // connector.
        Assert.False(pulled.Cached_Indicator);
        // i + 1 skips Blobs[0], the config, so layer i matches the (i + 1)th blob.
        foreach (var (layer, i) in pulled.Manifest!.Layers!.Select((l, i) => (l, i)))
            Assert.Equal(image.Blobs[i + 1], Read(await feed.OpenBlobAsync(layer.Digest)));

        var list = (await feed.GetImageAsync("remote/multi", "1.0"))!;
        // The index's digest is the sha256 of the exact bytes that were pushed.
        Assert.Equal(Digest(index), list.Image_Digest);
        Assert.Equal([amd64.Digest, arm64.Digest], list.Manifest!.SubImages!.Select(s => s.Digest.ToString()));
        Assert.Equal(["1.0"], (await feed.GetRepositoryTagsAsync("remote/multi")).Select(t => t.Tag_Name)); // sub-images are pulled by digest, untagged
        // A sub-image is looked up by its digest string in place of a tag.
        var arm = (await feed.GetImageAsync("remote/multi", arm64.Digest))!;
        Assert.Equal(arm64.Blobs[1], Read(await feed.OpenBlobAsync(arm.Manifest!.Layers![0].Digest)));
    }

    /// <summary>
    /// Builds a descriptor of the bytes as they will be pushed: digest and byte length; platform is
    /// only added for index entries.
    /// </summary>
    private static JsonObject Descriptor(string mediaType, byte[] content, JsonObject? platform = null)
    {
        var d = new JsonObject { ["mediaType"] = mediaType, ["digest"] = Digest(content), ["size"] = content.Length };
        if (platform != null)
            d["platform"] = platform;
        return d;
    }

    /// <summary>
    /// Lowercase hex behind "sha256:" is the digest form that the registry and DockerDigest.Parse
    /// read.
    /// </summary>
    private static string Digest(byte[] data) => "sha256:" + Convert.ToHexStringLower(SHA256.HashData(data));

    /// <summary>
    /// The stream is disposed once it has been read to the end.
    /// </summary>
    private static byte[] Read(Stream stream)
    {
        using (stream)
            return ReadAll(stream);
    }

    /// <summary>An image: its config blob first, then one .tar.gz layer per text, and the manifest over them.</summary>
    private static (byte[] Manifest, List<byte[]> Blobs) Image(string architecture, string manifestType, params string[] layerTexts)
    {
        var oci = manifestType == OciManifestType;
        // Each text becomes a single file, app/layer{i}.txt, in its own gzipped tar.
        var layers = layerTexts.Select((t, i) => TarGz(($"app/layer{i}.txt", t))).ToList();
        // diff_ids here are digests of the compressed layers; the test only needs a config blob
        // whose bytes it knows.
        var config = Encoding.UTF8.GetBytes(new JsonObject
        {
            ["architecture"] = architecture,
            ["os"] = "linux",
            ["rootfs"] = new JsonObject { ["type"] = "layers", ["diff_ids"] = new JsonArray(layers.Select(l => (JsonNode)Digest(l)).ToArray()) }
        }.ToJsonString());
        var manifest = Encoding.UTF8.GetBytes(new JsonObject
        {
            ["schemaVersion"] = 2,
            ["mediaType"] = manifestType,
            ["config"] = Descriptor(oci ? "application/vnd.oci.image.config.v1+json" : "application/vnd.docker.container.image.v1+json", config),
            ["layers"] = new JsonArray(layers.Select(l => (JsonNode)Descriptor(oci ? "application/vnd.oci.image.layer.v1.tar+gzip" : "application/vnd.docker.image.rootfs.diff.tar.gzip", l)).ToArray())
        }.ToJsonString());
        // The config comes first, so layer i ends up at Blobs[i + 1].
        return (manifest, [config, .. layers]);
    }

    /// <summary>Debian's docker-registry with filesystem storage in a temporary folder, and the registry v2 upload API as a client pushes.</summary>
    private sealed class Registry : IDisposable
    {
        /// <summary>
        /// Storage and config live in this folder until Dispose deletes it.
        /// </summary>
        private readonly string root = Directory.CreateTempSubdirectory("docker-registry-").FullName;
        private readonly HttpClient http = new();
        /// <summary>
        /// Replaced when RequireToken restarts the registry, so Url can change after that call.
        /// </summary>
        private StandIn server;
        private bool disposed;

        /// <summary>
        /// The first start has no auth section.
        /// </summary>
        public Registry() => this.server = this.Start("");

        public string Url => this.server.Url;
        public string Root => this.root;

        /// <summary>Restarts the registry over the same storage with token auth: a bearer token from <paramref name="realm"/>, signed by the key of <paramref name="certificate"/>.</summary>
        public void RequireToken(string realm, string service, string certificate)
        {
            this.server.Dispose();
            // The token section names the realm, service and issuer; the issuer is set to the
            // service name, and the registry checks tokens against the certificate bundle.
            this.server = this.Start($"auth:\n  token:\n    realm: {realm}\n    service: {service}\n    issuer: {service}\n    rootcertbundle: {certificate}\n");
        }

        private StandIn Start(string auth)
        {
            var config = Path.Combine(this.root, "config.yml");
            // The config is rewritten on each start, but data stays under root/data, so a restart
            // keeps every pushed image.
            File.WriteAllText(config, $"version: 0.1\nlog:\n  level: error\nstorage:\n  filesystem:\n    rootdirectory: {this.root}/data\n{auth}");
            // The string is not interpolated, so {port} reaches StandIn as written.
            return new StandIn("/usr/bin/env", "REGISTRY_HTTP_ADDR=127.0.0.1:{port}", "/usr/bin/docker-registry", "serve", config);
        }

        /// <summary>Builds an image and pushes it: each blob by POST and PUT ?digest=, then the manifest under the tag (or its digest).</summary>
        public async Task<(string Digest, byte[] Manifest, List<byte[]> Blobs)> PushImageAsync(string repository, string? tag, string manifestType, string architecture, params string[] layerTexts)
        {
            var (manifest, blobs) = Image(architecture, manifestType, layerTexts);
            foreach (var blob in blobs)
            {
                // A POST opens an upload session; the registry answers 202 with the session URL in
                // Location.
                using var start = await this.http.PostAsync($"{this.Url}v2/{repository}/blobs/uploads/", null);
                Assert.Equal(System.Net.HttpStatusCode.Accepted, start.StatusCode);
                // Location may be relative, so it is resolved against the registry URL.
                var location = new Uri(new Uri(this.Url), start.Headers.Location!).ToString();
                // The upload URL may already carry a query, so digest is appended with & or ? as
                // needed; a 201 means the blob was stored.
                using var put = await this.http.PutAsync(location + (location.Contains('?') ? "&" : "?") + "digest=" + Digest(blob), new ByteArrayContent(blob));
                Assert.Equal(System.Net.HttpStatusCode.Created, put.StatusCode);
            }
            // With no tag, the manifest is pushed under its own digest as the reference.
            await this.PushManifestAsync(repository, tag ?? Digest(manifest), manifestType, manifest);
            return (Digest(manifest), manifest, blobs);
        }

        public async Task PushManifestAsync(string repository, string reference, string mediaType, byte[] manifest)
        {
            var content = new ByteArrayContent(manifest);
            content.Headers.ContentType = new MediaTypeHeaderValue(mediaType);
            using var put = await this.http.PutAsync($"{this.Url}v2/{repository}/manifests/{reference}", content);
            Assert.Equal(System.Net.HttpStatusCode.Created, put.StatusCode);
        }

        public void Dispose()
        {
            // Tests dispose explicitly and then again through using, so a second call does
            // nothing.
            if (this.disposed)
                return;
            this.disposed = true;
            this.server.Dispose();
            this.http.Dispose();
            // Removes the registry's data and config together.
            Directory.Delete(this.root, true);
        }
    }
}
