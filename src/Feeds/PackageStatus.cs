using System;
#nullable enable

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Provides extended information about a package on a feed.
/// </summary>
/// <param name="Allow">Specifies whether the package can be downloaded. Null means no change.</param>
/// <param name="Listed">Specifies whether the package is visible in UI and feed API calls. Null means no change.</param>
/// <param name="Deprecated">Specifies whether to <i>set</i> the package as deprecated.</param>
/// <param name="DeprecationReason">Specifies an optional reason for deprecation when <paramref name="Deprecated"/> is set to true; otherwise ignored.</param>
/// <param name="ClearAllowed">Specifies whether to <i>clear</i> the deny-list status.</param>
/// <param name="DownloadCount">Specifies the number of times the package has been downloaded.</param>
/// <param name="PublishedBy">Specifies the name of the user who published the package.</param>
/// <param name="PublishedDate">Specifies the date the package was published.</param>
/// <param name="DownloadDate">Specifies the date the package was last downloaded.</param>
public sealed record PackageStatus(bool? Allow = null, bool? Listed = null, bool Deprecated = false, string? DeprecationReason = null, bool ClearAllowed = false, long? DownloadCount = null, string? PublishedBy = null, DateTime? PublishedDate = null, DateTime? DownloadDate = null)
{
    /// <summary>
    /// True only when Allow and Listed are unset and neither Deprecated nor ClearAllowed is set.
    /// DownloadCount and the publish and download details are not checked.
    /// </summary>
    public bool DoNothing => !this.Allow.HasValue && !this.Listed.HasValue && !this.Deprecated && !this.ClearAllowed;
}
