/*
 * Connects to a Debian-style repository for one distro, keeps a local index file in sync with that
 * distro's Release file, and serves package lookups, searches and downloads from the index. The
 * public entry points open the index through GetAndUpdateIndexAsync, which refreshes it first, and
 * then dispose it when they finish. UpdateIndexAsync reads the Release hash list and picks one
 * Packages file for each component/architecture pair. It passes each hash to the index with a
 * deferred stanza stream, so a Packages file is downloaded only if the index enumerates that
 * stream. Each result is wrapped as a RemotePackage, which reads its properties from the stanza's
 * control text.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Privobex.AlreFen.Data;
using SharpCompress.Compressors.Xz;

namespace Privobex.AlreFen.Feeds.Debian2;

public sealed partial class Debian2Connector : StandardCanonicalConnector<Debian2Version>, IStandardConnector<IDebian2Package, Debian2Connector>, ILocalIndexFileConnector
{
    /// <summary>
    /// Matches one hash line of the Release file, such as "ab12 4096
    /// main/binary-amd64/Packages.xz", which captures the hash, "main", "amd64" and ".xz"; lines of
    /// any other shape fail to match and are skipped.
    /// </summary>
    [GeneratedRegex(@"^\s*(?<1>[0-9a-fA-F]+)\s+\d+\s+(?<2>[^/]+)/binary-(?<3>[^/]+)/Packages(?<4>\.\S+)?\s*$", RegexOptions.Compiled | RegexOptions.ExplicitCapture)]
    private static partial Regex ReleasePackageRegex();

    public Debian2Connector(string url, string distro) : base(url, FeedType.Debian2)
    {
        this.Distro = distro;
        // An empty Components array means no component filter is applied during updates.
        this.Components = [];
    }
    public Debian2Connector(Tables.Connectors data) : base(data)
    {
        this.Distro = this.Config.Distro;
        // Components are space-separated in the config, and a null value becomes an empty array,
        // so every component is accepted.
        this.Components = (this.Config.Components ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToImmutableArray();
    }

    public string Distro { get; }
    public ImmutableArray<string> Components { get; }
    public override bool SupportsMetadataCaching => false;

    /// <summary>
    /// Returns a SHA-256 digest of every component, architecture and hash in the index, so the
    /// value changes whenever any indexed Packages file changes.
    /// </summary>
    public async Task<byte[]> GetStateAsync()
    {
        using var temp = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the writer is disposed, and disposing the
        // writer flushes it before the stream is rewound for hashing.
        using (var writer = new BinaryWriter(temp, PrivobexLib.UTF8Encoding, leaveOpen: true))
        using (var idx = await this.GetAndUpdateIndexAsync().ConfigureAwait(false))
        {
            // Sorting by component and then by architecture gives the same digest no matter what
            // order the index returns its states in.
            foreach (var state in idx.GetStates().OrderBy(s => s.Component).ThenBy(s => s.Architecture))
            {
                writer.Write(state.Component);
                writer.Write(state.Architecture);
                writer.Write(state.Hash);
            }
        }

        temp.Position = 0;
        using var sha = HashFactory.GetSHA256();
        return sha.ComputeHash(temp);
    }

    public async IAsyncEnumerable<(string Component, string Architecture)> GetComponentsAndArchitecturesAsync()
    {
        using var idx = await this.GetAndUpdateIndexAsync().ConfigureAwait(false);
        // Pairs that have no packages are left out.
        foreach (var state in idx.GetStates().Where(s => s.PackageCount > 0))
            yield return (state.Component, state.Architecture);
    }

    internal async IAsyncEnumerable<IndexedPackageStanza> GetIndexAsync(string component, string architecture)
    {
        using var idx = await this.GetAndUpdateIndexAsync().ConfigureAwait(false);
        foreach (var stanza in idx.GetIndex(component, architecture))
            yield return stanza;
    }

    private async Task UpdateIndexAsync(Debian2ConnectorIndex localIndex)
    {
        // If another update holds the lock, this returns without updating, and callers go on to
        // use the index as it is.
        if (!localIndex.RequestExclusiveLock("Updating indexes from " + this.ConnectorUrl))
            return;

        using var fd = await this.GetCachedTextReaderAsync(this.ResolveUrl($"dists/{this.Distro}/Release"));

        var releaseFile = DebianControlHelper.Read(fd);
        // Uses the SHA256 field first, then SHA1, then MD5Sum; a Release file without any of these
        // is a FormatException.
        var releaseIndexes = (releaseFile.GetValueOrDefault("SHA256") ?? releaseFile.GetValueOrDefault("SHA1") ?? releaseFile.GetValueOrDefault("MD5Sum") ?? throw new FormatException("Connector has no package hashes."))
            .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(h => ReleasePackageRegex().Match(h))
            .Where(m => m.Success)
            .Select(m =>
            {
                var hash = Convert.FromHexString(m.Groups[1].ValueSpan);
                var component = m.Groups[2].Value;
                var arch = m.Groups[3].Value;
                var index = m.Groups[4].Value; // ex: "", ".gz", ".xz"

                return new ReleaseIndexRow(hash, component, arch, index);
            })
            .Where(r => r.CompressionPriority >= 0)
            .Where(r => this.Components.Length == 0 || this.Components.Contains(r.Component))
            .GroupBy(r => (r.Component, r.Arch)) // grouping on this because some DEB archives have multiple files for the same Component/Architecture
            .Select(g => g.MinBy(r => r.CompressionPriority));

        bool didUpdate = false;

        foreach (var r in releaseIndexes)
            didUpdate |= await localIndex.UpdateIndexAsync(r.Component, r.Arch, r.Hash, () => this.GetReleaseStanzasAsync(r));

        // Changes are committed even when nothing changed; the lock is released before the vacuum
        // runs.
        localIndex.ReleaseExclusiveLock(commitChanges: true);

        if (didUpdate)
            localIndex.Vacuum();
    }
    private async IAsyncEnumerable<ReadOnlyMemory<byte>> GetReleaseStanzasAsync(ReleaseIndexRow row)
    {
        var request = await this.CreateWebRequestAsync(this.ResolveUrl($"dists/{this.Distro}/{row.Component}/binary-{row.Arch}/Packages{row.Compression}"));
        // Automatic decompression is off because the .xz or .gz stream is wrapped explicitly
        // below, based on the file extension.
        request.AutomaticDecompression = DecompressionMethods.None;
        request.AllowReadStreamBuffering = true; // in the vast majority of cases, we hit/update all the index, so this fixes Xz stream issue with slow internet connection

        using var response = await getResponseAsync().ConfigureAwait(false);
        // A missing Packages file yields an empty stanza sequence for that pair instead of failing
        // the whole update.
        if (response == null)
            yield break;

        var stream = row.Compression switch
        {
            ".xz" => new XZStream(response.GetResponseStream()) as Stream,
            ".gz" => new GZipStream(response.GetResponseStream(), CompressionMode.Decompress),
            _ => response.GetResponseStream(),
        };

        using var streamJob = stream;
        // Splits the decompressed stream into control stanzas, passing a 128 KB buffer size.
        foreach (var stanza in DebianControlHelper.GetStanzas(stream, 128 * 1024))
            yield return stanza;

        async Task<WebResponse?> getResponseAsync()
        {
            try
            {
                return await request.GetResponseAsync().ConfigureAwait(false);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse r && r.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }
    }

    private Debian2ConnectorIndex GetIndex()
    {
        return CachedIndexFileMan.OpenIndexFile<Debian2Connector, Debian2ConnectorIndex>(this);
    }
    /// <summary>
    /// The caller owns the returned index and must dispose it; if the update throws, the index is
    /// disposed here before the exception is rethrown.
    /// </summary>
    private async Task<Debian2ConnectorIndex> GetAndUpdateIndexAsync()
    {
        var index = this.GetIndex();
        try
        {
            await this.UpdateIndexAsync(index).ConfigureAwait(false);
            return index;
        }
        catch
        {
            index.Dispose();
            throw;
        }
    }

    async Task<IDebian2Package?> IStandardConnector<IDebian2Package, Debian2Connector>.GetPackageAsync(PackageVersionId purl, CancellationToken cancellationToken)
    {
        using var index = await this.GetAndUpdateIndexAsync().ConfigureAwait(false);

        // An empty component qualifier falls back to "main", while the arch qualifier is used as
        // given.
        var package = index.GetPackageFile(AH.CoalesceString(purl.Qualifier["component"], "main"), purl.Qualifier["arch"], purl.Name.Name, purl.Version);
        return package != null ? new RemotePackage(package, this) : null;
    }
    async IAsyncEnumerable<IDebian2Package> IStandardConnector<IDebian2Package, Debian2Connector>.GetPackagesAsync(PackageNameId name, string? version, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        using var idx = await this.GetAndUpdateIndexAsync().ConfigureAwait(false);

        foreach (var indexedPackage in idx.GetPackage(name.Name))
        {
            // A null or empty version returns every version; otherwise the version strings must
            // match exactly.
            if (!string.IsNullOrEmpty(version) && indexedPackage.Version != version)
                continue;

            yield return new RemotePackage(indexedPackage, this);
        }
    }
    async Task<Stream?> IStandardConnector<IDebian2Package, Debian2Connector>.DownloadPackageAsync(IDebian2Package package, CancellationToken cancellationToken)
    {
        // Only packages produced by this connector that carry a file name can be downloaded;
        // anything else yields null.
        if (package is not RemotePackage p || string.IsNullOrEmpty(p.RemoteFileName))
            return null;

        var request = await this.CreateWebRequestAsync(this.ResolveUrl(p.RemoteFileName)).ConfigureAwait(false);
        request.AutomaticDecompression = DecompressionMethods.None;
        // Buffering is off so the package is streamed; the response is not disposed here, and
        // unlike the index fetch, a 404 throws.
        request.AllowReadStreamBuffering = false;

        var response = await request.GetResponseAsync();
        return response.GetResponseStream();
    }
    async IAsyncEnumerable<IDebian2Package> IStandardConnector<IDebian2Package, Debian2Connector>.SearchPackagesAsync(string? query, int? maxCount, int? skip, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        using var index = await this.GetAndUpdateIndexAsync().ConfigureAwait(false);
        // A blank query lists packages instead of searching, and both paths are capped by
        // maxCount.
        var packages = string.IsNullOrWhiteSpace(query) ? index.ListPackages(maxCount) : index.SearchPackages(query, maxCount);

        foreach (var p in packages)
            yield return new RemotePackage(p, this);
    }

    /// <summary>
    /// A connector created from a URL alone would have no distro, so this path always throws.
    /// </summary>
    static Debian2Connector IStandardConnector<IDebian2Package, Debian2Connector>.Create(string url, FeedType feedType)
    {
        throw new NotSupportedException("Debian connector must specify a distro.");
    }
    static Debian2Connector IStandardConnector<IDebian2Package, Debian2Connector>.Create(Tables.Connectors data) => new(data);

    async Task ILocalIndexFileConnector.UpdateIndexAsync(CancellationToken cancellationToken)
    {
        // Explicit refresh path: the index is updated and then disposed right away.
        using var index = this.GetIndex();
        await this.UpdateIndexAsync(index).ConfigureAwait(false);
    }

    private sealed record ReleaseIndexRow(byte[] Hash, string Component, string Arch, string Compression)
    {
        /// <summary>
        /// Lower values are preferred when choosing among files for the same pair, and -1 marks an
        /// extension that is excluded.
        /// </summary>
        public int CompressionPriority => this.Compression switch
        {
            ".xz" => 0,
            ".gz" => 1,
            "" or null => 2,
            _ => -1,
        };
    }
    private sealed class RemotePackage : StandardRemotePackage, IDebian2Package, IStandardCanonicalPackageMetadata
    {
        private readonly Dictionary<string, string> header;

        public RemotePackage(IndexedDebianConnectorPackage p, Debian2Connector connector) : base(connector)
        {
            // The stanza's control text is parsed once here, and Size, SHA256, Summary and
            // Description are all read from it.
            this.header = DebianControlHelper.Read(p.Control);
            this.Component = p.Component;
            this.Architecture = p.Arch;
            this.Distro = connector.Distro;
            this.RemoteFileName = p.Filename;

            this.Name = p.Name;
            this.Version = PackageVersion<Debian2Version>.Parse(p.Version, null);
        }

        public string Component { get; }
        public string Architecture { get; }
        public string Distro { get; }
        public string RemoteFileName { get; }

        public override string Name { get; }
        public override PackageVersion Version { get; }
        public override PackageVersionId PUrl => Debian2Feed.GetPUrl(this.Name, this.Version.ToNormalizedUniqueString(), this.Architecture, this.Distro, this.Component);
        /// <summary>
        /// Null when the Size field is missing or is not a valid integer.
        /// </summary>
        public long? Size => this.TryGetProperty("Size", out var s) && long.TryParse(s, out var l) ? l : null;
        /// <summary>
        /// Convert.FromHexString throws if the field holds a value that is not valid hex.
        /// </summary>
        public override byte[]? SHA256 => this.TryGetProperty("SHA256", out var h) ? Convert.FromHexString(h) : null;
        public override string Summary => IDebian2Package.GetSummary(this.header);
        public override FormattedText Description => IDebian2Package.GetDescription(this.header);

        /// <summary>
        /// The index holds no publish date, so this is always null.
        /// </summary>
        DateTime? IStandardCanonicalPackageMetadata.Published => null;

        public bool TryGetProperty(string name, [MaybeNullWhen(false)] out string value) => this.header.TryGetValue(name, out value);
    }
}
