/*
 * Builds Debian package indexes and metadata for a feed, joining package versions stored in the
 * database with the indexes that the feed's connectors return. Each package version is keyed by a
 * package URL whose qualifier holds arch, distro and an optional component, where an absent
 * component means "main". WritePackageIndexAsync writes local packages first, then connector
 * packages, and a shared name and version set makes sure a connector entry never repeats one
 * already written. The same local-then-connector order, with a shared dedup set, drives the
 * listing of component and architecture pairs. A signing key is generated as soon as a feed is
 * created and is stored in the feed configuration.
 */
using System.Buffers.Text;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Signing;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.AlreFen.Feeds.Debian2;

/// <summary>
/// Feed type for Debian packages; a package may have several files, and direct package file access
/// is turned off.
/// </summary>
public sealed class Debian2Feed : StandardCanonicalPackageFeed<
    FeedPackageVersions_Extended,
    Debian2Version,
    DebianControlHeader,
    IDebian2Package,
    Debian2Connector>
{
    public Debian2Feed(Data.Tables.Feeds f, DB.Context? externalDbContext = null) : base(f, externalDbContext)
    {
    }

    /// <summary>
    /// Field prefixes for each stanza, kept as UTF-8 bytes with their trailing space so that a
    /// value can be written straight after them.
    /// </summary>
    private static ReadOnlySpan<byte> FilenameField => "Filename: "u8;
    private static ReadOnlySpan<byte> SizeField => "Size: "u8;
    private static ReadOnlySpan<byte> MD5sumField => "MD5sum: "u8;
    private static ReadOnlySpan<byte> SHA1Field => "SHA1: "u8;
    private static ReadOnlySpan<byte> SHA256Field => "SHA256: "u8;
    private static ReadOnlySpan<byte> SHA512Field => "SHA512: "u8;
    /// <summary>
    /// Trailing CR and LF bytes are trimmed from stored control text so that each stanza's appended
    /// fields follow after exactly one newline.
    /// </summary>
    private static ReadOnlySpan<byte> TrimChars => "\r\n"u8;

    public override IEnumerable<string> PackageFileExtensions => new[] { ".deb" };
    public override string PUrlPackageType => "deb";
    public override bool SupportsPackageFileAccess => false;
    public DebianFeedConfig FeedConfig => (DebianFeedConfig)base.FeedConfig;

    /// <summary>
    /// The feed name is escaped, so a feed named "my feed" gives a key URL ending in
    /// keys/my%20feed.asc.
    /// </summary>
    public string PublicKeyUrl => this.ApiEndpointUrl + "keys/" + Uri.EscapeDataString(this.FeedName) + ".asc";

    public override string DefaultRootStoragePath => AlreFenConfig.Storage.DebianPackagesLibrary;

    protected override bool HasMultipleFilesPerPackage => true;

    /// <summary>
    /// Returns null when no feed row matches the id; the overload below does the same by name.
    /// </summary>
    public static Debian2Feed? GetDebianFeed(int feedId)
    {
        var dbFeed = DB.Feeds_GetFeed(feedId);
        return dbFeed == null ? null : new Debian2Feed(dbFeed);
    }
    public static Debian2Feed? GetDebianFeed(string feedName)
    {
        var dbFeed = DB.Feeds_GetFeed(Feed_Name: feedName);
        return dbFeed == null ? null : new Debian2Feed(dbFeed);
    }

    /// <summary>
    /// A component of "main" or an empty one is left out, so ("amd64", "bookworm", "main") gives
    /// "arch=amd64&amp;distro=bookworm" and "contrib" gives
    /// "arch=amd64&amp;component=contrib&amp;distro=bookworm".
    /// </summary>
    public static PackageVersionId GetPUrl(string name, string version, string arch, string distro, string component)
    {
        var componentQualifier = string.IsNullOrEmpty(component) || component == "main"
            ? string.Empty
            : "&component=" + Uri.EscapeDataString(component);

        return new PackageVersionId(
            new PackageNameId(FeedType.Debian2, name),
            version,
            $"arch={Uri.EscapeDataString(arch)}{componentQualifier}&distro={Uri.EscapeDataString(distro)}"
        );
    }

    /// <summary>
    /// Replaces any existing key ring with a new one that holds a single 4096-bit key, then saves
    /// the whole serialized feed configuration.
    /// </summary>
    public void GenerateNewSigningKey()
    {
        var keyRing = new PgpKeyCollection
        {
            PgpKey.Generate(4096, this.FeedName + "@alrefen")
        };

        this.FeedConfig.FeedSigningKeyRing = keyRing.Encode();

        this.Db.Feeds_SetFeedProperty(
            this.FeedId,
            FeedConfiguration_Xml: this.FeedConfig.SerializeToPersistedObjectXml()
        );
    }

    public async Task WritePackageIndexAsync(Stream output, string distro, string component, string architecture)
    {
        // Only the qualifier string of this id is used, so that the lookup matches the form in
        // which local package URLs are stored.
        var qualifier = GetPUrl("a", "1", architecture, distro, component).Qualifier.ToString()!;
        var dbPackages = this.Db.FeedPackageVersions_GetPackageVersionsByQualifier(this.FeedId, qualifier);

        // any versions from other feeds should specified here, so that we don't later add a duplicate package
        var inclused = new HashSet<NameVersionKey>();

        // Scratch buffer that is reused for every formatted value; a SHA-512 digest in hex takes
        // 128 of its bytes.
        var buffer = new byte[1000];

        // Stanzas are separated by a blank line, and this flag keeps a separator from being
        // written before the first stanza.
        var any = false;
        foreach (var package in dbPackages)
        {
            if (any)
                output.WriteByte((byte)'\n');
            any = true;

            // the control fields in the manifest contain all fields in the control file
            output.Write(package.Manifest_Bytes.AsSpan().TrimEnd(TrimChars));
            output.WriteByte((byte)'\n');

            output.Write(FilenameField);
            int length = PrivobexLib.UTF8Encoding.GetBytes(GetRelativeDownloadUrl(distro, component, architecture, package.Package_Name, package.Package_Version), buffer);
            WriteLine(output, buffer.AsSpan(0, length));

            output.Write(SizeField);
            // Writes the size as decimal ASCII digits, and length is set to the number of bytes
            // written.
            Utf8Formatter.TryFormat(package.Package_Size, buffer, out length);
            WriteLine(output, buffer.AsSpan(0, length));

            output.Write(MD5sumField);
            length = HexEncode(package.Hash_MD5_Bytes!, buffer);
            WriteLine(output, buffer.AsSpan(0, length));

            output.Write(SHA1Field);
            length = HexEncode(package.Hash_SHA1_Bytes!, buffer);
            WriteLine(output, buffer.AsSpan(0, length));

            output.Write(SHA256Field);
            length = HexEncode(package.Hash_SHA256_Bytes!, buffer);
            WriteLine(output, buffer.AsSpan(0, length));

            output.Write(SHA512Field);
            length = HexEncode(package.Hash_SHA512_Bytes!, buffer);
            WriteLine(output, buffer.AsSpan(0, length));

            // Records each local name and version so that the connector loop below skips the same
            // package.
            inclused.Add(new NameVersionKey(package.Package_Name, package.Package_Version));
        }

        foreach (var connector in this.Connectors)
        {
            if (!string.Equals(connector.Distro, distro, StringComparison.OrdinalIgnoreCase))
                continue;
            // A connector with an empty component list serves every component; otherwise the
            // requested component must be in its list, ignoring case.
            if (connector.Components.Length > 0 && !connector.Components.Contains(component, StringComparer.OrdinalIgnoreCase))
                continue;

            await foreach (var package in connector.GetIndexAsync(component, architecture).ConfigureAwait(false))
            {
                // Add returns false for a pair already seen, so local packages win over connector
                // ones. Connector stanzas get only a Filename field added, with no size or hash
                // fields.
                if (inclused.Add(new NameVersionKey(package.Name, package.Version)))
                {
                    if (any)
                        output.WriteByte((byte)'\n');
                    any = true;

                    output.Write(package.Control.AsSpan().TrimEnd(TrimChars));
                    output.WriteByte((byte)'\n');

                    output.Write(FilenameField);
                    int length = PrivobexLib.UTF8Encoding.GetBytes(GetRelativeDownloadUrl(distro, component, architecture, package.Name, package.Version), buffer);
                    WriteLine(output, buffer.AsSpan(0, length));
                }
            }
        }

        static void WriteLine(Stream s, ReadOnlySpan<byte> buffer)
        {
            s.Write(buffer);
            s.WriteByte((byte)'\n');
        }
        // Writes two lowercase hex digits per byte, so the byte 0xAF becomes "af", and returns the
        // number of bytes written.
        static int HexEncode(ReadOnlySpan<byte> source, Span<byte> buffer)
        {
            for (int i = 0; i < source.Length; i++)
            {
                buffer[i * 2] = HexDigit(source[i] >>> 4);
                buffer[i * 2 + 1] = HexDigit(source[i] & 15);
            }

            return source.Length * 2;
        }
        // For n=3 this gives '3'; for n=10 it gives 10 + 'a' - 10, which is 'a'.
        static byte HexDigit(int n) => (byte)(n + (n < 10 ? '0' : 'a' - 10));
    }

    /// <summary>
    /// Gets the components and architectures for the specified distro by using the POSTed values for any package that this
    /// feed already has, and the set from any indexes returned by this feed's connectors
    /// </summary>
    public async IAsyncEnumerable<(string Component, string Architecture)> GetComponentsAndArchitectures(string distro)
    {
        // One set is shared by the database and connector passes, so each pair is yielded once.
        // Tuple equality here is case-sensitive, unlike the distro match.
        var found = new HashSet<(string, string)>();

        {
            foreach (var dbQualifier in this.Db.FeedPackageVersions_GetUniqueQualifiers(this.FeedId))
            {
                var q = new PUrlQualifier(dbQualifier.Qualifier_Text);
                if (!string.Equals(q["distro"], distro, StringComparison.OrdinalIgnoreCase))
                    continue;

                // A qualifier without a component is reported as "main", which matches how
                // canonical ids drop "main".
                var entry = (q["component"].CoalesceString("main"), q["arch"]);
                if (!found.Add(entry))
                    continue;

                yield return entry;
            }
        }

        foreach (var connector in this.Connectors)
        {
            if (!string.Equals(connector.Distro, distro, StringComparison.OrdinalIgnoreCase))
                continue;

            await foreach (var entry in connector.GetComponentsAndArchitecturesAsync().ConfigureAwait(false))
            {
                if (!found.Add(entry))
                    continue;

                yield return entry;
            }
        }
    }

    /// <summary>
    /// Set is case-insensitive, so "Bookworm" and "bookworm" count as one distro, and the first
    /// spelling seen is kept.
    /// </summary>
    public IEnumerable<string> GetDistros()
    {
        var distros = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // search in local PUrls
        foreach (var dbQualifier in this.Db.FeedPackageVersions_GetUniqueQualifiers(this.FeedId))
        {
            var q = new PUrlQualifier(dbQualifier.Qualifier_Text);
            distros.Add(q["distro"]);
        }

        // search in connector PUrls
        foreach (var connector in this.Connectors)
            distros.Add(connector.Distro);

        return distros;
    }

    /// <summary>
    /// Rejects ids without arch or distro with a 400 error, and removes component=main so that the
    /// explicit and the implicit main give the same id; the "main" check is case-sensitive.
    /// </summary>
    public override PackageVersionId GetCanonicalPackageVersionId(PackageVersionId purl)
    {
        purl = base.GetCanonicalPackageVersionId(purl);

        // validate arch and distro
        if (!purl.Qualifier.ContainsKey("arch"))
            throw new HttpException(400, "Missing required qualifier component: arch");
        if (!purl.Qualifier.ContainsKey("distro"))
            throw new HttpException(400, "Missing required qualifier component: distro");

        var qualifier = purl.Qualifier.ToDictionary();
        if (qualifier.GetValueOrDefault("component") == "main")
            qualifier.Remove("component");

        // Values are escaped again when the qualifier is rebuilt, in the order that the dictionary
        // enumerates them.
        var sortedQualifiedValue = string.Join('&', qualifier.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
        return new PackageVersionId(purl.Name, purl.Version, sortedQualifiedValue);
    }

    /// <summary>
    /// Values are not escaped; bookworm, main, amd64, curl and 7.88 give
    /// pool/bookworm/main/amd64/curl/curl_7.88_amd64.deb.
    /// </summary>
    internal static string GetRelativeDownloadUrl(string distro, string component, string architecture, string name, string version)
    {
        return $"pool/{distro}/{component}/{architecture}/{name}/{name}_{version}_{architecture}.deb";
    }

    protected override string GetStoragePath(PackageVersionId purl)
    {
        // Unlike the download URL, the file name here has no architecture suffix, and a missing
        // component is stored under "main".
        return $"{purl.Qualifier["distro"]}/{purl.Qualifier["component"].CoalesceString("main")}/{purl.Qualifier["arch"]}/{purl.Name.Name}/{purl.Name.Name}_{purl.Version}.deb";
    }

    /// <summary>
    /// Replication needs only the distribution, which is read from the package's FileType parsed as
    /// a qualifier.
    /// </summary>
    protected override PackageInstallContext GetInstallContextForReplication(FeedSyncPackageInfo package)
    {
        return new PackageInstallContext
        {
            Distribution = new PUrlQualifier(package.PackageId.FileType)["distro"],
        };
    }

    protected override IDebian2Package GetLocalPackage(FeedPackageVersions_Extended row) => new LocalPackage(row);
    /// <summary>
    /// Reads Debian attributes from the package URL qualifier and reads description, summary and
    /// properties from the stored control fields.
    /// </summary>
    private sealed class LocalPackage : StandardLocalPackageMetadata, IDebian2Package
    {
        public LocalPackage(FeedPackageVersions_Extended row) : base(row)
        {
        }
        public string Component => this.PUrl.Qualifier["component"].CoalesceString("main");
        public string Architecture => this.PUrl.Qualifier["arch"];

        public string Distro => this.PUrl.Qualifier["distro"];
        public FormattedText Description => IDebian2Package.GetDescription(this.Manifest.Control);
        public override string Summary => IDebian2Package.GetSummary(this.Manifest.Control);
        public bool TryGetProperty(string name, [MaybeNullWhen(false)] out string value) => this.Manifest.Control.TryGetValue(name, out value);
    }

    /// <summary>
    /// Adds distro and component to the context built by the base class.
    /// </summary>
    protected override PackageInstallContext GetPackageInstallContextForPackage(IDebian2Package package)
    {
        var ctx = base.GetPackageInstallContextForPackage(package);
        ctx.Distribution = package.Distro;
        ctx.Component = package.Component;
        return ctx;
    }

    private protected override FeedConfig CreateFeedConfig(Data.Tables.Feeds f)
    {
        return base.CreateFeedConfig(f).EnsureType<DebianFeedConfig>();
    }

    /// <summary>
    /// Every newly created feed gets a signing key at once.
    /// </summary>
    private protected override void InitializeAfterCreate()
    {
        this.GenerateNewSigningKey();
    }

    /// <summary>
    /// Name and version key compared ignoring case, with a hash built from the same
    /// case-insensitive comparer so that equal keys hash alike.
    /// </summary>
    private readonly struct NameVersionKey(string name, string version) : IEquatable<NameVersionKey>
    {
        public string Name => name;
        public string Version => version;

        public bool Equals(NameVersionKey other)
            => string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(this.Version, other.Version, StringComparison.OrdinalIgnoreCase);
        public override bool Equals([NotNullWhen(true)] object? obj) => obj is NameVersionKey other && this.Equals(other);

        public override int GetHashCode() => HashCode.Combine(
            StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name),
            StringComparer.OrdinalIgnoreCase.GetHashCode(this.Version)
        );
    }
}
