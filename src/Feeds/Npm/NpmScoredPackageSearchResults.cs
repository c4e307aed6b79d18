/*
 * Same as NpmPackageSearchResults, but each package is paired with a nullable score. The sequence
 * is not copied, so each enumeration re-runs a lazy query behind it. TotalCount is stored as given
 * without checking it against the items, and parameterless instances are empty with count 0.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace Privobex.AlreFen.Feeds.Npm
{
    internal sealed class NpmScoredPackageSearchResults : ISequenceSubset<(NpmPackage Package, double? Score)>, IEnumerable<(NpmPackage Package, double? Score)>, IEnumerable
    {
      private readonly IEnumerable<(NpmPackage Package, double? Score)> packages;

      public NpmScoredPackageSearchResults()
        : this(Enumerable.Empty<(NpmPackage, double?)>(), new int?(0))
      {
      }

      public NpmScoredPackageSearchResults(
        IEnumerable<(NpmPackage Package, double? Score)> packages,
        int? totalCount)
      {
        this.packages = packages;
        this.TotalCount = totalCount;
      }

      public int? TotalCount { get; }

      public IEnumerator<(NpmPackage Package, double? Score)> GetEnumerator() => this.packages.GetEnumerator();

      IEnumerator IEnumerable.GetEnumerator() => (IEnumerator) this.GetEnumerator();
    }
}
