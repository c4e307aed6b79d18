/*
 * Represents a package query result whose sequence is fully materialized at construction. Any
 * exception thrown while enumerating is captured in Error instead of surfacing later, and Success
 * is simply Error being null. Enumeration always runs over the in-memory list, even after a
 * failure, when that list is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Privobex.NuGet.Packages;

namespace Privobex.AlreFen.Packages
{
    internal sealed class CheckedQueryResults<TPackage> : IPackageQueryResults<TPackage> where TPackage : NuGetPackage
    {
        /// <summary>
        /// Shared empty result with TotalCount 0, unlike the exception constructor, which leaves
        /// TotalCount null.
        /// </summary>
        public static readonly CheckedQueryResults<TPackage> Empty = new CheckedQueryResults<TPackage>();

        private List<TPackage> packages;

        private CheckedQueryResults()
        {
            this.packages = new List<TPackage>(0);
            this.TotalCount = new Nullable<int>(0);
        }
        public CheckedQueryResults(IEnumerable<TPackage> packages, int? totalCount = null)
        {
            try
            {
                // TotalCount is set before ToList, so if materializing fails the supplied count
                // survives while the package list ends up empty.
                this.TotalCount = totalCount;
                // ToList forces deferred queries to run now. A null packages argument throws
                // ArgumentNullException here, which is caught and stored in Error.
                this.packages = packages.ToList();
            }
            catch (Exception exception)
            {
                this.Error = exception;
                this.packages = new List<TPackage>(0);
            }
        }
        public CheckedQueryResults(Exception error)
        {
            this.packages = new List<TPackage>(0);
            this.Error = error;
        }

        public bool Success
        {
            get { return this.Error == null; }
        }
        public Exception Error { get; private set; }
        public int? TotalCount { get; private set; }

        public IEnumerator<TPackage> GetEnumerator()
        {
            return this.packages.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
