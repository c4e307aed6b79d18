/*
 * A package subset from one query, with a success flag and one error.
 */
using Privobex.NuGet.Packages;

namespace Privobex.AlreFen.Packages
{
    public interface IPackageQueryResults<out TPackage> : ISequenceSubset<TPackage>
        where TPackage : NuGetPackage
    {
        bool Success { get; }
        System.Exception Error { get; }
    }
}
