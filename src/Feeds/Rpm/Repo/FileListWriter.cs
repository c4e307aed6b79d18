/*
 * Writes the file-list metadata document. A filelists root carries the package count, and each
 * added package gets its id, name, architecture, epoch-version-release triple and every file path,
 * with directories marked by type="dir".
 */
using System.Linq;

namespace Privobex.AlreFen.Feeds.Rpm.Repo
{
    internal sealed class FileListWriter : DataWriter
    {
        private const string FileListsNS = "http://linux.duke.edu/metadata/filelists";

        /// <summary>
        /// Reserves 16 KiB per package; for example, 10 packages start at 163840 bytes.
        /// </summary>
        public FileListWriter(int packageCount)
            : base(packageCount * 16 * 1024)
        {
            this.WriteRoot(packageCount);
        }

        public override void AddPackage(RpmPackageInfo package)
        {
            var xml = this.XmlWriter;

            xml.WriteStartElement("package");

            // pkgid is the hex SHA-256 that PrimaryWriter writes as the checksum, which links
            // entries across the documents; the package must have that hash.
            xml.WriteAttributeString("pkgid", new HexString(package.SHA256!).ToString());
            xml.WriteAttributeString("name", package.Name);
            xml.WriteAttributeString("arch", package.Architecture);

            var md = package.FullMetadata!;
            xml.WriteStartElement("version");
            xml.WriteAttributeString("epoch", md.Epoch.ToString());
            xml.WriteAttributeString("ver", md.Version);
            xml.WriteAttributeString("rel", md.Release);
            xml.WriteEndElement();

            // false sorts before true, so plain files precede directories, and each group is
            // ordered by path then name.
            foreach (var file in md.Files.OrderBy(f => f.IsDirectory).ThenBy(f => f.Path).ThenBy(f => f.Name))
            {
                xml.WriteStartElement("file");
                if (file.IsDirectory)
                    xml.WriteAttributeString("type", "dir");
                xml.WriteValue(file.FullName);
                xml.WriteEndElement();
            }

            xml.WriteEndElement();
        }

        private void WriteRoot(int packageCount)
        {
            this.XmlWriter.WriteStartDocument();

            this.XmlWriter.WriteStartElement("filelists", FileListsNS);
            this.XmlWriter.WriteAttributeString("xmlns", FileListsNS);
            this.XmlWriter.WriteAttributeString("packages", packageCount.ToString());
        }
    }
}
