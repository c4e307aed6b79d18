/*
 * Writes the primary index, the richest of the three. For each package it emits the name,
 * architecture, split version, an optional checksum, descriptive text, times, sizes and a download
 * location, then a format block holding rpm-namespaced license data, the header range, relation
 * lists and file entries. Remote packages are copied from already compressed XML through
 * RpmXmlHelper and get the same location that a local package with that name, version and
 * architecture would get.
 */
using System;
using System.Linq;
using System.Xml;
using Privobex.Diagnostics;

namespace Privobex.AlreFen.Feeds.Rpm.Xml;

internal sealed class PrimaryRpmIndexWriter : RpmIndexWriter
{
    protected override string RootElementName => "metadata";
    protected override string DefaultNamespace => "http://linux.duke.edu/metadata/common";

    protected override void WritePackage(IRpmPackage package)
    {
        var w = this.XmlWriter;

        w.WriteStartElement("package");
        w.WriteAttributeString("type", "rpm");

        var p = package;
        // The cast throws if the version is any other PackageVersion type, and its epoch is reused
        // below for every relation entry.
        var version = (PackageVersion<FullRpmVersion>)package.Version;

        w.WriteElementString("name", package.Name);
        w.WriteElementString("arch", package.Arch);

        w.WriteStartElement("version");
        w.WriteAttributeString("epoch", version.ParsedVersion.Epoch.ToString());
        w.WriteAttributeString("ver", version.ParsedVersion.Version.ToString());
        w.WriteAttributeString("rel", version.ParsedVersion.Release.ToString());
        w.WriteEndElement();

        // The checksum element is left out entirely when no SHA256 is known, and its hex text
        // serves as the package id.
        if (package.SHA256 != null)
        {
            w.WriteStartElement("checksum");
            w.WriteAttributeString("type", "sha256");
            w.WriteAttributeString("pkgid", "YES");
            w.WriteValue(new HexString(package.SHA256).ToString());
            w.WriteEndElement();
        }

        w.WriteElementString("summary", package.Summary);
        w.WriteElementString("description", p.RawDescription);
        w.WriteElementString("packager", p.Packager);
        w.WriteElementString("url", p.Url);

        w.WriteStartElement("time");
        // A missing Published time falls back to default(DateTime), which ConvertTime renders as
        // -62135596800, while build is written only when BuildTime exists.
        w.WriteAttributeString("file", ConvertTime(package.Published ?? default));
        if (p.BuildTime != null) w.WriteAttributeString("build", ConvertTime(p.BuildTime ?? default));
        w.WriteEndElement();

        w.WriteStartElement("size");
        // The installed and archive attributes appear only when those sizes are known, and the
        // package size is always written.
        w.WriteAttributeString("package", package.Size.ToString());
        if (p.InstalledSize != null) w.WriteAttributeString("installed", p.InstalledSize?.ToString());
        if (p.ArchiveSize != null) w.WriteAttributeString("archive", p.ArchiveSize?.ToString());
        w.WriteEndElement();

        w.WriteStartElement("location");
        w.WriteAttributeString("href", GetLocation(package.Name, version, package.Arch));
        w.WriteEndElement();

        w.WriteStartElement("format");
        w.WriteElementString("license", RpmNS, p.License);
        w.WriteElementString("vendor", RpmNS, p.Vendor);
        w.WriteElementString("group", RpmNS, p.Group);
        w.WriteElementString("buildhost", RpmNS, p.BuildHost);
        w.WriteElementString("sourcerpm", RpmNS, p.SourceRpm);

        w.WriteStartElement("header-range", RpmNS);
        w.WriteAttributeString("start", p.HeaderStart.ToString());
        w.WriteAttributeString("end", p.HeaderEnd.ToString());
        w.WriteEndElement();

        // Provides is always written, even with no entries, whereas requires, obsoletes and
        // conflicts are skipped when they are empty.
        w.WriteStartElement("provides", RpmNS);
        foreach (var prov in p.Provides)
        {
            w.WriteStartElement("entry", RpmNS);
            w.WriteAttributeString("name", prov.Name);
            if (prov.FlagText != null) w.WriteAttributeString("flags", prov.FlagText);
            // The epoch attribute comes from the package's own version, not from the entry, and
            // ver and rel are omitted when the entry had no version string.
            w.WriteAttributeString("epoch", version.ParsedVersion.Epoch.ToString());
            if (!string.IsNullOrEmpty(prov.Version)) w.WriteAttributeString("ver", prov.Version);
            if (!string.IsNullOrEmpty(prov.Release)) w.WriteAttributeString("rel", prov.Release);
            w.WriteEndElement();
        }
        w.WriteEndElement();

        if (p.Requires.Any())
        {
            w.WriteStartElement("requires", RpmNS);
            foreach (var req in p.Requires)
            {
                // Requires entries carry only the name and, for prerequisites, pre="1"; their
                // operator and version are not written.
                w.WriteStartElement("entry", RpmNS);
                w.WriteAttributeString("name", req.Name);
                if (req.IsPrereq) w.WriteAttributeString("pre", "1");
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        if (p.Obsoletes.Any())
        {
            w.WriteStartElement("obsoletes", RpmNS);
            foreach (var obs in p.Obsoletes)
            {
                w.WriteStartElement("entry", RpmNS);
                w.WriteAttributeString("name", obs.Name);
                if (obs.FlagText != null) w.WriteAttributeString("flags", obs.FlagText);
                w.WriteAttributeString("epoch", version.ParsedVersion.Epoch.ToString());
                if (!string.IsNullOrEmpty(obs.Version)) w.WriteAttributeString("ver", obs.Version);
                if (!string.IsNullOrEmpty(obs.Release)) w.WriteAttributeString("rel", obs.Release);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        if (p.Conflicts.Any())
        {
            w.WriteStartElement("conflicts", RpmNS);
            foreach (var conf in p.Conflicts)
            {
                w.WriteStartElement("entry", RpmNS);
                w.WriteAttributeString("name", conf.Name);
                if (conf.FlagText != null) w.WriteAttributeString("flags", conf.FlagText);
                w.WriteAttributeString("epoch", version.ParsedVersion.Epoch.ToString());
                if (!string.IsNullOrEmpty(conf.Version)) w.WriteAttributeString("ver", conf.Version);
                if (!string.IsNullOrEmpty(conf.Release)) w.WriteAttributeString("rel", conf.Release);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        // File entries sit directly inside format with no wrapper element, in the same
        // files-then-directories order as the filelists index.
        if (p.InclusedFiles.Any())
        {
            foreach (var f in p.InclusedFiles.OrderBy(f => f.IsDirectory).ThenBy(f => f.Path).ThenBy(f => f.Name))
            {
                w.WriteStartElement("file");
                if (f.IsDirectory) w.WriteAttributeString("type", "dir");
                w.WriteValue(f.FullName);
                w.WriteEndElement();
            }
        }

        w.WriteEndElement(); // </format>

        w.WriteEndElement(); // </package>
    }
    /// <summary>
    /// This shares GetLocation with local packages, so a remote package gets the same href that a
    /// local one with the same name, version and architecture would get.
    /// </summary>
    protected override void WritePackage(string name, PackageVersion<FullRpmVersion> version, string arch, byte[] compressedConnectorPackage) => RpmXmlHelper.WriteCompactElementToXml(
        compressedConnectorPackage,
        this.XmlWriter,
        this.DefaultNamespace,
        GetLocation(name, version, arch),
        true,
        null
    );

    /// <summary>
    /// Each part is escaped with Uri.EscapeDataString, so spaces and slashes in a name cannot add
    /// path segments. For the name foo bar, the arch x86_64 and a normalized version of 1.2-3, the
    /// result is packages/x86_64/foo%20bar/foo%20bar-1.2-3.x86_64.rpm.
    /// </summary>
    private static string GetLocation(string name, PackageVersion<FullRpmVersion> version, string arch)
    {
        var escapedName = Uri.EscapeDataString(name);
        var escapedVersion = Uri.EscapeDataString(version.ToNormalizedUniqueString());
        var escapedArch = Uri.EscapeDataString(arch);

        return $"packages/{escapedArch}/{escapedName}/{escapedName}-{escapedVersion}.{escapedArch}.rpm";
    }
}
