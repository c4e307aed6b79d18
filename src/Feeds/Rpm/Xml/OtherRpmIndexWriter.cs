/*
 * Writes the otherdata index, which pairs each package's checksum id, name, architecture and split
 * version with its changelog entries. Remote packages are copied from already compressed XML
 * through RpmXmlHelper, with no location.
 */
using System.Linq;
using System.Xml;

namespace Privobex.AlreFen.Feeds.Rpm.Xml;

internal sealed class OtherRpmIndexWriter : RpmIndexWriter
{
    protected override string RootElementName => "otherdata";
    protected override string DefaultNamespace => "http://linux.duke.edu/metadata/other";

    protected override void WritePackage(IRpmPackage package)
    {
        var w = this.XmlWriter;

        w.WriteStartElement("package");
        if (package.SHA256 != null)
            w.WriteAttributeString("pkgid", new HexString(package.SHA256).ToString());
        w.WriteAttributeString("name", package.Name);
        w.WriteAttributeString("arch", package.Arch);

        // The cast throws if the version is not a PackageVersion of FullRpmVersion.
        var version = (PackageVersion<FullRpmVersion>)package.Version;
        w.WriteStartElement("version");
        w.WriteAttributeString("epoch", version.ParsedVersion.Epoch.ToString());
        w.WriteAttributeString("ver", version.ParsedVersion.Version.ToString());
        w.WriteAttributeString("rel", version.ParsedVersion.Release.ToString());
        w.WriteEndElement();

        // Entries are written oldest first, with each date as whole seconds since the Unix epoch
        // via ConvertTime. Entries with equal timestamps keep their source order because OrderBy
        // is stable.
        foreach (var e in package.ChangeLog.OrderBy(e => e.Timestamp))
        {
            w.WriteStartElement("changelog");
            w.WriteAttributeString("author", e.Author);
            w.WriteAttributeString("date", ConvertTime(e.Timestamp));
            w.WriteValue(e.Text);
            w.WriteEndElement();
        }

        w.WriteEndElement();
    }
    protected override void WritePackage(string name, PackageVersion<FullRpmVersion> version, string arch, byte[] compressedConnectorPackage) => RpmXmlHelper.WriteCompactElementToXml(
        compressedConnectorPackage,
        this.XmlWriter,
        this.DefaultNamespace,
        null,
        true,
        null
    );
}
