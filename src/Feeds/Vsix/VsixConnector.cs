using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Privobex.IO;
using static Privobex.AlreFen.Data.DB;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Licenses;

namespace Privobex.AlreFen.Feeds.Vsix;

/// <summary>
/// Receives packages from a VSIX feed or gallery.
/// </summary>
public sealed class VsixConnector : StandardCanonicalConnector<VsixVersion>, IStandardConnector<IVsixPackage, VsixConnector>
{
    /// <summary>
    /// Atom and VSX syndication namespaces; every element lookup below must be qualified with one
    /// of these or it matches nothing.
    /// </summary>
    internal static readonly XNamespace AtomNamespace = "http://www.w3.org/2005/Atom";
    internal static readonly XNamespace VsxNamespace = "http://schemas.microsoft.com/developer/vsx-syndication-schema/2010";
    
    /// <summary>
    /// Initializes a new <see cref="VsixConnector"/> instance.
    /// </summary>
    /// <param name="data">Connectors table row from database.</param>
    public VsixConnector(Connectors data) : base(data)
    {
    }
    /// <summary>
    /// Initializes a new <see cref="VsixConnector"/> instance.
    /// </summary>
    /// <param name="url">Base URL of connector.</param>
    public VsixConnector(string url) : base(url, FeedType.Vsix)
    {
    }

    /// <summary>
    /// Loads the whole gallery document from the connector URL through the response cache, so each
    /// lookup or search rereads one cached feed.
    /// </summary>
    private async Task<XDocument> GetAtomFeedAsync()
    {
        using var response = await this.GetCachedResponseAsync(this.ConnectorUrl).ConfigureAwait(false);
        using var stream = response.GetContentStream();
        return XDocument.Load(stream);
    }

    /// <summary>
    /// Gets a VSIX package.
    /// </summary>
    /// <param name="purl">Package URL or other unique identifier.</param>
    /// <param name="cancellationToken">Token that can be used to cancel the request.</param>
    /// <returns>Task that represents the VSIX package or null if there is no match.</returns>
    public async Task<IVsixPackage?> GetPackageAsync(PackageVersionId purl, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(purl);

        // Several entries may match when the version is null or blank; only the first in document
        // order is returned.
        return await this.GetPackagesAsync(purl.Name, purl.Version, cancellationToken).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
    }
    /// <summary>
    /// Gets VSIX packages that match the specified identifier and version info.
    /// </summary>
    /// <param name="name">Package identifier to match.</param>
    /// <param name="version">Package version info to match.</param>
    /// <param name="cancellationToken">Token that can be used to cancel the request.</param>
    /// <returns>Async packages.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="name"/> is null.</exception>
    public async IAsyncEnumerable<IVsixPackage> GetPackagesAsync(PackageNameId name, string? version, [EnumeratorCancellation]CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(name);

        var xml = await this.GetAtomFeedAsync().ConfigureAwait(false);

        // Filters the full feed in memory: every entry is read and wrapped before any name or
        // version test.
        foreach (var entry in xml.Descendants(AtomNamespace + "entry"))
        {
            var package = new RemoteVsixPackage(this, entry);

            // Names compare case-insensitively, so "My.Ext" and "my.ext" are the same package.
            if (!string.Equals(package.Name, name.Name, StringComparison.OrdinalIgnoreCase))
                continue;

            // A null or blank version matches every version; a version that fails to parse skips
            // every entry rather than throwing.
            if (!string.IsNullOrWhiteSpace(version) && (string.IsNullOrWhiteSpace(version) || !PackageVersion<VsixVersion>.TryParse(version, null, out var v) || !package.Version.Equals(v)))
                continue;

            // The include check uses the requested name, which equals the entry name only ignoring
            // case.
            if(!this.IsPackageIncluded(name.Name))
                continue;

            yield return package;
        }
    }
    /// <summary>
    /// Downloads a package's file (.vsix).
    /// </summary>
    /// <param name="package">VSIX package.</param>
    /// <param name="cancellationToken">Token that can be used to cancel the request.</param>
    /// <returns>Task that represents a stream of the VSIX file's content.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="package"/> is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="package"/> is not a package from the same connector instance.</exception>
    public async Task<Stream> DownloadPackageAsync(IVsixPackage package, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(package);
        // Only packages built by this connector carry the feed's download link, so local packages
        // are rejected.
        if (package is not RemoteVsixPackage remote)
            throw new ArgumentException("Package is not a remote package.");

        // The content src may be relative; it is resolved against the connector URL, and an
        // absolute src replaces it.
        var uri = new Uri(new Uri(this.ConnectorUrl), remote.SpecifiedDownloadUrl);
        var resp = await this.GetDirectResponseAsync(uri.ToString()).ConfigureAwait(false);
        
        // The stream owns the response, so disposing the stream also releases the connection.
        return new DisposingStream(resp.GetContentStream(), resp);
    }
    /// <summary>
    /// Searches for VSIX packages.
    /// </summary>
    /// <param name="query">Optional query string.</param>
    /// <param name="maxCount">Optional max number of packages to return.</param>
    /// <param name="skip">Optional number of packages to skip.</param>
    /// <param name="cancellationToken">Token that can be used to cancel the request.</param>
    /// <returns>Packages that match the specified query.</returns>
    public async IAsyncEnumerable<IVsixPackage> SearchPackagesAsync(string? query = null, int? maxCount = null, int? skip = null, [EnumeratorCancellation]CancellationToken cancellationToken = default)
    {
        var xml = await this.GetAtomFeedAsync().ConfigureAwait(false);
        int skipped = 0, returned = 0;

        foreach (var entry in xml.Descendants(AtomNamespace + "entry"))
        {
            var package = new RemoteVsixPackage(this, entry);

            // With a query, an entry matches on a case-insensitive substring of its id or its
            // title; a missing title counts as no match.
            if (!string.IsNullOrWhiteSpace(query) && !package.Name.Contains(query, StringComparison.OrdinalIgnoreCase) && package.Title?.Contains(query, StringComparison.OrdinalIgnoreCase) != true)
                continue;

            if (!this.IsPackageIncluded(package.Name))
                continue;

            if (skipped < (skip ?? 0))
            {
                skipped++;
                continue;
            }

            if (maxCount.HasValue && returned >= maxCount.Value)
                yield break;

            returned++;
            yield return package;
        }
    }

