namespace Privobex.AlreFen.Feeds.Maven;

/// <summary>
/// One version of an artifact as seen by retention rules: its files taken together.
/// </summary>
public sealed class MavenRetentionArtifact : IRetentionItem
{
    public required string GroupId { get; init; }
    public required string ArtifactId { get; init; }
    public required PackageVersion<MavenVersion> Version { get; init; }
    /// <summary>
    /// True when every file of the version is cached from a connector.
    /// </summary>
    public bool Cached { get; init; }
    public long Downloads { get; init; }
    public long Size { get; init; }
    public DateTime LastUsed { get; init; }

    /// <summary>
    /// "group:artifact", the name retention rules match.
    /// </summary>
    public string Name => $"{this.GroupId}:{this.ArtifactId}";
    PackageVersion IRetentionItem.Version => this.Version;
    // Legacy Maven feeds record no usage or release data.
    DateTime? IRetentionItem.UsageRemovedDate => null;
    bool IRetentionItem.HasActiveUsage => false;
    bool IRetentionItem.HasActiveReleases => false;
    DateTime? IRetentionItem.MostRecentReleaseDate => null;

    public override string ToString() => $"{this.Name}:{this.Version}";
}
