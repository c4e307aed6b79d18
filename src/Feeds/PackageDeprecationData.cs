/*
 * Persisted deprecation details for a package: reasons, a message, and a suggested alternate name
 * and versions.
 */
using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds;

public class PackageDeprecationData
{
    [Persistent]
    public string[]? Reasons { get; set; }

    [Persistent]
    public string? Message { get; set; }

    [Persistent]
    public string? AlternateName { get; set; }

    [Persistent]
    public string? AlternateVersions { get; set; }
}