    /// <summary>
    /// Static factories let generic feed code create connectors without knowing this type.
    /// </summary>
    static VsixConnector IStandardConnector<IVsixPackage, VsixConnector>.Create(string url, FeedType feedType) => new(url);
    static VsixConnector IStandardConnector<IVsixPackage, VsixConnector>.Create(Connectors data) => new(data);
    
    /// <summary>
    /// Read-only view over one Atom entry; every property reads the XML on each access, and a
    /// missing required element fails only when read.
    /// </summary>
    private class RemoteVsixPackage(VsixConnector connector, XElement entry) : StandardRemotePackage(connector), IVsixPackage
    {
        /// <summary>
        /// Assumes every entry carries a Vsix element; Downloads and Version throw when it is
        /// absent.
        /// </summary>
        private readonly XElement vsix = entry.Element(VsxNamespace + "Vsix")!;

        public VsixManifest Manifest => null!;
        public override FormattedText? Description => new((string?)entry.Element(AtomNamespace + "summary"), TextFormat.Text);
        /// <summary>
        /// A missing download count reports 0 rather than null.
        /// </summary>
        public override long? Downloads => (long?)this.vsix.Element(VsxNamespace + "DownloadCount") ?? 0;
        public long? Size => null;
        public PackageLicenseDeclaration LicenseDeclaration => new PackageLicenseDeclaration.None();
        public override string Name => (string)entry.Element(AtomNamespace + "id")!;
        /// <summary>
        /// Converts through DateTimeOffset and keeps its DateTime, so the offset is dropped:
        /// "2020-01-01T10:00:00+02:00" gives 10:00.
        /// </summary>
        public DateTime? Published => ((DateTimeOffset)entry.Element(AtomNamespace + "published")!).DateTime;
        public override string? PublishedBy => (string?)entry.Element(AtomNamespace + "author")?.Element(AtomNamespace + "name");
        public override PackageVersionId PUrl => new(new PackageNameId(FeedType.Vsix, this.Name), this.Version.OriginalString);
        /// <summary>
        /// Parsed again on each access; an unparseable Version element throws here, also from PUrl
        /// and version filtering.
        /// </summary>
        public override PackageVersion Version => PackageVersion<VsixVersion>.Parse((string)this.vsix.Element(VsxNamespace + "Version")!, null);
        public string? Title => (string?)entry.Element(AtomNamespace + "title");
        public ReadOnlyCollection<string> Tags => ReadOnlyCollection<string>.Empty;
        /// <summary>
        /// Takes the first link with rel="icon"; the href may be relative and is resolved by the
        /// feed.
        /// </summary>
        public string? IconPath => (string?)entry.Elements(AtomNamespace + "link").FirstOrDefault(e => (string?)e.Attribute("rel") == "icon")?.Attribute("href");
        public string? PreviewImagePath => (string?)entry.Elements(AtomNamespace + "link").FirstOrDefault(e => (string?)e.Attribute("rel") == "previewimage")?.Attribute("href");
        public string? SpecifiedDownloadUrl => (string?)entry.Element(AtomNamespace + "content")?.Attribute("src");

        public bool TryGetProperty(string? name, [MaybeNullWhen(false)] out object? value) { value = null; return false; }
    }
}
