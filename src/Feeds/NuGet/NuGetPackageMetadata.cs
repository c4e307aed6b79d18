using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Privobex.AlreFen.Feeds.NuGet.V3;
using Privobex.AlreFen.Licenses;

namespace Privobex.AlreFen.Feeds.NuGet;

/// <summary>
/// Represents a NuGet package manifest.
/// </summary>
public class NuGetPackageMetadata : IPackageManifest<NuGetPackageMetadata>
{
    private readonly byte[] rawNuspecBytes;
    /// <summary>
    /// The XML is parsed on first access and reused; the raw bytes are kept unchanged so WriteAsync
    /// returns exactly what was read.
    /// </summary>
    private readonly Lazy<XDocument> xdoc;

    public NuGetPackageMetadata(byte[] nuspecBytes)
    {
        this.rawNuspecBytes = nuspecBytes;
        this.xdoc = new Lazy<XDocument>(this.ReadXml);
    }

    /// <summary>
    /// Gets the ID of the package.
    /// </summary>
    public string Id => this.ReadMetadataString("id");
    /// <summary>
    /// Gets the version of the package.
    /// </summary>
    public string Version => this.ReadMetadataString("version");
    /// <summary>
    /// Gets the title of the package.
    /// </summary>
    public string Title => this.ReadMetadataString("title");
    /// <summary>
    /// Gets the (comman-separated) list of package authors.
    /// </summary>
    public IReadOnlyList<string> Authors => this.ReadMetadataList("authors");
    /// <summary>
    /// Gets the (comman-separated) list of package owners.
    /// </summary>
    public IReadOnlyList<string> Owners => this.ReadMetadataList("owners");
    /// <summary>
    /// Gets the URL to the project web site.
    /// </summary>
    public string ProjectUrl => this.ReadMetadataString("projectUrl");
    /// <summary>
    /// Gets the deprecated URL to the license for the package.
    /// </summary>
    public string LicenseUrl => this.ReadMetadataString("licenseUrl");
    public string LicenseType => (string)this.Metadata?.Element("license")?.Attribute("type");
    public string License => this.ReadMetadataString("license");
    public string IconUrl => this.ReadMetadataString("iconUrl");
    public string Icon => this.ReadMetadataString("icon");
    /// <summary>
    /// Gets a value indicating whether the license must be accpeted before installing the package.
    /// </summary>
    public bool RequireLicenseAcceptance => bool.TryParse(this.ReadMetadataString("requireLicenseAcceptance"), out var value) && value;
    /// <summary>
    /// Gets a lengthier description of the package.
    /// </summary>
    public string Description => this.ReadMetadataString("description");
    /// <summary>
    /// Gets a short summary of the package.
    /// </summary>
    public string Summary => this.ReadMetadataString("summary");
    /// <summary>
    /// Gets a description of the release notes for this version of the package.
    /// </summary>
    public string ReleaseNotes => this.ReadMetadataString("releaseNotes");
    /// <summary>
    /// Gets the copyright information for the package.
    /// </summary>
    public string Copyright => this.ReadMetadataString("copyright");
    /// <summary>
    /// Gets the language of the package as an IETF BCP-47-compatible language code.
    /// </summary>
    public string Language => this.ReadMetadataString("language");
    /// <summary>
    /// Gets the (semicolon-separated) list of tags used to categorize this package.
    /// </summary>
    public IReadOnlyList<string> Tags => this.ReadTagList("tags");
    public string MinClientVersion => (string)this.Metadata?.Attribute("minClientVersion");
    /// <summary>
    /// Gets the dependency groups defined in the package.
    /// </summary>
    public IReadOnlyList<NuGetPackageDependencyGroup> DependencyGroups => this.ReadDependencies();
    /// <summary>
    /// Source code repository information, if applicable
    /// </summary>
    public NuGetRepository Repository => NuGetRepository.Parse(this.Metadata?.Element("repository"));

    /// <summary>
    /// Package types defined in the <c>metadata</c>/<c>packageTypes</c> element. Undefined package types return an empty sequence.
    /// </summary>
    public IEnumerable<string> PackageTypes
    {
        // Package types without a non-blank name attribute are dropped.
        get => this.Metadata?.Element("packageTypes")?.Elements("packageType").Select(e => (string)e.Attribute("name")).Where(n => !string.IsNullOrWhiteSpace(n)) ?? Array.Empty<string>();
    }

    private XElement Metadata => this.xdoc.Value.Root?.Element("metadata");

    PackageVersionId IPackageManifest.PUrl => new(
        new PackageNameId("nuget", this.Id),
        PackageVersion<NuGetVersion>.Parse(this.Version).ToNormalizedUniqueString()
    );
    PackageLicenseDeclaration IPackageManifest.LicenseDeclaration
    {
        get
        {
            // A license element only counts when its type is expression or file; any other type
            // falls through to the URL check.
            if (!string.IsNullOrEmpty(this.License))
            {
                if (string.Equals(this.LicenseType, "expression", StringComparison.OrdinalIgnoreCase))
                {
                    return new PackageLicenseDeclaration.Spdx(this.License);
                }
                else if (string.Equals(this.LicenseType, "file", StringComparison.OrdinalIgnoreCase))
                {
                    return new PackageLicenseDeclaration.File(this.License);
                }
            }

            // This URL is the placeholder written alongside a license element, so it is not
            // treated as a real license URL.
            if (!string.IsNullOrEmpty(this.LicenseUrl) && this.LicenseUrl != "https://aka.ms/deprecateLicenseUrl")
                return new PackageLicenseDeclaration.Url(this.LicenseUrl);

            return new PackageLicenseDeclaration.None();
        }
    }

