/*
 * A package subset with a success flag and a sequence of errors, rather than a single one.
 */
using Privobex.NuGet.Packages;
using System.Collections.Generic;

namespace Privobex.AlreFen.Packages
{
    public interface ICombinedQueryResults<out TPackage> : ISequenceSubset<TPackage>
        where TPackage : NuGetPackage
    {
        bool Success { get; }
        IEnumerable<System.Exception> Errors { get; }
    }
}
