/*
 * Adapts Maven version details to the shared package metadata type, tagging them with the "maven"
 * ecosystem.
 */
using Privobex.AlreFen.Feeds.Maven;
namespace Privobex.AlreFen.Feeds.AttributeFeeds;

/// <summary>
/// The base type has no parameters for the release and snapshot file names and paths, so they are
/// stored in the additional metadata under fixed keys.
/// </summary>
internal sealed class MavenPackageMetadata(string version, string name, string group, PackageReleaseType releaseType, string? versionFileName, string? lastUpdated, string? versionFilePath, string? releaseFileName, string? releaseFilePath, string? snapshotFileName, string? snapshotFilePath) : PackageMetadata(
    ecosystem: "maven",
    version: version,
    name: name,
    group: group,
    releaseType: releaseType,
    versionFileName: versionFileName,
    lastUpdated: lastUpdated,
    versionFilePath: versionFilePath,
    additionalMetadata: new()
    {
        { "ReleaseFileName", releaseFileName },
        { "ReleaseFilePath", releaseFilePath },
        { "SnapshotFileName", snapshotFileName },
        { "SnapshotFilePath", snapshotFilePath }
    }
)
{
}
