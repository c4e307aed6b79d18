/*
 * Callback surface for feed verification: it receives the total package count and per-package
 * progress, and reports whether missing entries are deleted.
 */
namespace Privobex.AlreFen.Feeds;

internal interface IFeedVerificationContext
{
    bool DeleteMissing { get; }
    void ReportTotalPackageCount(int packageCount);
    void ReportCurrentPackage(int packageIndex, string packageName);
}
