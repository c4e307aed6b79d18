/*
 * Event data that carries a package identifier and version, both set once in the constructor and
 * only readable afterwards.
 */
namespace Privobex.AlreFen.ScheduledTasks.Feed
{
    internal sealed class PackageProcessedEventArgs : System.EventArgs
    {
        public PackageProcessedEventArgs(string packageId, object packageVersion)
        {
            this.PackageId = packageId;
            this.PackageVersion = packageVersion;
        }

        public string PackageId { get; }
        /// <summary>
        /// Typed as object, so handlers must cast it before using it as a version.
        /// </summary>
        public object PackageVersion { get; }
    }
}
