using System.Formats.Tar;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Executions;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Assets;
using Privobex.AlreFen.Feeds.Bower;
using Privobex.AlreFen.Feeds.Conan;
using Privobex.AlreFen.Feeds.Debian;
using Privobex.AlreFen.Feeds.Docker;
using Privobex.AlreFen.Feeds.Maven;
using Privobex.AlreFen.Feeds.Maven2;
using Privobex.Data;
using Privobex.Serialization;

// The README's example: does the web layer's part (which this project does not have) with the core's own classes.
// Usage: AlreFen.Example <feed type> <package file>   (a .deb goes to distribution "stable", component "main")
//   Maven2 and Maven take the artifact's files (.pom first) by their repository path, e.g. org/x/lib/1.0/lib-1.0.pom org/x/lib/1.0/lib-1.0.jar
//   Conan takes the files of a recipe and its binary packages by their upload path, e.g. hello/1.0/_/_/revisions/<rrev>/files/conanfile.py
//     and hello/1.0/_/_/revisions/<rrev>/packages/<pid>/revisions/<prev>/files/conan_package.tgz
//   Docker takes an OCI image layout (a folder, or a tar such as `docker save` writes) and <repository>:<tag>
//   creates two feeds of that type, adds the package to the first, lists, searches, downloads, unlists it,
//   promotes it to the second feed, deletes it from the first, and queues a VerifyFeed execution that the
//   running program (`AlreFen run`) dispatches.
// Connector path: AlreFen.Example <feed type> <registry URL> <package name, or for Docker <repository>:<tag>, for Conan <name>/<version>[@<user>/<channel>]>
//   creates a feed with a connector to that URL, lists and searches through it, downloads the package through the feed
//   (which caches it) and shows the cached copy (Bower: the registry's lookup; it has no download).
if (args.Length < 2 || args[0] == "Docker" && args.Length < 3)
{
    Console.Error.WriteLine("Usage: AlreFen.Example <feed type, e.g. Universal, NuGet, npm, PyPI, Debian2, RPM, ...> <package file> [more files of the same Maven artifact or Conan recipe]");
    Console.Error.WriteLine("   or: AlreFen.Example Docker <OCI image layout folder or tar> <repository>:<tag>");
    Console.Error.WriteLine("   or: AlreFen.Example <feed type> <registry URL> <package name, or for Docker <repository>:<tag>, for Conan <name>/<version>[@<user>/<channel>]>");
    return 2;
}

AppDomain.CurrentDomain.UnhandledException += (_, e) => // the core's checked errors (a wrong input; a Conan, Bower or legacy Debian connector's error, which those feeds pass on) are printed as messages
{
    if (e.ExceptionObject is ArgumentException or InvalidDataException or InvalidPackageException or DockerException or System.Net.WebException or AggregateException { InnerException: System.Net.WebException } or PartialDebianResultException)
    {
        Console.Error.WriteLine($"Error: {((Exception)e.ExceptionObject).Message}");
        Environment.Exit(1);
    }
};
SharedConfig.Initialize();
AlreFenSdkConfig.Initialize(() => new HttpClient());

