using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Privobex.Feeds;
using Privobex.IO;
using Privobex.Web;

namespace Privobex.AlreFen.Feeds.NuGet
{
    /// <summary>
    /// Represents a NuGet package and its metadata.
    /// </summary>
    public class NuGetPackage : IExtendedPackageIdentifier, IPackage
    {
        private Dictionary<string, PropertyValue> properties;
        private Lazy<ReadOnlyCollection<NuGetPackageDependency>> dependencies;
        private Lazy<ReadOnlyCollection<string>> authors;

        /// <summary>
        /// Initializes a new instance of the <see cref="NuGetPackage"/> class.
        /// </summary>
        /// <param name="properties">The properties of the package.</param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="properties"/> is null.
        /// </exception>
        public NuGetPackage(IEnumerable<NuGetPackagePropertyInfo> properties)
        {
            if (properties == null)
                throw new ArgumentNullException("properties");

            // Property names are matched case-insensitively; two entries whose names differ only
            // by case make ToDictionary throw ArgumentException.
            this.properties = properties.ToDictionary(
                p => p.PropertyName,
                p => new PropertyValue { Type = p.PropertyType, Value = p.PropertyValue },
                StringComparer.OrdinalIgnoreCase
            );

            // Id and Version are read once here, so they stay fixed for the lifetime of the
            // instance.
            this.Id = this.GetPropertyValueOrDefault<string>("Id");
            this.Version = this.GetPropertyValueOrDefault<NuGetVersion>("Version");

            // The stored Dependencies string is "id:range:framework" entries joined by '|'. For
            // example, "A:[1.0]:net45|B" gives A with range [1.0] for net45, and B with a null
            // range and no framework.
            this.dependencies = new Lazy<ReadOnlyCollection<NuGetPackageDependency>>(
                () => new DependencyCollection(
                    (this.GetPropertyValueOrDefault<string>("Dependencies") ?? "")
                    .Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Split(':'))
                    .Select(s => new NuGetPackageDependency(s[0], new NuGetDependencyVersionRange(s.Length > 1 ? s[1] : null), s.Length > 2 ? s[2] : null))
                    .ToList()
                    .AsReadOnly()
                )
            );
            // Authors are split on commas and trimmed, and blank entries are dropped. For example,
            // " a, ,b" gives ["a", "b"].
            this.authors = new Lazy<ReadOnlyCollection<string>>(
                () => new AuthorCollection(
                    (this.GetPropertyValueOrDefault<string>("Authors") ?? "")
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(a => a.Trim())
                    .Where(a => !string.IsNullOrEmpty(a))
                    .ToList()
                    .AsReadOnly()
                )
            );
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="NuGetPackage"/> class.
        /// </summary>
        /// <param name="properties">The properties of the package.</param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="properties"/> is null.
        /// </exception>
        public NuGetPackage(params NuGetPackagePropertyInfo[] properties)
            : this((IEnumerable<NuGetPackagePropertyInfo>)properties)
        {
        }

