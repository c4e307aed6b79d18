/*
 * Covariant results with a success flag and a collection of errors, where IPackageQueryResults
 * holds a single Error.
 */
using System;
using System.Collections.Generic;

namespace Privobex.AlreFen.Feeds.NuGet.V2;

public interface ICombinedQueryResults<out TPackage> : ISequenceSubset<TPackage> where TPackage : NuGetPackageV2
{
    bool Success { get; }
    IEnumerable<Exception> Errors { get; }
}
