/*
 * Persisted per-package data; IsDefault is true while no deprecation data is stored.
 */
using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds;

public class PackageData
{
    [Persistent]
    public PackageDeprecationData? Deprecation { get; set; }

    public bool IsDefault => this.Deprecation == null;
}
