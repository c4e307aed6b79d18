
/*
 * Adapts a Docker image retention row to IRetentionItem, either for the image itself or for one of
 * its tags. The version handed to retention logic is a FakeRetentionVersion that carries the
 * digest when untagged or the tag name when tagged, optionally parsed as a semantic version.
 * Missing size, last-use and active-usage values default to 0, DateTime.MinValue and false.
 */
namespace Privobex.AlreFen.Feeds.Docker
{
    internal sealed class DockerRetentionItem : IRetentionItem
    {
        private readonly PackageVersion<FakeRetentionVersion> fakeVersion;

        public DockerRetentionItem(Data.Tables.DockerImages_Retention image)
        {
            this.Name = image.Repository_Name;
            this.Size = image.Image_Size ?? 0;
            this.Downloads = image.Download_Count;
            this.LastUsed = image.LastUsed_Date ?? DateTime.MinValue;
            this.Cached = image.Cached_Indicator;
            this.UsageRemovedDate = image.Usage_LatestRemoved_Date;
            this.HasActiveUsage = image.HasActiveUsage_Indicator ?? false;
            this.ImageDigest = image.Image_Digest;
            // Image-only items use the digest as the version value with Tag false, so IsPrerelease
            // reports them as prereleases.
            this.fakeVersion = new PackageVersion<FakeRetentionVersion>(new FakeRetentionVersion(image.Image_Digest, false, false));
        }
        public DockerRetentionItem(Data.Tables.DockerImages_Retention image, Data.Tables.DockerRepositoryTags_Retention tag, bool semver)
        {
            this.Name = image.Repository_Name;
            this.Size = image.Image_Size ?? 0;
            this.Downloads = image.Download_Count;
            this.LastUsed = image.LastUsed_Date ?? DateTime.MinValue;
            this.Cached = image.Cached_Indicator;
            this.UsageRemovedDate = image.Usage_LatestRemoved_Date;
            this.HasActiveUsage = image.HasActiveUsage_Indicator ?? false;
            this.ImageDigest = image.Image_Digest;
            // Tag items use the tag name. With semver true the name is also parsed, and when that
            // parse succeeds, ordering uses semantic versions.
            this.fakeVersion = new PackageVersion<FakeRetentionVersion>(new FakeRetentionVersion(tag.Tag_Name, true, semver));
        }

        public string Name { get; }
        public long Size { get; }
        public long Downloads { get; }
        public DateTime LastUsed { get; }
        public bool Cached { get; }
        public DateTime? UsageRemovedDate { get; }
        public bool HasActiveUsage { get; }
        public string? ImageDigest { get; }
        /// <summary>
        /// Non-null only for items built from a tag row.
        /// </summary>
        public string? Tag => this.fakeVersion.ParsedVersion.Tag ? this.fakeVersion.ParsedVersion.Value : null;

        PackageVersion IRetentionItem.Version => this.fakeVersion;
        /// <summary>
        /// These items report no releases: HasActiveReleases is always false and
        /// MostRecentReleaseDate is always null.
        /// </summary>
        bool IRetentionItem.HasActiveReleases => false;
        DateTime? IRetentionItem.MostRecentReleaseDate => null;

        private sealed class FakeRetentionVersion : IPackageVersion<FakeRetentionVersion>, IComparable<FakeRetentionVersion>, IEquatable<FakeRetentionVersion>, IParsable<FakeRetentionVersion>
        {
            private readonly SemanticVersion2? semver;

            public FakeRetentionVersion(string value, bool tag, bool semver)
            {
                this.Value = value;
                this.Tag = tag;
                if (semver)
                    this.semver = SemanticVersion2.TryParse(value);
            }

            bool IPackageVersion.IsPrerelease => !this.Tag;
            public string Value { get; }
            public bool Tag { get; }

            /// <summary>
            /// If both sides parsed as semantic versions, those decide the order. Otherwise
            /// untagged entries (Tag false) sort before tags, and then values compare
            /// case-insensitively as text; for example, tags 1.10 and 1.9 without semver put 1.10
            /// first. A null other sorts after this one.
            /// </summary>
            public int CompareTo(FakeRetentionVersion? other)
            {
                if (ReferenceEquals(this, other))
                    return 0;

                if (other is null)
                    return -1;

                if (this.semver != null && other.semver != null)
                    return this.semver.CompareTo(other.semver);

                int result = this.Tag.CompareTo(other.Tag);
                if (result == 0)
                    result = StringComparer.OrdinalIgnoreCase.Compare(this.Value, other.Value);

                return result;
            }
            public bool Equals(FakeRetentionVersion? other)
            {
                if (ReferenceEquals(this, other))
                    return true;

                if (other is null)
                    return false;

                // Mirrors CompareTo: uses semantic-version equality when both sides parsed, and
                // otherwise compares the tag flag and the value case-insensitively.
                if (this.semver != null && other.semver != null)
                    return this.semver.Equals(other.semver);

                return this.Tag == other.Tag && string.Equals(this.Value, other.Value, StringComparison.OrdinalIgnoreCase);
            }
            public override bool Equals(object? obj) => this.Equals(obj as FakeRetentionVersion);
            public override int GetHashCode() => HashCode.Combine(this.Tag, StringComparer.OrdinalIgnoreCase.GetHashCode(this.Value ?? string.Empty));
            public override string ToString() => this.Value;
            string IPackageVersion.ToNormalizedUniqueString() => this.Value;
            public static FakeRetentionVersion Parse(string s, IFormatProvider? provider) => new(s, true, false);
            /// <summary>
            /// Parsed values are always treated as tags, without semantic parsing. A null input
            /// returns false but still yields a result with an empty value.
            /// </summary>
            public static bool TryParse(string? s, IFormatProvider? provider, out FakeRetentionVersion result)
            {
                result = new(s ?? string.Empty, true, false);
                return s is not null;
            }
        }
    }
}
