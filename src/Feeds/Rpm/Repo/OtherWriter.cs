/*
 * Writes the change-log metadata document: an otherdata root with the package count, then, for
 * each added package, its hex SHA-256 id, name, architecture, version triple and every change log
 * entry.
 */
using System.Linq;

namespace Privobex.AlreFen.Feeds.Rpm.Repo
{
    internal sealed class OtherWriter : DataWriter
    {
        private const string OtherNS = "http://linux.duke.edu/metadata/other";

        public OtherWriter(int packageCount)
            : base(packageCount * 2048)
        {
            this.WriteRoot(packageCount);
        }

        public override void AddPackage(RpmPackageInfo package)
        {
            var xml = this.XmlWriter;

            xml.WriteStartElement("package");

            xml.WriteAttributeString("pkgid", new HexString(package.SHA256!).ToString());
            xml.WriteAttributeString("name", package.Name);
            xml.WriteAttributeString("arch", package.Architecture);

            var md = package.FullMetadata!;

            xml.WriteStartElement("version");
            xml.WriteAttributeString("epoch", md.Epoch.ToString());
            xml.WriteAttributeString("ver", md.Version);
            xml.WriteAttributeString("rel", md.Release);
            xml.WriteEndElement();

            // Entries go oldest first, the reverse of the browse view. Each date is Unix seconds
            // from ConvertTime, and the entry text becomes the element content.
            foreach (var entry in md.ChangeLog.OrderBy(e => e.Timestamp))
            {
                xml.WriteStartElement("changelog");
                xml.WriteAttributeString("author", entry.Author);
                xml.WriteAttributeString("date", ConvertTime(entry.Timestamp));
                xml.WriteValue(entry.Text);
                xml.WriteEndElement();
            }

            xml.WriteEndElement();
        }

        private void WriteRoot(int packageCount)
        {
            this.XmlWriter.WriteStartDocument();

            this.XmlWriter.WriteStartElement("otherdata", OtherNS);
            this.XmlWriter.WriteAttributeString("xmlns", OtherNS);
            // The count is fixed here from the constructor argument, not from how many packages
            // are added later.
            this.XmlWriter.WriteAttributeString("packages", packageCount.ToString());
        }
    }
}
