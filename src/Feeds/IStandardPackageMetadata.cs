using Privobex.AlreFen.Licenses;
using Privobex.Security;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Package metadata that adds a license declaration, a package URL identity, a nullable download
/// override and a test against an affected version range.
/// </summary>
public interface IStandardPackageMetadata : IBasicPackageInfo
{
    PackageLicenseDeclaration GetLicenseDeclaration();
    PackageVersionId PUrl { get; }
    /// <summary>
    /// Nullable; null means no override is set.
    /// </summary>
    bool? AllowDownloadOverride { get; }
    bool MatchesRange(AffectedVersionRange range);
}
