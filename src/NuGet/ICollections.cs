using System;
using System.Collections.Generic;
using Privobex.NuGet.Packages;

namespace Privobex.AlreFen.NuGet
{
    #region Interfaces

    /// <summary>
    /// Represents coalesced results across multiple feeds.
    /// </summary>
    /// <typeparam name="TPackage">The type of package.</typeparam>
    public interface ICombinedQueryResults<out TPackage> : ISequenceSubset<TPackage> where TPackage : NuGetPackage
    {
        /// <summary>
        /// True only when no source reported an error. Errors holds each source's failure.
        /// </summary>
        bool Success { get; }
        IEnumerable<Exception> Errors { get; }
    }

    /// <summary>
    /// Represents results from a package source query. Used by <see cref="IPackageSource{TPackage}"/>.
    /// </summary>
    /// <typeparam name="TPackage">The type of package.</typeparam>
    public interface IPackageQueryResults<out TPackage> : ISequenceSubset<TPackage> where TPackage : NuGetPackage
    {
        /// <summary>
        /// When Success is false, Error carries the exception and the sequence holds no packages.
        /// </summary>
        bool Success { get; }
        Exception Error { get; }
    }

    #endregion
}
