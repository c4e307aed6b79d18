/*
 * Parses a Maven POM document into a read-only package manifest holding its coordinates, parent
 * coordinates, descriptive text, organization, and its license, developer, contributor and
 * dependency lists. The public constructor first runs the private one, which fills the coordinates
 * from the package URL and sets empty lists, and then overwrites those values from the XML. If the
 * XML cannot be loaded or its root is not project, the purl-derived values stand. The interface
 * factories build a manifest from stored bytes, from an uploaded stream (also returning the
 * bytes), or from the purl alone.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Linq;
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Licenses;

namespace Privobex.AlreFen.Feeds.Maven2;

public sealed class PomFile : IPackageManifest<PomFile>
{
    /// <summary>
    /// Package URL this manifest answers to, exposed through IPackageManifest.PUrl.
    /// </summary>
    private readonly PackageVersionId purl;
    /// <summary>
    /// Looks up a direct child of the project element by local name for TryGetProperty; it returns
    /// null for manifests built without XML.
    /// </summary>
    private readonly Func<string, string?> getProperty;

    /// <summary>
    /// Chaining to the purl-only constructor means every early return below still leaves a usable
    /// object with purl coordinates and empty collections.
    /// </summary>
    public PomFile(Stream pomStream, PackageVersionId purl) : this(purl)
    {
        ArgumentNullException.ThrowIfNull(pomStream);

        // try to read the XML that we're passed; if we can't for some reason, return
        XDocument xml;
        // A failed load is retried through RubbishXmlReader on the same stream; if that fails too,
        // the object keeps its purl-only state instead of throwing.
        try
        {
            // if "pomStream" is non-readable (because its HttpResponseStream), we'd throw a NotSupportedException here:
            xml = XDocument.Load(pomStream);
        }
        catch // (XmlException) for malformed xml
        {
            // Some older XML does not contain all valid XML escapes which makes XDocument.Load throw an exception
            // we can use use RubbishXmlReader to work around this, and continue as normal if it's successful
            try
            {
                // RubbishXmlReader ignores Close, so disposing it here does not close pomStream,
                // which the caller owns.
                using var reader = new RubbishXmlReader(pomStream);
                xml = XDocument.Load(reader);
            }
            catch
            {
                return;
            }
        }

        var projectElement = xml.Root;
        // Only the root's local name is checked; every child lookup below then uses the root's own
        // namespace, so a namespaced and an unqualified POM both resolve.
        if (projectElement?.Name.LocalName != "project")
        {
            return;
        }

        // The lambda captures projectElement, so TryGetProperty reads this document's top-level
        // children after construction.
        this.getProperty = name => ReadElementString(projectElement, name);

        // Unlike the load failures above, a missing groupId, artifactId or version throws out of
        // the constructor here.
        var (groupId, artifactId, version) = ExtractRequiredFields(xml);
        this.GroupId = groupId;
        this.ArtifactId = artifactId;

        var parentElement = projectElement.Element(projectElement.Name.Namespace + "parent");
        if (parentElement != null)
        {
            var parentGroupId = ReadElementString(parentElement, "groupId");
            var parentArtifactId = ReadElementString(parentElement, "artifactId");
            var parentVersion = ReadElementString(parentElement, "version");

            // A parent is recorded only when all three coordinates are present; any missing one
            // leaves ParentArtifact null.
            if (parentGroupId != null && parentArtifactId != null && parentVersion != null)
            {
                this.ParentArtifact = new PackageVersionId(new PackageNameId(FeedType.Maven2, parentArtifactId, parentGroupId), parentVersion);
            }
        }

        // The version comes from the document (or its parent block), not from the purl argument,
        // so the two can differ.
        this.Version = PackageVersion<Maven2Version>.Parse(version);
        this.purl = purl;

        this.Name = ReadElementString(projectElement, "name");
        this.Description = ReadElementString(projectElement, "description");
        this.Url = ReadElementString(projectElement, "url");

        var orgElement = projectElement.Element(projectElement.Name.Namespace + "organization");
        if (orgElement != null)
        {
            this.OrganizationName = ReadElementString(orgElement, "name");
            this.OrganizationUrl = ReadElementString(orgElement, "url");
        }

        // Commas in license names become spaces, so "Apache License, Version 2.0" is stored as
        // "Apache License  Version 2.0".
        this.Licenses = cdp(
            projectElement,
            "license",
            "licenses",
            e => new MavenLicenseInfo(
                ReadElementString(e, "name")?.Replace(",", " "),
                ReadElementString(e, "url"),
                ReadElementString(e, "distribution"),
                ReadElementString(e, "comments")
            )
        );

        this.Developers = cdp(
            projectElement,
            "developer",
            "developers",
            e => new MavenContributorInfo(
                ReadElementString(e, "name"),
                ReadElementString(e, "email"),
                ReadElementString(e, "url"),
                ReadElementString(e, "organization"),
                ReadElementString(e, "organizationUrl")
            )
        );

        this.Contributors = cdp(
            projectElement,
            "contributor",
            "contributors",
            e => new MavenContributorInfo(
                ReadElementString(e, "name"),
                ReadElementString(e, "email"),
                ReadElementString(e, "url"),
                ReadElementString(e, "organization"),
                ReadElementString(e, "organizationUrl")
            )
        );

        this.Dependencies = cdp(
            projectElement,
            "dependency",
            "dependencies",
            e => new MavenDependencyInfo(
                ReadElementString(e, "groupId"),
                ReadElementString(e, "artifactId"),
                ReadElementString(e, "version"),
                ReadElementString(e, "type"),
                ReadElementString(e, "scope"),
                string.Equals(ReadElementString(e, "optional"), "true", StringComparison.OrdinalIgnoreCase)
            )
        );
    }
    /// <summary>
    /// Builds the manifest from the package URL alone; Group is taken as non-null, so the purl must
    /// carry a group.
    /// </summary>
    private PomFile(PackageVersionId purl)
    {
        this.getProperty = v => null;
        this.GroupId = purl.Name.Group!;
        this.ArtifactId = purl.Name.Name;
        this.Version = PackageVersion<Maven2Version>.Parse(purl.Version);
        this.purl = purl;
        this.Licenses = new List<MavenLicenseInfo>().AsReadOnly();
        this.Developers = new List<MavenContributorInfo>().AsReadOnly();
        this.Contributors = new List<MavenContributorInfo>().AsReadOnly();
        this.Dependencies = new List<MavenDependencyInfo>().AsReadOnly();
    }

    public string GroupId { get; }
    public string ArtifactId { get; }
    public PackageVersion<Maven2Version> Version { get; }
    public string? Name { get; }
    public string? Description { get; }
    public string? Url { get; }
    public string? OrganizationName { get; }
    public string? OrganizationUrl { get; }
    public PackageVersionId? ParentArtifact { get; }

    public ReadOnlyCollection<MavenLicenseInfo> Licenses { get; }
    public ReadOnlyCollection<MavenContributorInfo> Developers { get; }
    public ReadOnlyCollection<MavenContributorInfo> Contributors { get; }
    public ReadOnlyCollection<MavenDependencyInfo> Dependencies { get; }

    /// <summary>
    /// Only the first declared license counts; with no licenses the declaration is None.
    /// </summary>
    public PackageLicenseDeclaration LicenseDeclaration
    {
        get
        {
            if (this.Licenses.Count > 0)
            {
                var basicLicense = this.Licenses[0];

                return basicLicense.ToDeclaration();
            }
            return new PackageLicenseDeclaration.None();
        }
    }

    /// <summary>
    /// Returns true only when the lookup gives a non-empty string, so an empty or whitespace
    /// element, or a purl-only manifest, yields false.
    /// </summary>
    public bool TryGetProperty(string name, [MaybeNullWhen(false)] out object? value)
    {
        value = this.getProperty(name);
        return !string.IsNullOrEmpty(value as string);
    }

    /// <summary>
    /// Reports validation failures as an error message instead of throwing; the message is that of
    /// the InvalidDataException or InvalidPackageException raised by ExtractRequiredFields.
    /// </summary>
    public static bool TryExtractPurl(XDocument xmlDocument, [NotNullWhen(true)] out PackageVersionId? purl, [NotNullWhen(false)] out string? error)
    {
        try
        {
            var (groupId, artifactId, version) = ExtractRequiredFields(xmlDocument);
            purl = new PackageVersionId(new PackageNameId(FeedType.Maven2, artifactId, groupId), version);
            error = null;
            return true;
        }
        catch (Exception ex)
        {
            purl = null;
            error = ex.Message;
            return false;
        }
    }

    PackageVersionId IPackageManifest.PUrl => this.purl;
    static PomFile IPackageManifest<PomFile>.ReadMetadataFromDataRow(IPackageVersionTable row)
    {
        var purl = row.GetPUrl();
        // Rows with no stored manifest bytes get a purl-only manifest rather than a parse.
        if (row.Manifest_Bytes == null)
            return new PomFile(purl);
        using var stream = new MemoryStream(row.Manifest_Bytes);
        return new PomFile(stream, purl);
    }
    static (PomFile, byte[]?) IPackageManifest<PomFile>.ReadAndParseMetadataFromPackage(Stream packageStream, PackageInstallContext context)
    {
        ArgumentNullException.ThrowIfNull(packageStream);
        // A null purl is rejected before any reading, because the manifest and its stored identity
        // both depend on it.
        if (context.PUrl is null)
            throw new InvalidPackageException("A valid Purl must be specified.");
        // A purl with qualifiers is accepted without parsing the stream, and no bytes are returned
        // for storage.
        if (!context.PUrl.Qualifier.IsEmpty) // custom purls might not have a file
            return (new(context.PUrl), null);

        try
        {
            // A MemoryStream is reused as is; any other stream is copied into a new one so it can
            // be rewound, parsed and then turned into a byte array.
            var stream = packageStream as MemoryStream ?? new MemoryStream();
            if (!ReferenceEquals(stream, packageStream))
                packageStream.CopyTo(stream);

            stream.Position = 0;

            var metadata = new PomFile(stream, context.PUrl);

            stream.Position = 0;
            return (metadata, stream.ToArray());
        }
        catch (Exception ex)
        {
            throw new InvalidPackageException("File is not a valid pom file.", ex);
        }
    }

    /// <summary>
    /// groupId and version fall back to the parent block when the project omits them, as Maven
    /// inheritance allows; artifactId must be declared on the project itself.
    /// </summary>
    private static (string groupId, string artifactId, string version) ExtractRequiredFields(XDocument xmlDocument)
    {
        if (xmlDocument?.Root?.Name.LocalName != "project")
        {
            throw new InvalidDataException("Invalid root element (expected \"project\").");
        }

        var groupId = ReadElementString(xmlDocument.Root, "groupId", true)
            ?? throw new InvalidPackageException("Missing required element: groupId");
        var artifactId = ReadElementString(xmlDocument.Root, "artifactId")
            ?? throw new InvalidPackageException("Missing required element: artifactId");
        var version = ReadElementString(xmlDocument.Root, "version", true)
            ?? throw new InvalidPackageException("Missing required element: version");

        return (groupId, artifactId, version);
    }

    /// <summary>
    /// Returns the trimmed text of the first matching child, treating missing, empty and
    /// whitespace-only elements alike as null; for example "&lt;version&gt; 1.0 &lt;/version&gt;"
    /// gives "1.0".
    /// </summary>
    private static string? ReadElementString(XElement el, string localName, bool checkParent = false)
    {
        var value = (string?)el.Element(el.Name.Namespace + localName);
        if (string.IsNullOrWhiteSpace(value))
        {
            // With checkParent set, a blank or missing value is looked up once more under the
            // parent child, using the same namespace rule.
            if (!checkParent)
                return null;

            var parentElement = el.Element(el.Name.Namespace + "parent");
            if (parentElement == null)
                return null;

            value = (string?)parentElement.Element(parentElement.Name.Namespace + localName);

            if (string.IsNullOrWhiteSpace(value))
                return null;
        }

        return value.Trim();
    }

    /// <summary>
    /// Reads a container element such as licenses and maps each of its matching children through
    /// factory; only the first container is used, and a missing container gives an empty list.
    /// </summary>
    internal static ReadOnlyCollection<T> cdp<T>(XElement el, string localName, string containerLocalName, Func<XElement, T> factory)
    {
        // collection dependent property helper - could be used for all properties but those are legacy...
        XNamespace ns = el.Name.Namespace;
        var collection = el.Element(ns + containerLocalName);
        if (collection != null)
            return collection.Elements(ns + localName).Select(factory).ToList().AsReadOnly();

        return new ReadOnlyCollection<T>(new List<T>());
    }

    public sealed record MavenLicenseInfo(string? Name, string? Url, string? Distribution, string? Comments)
    {
        public PackageLicenseDeclaration ToDeclaration()
        {
            if (this.Url is not null)
            {
                return new PackageLicenseDeclaration.Url(this.Url);
            }
            else if (this.Name is not null)
            {
                var value = this.Name;
                var normalizedValue = NormalizeSpdxId(value);
                return new PackageLicenseDeclaration.Spdx(normalizedValue ?? value);
            }
            else
            {
                return new PackageLicenseDeclaration.None();
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive, so only names written exactly as listed here map;
        /// anything else yields null and the caller keeps the raw name.
        /// </summary>
        internal static string? NormalizeSpdxId(string name) => name switch
        {
            "agpl" => "AGPL-1.0-only",
            "apache license" => "Apache-1.0",
            "apache 2" or "apache 2.0" or "apache-2.0" or "apache 2.0 license" or "apache license 2.0" or "apache licence version 2" or "apache license v2.0, january 2004" or "apache license version 2.0" or "apache license, version2.0" or "asl 2.0" or "asl20" or "the apache license, version 2.0" or "the apache software license, version 2.0" or "the eclipse public license, version 2.0" => "Apache-2.0",
            "bsd" => "BSD-1-Clause",
            "bsd-2-clause" => "BSD-2-Clause",
            "bsd-3-clause" => "BSD-3-Clause",
            "cddl-1.0" => "CDDL-1.0",
            "creative commons zero" => "CC0-1.0",
            "eclipse public license 1.0" or "epl-1.0" or "eclipse public license - v 1.0" or "eclipse public license" or "eclipse public license, version 1.0" => "EPL-1.0",
            "eclipse public license 2.0" or "epl-2.0" or "eclipse public license - v 2.0" or "eclipse public license, version 2.0" or "eclipse public license - v2.0" or "eclipse public license - version 2.0" or "eclipse public license v1.0" or "eclipse public license v2.0" => "EPL-2.0",
            "fair source license, version 0.9" => "Fair",
            "gnu agplv3" => "AGPL-3.0-only",
            "gnu general public license v2.0 or later" => "GPL-2.0-or-later",
            "gnu general public license, version 2, with the classpath exception" => "GPL-2.0-only",
            "gnu general public license, version 3 (gpl-3.0)" or "gpl v3" => "GPL-3.0-only",
            "lgpl" or "gnu lgpl" or "gnu lesser general public license" => "LGPL-2.0-only",
            "lgpl-2.1" or "lgpl-2.1-only" => "LGPL-2.1-only",
            "gnu lesser general public license version 3" or "gnu lesser general public license, version 3" => "LGPL-3.0-only",
            "http//www.mozilla.org/mpl/" => "MPL-1.0",
            "isc" or "isc license" => "ISC",
            "mit no attribution" or "mit" or "the mit license (mit)" or "mit license" or "spdx-license-identifier: mit" => "MIT",
            "the unlicense" => "Unlicense",
            _ => null,
        };
    }

    public sealed record MavenContributorInfo(string? Name, string? Email, string? Url, string? Organization, string? OrganizationUrl);

    public sealed record MavenDependencyInfo(string? GroupId, string? ArtifactId, string? Version, string? Type, string? Scope, bool Optional)
    {
        public BrowsablePackageDependency ToBrowsablePackageDependency() => new Dependency(this);

        private sealed class Dependency(MavenDependencyInfo mdi) : BrowsablePackageDependency
        {
            /// <summary>
            /// A null GroupId or ArtifactId concatenates as empty, so a dependency with no groupId
            /// shows as "/artifactId".
            /// </summary>
            public override string DisplayName => mdi.GroupId + "/" + mdi.ArtifactId;
            public override string DisplayVersion => mdi.Version ?? "(unspecified)";
            public override BrowsablePackageId? LinkedPackage
            {
                get
                {
                    // The version parsed here is the display text, so a missing version goes
                    // through Parse as "(unspecified)".
                    var version = PackageVersion<Maven2Version>.Parse(this.DisplayVersion);
                    // No link is produced when the parsed version is not Valid or the artifact id
                    // is absent; a null GroupId is still passed on.
                    if (!version.Valid || mdi.ArtifactId == null)
                        return null;

                    return new BrowsablePackageId(mdi.GroupId, mdi.ArtifactId, version);
                }
            }
        }
    }

    /// <summary>
    /// Utility class to work around content issues with Maven pom.xml files.
    /// </summary>
    private sealed class RubbishXmlReader : XmlTextReader
    {
        public RubbishXmlReader(Stream stream) : base(stream)
        {
            // Turning namespace processing off lets undeclared prefixes load instead of failing.
            this.Namespaces = false;
        }

        public override void Close() { } // ignore base.Close()

        /// <summary>
        /// Name is forced to the stripped local name, so the XDocument built from this reader never
        /// sees prefixes.
        /// </summary>
        public override string? Name => this.LocalName;
        public override string LocalName
        {
            get
            {
                try
                {
                    // Only the part after the last colon is kept, so "a:b:name" becomes "name"; a
                    // part that is not a valid NCName becomes "rubbish" instead of failing the
                    // load.
                    var i = base.LocalName.LastIndexOf(':');
                    if (i == -1)
                        return XmlConvert.VerifyNCName(base.LocalName);

                    return XmlConvert.VerifyNCName(base.LocalName[(i + 1)..]);
                }
                catch (XmlException)
                {
                    return "rubbish";
                }
            }
        }
        /// <summary>
        /// Reporting an empty prefix and namespace puts every element in no namespace, which
        /// matches the root-namespace lookups the POM parsing uses.
        /// </summary>
        public override string Prefix => "";
        public override string NamespaceURI => "";
    }
}
