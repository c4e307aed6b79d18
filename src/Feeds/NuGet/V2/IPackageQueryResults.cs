/*
 * Covariant query results with a success flag and a single Error.
 */
using System;

namespace Privobex.AlreFen.Feeds.NuGet.V2;

public interface IPackageQueryResults<out TPackage> : ISequenceSubset<TPackage> where TPackage : NuGetPackageV2
{
    bool Success { get; }
    Exception Error { get; }
}
