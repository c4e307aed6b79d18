using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using static Privobex.AlreFen.Data.Tables;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.AlreFenRepository
{
    /// <summary>
    /// Contains information relating to a specific version of a package.
    /// </summary>
    public sealed class AlreFenPackageVersionInfo
    {
        internal AlreFenPackageVersionInfo(string groupName, string packageName, AlreFenPackageVersions version)
        {
            // The stored blob has no group, name or version, because GetCompactMetadata removes
            // them, so these come from the arguments and the row.
            var obj = JObject.Load(new JsonTextReader(new StreamReader(
                new MemoryStream(version.PackageMetadata_Bytes, false),
                Encoding.UTF8
            )));

            // JObject.Add throws if a key already exists; blobs written by GetCompactMetadata
            // never contain these keys.
            obj.Add("group", groupName ?? string.Empty);
            obj.Add("name", packageName);

            var meta = new AlreFenPackageMetadata(obj);

            this.Group = meta.Group;
            this.Name = meta.Name;
            // The version is taken from the row's text, not from the manifest blob.
            this.Version = AlreFenPackageVersion.Parse(version.Version_Text);
            this.Title = meta.Title;
            this.Description = meta.Description;
            this.IconUrl = meta.IconUrl;
            this.Size = version.Package_Size;
            // Marks the stored value as UTC without converting it, matching the DateTime.UtcNow
            // written on install.
            this.PublishedDate = new DateTime(version.Published_Date.Ticks, DateTimeKind.Utc);
            this.DownloadCount = version.Download_Count;
            // Reading Dependencies here parses them immediately, so a malformed dependency list
            // makes this constructor throw FormatException.
            this.Dependencies = meta.Dependencies;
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
        /// Version.
        /// </summary>
        public AlreFenPackageVersion Version { get; }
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
        /// Package size.
        /// </summary>
        public long Size { get; }
        /// <summary>
        /// Package publish date and time.
        /// </summary>
        public DateTime PublishedDate { get; }
        /// <summary>
        /// Download count.
        /// </summary>
        public int DownloadCount { get; }
        /// <summary>
        /// Specifies dependencies specified in alrefen.json.
        /// </summary>
        public ReadOnlyCollection<AlreFenPackageDependency> Dependencies { get; }
    }
}