var (feedType, path) = (args[0], args[1]);
var suffix = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff");
if (args.Length == 3 && Uri.TryCreate(args[1], UriKind.Absolute, out var registry) && registry.Scheme is "http" or "https")
{
    var feedId = Feed.CreateNewFeed($"example-{suffix}", feedType);
    DB.Feeds_SetFeedProperty(feedId, Cache_Connectors_Indicator: true); // a new feed's row does not cache connector packages
    if (Feed.GetFeed(feedId) is AssetFeed) // the web layer offers no connector for an asset directory
    {
        Console.WriteLine($"Created asset directory example-{suffix} (#{feedId}); it takes no connector (AssetFeed.SupportsConnectors is false).");
        return 1;
    }
    var parts = args[1].Split(' ', 3); // Debian2 keeps "<base URL> <distribution> <components>" as URL, Distro and Components; legacy Debian as its URL
    var config = new ConnectorConfig { AllowDockerRepositoryListing = true, Distro = parts.ElementAtOrDefault(1)!, Components = parts.ElementAtOrDefault(2)! }; // Docker: list the registry's _catalog
    DB.Feeds_AddFeedConnector(feedId, DB.Connectors_CreateOrUpdateConnector(feedType, $"example-{suffix}", feedType == "Debian2" ? parts[0] : args[1], config.ToXml()).Value);
    Console.WriteLine($"Created feed example-{suffix} (#{feedId}) of type {feedType} with a connector to {args[1]}.");
    var remoteFeed = Feed.GetFeed(feedId)!;
    if (remoteFeed is DockerFeed remoteDocker) // Docker: `docker pull` through the feed: the manifest by tag, then each blob, cached as it passes
    {
        var (repository, tag) = SplitTag(args[2]);
        foreach (var repo in (await remoteDocker.GetRepositoriesAsync(null)).Results)
            Console.WriteLine($"Listed: {repo.Repository_Name}");
        Console.WriteLine($"Search for \"{repository}\" found {(await remoteDocker.GetRepositoriesAsync(repository)).Results.Count()} repository(ies), tags {string.Join(", ", (await remoteDocker.GetRepositoryTagsAsync(repository)).Select(t => t.Tag_Name))}.");
        var image = await remoteDocker.GetImageAsync(repository, tag, queryConnectors: true, cacheManifest: true);
        if (image == null)
        {
            Console.WriteLine($"No image {args[2]} found through the feed.");
            return 1;
        }
        var stored = 0;
        foreach (var blob in image.Manifest!.Layers!.Prepend(image.Manifest.Config!))
        {
            if (!await remoteDocker.HasBlobAsync(blob.Digest))
                using (var remoteBlob = await remoteDocker.Connectors.First().GetBlobAsync(DockerRepositoryName.Parse(repository), blob.Digest))
                    await remoteDocker.CacheBlobAsync(blob.Digest, remoteBlob, blob.MediaType);
            stored += await remoteDocker.HasBlobAsync(blob.Digest) ? 1 : 0;
        }
        var cachedImage = await remoteDocker.GetImageAsync(repository, tag);
        Console.WriteLine($"Pulled {args[2]} ({image.Image_Digest}, {image.Manifest.Layers.Count} layer(s)); in the feed now: {(cachedImage?.Cached_Indicator == true ? "cached" : "not cached")}, {stored} blob(s) stored.");
        return cachedImage?.Cached_Indicator == true ? 0 : 1;
    }
    var (group, name) = args[2].LastIndexOf('/') is > 0 and var slash ? (args[2][..slash], args[2][(slash + 1)..]) : (null, args[2]); // [group/]name, as the web layer's routes have it
    var browsable = (IBrowsablePackageFeed)remoteFeed;
    var all = await browsable.SearchPackagesAsync(string.Empty, 10, true);
    foreach (var package in all.Results)
        Console.WriteLine($"Listed: {package.Id} ({(package.IsLocal ? "local" : "remote")})");
    foreach (var error in all.Errors)
        Console.WriteLine($"Connector error: {error}");
    var term = feedType switch { "Universal" or "Romp" => name, "Terraform" => name.Split('.')[0], _ => args[2] }; // these search by the name alone (Terraform: the module's, without ".provider")
    var hits = await browsable.SearchPackagesAsync(term, 10, true);
    Console.WriteLine($"Search for \"{term}\" found {hits.Results.Count()} package(s): {string.Join(", ", hits.Results.Select(p => p.Id))}");
    if (browsable is BowerFeed bower) // Bower: the registry's lookup names the source that the bower client fetches itself; the feed serves no files
    {
        var lookup = bower.TryGetPackage(args[2]);
        Console.WriteLine($"Looked up {args[2]}: {lookup?.RepositoryUrl ?? "nothing"} ({(lookup == null ? "not found" : lookup.IsLocal ? "local" : "remote")}); a Bower feed has no download to cache.");
        return lookup == null ? 1 : 0;
    }
    if (browsable is ConanFeed conan) // Conan ("name/version[@user/channel]"): the conan client's v2 calls: search, latest recipe revision, its files and its binary packages' files, each downloaded through the feed
    {
        var reference = ConanPackageId.Parse(args[2]);
        Console.WriteLine($"Recipe search for \"{reference.Name}\" found: {string.Join(", ", await conan.SearchRecipesAsync(reference.Name, default).ToListAsync())}");
        var rrev = (await conan.GetLatestRecipeRevisionAsync(reference, default))?.Revision; // null when neither the feed nor a connector has the recipe
        if (rrev == null)
        {
            Console.WriteLine($"No revision of {args[2]} found through the feed.");
            return 1;
        }
        var purls = await conan.ListRecipeFilesAsync(reference, rrev, default).Select(f => ConanFeed.CreatePUrl(reference, rrev, f)).ToListAsync();
        await foreach (var (pid, _) in conan.GetRecipeSearchAsync(reference, rrev, default))
        {
            var prev = (await conan.GetLatestPackageRevisionAsync(reference, rrev, pid, default)).Revision;
            purls.AddRange(await conan.ListPackageFilesAsync(reference, rrev, pid, prev, default).Select(f => ConanFeed.CreatePUrl(reference, rrev, pid, prev, f)).ToListAsync());
        }
        var cachedFiles = 0;
        foreach (var purl in purls)
        {
            var file = new MemoryStream();
            using (var download = await conan.DownloadPackageAsync((await conan.GetPackageAsync(purl))!, null))
                await (download?.CopyToAsync(file) ?? Task.CompletedTask);
            var state = (await conan.GetPackageAsync(purl, false))?.PackageState;
            cachedFiles += state == FeedPackageState.Cached ? 1 : 0;
            Console.WriteLine($"Downloaded {purl} ({file.Length} bytes); in the feed now: {state?.ToString() ?? "not cached"}.");
        }
        Console.WriteLine($"{cachedFiles} of {purls.Count} file(s) of {reference}#{rrev} cached.");
        return cachedFiles == purls.Count && purls.Count > 0 ? 0 : 1;
    }
    if (browsable is MavenFeed remoteMaven) // legacy Maven: the web layer's GET of maven-metadata.xml, then of the latest version's .pom
    {
        var latestVersion = (await remoteMaven.GetAllArtifactVersionsAsync(group!, name))?.Latest?.ToString();
        using (var pom = latestVersion == null ? null : await remoteMaven.OpenFileAsync(group!, name, latestVersion, ".pom"))
            Console.WriteLine($"Versions of {args[2]}: latest {latestVersion ?? "none"}; its .pom downloads as {pom?.Length.ToString() ?? "nothing"} bytes.");
        var pomRow = latestVersion == null ? null : (await DB.MavenArtifacts_GetArtifactFilesAsync(feedId, group!, name, latestVersion, ".pom")).FirstOrDefault();
        Console.WriteLine($"In the feed now: {(pomRow == null ? "nothing" : $"{pomRow.FileName_Text}{pomRow.File_Type} ({(pomRow.Cached_Indicator ? "cached" : "local")})")}.");
        return pomRow?.Cached_Indicator == true ? 0 : 1;
    }
    if (browsable is DebianFeed remoteDebian) // legacy Debian (URL "<base> <distribution> <component>..."): the apt client's pool download, through the feed
    {
        var deb = (await remoteDebian.GetAllPackagesAsync()).FirstOrDefault(p => p.Name == name);
        if (deb == null)
        {
            Console.WriteLine($"No version of {args[2]} found through the feed.");
            return 1;
        }
        using (var pool = await remoteDebian.OpenPackageAsync(new ReplicationPackageId(deb.Component, name, deb.Version!, deb.Architecture), OpenPackageOptions.Default))
            Console.WriteLine($"Downloaded {deb.Component}/{name} {deb.Version} ({deb.Architecture}): {pool?.Length.ToString() ?? "nothing"} bytes.");
        var row = (await remoteDebian.TryGetPackageVersionAsync(deb.Component, name, deb.Architecture!, deb.Version!))?.RawData;
        Console.WriteLine($"In the feed now: {(row == null ? "nothing" : row.Cached_Indicator == YNIndicator.True ? "cached" : "local")}.");
        return row?.Cached_Indicator == YNIndicator.True ? 0 : 1;
    }
    var remote = (IStandardCanonicalPackageFeed)browsable;
    var latest = (await remote.GetPackagesAsync(new PackageNameId(remote.FeedType, name, group), null, true, default).ToListAsync()).MaxBy(p => p.Version);
    if (latest == null)
    {
        Console.WriteLine($"No version of {args[2]} found through the feed.");
        return 1;
    }
    var versions = await remote.GetPackagesAsync(latest.PUrl.Name, latest.Version.ToString(), true, default).ToListAsync();
    var copy = new MemoryStream();
    foreach (var file in versions) // the web layer's download of each file of that version: from the connector, cached in the feed (Debian2: under the apt route's distribution)
        using (Stream? download = await ((dynamic)browsable).DownloadPackageAsync((dynamic)file, null, OpenPackageOptions.Default, new PackageInstallContext { Distribution = config.Distro, Component = config.Components?.Split(' ')[0] }, CancellationToken.None))
            await (download?.CopyToAsync(copy) ?? Task.CompletedTask);
    var cached = (await remote.GetPackagesAsync(latest.PUrl.Name, latest.Version.ToString(), false, default).ToListAsync()).FirstOrDefault();
    Console.WriteLine($"Downloaded {versions.Count} file(s) of {latest.PUrl} ({copy.Length} bytes); in the feed now: {cached?.PUrl.ToString() ?? "nothing"} ({cached?.PackageState.ToString() ?? "not cached"}).");
    return cached?.PackageState == FeedPackageState.Cached ? 0 : 1;
}
var source = Feed.GetFeed(Feed.CreateNewFeed($"example-{suffix}", feedType))!;
var promoted = Feed.GetFeed(Feed.CreateNewFeed($"example-{suffix}-promoted", feedType))!;
Console.WriteLine($"Created feeds {source.FeedName} (#{source.FeedId}) and {promoted.FeedName} (#{promoted.FeedId}) of type {feedType}.");
if (source is MavenFeed maven) // legacy Maven: the web layer PUTs each file to its repository path
{
    var m = new ParsedMavenPath(path);
    foreach (var f in args[1..].Select(a => new ParsedMavenPath(a)))
        using (var file = File.OpenRead(f.OriginalPath))
            await maven.InstallPackageAsync(f.GroupId!, f.ArtifactId!, f.Version!, f.FileName![(f.ArtifactId + "-" + f.Version).Length..], file);
    Console.WriteLine($"Added {args.Length - 1} file(s); versions of {m.GroupId}:{m.ArtifactId}: {string.Join(", ", (await maven.GetAllArtifactVersionsAsync(m.GroupId!, m.ArtifactId!))!.Versions)}.");
    var listed = (await ((IBrowsablePackageFeed)maven).SearchPackagesAsync(m.ArtifactId!, 10, true)).Results.ToList();
    Console.WriteLine($"Search for \"{m.ArtifactId}\" found {listed.Count} package(s); {m.FileName} downloads as {(await maven.OpenFileAsync(m.GroupId!, m.ArtifactId!, m.Version!, ".pom"))!.Length} bytes.");
    await ((IPromotionFeed)maven).PromotePackageAsync(new PromotionOptions { PackageId = listed[0].Id, Comments = "example", PromotedBy = "example" }, promoted);
    await maven.DeleteArtifactVersionAsync(m.GroupId!, m.ArtifactId!, m.Version!);
    Console.WriteLine($"Promoted it to {promoted.FeedName} and deleted it from {source.FeedName}: {(await ((IBrowsablePackageFeed)maven).SearchPackagesAsync(m.ArtifactId!, 10, true)).Results.Count()} package(s) left.");
    goto verify;
}
if (source is DockerFeed docker) // Docker: pushed as the registry API does it: each blob uploaded and verified, then the manifest under repository and tag
{
    var (repository, tag) = SplitTag(args[2]);
    var layout = ReadImageLayout(path);
    var manifestDigest = DockerDigest.Parse((string)JsonNode.Parse(layout.GetValueOrDefault("index.json") ?? throw new InvalidDataException($"{path} is not an OCI image layout: it has no index.json."))!["manifests"]![0]!["digest"]!);
    var manifest = new DockerManifest(layout["blobs/sha256/" + manifestDigest.ToHashString()]);
    foreach (var blob in manifest.Layers!.Prepend(manifest.Config!))
    {
        var bytes = layout["blobs/sha256/" + blob.Digest.ToHashString()];
        var upload = await docker.CreateUploadAsync(new MemoryStream(bytes[..(bytes.Length / 2)])); // POST with a first chunk, PATCH the rest, PUT ?digest=
        await docker.WriteBlobChunkAsync(upload, new MemoryStream(bytes[(bytes.Length / 2)..]));
        await docker.VerifyAndInstallBlobUpload(upload, blob.Digest, blob.MediaType!);
    }
    Console.WriteLine($"Uploaded {manifest.Layers.Count + 1} blob(s); missing for the manifest: {(await docker.GetMissingBlobsAsync(manifest)).Count}.");
    Console.WriteLine($"Pushed {repository}:{tag} as {await docker.CreateManifestAsync(manifest, repository, tag, validateDigest: manifestDigest)}.");
    foreach (var repo in (await docker.GetRepositoriesAsync(null)).Results)
        Console.WriteLine($"Listed: {repo.Repository_Name}, tags {string.Join(", ", (await docker.GetRepositoryTagsAsync(repo.Repository_Name, false)).Select(t => t.Tag_Name))}");
    Console.WriteLine($"Search for \"{repository}\" found {(await docker.GetRepositoriesAsync(repository)).Results.Count()} repository(ies).");
    var image = (await docker.GetImageAsync(repository, tag))!;
    Console.WriteLine($"Manifest {image.Image_Digest}: config {image.Manifest!.Config!.Digest}, {image.Manifest.Layers!.Count} layer(s).");
    using (var layer = await docker.OpenBlobAsync(image.Manifest.Layers[^1].Digest))
    {
        var copy = new MemoryStream();
        await layer.CopyToAsync(copy);
        Console.WriteLine($"Downloaded layer {image.Manifest.Layers[^1].Digest}: {copy.Length} bytes (the manifest says {image.Manifest.Layers[^1].Size}).");
    }
    await docker.PromoteImageAsync(repository, tag, (DockerFeed)promoted, "example", "example");
    Console.WriteLine($"Promoted it to {promoted.FeedName}: tags there {string.Join(", ", (await ((DockerFeed)promoted).GetRepositoryTagsAsync(repository, false)).Select(t => t.Tag_Name))}.");
    await docker.DeleteTagsAsync(repository, [tag], true);
    Console.WriteLine($"Deleted it from {source.FeedName}: {(await docker.GetRepositoryImagesAsync(repository)).Count} image(s) left.");
    goto verify;
}
var (feed, target) = ((IStandardPackageFeed)source, (IStandardPackageFeed)promoted);

