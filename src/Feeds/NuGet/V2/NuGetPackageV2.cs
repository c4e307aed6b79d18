/*
 * Holds package metadata as a case-insensitive map from property name to a type and value pair,
 * built either from supplied property records or from the .nuspec inside a .nupkg zip. Most public
 * properties read themselves through GetValue, which passes the calling member's name to
 * GetPropertyValueOrDefault. That method goes through the virtual TryGetProperty and converts the
 * value to the requested type, falling back to the type's default. Dependencies and authors are
 * kept as delimited strings and parsed lazily on first access. Id and Version are read once, in
 * the constructor.
 */
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;
namespace Privobex.AlreFen.Feeds.NuGet.V2;

#nullable enable

public class NuGetPackageV2
{
    private readonly Dictionary<string, PropertyValue> properties;
    private readonly Lazy<ReadOnlyCollection<NuGetPackageDependency>> dependencies;
    private readonly Lazy<ReadOnlyCollection<string>> authors;

    public NuGetPackageV2(IEnumerable<NuGetPackagePropertyInfo> properties)
    {
        ArgumentNullException.ThrowIfNull(properties);

        // Keys compare case-insensitively, so "id" and "Id" are the same entry; two records whose
        // names differ only by case make ToDictionary throw ArgumentException.
        this.properties = properties.ToDictionary(p => p.PropertyName, p => new PropertyValue (p.PropertyType, p.PropertyValue), StringComparer.OrdinalIgnoreCase);

        // These reads go through the virtual TryGetProperty, so a derived override already takes
        // part here, before the derived constructor body has run.
        this.Id = this.GetPropertyValueOrDefault<string>("Id");
        this.Version = this.GetPropertyValueOrDefault<PackageVersion<NuGetVersion>>("Version");

        // Expects entries separated by '|', each "id:range:framework". For example,
        // "A:[1.0,):net8.0|B" yields A with a range and framework, plus B with a range built from
        // null and a null framework. Empty entries from "||" are dropped.
        this.dependencies = new Lazy<ReadOnlyCollection<NuGetPackageDependency>>(() =>
            new DependencyCollection(
                 (this.GetPropertyValueOrDefault<string>("Dependencies") ?? "")
                 .Split(['|'], StringSplitOptions.RemoveEmptyEntries)
                 .Select(s => s.Split([':']))
                 .Select(s => new NuGetPackageDependency(s[0], new NuGetDependencyVersionRange(s.Length > 1 ? s[1] : null), s.Length > 2 ? s[2] : null))
                 .ToList().AsReadOnly()
            )
        );

        // Splits on commas, trims, and drops blanks, so "Alice, ,Bob" yields ["Alice", "Bob"].
        this.authors = new Lazy<ReadOnlyCollection<string>>(() => 
            new AuthorCollection(
                (this.GetPropertyValueOrDefault<string>("Authors") ?? "")
                .Split([','], StringSplitOptions.RemoveEmptyEntries)
                .Select(a => a.Trim())
                .Where(a => !string.IsNullOrEmpty(a))
                .ToList().AsReadOnly()
            )
        );
    }
    /// <summary>
    /// The cast to IEnumerable selects the main constructor; without it, this overload would bind
    /// to itself.
    /// </summary>
    public NuGetPackageV2(params NuGetPackagePropertyInfo[] properties) : this((IEnumerable<NuGetPackagePropertyInfo>)properties)
    {
    }

