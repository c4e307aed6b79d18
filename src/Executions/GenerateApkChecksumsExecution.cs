/*
 * Fills in missing checksums for APK packages. For each APK feed it loads the package versions
 * whose Checksum_Bytes is null, opens each local package file and extracts the control checksum
 * through PkgInfo. It then stores that checksum back for the feed and package version. A missing
 * file or control stream is logged and skips only that package. CreateSeekableStream buffers any
 * stream that can't seek.
 */
using System.Security.Cryptography;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.IO;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Apk;

namespace Privobex.AlreFen.Executions;

/// <summary>
/// Manual execution that generates checksums for APK feed packages that don't have them.
/// </summary>
public sealed class GenerateApkChecksumsExecution : ManualExecution
{
    public override async Task ExecuteAsync(IManualExecutionContext context)
    {
        // Inactive feeds are included, and the type name match ignores case.
        var apkFeeds = (await DB.Feeds_GetFeedsAsync(true))
            .Where(f => f.FeedType_Name.Equals("APK", StringComparison.OrdinalIgnoreCase))
            .ToList();

        // Example: 0 gives "No APK feeds found", 1 gives the singular form, and 3 gives "3 APK
        // feeds found".
        context.Log.LogInformation(apkFeeds.Count switch 
        {
            0 => "No APK feeds found",
            1 => "1 APK feed found",
            _ => $"{apkFeeds.Count} APK feeds found"
        });

        foreach (var feed in apkFeeds)
        {
            // Each feed gets its own child log scope, and its ApkFeed is disposed at the end of
            // each iteration.
            using var log = context.Log.CreateChildScope($"{feed.Feed_Name} Feed");
            using var apkFeed = new ApkFeed(feed, null);
            apkFeed.SetLogger(log);

            // Only packages that lack a checksum are processed, so a re-run skips the ones already
            // filled.
            var packages = DB.Context.Default.Apk_GetPackageVersions(feed.Feed_Id)
                .Where(p => p.Checksum_Bytes == null)
                .ToList();

            log.LogDebug($"Found {packages.Count} packages in feed without a checksum.");

            foreach (var pkg in packages)
            {
                var pUrl = pkg.GetPUrl();
                
                log.LogInformation($"Computing checksum for {pUrl}...");
                
                using var packageStream = await apkFeed.OpenLocalPackageAsync(pkg, OpenPackageOptions.RandomAccess, context.CancellationToken);
                // A null stream means the file is missing; the package keeps a null checksum, so a
                // later run picks it up again.
                if (packageStream == null)
                {
                    log.LogError($"Package file not found for {pUrl}.");
                    continue;
                }

                // When the opened stream can already seek, this is the same object, not a copy.
                using var seekablePackageStream = CreateSeekableStream(packageStream);
                if (!PkgInfo.TryGetControlChecksum(seekablePackageStream, out var checksum))
                {
                    log.LogError($"Could not find control stream in {pUrl}.");
                    continue;
                }

                // The checksum is logged in base64 with a "Q1" prefix.
                log.LogDebug($"Checksum is Q1{Convert.ToBase64String(checksum)}");
                await DB.Apk_CreateOrUpdatePackageVersionAsync(feed.Feed_Id, pkg.PackageVersion_Id, checksum);
            }
        }
    }

    /// <summary>
    /// A seekable stream is returned unchanged. Otherwise the whole stream is copied into a
    /// TemporaryStream and rewound to position 0 so reads start at the beginning, and the caller
    /// must dispose the returned stream.
    /// </summary>
    internal static Stream CreateSeekableStream(Stream stream)
    {
        if (stream.CanSeek)
            return stream;

        var result = new TemporaryStream();
        stream.CopyTo(result);
        result.Position = 0;
        return result;
    }
}
