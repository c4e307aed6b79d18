/*
 * Lists and downloads extension packages from a universal package feed. The constructor builds one
 * feed client whose transport gets its HTTP clients from SDK.CreateHttpClient, and both methods
 * use that client. GetExtensionsAsync turns each package version under "inedox" into extension
 * info and keeps either every version or only the highest one per name. DownloadFileAsync streams
 * one chosen package into a .upack file inside a rooted directory.
 */
using System.Threading.Tasks;
using Privobex.IO;
using Privobex.UPack;
using Privobex.UPack.Net;

namespace Privobex.AlreFen.Den;

public sealed class ExtensionFeedClient
{
    private readonly UniversalFeedClient client;
    public ExtensionFeedClient(string feedUrl)
    {
        this.client = new UniversalFeedClient(new UniversalFeedEndpoint(feedUrl), new DefaultApiTransport { HttpClientFactory = static r => SDK.CreateHttpClient() });
    }

    public string FeedUrl => this.client.Endpoint.Uri.ToString();

    /// <summary>
    /// TryCreate decides which feed versions count, and allProducts is passed on to it; versions it
    /// rejects are skipped.
    /// </summary>
    public async Task<IReadOnlyList<RemoteExtensionInfo>> GetExtensionsAsync(bool allProducts = false, bool allVersions = false, CancellationToken cancellationToken = default)
    {
        List<RemoteExtensionInfo> all = [];
        Dictionary<string, RemoteExtensionInfo> dict = [];
        await foreach (var version in this.client.EnumeratePackageVersionsAsync("inedox", cancellationToken: cancellationToken).ConfigureAwait(false))
        {
            if (RemoteExtensionInfo.TryCreate(version, out var info, allProducts))
            {
                // When deduplicating, only a strictly higher version replaces the stored one, so
                // the sequence 1.0.0, 2.0.0, 1.5.0 for one name ends at 2.0.0, and an equal
                // version keeps the first one seen.
                if (allVersions)
                {
                    all.Add(info);
                }
                else if (!dict.TryGetValue(info.Name, out var existing) || existing.Version < info.Version)
                {
                    dict[info.Name] = info;
                }
            }
        }

        if (allVersions)
            return all;

        return [.. dict.Values];
    }
    /// <summary>
    /// A relative target directory is rejected before any network call. A package missing from the
    /// feed throws before the directory is created. The file name uses the extension name alone, so
    /// FileMode.Create overwrites an earlier download of any version of that extension. After the
    /// copy, the file's last-write time is set to the package's publish time.
    /// </summary>
    public async Task DownloadFileAsync(RemoteExtensionInfo extension, string targetDirectory, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(extension);
        ArgumentException.ThrowIfNullOrEmpty(targetDirectory);

        if (!PathEx.IsPathRooted(targetDirectory))
        {
            throw new ArgumentException("Target directory is not rooted.");
        }

        using var sourceStream = await this.client.GetPackageStreamAsync(
            new UniversalPackageId("inedox", extension.Name),
            new UniversalPackageVersion(
                extension.Version.Major,
                extension.Version.Minor,
                extension.Version.Patch,
                extension.Version.Prerelease
            ),
            cancellationToken
        ).ConfigureAwait(false)
            ?? throw new InvalidOperationException("Package was not found in the remote feed.");

        DirectoryEx.Create(targetDirectory);
        var fileName = PathEx.Combine(targetDirectory, extension.Name + ".upack");

		using (var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.SequentialScan | FileOptions.Asynchronous))
		{
			await sourceStream.CopyToAsync(fileStream, cancellationToken).ConfigureAwait(false);
		}

		FileEx.SetLastWriteTime(fileName, extension.Published.UtcDateTime);
	}
}
