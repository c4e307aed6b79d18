/*
 * Immutable result pairing a package version id with its declared licenses and deprecation flag.
 */
namespace Privobex.AlreFen.Feeds;

public sealed record PackageAnalysisInfo(PackageVersionId Package, IEnumerable<DeclaredPackageLicense> Licenses, bool Deprecated);
