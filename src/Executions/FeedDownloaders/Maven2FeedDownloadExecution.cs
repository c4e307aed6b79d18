/*
 * Copies Maven 2 artifacts from a remote repository into a feed, from either an explicit list of
 * group/artifact paths or the repository's gzipped Nexus index. In list mode, each path is split
 * into group and artifact name, its versions are read from the metadata XML and recorded for
 * fetching, and then every file in each version's directory listing is downloaded. In index mode,
 * the index documents are scanned to record artifact versions and their distinct
 * classifier/packaging files, and then each version's pom and files are downloaded. Fetch entries
 * are written and read back as three strings, in a fixed order.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Maven;
using Privobex.AlreFen.Feeds.Maven2;

#nullable enable

namespace Privobex.AlreFen.Executions.FeedDownloaders;
public sealed class Maven2FeedDownloadExecution : FeedDownloadExecution<Maven2Feed, Maven2Connector, Maven2FetchInfo>
{
    private protected override async Task ExecuteAsync(
        Maven2Feed feed,
        Maven2Connector connector,
        IManualExecutionContext context,
        string[]? packageNames
    )
    {
        // A null or empty array takes the index path, so only a non-empty list limits the download
        // to named artifacts.
        if (packageNames is { Length: > 0 })
        {
            await this.ExecuteWithPackageListAsync(feed, connector, context, packageNames);
        }
        else
        {
            await this.ExecuteWithIndexAsync(feed, connector, context);
        }
    }

    private async Task ExecuteWithPackageListAsync(
        Maven2Feed feed,
        Maven2Connector connector,
        IManualExecutionContext context,
        string[]? packageNames
    )
    {
        if (packageNames != null)
        {
            foreach (var package in packageNames)
            {
                // Example: "org/example/lib/" trims to "org/example/lib", and the last slash
                // splits it into name "lib" and group "org/example". A null entry, a blank entry
                // or one with no slash (such as "lib") is logged and skipped.
                var parts = package?.Trim('/');
                var slash = parts?.LastIndexOf('/') ?? -1;
                if (string.IsNullOrWhiteSpace(parts) || slash == -1)
                {
                    context.Log.LogWarning($"Artifact \"{package}\" is invalid.");
                    continue;
                }
                var nameId = new PackageNameId(FeedType.Maven2, parts[(slash + 1)..], parts[..slash]);

                // If no versions come back, the artifact is only warned about and nothing is
                // recorded for it.
                var versions = await connector.GetVersionsFromMetadataXmlAsync(nameId, context.CancellationToken);
                if (versions.Count == 0)
                {
                    context.Log.LogWarning($"Artifact \"{package}\" not found.");
                    continue;
                }

                foreach (var version in versions)
                {
                    this.RecordPackageToFetch(new Maven2FetchInfo(nameId.Group!, nameId.Name, version));
                }
            }
        }

        // This loop runs over GetPackagesToDownload rather than over the versions just found, and
        // it runs even when the list is null.
        foreach (var fetch in this.GetPackagesToDownload())
        {
            var packageFiles = await connector.ListFilesFromHtmlDirectoryListingAsync(fetch.VersionId, context.CancellationToken);
            foreach (var file in packageFiles)
            {
                context.Log.LogDebug($"Pulling Artifact {fetch.FullName} {fetch.Version} file {file}.");
                // Any failure in download or add is caught and logged as not found, so one bad
                // file does not stop the rest; a null stream is skipped without a message.
                try
                {
                    using var stream = await connector.DownloadArtifactAsync(file, context.CancellationToken);
                    if (stream is not null)
                    {
                        await feed.AddPackageAsync(stream, 0, new PackageInstallContext() { PUrl = file }, cancellationToken: context.CancellationToken);
                    }
                }
                catch
                {
                    context.Log.LogWarning($"Artifact {fetch.FullName} {fetch.Version} file {file} not found.");
                }
            }
        }
    }

    private async Task ExecuteWithIndexAsync(Maven2Feed feed, Maven2Connector connector, IManualExecutionContext context)
    {
        // Trailing slashes are trimmed so that exactly one slash comes before ".index".
        var indexUrl = connector.ConnectorUrl.TrimEnd('/') + "/.index/nexus-maven-repository-index.gz";
        context.Log.LogDebug("Downloading repository index from " + indexUrl);
        using var response = await connector.GetCachedResponseAsync(indexUrl);
        // The limit is 50,000,000 bytes and is compared with the response's length before
        // decompression.
        if (response.ContentLength > 50_000_000)
        {
            context.Log.LogError("Repository index is too large to migrate.");
            return;
        }

        // Maps each artifact version to its distinct files; the pom is not stored here because it
        // is downloaded separately.
        var files = new ConcurrentDictionary<Maven2FetchInfo, List<Maven2IndexFile>>();

        using var stream = new GZipStream(response.GetContentStream(), CompressionMode.Decompress);
        using var bufferStream = new BufferedStream(stream, 1024 * 64);

        using var reader = new MavenIndexReader(bufferStream);
        // The counter starts at 1 and is incremented before each document is handled, so the
        // message "100000" is logged after 99,999 documents.
        var i = 1;
        while (reader.ReadDocument(out var document))
        {
            i++;
            // Invalid documents, and those without parseable coordinates, are still counted but
            // add nothing.
            if (document.Valid && document.TryParseCoordinates(out var groupId, out var artifactId, out var version, out var classifier))
            {
                var mavenFetchInfo = new Maven2FetchInfo(groupId, artifactId, version);
                // An artifact has a document per file; it is recorded to fetch once, with its first document.
                if (!files.ContainsKey(mavenFetchInfo))
                    this.RecordPackageToFetch(mavenFetchInfo);

                // The list is created on first sight, so a version whose documents are all
                // filtered out below still has an entry (an empty list) and still gets its pom.
                var fetch = files.GetOrAdd(mavenFetchInfo, info => []);

                // These checks skip poms, placeholders beginning with "${", a literal "null", and
                // checksum-signature packagings, so only real artifact files are queued.
                if (document.Packaging == null) continue;
                if (document.Packaging == "pom") continue;
                if (document.Packaging.StartsWith("${")) continue;
                if (document.Packaging == "null") continue;
                if (document.Packaging.EndsWith(".asc.sha256")) continue;
                if (document.Packaging.EndsWith(".asc.sha512")) continue;
                if (document.Packaging.EndsWith(".sha256")) continue;
                if (document.Packaging.EndsWith(".sha512")) continue;
                if (document.Packaging.EndsWith(".md5.asc.sha256")) continue;
                if (document.Packaging.EndsWith(".md5.asc.sha512")) continue;
                // Files are de-duplicated by classifier plus packaging, and the first document
                // wins. A missing name defaults to artifactId-version, for example "lib-1.0".
                if (!fetch.Any(f => f.classifier == classifier && f.packaging == document.Packaging))
                {
                    // A LastModified equal to the default DateTime is stored as null.
                    fetch.Add(
                        new Maven2IndexFile(
                            mavenFetchInfo!,
                            document.Name ?? mavenFetchInfo!.ArtifactId + "-" + mavenFetchInfo.Version,
                            document.Description,
                            document.LastModified == default ? null : document.LastModified,
                            document.Size,
                            document.Hash,
                            classifier,
                            document.Packaging
                        )
                    );
                }
            }

            if (i % 100_000 == 0)
            {
                context.Log.LogDebug("Documents processed: " + i);
            }
        }

        foreach (var artifact in this.GetPackagesToDownload())
        {
            context.Log.LogDebug($"Pulling Artifact {artifact.ArtifactId} pom.");
            try
            {
                // The pom is fetched by the version id alone; a failure is logged with the full
                // exception and the artifact's other files are still tried.
                using var pomStream = await connector.DownloadArtifactAsync(artifact.VersionId, context.CancellationToken);
                if (pomStream is not null)
                {
                    await feed.AddPackageAsync(pomStream, 0, new PackageInstallContext() { PUrl = artifact.VersionId }, cancellationToken: context.CancellationToken);
                }
            }
            catch (Exception ex)
            {
                context.Log.LogWarning($"Pulling Artifact {artifact.ArtifactId} pom failed. {ex.Message}\r\n{ex.ToString()}");
            }

            // A version with no entry in the map gets only its pom.
            if (files.TryGetValue(artifact, out var versions))
            {
                foreach (var version in versions)
                {
                    // Used only in log text: classifier "sources" with packaging "jar" gives
                    // "-sources.jar", and no classifier gives ".jar".
                    var packageExtension = !string.IsNullOrEmpty(version.classifier) ? $"-{version.classifier}.{version.packaging}" : "." + version.packaging;

                    context.Log.LogDebug($"Pulling Artifact {artifact.ArtifactId} file {version.name}{packageExtension}.");
                    try
                    {
                        using var pomStream = await connector.DownloadArtifactAsync(version.Purl, context.CancellationToken);
                        if (pomStream is not null)
                        {
                            await feed.AddPackageAsync(pomStream, 0, new PackageInstallContext() { PUrl = version.Purl }, cancellationToken: context.CancellationToken);
                        }
                    }
                    catch (Exception ex)
                    {
                        context.Log.LogWarning($"Pulling Artifact {artifact.ArtifactId} file {version.name}{packageExtension} failed. {ex.Message}\r\n{ex.ToString()}");
                    }
                }
            }
        }
    }

    /// <summary>
    /// One downloadable file of an artifact version from the index; Purl turns its classifier and
    /// packaging into the id passed to the download.
    /// </summary>
    private record Maven2IndexFile(
        Maven2FetchInfo mavenFetchInfo,
        string name,
        string? description,
        DateTime? modified,
        long? size,
        string? hash,
        string? classifier,
        string? packaging
    )
    {
        public PackageVersionId Purl
        {
            get
            {
                string? extension = this.packaging;
                if (extension != null)
                {
                    // Filtered packaging kinds give no extension. Packaging ending in "-plugin" or
                    // "-feature", and "bundle", map to "jar", so "maven-plugin" is fetched as a
                    // .jar.
                    if (extension is "pom"
                        || extension is "${"
                        || extension is "null"
                        || extension.EndsWith(".asc.sha256")
                        || extension.EndsWith(".asc.sha512")
                        || extension.EndsWith(".sha256")
                        || extension.EndsWith(".sha512")
                        || extension.EndsWith(".md5.asc.sha256")
                        || extension.EndsWith(".md5.asc.sha512")
                    )
                    {
                        extension = null;
                    }
                    else if (extension.EndsWith("-plugin") || extension.EndsWith("-feature") || extension == "bundle")
                    {
                        extension = "jar";
                    }
                }

                string? subPath = null;
                // Example: classifier "sources" and extension "jar" give "-sources.jar", so the
                // qualifier is "type=-sources.jar". A classifier without an extension gives no
                // sub-path.
                if (!string.IsNullOrEmpty(this.classifier) && !string.IsNullOrEmpty(extension))
                {
                    subPath = $"-{this.classifier}.{extension}";
                }
                else if (!string.IsNullOrEmpty(extension))
                {
                    subPath = $".{extension}";
                }

                if (!string.IsNullOrEmpty(subPath))
                {
                    return new PackageVersionId(
                        mavenFetchInfo.NameId,
                        mavenFetchInfo.Version,
                        $"type={Uri.EscapeDataString(subPath)}"
                    );
                }
                else
                {
                    // Without an extension, the id carries only name and version.
                    return new PackageVersionId(
                        mavenFetchInfo.NameId,
                        mavenFetchInfo.Version
                    );
                }
            }
        }

    }

    /// <summary>
    /// Reads group, artifact and version in the same order that WritePackageInfo writes them. A
    /// null group was written as an empty string, so it comes back as "" rather than null.
    /// </summary>
    private protected override Maven2FetchInfo ReadPackageInfo(BinaryReader reader)
    {
        var group = reader.ReadString();
        var artifact = reader.ReadString();
        var version = reader.ReadString();

        return new Maven2FetchInfo(group, artifact, version);
    }

    private protected override void WritePackageInfo(BinaryWriter writer, Maven2FetchInfo info)
    {
        writer.Write(info.GroupId ?? string.Empty);
        writer.Write(info.ArtifactId);
        // The version is stored as its string form and passed back as a string when read.
        writer.Write(info.Version.ToString());
    }
}
