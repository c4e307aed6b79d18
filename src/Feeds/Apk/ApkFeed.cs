using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.ExecutionEngine;
using Privobex.IO;
using Privobex.AlreFen.Security;
using Privobex.AlreFen.Web;
using Privobex.Web;

namespace Privobex.AlreFen.Feeds.Apk;

/// <summary>
/// Manages APK feed data access and package operations.
/// </summary>
public sealed class ApkFeed : StandardCanonicalPackageFeed<Data.Tables.ApkFeedPackageVersions_Extended, ApkVersion, PkgInfo, IApkPackage, ApkConnector>
{
    public ApkFeed(Data.Tables.Feeds f, Data.DB.Context? externalDbContext = null) : base(f, externalDbContext)
    {
    }


    /// <summary>Gets the package file extensions.</summary>
    public override IEnumerable<string> PackageFileExtensions { get; } = new[] { ".apk" };

    /// <summary>Gets the name of PURL package type.</summary>
    public override string PUrlPackageType => "apk";
    /// <summary>Gets a value indicating whether this engine provides access to package files (.whl, .jar, etc.)</summary>
    public override bool SupportsPackageFileAccess => false;
    /// <summary>Gets the feed configuration.</summary>
    public new ApkFeedConfig FeedConfig => (ApkFeedConfig)base.FeedConfig;
    /// <summary>
    /// gets the public key URL.
    /// </summary>
    public string PublicKeyUrl => this.ApiEndpointUrl + "keys/" + Uri.EscapeDataString(this.FeedRsaKeyName) + ".rsa.pub";
    /// <summary>
    /// Gets the RSA key name.
    /// </summary>
    public string FeedRsaKeyName => AH.CoalesceString(this.FeedConfig.FeedSigningRsaKeyName, this.FeedName.ToLowerInvariant() + "@alrefen");
    /// <summary>Gets the root directory for the repository package storage.</summary>
    public override string DefaultRootStoragePath => AlreFenConfig.Storage.ApkPackagesLibrary;

    /// <summary>
    /// Gets a value indicating that there may be multiple files per package, so for efficiency, they
    /// should be queued up in a database procedure for later processing rather than done immediately.
    /// </summary>
    protected override bool HasMultipleFilesPerPackage => true;

    /// <summary>Gets an ApkFeed instance for the given feedId.
    /// </summary>
    /// <param name="feedId">Feed identifier.</param>
    public static ApkFeed? GetApkFeed(int feedId)
    {
        var feed = Privobex.AlreFen.Data.DB.Feeds_GetFeed(feedId, null);
        return feed == null ? null : new ApkFeed(feed);
    }

    /// <summary>
    /// Gets the APK feed for the given feed name.
    /// </summary>
    /// <param name="feedName">Feed name.</param>
    public static ApkFeed? GetApkFeed(string feedName)
    {
        var feedNullable = Privobex.AlreFen.Data.DB.Feeds_GetFeed(null, feedName);
        return feedNullable == null ? null : new ApkFeed(feedNullable);
    }

    /// <summary>
    /// Gets local all APK packages with the given name and version, one per architecture.
    /// </summary>
    /// <param name="name">Package name</param>
    /// <param name="version">Package version</param>
    public async Task<List<IApkPackage>> GetPackageVersionAllArchitectures(string name, PackageVersion<ApkVersion> version)
    {
        var id = new PackageNameId(Privobex.AlreFen.Feeds.FeedType.Apk, name);
        return await this.GetPackagesAsync(id, version.ToNormalizedUniqueString(), true).ToListAsync();
    }

