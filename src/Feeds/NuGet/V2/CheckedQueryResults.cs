/*
 * Wraps a package query result so that a failure while reading the sequence is stored in Error
 * rather than thrown to the caller. The enumerable constructor reads the whole sequence at once;
 * if that throws, the instance keeps the exception, Success turns false and enumeration yields
 * nothing. The shared Empty instance is a successful result with no packages and a total count of
 * zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.AlreFen.Feeds.NuGet.V2
{
    internal sealed class CheckedQueryResults<TPackage> : IPackageQueryResults<TPackage>
        where TPackage : NuGetPackageV2
    {
        public static readonly CheckedQueryResults<TPackage> Empty = new();

        private readonly List<TPackage> packages;

        private CheckedQueryResults()
        {
            this.packages = [];
            this.TotalCount = 0;
        }
        public CheckedQueryResults(IEnumerable<TPackage> packages, int? totalCount = null)
        {
            try
            {
                this.TotalCount = totalCount;
                // ToList runs any deferred query here, so its exceptions are caught now and not
                // later during enumeration.
                this.packages = packages.ToList();
            }
            catch (Exception ex)
            {
                this.Error = ex;
                this.packages = [];
            }
        }
        public CheckedQueryResults(Exception error)
        {
            this.packages = [];
            this.Error = error;
        }

        public bool Success => this.Error == null;
        public Exception Error { get; }
        public int? TotalCount { get; }

        /// <summary>
        /// A failed result enumerates as empty instead of rethrowing, so callers must check Success
        /// to tell a failure from no matches.
        /// </summary>
        public IEnumerator<TPackage> GetEnumerator() => this.packages.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
