/*
 * Package metadata as reported by a feed server, adding download count, listing, publish and
 * deprecation details.
 */
using Privobex.AlreFen.Data;

namespace Privobex.AlreFen.Feeds;

public interface IStandardServerPackageMetadata : IStandardPackageMetadata, IBasicPackageInfo
{
    long? Downloads { get; }
    bool Listed { get; }
    DateTime? Published { get; }
    bool Deprecated { get; }
    string? DeprecationReason { get; }
    string? OriginUrl { get; }

    /// <summary>
    /// Defaults to null; implementers override it when local version data is known.
    /// </summary>
    IPackageVersionTable? LocalPackageInfo => null;
}