var ids = new List<PackageVersionId>();
foreach (var one in args[1..]) // Maven2 and Conan: each file's PUrl comes from its path, as the web layer's upload has it
    using (var file = File.OpenRead(one))
        ids.Add(await feed.AddPackageAsync(file, context: new PackageInstallContext { FileName = Path.GetFileName(one), Distribution = "stable", Component = "main", PUrl = PUrlOf(source, one) }));
var id = ids[0];
Console.WriteLine($"Added {id} from {Path.GetFileName(path)}{(ids.Count > 1 ? $" and {ids.Count - 1} more file(s)" : "")}.");

foreach (var package in (await feed.SearchPackagesAsync(string.Empty, 10, true)).Results)
    Console.WriteLine($"Listed: {package.Id}");
var found = await feed.SearchPackagesAsync(id.Name.Name, 10, true);
Console.WriteLine($"Search for \"{id.Name.Name}\" found {found.Results.Count()} package(s).");

using (var download = feed is IStandardCanonicalPackageFeed canonical // legacy Debian is not canonical: its apt pool download takes component, name, version, architecture
    ? await canonical.OpenLocalPackageAsync(await canonical.GetPackageAsync(id, false, default), OpenPackageOptions.Default, default)
    : (await ((DebianFeed)source).OpenPackageAsync(new ReplicationPackageId(id.Name.Group, id.Name.Name, id.Version, id.Qualifier["arch"]), OpenPackageOptions.Default))!)
{
    feed.RecordDownload(id);
    var copy = new MemoryStream();
    await download.CopyToAsync(copy);
    Console.WriteLine($"Downloaded {copy.Length} bytes (the file has {new FileInfo(path).Length}).");
}

