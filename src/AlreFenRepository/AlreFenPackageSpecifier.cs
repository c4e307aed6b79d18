using System;

namespace Privobex.AlreFen.AlreFenRepository
{
    /// <summary>
    /// Contains group, name, and version of a package.
    /// </summary>
    public sealed class AlreFenPackageSpecifier : IEquatable<AlreFenPackageSpecifier>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AlreFenPackageSpecifier"/> class.
        /// </summary>
        /// <param name="group">Package name group.</param>
        /// <param name="name">Package name.</param>
        /// <param name="version">Version.</param>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is null or empty, or <paramref name="version"/> is null.</exception>
        public AlreFenPackageSpecifier(string group, string name, AlreFenPackageVersion version)
        {
            // Whitespace-only names are rejected here, whereas AlreFenPackageDependency rejects
            // only null or empty.
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException(nameof(name));

            if (version == null)
                throw new ArgumentNullException(nameof(version));

            // A null group becomes empty so that Equals, GetHashCode and ToString never see null.
            this.Group = group ?? string.Empty;
            this.Name = name;
            this.Version = version;
        }

        /// <summary>
        /// Group.
        /// </summary>
        public string Group { get; }
        /// <summary>
        /// Name.
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Version.
        /// </summary>
        public AlreFenPackageVersion Version { get; }

        public bool Equals(AlreFenPackageSpecifier other)
        {
            if (ReferenceEquals(this, other))
                return true;

            if (other == null)
                return false;

            // Ordinal and case-sensitive, so "Tools" and "tools" are different specifiers.
            return this.Group == other.Group && this.Name == other.Name && this.Version == other.Version;
        }
        public override bool Equals(object obj) => this.Equals(obj as AlreFenPackageSpecifier);
        public override int GetHashCode() => this.Group.GetHashCode() ^ this.Name.GetHashCode() ^ this.Version.GetHashCode();
        /// <summary>
        /// Group "lib", name "core" give "lib:core:" followed by the version text; with an empty
        /// group the result is just "core:" plus the version.
        /// </summary>
        public override string ToString() => string.IsNullOrEmpty(this.Group) ? this.Name + ":" + this.Version.ToString() : this.Group + ":" + this.Name + ":" + this.Version.ToString();
    }
}
