using System.Collections.ObjectModel;
using Privobex.Feeds;
using Privobex.AlreFen.Extensions.PackageMirroring;
using Privobex.Serialization;
using Privobex.UPack;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.Feeds.Universal;

/// <summary>
/// Contains information about a Universal Package version.
/// </summary>
public sealed class UniversalPackageVersionInfo : IStandardPackageMetadata, IWebhookPackageInfo, IPackageIdentifier
{
    /// <summary>
    /// These keys have dedicated properties. GetCustomMetadata reports every other key, so a new
    /// first-class field must be added here or it will also appear as custom metadata.
    /// </summary>
    private static readonly HashSet<string> builtInProperties = new()
    {
        "group", "name", "version", "title", "description", "icon", "dependencies", "repackageHistory", "shortDescription", "size", "published", "downloads"
    };
    /// <summary>
    /// The JSON is read on every property access. For example, each read of Version parses the
    /// string again.
    /// </summary>
    private readonly JObject raw;
    private readonly Lazy<ReadOnlyCollection<UniversalPackageDependency>> getDependencies;
    private readonly Lazy<ReadOnlyCollection<RepackageHistory>> getRepackageHistory;

    internal UniversalPackageVersionInfo(JObject rawObject, UniversalConnector connector, bool cached, bool isVirtual, bool isListed, bool? allow)
    {
        this.raw = rawObject;
        this.Connector = connector;
        this.IsCached = cached;
        this.IsVirtual = isVirtual;
        this.IsListed = isListed;
        this.AllowDownloadOverride = allow;
        // With PublicationOnly, concurrent first readers may each build the list, but only one
        // result is kept. An exception is not cached, so a bad dependency entry throws again on
        // every access.
        this.getDependencies = new(this.ReadDependencies, LazyThreadSafetyMode.PublicationOnly);
        // This is built lazily with the same publication rules as the dependencies.
        this.getRepackageHistory = new(() => AlreFen.Feeds.RepackageHistory.ReadFromJson(this.raw["repackageHistory"] as JArray).ToList().AsReadOnly(), LazyThreadSafetyMode.PublicationOnly);

        // Tags may be a JSON array or a single string. Array entries are de-duplicated
        // case-insensitively, keeping the first spelling: ["Web", "web", "api"] becomes ["Web",
        // "api"].
        if (this.raw.Property("tags")?.Value is JArray a)
        {
            this.Tags = new ReadOnlyCollection<string>(a.Select(t => (string)t).Distinct(StringComparer.OrdinalIgnoreCase).ToArray());
        }
        else if ((string)this.raw.Property("tags")?.Value is string s && !string.IsNullOrWhiteSpace(s))
        {
            // A single string is trimmed but not split, so "a, b" stays one tag.
            this.Tags = new ReadOnlyCollection<string>(new[] { s.Trim() });
        }
        else
        {
            // Tags is never null; a missing or blank value gives an empty collection.
            this.Tags = new ReadOnlyCollection<string>(Array.Empty<string>());
        }
    }
    /// <summary>
    /// Hash stays null when the other constructor is used.
    /// </summary>
    internal UniversalPackageVersionInfo(JObject rawObject, UniversalConnector connector, bool cached, bool isVirtual, bool isListed, bool? allow, byte[] sha1)
        : this(rawObject, connector, cached, isVirtual, isListed, allow)
    {
        this.Hash = sha1;
    }

    /// <summary>
    /// A missing or empty group gives just the name: "tools/app" or "app".
    /// </summary>
    string IWebhookPackageInfo.Id => string.IsNullOrEmpty(this.Group) ? this.Name : this.Group + "/" + this.Name;
    object IPackageIdentifier.Version => this.Version;
    /// <summary>
    /// A package counts as from a connector whenever it is not local, which includes cached
    /// packages.
    /// </summary>
    bool IPackageIdentifier.FromConnector => !this.IsLocal;
    /// <summary>
    /// This is true for packages that were uploaded directly or cached from a connector.
    /// </summary>
    bool IPackageIdentifier.LocallyStored => this.IsCached || this.IsLocal;
    IEnumerable<DeclaredPackageLicense> IStandardPackageMetadata.Licenses => Enumerable.Empty<DeclaredPackageLicense>();
    /// <summary>
    /// The purl version uses the unique string form, not ToString.
    /// </summary>
    PackageVersionId IStandardPackageMetadata.PUrl => new PackageVersionId(new PackageNameId("upack", this.Name, this.Group, null), this.Version.ToUniqueString(), default(PUrlQualifier), null);

