/*
 * Holds two counts for a feed, its packages and its package versions, which the internal
 * constructor sets once and read-only properties expose.
 */
using Privobex.Data;
using Privobex.ExecutionEngine;
using Privobex.AlreFen.Data;
using Privobex.UPack.Net;

namespace Privobex.AlreFen.Feeds.Universal
{
    public sealed class UniversalFeedInfo
    {
        internal UniversalFeedInfo(long packageCount, long packageVersionCount)
        {
            this.PackageCount = packageCount;
            this.PackageVersionCount = packageVersionCount;
        }

        public long PackageCount { get; }
        public long PackageVersionCount { get; }
    }
}
