/*
 * Wraps any IComparablePackageVersion in a readonly struct so versions from different feed types
 * can be equated and ordered the same way, including a default or null-wrapped value that counts
 * as invalid. Every operator routes through the static Equals and Compare, which settle the null
 * raw version cases before handing off to the wrapped version's own Equals and CompareTo.
 */
using System;

namespace Privobex.AlreFen.Feeds
{
    public readonly struct CommonPackageVersion : IEquatable<CommonPackageVersion>, IComparable<CommonPackageVersion>, IComparablePackageVersion
    {
        public CommonPackageVersion(IComparablePackageVersion version) => this.RawVersion = version;

        public IComparablePackageVersion RawVersion { get; }
        public bool IsPrerelease => this.RawVersion?.IsPrerelease == true;
        public bool IsValid => this.RawVersion != null;

        public static bool operator ==(CommonPackageVersion v1, CommonPackageVersion v2) => Equals(v1, v2);
        public static bool operator !=(CommonPackageVersion v1, CommonPackageVersion v2) => !Equals(v1, v2);
        public static bool operator <(CommonPackageVersion v1, CommonPackageVersion v2) => Compare(v1, v2) < 0;
        public static bool operator >(CommonPackageVersion v1, CommonPackageVersion v2) => Compare(v1, v2) > 0;
        public static bool operator <=(CommonPackageVersion v1, CommonPackageVersion v2) => Compare(v1, v2) <= 0;
        public static bool operator >=(CommonPackageVersion v1, CommonPackageVersion v2) => Compare(v1, v2) >= 0;

        /// <summary>
        /// The same reference, including both being null, is equal; one null and one not is
        /// unequal; otherwise the wrapped version decides.
        /// </summary>
        public static bool Equals(CommonPackageVersion v1, CommonPackageVersion v2)
        {
            if (ReferenceEquals(v1.RawVersion, v2.RawVersion))
                return true;
            if (v1.RawVersion == null || v2.RawVersion == null)
                return false;

            return v1.RawVersion.Equals(v2.RawVersion);
        }
        public bool Equals(CommonPackageVersion other) => Equals(this, other);
        public override bool Equals(object obj) => (obj is CommonPackageVersion other)&&this.Equals(other);

        /// <summary>
        /// Invalid versions sort before any valid one: comparing default(CommonPackageVersion) with
        /// a valid version gives -1, and two invalid ones give 0.
        /// </summary>
        public static int Compare(CommonPackageVersion v1, CommonPackageVersion v2)
        {
            if (ReferenceEquals(v1.RawVersion, v2.RawVersion))
                return 0;
            if (v1.RawVersion == null)
                return -1;
            if (v2.RawVersion == null)
                return 1;

            return v1.RawVersion.CompareTo(v2.RawVersion);
        }
        public int CompareTo(CommonPackageVersion other) => Compare(this, other);

        /// <summary>
        /// Invalid instances hash to 0, consistent with all invalid instances being equal to each
        /// other.
        /// </summary>
        public override int GetHashCode() => this.RawVersion?.GetHashCode() ?? 0;

        public override string ToString() => this.RawVersion?.ToString() ?? string.Empty;

        public string ToNormalizedUniqueString() => this.RawVersion?.ToNormalizedUniqueString() ?? string.Empty;

        /// <summary>
        /// An invalid instance follows the null rules above instead of going to the raw version.
        /// </summary>
        public int CompareTo(IComparablePackageVersion other) => other is CommonPackageVersion c ? Compare(this, c) : this.RawVersion?.CompareTo(other) ?? (other == null ? 0 : -1);
        /// <summary>
        /// Another CommonPackageVersion goes through the struct rules; other types go to the raw
        /// version, and an invalid instance equals only a null argument.
        /// </summary>
        public bool Equals(IComparablePackageVersion other) => other is CommonPackageVersion c ? Equals(this, c) : this.RawVersion?.Equals(other) ?? (other == null);
    }
}
