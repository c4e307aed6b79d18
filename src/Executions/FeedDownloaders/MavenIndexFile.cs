/*
 * Holds one Maven index entry as a record, plus the group, artifact and version that identify what
 * to fetch; the fetch info gives the downloader its name through IPackageFetchInfo.
 */
using Privobex.AlreFen.Feeds.Maven;

#nullable enable
namespace Privobex.AlreFen.Executions.FeedDownloaders;

public record MavenIndexFile(
    MavenFetchInfo mavenFetchInfo,
    string name,
    string? description,
    DateTime? modified,
    long? size,
    string hash,
    string classifier,
    string packaging);

public readonly struct MavenFetchInfo(string groupId, string artifactId, MavenVersion version) : IPackageFetchInfo
{
    public string GroupId { get; } = groupId;
    public string ArtifactId { get; } = artifactId;
    public MavenVersion Version { get; } = version;
    /// <summary>
    /// A null or empty group gives only the artifact id; otherwise group and artifact are joined
    /// with a slash.
    /// </summary>
    public string FullName => string.IsNullOrEmpty(this.GroupId) ? this.ArtifactId : $"{this.GroupId}/{this.ArtifactId}";

    string IPackageFetchInfo.Name => this.FullName;

    public override string ToString() => $"{this.FullName} {Version}";
}
