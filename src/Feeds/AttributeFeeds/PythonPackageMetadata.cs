/*
 * Adapts PyPI version details to the shared package metadata type under the "pypi" ecosystem; the
 * group is always null.
 */
using Privobex.Diagnostics;
using Privobex.Extensibility.FileSystems;
using Privobex.AlreFen.Feeds.Pypi;
using Privobex.AlreFen.Pypi;
using Privobex.AlreFen.Pypi.Format;
namespace Privobex.AlreFen.Feeds.AttributeFeeds;

/// <summary>
/// The release file name and path, the yanked flag and its reason have no base parameter, so they
/// are stored in the additional metadata under fixed keys.
/// </summary>
internal sealed class PythonPackageMetadata(string version, string name, PackageReleaseType releaseType, string? versionFileName, string? lastUpdated, string? versionFilePath, string? releaseFileName, string? releaseFilePath, bool yanked, string? yankedReason) : PackageMetadata(
    ecosystem: "pypi",
    version: version,
    name: name,
    group: null,
    releaseType: releaseType,
    versionFileName: versionFileName,
    lastUpdated: lastUpdated,
    versionFilePath: versionFilePath,
    additionalMetadata: new()
    {
        { "ReleaseFileName", releaseFileName },
        { "ReleaseFilePath", releaseFilePath },
        { "Yanked", yanked },
        { "YankedReason", yankedReason }
    }
)
{
}
