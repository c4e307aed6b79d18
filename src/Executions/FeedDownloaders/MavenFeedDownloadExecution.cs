/*
 * Copies Maven artifacts from a remote connector into a local feed, either for the named packages
 * or for every version listed in the repository's compressed index. ExecuteAsync picks one of the
 * two paths. Each path first records MavenFetchInfo entries through RecordPackageToFetch, then
 * walks the entries that GetPackagesToDownload yields, opening files through the connector and
 * installing each stream into the feed. A failure on a single file is caught and logged as a
 * warning, so the run goes on. ReadPackageInfo and WritePackageInfo store each entry as three
 * strings in one fixed order.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Maven;
namespace Privobex.AlreFen.Executions.FeedDownloaders;

#nullable enable

public sealed class MavenFeedDownloadExecution : FeedDownloadExecution<MavenFeed, MavenConnector, MavenFetchInfo>
{
    private protected override async Task ExecuteAsync(MavenFeed feed, MavenConnector connector, IManualExecutionContext context, string[]? packageNames)
    {
        // A null or empty name array means every artifact in the repository index is downloaded.
        if (packageNames is null or [])
        {
            await DownloadAllPackageVersionsAsync(feed, connector, context);
        }
        else
        {
            await DownloadSpecificPackagesAsync(feed, connector, context, packageNames);
        }
    }

    private async Task DownloadSpecificPackagesAsync(MavenFeed feed, MavenConnector connector, IManualExecutionContext context, string[] packageNames)
    {
        foreach (var p in packageNames.Select(p =>
                {
                    // The split point is the last colon if there is one, otherwise the last slash,
                    // otherwise the last dot. For example, "org.example:lib" splits into
                    // ("org.example", "lib"), and "org.example.lib" gives the same pair.
                    var last = p.Contains(':') ? p.LastIndexOf(':') : p.Contains('/') ? p.LastIndexOf('/') : p.LastIndexOf('.');
                    // With no separator at all, last is -1, so the whole string becomes the
                    // artifact id and the group id is null. For example, "lib" gives (null,
                    // "lib").
                    return last >= 0 ? (p[0..last], p[(last + 1)..]) : ((string?)null, p);
                }))
        {
            var versions = await connector.GetAllArtifactVersionsAsync(p.Item1, p.Item2);
            if (versions is null)
            {
                context.Log.LogWarning($"Artifact {p.Item2} not found.");
                continue;
            }

            // Every version the connector reports for the artifact is recorded, so naming an
            // artifact pulls all of its versions.
            foreach (var v in versions.Versions)
                this.RecordPackageToFetch(new MavenFetchInfo(p.Item1, p.Item2, v));
        }

        // This second pass runs only after all names have been resolved, and it works on the
        // entries the base class hands back.
        foreach (var info in this.GetPackagesToDownload())
        {
            var artifact = await connector.GetArtifactVersionAsync(info.GroupId, info.ArtifactId, info.Version.ToString());
            if (artifact is null)
            {
                context.Log.LogWarning($"Artifact {info.ArtifactId} {info.Version} not found.");
                continue;
            }
            context.Log.LogDebug($"Pulling Artifact {artifact.ArtifactId} .pom file.");
            // The .pom is pulled before the other files. PullIndexPackageAsync swallows its own
            // failures, so a missing POM does not stop the remaining files.
            await PullIndexPackageAsync(feed, connector, context, artifact, ".pom");

            // This is false when Packages is null or empty. In that case the code falls back to
            // the connector's file listing.
            if (artifact.Packages?.Count > 0)
            {
                foreach (var file in artifact.Packages)
                {
                    try
                    {
                        context.Log.LogDebug($"Pulling Artifact {artifact.ArtifactId} file {file}.");

                        using var fileStream = await connector.OpenFileAsync(artifact.GroupId, artifact.ArtifactId, artifact.Version.ToString(), file.Type!, file.FileName);

                        if (fileStream is not null)
                        {
                            await feed.InstallPackageAsync(artifact.GroupId, artifact.ArtifactId, artifact.Version.ToString(), file.Type!, file.FileName, fileStream);
                        }
                    }
                    catch
                    {
                        context.Log.LogWarning($"Artifact {artifact.ArtifactId} file {file} not found.");
                    }
                }
            }
            else
            {
                // The listing is filtered to drop the .pom, which was already pulled, as well as
                // signature and checksum files, so only content files remain.
                var fileNames = await connector.GetFileList(info.GroupId, info.ArtifactId, info.Version.ToString());
                var extendFileNames = fileNames
                    .Where(f => !f.EndsWith(".pom", StringComparison.OrdinalIgnoreCase) &&
                        !f.EndsWith(".asc", StringComparison.OrdinalIgnoreCase) &&
                        !f.EndsWith(".md5", StringComparison.OrdinalIgnoreCase) &&
                        !f.EndsWith(".sha1", StringComparison.OrdinalIgnoreCase) &&
                        !f.EndsWith(".sha256", StringComparison.OrdinalIgnoreCase) &&
                        !f.EndsWith(".sha512", StringComparison.OrdinalIgnoreCase))
                    .ToArray();

                foreach (var s in extendFileNames)
                {
                    try
                    {
                        context.Log.LogDebug($"Pulling Artifact {artifact.ArtifactId} file {s}.");

                        // The classifier and extension are taken as what remains of the file name
                        // after removing the "artifact-version" prefix, which is the base file name. For
                        // example, "foo-1.0-sources.jar" gives "-sources.jar" and "foo-1.0".
                        var fileType = s.Replace($"{artifact.ArtifactId}-{artifact.Version}", string.Empty);
                        // The base name is the file name with the fileType suffix cut off. For
                        // example, "foo-1.0-sources.jar" (19 characters) with fileType
                        // "-sources.jar" (12 characters) gives s[..7], which is "foo-1.0".
                        using var fileStream = await connector.OpenFileAsync(artifact.GroupId, artifact.ArtifactId, artifact.Version.ToString(), fileType, s[..^fileType.Length]);
                        
                        if (fileStream is not null)
                        {
                            await feed.InstallPackageAsync(artifact.GroupId, artifact.ArtifactId, artifact.Version.ToString(), fileType, s[..^fileType.Length], fileStream);
                        }
                    }
                    catch
                    {
                        context.Log.LogWarning($"Artifact {artifact.ArtifactId} file {s} not found.");
                    }
                }

                // The fixed list of jar, war and ear variants is tried only when the listing left
                // no content files. Each variant that does not exist fails silently inside
                // PullIndexPackageAsync.
                if (extendFileNames.Length == 0)
                {
                    await PullIndexPackageAsync(feed, connector, context, artifact, ".jar");
                    await PullIndexPackageAsync(feed, connector, context, artifact, "-sources.jar");
                    await PullIndexPackageAsync(feed, connector, context, artifact, "-javadoc.jar");
                    await PullIndexPackageAsync(feed, connector, context, artifact, ".war");
                    await PullIndexPackageAsync(feed, connector, context, artifact, "-sources.war");
                    await PullIndexPackageAsync(feed, connector, context, artifact, "-javadoc.war");
                    await PullIndexPackageAsync(feed, connector, context, artifact, ".ear");
                    await PullIndexPackageAsync(feed, connector, context, artifact, "-sources.ear");
                    await PullIndexPackageAsync(feed, connector, context, artifact, "-javadoc.ear");
                }
            }
        }
    }

    /// <summary>
    /// Opens the file by type alone, with a null file name, and installs it if a stream comes back.
    /// An exception returns early without logging, so the debug line appears only when no exception
    /// was thrown, including when the stream was null.
    /// </summary>
    private static async Task PullIndexPackageAsync(MavenFeed feed, MavenConnector connector, IManualExecutionContext context, FullMavenArtifactVersionInfo artifact, string fileType)
    {
        try
        {
            using var fileStream = await connector.OpenFileAsync(artifact.GroupId, artifact.ArtifactId, artifact.Version.ToString(), fileType, null);

            if (fileStream is not null)
            {
                await feed.InstallPackageAsync(artifact.GroupId, artifact.ArtifactId, artifact.Version.ToString(), fileType, fileStream);
            }
        }
        catch
        {
            return;
        }

        context.Log.LogDebug($"Pulling Artifact {artifact.ArtifactId} {fileType}.");
    }

    private async Task DownloadAllPackageVersionsAsync(MavenFeed feed, MavenConnector connector, IManualExecutionContext context)
    {
        const string RepositoryIndexPath = ".index/nexus-maven-repository-index.gz";
        
        // The trailing slash is trimmed so that exactly one slash separates the connector URL from
        // the index path.
        var indexUrl = connector.ConnectorUrl.TrimEnd('/') + "/" + RepositoryIndexPath;
        context.Log.LogDebug($"Downloading repository index from {indexUrl}");

        using var response = await connector.GetCachedResponseAsync(indexUrl);
        // An index whose declared length exceeds 50,000,000 bytes stops the whole run before any
        // of it is read.
        if (response.ContentLength > 50000000)
        {
            context.Log.LogError("Repository index is too large to migrate.");
            return;
        }

        // Several index documents can describe the same coordinate, for example one per
        // classifier. Their file entries collect in one list per MavenFetchInfo key.
        var versionInfoFiles = new ConcurrentDictionary<MavenFetchInfo, List<MavenIndexFile>>();

        using ( var contentStream = response.GetContentStream() )
        using ( var gzipStream = new System.IO.Compression.GZipStream(contentStream, System.IO.Compression.CompressionMode.Decompress) )
        using ( var gzipBuffer = new System.IO.BufferedStream(gzipStream, 64 * 1024) )
        using ( var reader = new MavenIndexReader(gzipBuffer) )
        {
            int docCount = 1;
            while ( reader.ReadDocument(out var document) )
            {
                docCount++;

                // A progress line is written every 100,000 documents.
                if ( docCount % 100000 == 0 )
                    context.Log.LogDebug($"Documents processed: {docCount}");

                // Documents that are not valid, or whose coordinates cannot be parsed, are skipped
                // without any log entry.
                if ( !document.Valid || !document.TryParseCoordinates(out var groupId, out var artifactId, out var versionString, out var packaging) )
                    continue;

                var info = new MavenFetchInfo(groupId, artifactId, MavenVersion.Parse(versionString));
                // The key is checked before GetOrAdd, so a coordinate is recorded only once. This
                // holds even when later documents add more files to the same key.
                if (!versionInfoFiles.ContainsKey(info))
                    this.RecordPackageToFetch(info);
                var fileInfos = versionInfoFiles.GetOrAdd(info, (key) => new());
                // A missing name falls back to "artifactId-version", and a default LastModified is
                // stored as null.
                fileInfos.Add(new MavenIndexFile(
                    info,
                    document.Name ?? $"{info.ArtifactId}-{info.Version}",
                    document.Description,
                    document.LastModified == default ? null : document.LastModified,
                    document.Size,
                    document.Hash,
                    packaging,
                    document.Packaging
                ));
            }
        }

        foreach (var info in this.GetPackagesToDownload())
        {
            // Entries without index files are skipped.
            if (!versionInfoFiles.TryGetValue(info, out var files))
                continue;

            context.Log.LogDebug($"Pulling Artifact {info.ArtifactId} pom file.");

            try
            {
                // One .pom is fetched per version, separately from the file loop below.
                using var stream = await connector.OpenFileAsync(info.GroupId, info.ArtifactId, info.Version.ToString(), ".pom", null);

                if(stream is not null)
                {
                    await feed.InstallPackageAsync(info.GroupId, info.ArtifactId, info.Version.ToString(), ".pom", stream);
                }
            }
            catch
            {
                context.Log.LogWarning($"Artifact {info.ArtifactId} pom file not found.");
            }

            foreach (var file in files)
            {
                string filetype = "";
                // The file suffix is built from the classifier and the packaging. For example,
                // classifier "sources" with packaging "jar" gives "-sources.jar", and an empty
                // classifier gives ".jar".
                if (!string.IsNullOrEmpty(file.classifier))
                {
                    filetype = $"-{file.classifier}.{file.packaging}";
                }
                else
                {
                    filetype = $".{file.packaging}";
                }
                try
                {
                    context.Log.LogDebug($"Pulling Artifact {info.ArtifactId} file {file.name}{filetype}.");

                    // The file is named artifact-version; the index's name ("n") is the POM's project name.
                    using var fileStream = await connector.OpenFileAsync(info.GroupId, info.ArtifactId, info.Version.ToString(), filetype, null);
                    if (fileStream is not null)
                    {
                        await feed.InstallPackageAsync(info.GroupId, info.ArtifactId, info.Version.ToString(), filetype, fileStream);
                    }
                }
                catch
                {
                    context.Log.LogWarning($"Artifact {info.ArtifactId} file {file.name}{filetype} not found.");
                }
            }
        }
    }

    /// <summary>
    /// Builds "group/artifact" from the artifact's coordinates, or returns the artifact id alone
    /// when the group id is null or empty. For example, "org.example" and "lib" give
    /// "org.example/lib".
    /// </summary>
    internal static string Clf(FullMavenArtifactVersionInfo artifact)
    {
        return string.IsNullOrEmpty(artifact.GroupId) ? artifact.ArtifactId : artifact.GroupId + "/" + artifact.ArtifactId;
    }

    /// <summary>
    /// Reads the three strings in the same order WritePackageInfo writes them. A group id that was
    /// null when written comes back as an empty string, not null.
    /// </summary>
    private protected override MavenFetchInfo ReadPackageInfo(BinaryReader reader)
    {
        var groupId = reader.ReadString();
        var artifactId = reader.ReadString();
        var version = MavenVersion.Parse(reader.ReadString());
        return new MavenFetchInfo(groupId, artifactId, version);
    }

    private protected override void WritePackageInfo(BinaryWriter writer, MavenFetchInfo info)
    {
        // A null group id is written as an empty string, because BinaryWriter.Write(string) throws
        // on null.
        writer.Write(info.GroupId ?? string.Empty);
        writer.Write(info.ArtifactId);
        writer.Write(info.Version.ToString());
    }
}
