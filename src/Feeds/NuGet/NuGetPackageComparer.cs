/*
 * Provides two equality comparers for packages. IdVersion matches on Id and Version, and Id
 * matches on Id alone.
 */
using System.Collections.Generic;

namespace Privobex.AlreFen.Feeds.NuGet
{
    internal sealed class NuGetPackageComparer
    {
        public static readonly IEqualityComparer<NuGetPackage> IdVersion = new NameVersionComparer();
        public static readonly IEqualityComparer<NuGetPackage> Id = new NameComparer();

        private sealed class NameVersionComparer : IEqualityComparer<NuGetPackage>
        {
            public bool Equals(NuGetPackage x, NuGetPackage y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null || y == null)
                    return false;

                // Id uses ordinal, case-sensitive string equality, so two packages whose Ids
                // differ only in casing are unequal.
                return x.Id == y.Id && x.Version == y.Version;
            }
            public int GetHashCode(NuGetPackage obj)
            {
                // A null package hashes to 0, which fits Equals, where two nulls are equal through
                // ReferenceEquals.
                if (obj == null)
                    return 0;

                // Equal Id and Version must give equal hashes; XOR combines the two. A package
                // with a null Id or Version throws here.
                return obj.Id.GetHashCode() ^ obj.Version.GetHashCode();
            }
        }
        private sealed class NameComparer : IEqualityComparer<NuGetPackage>
        {
            public bool Equals(NuGetPackage x, NuGetPackage y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null || y == null)
                    return false;

                return x.Id == y.Id;
            }
            public int GetHashCode(NuGetPackage obj)
            {
                if (obj == null)
                    return 0;

                // A null Id throws here.
                return obj.Id.GetHashCode();
            }
        }
    }
}
