namespace Privobex.AlreFen.Feeds;

/// <summary>
/// A package version of any feed type that can be ordered against and compared with other versions
/// of the same type. Written from its callers in src/ (BrowsablePackageVersion, CommonPackageVersion,
/// NpmVersion, UniversalPackageVersion).
/// </summary>
public interface IComparablePackageVersion : IComparable<IComparablePackageVersion>, IEquatable<IComparablePackageVersion>
{
    bool IsPrerelease { get; }
    string ToNormalizedUniqueString();
}
