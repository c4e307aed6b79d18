/*
 * Holds an immutable package identity made of an optional group, a required name and version, and
 * an optional file type, and renders it as a single string.
 */
using System;
using System.Text;

namespace Privobex.AlreFen.Extensibility.PackageStores
{
    [Serializable]
    public class PackageStorePackageId
    {
        public PackageStorePackageId(string group, string name, string version)
            : this(group, name, version, null)
        {
        }

        public PackageStorePackageId(string group, string name, string version, string fileType)
        {
            // An empty name or version also throws ArgumentNullException, while group and fileType
            // may be null.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            if (string.IsNullOrEmpty(version))
                throw new ArgumentNullException(nameof(version));

            this.Group = group;
            this.Name = name;
            this.Version = version;
            this.FileType = fileType;
        }

        public string Group { get; }
        public string Name { get; }
        public string Version { get; }
        public string FileType { get;}

        /// <summary>
        /// For example, group "g", name "n", version "1.0" and file type ".tgz" give "g/n-1.0.tgz".
        /// The file type gets no separator, so it must carry its own, and a blank group drops the
        /// slash.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(this.Group))
            {
                sb.Append(this.Group);
                sb.Append('/');
            }

            sb.Append(this.Name);
            sb.Append('-');
            sb.Append(this.Version);
            if (!string.IsNullOrWhiteSpace(this.FileType))
            {
                sb.Append(this.FileType);
            }

            return sb.ToString();
        }
    }
}