        /// <summary>
        /// Gets the ID of this package.
        /// </summary>
        public string Id { get; private set; }
        /// <summary>
        /// Gets the version of this package.
        /// </summary>
        public NuGetVersion Version { get; private set; }
        /// <summary>
        /// Gets the title of this package.
        /// </summary>
        public string Title => this.GetValue<string>();
        /// <summary>
        /// Gets the description of this package.
        /// </summary>
        public string Description => this.GetValue<string>();
        /// <summary>
        /// Gets the summary of this package.
        /// </summary>
        public string Summary => this.GetValue<string>();
        /// <summary>
        /// Gets the modification date of this package.
        /// </summary>
        public DateTime LastUpdated =>
            (this.GetValue<bool?>(nameof(this.Listed)) ?? true)
            ? this.GetValue<DateTime?>() ?? new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)
            : new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Gets a list of tags.
        /// </summary>
        public string Tags => this.GetValue<string>();
        /// <summary>
        /// Gets the dependencies of this package.
        /// </summary>
        public ReadOnlyCollection<NuGetPackageDependency> Dependencies => this.dependencies.Value;
        /// <summary>
        /// Gets the authors of this package.
        /// </summary>
        public ReadOnlyCollection<string> Authors => this.authors.Value;
        /// <summary>
        /// Gets the icon url.
        /// </summary>
        /// <param name="feedName">Name of the feed.</param>
        /// <returns>Icon URL</returns>
        public string GetIconUrl(string feedName)
        {
            // A packaged icon file takes precedence over IconUrl; the link is built to serve the
            // file from inside the package.
            var icon = this.GetPropertyValueOrDefault<string>("Icon");
            if (string.IsNullOrEmpty(icon))
            {
                return this.GetPropertyValueOrDefault<string>("IconUrl");
            }
            else
            {
                // The configured base URL wins, otherwise the current request's scheme and
                // authority are used. With neither, the link is relative, and the trailing '/' is
                // trimmed to avoid "//".
                var url = (AH.CoalesceString(AlreFenConfig.Web.BaseUrl, HttpContextThatWorksOnLinux.Current?.Request.Url.GetLeftPart(UriPartial.Authority)) ?? string.Empty).TrimEnd('/');

                return url + "/package-files/download?" + string.Join("&",
                    "packageId=" + Uri.EscapeDataString(this.Id),
                    "version=" + Uri.EscapeDataString(this.Version.OriginalUniquePart),
                    "feedName=" + Uri.EscapeDataString(feedName),
                    "path=" + Uri.EscapeDataString(icon)
                );
            }
        }

        [Obsolete("Use GetIconUrl")]
        public string IconUrl => this.GetValue<string>();
        /// <summary>
        /// Gets the license of the package.
        /// </summary>
        public NuGetPackageLicense License => this.GetValue<NuGetPackageLicense>();
        /// <summary>
        /// Gets the URL to the license.
        /// </summary>
        public string LicenseUrl => this.GetValue<string>();
        public string ProjectUrl => this.GetValue<string>();
        /// <summary>
        /// Gets the report abuse URL value.
        /// </summary>
        public string ReportAbuseUrl => this.GetValue<string>();
        public string GalleryDetailsUrl => this.GetValue<string>();
        /// <summary>
        /// Gets the language.
        /// </summary>
        public string Language => this.GetValue<string>();
        /// <summary>
        /// Gets the number of total downloads of this package.
        /// </summary>
        public int DownloadCount => this.GetValue<int>();
        /// <summary>
        /// Gets the number of downloads for this version of this package.
        /// </summary>
        public int VersionDownloadCount => this.GetValue<int>();
        /// <summary>
        /// Gets a value indicating whether a license must be accepted.
        /// </summary>
        public bool RequireLicenseAcceptance => this.GetValue<bool>();
        /// <summary>
        /// Gets release notes.
        /// </summary>
        public string ReleaseNotes => this.GetValue<string>();
        /// <summary>
        /// Gets the publish date.
        /// </summary>
        public DateTime Published
        {
            // Unlisted packages report 1900-01-01 UTC. Listed relies on that value when it has no
            // stored value of its own.
            get
            {
                var listed = this.GetValue<bool?>(nameof(this.Listed)) ?? true;
                if (!listed)
                {
                    return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                }

                return this.GetValue<DateTime>();
            }
        }
        /// <summary>
        /// Gets the creation date.
        /// </summary>
        public DateTime Created => this.GetValue<DateTime>();
        /// <summary>
        /// Gets the hash of the actual package file (Base64 string)
        /// </summary>
        public string PackageHash => this.GetValue<string>();
        /// <summary>
        /// Gets the size of the package.
        /// </summary>
        public long PackageSize => this.GetValue<long>();
        /// <summary>
        /// Gets the hash algorithm used to compute the PackageHash property.
        /// </summary>
        public string PackageHashAlgorithm => this.GetValue<string>();
        /// <summary>
        /// Gets the copyright.
        /// </summary>
        public string Copyright => this.GetValue<string>();
        /// <summary>
        /// Gets a value indicating whether this package is listed in the default query.
        /// </summary>
        public bool Listed
        {
            get
            {
                // With no stored Listed value, a package counts as listed only if its publish year
                // is after 1900. Published does not recurse here, because it reads the stored
                // value rather than this property.
                var listed = this.GetValue<bool?>();
                if (!listed.HasValue)
                    return this.Published.ToUniversalTime().Year > 1900;

                return listed.GetValueOrDefault();
            }
        }
        public bool IsAlreFenHosted => this.GetValue<bool>();
        public bool IsLocalPackage => this.GetValue<bool>();
        public bool IsCached => this.GetValue<bool>();
        public string DownloadUrl => this.GetValue<string>();
        /// <summary>
        /// Gets a value indicating whether this instance is a pre-release package.
        /// </summary>
        public bool IsPrerelease => this.GetValue<bool>();
        /// <summary>
        /// Gets the repository information.
        /// </summary>
        public NuGetRepository Repository => this.GetValue<NuGetRepository>();

