/*
 * Event data that names the package id and semantic version of one processed NuGet package; both
 * values are fixed once the object is constructed.
 */
using Privobex.NuGet;
using System;

namespace Privobex.AlreFen.ScheduledTasks.Feed
{
    internal sealed class NuGetPackageProcessedEventArgs : EventArgs
    {
        public NuGetPackageProcessedEventArgs(string packageId, SemanticVersion packageVersion)
        {
            this.PackageId = packageId;
            this.PackageVersion = packageVersion;
        }

        public string PackageId { get; private set; }
        public SemanticVersion PackageVersion { get; private set; }
    }
}
