namespace Privobex.AlreFen.Feeds.NuGet.V2;

/// <summary>
/// Compares NuGetPackageV2 objects for use with set operations like Distinct or Intersect.
/// </summary>
internal sealed class NuGetPackageComparer
{
    /// <summary>
    /// Gets a comparer that only compares package name and version, and the other structural properties are ignored.
    /// </summary>
    public static readonly IEqualityComparer<NuGetPackageV2> IdVersion = new NameVersionComparer();
    /// <summary>
    /// Gets a comparer that only compares package name, and the other structural properties are ignored.
    /// </summary>
    public static readonly IEqualityComparer<NuGetPackageV2> Id = new NameComparer();

    private sealed class NameVersionComparer : IEqualityComparer<NuGetPackageV2>
    {
        public bool Equals(NuGetPackageV2? x, NuGetPackageV2? y)
        {
            // Same reference, or both null, counts as equal before any null check is needed.
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return x.Id == y.Id && x.Version == y.Version;
        }

        public int GetHashCode(NuGetPackageV2? obj)
        {
            // The hash combines the same two fields that Equals compares, so equal packages always
            // hash alike.
            return obj is null ? 0 : HashCode.Combine(obj.Id, obj.Version);
        }
    }

    private sealed class NameComparer : IEqualityComparer<NuGetPackageV2>
    {
        public bool Equals(NuGetPackageV2? x, NuGetPackageV2? y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // The version is ignored, so different versions of one package count as duplicates.
            return x.Id == y.Id;
        }

        public int GetHashCode(NuGetPackageV2 obj)
        {
            // The hash uses only the name, matching Equals; a null package hashes to zero.
            return obj is null ? 0 : obj.Id.GetHashCode();
        }
    }
}
