/*
 * Identifies one NuGet package version to fetch; the id alone is its IPackageFetchInfo name, and
 * ToString joins id and version.
 */
using Privobex.AlreFen.Feeds.NuGet;

namespace Privobex.AlreFen.Executions.FeedDownloaders;

public readonly struct NuGetFetchInfo(string id, PackageVersion<NuGetVersion> version) : IPackageFetchInfo
{
    public string Id { get; } = id;
    public PackageVersion<NuGetVersion> Version { get; } = version;

    string IPackageFetchInfo.Name => this.Id;

    public override string ToString() => $"{this.Id} {this.Version}";
}
