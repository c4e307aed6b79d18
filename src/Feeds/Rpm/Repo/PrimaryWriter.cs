/*
 * Writes the primary metadata document: a metadata root that declares the common namespace as
 * default and rpm as a prefixed namespace, then one package element per AddPackage call. Each
 * package carries its identity, version, the SHA-256 checksum flagged as the package id,
 * descriptive text, times, sizes and a relative location. A format section follows, holding
 * rpm-namespace header fields, dependency lists and the package's listed files. Values come from
 * the row data on RpmPackageInfo and its parsed FullMetadata, which must be present.
 */
using System.Linq;

namespace Privobex.AlreFen.Feeds.Rpm.Repo
{
    internal sealed class PrimaryWriter : DataWriter
    {
        /// <summary>
        /// Reserves 4 KiB per package; for example, 100 packages start at 409600 bytes.
        /// </summary>
        public PrimaryWriter(int packageCount)
            : base(packageCount * 4096)
        {
            this.WriteRoot(packageCount);
        }

        public override void AddPackage(RpmPackageInfo package)
        {
            var xml = this.XmlWriter;

            xml.WriteStartElement("package");
            xml.WriteAttributeString("type", "rpm");

            var md = package.FullMetadata!;

            xml.WriteElementString("name", package.Name);
            xml.WriteElementString("arch", package.Architecture);

            xml.WriteStartElement("version");
            xml.WriteAttributeString("epoch", md.Epoch.ToString());
            xml.WriteAttributeString("ver", md.Version);
            xml.WriteAttributeString("rel", md.Release);
            xml.WriteEndElement();

            xml.WriteStartElement("checksum");
            xml.WriteAttributeString("type", "sha256");
            // pkgid="YES" marks this checksum as the id that FileListWriter and OtherWriter repeat
            // in their pkgid attributes.
            xml.WriteAttributeString("pkgid", "YES");
            xml.WriteValue(new HexString(package.SHA256!).ToString());
            xml.WriteEndElement();

            xml.WriteElementString("summary", package.Summary);
            xml.WriteElementString("description", md.Description);
            xml.WriteElementString("packager", md.Packager);
            xml.WriteElementString("url", md.Url);

            xml.WriteStartElement("time");
            // The file time is the publish date; the build time is added only when the header has
            // one.
            xml.WriteAttributeString("file", ConvertTime(package.Published));
            if (md.BuildTime != null)
                xml.WriteAttributeString("build", ConvertTime(md.BuildTime.Value));
            xml.WriteEndElement();

            xml.WriteStartElement("size");
            // The package size is always written; installed and archive sizes are written only
            // when known.
            xml.WriteAttributeString("package", package.Size.ToString());
            if (md.InstalledSize != null)
                xml.WriteAttributeString("installed", md.InstalledSize.Value.ToString());
            if (md.ArchiveSize != null)
                xml.WriteAttributeString("archive", md.ArchiveSize.Value.ToString());
            xml.WriteEndElement();

            xml.WriteStartElement("location");
            // The path is relative to the repository base and matches the packages/ path used for
            // downloads.
            xml.WriteAttributeString("href", "packages/" + package.LocalFileName);
            xml.WriteEndElement();

            xml.WriteStartElement("format");

            // License, vendor, group, build host and source RPM go into the rpm namespace.
            xml.WriteElementString("license", RpmNS, md.License);
            xml.WriteElementString("vendor", RpmNS, md.Vendor);
            xml.WriteElementString("group", RpmNS, md.Group);
            xml.WriteElementString("buildhost", RpmNS, md.BuildHost);
            xml.WriteElementString("sourcerpm", RpmNS, md.SourceRpm);

            xml.WriteStartElement("header-range", RpmNS);
            xml.WriteAttributeString("start", md.HeaderStart.ToString());
            xml.WriteAttributeString("end", md.HeaderEnd.ToString());
            xml.WriteEndElement();

            // provides is always written, even with no entries. Each entry gets the package's own
            // epoch, plus flags, ver and rel only when present.
            xml.WriteStartElement("provides", RpmNS);
            foreach (var provide in md.Provides)
            {
                xml.WriteStartElement("entry", RpmNS);

                xml.WriteAttributeString("name", provide.Name);

                if (provide.FlagText != null)
                    xml.WriteAttributeString("flags", provide.FlagText);

                xml.WriteAttributeString("epoch", md.Epoch.ToString());

                if (!string.IsNullOrEmpty(provide.Version))
                    xml.WriteAttributeString("ver", provide.Version);
                if (!string.IsNullOrEmpty(provide.Release))
                    xml.WriteAttributeString("rel", provide.Release);

                xml.WriteEndElement();
            }
            xml.WriteEndElement();

            // requires, obsoletes and conflicts are omitted entirely when empty. Requires entries
            // carry only the name, plus pre="1" for prerequisites, while obsoletes and conflicts
            // follow the provides layout.
            if (md.Requires.Any())
            {
                xml.WriteStartElement("requires", RpmNS);
                foreach (var require in md.Requires)
                {
                    xml.WriteStartElement("entry", RpmNS);
                    xml.WriteAttributeString("name", require.Name);
                    if (require.IsPrereq)
                        xml.WriteAttributeString("pre", "1");
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }

            if (md.Obsoletes.Any())
            {
                xml.WriteStartElement("obsoletes", RpmNS);
                foreach (var obsolete in md.Obsoletes)
                {
                    xml.WriteStartElement("entry", RpmNS);

                    xml.WriteAttributeString("name", obsolete.Name);

                    if (obsolete.FlagText != null)
                        xml.WriteAttributeString("flags", obsolete.FlagText);

                    xml.WriteAttributeString("epoch", md.Epoch.ToString());

                    if (!string.IsNullOrEmpty(obsolete.Version))
                        xml.WriteAttributeString("ver", obsolete.Version);
                    if (!string.IsNullOrEmpty(obsolete.Release))
                        xml.WriteAttributeString("rel", obsolete.Release);

                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }

            if (md.Conflicts.Any())
            {
                xml.WriteStartElement("conflicts", RpmNS);
                foreach (var conflict in md.Conflicts)
                {
                    xml.WriteStartElement("entry", RpmNS);

                    xml.WriteAttributeString("name", conflict.Name);

                    if (conflict.FlagText != null)
                        xml.WriteAttributeString("flags", conflict.FlagText);

                    xml.WriteAttributeString("epoch", md.Epoch.ToString());

                    if (!string.IsNullOrEmpty(conflict.Version))
                        xml.WriteAttributeString("ver", conflict.Version);
                    if (!string.IsNullOrEmpty(conflict.Release))
                        xml.WriteAttributeString("rel", conflict.Release);

                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }

            if (md.InclusedFiles.Any())
            {
                // Uses the same ordering as FileListWriter (files before directories, then path,
                // then name), but draws from InclusedFiles rather than Files. The elements are
                // written without a namespace, so they fall in the default common namespace.
                foreach (var file in md.InclusedFiles.OrderBy(f => f.IsDirectory).ThenBy(f => f.Path).ThenBy(f => f.Name))
                {
                    xml.WriteStartElement("file");
                    if (file.IsDirectory)
                        xml.WriteAttributeString("type", "dir");
                    xml.WriteValue(file.FullName);
                    xml.WriteEndElement();
                }
            }

            // Closes format, then package.
            xml.WriteEndElement();
            xml.WriteEndElement();
        }

        private void WriteRoot(int packageCount)
        {
            this.XmlWriter.WriteStartDocument();

            this.XmlWriter.WriteStartElement("metadata", CommonNS);
            this.XmlWriter.WriteAttributeString("xmlns", CommonNS);
            // Declaring the rpm prefix on the root lets the rpm-namespace elements below reuse it
            // instead of redeclaring it.
            this.XmlWriter.WriteAttributeString("xmlns", "rpm", null, RpmNS);
            this.XmlWriter.WriteAttributeString("packages", packageCount.ToString());
        }
    }
}