    public string Id { get; private set; }
    public PackageVersion<NuGetVersion> Version { get; private set; }
    /// <summary>
    /// The property name is supplied by CallerMemberName, so each of these getters looks up the
    /// entry whose key matches its own name; renaming a property changes the key it reads.
    /// </summary>
    public string Title => this.GetValue<string>();
    public string Description => this.GetValue<string>();
    public string Summary => this.GetValue<string>();
    public DateTime LastUpdated
    {
        get
        {
            // A stored Listed of false gives the 1900-01-01 UTC sentinel. A missing Listed counts
            // as listed, and a missing LastUpdated also falls back to the sentinel through the
            // null.
            var lastUpdate = this.GetValue<bool?>(nameof(this.Listed)) != false ? this.GetValue<DateTime?>() : null;
            return lastUpdate ?? new DateTime(1900, 01, 01, 0, 0, 0, 0, DateTimeKind.Utc);
        }
    }
    public string Tags => this.GetValue<string>();
    public ReadOnlyCollection<NuGetPackageDependency> Dependencies => this.dependencies.Value;
    public ReadOnlyCollection<string> Authors => this.authors.Value;
    public string IconUrl => this.GetValue<string>();
    public NuGetPackageLicense License => this.GetValue<NuGetPackageLicense>();
    public string LicenseUrl => this.GetValue<string>();
    public string ProjectUrl => this.GetValue<string>();
    public string ReportAbuseUrl => this.GetValue<string>();
    public string GalleryDetailsUrl => this.GetValue<string>();
    public string Language => this.GetValue<string>();
    /// <summary>
    /// Missing or unconvertible counts read as 0 through the default fallback.
    /// </summary>
    public int DownloadCount => this.GetValue<int>();
    public int VersionDownloadCount => this.GetValue<int>();
    public bool RequireLicenseAcceptance => this.GetValue<bool>();
    public string? ReleaseNotes => this.GetValue<string>();
    public DateTime Published
    {
        get
        {
            // Unlike LastUpdated, a listed package with no stored Published value returns
            // default(DateTime), not the 1900 sentinel.
            if (this.GetValue<bool?>(nameof(this.Listed)) == false)
                return new DateTime(1900, 01, 01, 0, 0, 0, 0, DateTimeKind.Utc);

            return this.GetValue<DateTime>();
        }
    }
    public DateTime Created => this.GetValue<DateTime>();
    public string PackageHash => this.GetValue<string>();
    public long PackageSize => this.GetValue<long>();
    public string PackageHashAlgorithm => this.GetValue<string>();
    public string? Copyright => this.GetValue<string>();
    /// <summary>
    /// Absence of the entry means listed; only an explicit false, or a value that converts to
    /// false, unlists.
    /// </summary>
    public bool Listed => this.GetValue<bool?>() ?? true;
    public bool IsAlreFenHosted => this.GetValue<bool>();
    public bool IsLocalPackage => this.GetValue<bool>();
    public bool IsCached => this.GetValue<bool>();
    public string? DownloadUrl => this.GetValue<string>();
    public bool IsPrerelease => this.GetValue<bool>();
    public NuGetRepository Repository => this.GetValue<NuGetRepository>();
    /// <summary>
    /// The base type has no hash to offer; derived types may override this.
    /// </summary>
    internal virtual byte[]? SHA1Hash => null;

