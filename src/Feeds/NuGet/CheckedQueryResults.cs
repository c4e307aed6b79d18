/*
 * Holds the results of a package query as a list built up front, so an exception thrown while the
 * source sequence runs is stored in Error instead of surfacing later during iteration. On failure
 * the enumeration is empty, so callers check Success first. Empty is a shared instance with no
 * packages and a count of zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.AlreFen.Feeds.NuGet
{
    internal sealed class CheckedQueryResults<TPackage> : IPackageQueryResults<TPackage> where TPackage : NuGetPackage
    {
        public static readonly CheckedQueryResults<TPackage> Empty = new CheckedQueryResults<TPackage>();

        private List<TPackage> packages;

        private CheckedQueryResults()
        {
            this.packages = new List<TPackage>(0);
            this.TotalCount = 0;
        }
        public CheckedQueryResults(IEnumerable<TPackage> packages, int? totalCount = null)
        {
            try
            {

                this.TotalCount = totalCount;
                // ToList runs the source query here, so a failing or null source ends up in the
                // catch. TotalCount is set first, so it keeps the given value even then.
                this.packages = packages.ToList();
            }
            catch (Exception ex)
            {
                this.Error = ex;
                this.packages = new List<TPackage>(0);
            }
        }
        public CheckedQueryResults(Exception error)
        {
            this.packages = new List<TPackage>(0);
            this.Error = error;
        }

        public bool Success => this.Error == null;
        public Exception Error { get; }
        public int? TotalCount { get; }

        public IEnumerator<TPackage> GetEnumerator() => this.packages.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
