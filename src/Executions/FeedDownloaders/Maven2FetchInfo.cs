using System;
using Privobex.AlreFen.Feeds;

#nullable enable

namespace Privobex.AlreFen.Executions.FeedDownloaders;

/// <summary>
/// Represents a specific package and version in a Maven2 feed.
/// </summary>
/// <remarks>
/// <para>This struct is immutable.</para>
/// </remarks>
public readonly struct Maven2FetchInfo : IPackageFetchInfo
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Maven2FetchInfo"/> struct.
    /// </summary>
    /// <param name="groupId">The package group ID.</param>
    /// <param name="artifactId">The package artifact ID.</param>
    /// <param name="version">The package version.</param>
    public Maven2FetchInfo(string groupId, string artifactId, string version)
    {
        this.GroupId = groupId;
        this.ArtifactId = artifactId;
        this.Version = version;
        // VersionId is built once here from the three values, so it always matches GroupId,
        // ArtifactId and Version; PackageNameId takes the artifact ID before the group ID.
        this.VersionId = new PackageVersionId(new PackageNameId(FeedType.Maven2, this.ArtifactId, this.GroupId, null), this.Version, default(PUrlQualifier), null);
    }

    /// <summary>
    /// Gets the Maven2 package's group ID.
    /// </summary>
    public string GroupId { get; }
    /// <summary>
    /// Gets the Maven2 package's artifact ID.
    /// </summary>
    public string ArtifactId { get; }
    /// <summary>
    /// Gets the package version.
    /// </summary>
    public string Version { get; }
    /// <summary>
    /// Gets the strongly typed package version.
    /// </summary>
    public PackageVersionId VersionId { get; }
    /// <summary>
    /// Gets the strongly typed package name.
    /// </summary>
    public PackageNameId NameId => this.VersionId.Name;
    /// <summary>
    /// Gets the fully-qualified artifact name in the format "group/artifact".
    /// </summary>
    public string FullName => string.IsNullOrEmpty(this.GroupId) ? this.ArtifactId : this.GroupId + "/" + this.ArtifactId;
    /// <summary>
    /// The interface name reuses FullName, so a package with no group is reported by its artifact
    /// ID alone, with no leading slash; for example, group "org.x" with artifact "core" gives
    /// "org.x/core", and an empty group gives "core".
    /// </summary>
    string IPackageFetchInfo.Name => FullName;
    /// <summary>
    /// Gets a string for this package in the format "group/artifact 1.0.0".
    /// </summary>
    public override string ToString() => this.FullName + " " + this.Version;
}
