/*
 * Mutable bag of optional install details for a package; OpenPackage sets only OriginUrl.
 */
#nullable enable

using Privobex.Data;

namespace Privobex.AlreFen.Feeds;

public sealed class PackageInstallContext
{
    public string? FileName { get; set; }
    public string? Component { get; set; }
    public string? Distribution { get; set; }
    public IEnumerable<string>? Tags { get; set; }
    public string? OriginUrl { get; set; }
    public PackageVersionId? PUrl { get; set; }
    /// <summary>
    /// Starts empty and is never null; entries are added in place.
    /// </summary>
    public IDictionary<string, object?> Data { get; } = new Dictionary<string, object?>();
}
