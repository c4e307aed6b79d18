/*
 * Builds a universal package zip from virtual package metadata. The local functions share the
 * output archive and a set of entry names already written: upack.json goes in first, then every
 * content and metacontent item is expanded either by copying entries out of another package or by
 * downloading a single file. Paths are compared with forward slashes, and the first item to claim
 * a path keeps it; later claims are skipped. Sources are opened from a URL when one is set,
 * otherwise from the feed by group, name and version.
 */
using System.IO.Compression;
using System.Net;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.ExecutionEngine.Executer;
using Privobex.UPack.Packaging;
using Newtonsoft.Json;

namespace Privobex.AlreFen.Feeds.Universal;

/// <summary>
/// Provides support for creating universal packages from virtual packages.
/// </summary>
internal static class VirtualPackageFetcher
{
    /// <summary>
    /// Creates a universal package file from virtual package metadata.
    /// </summary>
    /// <param name="outputStream">Stream where the universal package will be written to.</param>
    /// <param name="feed">Feed which is used to satisfy the package and file requests.</param>
    /// <param name="metadata">Metadata of the virtual package.</param>
    /// <returns>Task that completes when the package has been written.</returns>
    /// <exception cref="Privobex.Web.HttpException">The virtual package could not be created.</exception>
    public static async Task BuildVirtualPackageAsync(Stream outputStream, UniversalFeed feed, UniversalPackageMetadata metadata)
    {
        // Seeding the set with upack.json means no content item, including a whole source package
        // copied at the root, can replace the manifest written below.
        var addedContent = new HashSet<string> { "upack.json" };

        // The archive leaves outputStream open for the caller; the zip is finished when it is
        // disposed at the end of the method, after both loops have run.
        using var destZip = new ZipArchive(outputStream, ZipArchiveMode.Create, true);
        {
            using (var upackStream = destZip.CreateEntry("upack.json").Open())
            {
                WriteMetadata(upackStream, metadata);
            }

            // reverse the content lists so that things are prioritized from top to bottom,
            // rather than the usual overwriting order which is bottom to top.
            foreach (var content in metadata.Contents.Reverse())
                await AddContentAsync(content, "package/").ConfigureAwait(false);

            foreach (var inst in metadata.Metacontents.Reverse())
                await AddContentAsync(inst, String.Empty).ConfigureAwait(false);
        }

        async Task AddContentAsync(VirtualPackageContent content, string defaultRoot)
        {
            // With defaultRoot "package/", a VirtualPath of "/bin" gives "package/bin", and an
            // empty VirtualPath gives "package/".
            var targetPath = BuildVirtualPath(content.VirtualPath, defaultRoot);

            if (content.Source is VirtualPackageSource packageSource)
            {
                // Without a PackagePath, the source package's subtree under the same default root
                // is copied, so by default "package/" maps to "package/" and metacontents copy the
                // whole package.
                await AddPackageContentAsync(content, packageSource.PackagePath ?? defaultRoot, targetPath).ConfigureAwait(false);
            }
            else
            {
                await AddFileContentAsync(content, targetPath);
            }
        }
        async Task AddPackageContentAsync(VirtualPackageContent content, string sourceRoot, string targetRoot)
        {
            targetRoot = targetRoot?.Trim('/', '\\');
            sourceRoot = sourceRoot.Replace('\\', '/');

            // open the source package as a stream
            using (var srcStream = await OpenContentStreamAsync(feed, content).ConfigureAwait(false))
            using (var srcZip = new ZipArchive(new BufferedStream(srcStream, 1024 * 64), ZipArchiveMode.Read))
            {
                foreach (var src in srcZip.Entries)
                {
                    // The length check skips the entry whose name equals the root itself; an empty
                    // sourceRoot matches every named entry.
                    if (src.FullName.Length > sourceRoot.Length && src.FullName.Replace('\\', '/').StartsWith(sourceRoot))
                    {
                        CopyEntry(src);
                    }
                }
            }

            void CopyEntry(ZipArchiveEntry src)
            {
                // Example: sourceRoot "package/", entry "package/lib/a.dll" and targetRoot
                // "package/bin" give "package/bin/lib/a.dll".
                var fileName = src.FullName.Substring(sourceRoot.Length).TrimStart('/', '\\');

                if (!String.IsNullOrEmpty(targetRoot))
                    fileName = targetRoot + "/" + fileName;

                fileName = fileName.Replace('\\', '/');

                if (!addedContent.Add(fileName))
                    return;

                var entry = destZip.CreateEntry(fileName, CompressionLevel.Fastest);
                entry.LastWriteTime = src.LastWriteTime;
                // Zero-length entries, such as directory markers, are created without copying
                // data.
                if (src.Length > 0)
                {
                    using (var srcEntry = src.Open())
                    using (var destEntry = entry.Open())
                    {
                        srcEntry.CopyTo(destEntry);
                    }
                }
            }
        }
        async Task AddFileContentAsync(VirtualPackageContent content, string targetPath)
        {
            targetPath = targetPath?.Trim('/', '\\');
            var url = content.Source.Url.TrimEnd('/', '\\');
            var index = url.LastIndexOf('/') + 1;

            if (index <= 0)
                throw new InvalidOperationException("Expected a / in the url argument \"" + url + "\".");

            var fileName = url.Substring(index, url.Length - index);

            if (String.IsNullOrEmpty(fileName))
                throw new InvalidOperationException("Expected a filename in the url argument \"" + url + "\".");

            string entryName = String.IsNullOrEmpty(targetPath) ? fileName : targetPath + "/" + fileName;
            // The duplicate check comes before the source is opened, so a skipped file is never
            // downloaded.
            if (!addedContent.Add(entryName))
                return;

            using (var srcStream = await OpenContentStreamAsync(feed, content).ConfigureAwait(false))
            using (var destStream = destZip.CreateEntry(entryName).Open())
            {
                srcStream.CopyTo(destStream);
            }
        }
    }