    /// <summary>
    /// Gets a package with the specified name and version</summary>
    /// <param name="arch">Package architecture</param>
    /// <param name="fileName">Package filename, which follows pattern 'name-version.apk'</param>
    public async Task<IApkPackage?> GetPackageFromFileNameAsync(string arch, string fileName)
    {
        var lp = (await this.Db.Apk_GetPackageFromFileNameAsync(this.FeedId, fileName).ConfigureAwait(false)).FirstOrDefault(p => new PUrlQualifier(p.Qualifier_Text!)["arch"] == arch);
        if (lp != null)
            return new LocalPackage(lp);

        foreach (var connector in this.Connectors)
        {
            var pg = await connector.GetPackageFromFileNameAsync(arch, fileName).ConfigureAwait(false);
            if (pg != null)
                return pg;
        }

        return null;
    }
    /// <summary>
    /// Generates the binary index for APK clients
    /// </summary>
    public async Task WriteApkIndexBinaryAsync(string arch, Stream output)
    {
        // The data section is compressed to a temporary stream first because its SHA-1 must be
        // known before the signature, which clients expect to precede the data in the output, can
        // be written.
        using (Stream dataStream = await writeApkDataAsync())
        using (var sha1 = HashFactory.GetSHA1())
        {
            byte[] sha1Hash = sha1.ComputeHash(dataStream);
            // Rewind after hashing so the same bytes that were signed are copied to the output
            // below.
            dataStream.Position = 0;

            // With no stored key the index is written unsigned: only the data gzip member reaches
            // the output.
            if (this.FeedConfig.FeedSigningRsaKey is { Length: > 0 } keyBytes)
            {
                // The signature is its own gzip member, closed before the data member is appended;
                // the leaveOpen flag keeps the output usable afterwards. The signature's tar entry
                // gets no end-of-archive blocks, so the two members read as one tar stream.
                using var signatureData = new GZipStream(output, CompressionLevel.Optimal, true);
                using var rsa = RSA.Create();
                rsa.ImportRSAPrivateKey(keyBytes, out _);
                // The hash is already computed, so SignHash is used rather than SignData; it must
                // stay SHA-1 with PKCS#1 padding to match the hash above.
                var signature = rsa.SignHash(sha1Hash, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);

                // The entry name embeds the key name, so it has to match the file served at
                // PublicKeyUrl for clients to find the key.
                AhTarWriter.WriteEntry(signatureData, ".SIGN.RSA." + this.FeedRsaKeyName + ".rsa.pub", signature.Length, DateTime.UtcNow);
                signatureData.Write(signature);
                AhTarWriter.CompleteEntry(signatureData, signature.Length);
            }
            await dataStream.CopyToAsync(output).ConfigureAwait(false);
        }

        async Task<Stream> writeApkDataAsync()
        {
            var stream = new TemporaryStream();
            try
            {
                using (var data = new GZipStream(stream, CompressionLevel.Optimal, true))
                {
                    var description = PrivobexLib.UTF8Encoding.GetBytes(AH.CoalesceString(this.FeedDescription, this.FeedName));
                    AhTarWriter.WriteEntry(data, "DESCRIPTION", description.Length, DateTime.UtcNow);
                    data.Write(description);
                    AhTarWriter.CompleteEntry(data, description.Length);

                    // The index is buffered because a tar header needs the entry length before any
                    // content is written.
                    using var index = new TemporaryStream();
                    await this.WriteApkIndexAsync(arch, index).ConfigureAwait(false);
                    index.Position = 0;

                    AhTarWriter.WriteEntry(data, "APKINDEX", index.Length, DateTime.UtcNow);
                    await index.CopyToAsync(data);
                    AhTarWriter.CompleteEntry(data, index.Length);
                    // Two empty blocks end the tar archive that is carried in the data member.
                    AhTarWriter.WriteNullEntry(data);
                    AhTarWriter.WriteNullEntry(data);
                }
            }
            catch
            {
                // The stream is only disposed on failure; on success ownership passes to the
                // caller, which disposes it through the using block above.
                stream.Dispose();
                throw;
            }

            stream.Position = 0;
            return stream;
        }
    }

    /// <summary>
    /// Gets the download URL for this package, which will redirect further to a local package if necessary.
    /// </summary>
    /// <param name="package">Package object</param>
    public string GetDownloadUrl(IApkPackage package) => this.RelativeFeedApiUrl + package.DownloadUrl;
    /// <summary>
    /// Generates a new RSA signing key
    /// </summary>
    public void GenerateNewRsaKey()
    {
        using var rsa = RSA.Create(2048);
        this.FeedConfig.FeedSigningRsaKey = rsa.ExportRSAPrivateKey();
        // Only the serialized config argument is given; the other properties are passed as null.
        this.Db.Feeds_SetFeedProperty(this.FeedId, null, null, null, null, null, null, null, null, null, null, Serialization.Persistence.SerializeToPersistedObjectXml(this.FeedConfig), null, null);
    }
    /// <summary>
    /// Gets the canonical package version ID from a PURL, requiring the arch qualifier.
    /// </summary>
    /// <param name="purl">Raw or canonical package URL</param>
    public override PackageVersionId GetCanonicalPackageVersionId(PackageVersionId purl)
    {
        purl = base.GetCanonicalPackageVersionId(purl);
        if (!purl.Qualifier.ContainsKey("arch"))
            throw new HttpException(400, "Missing required qualifier component: arch");
        return purl;
    }

