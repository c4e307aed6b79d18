/*
 * Implements a Debian package feed on top of the standard package feed base. It validates the feed
 * row, exposes OpenPGP key bundles from the feed config and signs data with each stored secret
 * key. Lookups check the feed's stored package versions first and then each connector, merging
 * results and de-duplicating them by Debian version. Package identities are package URLs that use
 * the component as group and carry the architecture in an "arch" qualifier; the same shape drives
 * storage paths and replication translation. Connector downloads can be cached by installing them
 * into the feed, and legacy Debian rows can be imported into the version tables.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Privobex.IO;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Privobex.AlreFen.Data;

namespace Privobex.AlreFen.Feeds.Debian;

public sealed class DebianFeed : StandardPackageFeed<DebianVersion, DebianConnector>, IPackageReplicationFeed, IBrowsablePackageFeed, ILegacyImportableFeed
{
    /// <summary>
    /// Rejects any row whose FeedType_Name differs from the Debian enum name, so a feed of another
    /// type cannot be wrapped by this class.
    /// </summary>
    public DebianFeed(Data.Tables.Feeds feed) : base(feed)
    {
        if (feed.FeedType_Name != FeedType.Debian.ToString())
            throw new ArgumentException("Feed must be a Debian feed.", nameof(feed));
    }

    public override string ApiEndpointTitle => "sources.list entry";
    public override bool SupportsPackageFileAccess => false;
    public override bool SupportsConnectors => false;
    public override bool SupportsUsage => false;

    public override bool SupportsVulnerabilities => false;
    public override string PUrlPackageType => "deb";
    public override string DefaultRootStoragePath => AlreFenConfig.Storage.DebianPackagesLibrary;
    public override IEnumerable<string> PackageFileExtensions => [".deb"];
    protected override bool HasMultipleFilesPerPackage => true;
    /// <summary>
    /// The cast holds because CreateFeedConfig forces the config to DebianFeedConfig.
    /// </summary>
    public DebianFeedConfig Data => (DebianFeedConfig)this.FeedConfig;

    /// <summary>
    /// Each read builds a new bundle from the stored key bytes, so callers should keep the result
    /// rather than reading the property repeatedly.
    /// </summary>
    public PgpPublicKeyRingBundle? TrustedKeys => this.Data.TrustedKeys is null ? null : new PgpPublicKeyRingBundle(this.Data.TrustedKeys);
    public PgpSecretKeyRingBundle? SecretKeys => this.Data.SecretKeys is null ? null : new PgpSecretKeyRingBundle(this.Data.SecretKeys);
    /// <summary>
    /// Builds a public bundle by re-encoding only the primary public key of each secret ring; null
    /// when the feed has no secret keys.
    /// </summary>
    public PgpPublicKeyRingBundle? PublicKeys
    {
        get
        {
            if (this.Data.SecretKeys is null)
                return null;

            return new PgpPublicKeyRingBundle(
                SecretKeys!.GetKeyRings().Cast<PgpSecretKeyRing>()
                .Select(r => new PgpPublicKeyRing(r.GetPublicKey().GetEncoded()))
            );
        }
    }

    string IBrowsablePackageFeed.ApiEndpointUrl => AlreFenBaseUrl;

    /// <summary>
    /// With detached false the output is a clear-signed message: an armor header naming SHA-512,
    /// the data plus a line feed, then the signatures. With detached true only the armored
    /// signature blocks are written. One signature is produced per secret key ring, and the call
    /// throws when there are no rings.
    /// </summary>
    public byte[] Sign(byte[] data, bool detached)
    {
        var keyRings = this.SecretKeys;
        if (keyRings == null || keyRings.Count == 0)
            throw new InvalidOperationException("No signing key is associated with this feed.");

        using var signatureStream = new MemoryStream();
        // The wrapper keeps signatureStream open when the armor stream is disposed, so its bytes
        // stay readable after the armor is closed.
        using var armoredStream = new Signing.WorkingArmoredOutputStream(new UndisposableStream(signatureStream));

        if (!detached)
        {
            // The hash named here must match the SHA-512 used by each signature generator below.
            armoredStream.BeginClearText(Org.BouncyCastle.Bcpg.HashAlgorithmTag.Sha512);
            armoredStream.Write(data);
            // Ends the signed text with a line feed before the cleartext section is closed.
            armoredStream.WriteByte((byte)10);
            armoredStream.EndClearText();
        }

        foreach (PgpSecretKeyRing keyRing in keyRings.GetKeyRings())
        {
            var secretKey = keyRing.GetSecretKey();
            var signatureGenerator = new Org.BouncyCastle.Bcpg.OpenPgp.PgpV3SignatureGenerator(secretKey.PublicKey.Algorithm, Org.BouncyCastle.Bcpg.HashAlgorithmTag.Sha512);
            // Signature type 0x01 is an OpenPGP canonical text signature; the private key is
            // extracted without a passphrase.
            signatureGenerator.InitSign(0x01, secretKey.ExtractPrivateKeyRaw(null));

            // note that we cant directly writ ArmoredOutputStream as the clearsigned message
            // as bouncycastle has a bug that causes signature verification to fail if extra lines
            // are present in clearsigned content; see PGP/WorkingArmoredOutputStream.cs
            signatureGenerator.Update(data);
            signatureGenerator.Generate().Encode(armoredStream);
        }

        // closing the armor writes its checksum and END line
        armoredStream.Dispose();
        return signatureStream.ToArray();
    }

    /// <summary>
    /// Returns null when no row exists; a row of another feed type makes the constructor throw.
    /// </summary>
    public static DebianFeed? GetDebianFeed(int feedId)
    {
        var feed = DB.Feeds_GetFeed(Feed_Id: feedId);
        if (feed == null)
            return null;

        return new DebianFeed(feed);
    }
    public static DebianFeed? GetDebianFeed(string feedName)
    {
        var feed = DB.Feeds_GetFeed(Feed_Name: feedName);
        if (feed == null)
            return null;

        return new DebianFeed(feed);
    }

    /// <summary>
    /// The component becomes the group and the architecture is escaped into the qualifier; for
    /// example "main", "curl", "amd64", "7.88" gives name (Debian, curl, main), version 7.88 and
    /// qualifier "arch=amd64".
    /// </summary>
    public static PackageVersionId CreatePUrl(string component, string name, string architecture, string version)
    {
        return new(
            new PackageNameId(FeedType.Debian, name, component),
            version,
            "arch=" + Uri.EscapeDataString(architecture)
        );
    }
    /// <summary>
    /// In replication ids Group holds the component and FileType holds the architecture.
    /// </summary>
    public static PackageVersionId CreatePUrl(ReplicationPackageId id)
    {
        return CreatePUrl(id.Group!, id.Name, id.FileType, id.Version!);
    }

    /// <summary>
    /// The local copy wins; otherwise connectors are asked in order and the first non-null result
    /// is returned.
    /// </summary>
    public async Task<DebianPackage?> TryGetPackageVersionAsync(string component, string name, string architecture, string version, CancellationToken cancellationToken = default)
    {
        if (this.GetPackageVersion(CreatePUrl(component, name, architecture, version)) is { } package)
            return DebianPackage.FromTable(package);

        foreach (var connector in this.Connectors)
        {
            var result = await connector.TryGetPackageAsync(component, name, architecture, version, cancellationToken).ConfigureAwait(false);
            if (result != null)
                return result;
        }

        return null;
    }
    /// <summary>
    /// Local rows for the architecture come first and connector results are appended. GroupBy keeps
    /// first-seen order, so a duplicate version resolves to the local copy. For example, local 1.2
    /// plus connector 1.2 and 1.3 gives [1.3 from connector, 1.2 local].
    /// </summary>
    public async Task<IList<DebianPackage>> GetPackageVersionsAsync(string component, string name, string architecture, CancellationToken cancellationToken = default)
    {
        var packages = Enumerable.Empty<DebianPackage>();

        // get all packages in the feed with the name and group, since architecture is a file_type not a name.
        var nameId = await DB.PackageNameIds_GetOrCreatePackageNameIdAsync("deb", component, name, CreateId_Indicator: false);
        if (nameId != null)
        {
            var rows = await DB.FeedPackageVersions_GetPackageVersionsAsync(this.FeedId, PackageName_Id: nameId).ConfigureAwait(false);
            // Architecture lives in the qualifier rather than the name, so the filter runs after
            // mapping rows to packages.
            packages = rows.Select(DebianPackage.FromTable).Where(p => p.Architecture == architecture);
        }

        foreach (var connector in Connectors)
        {
            var connectorResult = await connector.GetPackageVersionsAsync(component, name, architecture, cancellationToken).ConfigureAwait(false);
            if (connectorResult != null)
                packages = packages.Concat(connectorResult);
        }

        return packages
            .GroupBy(p => p.DebianVersion)
            .Select(p => p.First())
            .OrderByDescending(p => p.DebianVersion)
            .ToList();
    }
    /// <summary>
    /// Component is matched case-insensitively on local rows, while architecture is matched
    /// exactly. A failing connector does not stop the others: its exception is collected, and the
    /// merged results are thrown inside PartialDebianResultException.
    /// </summary>
    public async Task<IList<DebianPackage>> GetAllPackagesAsync(string? component = null, string? architecture = null, bool allVersions = false, CancellationToken cancellationToken = default)
    {
        var result = await DB.FeedPackageVersions_GetPackageVersionsAsync(this.FeedId).ConfigureAwait(false);
        var packages = result
            .Where(p => component == null || component.Equals(p.PackageGroup_Name, StringComparison.OrdinalIgnoreCase))
            .Select(DebianPackage.FromTable);

        if (architecture != null)
            packages = packages.Where(p => architecture.Equals(p.Architecture));

        var exceptions = new List<Exception>();
        foreach (var connector in Connectors)
        {
            try
            {
                var connectorPackages = await connector.GetAllPackagesAsync(component, architecture, cancellationToken).ConfigureAwait(false);
                packages = packages.Concat(connectorPackages);
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
            }
        }

        // For example, curl/amd64 at versions 1.0 and 1.2 forms one group ordered [1.2, 1.0].
        var distinctNewest = packages
            // find ones that only differ in version
            .GroupBy(p => new { p.Component, p.Name, p.Architecture })
            // use the newest version of each
            .Select(g => g.OrderByDescending(p => p.DebianVersion));

        // allVersions returns every group flattened newest first; otherwise only the first, newest
        // entry of each group is kept.
        var results = (allVersions ? distinctNewest.SelectMany(g => g) : distinctNewest.Select(g => g.First())).ToList();

        if (exceptions.Count > 0)
            throw new PartialDebianResultException("One or more connectors failed to load.", results, exceptions);

        return results;
    }
    public override async Task<IList<Data.Tables.PackageDownloads>> GetPackageDownloadsAsync(string packageGroup, string packageName, string packageVersion, int? downloadCount = null)
    {
        // When a group is given it is joined to the name with no separator, so "main" and "curl"
        // are looked up as "maincurl".
        return await DB.PackageDownloads_GetDownloadsAsync(this.FeedName, string.IsNullOrWhiteSpace(packageGroup) ? packageName : packageGroup + packageName, packageVersion, downloadCount);
    }
    /// <summary>
    /// Distinct uses ordinal string equality, so components differing only in case are listed
    /// separately.
    /// </summary>
    public IList<string> ListComponents()
    {
        var localComponents = this.Db.FeedPackageVersions_GetPackageVersions(this.FeedId)
            .Select(c => c.PackageGroup_Name);

        var remoteComponents = Connectors.SelectMany(c => c.Components);

        return localComponents.Concat(remoteComponents).Distinct().ToList();
    }

    /// <summary>
    /// Stored files are returned seekable. Otherwise, unless DoNotUseConnectors is set, connectors
    /// are tried in order. The first stream found is made seekable and, unless DoNotCache is set,
    /// installed into this feed under the id's group. It is then rewound for the caller. Returns
    /// null when nothing is found.
    /// </summary>
    public async Task<Stream?> OpenPackageAsync(ReplicationPackageId packageId, OpenPackageOptions options)
    {
        if (GetPackageVersion(CreatePUrl(packageId)) is { } package)
        {
            var stream = await this.FileSystem.OpenReadAsync(GetStoragePath(package)).ConfigureAwait(false);
            // Non-seekable storage streams are buffered into a TemporaryStream so callers can seek
            // and read Length.
            if (stream is not null && !stream.CanSeek)
            {
                var temp = new TemporaryStream();
                stream.CopyTo(temp);
                temp.Position = 0;
                stream.Dispose();
                return temp;
            }

            return stream;
        }

        if (!options.HasFlag(OpenPackageOptions.DoNotUseConnectors))
        {
            foreach (var connector in Connectors)
            {
                Stream? stream = await connector.TryOpenPackageAsync(packageId).ConfigureAwait(false);
                if (stream != null)
                {
                    if (!stream.CanSeek)
                    {
                        // The copy is not sized up front, since Length cannot be read on a
                        // non-seekable stream.
                        var temp = new TemporaryStream();
                        await stream.CopyToAsync(temp).ConfigureAwait(false);
                        stream.Dispose(); // likely an HTTP response, clear that away
                        stream = temp;
                        stream.Position = 0;
                    }

                    if (!options.HasFlag(OpenPackageOptions.DoNotCache))
                    {
                        var installPackageOptions = InstallPackageOptions.CreateOnly | InstallPackageOptions.Cache;
                        await this.InstallPackageInternalAsync(packageId.Group!, stream, installPackageOptions, promoted: false).ConfigureAwait(false);
                        // Installing reads the stream through, so it is rewound before being
                        // handed back.
                        stream!.Position = 0;
                    }

                    return stream;
                }
            }
        }

        return null;
    }
    public Task InstallPackageAsync(Stream packageStream, InstallPackageOptions options)
    {
        // Packages installed without a component go into "main".
        return this.InstallPackageInternalAsync("main", packageStream, options, false);
    }
    public Task InstallPackageAsync(string component, Stream packageStream, InstallPackageOptions options)
    {
        return this.InstallPackageInternalAsync(component, packageStream, options, false);
    }

    public Task DeletePackageAsync(ReplicationPackageId packageId)
    {
        return DeletePackageAsync(CreatePUrl(packageId), false, null, default);
    }

    /// <summary>
    /// The promoted flag adds InstallPackageOptions.Promotion, and a null component falls back to
    /// "main".
    /// </summary>
    private Task InstallPackageInternalAsync(string component, Stream packageStream, InstallPackageOptions options, bool promoted)
    {
        return this.AddPackageAsync(
            packageStream,
            options | (promoted ? InstallPackageOptions.Promotion : 0),
            new PackageInstallContext { Component = component ?? "main" }
        );
    }

    private protected override FeedConfig CreateFeedConfig(Data.Tables.Feeds f) => base.CreateFeedConfig(f).EnsureType<DebianFeedConfig>();

    /// <summary>
    /// Each connector receives a freshly built trusted-key bundle from the feed config.
    /// </summary>
    internal override Connector GetFeedConnector(Data.Tables.Connectors c) => new DebianConnector(this.TrustedKeys, c);

    internal Task<Stream> OpenForImportAsync(Privobex.AlreFen.Data.Tables.FeedPackageVersions_Extended row, CancellationToken cancellationToken = default)
    {
        return this.FileSystem.OpenReadAsync(this.GetStoragePath(row), cancellationToken: cancellationToken);
    }
    /// <summary>
    /// Works over the newest version of each package from local rows and connectors. Each package
    /// scores the sum, over its values, of how many query terms the value contains
    /// (case-sensitive), plus 5 when a term equals the value ignoring case. For example, with the
    /// query "curl lib", "libcurl" scores 2 and "curl" scores 1+5=6.
    /// </summary>
    public override async Task<ResultSetWithErrors<BrowsablePackageInfo>> SearchPackagesAsync(string query, int maxCount, bool includePrerelease)
    {
        var packages = await this.GetAllPackagesAsync().ConfigureAwait(false);

        if (!string.IsNullOrWhiteSpace(query))
        {
            // A package that has the name directly or has multiple hits scores higher than packages with only one term in query.
            var terms = query.Split([' '], StringSplitOptions.RemoveEmptyEntries);
            static int count(IEnumerable<string> terms, string value) => terms.Count(t => value.Contains(t)) + (terms.Contains(value, StringComparer.OrdinalIgnoreCase) ? 5 : 0);
            packages = packages
                .Select(p => new { package = p, score = p.Sum(v => count(terms, v.Value)) })
                .OrderByDescending(p => p.score)
                .TakeWhile(p => p.score > 0)
                .Select(p => p.package)
                .ToList();
        }
        else
        {
            // Sort by popularity
            packages = packages
                .OrderByDescending(p => p.RawData?.Download_Count ?? 0)
                .ToList();
        }

        // Truncation to maxCount happens after sorting, so the best-scored or most-downloaded
        // packages are kept.
        return new ResultSetWithErrors<BrowsablePackageInfo>(packages.Take(maxCount).Select(p => new BrowsableDebianPackageInfo(this, p)));
    }
    public override async Task<BrowsablePackageInfo?> GetPackageDetailsAsync(BrowsablePackageId id)
    {
        // Browsable names have the form "name:architecture"; any other number of colon-separated
        // parts returns null.
        var nameParts = id.Name.Split(':');
        if (nameParts.Length != 2)
            return null;

        var package = (await GetPackageVersionsAsync(id.Group!, nameParts[0], nameParts[1]).ConfigureAwait(false))
            .FirstOrDefault(p => p.DebianVersion == (PackageVersion<DebianVersion>)id.Version);

        if (package is null)
            return null;

        return new BrowsableDebianPackageInfo(this, package);
    }
    public override async Task<IReadOnlyCollection<BrowsablePackageVersionInfo>?> ListPackageVersionsAsync(BrowsablePackageId id)
    {
        var nameParts = id.Name.Split(':');
        if (nameParts.Length != 2)
            return null;

        var packages = await GetPackageVersionsAsync(id.Group!, nameParts[0], nameParts[1]).ConfigureAwait(false);

        // Versions arrive newest first, and the connector name is included only for entries that
        // came from a connector.
        return packages.Select(v => new BrowsablePackageVersionInfo(v.DebianVersion, v.RawData.Download_Count, v.Connector?.ConnectorName)).ToList();
    }
    /// <summary>
    /// Only locally stored rows are deleted. With deleteAllVersions every stored version of the
    /// name is removed across all architectures, since the architecture part is not used on that
    /// path.
    /// </summary>
    public override async Task DeletePackageAsync(BrowsablePackageId id, bool deleteAllVersions)
    {
        var nameParts = id.Name.Split(':');
        if (nameParts.Length != 2)
            return;

        IEnumerable<IPackageVersionTable> packages = [];
        if (deleteAllVersions)
        {
            // get all versions of a package
            int? nameId = this.Db.PackageNameIds_GetOrCreatePackageNameId("deb", id.Group, nameParts[0]);
            if (nameId != null)
            {
                packages = this.Db.FeedPackageVersions_GetPackageVersions(this.FeedId, PackageName_Id: nameId);
            }
        }
        else
        {
            var purl = CreatePUrl(id.Group!, nameParts[0], nameParts[1], id.Version.ToNormalizedUniqueString());
            if (this.GetPackageVersion(purl) is { } version)
                packages = [version];
        }

        foreach (var package in packages)
            await DeletePackageAsync(package.GetPUrl()).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds component/name/arch/name_arch_version.deb. '%' is escaped before ':' so the "%" in
    /// the ":" escape is not escaped again. For example, version 1:7.88 becomes
    /// curl_amd64_1%3A7.88.deb rather than 1%253A7.88.
    /// </summary>
    protected override string GetStoragePath(PackageVersionId purl)
        => $"{purl.Name.Group}/{purl.Name.Name}/{purl.Qualifier["arch"]}/{purl.Name.Name}_{purl.Qualifier["arch"]}_{purl.Version}.deb"
        .Replace("%", Uri.HexEscape('%')).Replace(":", Uri.HexEscape(':'));
    protected override IStandardPackageMetadata ReadPackageMetadata(Data.Tables.FeedPackageVersions_Extended row)
        => DebianPackage.FromTable(row);
    protected override (IStandardPackageMetadata Metadata, byte[] ManifestBytes) ReadPackageMetadata(Stream packageStream, PackageInstallContext context)
    {
        // The manifest bytes are the parsed control data rewritten by DebianControlWriter, not the
        // original bytes.
        var package = DebianPackage.FromStream(context.Component ?? "main", packageStream);
        return (package, DebianControlWriter.ConvertParagraph(package));
    }
    protected override async IAsyncEnumerable<OpenPackage> OpenAllPackagesAsync(PackageNameId packageName, PackageVersion<DebianVersion> packageVersion, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Override this to not use version number as a filter, because Debian packages have versioning like `1.0+r2`, which gets
        // parsed as `1.0` and then `r2` is put in as build metadata, and debian comparisons don't account for build metadata.

        foreach (var package in this.GetPackageVersions(packageName))
        {
            // Versions are compared as parsed Debian versions, so only rows equal to the requested
            // version are opened.
            if (PackageVersion<DebianVersion>.Parse(package.Package_Version) != packageVersion)
                continue;

            // Rows whose stored file cannot be opened are skipped, and each opened stream keeps
            // its component and origin URL.
            if (await this.FileSystem.OpenReadAsync(this.GetStoragePath(package), cancellationToken: cancellationToken).ConfigureAwait(false) is { } s)
                yield return new OpenPackage(s, new PackageInstallContext { Component = package.PackageGroup_Name, OriginUrl = package.Origin_Url });
        }
    }

    protected override void TranslateToAlreFen2022(Data.Tables.Packages_FeedSync p, Data.Tables.FeedPackageVersions_Extended versionRow)
    {
        // prior to PG2024 qualifier was just file_type, so push architecture back into file_type column
        p.File_Type = new PUrlQualifier(p.File_Type!)["arch"]!;
        p.Package_Hash = versionRow?.Hash_SHA256_Bytes;
    }
    /// <summary>
    /// Reverses the translation by escaping the architecture back into an "arch" qualifier, the
    /// same shape CreatePUrl builds.
    /// </summary>
    protected override ReplicationPackageId TranslateFromAlreFen2022(ReplicationPackageId packageId)
    {
        return new ReplicationPackageId(
            (string?)packageId.Group,
            packageId.Name,
            packageId.Version,
            "arch=" + Uri.EscapeDataString(packageId.FileType!)
        );
    }

    async Task ILegacyImportableFeed.ImportLegacyPackageDataAsync(ImportLegacyPackageDataContext context, CancellationToken cancellationToken)
    {
        var packages = await Db.Legacy_GetDebianPackagesAsync(FeedId).ConfigureAwait(false);

        await this.ImportLegacyPackageDataAsync(context, packages, async old =>
        {
            // The stored version is the parsed version's string form, while the URL is built from
            // the raw legacy text.
            var ver = PackageVersion<DebianVersion>.Parse(old.Version_Text);
            var id = CreatePUrl(old.Component_Name, old.Package_Name, old.Architecture_Name, old.Version_Text);

            if (context.VerboseLogging)
                this.LogInformation($"Importing {id}...");

            // The import call must return an id, because Value unwraps it; the id, version and
            // download count are returned to the shared import routine.
            int feedPackageVersionId = (await this.Db.FeedPackageVersions_ImportDataAsync(
                this.FeedId,
                id.Name.Type,
                id.Name.Group,
                id.Name.Name,
                ver.ToString(),
                id.Qualifier!,
                old.Published_Date,
                old.Package_Size,
                old.Download_Count,
                old.LastDownloaded_Date,
                old.Cached_Indicator,
                Listed_Indicator: true,
                old.PackageMetadata_Bytes,
                null,
                null,
                old.PackageSha256_Bytes,
                old.PackageSha512_Bytes,
                null
            ).ConfigureAwait(false))!.Value;

            return (feedPackageVersionId, ver, (long)old.Download_Count);
        }, cancellationToken).ConfigureAwait(false);
    }
}
