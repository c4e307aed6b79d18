using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace Privobex.AlreFen.Feeds.Maven;

/// <summary>
/// The versions of one artifact, as listed by a maven-metadata.xml document.
/// </summary>
public sealed class MavenArtifactVersions
{
    public MavenArtifactVersions(string groupId, string artifactId, IEnumerable<MavenVersion> versions, DateTime? updated, MavenVersion? release)
    {
        ArgumentNullException.ThrowIfNull(versions);

        this.GroupId = groupId;
        this.ArtifactId = artifactId;
        this.Versions = versions.Distinct().Order().ToList().AsReadOnly();
        this.LastUpdated = updated;
        this.Release = release;
    }

    public string GroupId { get; }
    public string ArtifactId { get; }
    /// <summary>
    /// Distinct versions, lowest first.
    /// </summary>
    public IReadOnlyList<MavenVersion> Versions { get; }
    public DateTime? LastUpdated { get; }
    public MavenVersion? Release { get; }
    /// <summary>
    /// The highest version listed, or null when there is none.
    /// </summary>
    public MavenVersion? Latest => this.Versions.Count > 0 ? this.Versions[^1] : null;

    /// <summary>
    /// Reads a maven-metadata.xml document: artifact metadata (versioning/versions/version, release, lastUpdated)
    /// or snapshot metadata of one -SNAPSHOT version (versioning/snapshotVersions/snapshotVersion/value).
    /// </summary>
    public static MavenArtifactVersions FromXml(XmlReader reader)
    {
        ArgumentNullException.ThrowIfNull(reader);

        var doc = XDocument.Load(reader);
        var root = doc.Root ?? throw new InvalidDataException("maven-metadata.xml has no root element.");
        var ns = root.Name.Namespace;
        var versioning = root.Element(ns + "versioning");

        var versions = new List<MavenVersion>();
        foreach (var v in versioning?.Element(ns + "versions")?.Elements(ns + "version") ?? [])
        {
            if (!string.IsNullOrWhiteSpace(v.Value))
                versions.Add(MavenVersion.Parse(v.Value.Trim()));
        }
        foreach (var v in versioning?.Element(ns + "snapshotVersions")?.Elements(ns + "snapshotVersion") ?? [])
        {
            var value = (string?)v.Element(ns + "value");
            if (!string.IsNullOrWhiteSpace(value))
                versions.Add(MavenVersion.Parse(value.Trim()));
        }

        // A snapshot document without snapshotVersions still names its own version.
        var ownVersion = (string?)root.Element(ns + "version");
        if (versions.Count == 0 && !string.IsNullOrWhiteSpace(ownVersion))
            versions.Add(MavenVersion.Parse(ownVersion.Trim()));

        var releaseText = (string?)versioning?.Element(ns + "release");
        var updatedText = (string?)versioning?.Element(ns + "lastUpdated");
        var updated = DateTime.TryParseExact(updatedText?.Trim(), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d) ? d : (DateTime?)null;

        return new MavenArtifactVersions(
            ((string?)root.Element(ns + "groupId"))?.Trim() ?? string.Empty,
            ((string?)root.Element(ns + "artifactId"))?.Trim() ?? string.Empty,
            versions,
            updated,
            !string.IsNullOrWhiteSpace(releaseText) ? MavenVersion.Parse(releaseText.Trim()) : null
        );
    }

    /// <summary>
    /// Merges two lists of the same artifact: all versions of both, the later update time (or the one known), the higher release version.
    /// The ids of <paramref name="a"/> are kept.
    /// </summary>
    public static MavenArtifactVersions Union(MavenArtifactVersions a, MavenArtifactVersions b)
    {
        ArgumentNullException.ThrowIfNull(a);
        ArgumentNullException.ThrowIfNull(b);

        var release = a.Release is null || b.Release is null ? a.Release ?? b.Release : (a.Release >= b.Release ? a.Release : b.Release);
        return new MavenArtifactVersions(a.GroupId, a.ArtifactId, a.Versions.Concat(b.Versions), a.LastUpdated is null || b.LastUpdated > a.LastUpdated ? b.LastUpdated ?? a.LastUpdated : a.LastUpdated, release);
    }
}
