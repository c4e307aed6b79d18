/*
 * Parses a Visual Studio extension manifest into identity and listing fields and exposes them to
 * package metadata, webhook and package-identifier consumers. The private constructor accepts
 * either a PackageManifest root, read from its Metadata and Identity elements, or a Vsix root,
 * read from its Identifier element; any other root is rejected. Instances come only from the
 * static loaders. ReadFromPackage pulls extension.vsixmanifest out of a zip archive. Load(Stream)
 * parses the XML and turns every failure into InvalidPackageException. Load(row) parses stored
 * manifest bytes and adds the allow override. The parsed XDocument is kept so ToByteArray can
 * write it back out.
 */
using System.Collections.ObjectModel;
using System.Dynamic;
using System.IO.Compression;
using System.Xml.Linq;

namespace Privobex.AlreFen.Feeds.Vsix
{
    public sealed class VisualStudioPackageManifest : IStandardPackageMetadata, IWebhookPackageInfo, Privobex.Feeds.IPackageIdentifier
    {
        private readonly XDocument raw;

        private VisualStudioPackageManifest(XDocument xdoc)
        {
            var xroot = xdoc.Root!;
            // Element lookups use the root's own namespace, so child elements resolve under
            // whatever namespace the document declares.
            var xmlns = xroot.Name.Namespace;

            if (xroot.Name.LocalName == "PackageManifest")
            {
                var metadata = xroot.Element(xmlns + "Metadata");
                if (metadata == null) throw new FormatException("Expected Metadata element in PackageManifest element.");
                var identity = metadata.Element(xmlns + "Identity");
                if (identity == null) throw new FormatException("Expected Identity element in Metadata element.");

                this.Id = (string?)identity.Attribute("Id")!;
                if (string.IsNullOrEmpty(this.Id)) throw new FormatException("Missing Id attribute on Identity element.");
                var versionAttr = (string?)identity.Attribute("Version");
                if (string.IsNullOrEmpty(versionAttr)) throw new FormatException("Missing Version attribute on Identity element.");
                // Version.TryParse needs two to four numeric parts, so 1.2.3 parses but a bare 1
                // or 1.2-beta is rejected.
                if (!Version.TryParse(versionAttr, out var version)) throw new FormatException("Invalid format for Version attribute.");
                this.Version = version;

                this.Publisher = (string?)identity.Attribute("Publisher");

                this.DisplayName = (string?)metadata.Element(xmlns + "DisplayName");
                this.Description = (string?)metadata.Element(xmlns + "Description");
                this.GettingStartedUrl = (string?)metadata.Element(xmlns + "GettingStartedGuide");
                this.ReleaseNotesUrl = (string?)metadata.Element(xmlns + "ReleaseNotes");
                this.MoreInfoUrl = (string?)metadata.Element(xmlns + "MoreInfo");
                this.License = (string?)metadata.Element(xmlns + "License");
                this.Icon = (string?)metadata.Element(xmlns + "Icon");
                this.PreviewImage = (string?)metadata.Element(xmlns + "PreviewImage");
                // Tags is a comma-separated list whose entries are trimmed, with empty entries
                // dropped, so "a, ,b " becomes a and b. A missing Tags element gives an empty
                // list.
                this.Tags = ((string?)(metadata.Element(xmlns + "Tags")) ?? string.Empty)
                         .Split(',')
                         .Select(t => new { f = t, t = t.Trim() })
                         .Where(a => !string.IsNullOrEmpty(a.t))
                         .Select(a => a.t)
                         .ToList()
                         .AsReadOnly();
            }
            else if (xroot.Name.LocalName == "Vsix")
            {
                // In this layout the identity fields, including Version, are child elements of
                // Identifier rather than attributes. There are no Tags, GettingStartedGuide or
                // ReleaseNotes, which stay empty or null.
                var identifier = xroot.Element(xmlns + "Identifier");
                if (identifier == null) throw new FormatException("Expected Identifier element in Vsix element.");

                this.Id = (string?)identifier.Attribute("Id")!;
                if (string.IsNullOrEmpty(this.Id)) throw new FormatException("Missing Id attribute on Identifier element.");
                var versionString = (string?)identifier.Element(xmlns + "Version");
                if (string.IsNullOrEmpty(versionString)) throw new FormatException("Missing Version element in Identifier element.");
                if (!Version.TryParse(versionString, out var version)) throw new FormatException("Invalid format for Version attribute.");
                this.Version = version;

                this.DisplayName = (string?)identifier.Element(xmlns + "Name");
                this.Publisher = (string?)identifier.Element(xmlns + "Author");
                this.Description = (string?)identifier.Element(xmlns + "Description");
                this.Icon = (string?)identifier.Element(xmlns + "Icon");
                this.PreviewImage = (string?)identifier.Element(xmlns + "PreviewImage");
                this.License = (string?)identifier.Element(xmlns + "License");
                this.MoreInfoUrl = (string?)identifier.Element(xmlns + "MoreInfoUrl");
                this.Tags = new ReadOnlyCollection<string>(Array.Empty<string>());
            }
            else
            {
                throw new FormatException("Root element " + xroot.Name.LocalName + " was not expected.");
            }

            // The document is kept unchanged for ToByteArray, and the parsed properties are never
            // written back into it.
            this.raw = xdoc;
        }

