/*
 * Holds one extension's details, built either from a stored package row plus its parsed manifest
 * or from an Atom feed entry, and exposes them through standard metadata, webhook and identifier
 * interfaces. Row-built instances are marked local and carry the hash, size, tags, cache and allow
 * flags; feed-built ones have a download URL instead and leave those unset. Search and property
 * lookup work on the stored values.
 */
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Privobex.Feeds;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds.Vsix;

public sealed class VisualStudioExtensionInfo : IStandardPackageMetadata, IWebhookPackageInfo, IPackageIdentifier
{
    internal VisualStudioExtensionInfo(FeedPackageVersions_Extended p)
    {
        var manifest = VisualStudioPackageManifest.Load(p);

        this.Id = p.Package_Name!;
        this.Version = VsixVersion.Parse(p.Package_Version!);
        this.Title = manifest.DisplayName;
        // Empty manifest strings become null here and below, so absent text always reads as null.
        this.Summary = AH.NullIf(manifest.Description, string.Empty);
        // The stored date is taken as UTC by giving it a zero offset.
        this.Published = new DateTimeOffset(p.Published_Date, TimeSpan.Zero);
        this.Author = AH.NullIf(manifest.Publisher, string.Empty);
        this.IconPath = AH.NullIf(manifest.Icon, string.Empty);
        this.PreviewImagePath = AH.NullIf(manifest.PreviewImage, string.Empty);
        this.DownloadCount = p.Download_Count;
        this.SHA1Hash = p.Hash_SHA1_Bytes;
        this.IsCached = (bool)p.Cached_Indicator;
        this.IsLocal = true;
        this.Size = p.Package_Size;
        this.Tags = manifest.Tags;
        this.AllowDownloadOverride = p.Allow_Indicator;
        this.PublishedBy = p.PublishedBy_User_Name;
    }

    /// <summary>
    /// The Vsix child element must exist, or reading the version below throws. Casting a missing
    /// element to string gives null, and the "!" only silences warnings, while the DateTimeOffset
    /// cast needs the published element to be present.
    /// </summary>
    internal VisualStudioExtensionInfo(XElement entry)
    {
        var metadataInfo = entry.Element(VsixConnector.VsxNamespace + "Vsix")!;

        this.Id = (string?)entry.Element(VsixConnector.AtomNamespace + "id")!;
        this.Title = (string?)entry.Element(VsixConnector.AtomNamespace + "title")!;
        this.Summary = (string?)entry.Element(VsixConnector.AtomNamespace + "summary")!;
        this.Published = (DateTimeOffset)entry.Element(VsixConnector.AtomNamespace + "published")!;
        this.Author = (string?)entry.Element(VsixConnector.AtomNamespace + "author")?.Element(VsixConnector.AtomNamespace + "name");
        // Icon and preview come from the first link whose rel attribute matches.
        this.IconPath = (string?)entry.Elements(VsixConnector.AtomNamespace + "link").FirstOrDefault(e => (string?)e.Attribute("rel") == "icon")?.Attribute("href");
        this.PreviewImagePath = (string?)entry.Elements(VsixConnector.AtomNamespace + "link").FirstOrDefault(e => (string?)e.Attribute("rel") == "previewimage")?.Attribute("href");
        this.DownloadUrl = (string?)entry.Element(VsixConnector.AtomNamespace + "content")?.Attribute("src");
        this.SHA1Hash = null;
        this.Version = VsixVersion.Parse((string?)metadataInfo.Element(VsixConnector.VsxNamespace + "Version"));
        // A missing download count reads as 0.
        this.DownloadCount = (long?)metadataInfo.Element(VsixConnector.VsxNamespace + "DownloadCount") ?? 0;
    }

    public string Id { get; }
    public VsixVersion Version { get; }
    public string? Title { get; }
    public string? Summary { get; }
    public DateTimeOffset Published { get; }
    public string? PublishedBy { get; }
    /// <summary>
    /// No separate update date is kept, so Updated mirrors Published.
    /// </summary>
    public DateTimeOffset Updated => this.Published;
    public string? Author { get; }
    public string? IconPath { get; }
    public string? PreviewImagePath { get; }
    public string? DownloadUrl { get; }
    public long DownloadCount { get; }
    public ReadOnlyCollection<string>? Tags { get; }
    public bool IsCached { get; }
    public bool IsLocal { get; }
    public byte[]? SHA1Hash { get; }
    public long? Size { get; }
    public bool? AllowDownloadOverride { get; }

    public string Group => string.Empty;
    public string Name => this.Id;
    object IPackageIdentifier.Version => this.Version;
    /// <summary>
    /// These identifier flags are fixed and do not depend on which constructor built the instance.
    /// </summary>
    bool IPackageIdentifier.FromConnector => false;
    bool IPackageIdentifier.LocallyStored => true;
    IEnumerable<DeclaredPackageLicense> IStandardPackageMetadata.Licenses => Enumerable.Empty<DeclaredPackageLicense>();
    /// <summary>
    /// The package URL uses type "vsix", the id as name, and the version text.
    /// </summary>
    PackageVersionId IStandardPackageMetadata.PUrl => new(
        new("vsix", this.Id, null!),
        this.Version.ToString(),
        default
    );

    /// <summary>
    /// An empty search matches everything. The id must match whole, ignoring case, while the title
    /// may merely contain the text, so "foo" matches an id of "Foo" but not "FooBar" unless the
    /// title contains it.
    /// </summary>
    public bool IsMatch(string searchText)
    {
        if (string.IsNullOrEmpty(searchText))
            return true;

        if (string.Equals(this.Id, searchText, StringComparison.OrdinalIgnoreCase))
            return true;

        return this.Title?.Contains(searchText, StringComparison.OrdinalIgnoreCase) ?? false;
    }
    public Task<object?> GetPropertyAsync(string name, CancellationToken cancellationToken)
    {
        if (string.Equals(name, "Tags", StringComparison.OrdinalIgnoreCase))
            return Task.FromResult<object?>(string.Join(", ", this.Tags ?? Enumerable.Empty<string>()));

        // Other names are looked up by reflection among the public properties of this type,
        // matching case exactly. Unknown names and null values give null, and a DownloadCount of
        // 42 returns the string "42".
        return Task.FromResult<object?>(typeof(VisualStudioExtensionInfo).GetProperty(name)?.GetValue(this)?.ToString());
    }
}