    public static NuGetPackageV2 ReadFromNupkgFile(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        // leaveOpen keeps the caller's stream open after the archive is disposed. The first entry
        // ending in ".nuspec", in archive order, is used, and First throws
        // InvalidOperationException when there is none.
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Read, true))
        using (var nuspecStream = archive.Entries.Where(p => p.FullName.EndsWith(".nuspec", StringComparison.OrdinalIgnoreCase)).First().Open())
        {
            return ReadFromNuspecFile(nuspecStream);
        }
    }
    public static NuGetPackageV2 ReadFromNuspecFile(Stream nuspecStream)
    {
        ArgumentNullException.ThrowIfNull(nuspecStream);

        // The reader reports an empty namespace for every node, so the unqualified names below
        // match whatever namespace the nuspec declares.
        using var reader = new XmlNoNamespaceReader(nuspecStream);
        // A document without a package/metadata element throws NullReferenceException here.
        var xeMetadata = XDocument.Load(reader).Element("package")!.Element("metadata")!;
        var license = NuGetPackageLicense.Parse(xeMetadata.Element("license"));

        // Missing text elements become empty strings, and dependencies are flattened into the '|'
        // form the constructor's lazy parser reads back. Entries such as Listed or Published are
        // not set, so their getters use their fallbacks; for example, Listed reads as true.
        return new NuGetPackageV2(

            new NuGetPackagePropertyInfo("Id", (string?)xeMetadata.Element("id")),
            new NuGetPackagePropertyInfo("Version", PackageVersion<NuGetVersion>.Parse((string?)xeMetadata.Element("version"))),

            new NuGetPackagePropertyInfo("Title", (string?)xeMetadata.Element("title") ?? string.Empty),
            new NuGetPackagePropertyInfo("Authors", (string?)xeMetadata.Element("authors") ?? string.Empty),
            new NuGetPackagePropertyInfo("RequireLicenseAcceptance", (bool?)xeMetadata.Element("requireLicenseAcceptance") ?? false),
            new NuGetPackagePropertyInfo("Description", (string?)xeMetadata.Element("description") ?? string.Empty),
            new NuGetPackagePropertyInfo("ReleaseNotes", (string?)xeMetadata.Element("releaseNotes") ?? string.Empty),
            new NuGetPackagePropertyInfo("Summary", (string?)xeMetadata.Element("summary") ?? string.Empty),
            new NuGetPackagePropertyInfo("ProjectUrl", (string?)xeMetadata.Element("projectUrl") ?? string.Empty),
            new NuGetPackagePropertyInfo("Icon", (string?)xeMetadata.Element("icon") ?? string.Empty),
            new NuGetPackagePropertyInfo("IconUrl", (string?)xeMetadata.Element("iconUrl") ?? string.Empty),
            new NuGetPackagePropertyInfo("License", license),
            new NuGetPackagePropertyInfo("LicenseExpression", license.Type == "expression" ? license.Value : string.Empty),
            new NuGetPackagePropertyInfo("LicenseUrl", (string?)xeMetadata.Element("licenseUrl") ?? string.Empty),
            new NuGetPackagePropertyInfo("Copyright", (string?)xeMetadata.Element("copyright") ?? string.Empty),
            new NuGetPackagePropertyInfo("Tags", (string?)xeMetadata.Element("tags") ?? string.Empty),
            new NuGetPackagePropertyInfo("Dependencies", string.Join("|", ParseNuspecDependencies(xeMetadata.Element("dependencies")))),
            new NuGetPackagePropertyInfo("Repository", NuGetRepository.Parse(xeMetadata.Element("repository")) ?? new NuGetRepository())
        );
    }

    public override string ToString() => $"Id='{this.Id}',Version='{this.Version}'";

    public virtual IEnumerable<NuGetPackagePropertyInfo> GetAllProperties()
    {
        // Yields only the stored entries, each with its stored type.
        return this.properties.Select(p => new NuGetPackagePropertyInfo(p.Key, p.Value.Type, p.Value.Value));
    }
    public virtual NuGetPackagePropertyInfo? TryGetProperty(string propertyName)
    {
        if (this.properties.TryGetValue(propertyName, out var property))
            return new NuGetPackagePropertyInfo(propertyName, property.Type, property.Value);

        return null;
    }

    public TValue? GetPropertyValueOrDefault<TValue>(string propertyName)
    {
        var property = this.TryGetProperty(propertyName);
        if (property != null)
        {
            // A stored value whose type fits is cast directly. Otherwise Convert.ChangeType is
            // tried; for example, a stored string "42" read as int gives 42, while "abc" throws
            // and yields 0.
            if (typeof(TValue).IsAssignableFrom(property.Value.PropertyType))
                return (TValue)property.Value.PropertyValue!;

            try
            {
                return (TValue)Convert.ChangeType(property.Value.PropertyValue, typeof(TValue));
            }
            catch
            {
                return default!;
            }
        }

        // Missing names give default, which is null for reference types and 0 or false for value
        // types.
        return default;
    }

    private TValue? GetValue<TValue>([CallerMemberName] string? propertyName = null) => this.GetPropertyValueOrDefault<TValue>(propertyName!);

    /// <summary>
    /// Produces one string per dependency through ToString("N"). Without group elements, every
    /// nested dependency is emitted with no framework. With groups, each dependency carries its
    /// group's targetFramework, and a group with no dependencies still emits one entry with null id
    /// and range, so the framework is recorded.
    /// </summary>
    private static IEnumerable<string> ParseNuspecDependencies(XElement? dependenciesElement)
    {
        if (dependenciesElement == null)
            return [];

        if (!dependenciesElement.Elements("group").Any())
        {
            // This query is evaluated lazily and is consumed by string.Join in ReadFromNuspecFile
            // while the loaded document is still in memory.
            return dependenciesElement
                .Descendants("dependency")
                .Select(
                    e => new NuGetPackageDependency(
                        (string?)e.Attribute("id"),
                        new NuGetDependencyVersionRange((string?)e.Attribute("version"))
                    ).ToString("N")
                );
        }
        else
        {
            var deps = new List<string>();

            foreach (var group in dependenciesElement.Elements("group"))
            {
                if (group.Descendants("dependency").Any())
                {
                    deps.AddRange(
                        group.Descendants("dependency")
                            .Select(
                                e => new NuGetPackageDependency(
                                    (string?)e.Attribute("id"),
                                    new NuGetDependencyVersionRange((string?)e.Attribute("version")),
                                    (string?)group.Attribute("targetFramework")
                                ).ToString("N")
                            )
                    );
                }
                else
                {
                    deps.Add(
                        new NuGetPackageDependency(
                            null,
                            null,
                            (string?)group.Attribute("targetFramework")
                        ).ToString("N")
                    );
                }
            }

            return deps;
        }
    }

    private readonly record struct PropertyValue(Type Type, object? Value);

    private sealed class XmlNoNamespaceReader : XmlTextReader
    {
        public XmlNoNamespaceReader(Stream stream) : base(stream)
        {
            // DTDs are ignored and no resolver is set, so no external resources are fetched while
            // parsing.
            this.DtdProcessing = DtdProcessing.Ignore;
            this.XmlResolver = null;
        }
        public override string NamespaceURI => string.Empty;
        /// <summary>
        /// Disposing the reader does nothing, so it never closes the stream; the caller's own using
        /// disposes that.
        /// </summary>
        protected override void Dispose(bool disposing) { }
    }
    private sealed class DependencyCollection : ReadOnlyCollection<NuGetPackageDependency>
    {
        public DependencyCollection(ReadOnlyCollection<NuGetPackageDependency> rubbish) : base(rubbish) { }
        /// <summary>
        /// Rebuilds the '|' form that the constructor parses.
        /// </summary>
        public override string ToString() => string.Join('|', this.Select(d => d.ToString("N")));
    }
    private sealed class AuthorCollection : ReadOnlyCollection<string>
    {
        public AuthorCollection(ReadOnlyCollection<string> rubbish) : base(rubbish) { }
        /// <summary>
        /// Joins with a bare comma, so authors parsed from "Alice, Bob" print as "Alice,Bob".
        /// </summary>
        public override string ToString() => string.Join(',', this);
    }
}
#nullable disable