        public string Id { get; }
        public Version Version { get; }
        public string? Publisher { get; }
        public string? DisplayName { get; }
        public string? Description { get; }
        public string? GettingStartedUrl { get; }
        public string? ReleaseNotesUrl { get; }
        public string? MoreInfoUrl { get; }
        public string? License { get; }
        public string? Icon { get; }
        public string? PreviewImage { get; }
        public ReadOnlyCollection<string> Tags { get; }
        /// <summary>
        /// This is not part of the manifest XML; only Load(row) sets it, from the stored
        /// Allow_Indicator.
        /// </summary>
        public bool? AllowDownloadOverride
        {
            get; private set;
        }

        /// <summary>
        /// The package URL identity uses type vsix, the manifest Id as the name and
        /// Version.ToString() as the version.
        /// </summary>
        public PackageVersionId PUrl => new PackageVersionId(new PackageNameId("vsix", this.Id), this.Version.ToString());

        string IWebhookPackageInfo.Id => this.Id;

        /// <summary>
        /// A VSIX has no group, and these manifests are reported as locally stored rather than as
        /// coming from a connector.
        /// </summary>
        string Privobex.Feeds.IPackageIdentifier.Group => string.Empty;
        string Privobex.Feeds.IPackageIdentifier.Name => this.Id;
        object Privobex.Feeds.IPackageIdentifier.Version => this.Version;
        bool Privobex.Feeds.IPackageIdentifier.FromConnector => false;
        bool Privobex.Feeds.IPackageIdentifier.LocallyStored => true;

        IEnumerable<DeclaredPackageLicense> IStandardPackageMetadata.Licenses => Enumerable.Empty<DeclaredPackageLicense>();

        public static VisualStudioPackageManifest Load(Stream stream)
        {
            ArgumentNullException.ThrowIfNull(stream);
            try
            {
                var xdoc = XDocument.Load(stream);
                return new VisualStudioPackageManifest(xdoc);
            }
            catch (Exception ex)
            {
                throw new InvalidPackageException(ex.Message, ex);
            }
        }
        public static VisualStudioPackageManifest Load(Data.Tables.FeedPackageVersions_Extended row)
        {
            ArgumentNullException.ThrowIfNull(row);
            using var stream = new MemoryStream(row.Manifest_Bytes, false);
            var manifest = Load(stream);
            // The override is applied after parsing because it comes from the row, not from the
            // manifest.
            manifest.AllowDownloadOverride = (bool?)row.Allow_Indicator;
            return manifest;
        }
        public static VisualStudioPackageManifest ReadFromPackage(Stream packageStream)
        {
            ArgumentNullException.ThrowIfNull(packageStream);

            // leaveOpen is true, so disposing the archive leaves packageStream open for the
            // caller.
            using var zipArchive = new ZipArchive(packageStream, ZipArchiveMode.Read, true);

            // The manifest must sit at the archive root; a package without it is rejected as
            // invalid.
            var manifestEntry = zipArchive.GetEntry("extension.vsixmanifest");
            if (manifestEntry == null)
                throw new InvalidPackageException("Package does not contain extension.vsixmanifest file.");

            using var manifestStream = manifestEntry.Open();

            return Load(manifestStream);
        }

        public byte[] ToByteArray()
        {
            using (var ms = new MemoryStream())
            {
                // The document is saved without indentation, so the bytes are a compact form of
                // the parsed document.
                this.raw.Save(ms, SaveOptions.DisableFormatting);
                return ms.ToArray();
            }
        }

        Task<object> IWebhookPackageInfo.GetPropertyAsync(string name, CancellationToken cancellationToken)
        {
            // Tags is matched case-insensitively and returned as a single string joined with comma
            // and space, for example "a, b".
            if (string.Equals(name, nameof(this.Tags), StringComparison.OrdinalIgnoreCase))
                return Task.FromResult<object>(string.Join(", ", this.Tags));

            // Other names go through reflection on public properties using the default
            // case-sensitive match. An unknown name or a null value yields a null result, and any
            // other value is returned as its ToString text.
            var prop = typeof(VisualStudioPackageManifest).GetProperty(name);
            return Task.FromResult<object>(prop?.GetValue(this)?.ToString()!);
        }
    }
}