    /// <summary>
    /// Gets the Group ID.
    /// </summary>
    public string Group => (string)this.raw.Property("group") ?? string.Empty;
    /// <summary>
    /// Gets the package name.
    /// </summary>
    public string Name => (string)this.raw.Property("name");
    /// <summary>
    /// Gets the package version.
    /// </summary>
    public UniversalPackageVersion Version => UniversalPackageVersion.Parse((string)this.raw.Property("version"));
    /// <summary>
    /// Gets the package title.
    /// </summary>
    public string Title => (string)this.raw.Property("title");
    /// <summary>
    /// Gets the long package description.
    /// </summary>
    public string Description => (string)this.raw.Property("description");
    /// <summary>
    /// Gets the short package description.
    /// </summary>
    public string ShortDescription => (string)this.raw.Property("shortDescription");
    /// <summary>
    /// Gets the icon URL.
    /// </summary>
    public string IconUrl => (string)this.raw.Property("icon");
    /// <summary>
    /// Gets the package file size in bytes.
    /// </summary>
    public long Size => (long)this.raw.Property("size");
    /// <summary>
    /// Gets the date the package was published to the feed.
    /// </summary>
    public DateTime PublishedDate => (DateTime)this.raw.Property("published");
    /// <summary>
    /// Gets the number of times the package has been downloaded.
    /// </summary>
    public int DownloadCount => (int)this.raw.Property("downloads");
    /// <summary>
    /// Gets the dependency list.
    /// </summary>
    public ReadOnlyCollection<UniversalPackageDependency> Dependencies => this.getDependencies.Value;
    /// <summary>
    /// Gets the package tags.
    /// </summary>
    public ReadOnlyCollection<string> Tags { get; }
    /// <summary>
    /// Gets the upstream connector associated with this version.
    /// </summary>
    public UniversalConnector Connector { get; }
    /// <summary>
    /// Returns true if the package has been uploaded to the feed directly as opposed to being pulled by a connector.
    /// </summary>
    public bool IsLocal => !this.IsCached && this.Connector == null;
    /// <summary>
    /// Returns true if the package has been cached from the connector.
    /// </summary>
    public bool IsCached { get; }
    /// <summary>
    /// Returns true if the package is a virtual package.
    /// </summary>
    public bool IsVirtual { get; }
    /// <summary>
    /// Returns true if the package is listed and should be shown in searches.
    /// </summary>
    public bool IsListed { get; }
    /// <summary>
    /// Gets a list of repackage history, if applicabale.
    /// </summary>
    public IReadOnlyCollection<RepackageHistory> RepackageHistory => this.getRepackageHistory.Value;
    /// <summary>
    /// Gets the download aution override.
    /// </summary>
    public bool? AllowDownloadOverride { get; }
    /// <summary>
    /// Gets the name of the user or agent that published the package.
    /// </summary>
    public string PublishedBy { get; init; }
    /// <summary>
    /// Gets the SHA-1 hash of the package, if known.
    /// </summary>
    public byte[] Hash { get; }

    /// <summary>
    /// Enumerates custom metadata as name-value pairs.
    /// </summary>
    /// <returns>Custom metadata.</returns>
    public IEnumerable<KeyValuePair<string, string>> GetCustomMetadata() => from p in this.raw.Properties()
                                                                            where !builtInProperties.Contains(p.Name)
                                                                            orderby p.Name
                                                                            select new KeyValuePair<string, string>(p.Name, p.Value is JValue ? p.Value.Value<string>() : p.Value.ToString());

    /// <summary>
    /// Exports the package version to a JSON object.
    /// </summary>
    /// <returns>Package version with store.</returns>
    public JObject Export()
    {
        // The computed flags are added before the merge. Merge replaces values with the same name,
        // so a stored "isLocal", "isCached", "isVirtual" or "sha1" in the raw JSON wins over the
        // computed one.
        var root = new JObject(
            new JProperty("isLocal", this.IsLocal),
            new JProperty("isCached", this.IsCached),
            new JProperty("isVirtual", this.IsVirtual)
        );

        // The sha1 property is written only when a hash was supplied, as a hex string.
        if (this.Hash != null)
            root.Add("sha1", (JToken)new HexString(this.Hash).ToString());

        ((JContainer)root).Merge((object)this.raw);

        return root;
    }

    Task<object> IWebhookPackageInfo.GetPropertyAsync(string name, CancellationToken cancellationToken)
    {
        // Property names match case-insensitively here, unlike the typed properties above.
        if (this.raw.TryGetValue(name, StringComparison.OrdinalIgnoreCase, out var value))
            return Task.FromResult<object>(value.Value<string>());
        // A missing property yields the shared null task rather than an exception.
        return PrivobexLib.NullTask;
    }
    private ReadOnlyCollection<UniversalPackageDependency> ReadDependencies()
    {
        // A missing or non-array "dependencies" value gives an empty list, not an error.
        if (this.raw.Property("dependencies")?.Value is JArray a)
        {
            var dependencies = new List<UniversalPackageDependency>(a.Count);
            foreach (var value in a)
            {
                // A JSON null entry fails here. One bad entry makes the whole list fail.
                if ((string)value is not string v)
                    throw new FormatException("Invalid dependency value; expected string.");

                dependencies.Add(UniversalPackageDependency.Parse(v));
            }

            return dependencies.AsReadOnly();
        }

        // An empty list is returned instead of null, so callers can enumerate without checks.
        return Array.AsReadOnly(Array.Empty<UniversalPackageDependency>());
    }

    /// <summary>
    /// Casts a UniversalPackageVersionInfo instance to a UniversalPackageMetadata instance.
    /// </summary>
    /// <param name="info">Info to cast.</param>
    public static explicit operator UniversalPackageMetadata(UniversalPackageVersionInfo info) => new(info.raw);
}
