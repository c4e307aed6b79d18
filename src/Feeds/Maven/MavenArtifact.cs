using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds.Maven
{
    /// <summary>
    /// Represents one or more versions of an artifact.
    /// </summary>
    public sealed class MavenArtifact : IEquatable<MavenArtifact>
    {
        internal MavenArtifact(MavenArtifactVersions versions)
        {
            if (versions == null)
                throw new ArgumentNullException(nameof(versions));

            this.GroupId = versions.GroupId;
            this.ArtifactId = versions.ArtifactId;
            this.ReleaseVersion = versions.Release;
            this.LatestVersion = versions.Latest;
            this.Updated = versions.LastUpdated;
        }
        /// <summary>
        /// Merges two views of the same artifact, for example the local one and one from a
        /// connector. The ids must match ignoring case, and the ids of a are kept.
        /// </summary>
        internal MavenArtifact(MavenArtifact a, MavenArtifact b)
        {
            if (a == null)
                throw new ArgumentNullException(nameof(a));
            if (b == null)
                throw new ArgumentNullException(nameof(b));
            if (!string.Equals(a.GroupId, b.GroupId, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException(nameof(this.GroupId));
            if (!string.Equals(a.ArtifactId, b.ArtifactId, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException(nameof(this.ArtifactId));

            this.GroupId = a.GroupId;
            this.ArtifactId = a.ArtifactId;
            // Takes the higher of the two versions. If one side is null, the other is used.
            this.ReleaseVersion = (a.ReleaseVersion == null || b.ReleaseVersion == null) ? a.ReleaseVersion ?? b.ReleaseVersion : (a.ReleaseVersion > b.ReleaseVersion ? a.ReleaseVersion : b.ReleaseVersion);
            this.LatestVersion = (a.LatestVersion == null || b.LatestVersion == null) ? a.LatestVersion ?? b.LatestVersion : (a.LatestVersion > b.LatestVersion ? a.LatestVersion : b.LatestVersion);
            // Takes the later of the two dates, falling back to whichever one is present.
            this.Updated = (a.Updated != null && b.Updated != null) ? (a.Updated > b.Updated ? a.Updated : b.Updated) : (a.Updated ?? b.Updated);
            this.IsLocal = a.IsLocal || b.IsLocal;
            // The counts are added, and when one side has none the other's count is used. For example,
            // 5 and 3 give 8, while 5 and null give 5.
            this.Downloads = (a.Downloads != null && b.Downloads != null) ? a.Downloads + b.Downloads : (a.Downloads ?? b.Downloads);
            // The name and description of a are preferred, and b only fills in when a has none.
            this.Name = AH.CoalesceString(a.Name, b.Name);
            this.Description = AH.CoalesceString(a.Description, b.Description);
        }
        /// <summary>
        /// The pools are optional. When given, they intern the id and version strings so that many
        /// artifacts can share one instance of each.
        /// </summary>
        internal MavenArtifact(MavenArtifacts_Extended artifact, InstancePool<string> idPool = null, InstancePool<string> versionPool = null)
        {
            if (artifact == null)
                throw new ArgumentNullException(nameof(artifact));

            this.GroupId = idPool != null ? idPool.Intern(artifact.GroupId_Text) : artifact.GroupId_Text;
            this.ArtifactId = idPool != null ? idPool.Intern(artifact.ArtifactId_Text) : artifact.ArtifactId_Text;
            this.Updated = artifact.Updated_Date;
            this.IsLocal = true;
            this.Downloads = artifact.Download_Count;
            this.Name = artifact.Name_Text;
            if (artifact.Description_Text != null)
                this.Description = Encoding.UTF8.GetString(artifact.Description_Text);
            // A blank version text leaves the version null instead of being passed to Parse.
            if (!string.IsNullOrWhiteSpace(artifact.ReleaseVersion_Text))
            {
                this.ReleaseVersion = MavenVersion.Parse(versionPool != null ? versionPool.Intern(artifact.ReleaseVersion_Text) : artifact.ReleaseVersion_Text);
            }
            if (!string.IsNullOrWhiteSpace(artifact.LatestVersion_Text))
            {
                this.LatestVersion = MavenVersion.Parse(versionPool != null ? versionPool.Intern(artifact.LatestVersion_Text) : artifact.LatestVersion_Text);
            }
        }
        /// <summary>
        /// Builds an artifact from connector documents. If docs is empty, sorted[0] throws. No
        /// release version, date or download count is set, and IsLocal stays false.
        /// </summary>
        internal MavenArtifact(string groupId, string artifactId, IEnumerable<ConnectorArtifactData> docs)
        {
            if (string.IsNullOrWhiteSpace(groupId))
                throw new ArgumentNullException(nameof(groupId));
            if (string.IsNullOrWhiteSpace(artifactId))
                throw new ArgumentNullException(nameof(artifactId));
            if (docs == null)
                throw new ArgumentNullException(nameof(docs));

            var versions = new Dictionary<MavenVersion, SparseArtifactData>();

            foreach (var doc in docs)
            {
                var version = doc.Version;
                var description = doc.Description;
                var name = doc.Name;
                // The first document seen for each version is kept. Later duplicates only fill in
                // a name or description that is still blank.
                if (versions.TryGetValue(version, out var existingSAD))
                {
                    if (string.IsNullOrWhiteSpace(existingSAD.Name) && !string.IsNullOrWhiteSpace(name))
                        existingSAD.Name = name;
                    if (string.IsNullOrWhiteSpace(existingSAD.Description) && !string.IsNullOrWhiteSpace(description))
                        existingSAD.Description = description;
                    continue;
                }

                versions.Add(version, new SparseArtifactData() { Name = name, Description = description });
            }

            // Sorted newest first, so the highest version becomes Latest, and the name and
            // description come from the newest version that has one.
            var sorted = versions.OrderByDescending(i => i.Key).ToList();

            this.GroupId = groupId;
            this.ArtifactId = artifactId;
            this.LatestVersion = sorted[0].Key;
            this.Name = sorted.Select(i => i.Value.Name).FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));
            this.Description = sorted.Select(i => i.Value.Description).FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));
        }

        /// <summary>
        /// Gets the group ID.
        /// </summary>
        public string GroupId { get; }
        /// <summary>
        /// Gets the artifact ID.
        /// </summary>
        public string ArtifactId { get; }
        /// <summary>
        /// Gets the version number indicated by the RELEASE tag, if available.
        /// </summary>
        public MavenVersion ReleaseVersion { get; }
        /// <summary>
        /// Gets the version number indicated by the LATEST tag, if available.
        /// </summary>
        public MavenVersion LatestVersion { get; }
        /// <summary>
        /// Gets the last date the artifact was updated.
        /// </summary>
        public DateTime? Updated { get; }
        /// <summary>
        /// Gets a value indicating whether this artifact is stored locally.
        /// </summary>
        public bool IsLocal { get; }
        /// <summary>
        /// Gets the total number of local downloads.
        /// </summary>
        public int? Downloads { get; }
        /// <summary>
        /// Gets an arbitrary name used for this artifact.
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Gets an arbitrary description used for this artifact.
        /// </summary>
        public string Description { get; }

        #region IEquatable<T>

        /// <summary>
        /// Determines whether two <see cref="MavenArtifact"/> objects are equal.
        /// </summary>
        /// <param name="other">The object to compare against this instance.</param>
        /// <returns>Value of true if the instances are identical; otherwise, false.</returns>
        public bool Equals(MavenArtifact other)
        {
            if (ReferenceEquals(this, other))
                return true;
            if (other == null)
                return false;
            return string.Equals(this.GroupId, other.GroupId, StringComparison.OrdinalIgnoreCase)
                && string.Equals(this.ArtifactId, other.ArtifactId, StringComparison.OrdinalIgnoreCase);
        }
        public override bool Equals(object obj) => this.Equals(obj as MavenArtifact);
        /// <summary>
        /// Both hashes use the same ignore-case comparer as Equals, so artifacts that are equal
        /// also get equal hash codes.
        /// </summary>
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.GroupId) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.ArtifactId);

        #endregion

        private sealed class SparseArtifactData
        {
            public string Name { get; set; }
            public string Description { get; set; }
        }

        internal sealed class ConnectorArtifactData
        {
            public MavenVersion Version { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
        }
    }
}
