/*
 * Describes one package file by version, file name, optional sha256 and Python requirement.
 * Equality, hashing and ordering use only the file name, compared case-insensitively, so
 * "Foo-1.0.tar.gz" and "foo-1.0.tar.gz" count as the same file.
 */
using System;

namespace Privobex.AlreFen.Feeds.Pypi
{
    public sealed class PypiSimplePackageInfo(
        string version, 
        string fileName, 
        string sha256 = null, 
        string requiresPython = null
    ) : IEquatable<PypiSimplePackageInfo>, IComparable<PypiSimplePackageInfo>
    {
        public string Version { get; } = version;
        public string FileName { get; } = fileName;
        public string Sha256 { get; } = sha256;
        public string RequiresPython { get; } = requiresPython;

        public int CompareTo(PypiSimplePackageInfo other)
        {
            if (object.ReferenceEquals(this, other))
                return 0;
            // A null other sorts after this instance.
            if (other is null)
                return -1;

            return StringComparer.OrdinalIgnoreCase.Compare(this.FileName, other.FileName);
        }
        public bool Equals(PypiSimplePackageInfo other)
        {
            if (object.ReferenceEquals(this, other))
                return true;
            if (other is null)
                return false;

            return string.Equals(this.FileName, other.FileName, StringComparison.OrdinalIgnoreCase);
        }
        public override bool Equals(object obj) => this.Equals(obj as PypiSimplePackageInfo);
        /// <summary>
        /// A null file name hashes like an empty one, so instances with null names hash alike,
        /// which matches Equals treating them as equal.
        /// </summary>
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.FileName ?? string.Empty);
    }
}