await feed.SetPackageStatusAsync(id, new PackageStatus(Listed: false));
Console.WriteLine("Unlisted it.");

var promotedId = found.Results.First().Id; // legacy Debian lists "name:arch" but promotes by package name
await feed.PromotePackageAsync(new PromotionOptions { PackageId = source is DebianFeed ? new(id.Name.Group, id.Name.Name, promotedId.Version) : promotedId, Comments = "example", PromotedBy = "example" }, promoted);
Console.WriteLine($"Promoted it to {promoted.FeedName}: {(await target.SearchPackagesAsync(id.Name.Name, 10, true)).Results.Count()} package(s) there.");

foreach (var one in ids)
    await feed.DeletePackageAsync(one);
Console.WriteLine($"Deleted it from {source.FeedName}: {(await feed.SearchPackagesAsync(string.Empty, 10, true)).Results.Count()} package(s) left.");

verify:
var executionId = DB.Executions_CreateExecution(DateTime.UtcNow, "O", null, $"Verify feed {promoted.FeedName}",
    Persistence.SerializeToPersistedObjectXml(new VerifyFeedExecution { FeedId = promoted.FeedId })).Value;
Console.WriteLine($"Queued execution #{executionId} (VerifyFeed of {promoted.FeedName}); waiting for the program's dispatcher...");
for (int i = 0; i < 60; i++)
{
    var execution = DB.Executions_GetExecution(executionId);
    if (execution.ExecutionRunState_Code == "C")
    {
        Console.WriteLine($"Execution #{executionId} completed with status {execution.ExecutionStatus_Code}.");
        return 0;
    }
    await Task.Delay(1000);
}
Console.WriteLine($"Execution #{executionId} is still pending: is `AlreFen run` running against the same database?");
return 1;

