// Stand-in for the maker's SDK: Privobex.Extensibility.PackageAccessRules (PackageAccessRule, PackageAccessPolicy; written from their callers in src/).
using Privobex.Feeds;

namespace Privobex.Extensibility.PackageAccessRules;

/// <summary>
/// A rule (persisted as XML with its settings) that decides whether a package may be downloaded.
/// </summary>
public abstract class PackageAccessRule
{
    public abstract Task<PackageAccessPolicy> GetPackageAccessPolicyAsync(IPackageIdentifier packageId);
}

/// <summary>
/// Whether a package may be downloaded and, if not, why.
/// </summary>
public sealed class PackageAccessPolicy
{
    public PackageAccessPolicy(bool canDownload, string? description = null)
    {
        this.CanDownload = canDownload;
        this.Description = description;
    }

    /// <summary>
    /// The policies of several rules together: a download is allowed only when every one allows
    /// it; the description joins those of the policies that refuse.
    /// </summary>
    public PackageAccessPolicy(IEnumerable<PackageAccessPolicy> policies)
    {
        ArgumentNullException.ThrowIfNull(policies);
        var refusing = policies.Where(p => !p.CanDownload).ToList();
        this.CanDownload = refusing.Count == 0;
        var descriptions = refusing.Select(p => p.Description).Where(d => !string.IsNullOrWhiteSpace(d)).ToList();
        this.Description = descriptions.Count > 0 ? string.Join(" ", descriptions) : null;
    }

    public bool CanDownload { get; }
    public string? Description { get; }
}