        /// <summary>
        /// A cached package both came from a connector and is stored locally, so the two flags can
        /// both be true.
        /// </summary>
        bool IPackageIdentifier.FromConnector => !this.IsLocalPackage || this.IsCached;
        bool IPackageIdentifier.LocallyStored => this.IsLocalPackage || this.IsCached;
        DateTimeOffset? IExtendedPackageIdentifier.Modified => this.LastUpdated;

        /// <summary>
        /// Reads package metadata from a ZIP archive (.nupkg file)
        /// </summary>
        /// <param name="fileName">Path to the file.</param>
        /// <param name="legacyVersion">Uses the Version() method instead of NuGetVersion() when parsing the version if true.</param>
        /// <returns>AlreFen package populated with package metadata.</returns>
        public static NuGetPackage ReadFromNupkgFile(string fileName, bool legacyVersion)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException(nameof(fileName));

            // The stream is disposed here after reading, because the stream overload leaves its
            // stream open.
            using (var stream = File.OpenRead(fileName))
				return ReadFromNupkgFile(stream, legacyVersion);
        }
        /// <summary>
        /// Reads package metadata from a ZIP archive (.nupkg file)
        /// </summary>
        /// <param name="stream">Stream containing the package data.</param>
        /// <param name="legacyVersion">Uses the Version() method instead of NuGetVersion() when parsing the version if true.</param>
        /// <returns>NuGet package populated with package metadata.</returns>
        public static NuGetPackage ReadFromNupkgFile(Stream stream, bool legacyVersion)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            // leaveOpen is true, so the caller's stream survives the archive's disposal.
            using (var zipFile = new ZipArchive(stream, ZipArchiveMode.Read, true))
            {
                // The first entry ending in ".nuspec" is used. With none, First throws
                // InvalidOperationException.
                using (var nuspecStream = zipFile.Entries.Where(p => p.FullName.EndsWith(".nuspec", StringComparison.OrdinalIgnoreCase)).First().Open())
                    return ReadFromNuspecFile(nuspecStream, legacyVersion);
            }
        }
        /// <summary>
        /// Reads package metadata from a Stream containing an NUSPEC file.
        /// </summary>
        /// <param name="nuspecStream">Input stream.</param>
        /// <param name="legacyVersion">Uses the Version() method instead of NuGetVersion() when parsing the version if true.</param>
        /// <returns>NuGet package populated with package metadata.</returns>
        public static NuGetPackage ReadFromNuspecFile(Stream nuspecStream, bool legacyVersion)
        {
            if (nuspecStream == null)
                throw new ArgumentNullException(nameof(nuspecStream));

            // Namespaces are stripped, so Element("package") matches whatever nuspec schema
            // namespace is present. The XmlResolver is nulled so external resources are not
            // resolved.
            using (var reader = new XmlNoNamespaceReader(nuspecStream))
            {
                // A missing package or metadata element makes this throw NullReferenceException.
                var metadata = XDocument.Load(reader).Element("package").Element("metadata");
                var license = NuGetPackageLicense.Parse(metadata.Element("license"));

                // Every value passed must be non-null, because this constructor throws on null.
                // That is why optional strings are coalesced to empty here.
                return new NuGetPackage(
                    new NuGetPackagePropertyInfo("Id", (string)metadata.Element("id")),
                    new NuGetPackagePropertyInfo("Version", NuGetVersion.Parse((string)metadata.Element("version"), legacyVersion)),
                    new NuGetPackagePropertyInfo("Title", (string)metadata.Element("title") ?? string.Empty),
                    new NuGetPackagePropertyInfo("Authors", (string)metadata.Element("authors") ?? string.Empty),
                    new NuGetPackagePropertyInfo("RequireLicenseAcceptance", (bool?)metadata.Element("requireLicenseAcceptance") ?? false),
                    new NuGetPackagePropertyInfo("Description", (string)metadata.Element("description") ?? string.Empty),
                    new NuGetPackagePropertyInfo("ReleaseNotes", (string)metadata.Element("releaseNotes") ?? string.Empty),
                    new NuGetPackagePropertyInfo("Summary", (string)metadata.Element("summary") ?? string.Empty),
                    new NuGetPackagePropertyInfo("ProjectUrl", (string)metadata.Element("projectUrl") ?? string.Empty),
                    new NuGetPackagePropertyInfo("Icon", (string)metadata.Element("icon") ?? string.Empty),
                    new NuGetPackagePropertyInfo("IconUrl", (string)metadata.Element("iconUrl") ?? string.Empty),
                    new NuGetPackagePropertyInfo("License", license),
                    new NuGetPackagePropertyInfo("LicenseExpression", license.Type == "expression" ? license.Value : ""),
                    new NuGetPackagePropertyInfo("LicenseUrl", (string)metadata.Element("licenseUrl") ?? string.Empty),
                    new NuGetPackagePropertyInfo("Copyright", (string)metadata.Element("copyright") ?? string.Empty),
                    new NuGetPackagePropertyInfo("Tags", (string)metadata.Element("tags") ?? string.Empty),
                    new NuGetPackagePropertyInfo("Dependencies", string.Join("|", ParseNuspecDependencies(metadata.Element("dependencies")))),
                    new NuGetPackagePropertyInfo("Repository", NuGetRepository.Parse(metadata.Element("repository")))
                );
            }
        }

        public override string ToString() => $"Id='{this.Id}',Version='{this.Version}'";
        /// <summary>
        /// Gets all OData property values associated with the package.
        /// </summary>
        /// <returns>OData property values associated with the package.</returns>
        public virtual IEnumerable<NuGetPackagePropertyInfo> GetAllProperties()
        {
            // Each call projects fresh info structs from the dictionary.
            return this.properties.Select(p => new NuGetPackagePropertyInfo(p.Key, p.Value.Type, p.Value.Value));
        }
        /// <summary>
        /// Tries to get the value of an OData property in the package.
        /// </summary>
        /// <param name="propertyName">OData property name.</param>
        /// <returns>Property info if found; otherwise null.</returns>
        public virtual NuGetPackagePropertyInfo? TryGetProperty(string propertyName)
        {
            PropertyValue property;
            if (this.properties.TryGetValue(propertyName, out property))
            {
                return new NuGetPackagePropertyInfo(propertyName, property.Type, property.Value);
            }

            return null;
        }
        /// <summary>
        /// Gets the value of an OData property in the package.
        /// </summary>
        /// <typeparam name="TValue">Type of the value.</typeparam>
        /// <param name="propertyName">OData property name.</param>
        /// <returns>Value of the property.</returns>
        public TValue GetPropertyValueOrDefault<TValue>(string propertyName)
        {
            var property = this.TryGetProperty(propertyName);
            if (property != null)
            {
                // Values stored as the requested type or a subtype are cast directly. Anything
                // else goes through Convert.ChangeType, and a failed conversion yields
                // default(TValue) rather than throwing.
                if (typeof(TValue).IsAssignableFrom(property.Value.PropertyType))
                    return (TValue)property.Value.PropertyValue;

                try
                {
                    return (TValue)Convert.ChangeType(property.Value.PropertyValue, typeof(TValue));
                }
                catch
                {
                    return default(TValue);
                }
            }
            else
            {
                return default(TValue);
            }
        }

        public string GetResolvedLicenseUrl()
        {
            if (this.License?.Type == "file" && this.License.Value != null)
                return "package://" + this.Id + "/" + this.Version.OriginalString + "/" + this.License.Value;
            else if (this.License?.Type == "expression" && this.License.Value != null)
                return "spdx.org/licenses/" + this.License.Value + ".html";
            else
                return AH.CoalesceString(this.License?.Value, this.LicenseUrl);
        }

        /// <summary>
        /// CallerMemberName makes each property look up the entry named after itself, so renaming a
        /// property also changes its key.
        /// </summary>
        private TValue GetValue<TValue>( [System.Runtime.CompilerServices.CallerMemberName] string propertyName =  null)
        {
            return this.GetPropertyValueOrDefault<TValue>(propertyName);
        }
        private static IEnumerable<string> ParseNuspecDependencies(XElement dependenciesElement)
        {
            if (dependenciesElement == null)
            {
                return Enumerable.Empty<string>();
            }

            // A nuspec without groups yields dependencies with no target framework.
            if (!dependenciesElement.Elements("group").Any())
            {
                return dependenciesElement.Descendants("dependency").Select(e => new NuGetPackageDependency(
                    (string)e.Attribute("id"),
                    new NuGetDependencyVersionRange((string)e.Attribute("version"))
                ).ToString("N"));
            }
            else
            {
                var list = new List<string>();
                foreach (var group in dependenciesElement.Elements("group"))
                {
                    if (group.Descendants("dependency").Any())
                    {
                        list.AddRange(
                            group.Descendants("dependency").Select(e => new NuGetPackageDependency(
                                (string)e.Attribute("id"),
                                new NuGetDependencyVersionRange((string)e.Attribute("version")),
                                (string)group.Attribute("targetFramework")
                            ).ToString("N"))
                        );
                    }
                    else
                    {
                        // An empty group still records its framework, so "supports this framework
                        // with no dependencies" survives the round trip through the '|' string.
                        list.Add(new NuGetPackageDependency(null, null, (string)group.Attribute("targetFramework")).ToString("N"));
                    }
                }

                return list;
            }
        }

        byte[] IExtendedPackageIdentifier.GetPackageHash(PackageHashAlgorithm algorithm)
        {
            switch (algorithm)
            {
                case Privobex.AlreFen.Feeds.PackageHashAlgorithm.SHA1:
                    return this.SHA1Hash;
                case Privobex.AlreFen.Feeds.PackageHashAlgorithm.SHA256:
                    // The stored hash is returned only when the recorded algorithm matches;
                    // otherwise null signals that it is unavailable.
                    if (!string.Equals(this.PackageHashAlgorithm, "SHA256", StringComparison.OrdinalIgnoreCase))
                        return null;
                    return Convert.FromBase64String(this.PackageHash);
                case Privobex.AlreFen.Feeds.PackageHashAlgorithm.SHA512:
                    if (!string.Equals(this.PackageHashAlgorithm, "SHA512", StringComparison.OrdinalIgnoreCase))
                        return null;

                    return Convert.FromBase64String(this.PackageHash);
                default:
                    return null;
            }
        }

        string IPackageIdentifier.Group => null;
        string IPackageIdentifier.Name => this.Id;
        object IPackageIdentifier.Version => this.Version;
        string IPackage.Id => this.Id;
        string IPackage.Group => string.Empty;
        string IPackage.Name => this.Id;
        object IPackage.Version => this.Version;
        object IPackage.GetProperty(string name) => this.TryGetProperty(name)?.PropertyValue;
        internal virtual byte[] SHA1Hash => null;

        private sealed class XmlNoNamespaceReader : XmlTextReader
        {
            public XmlNoNamespaceReader(Stream stream) : base(stream)
            {
                this.XmlResolver = null;
            }
            public override string NamespaceURI => string.Empty;
        }
        private sealed class DependencyCollection : ReadOnlyCollection<NuGetPackageDependency>
        {
            /// <summary>
            /// ToString reproduces the '|' format that the constructor parses.
            /// </summary>
            public DependencyCollection(ReadOnlyCollection<NuGetPackageDependency> rubbish) : base(rubbish)
            {
            }
            public override string ToString() => string.Join("|", this.Select(d => d.ToString("N")));
        }
        private sealed class AuthorCollection : ReadOnlyCollection<string>
        {
            public AuthorCollection(ReadOnlyCollection<string> rubbish) : base(rubbish)
            {
            }
            /// <summary>
            /// Authors are rejoined without the spaces that were trimmed away.
            /// </summary>
            public override string ToString() => string.Join(",", this);
        }
        private struct PropertyValue
        {
            public Type Type;
            public object Value;
        }
    }
}
