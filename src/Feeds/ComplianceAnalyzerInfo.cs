/*
 * Pairs one package's standard metadata with the licenses found for it.
 */
using Privobex.AlreFen.Licenses;
using static Privobex.AlreFen.Licenses.LicenseMan;

namespace Privobex.AlreFen.Feeds;

public sealed record ComplianceAnalyzerInfo(IStandardPackageMetadata Package, IEnumerable<FoundLicense> Licenses);