    /// <summary>
    /// Gets an implementation of <see cref="IApkPackage"/> for the local package.
    /// </summary>
    /// <param name="row">Table-level row.</param>
    protected override IApkPackage GetLocalPackage(Data.Tables.ApkFeedPackageVersions_Extended row) => new LocalPackage(row);
    /// <summary>
    /// Executes immediately after a package is copied to its library locations but before indexing
    /// </summary>
    /// <param name="manifest">Feed package manifest.</param>
    /// <param name="context">Package install context.</param>
    /// <param name="cancellationToken">A token that can be used to request cancellation of an asynchronous operation.</param>
    protected override Task AfterPackageCopiedAsync(PkgInfo manifest, PackageInstallContext context, CancellationToken cancellationToken)
    {
        context.FileName ??= manifest.Name + "-" + manifest.Version + ".apk";
        return Task.CompletedTask;
    }
    /// <summary>
    /// Gets the storage path based on the parsed package
    /// </summary>
    protected override string GetStoragePath(PackageVersionId purl)
        => $"{AH.CoalesceString(purl.Qualifier["arch"], "noarch")}/{purl.Name.Name}/{purl.Name.Name}-{purl.Version}.apk";
    /// <summary>
    /// Executes immediately after a package is indexed in the database
    /// </summary>
    /// <param name="db">Database context.</param>
    /// <param name="packageNameId">Package-name identifier.</param>
    /// <param name="packageVersionId">Package-version identifier.</param>
    /// <param name="manifest">Feed package manifest.</param>
    /// <param name="context">Package install context.</param>
    /// <param name="cancellationToken">A token that can be used to request cancellation of an asynchronous operation.</param>
    protected override Task AfterPackageIndexedAsync(Data.DB.Context db, int packageNameId, int packageVersionId, PkgInfo manifest, PackageInstallContext context, CancellationToken cancellationToken)
    {
        return db.Apk_CreateOrUpdatePackageVersionAsync(this.FeedId, packageVersionId, manifest.Checksum);
    }