    private static string BuildVirtualPath(string specifiedPath, string defaultPath)
    {
        if (string.IsNullOrWhiteSpace(specifiedPath))
            return defaultPath;

        // The default path is used as a plain prefix, so it must already end in a slash or be
        // empty.
        return defaultPath + specifiedPath.TrimStart('/', '\\');
    }

    private static void WriteMetadata(Stream stream, UniversalPackageMetadata metadata)
    {
        using (var streamWriter = new StreamWriter(stream, PrivobexLib.UTF8Encoding))
        using (var jsonWriter = new JsonTextWriter(streamWriter) { Formatting = Newtonsoft.Json.Formatting.Indented })
        {
            var o = metadata.GetJObject();
            // The written manifest carries no content lists, so the built package does not
            // describe itself as virtual.
            o.Remove("contents");
            o.Remove("metaContents");
            o.WriteTo(jsonWriter);
        }
    }
    private static async Task<Stream> OpenContentStreamAsync(UniversalFeed feed, VirtualPackageContent content)
    {
        // A URL takes precedence; name and version are used only when no URL is set.
        if (!string.IsNullOrEmpty(content.Source?.Url))
        {
            var request = System.Net.WebRequest.CreateHttp(content.Source.Url);
            request.Headers.Add("X-NoVirtualPackages", "true");
            request.AllowReadStreamBuffering = false;

            var response = (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false);
            // If getting the body stream fails, the response is disposed here; on success the
            // caller owns it through the returned stream.
            try
            {
                return response.GetResponseStream();
            }
            catch
            {
                response.Dispose();
                throw;
            }
        }

        if (content.Source is VirtualPackageSource packageSource && !string.IsNullOrEmpty(packageSource.Name) && !string.IsNullOrEmpty(packageSource.Version))
        {
            // NoVirtual asks the feed for the stored package rather than building another virtual
            // one.
            var sourceStream = await feed.OpenPackageAsync(packageSource.Group, packageSource.Name, UniversalPackageVersion.Parse(packageSource.Version), OpenPackageOptions.NoVirtual).ConfigureAwait(false);
            // A missing source package surfaces as a 400 error instead of a null stream.
            if (sourceStream == null)
                throw new Privobex.Web.HttpException(400, $"Source package (group: {packageSource.Group}, name: {packageSource.Name}, version: {packageSource.Version}) not found.");

            return sourceStream;
        }

        throw new Privobex.Web.HttpException(400, "Unknown content.");
    }
}