    public static NuGetPackageMetadata ReadFromNupkgFile(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);

        // The archive is opened with leaveOpen true, so the caller still owns and must dispose the
        // stream. The first entry ending in .nuspec is used; an archive without one throws from
        // First.
        using (var package = new ZipArchive(stream, ZipArchiveMode.Read, true))
        using (var packageStream = package.Entries.Where(p => p.FullName.EndsWith(".nuspec", StringComparison.OrdinalIgnoreCase)).First().Open())
            return ReadFromNuspecFile(packageStream);
    }
    public static NuGetPackageMetadata ReadFromNuspecFile(Stream nuspecStream)
    {
        ArgumentNullException.ThrowIfNull(nuspecStream);

        using (var rawXmlStream = new MemoryStream())
        {
            // The whole manifest is buffered, so the source stream can be closed once this
            // returns.
            nuspecStream.CopyTo(rawXmlStream);
            return new NuGetPackageMetadata(rawXmlStream.ToArray());
        }
    }
    public Task WriteAsync(Stream stream)
    {
        return stream.WriteAsync(this.rawNuspecBytes, 0, this.rawNuspecBytes.Length);
    }

    private string ReadMetadataString(string name) => (string)this.Metadata?.Element(name);
    private List<string> ReadMetadataList(string name)
    {
        var value = this.ReadMetadataString(name);
        if (string.IsNullOrWhiteSpace(value))
            return [];

        // Authors and owners are split on commas and each entry is trimmed, so "a, b"
        // gives "a" and "b".
        return value.Trim().Split(',', StringSplitOptions.TrimEntries).Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
    }
    private string[] ReadTagList(string name)
    {
        var value = this.ReadMetadataString(name);
        if (string.IsNullOrWhiteSpace(value))
            return [];

        // Despite the comment on Tags, tags are split on spaces only, with empty entries removed
        // and each trimmed.
        return value.Split([' '], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }
    private List<NuGetPackageDependencyGroup> ReadDependencies()
    {
        var e = this.Metadata?.Element("dependencies");
        if (e == null)
            return [];

        var groupElements = e.Elements("group");
        // Top-level dependency elements and those in groups without a target framework are merged
        // into one group with an empty framework, added first and only when non-empty.
        var dependencyElements = e.Elements("dependency")
            .Concat(groupElements.Where(g => string.IsNullOrEmpty((string)g.Attribute("targetFramework"))).Elements("dependency"))
            .ToList();

        static NuGetPackageDependencyV3 ToDependency(XElement dependencyElement) => new(
            (string)dependencyElement.Attribute("id"),
            new NuGetDependencyVersionRange((string)dependencyElement.Attribute("version"))
        );

        var groups = new List<NuGetPackageDependencyGroup>();
        if (dependencyElements.Count > 0)
            groups.Add(new NuGetPackageDependencyGroup(string.Empty, dependencyElements.Select(ToDependency).ToList()));

        foreach (var groupElement in groupElements)
        {
            var targetFramework = (string)groupElement.Attribute("targetFramework");
            // Groups with a framework are added in document order; a framework group with no
            // dependencies still yields an empty group.
            if (!string.IsNullOrEmpty(targetFramework))
                groups.Add(new NuGetPackageDependencyGroup(targetFramework, [.. groupElement.Elements("dependency").Select(ToDependency)]));
        }

        return groups;
    }

    private XDocument ReadXml()
    {
        using (var rawXmlStream = new MemoryStream(this.rawNuspecBytes, false))
        using (var xmlReader = new XmlNoNamespaceReader(rawXmlStream))
            return XDocument.Load(xmlReader);
    }
    private sealed class XmlNoNamespaceReader : XmlTextReader
    {
        public XmlNoNamespaceReader(Stream stream) : base(stream)
        {
            // DTDs are ignored and no resolver is set, so external entities in the manifest are
            // not fetched.
            this.DtdProcessing = DtdProcessing.Ignore;
            this.XmlResolver = null;
        }

        /// <summary>
        /// Every namespace is reported as empty so lookups by bare names like "metadata" match
        /// regardless of the nuspec schema namespace.
        /// </summary>
        public override string NamespaceURI => string.Empty;
    }

    static (NuGetPackageMetadata, byte[]) IPackageManifest<NuGetPackageMetadata>.ReadAndParseMetadataFromPackage(Stream packageStream, PackageInstallContext context)
    {
        var package = ParsedNuGetPackage.Read(packageStream);
        return ((NuGetPackageMetadata)package, package.Nuspec);
    }
    static NuGetPackageMetadata IPackageManifest<NuGetPackageMetadata>.ReadMetadataFromDataRow(Privobex.AlreFen.Data.IPackageVersionTable row) => new(row.Manifest_Bytes);
    bool IPackageManifest.TryGetProperty(string name, [MaybeNullWhen(false)] out object value)
    {
        var element = this.Metadata?.Element(name);
        // Returns the element's concatenated text; true whenever the element exists, even if its
        // text is empty.
        value = element?.Value;
        return element != null;
    }
}
