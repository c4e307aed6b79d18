using Privobex.Data;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.AlreFenRepository
{
    /// <summary>
    /// Contains information about a package.
    /// </summary>
    public sealed class AlreFenPackageInfo
    {
        /// <summary>
        /// Built only from a database row; code outside this assembly gets instances through
        /// AlreFenFeed.
        /// </summary>
        internal AlreFenPackageInfo(AlreFenPackages package)
        {
            // The group is taken from the row as is, with no null-to-empty normalization.
            this.Group = package.Group_Name;
            this.Name = package.Package_Name;
            this.Title = package.Title_Text;
            this.Description = package.Description_Text;
            // This text is written on install as the highest of the stored versions and the one
            // being installed.
            this.LatestVersion = AlreFenPackageVersion.Parse(package.LatestVersion_Text);
            this.DownloadCount = package.Download_Count;
            this.IconUrl = package.IconUrl_Text;
        }

        /// <summary>
        /// Package group.
        /// </summary>
        public string Group { get; }
        /// <summary>
        /// Package name.
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Package title.
        /// From alrefen.json.
        /// </summary>
        public string Title { get; }
        /// <summary>
        /// Package description.
        /// From alrefen.json.
        /// </summary>
        public string Description { get; }
        /// <summary>
        /// URL of package icon.
        /// From alrefen.json.
        /// </summary>
        public string IconUrl { get; }
        /// <summary>
        /// Latest package version.
        /// </summary>
        public AlreFenPackageVersion LatestVersion { get; }
        /// <summary>
        /// Total number of downloads.
        /// </summary>
        public int DownloadCount { get; }
    }
}
