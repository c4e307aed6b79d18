/*
 * Pairs a sequence of npm packages with a total count. TotalCount is stored as given and is not
 * checked against the items. The sequence is not copied, so a lazy query behind it runs again on
 * each enumeration. The parameterless form is empty with count 0.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace Privobex.AlreFen.Feeds.Npm
{
    internal sealed class NpmPackageSearchResults : ISequenceSubset<NpmPackage>, IEnumerable<NpmPackage>, IEnumerable
    {
      private readonly IEnumerable<NpmPackage> packages;

      public NpmPackageSearchResults()
        : this(Enumerable.Empty<NpmPackage>(), new int?(0))
      {
      }

      public NpmPackageSearchResults(IEnumerable<NpmPackage> packages, int? totalCount)
      {
        this.packages = packages;
        this.TotalCount = totalCount;
      }

      public int? TotalCount { get; }

      public IEnumerator<NpmPackage> GetEnumerator() => this.packages.GetEnumerator();

      IEnumerator IEnumerable.GetEnumerator() => (IEnumerator) this.GetEnumerator();
    }
}
