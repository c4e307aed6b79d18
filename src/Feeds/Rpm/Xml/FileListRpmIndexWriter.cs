/*
 * Writes the filelists index: for each package, a package element with its checksum id, name,
 * architecture and split version, followed by every file path it carries. Remote packages are
 * instead copied from their already compressed XML through RpmXmlHelper.
 */
using System.Linq;
using System.Xml;

namespace Privobex.AlreFen.Feeds.Rpm.Xml;

internal class FileListRpmIndexWriter : RpmIndexWriter
{
    protected override string RootElementName => "filelists";
    protected override string DefaultNamespace => "http://linux.duke.edu/metadata/filelists";

    protected override void WritePackage(IRpmPackage package)
    {
        var w = this.XmlWriter;

        w.WriteStartElement("package");
        if (package.SHA256 != null)
            w.WriteAttributeString("pkgid", new HexString(package.SHA256).ToString());
        w.WriteAttributeString("name", package.Name);
        w.WriteAttributeString("arch", package.Arch);

        // The cast throws InvalidCastException if the package version is not a PackageVersion of
        // FullRpmVersion.
        var version = (PackageVersion<FullRpmVersion>)package.Version;
        w.WriteStartElement("version");
        w.WriteAttributeString("epoch", version.ParsedVersion.Epoch.ToString());
        w.WriteAttributeString("ver", version.ParsedVersion.Version.ToString());
        w.WriteAttributeString("rel", version.ParsedVersion.Release.ToString());
        w.WriteEndElement();

        // Ordering by IsDirectory puts plain files (false) before directories, and each group is
        // sorted by path and then by name.
        foreach (var f in package.Files.OrderBy(f => f.IsDirectory).ThenBy(f => f.Path).ThenBy(f => f.Name))
        {
            w.WriteStartElement("file");
            if (f.IsDirectory) w.WriteAttributeString("type", "dir");
            w.WriteValue(f.FullName);
            w.WriteEndElement();
        }

        w.WriteEndElement();
    }
    /// <summary>
    /// Here the last helper argument is the name and version text, while the other writers pass
    /// null.
    /// </summary>
    protected override void WritePackage(string name, PackageVersion<FullRpmVersion> version, string arch, byte[] compressedConnectorPackage) => RpmXmlHelper.WriteCompactElementToXml(
        compressedConnectorPackage,
        this.XmlWriter,
        this.DefaultNamespace,
        null,
        true,
        $"{name} {version}"
    );
}
