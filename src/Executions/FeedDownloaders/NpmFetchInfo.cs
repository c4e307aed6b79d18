/*
 * Identifies one npm package version to fetch; its IPackageFetchInfo name is the id's string form,
 * and ToString joins id and version with a space.
 */
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Npm;

namespace Privobex.AlreFen.Executions.FeedDownloaders;

public readonly struct NpmFetchInfo(NpmPackageId id, PackageVersion<SemanticVersion2> version) : IPackageFetchInfo
{
    public NpmPackageId Id { get; } = id;
    public PackageVersion<SemanticVersion2> Version { get; } = version;

    string IPackageFetchInfo.Name => this.Id.ToString();

    public override string ToString() => $"{this.Id} {this.Version}";
}