static Dictionary<string, byte[]> ReadImageLayout(string path) // an OCI image layout: a folder, or a tar of one (what `docker save` writes)
{
    if (Directory.Exists(path))
        return Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).ToDictionary(f => Path.GetRelativePath(path, f).Replace('\\', '/'), File.ReadAllBytes);
    var files = new Dictionary<string, byte[]>();
    using var tar = new TarReader(File.OpenRead(path));
    while (tar.GetNextEntry() is { } entry)
    {
        var data = new MemoryStream();
        entry.DataStream?.CopyTo(data);
        files[entry.Name.TrimStart('.', '/')] = data.ToArray();
    }
    return files;
}

static PackageVersionId? PUrlOf(Feed feed, string path) => feed switch
{
    Maven2Feed when new ParsedMavenPath(path).TryGetPUrl(out var purl) => purl, // {group path}/{artifact}/{version}/{file}
    ConanFeed when Regex.Match(path.Replace('\\', '/'), "(?<n>[^/]+)/(?<v>[^/]+)/(?<u>[^/]+)/(?<c>[^/]+)/revisions/(?<r>[^/]+)/(packages/(?<p>[^/]+)/revisions/(?<pr>[^/]+)/)?files/(?<f>[^/]+)$").Groups is var g
        && g[0].Success && new ConanPackageId(g["n"].Value, g["v"].Value, g["u"].Value, g["c"].Value) is var id // {name}/{version}/{user}/{channel}/revisions/{rrev}[/packages/{pid}/revisions/{prev}]/files/{file}
        => g["p"].Success ? ConanFeed.CreatePUrl(id, g["r"].Value, g["p"].Value, g["pr"].Value, g["f"].Value) : ConanFeed.CreatePUrl(id, g["r"].Value, g["f"].Value),
    _ => null
};

static (string Repository, string Tag) SplitTag(string image) => (image[..image.LastIndexOf(':')], image[(image.LastIndexOf(':') + 1)..]);
