/*
 * Describes a package's identity: type, group, name, version and where it came from. Default
 * members return null for the id, properties and hashes unless an implementation overrides them.
 */
#nullable enable

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Privobex.AlreFen.Feeds;

public interface IBasicPackageInfo
{
    /// <summary>
    /// Typed as non-null but returns null by default, so callers of an implementation that doesn't
    /// override it receive null.
    /// </summary>
    string Id => null!;
    FeedType Type { get; }
    string Group { get; }
    string Name { get; }
    PackageVersion Version { get; }
    bool FromConnector { get; }
    bool LocallyStored { get; }

    Task<object?> GetPropertyAsync(string name, CancellationToken cancellationToken)
    {
        return Task.FromResult<object?>(null);
    }
    byte[]? GetPackageHash(PackageHashAlgorithm algorithm)
    {
        return null;
    }
}