    /// <summary>
    /// Creates a new feed configuration object from the database row.
    /// </summary>
    /// <param name="f">Table-level row.</param>
    private protected override FeedConfig CreateFeedConfig(Data.Tables.Feeds f) => base.CreateFeedConfig(f).EnsureType<ApkFeedConfig>();
    private protected override void InitializeAfterCreate()
    {
        this.GenerateNewRsaKey();
    }
    private async Task WriteApkIndexAsync(string arch, Stream output)
    {
        // Tracks name and version pairs already written, so local packages take precedence over
        // connector packages with the same name and version, and an earlier connector wins over a
        // later one.
        HashSet<(string name, PackageVersion<ApkVersion> version)> inclused = [];

        using (var writer = new StreamWriter(output, PrivobexLib.UTF8Encoding, leaveOpen: true) { NewLine = "\n" })
        {
            // With skipIfEmpty, null or empty values produce no line at all, so absent manifest
            // fields and empty dependency lists are omitted from the entry.
            var writeVal = (char name, string? value, bool skipIfEmpty = true) =>
            {
                if (!skipIfEmpty || !string.IsNullOrEmpty(value))
                {
                    writer.Write(name);
                    writer.Write(':');
                    writer.WriteLine(value);
                }
            };

            // The architecture is URL-escaped because it is matched against the stored PURL
            // qualifier text.
            var packages = await this.Db.Apk_GetPackageVersionsByQualifierAsync(this.FeedId, "arch=" + Uri.EscapeDataString(arch));
            foreach (var p in packages)
            {
                var package = new LocalPackage(p);
                var manifest = package.Manifest;

                if (inclused.Add((manifest.Name, PackageVersion<ApkVersion>.Parse(manifest.Version))))
                {
                    // Falls back to the base64 of the stored SHA-1 when the checksum is neither 16
                    // nor 20 bytes long.
                    writeVal('C', package.Checksum ?? Convert.ToBase64String(p.Hash_SHA1_Bytes));
                    writeVal('P', (string)manifest["pkgname"]!);
                    writeVal('V', (string)manifest["pkgver"]!);
                    writeVal('A', (string)manifest["arch"]!);
                    writeVal('S', p.Package_Size.ToString());
                    writeVal('I', (string)manifest["size"]!);
                    writeVal('T', (string)manifest["pkgdesc"]!);
                    writeVal('U', (string)manifest["url"]!);
                    writeVal('L', (string)manifest["license"]!);
                    writeVal('o', (string)manifest["origin"]!);
                    writeVal('m', (string)manifest["maintainer"]!);
                    writeVal('t', (string)manifest["builddate"]!);
                    writeVal('c', (string)manifest["commit"]!);
                    writeVal('k', (string)manifest["provider_priority"]!);

                    writeVal('D', string.Join(' ', (IEnumerable<string>)manifest["depend"]!));
                    writeVal('p', string.Join(' ', (IEnumerable<string>)manifest["provides"]!));
                    writeVal('i', string.Join(' ', (IEnumerable<string>)manifest["install_if"]!));

                    // A blank line ends each entry.
                    writer.WriteLine();
                }
            }
        }

        // The writer is disposed above, flushing its buffer, before raw connector bytes go to the
        // same stream; otherwise the two outputs could interleave.
        foreach (var connector in this.Connectors)
        {
            await foreach (var c in connector.GetPackagesForArchAsync(arch)!.ConfigureAwait(false))
            {
                if (inclused.Add((c.Name, c.Version)))
                {
                    // Connector entries are copied verbatim; the reader trims their newlines, so
                    // two are appended to restore the blank-line separator.
                    output.Write(c.PkgInfo);
                    output.WriteByte((byte)'\n');
                    output.WriteByte((byte)'\n');
                }
            }
        }
    }

    /// <summary>
    /// Opens an existing package file on disk.
    /// </summary>
    /// <param name="p">The stored package version</param>
    /// <param name="randomAccess">If <see langword="true"/>, opens the package in a manner optimized for random access</param>
    /// <param name="cancellationToken">Cancellation token</param>
    public Task<Stream> OpenLocalPackageAsync(Data.Tables.ApkFeedPackageVersions_Extended p, OpenPackageOptions randomAccess, CancellationToken cancellationToken)
        => this.OpenLocalPackageAsync(new LocalPackage(p), randomAccess, cancellationToken);

    /// <summary>
    /// Represents a package hosted on this feed.
    /// </summary>
    private sealed class LocalPackage : StandardLocalPackageMetadata, IApkPackage
    {
        public LocalPackage(Data.Tables.ApkFeedPackageVersions_Extended row) : base(row)
        {
        }

        public string? ETag => this.SHA1 == null ? null : Convert.ToBase64String(this.SHA1);
        public string? Checksum
        {
            get
            {
                // a 20-byte SHA1 checksum is base-64 encoded with a 'Q1' prefix
                // a 16-byte MD5 hash is written as plain base64

                return Row.Checksum_Bytes?.Length switch
                {
                    16 => Convert.ToBase64String(Row.Checksum_Bytes),
                    20 => EncodeQ1(Row.Checksum_Bytes),
                    _ => null,
                };
            }
        }

        internal static string EncodeQ1(byte[] bytes)
        {
            // 64 characters leave room for the prefix plus base64 of up to 45 bytes; a 20-byte
            // SHA-1 needs 28 characters, giving 30 in total.
            Span<char> str = stackalloc char[64];
            str[0] = 'Q';
            str[1] = '1';
            if (!Convert.TryToBase64Chars(bytes, str[2..], out int charsWritten))
                throw new ArgumentException("Invalid length of SHA1 hash.");
            return str[..(charsWritten + 2)].ToString();
        }
    }
}
