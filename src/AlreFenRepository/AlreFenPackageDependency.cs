using System;

namespace Privobex.AlreFen.AlreFenRepository
{
    /// <summary>
    /// Represents the group, name, and version of a package dependency.
    /// </summary>
    public sealed class AlreFenPackageDependency : IEquatable<AlreFenPackageDependency>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AlreFenPackageDependency"/> class.
        /// </summary>
        /// <param name="packageGroup">Dependency group.</param>
        /// <param name="packageName">Dependency name.</param>
        /// <param name="packageVersion">Dependency version or null to specify any version.</param>
        /// <exception cref="ArgumentNullException"><pararef name="packageGroup"/> or <paramref name="packageName"/> are null or empty.</exception>
        public AlreFenPackageDependency(string packageGroup, string packageName, AlreFenPackageVersion packageVersion)
        {
            // Group is required here, unlike AlreFenPackageSpecifier, which accepts a null or empty
            // group.
            if (string.IsNullOrEmpty(packageGroup))
                throw new ArgumentNullException(nameof(packageGroup));

            if (string.IsNullOrEmpty(packageName))
                throw new ArgumentNullException(nameof(packageName));

            this.PackageGroup = packageGroup;
            this.PackageName = packageName;
            // A null version means any version; ToString shows it as "*".
            this.PackageVersion = packageVersion;
        }
        public AlreFenPackageDependency(string packageGroup, string packageName)
            : this(packageGroup, packageName, null)
        {
        }
        /// <summary>
        /// Dependency group.
        /// </summary>
        public string PackageGroup { get; }
        /// <summary>
        /// Dependency name.
        /// </summary>
        public string PackageName { get; }
        /// <summary>
        /// Dependency version.
        /// </summary>
        public AlreFenPackageVersion PackageVersion { get; }

        /// <summary>
        /// For example, group "lib", name "core" and no version give "lib:core:*". This is the same
        /// group:package[:version] form that alrefen.json dependencies use.
        /// </summary>
        public override string ToString() => this.PackageGroup + ":" + this.PackageName + ":" + (this.PackageVersion?.ToString() ?? "*");

        public bool Equals(AlreFenPackageDependency other)
        {
            if (ReferenceEquals(this, other))
                return true;

            if (other == null)
                return false;

            // Group and name are compared ordinally and case-sensitively, unlike the
            // case-insensitive lookups in AlreFenFeed.
            return this.PackageGroup == other.PackageGroup && this.PackageName == other.PackageName && this.PackageVersion == other.PackageVersion;
        }
        public override bool Equals(object obj) => this.Equals(obj as AlreFenPackageDependency);
        public override int GetHashCode()
        {
            // A null version adds 0, so the hash is defined for any-version dependencies.
            int hash = 0;
            if (this.PackageVersion != null)
                hash = this.PackageVersion.GetHashCode();

            return this.PackageGroup.GetHashCode() ^ this.PackageName.GetHashCode() ^ hash;
        }
    }
}
