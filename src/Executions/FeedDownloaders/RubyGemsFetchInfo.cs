/*
 * Identifies one gem to fetch by name, version and platform; Name serves as its IPackageFetchInfo
 * name, and ToString joins all three.
 */
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.RubyGems;

namespace Privobex.AlreFen.Executions.FeedDownloaders;

public readonly struct RubyGemsFetchInfo(string name, PackageVersion version, string platform) : IPackageFetchInfo
{
    public string Name { get; } = name;
    public PackageVersion Version { get; } = version;
    public string Platform { get; } = platform;

    public override string ToString() => $"{this.Name} {this.Version} {this.Platform}";
}
